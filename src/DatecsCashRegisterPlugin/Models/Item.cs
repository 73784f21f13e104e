/*
 * An Item is a receipt line built from an order product, service or compound component, and it
 * carries its own list of Modifier lines. Each constructor maps its source into the base Modifier
 * fields, where price and sum are rounded and the tax percent becomes a VAT letter. The source's
 * modifier items become Modifier objects.
 */
using Brarovo.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Models
{
    [DebuggerDisplay(
        "NameProduct {NameProduct}: Amount {Amount}: measuringUnitName {MeasuringUnitName} : price {Price} : taxPercentage {TaxPercentage}")
    ]
    class Item : Modifier
    {
        private const int DEFAULT_AMOUNT = 1;

        public List<Modifier> Modifiers { get; private set; }

        /// <summary>
        /// Uses the product's FullName, or Name when FullName is empty, and takes its assigned
        /// modifiers.
        /// </summary>
        public Item(IOrderProductItem productItem)
            : base(string.IsNullOrEmpty(productItem.Product.FullName) ? productItem.Product.Name : productItem.Product.FullName,
                productItem.Amount,
                productItem.Product.MeasuringUnitName,
                productItem.Price,
                productItem.ResultSum,
                productItem.TaxPercent)
        {
            Modifiers = productItem.AssignedModifiers.SelectMany(CreateProductModifierItems).ToList();
        }

        /// <summary>
        /// Services always get amount 1 and no modifiers.
        /// </summary>
        public Item(IOrderServiceItem serviceItem)
            : base(serviceItem.Service.Name,
                DEFAULT_AMOUNT,
                serviceItem.Service.MeasuringUnitName,
                serviceItem.Price,
                serviceItem.ResultSum,
                serviceItem.TaxPercent)
        {
            Modifiers = new List<Modifier>(0);
        }

        /// <summary>
        /// The size name is appended after a space, and the amount comes from the caller rather
        /// than from the component.
        /// </summary>
        public Item(IOrderCompoundItemComponent compoundItem, string sizeName, decimal amount, IEnumerable<IOrderModifierItem> modifiers)
            : base((string.IsNullOrEmpty(compoundItem.Product.FullName) ? compoundItem.Product.Name : compoundItem.Product.FullName) + " " + sizeName,
                amount,
                compoundItem.Product.MeasuringUnitName,
                compoundItem.Price,
                compoundItem.ResultSum,
                compoundItem.TaxPercent)
        {
            Modifiers = modifiers.SelectMany(CreateProductModifierItems).ToList();
        }

        public Item(IEnumerable<IOrderModifierItem> modifiers,
            string nameProduct,
            decimal amount,
            string measuringUnitName,
            decimal price,
            decimal resultSum,
            decimal? taxPercentage) : base(nameProduct, amount, measuringUnitName, price, resultSum, taxPercentage)
        {
            Modifiers = modifiers.SelectMany(CreateProductModifierItems).ToList();
        }

        /// <summary>
        /// Yields exactly one Modifier per modifier item, so SelectMany maps the lists one to one.
        /// </summary>
        private static IEnumerable<Modifier> CreateProductModifierItems(IOrderModifierItem modifierItem)
        {
            yield return new Modifier(modifierItem);
        }
    }
}
