/*
 * Prints the cash payment line on a fiscal device: Process formats the sum stored at construction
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

    public sealed class PaymentCashStrategy : IPaymentProcessingStrategy
    {
        private readonly decimal _sum;

        public PaymentCashStrategy(decimal sum)
        {
            _sum = sum;
        }

        public void Process(CFD_BGR _fP, bool isRefund)
        {
            // The mode is PaidName.P for both sales and refunds, so isRefund is not read here,
            // unlike in the card strategy.
            var paidMode = PaidName.P.ToString();
            // deviceCode and outputAmount start empty and are passed by ref into PrintPayment.
            var deviceCode = "";
            var outputAmount = "";

            var priceStr = Helpers.SalesHelper.DecimalToFormattedStrings(_sum, "F2");
            DatecsCashRegister.FiscalCommand(_fP, () => ExecuteReceipt.PrintPayment(_fP, paidMode, priceStr, ref deviceCode, ref outputAmount));
        }
    }
}
