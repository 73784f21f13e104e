/*
 * Turns an order's root items into a flat sequence of Item records. GetOrderItems joins the
 * per-item sequences with SelectMany. A product or service item yields one Item, a compound item
 * yields whatever items its CompoundItem wrapper builds from its components, and any other item
 * type throws NotSupportedException. CreateOrderItems is an iterator, so that exception surfaces
 * only when enumeration reaches the unsupported item, not when GetOrderItems is called.
 */
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers
{
    internal sealed class PluginItemFactory
    {
        internal static IEnumerable<Item> GetOrderItems(IOrder order)
        {
            return order.Items.SelectMany(CreateOrderItems);
        }

        private static IEnumerable<Item> CreateOrderItems(IOrderRootItem orderItem)
        {
            switch (orderItem)
            {
                case IOrderProductItem productItem:
                    yield return new Item(productItem);
                    break;
                case IOrderCompoundItem compoundItem:
                    {
                        foreach (var item in new CompoundItem(compoundItem).CreateComponentItem())
                        {
                            yield return item;
                        }
                        break;
                    }
                case IOrderServiceItem serviceItem:
                    yield return new Item(serviceItem);
                    break;
                default:
                    throw new System.NotSupportedException($"{ orderItem.GetType().Name } is not supported.");
            }
        }
    }
}
