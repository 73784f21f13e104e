// The orders that the stand-in host holds (a plain stand-in for the POS host's order data): the
// host fills these in and hands them to the plug-in through the Data.Orders interfaces.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.Host
{
    public sealed class TaxCategory : ITaxCategory
    {
        public decimal VatPercent { get; set; }
    }

    public sealed class Product : IProduct, IService
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string MeasuringUnitName { get; set; }
        public ITaxCategory TaxCategory { get; set; }
    }

    public sealed class ProductSize : IProductSize
    {
        public string Name { get; set; }
    }

    public sealed class ModifierItem : IOrderModifierItem
    {
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
    }

    public sealed class ProductItem : IOrderProductItem
    {
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }
        public IEnumerable<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public sealed class ServiceItem : IOrderServiceItem
    {
        public IService Service { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }
    }

    public sealed class CompoundItemComponent : IOrderCompoundItemComponent
    {
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }
        public IEnumerable<IOrderModifierItem> Modifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public sealed class CompoundItem : IOrderCompoundItem
    {
        public decimal Amount { get; set; }
        public IProductSize Size { get; set; }
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public IEnumerable<IOrderModifierItem> CommonModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public sealed class PaymentType : IPaymentType
    {
        public string Name { get; set; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public decimal Sum { get; set; }
        public IPaymentType Type { get; set; }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public Guid? StornedOrderId { get; set; }
        public List<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public List<IPaymentItem> Payments { get; set; } = new List<IPaymentItem>();

        IEnumerable<IOrderRootItem> IOrder.Items => Items;
        IEnumerable<IPaymentItem> IOrder.Payments => Payments;
    }
}
