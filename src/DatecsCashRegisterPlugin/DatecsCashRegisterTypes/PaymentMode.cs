namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisterTypes
{
    /// <summary>
    /// Типы платежей фискального принтера
    /// </summary>
    public enum PaymentMode
    {
        Cash = 0,
        Cheque = 1,
        CreditCard = 2
    }
}
