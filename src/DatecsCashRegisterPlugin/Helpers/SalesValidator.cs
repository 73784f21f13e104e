/*
 * Checks cheque sales, customer details and register cash. Each sale check logs a debug line and
 * returns false when its value is missing.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using System.Linq;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers
{
    internal sealed class SalesValidator
    {
        public static bool ValidateSaleSum(ChequeSale sale)
        {
            if (sale.Sum.HasValue)
            {
                return true;
            }

            PluginHelpers.Debug(PluginContext.Log, "This product had emptied or null Sum. Skipped.");
            return false;
        }

        public static bool ValidateSalePrice(ChequeSale sale)
        {
            if (sale.Price.HasValue)
            {
                return true;
            }

            PluginHelpers.Debug(PluginContext.Log, "This product had emptied or null Price. Skipped.");
            return false;
        }

        public static bool ValidateTax(ChequeSale sale)
        {
            if (!string.IsNullOrEmpty(sale.TaxId))
            {
                return true;
            }

            PluginHelpers.Debug(PluginContext.Log, "This product had emptied or null Tax. Skipped.");
            return false;
        }

        /// <summary>
        /// Requires the details object plus non-null Code and AccountingReasonCode; empty strings
        /// still pass.
        /// </summary>
        public static bool ValidateCustomer(OrganizationDetailsInfo customerDetailsInfo)
        {
            if (customerDetailsInfo == null)
            {
                return false;
            }

            if (customerDetailsInfo.AccountingReasonCode == null || customerDetailsInfo.Code == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the register's cash with the cash payment plus all card payments; equal amounts
        /// count as enough.
        /// </summary>
        internal static bool IsEnoughCash(DatecsCashRegister.DatecsCashRegisters.DatecsCashRegister cashRegister, ChequeTask chequeTask)
        {
            var cashSum = cashRegister.GetCashSum();
            var cash = chequeTask.CashPayment + chequeTask.CardPayments.Sum(x => x.Sum);

            return cashSum >= cash;
        }

        /// <summary>
        /// Sum and price are always required, and tax is required only when
        /// IsPaymentTypeFastReplacement is true. Checks after a failing one neither run nor log.
        /// </summary>
        public static bool ValidateSale(ChequeSale sale, bool IsPaymentTypeFastReplacement)
        {
            return ValidateSaleSum(sale) && ValidateSalePrice(sale) && (ValidateTax(sale) || !IsPaymentTypeFastReplacement);
        }
    }
}
