namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Model
{
    /// <summary>
    /// Способы оплаты фискального принтера: P - наличные, D - карта
    /// </summary>
    public enum PaidName
    {
        P,
        D
    }
}
