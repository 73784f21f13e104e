/*
 * Storno reasons whose values are the character codes of 'E', 'R' and 'T'.
 */
namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisterTypes
{
    /// <summary>
    /// Причины сторнирования
    /// </summary>
    public enum StornoType
    {
        OperatorError = 'E',
        Refund = 'R',
        TaxBaseReduction = 'T'
    }
}
