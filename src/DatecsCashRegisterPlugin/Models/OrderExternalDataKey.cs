/*
 * Immutable pair of an order id and its result sum.
 */
using System;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Models
{
    internal class OrderExternalDataKey
    {
        public OrderExternalDataKey(decimal resultSum, Guid orderId)
        {
            ResultSum = resultSum;
            OrderId = orderId;
        }

        public decimal ResultSum { get; }
        public Guid OrderId { get; }
    }
}
