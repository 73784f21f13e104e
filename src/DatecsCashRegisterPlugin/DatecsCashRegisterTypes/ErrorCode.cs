/*
 * Fiscal printer error codes numbered 1 to 9, with no member equal to 0, so default(ErrorCode)
 * matches none of them.
 */
namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisterTypes
{
    /// <summary>
    /// Коды ошибок фискального принтера
    /// </summary>
    public enum ErrorCode
    {
        InvalidInput = 1,
        UnknownCommand = 2,
        NotConnected = 3,
        ReceiptNotOpen = 4,
        ReceiptAlreadyOpen = 5,
        PaymentNotComplete = 6,
        InvoiceRangeExhausted = 7,
        NotEnoughCash = 8,
        NoLastReceipt = 9
    }
}
