/*
 * Immutable pair of a fiscal receipt count and a UNP string.
 */
namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Models
{
    class OrderExternalDataValue
    {
        public OrderExternalDataValue(string fiscalReceiptCount, string uNP)
        {
            FiscalReceiptCount = fiscalReceiptCount;
            UNP = uNP;
        }

        public string FiscalReceiptCount { get; }
        public string UNP { get; }
    }
}
