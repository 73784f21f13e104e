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
    /// Storage class
    /// </summary>
    public class Storage
    {
        /// <summary>
        /// The format string for connectionString
        /// </summary>
        private const string _connectionStringFormat =
            // Property Persist Security Info - indicates whether the connection related security sensitive information (such as a username or password) should be revealed after it has been used to set up a connection.
            // Property Data Source - the name of the database file.
            // Property File Mode - establishes how a SQL Server Compact database is accessed, either Read Write (default) or Exclusive.
            // Property Max Database Size - the maximum size, in megabytes, of the database that the provider can create, ranging from 1 through 4091. 
            // Property SSCE:Default Lock Timeout - time, in milliseconds, that SQL Server Compact will wait while attempting to obtain a lock before the query times out. 
            // Property Flush Interval  - specifies how often, in seconds, all pending data should be written from the memory to a database file on the disk. The provider writes pending data from memory to the database file when either the flush interval is exceeded or the memory usage exceeds the specified limit, whichever occurs first.
            "Persist Security Info = False; " +
            "Data Source = {0}; " +
            "File Mode = 'Read Write'; " +
            "Max Database Size = 2048; " +
            "SSCE:Default Lock Timeout=300000; " +
            "Flush interval = 1";

        /// <summary>
        /// The db extension
        /// </summary>
        private const string _dbExtension = ".sdf";

        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog _log = PluginContext.Log;

        /// <summary>
        /// The _connection string
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// The _storage folder path
        /// </summary>
        private string _storageFolderPath;

        /// <summary>
        /// Gets the name of the db file.
        /// </summary>
        /// <value>
        /// The name of the db file.
        /// </value>
        private string DbFileName
        {
            // With DbName this gives "OrderStorage.sdf".
            get { return DbName + _dbExtension; }
        }

        /// <summary>
        /// Gets or sets the database file full path.
        /// </summary>
        /// <value>
        /// The database file full path.
        /// </value>
        private string DatabaseFileFullPath { get; set; }

        /// <summary>
        /// Gets the storage folder path.
        /// </summary>
        private string StorageFolderPath
        {
            get
            {
                // The path is built on first use and then cached. An empty cached value also
                // triggers a rebuild.
                if (string.IsNullOrEmpty(_storageFolderPath))
                {
                    // For example, <data storage directory>\<assembly name>.
                    _storageFolderPath = System.IO.Path.Combine(RootFolderName, SubFolderName);
                }
                return _storageFolderPath;
            }
        }

        /// <summary>
        /// Prepares the environment.
        /// </summary>
        private void PrepareEnvironment()
        {
            // This must be set before the connection string is formatted and before
            // CheckStorageFolder runs, because both read it.
            this.DatabaseFileFullPath = System.IO.Path.Combine(this.StorageFolderPath, this.DbFileName);
            _log.InfoFormat("Path to db: {0}", this.DatabaseFileFullPath);

            // The connection string must exist before CheckStorageFolder, because recreating the
            // database opens a connection with it.
            this._connectionString = string.Format(_connectionStringFormat, this.DatabaseFileFullPath);
            _log.InfoFormat("Connection string: {0}", this._connectionString);

            _log.Info("Check and open db..");
            this.CheckStorageFolder();
            _log.Info("Db opened");
        }

        /// <summary>
        /// Gets the name of the db.
        /// </summary>
        /// <value>
        /// The name of the db.
        /// </value>
        private static string DbName
        {
            // The base name is fixed, so every instance of this class uses the same file.
            get { return "OrderStorage"; }
        }

        /// <summary>
        /// Gets the name of the root folder.
        /// </summary>
        /// <value>
        /// The name of the root folder.
        /// </value>
        private static string RootFolderName
        {
            // The root comes from the front API, so the database lives under its data storage
            // directory.
            get { return PluginContext.Integration.GetDataStorageDirectoryPath(); }
        }

        /// <summary>
        /// Gets the name of the sub folder.
        /// </summary>
        /// <value>
        /// The name of the sub folder.
        /// </value>
        private String SubFolderName
        {
            // The subfolder is named after this assembly, so the database sits in a folder of its
            // own under the shared root.
            get { return this.GetType().Assembly.GetName().Name; }
        }

        /// <summary>
        /// The constructor does file I/O and may create the database. Directory or database errors
        /// propagate out of it.
        /// </summary>
        public Storage()
        {
            this.PrepareEnvironment();
        }

        /// <summary>
        /// Gets the data context.
        /// </summary>
        /// <returns></returns>
        private DataContext GetDataContext()
        {
            // Each call builds a new context over a new connection. Callers using "using" dispose
            // both together.
            return new DataContext(new SqlCeConnection(_connectionString));
        }

        /// <summary>
        /// Gets the data context.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">connection</exception>
        private DataContext GetDataContext(SqlCeConnection connection)
        {
            // Guards against a null connection; the base DataContext would otherwise receive it.
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            return new DataContext(connection);
        }

        /// <summary>
        /// Inserts or delete.
        /// </summary>
        /// <param name="orderState">State of the order.</param>
        public void InsertOrDelete(OrderEntity orderState)
        {
            // An existing row found for the order by current or former id is replaced, not merged.
            // See DataContext.InsertOrDelete.
            using (var lContext = this.GetDataContext())
            {
                lContext.InsertOrDelete(orderState);
            }
        }


        /// <summary>
        /// Gets payment entity by order identifier.
        /// </summary>
        /// <param name="orderId">The order identifier.</param>
        /// <returns></returns>
        internal List<PaymentEntity> GetPaymentEntityByOrderId(Guid orderId)
        {
            using (var lContext = this.GetDataContext())
            {
                // DataContext returns a materialized list, so it is fully read before the context
                // is disposed here.
                return lContext.GetPaymentEntityByOrderId(orderId);
            }
        }

        /// <summary>
        /// Inserts the payment entity.
        /// </summary>
        /// <param name="paymentEntity">The payment entity.</param>
        internal void InsertPaymentEntity(PaymentEntity paymentEntity)
        {
            using (var lContext = this.GetDataContext())
            {
                // Payments whose PaymentId is already stored are skipped without error.
                lContext.InsertNewPaymentEntity(paymentEntity);
            }
        }

        /// <summary>
        /// Checks the storage folder.
        /// </summary>
        private void CheckStorageFolder()
        {
            // CreateDirectory does nothing for folders that already exist. The root is created
            // first, then the plugin subfolder.
            System.IO.Directory.CreateDirectory(RootFolderName);
            System.IO.Directory.CreateDirectory(StorageFolderPath);
            if (
                !System.IO.File.Exists(this.DatabaseFileFullPath))
            {
                // This only runs when the file is missing. An existing file is opened as-is, with
                // no schema check.
                this.RecreateDatabaseAndTryRestoreDatabaseData();
            }


        }

        /// <summary>
        /// Recreates the database and try to retore database data.
        /// </summary>
        private void RecreateDatabaseAndTryRestoreDatabaseData()
        {
            _log.Info("Started restoring DB");
            // The database is built from the DataContext mapping of Orders and PaymentEntities.
            using (var context = this.GetDataContext(new SqlCeConnection(_connectionString)))
            {
                _log.Info("Creating clean DB");
                context.Connection.Close();
                // No rows are copied back here, so the new file starts empty.
                context.DeleteDatabase();
                context.CreateDatabase();
            }
        }

        /// <summary>
        /// Получить последний или дефолтовый инвойсовый номер
        /// </summary>
        /// <returns>Возвращает последний инвойсовый номер</returns>
        internal int GetLastOrDefaultInvoiceNumber()
        {
            // Returns the highest stored invoice number, or 1 when none exist. The caller derives
            // the next number.
            using (var lContext = this.GetDataContext())
            {
                return lContext.GetLastOrDefaultInvoiceNumber();
            }
        }

        /// <summary>
        /// Обновить под конкретный orderId
        /// </summary>
        /// <param name="orderId">Заказ для которого поменять</param>
        /// <param name="PastOrderId">старый Id заказа</param>
        internal void UpdateGuid(Guid orderId, Guid PastOrderId)
        {
            // Writes orderId into the former-id column of the row found for PastOrderId.
            using (var lContext = this.GetDataContext())
            {
                lContext.UpdateGuid(orderId, PastOrderId);
            }
        }

        /// <summary>
        /// Попытаться получить состояние StornedOrder
        /// </summary>
        /// <param name="stornedOrderId">id отменного заказа</param>
        /// <returns></returns>
        internal OrderEntity TryGetOrderStateBeStornedOrderId(Guid? stornedOrderId)
        {
            // Matches only the current-id column, unlike TryGetOrderEntityByOrderId.
            using (var lContext = this.GetDataContext())
            {
                return lContext.TryGetOrderStateBeStornedOrderId(stornedOrderId);
            }
        }

        /// <summary>
        /// Попытаться получить OrderEntity по id
        /// </summary>
        /// <param name="orderId">id заказа</param>
        /// <returns>возвращает OrderEntity</returns>
        internal OrderEntity TryGetOrderEntityByOrderId(Guid? orderId)
        {
            // Matches current or former id, then falls back to the order that the requested one
            // storned.
            using (var lContext = this.GetDataContext())
            {
                return lContext.TryGetOrderEntityByOrderId(orderId);
            }
        }
    }
}
