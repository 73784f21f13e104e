/*
 * Holds one receipt line's name, amount, unit, prices and VAT letter, and derives its discount or
 * increase. Price and ResultSum are rounded to two places at construction. Discount and Increase
 * compare the rounded Price times Amount with ResultSum, so at most one of them is non-zero.
 */
using Brarovo.Front.Api.Data.Orders;
using System;
using System.Diagnostics;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Models
{
    using Enums;
    using Brarovo.Front.Api.DatecsCashRegisterPlugin;

    [DebuggerDisplay(
        "NameProduct {NameProduct} :Amount {Amount} : MeasuringUnitName {MeasuringUnitName} : Price {Price} : ResultSum{ResultSum} : TaxPercentage {TaxPercentage}")]
    class Modifier
    {
        public string NameProduct { get; private set; }
        public decimal Amount { get; protected set; }
        public string MeasuringUnitName { get; private set; }
        public decimal ResultSum { get; private set; }
        public decimal Price { get; private set; }
        /// <summary>
        /// E.g. Price 2.50 and Amount 3 give 7.50. ResultSum 7.00 then gives Discount 0.50, while
        /// ResultSum 8.00 gives Increase 0.50.
        /// </summary>
        public decimal Discount
        {
            get
            {
                return Difference > 0
                    ? Difference
                    : 0;
            }
        }
        public decimal Increase
        {
            get
            {
                return Difference < 0
                    ? Math.Abs(Difference)
                    : 0;
            }
        }
        public string TaxId { get; private set; }

        private decimal TotalOriginalPrice => decimal.Round(Price * Amount, 2, MidpointRounding.AwayFromZero);

        private decimal Difference => decimal.Round(TotalOriginalPrice - ResultSum, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// The tax comes from the product's tax category; a missing category passes null, which
        /// yields the default letter.
        /// </summary>
        public Modifier(IOrderModifierItem modifierItem) : this(string.IsNullOrEmpty(modifierItem.Product.FullName) ? modifierItem.Product.Name : modifierItem.Product.FullName,
            modifierItem.Amount,
            modifierItem.Product.MeasuringUnitName,
            modifierItem.Price,
            modifierItem.ResultSum,
            modifierItem.Product.TaxCategory?.VatPercent)
        { }

        public Modifier(string nameProduct, decimal amount, string measuringUnitName, decimal price, decimal resultSum, decimal? taxPercent)
        {
            this.NameProduct = nameProduct;
            this.Amount = amount;
            this.MeasuringUnitName = measuringUnitName;
            this.Price = decimal.Round(price, 2, MidpointRounding.AwayFromZero);
            this.ResultSum = decimal.Round(resultSum, 2, MidpointRounding.AwayFromZero);
            this.TaxId = GetVATLetter(taxPercent);
        }

        /// <summary>
        /// The percent is truncated to int before lookup, e.g. 9.5 checks 9. Null, or a value not
        /// defined in VATPerc, gives VATPerc.Б; otherwise the result is the matching member's name.
        /// </summary>
        protected static string GetVATLetter(decimal? taxDecimal)
        {
            if (taxDecimal == null || !Enum.IsDefined(typeof(VATPerc), (int)taxDecimal.Value))
            {
                return VATPerc.Б.ToString();
            }
            return ((VATPerc)(int)taxDecimal.Value).ToString();
        }
    }
}
