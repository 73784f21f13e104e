/*
 * Base class whose single member is a protected constant result code, zero, for derived receipt
 * commands.
 */
using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands
{
    class BaseExecuteReceipt
    {
        protected const int SUCCESS_RESULT = 0;
    }
}
