/*
 * Turns a cheque task's sales into receipt lines on the device, sends its payments and closes the
 * receipt. ProceedSalesSummary validates each sale, picks its tax group, formats the price with
 * two decimals and the quantity with three, and passes one running prepayment amount by reference
 * to PrintReceiptLine. PrintReceiptLine splits the name over up to two lines and prints either a
 * plain sale or a sale with an adjustment built by SetDiscountOrIncrease. ProcessPayments sends
 * each payment through a strategy, and EndFiscalOperation closes the receipt. The sale and payment
 * steps cancel the receipt on failure and then throw PaymentActionFailedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Interface;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.StrategyProcessPayments;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister : ICashRegister
    {
        #region Private functions
        /// <summary>
        /// The plain sale command is used only when no prepayment remains and neither discount nor
        /// increase is above zero; a null discount or increase counts as not above zero.
        /// </summary>
        private void PrintReceiptLine(
            string nameProduct,
            decimal resultSum,
            decimal? discountSum,
            decimal? increaseSum,
            string taxGroup,
            string singlePrice,
            string quantity,
            ref decimal prepaymentSum)
        {
            string firstPartName, secondPartName;
            SplitName(nameProduct, out firstPartName, out secondPartName);
            
            // Для скидок и наценок со знаком минус 
            if (prepaymentSum != 0 || discountSum > 0 || increaseSum > 0)
            {
                SetDiscountOrIncrease(resultSum, 
                                        increaseSum.GetValueOrDefault(), 
                                        discountSum.GetValueOrDefault(), 
                                        taxGroup, 
                                        singlePrice, 
                                        quantity,
                                        firstPartName, 
                                        secondPartName, 
                                        ref prepaymentSum);
                return;
            }

            FiscalCommand(() => ExecuteReceipt.Sale(_fP, firstPartName, secondPartName, taxGroup, singlePrice, quantity));
        }

        private void SetDiscountOrIncrease(
            decimal? saleSum,
            decimal saleIncrease,
            decimal saleDiscount,
            string taxGroup,
            string singlePrice,
            string quantity,
            string firstPartName,
            string secondPartName,
            ref decimal prepaymentSum)
        {
            // Для отрицательных скидоки наценок.
            if (prepaymentSum != 0)
            {
                // The line takes as much of the remaining prepayment as its sum allows, and the
                // rest carries to later lines: with 10.00 prepaid and lines of 6.50 and 8.00, the
                // first absorbs 6.50 and leaves 3.50, and the second absorbs 3.50 and leaves 0.
                var minPrepaymentAndSum = Math.Min(prepaymentSum, saleSum.GetValueOrDefault());
                prepaymentSum = prepaymentSum - minPrepaymentAndSum;
                // The absorbed prepayment enters the line's adjustment as a negative amount and is
                // added to the line's own discount or increase value.
                var prepaymentDiscountAmount = -minPrepaymentAndSum;
                SalesHelper.GetDiscountOrIncreaseAmount(saleIncrease, saleDiscount, out var discountOrIncreaseAmountValue);
                var discountOrIncreaseAmount = SalesHelper.DecimalToFormattedStrings(prepaymentDiscountAmount + discountOrIncreaseAmountValue, "F2");

                FiscalCommand(() => ExecuteReceipt.SaleDiscountOrIncrease( _fP,
                    firstPartName, 
                    secondPartName, 
                    taxGroup, 
                    singlePrice,
                    quantity, 
                    discountOrIncreaseAmount));
            }
            else if (saleDiscount > 0 || saleIncrease > 0)
            {
                // Without prepayment, the adjustment is the line's own discount or increase value
                // alone.
                SalesHelper.GetDiscountOrIncreaseAmount(saleIncrease, saleDiscount, out var discountOrIncreaseAmountValue);
                var discountOrIncreaseAmount = SalesHelper.DecimalToFormattedStrings(discountOrIncreaseAmountValue, "F2");
                FiscalCommand(() => ExecuteReceipt.SaleDiscountOrIncrease(_fP,
                    firstPartName, 
                    secondPartName, 
                    taxGroup, 
                    singlePrice,
                    quantity, 
                    discountOrIncreaseAmount));
            }
        }

        private void ProceedSalesSummary(ChequeTask chequeTask, bool IsPaymentTypeFastReplacement)
        {
            // A local copy of the prepayment is used up line by line in sale order, so the task's
            // PrepaymentSum stays unchanged; any part larger than all line sums is never printed.
            var prepaymentSum = chequeTask.PrepaymentSum;
            foreach (var sale in chequeTask.Sales)
            {
                PluginHelpers.Debug(PluginContext.Log,
                    $"{MethodBase.GetCurrentMethod().Name} {DeviceId} ({DeviceName}):: chequeTask.Sales:");
                PluginHelpers.Debug(PluginContext.Log, sale);
                // One invalid sale cancels the whole receipt and aborts the cheque, even when
                // earlier lines were already printed.
                if (!SalesValidator.ValidateSale(sale, IsPaymentTypeFastReplacement))
                {
                    PluginHelpers.Debug(PluginContext.Log,
                        $"{MethodBase.GetCurrentMethod().Name} {DeviceId} ({DeviceName}):: TaxId not configured for position {sale.Name}");
                    ExecuteReceipt.ReceiptCancel(_fP);
                    throw new PaymentActionFailedException(Resource.UnknownTaxRateString);
                }

                var taxGroupId = PluginTaxHelpers.GetTaxGroup(chequeTask, PARTIAL_PAYMENT_VAT_DEFAULT, sale);
                var singlePrice = SalesHelper.DecimalToFormattedStrings(sale.Price, "F2");
                var quantity = SalesHelper.DecimalToFormattedStrings(sale.Amount, "F3");

                PrintReceiptLine(
                    sale.Name,
                    sale.Sum.GetValueOrDefault(),
                    sale.DiscountSum,
                    sale.Increase,
                    taxGroupId,
                    singlePrice,
                    quantity,
                    ref prepaymentSum);
            }
        }

        /// <summary>
        /// Names up to MAX_LENGHT_IN_LINE characters stay on one line. Longer ones are cut into a
        /// first part of exactly that length and a second of at most that length, so with a limit
        /// of L a name of 2L+5 characters loses its last 5.
        /// </summary>
        private static void SplitName(string saleName, out string firstPartName, out string secondPartName)
        {
            firstPartName = saleName;
            secondPartName = string.Empty;

            if (firstPartName.Length > MAX_LENGHT_IN_LINE)
            {
                var lenghtOfSecondPart = saleName.Length - MAX_LENGHT_IN_LINE;
                if (lenghtOfSecondPart > MAX_LENGHT_IN_LINE)
                    lenghtOfSecondPart = MAX_LENGHT_IN_LINE;

                firstPartName = saleName.Substring(0, MAX_LENGHT_IN_LINE);
                secondPartName = saleName.Substring(MAX_LENGHT_IN_LINE, lenghtOfSecondPart);
            }
        }

        private void ProcessPayments(ChequeTask chequeTask, IViewManager viewManager, bool isRefund = false)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started");
            try
            {
                // Strategies run in a fixed order: every cash payment, then every card payment,
                // each with its own sum.
                var paymentProcessingStrategies = new List<IPaymentProcessingStrategy>();
                chequeTask.CashPayments.ForEach(item => paymentProcessingStrategies.Add(
                    new PaymentCashStrategy(item.Sum)));
                chequeTask.CardPayments.ForEach(item => paymentProcessingStrategies.Add(
                    new PaymentCardStrategy(item.Sum)));

                // A task with neither cash nor card payments gets a single internal service
                // strategy instead.
                if (chequeTask?.CardPayments?.Count == 0 && chequeTask?.CashPayments?.Count == 0)
                {
                    paymentProcessingStrategies.Add(new PaymentInternalServiceStrategy());
                }
                    
                paymentProcessingStrategies.ForEach(p => p.Process( _fP,isRefund));
            }
            catch (Exception e)
            {
                // Any strategy failure cancels the receipt and surfaces as
                // PaymentActionFailedException carrying the original message.
                PluginContext.Log.ErrorFormat($"{MethodBase.GetCurrentMethod().Name} ::", e);
                ExecuteReceipt.ReceiptCancel(_fP);
                throw new PaymentActionFailedException(e.Message);
            }
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished");
        }

        private void EndFiscalOperation()
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            var allReceiptCount = "";
            var fiscalReceiptCount = "";
            // Close hands back the total receipt count and the fiscal receipt count as text; they
            // are only logged.
            FiscalCommand(() => ExecuteReceipt.Close(_fP, ref allReceiptCount, ref fiscalReceiptCount));
            PluginHelpers.Debug(PluginContext.Log,
                $"{MethodBase.GetCurrentMethod().Name} :: finished. AllReceiptCount : {allReceiptCount}. fiscalReceiptCount : {fiscalReceiptCount}");
        }
        #endregion
    }
}
