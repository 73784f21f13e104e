using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage
{
    /// <summary>
    ///  class OrderEntity
    /// </summary>
    [Table(Name = "Orders")]
    public sealed class OrderEntity
    {
        /// <summary>
        /// Gets or sets текущий id заказа.
        /// </summary>
        /// <value>
        /// The order identifier.
        /// </value>
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Gets or sets бывший id заказа.
        /// </summary>
        /// <value>
        /// Возвращает и задает бывший id заказа.
        /// </value>
        [Column(CanBeNull = true)]
        public Guid Id { get; set; }

        /// <summary>
        /// OrderId is the primary key and holds the current order id. Id holds a former id and is
        /// searched alongside it.
        /// </summary>
        [Column(CanBeNull = false)]
        public string FiscalReceiptCount { get; set; }

        [Column(CanBeNull = false)]
        public string UNP { get; set; }

        [Column(CanBeNull = false)]
        public int OrderNumber { get; set; }

        [Column(CanBeNull = false)]
        public string DateTime { get; set; }

        /// <summary>
        /// Only rows with IsInvoice true count when finding the last invoice number.
        /// </summary>
        [Column(CanBeNull = false)]
        public bool IsInvoice { get; set; } = false;

        /// <summary>
        /// Read only for rows with IsInvoice true in GetLastOrDefaultInvoiceNumber.
        /// </summary>
        [Column(CanBeNull = true)]
        public int InvoiceNumber { get; set; }

        [Column(CanBeNull = true)]
        public string AddressInvoice { get; set; }

        [Column(CanBeNull = true)]
        public string CustomerDetailsInfoCodeInvoice { get; set; }

        [Column(CanBeNull = true)]
        public string CustomerAccountingReasonCodeInvoice { get; set; }

        [Column(CanBeNull = true)]
        public string CustomerNameInvoice { get; set; }
    }
}
