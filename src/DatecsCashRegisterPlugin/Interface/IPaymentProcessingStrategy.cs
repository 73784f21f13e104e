/*
 * Payment step run with a CFD_BGR printer and a refund flag.
 */
using FP3530;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Interface
{
    public interface IPaymentProcessingStrategy
    {
        void Process(CFD_BGR _fP, bool isRefund);
    }
}
