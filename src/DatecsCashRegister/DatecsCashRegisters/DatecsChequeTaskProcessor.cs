using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    /// <summary>
    /// Обработчик задач печати чеков, регистрируемый плагином.
    /// </summary>
    internal sealed class DatecsChequeTaskProcessor : IChequeTaskProcessor
    {
    }
}
