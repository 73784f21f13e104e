/*
 * Prints the card payment line on a fiscal device: Process formats the sum stored at construction
 * and sends a single PrintPayment command, wrapped in DatecsCashRegister.FiscalCommand, to the
 * given device.
 */
namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.StrategyProcessPayments
{
    using FP3530;
    using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
    using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
    using Brarovo.Front.Api.DatecsCashRegisterPlugin.Interface;
    using Brarovo.Front.Api.DatecsCashRegisterPlugin.Model;
    using Helpers = Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;

    public sealed class PaymentCardStrategy : IPaymentProcessingStrategy
    {
        private readonly decimal _sum;

        public PaymentCardStrategy(decimal sum)
        {
            _sum = sum;
        }

        public void Process(CFD_BGR _fP, bool isRefund)
        {
            // isRefund alone picks the payment mode: PaidName.D for a sale, PaidName.P for a
            // refund.
            var paidMode = (!isRefund ? PaidName.D : PaidName.P).ToString();
            var deviceCode = "";
            var outputAmount = "";

            // The sum is formatted with "F2", the standard two-decimal pattern (12.5 gives
            // "12.50").
            var priceStr = Helpers.SalesHelper.DecimalToFormattedStrings(_sum, "F2");
            DatecsCashRegister.FiscalCommand(_fP, () => ExecuteReceipt.PrintPayment(_fP, paidMode, priceStr, ref deviceCode, ref outputAmount));
        }
    }
}
