using System;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage
{
    /// <summary>
    /// One row per PaymentId; inserts skip ids already stored. OrderId groups payments for
    /// GetPaymentEntityByOrderId.
    /// </summary>
    [Table(Name = "PaymentEntity")]
    public sealed class PaymentEntity
    {
        /// <summary>
        /// Gets or sets the payment identifier.
        /// </summary>
        /// <value>
        /// The payment identifier.
        /// </value>
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid PaymentId { get; set; }

        /// <summary>
        /// Gets or sets the order identifier.
        /// </summary>
        /// <value>
        /// The order identifier.
        /// </value>
        [Column(CanBeNull = true)]
        public Guid OrderId { get; set; }
    }
}
