using Brarovo.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.Linq;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage
{
    /// <summary>
    /// Data context class
    /// </summary>
    /// <seealso cref="System.Data.Linq.DataContext" />
    internal class DataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// Returned when no invoice rows exist. An empty table gives 1, and stored invoices 3 and 7
        /// give 7, the last number rather than the next.
        /// </summary>
        private const int FIRST_INVOICE = 1;

        private static ILog Log { get { return PluginContext.Log; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContext"/> class.
        /// </summary>
        /// <param name="fileOrServerOrConnection">The file or server or connection.</param>
        public DataContext(
            SqlCeConnection fileOrServerOrConnection)
             : base(fileOrServerOrConnection)
        { }

        /// <summary>
        /// Gets the orders.
        /// </summary>
        private Table<OrderEntity> Orders { get { return GetTable<OrderEntity>(); } }

        private Table<PaymentEntity> PaymentEntities { get { return GetTable<PaymentEntity>(); } }

        /// <summary>
        /// Executes the database operation.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <exception cref="System.Exception">Database operation failed.</exception>
        private static void ExecuteDatabaseOperation(Action action)
        {
            // Logs and rethrows with "throw;", so callers see the original exception and stack
            // trace.
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                Log.Error("Database operation failed.", e);
                throw;
            }
        }

        /// <summary>
        /// Executes the database operation.
        /// </summary>
        /// <typeparam name="T">Тип возвращаемого значения</typeparam>
        /// <param name="func">Функция для выполнения.</param>
        /// <returns>Результат выполнения.</returns>
        /// <exception cref="System.Exception">Database operation failed.</exception>
        private static T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception e)
            {
                Log.Error("Database operation failed.", e);
                throw;
            }
        }

        /// <summary>
        /// Inserts or deletes.
        /// </summary>
        /// <param name="order">The order.</param>
        public void InsertOrDelete(OrderEntity order)
        {
            ExecuteDatabaseOperation(() =>
            {
                // The lookup matches OrderId or the former Id, with a storno fallback, so the row
                // found may have a different key than order.OrderId.
                var existState = TryGetOrderEntityByOrderId(order.OrderId);
                if (existState == null)
                {
                    Orders.InsertOnSubmit(order);
                }
                else
                {
                    // Удаляем прошлую запись, что бы не собирать различия.
                    Orders.DeleteOnSubmit(existState);
                    // The delete is submitted before the insert: one SubmitChanges can't delete
                    // and insert rows with the same key.
                    SubmitChanges();
                    Orders.InsertOnSubmit(order);
                }
                SubmitChanges();
            });
        }

        /// <summary>
        /// Получить последний или дефолтовый инвойсовый номер
        /// </summary>
        /// <returns>Возвращает последний инвойсовый номер</returns>
        public int GetLastOrDefaultInvoiceNumber()
        {
            return ExecuteDatabaseOperation(() =>
            {
                // Casting to int? makes Max over an empty set yield null instead of throwing.
                var maxNumber = Orders.Where(o => o.IsInvoice == true)
                                      .Max(o => (int?)o.InvoiceNumber);

                return maxNumber.HasValue == false ? FIRST_INVOICE : maxNumber.GetValueOrDefault();
            });
        }

        /// <summary>
        /// Обновить под конкретный orderId
        /// </summary>
        /// <param name="orderId">Заказ для которого поменять</param>
        /// <param name="PastOrderId">старый Id заказа</param>
        internal void UpdateGuid(Guid orderId, Guid PastOrderId)
        {
            // When no row matches PastOrderId, SubmitChanges still runs and writes nothing. The
            // OrderId primary key is never changed.
            ExecuteDatabaseOperation(() =>
            {
                var entity = TryGetOrderEntityByOrderId(PastOrderId);

                if (entity != null)
                {
                    entity.Id = orderId;
                }
                SubmitChanges();
            });
        }

        /// <summary>
        /// Попытаться получить состояние StornedOrder
        /// </summary>
        /// <param name="stornedOrderId">id отменного заказа</param>
        /// <returns></returns>
        internal OrderEntity TryGetOrderStateBeStornedOrderId(Guid? stornedOrderId)
        {
            return ExecuteDatabaseOperation(() =>
            {
                // A null stornedOrderId matches no row and returns null.
                return Orders.FirstOrDefault(item => item.OrderId == stornedOrderId);
            });
        }

        /// <summary>
        /// Получить запись в таблице по id
        /// </summary>
        /// <param name="orderId">id заказа</param>
        /// <returns>возвращает OrderEntity</returns>
        internal OrderEntity TryGetOrderEntityByOrderId(Guid? orderId)
        {
            return ExecuteDatabaseOperation(() =>
            {
                //Для сменившихся Id ищем по Id
                //В базе ищем его по ветке строна-сторно
                var result = Orders.FirstOrDefault(item => (item.OrderId == orderId) || (item.Id == orderId));

                if (result == null && orderId.HasValue)
                {
                    //если не нашли заказ
                    //по запрошеному guid то по всем сохраненным Id
                    //найти тот заказ, который стоврнирован запрошенным
                    var order = PluginContext.Operations.TryGetOrderById(orderId.Value);
                    // On a miss, this asks the front API for the order and, if it knows the order,
                    // searches both columns for its StornedOrderId.
                    if (order != null)
                        result = Orders.FirstOrDefault(item => (item.Id == order.StornedOrderId) || (item.OrderId == order.StornedOrderId));
                }
                return result;
            });
        }

        /// <summary>
        /// Gets the payment entity by order identifier.
        /// </summary>
        /// <param name="orderId">The order identifier.</param>
        /// <returns></returns>
        internal List<PaymentEntity> GetPaymentEntityByOrderId(Guid orderId)
        {
            return ExecuteDatabaseOperation(() =>
            {
                // ToList runs the query while the context is still alive. An unknown orderId gives
                // an empty list.
                return PaymentEntities.Where(x => x.OrderId == orderId).ToList();
            });
        }

        /// <summary>
        /// Inserts the payment entity.
        /// </summary>
        /// <param name="paymentEntity">The payment entity.</param>
        // Not named InsertPaymentEntity: LINQ to SQL takes that name for the table's own insert.
        internal void InsertNewPaymentEntity(PaymentEntity paymentEntity)
        {
            ExecuteDatabaseOperation(() =>
            {
                // A duplicate PaymentId is ignored, and the stored row stays unchanged.
                var existPaymentEntity = this.GetPaymentEntity(paymentEntity.PaymentId);
                if (existPaymentEntity == null)
                {
                    PaymentEntities.InsertOnSubmit(paymentEntity);
                    SubmitChanges();
                }
            });
        }

        /// <summary>
        /// Gets the payment entity.
        /// </summary>
        /// <param name="paymentId">The payment identifier.</param>
        /// <returns></returns>
        internal PaymentEntity GetPaymentEntity(Guid paymentId)
        {
            return ExecuteDatabaseOperation(() =>
            {
                return PaymentEntities.Where(x => x.PaymentId == paymentId).FirstOrDefault();
            });
        }
    }
}
