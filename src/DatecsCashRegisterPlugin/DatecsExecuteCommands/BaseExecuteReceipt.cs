using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegister.ReceiptHelpers;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands
{
    class BaseExecuteReceipt
    {
        protected const int SUCCESS_RESULT = 0;
    }
}
