/*
 * Prints a payment line with a fixed "00.00" amount: Process sends a single PrintPayment command,
 * wrapped in DatecsCashRegister.FiscalCommand, and the instance holds no sum or other state.
 */
namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.StrategyProcessPayments
{
    using FP3530;
    using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
    using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
    using Brarovo.Front.Api.DatecsCashRegisterPlugin.Interface;
    using Brarovo.Front.Api.DatecsCashRegisterPlugin.Model;

    public sealed class PaymentInternalServiceStrategy : IPaymentProcessingStrategy
    {
        private const string DEFAULT_VALUE_FINAL_CHECK = "00.00";

        public PaymentInternalServiceStrategy()
        {
        }

        public void Process(CFD_BGR _fP, bool isRefund)
        {
            // The mode is always PaidName.P and the amount always DEFAULT_VALUE_FINAL_CHECK,
            // whatever isRefund says.
            var paidMode = PaidName.P.ToString();
            var deviceCode = "";
            var outputAmount = "";

            DatecsCashRegister.FiscalCommand(_fP, () => ExecuteReceipt.PrintPayment(_fP, paidMode, DEFAULT_VALUE_FINAL_CHECK, ref deviceCode, ref outputAmount));
        }
    }
}
