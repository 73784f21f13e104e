/*
 * Shared receipt steps: converting amounts to and from text, building the UNP, and saving order
 * data to storage. StringToDecimal reads its strings as hundredths, while outgoing amounts are
 * formatted with invariant culture. SaveOrderEntity asks the device for the invoice number only
 * when the task is an invoice.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers
{
    internal static class SalesHelper
    {
        private const int NO_INVOICE_NUMBER = -1;

        private const string DEFAULT_VALUE = "00000000000";

        /// <summary>
        /// An increase wins over a discount and keeps its sign, a discount is returned negative,
        /// and neither gives zero. E.g. increase null with discount 5 gives -5; increase 3 with
        /// discount 5 gives 3.
        /// </summary>
        public static void GetDiscountOrIncreaseAmount(decimal? increaseSum, decimal? discountSum, out decimal discOrIncAmount)
        {
            discOrIncAmount = default;
            if (increaseSum.GetValueOrDefault(0) > 0)
            {
                discOrIncAmount = increaseSum.GetValueOrDefault(0);
            }
            else if (discountSum.GetValueOrDefault(0) > 0)
            {
                discOrIncAmount = -discountSum.GetValueOrDefault(0);
            }
        }

        /// <summary>
        /// A refund total adds cash, every card payment and the prepayment, while a sale total
        /// leaves card payments out. A null total is logged and returned as empty by the overload
        /// below.
        /// </summary>
        public static string DecimalToFormattedStrings(ChequeTask chequeTask, bool isRefund, string convertFormat)
        {
            return isRefund
                ? DecimalToFormattedStrings(chequeTask.CashPayment + chequeTask.CardPayments.Sum(x => x.Sum) + chequeTask.PrepaymentSum, convertFormat)
                : DecimalToFormattedStrings(chequeTask.CashPayment + chequeTask.PrepaymentSum, convertFormat);
        }

        public static string DecimalToFormattedStrings(decimal? value, string convertFormat)
        {
            if (value != null)
            {
                return value.Value.ToString(convertFormat, CultureInfo.InvariantCulture).Replace(",", ".");
            }

            PluginContext.Log.Warn("DecimalToFormattedStrings  :: value == null");
            return string.Empty;
        }

        /// <summary>
        /// lastNumberCheck is a value parameter, so the increment only changes the returned text.
        /// E.g. operator "5" and last number 41 give "&lt;serial&gt;-0005-0000042".
        /// </summary>
        public static string GetUNP(FP3530.CFD_BGR _fP, int lastNumberCheck, string operatorNumber)
        {
            lastNumberCheck++;

            return $"{_fP.device_Number_Serial}-{operatorNumber.PadLeft(4, '0')}-{lastNumberCheck.ToString().PadLeft(7, '0')}";
        }

        public static void InitializeFields(ref string _fiscalReceiptCount, ref string _uNP)
        {
            _fiscalReceiptCount = string.Empty;
            _uNP = string.Empty;
        }

        public static void SaveOrderEntity(FP3530.CFD_BGR _fP, ChequeTask chequeTask, Storage.Storage _storage, string _fiscalReceiptCount, string _uNP)
        {
            // InvoiceNumber stays NO_INVOICE_NUMBER for non-invoice tasks. In the entity, a
            // missing customer code or reason code becomes DEFAULT_VALUE and a missing name
            // becomes empty. Present values are trimmed, and OpenTime is stored as ddMMyyHHmmss.
            var invoiceNumber = NO_INVOICE_NUMBER;

            // ExecuteCommands.GetCurrentInfo fills invNumber. Non-numeric text throws through
            // TryGetLastChequeNumber, and one less is stored, e.g. "120" stores 119.
            if (IsInvoice(chequeTask))
            {
                var invNumber = "";
                ExecuteCommands.GetCurrentInfo(_fP, ref invNumber);
                invoiceNumber = TryGetLastChequeNumber(invNumber);
                invoiceNumber--;
            }

            // saved data about order
            var orderEntity = new OrderEntity
            {
                OrderId = chequeTask.OrderId,
                FiscalReceiptCount = _fiscalReceiptCount,
                UNP = _uNP,
                OrderNumber = chequeTask.OrderNumber,
                IsInvoice = IsInvoice(chequeTask),
                AddressInvoice = GetCustomerAddress(chequeTask.CustomerDetailsInfo),
                CustomerDetailsInfoCodeInvoice = chequeTask?.CustomerDetailsInfo?.Code?.Trim() ?? DEFAULT_VALUE,
                CustomerAccountingReasonCodeInvoice = chequeTask?.CustomerDetailsInfo?.AccountingReasonCode?.Trim() ?? DEFAULT_VALUE,
                CustomerNameInvoice = chequeTask?.CustomerDetailsInfo?.Name?.Trim() ?? string.Empty,
                InvoiceNumber = invoiceNumber,
                DateTime = chequeTask?.OpenTime.ToString("ddMMyyHHmmss"),
            };

            // Only the first prepayment id is recorded, linked to this order, and it is written
            // before the order entity. A null chequeTask makes this comparison false.
            if (chequeTask?.PrepaymentIds.Count > 0)
            {
                _storage.InsertPaymentEntity(new PaymentEntity()
                {
                    PaymentId = chequeTask.PrepaymentIds.FirstOrDefault(),
                    OrderId = orderEntity.OrderId
                });
            }

            _storage.InsertOrDelete(orderEntity);
        }

        /// <summary>
        /// For text that is not an int, logs an error and throws PaymentActionFailedException with
        /// emergencyChange false.
        /// </summary>
        public static int TryGetLastChequeNumber(string output)
        {
            if (!int.TryParse(output, out var lastNumberCheck))
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::!Int32.TryParse(output, out lastNumberCheck) ");
                throw new Brarovo.Front.Api.Exceptions.PaymentActionFailedException(Resource.ResourceManager.GetString("CommandNotExecutedString"), emergencyChange: false);
            }

            return lastNumberCheck;
        }

        /// <summary>
        /// Null details give empty text and an empty address gives a dash placeholder. Any other
        /// address is cut to 26 characters.
        /// </summary>
        public static string GetCustomerAddress(Brarovo.Front.Api.Data.Payments.OrganizationDetailsInfo customerDetails)
        {
            if (customerDetails == null)
            {
                return string.Empty;
            }

            return string.IsNullOrEmpty(customerDetails.Address) ? "-------" : customerDetails.Address.SubStrMaxLength();
        }

        /// <summary>
        /// Reads the string as hundredths: "12345" gives 123.45, and null or empty gives 0.
        /// decimal.Parse uses the current culture and throws on non-numeric text.
        /// </summary>
        public static decimal StringToDecimal(string cashSum)
        {
            return string.IsNullOrEmpty(cashSum) ? 0m : decimal.Parse(cashSum) / 100;
        }

        public static decimal GetTotalIncomeSum(string SumA, string SumB, string SumC, string SumD, string SumE, string SumF, string SumG, string SumH)
        {
            return StringToDecimal(SumA) + StringToDecimal(SumB) + StringToDecimal(SumC)
                + StringToDecimal(SumD) + StringToDecimal(SumE) + StringToDecimal(SumF)
                + StringToDecimal(SumG) + StringToDecimal(SumH);
        }

        public static bool IsInvoice(ChequeTask chequeTask)
        {
            return chequeTask.EInvoiceType == EInvoiceType.Document || chequeTask.EInvoiceType == EInvoiceType.DocumentOnly;
        }

        public static bool IsRefund(ChequeTask chequeTask)
        {
            return chequeTask.IsRefund;
        }
    }
}
