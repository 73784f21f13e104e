using Brarovo.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Models
{
    /// <seealso cref="Item" />
    [DebuggerDisplay("Item {SecondaryComponent}: Amount {Amount}: measuringUnitName {MeasuringUnitName} : price {Price} : taxPercentage {TaxPercentage}")]
    internal sealed class CompoundItem : Item
    {
        /// <summary>Вторая компонента составного блюда</summary>
        private readonly Item SecondaryComponent;

        /// <summary>
        /// Gets the is half.
        /// </summary>
        private bool IsHalf { get { return SecondaryComponent != null; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompoundItem"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public CompoundItem(IOrderCompoundItem item) : base(item.PrimaryComponent.Modifiers.Concat(item.CommonModifiers).ToList(), item.PrimaryComponent.Product.Name + " " + item.Size.Name, item.Amount, item.PrimaryComponent.Product.MeasuringUnitName, item.PrimaryComponent.Price, item.PrimaryComponent.ResultSum, item.PrimaryComponent.TaxPercent)
        {
            // This overwrites the amount passed to the base constructor. A two-component dish
            // splits its amount between the halves.
            this.Amount = this.CalculateAmount(item);
            if (item.SecondaryComponent != null)
            {
                // This must run after the amount is halved, because the second half takes
                // this.Amount. Amount 1 gives 0.5 for each component.
                this.SecondaryComponent = new Item(item.SecondaryComponent, item.Size.Name, this.Amount, item.SecondaryComponent.Modifiers);
            }
        }



        /// <summary>
        /// Creates the component item.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Item> CreateComponentItem()
        {
            // The primary component always comes first, then the second half only when one exists.
            yield return this;
            if (this.IsHalf)
            {
                yield return SecondaryComponent;
            }
        }

        /// <summary>
        /// Вычисление количества для составного элемента
        /// </summary>
        /// <param name="compoundItem">Элемент заказа</param>
        /// <returns>Возвращает вычисленное количество</returns>
        private decimal CalculateAmount(IOrderCompoundItem compoundItem)
        {
            if (compoundItem.SecondaryComponent == null)
            {
                return compoundItem.Amount;
            }
            // Each half gets half the ordered amount. For example, amount 3 gives 1.5 per
            // component.
            return compoundItem.Amount / 2;
        }
    }
}
