// Stand-in for the POS host's API (Brarovo.Front.Api), which can't be had here: only the types,
// members, constructors and enum values that the Datecs plug-in calls or reads. The host's plain
// services behind PluginContext are in Host.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public interface IOperationService
    {
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IHostTerminalSettings GetHostTerminalSettings();
        ICashRegisterInfo TryGetCashRegisterInfoById(Guid cashRegisterId);
        IOrder TryGetOrderById(Guid orderId);
        IOrder GetOrderById(Guid orderId);
        void AddNotificationMessage(string title, string message);
        void AddWarningMessage(string title, string message);
    }

    public interface INotificationService
    {
        /// <summary>Culture and UI culture of the terminal, after a change.</summary>
        IObservable<Tuple<CultureInfo, CultureInfo>> CurrentCultureChanged { get; }
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    /// <summary>The host's services as a plug-in reaches them; the host sets them before it loads a plug-in.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }

        /// <summary>What the host does when a plug-in asks to be shut down.</summary>
        public static Action ShutdownHandler { get; set; }

        public static void Shutdown()
        {
            ShutdownHandler?.Invoke();
        }
    }
}

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class PaymentSystemRegistrationException : Exception
    {
        public PaymentSystemRegistrationException(string message) : base(message) { }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }

        public PaymentActionFailedException(string message, bool emergencyChange) : base(message)
        {
            EmergencyChange = emergencyChange;
        }

        public bool EmergencyChange { get; }
    }

    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }

    public class DeviceNotStartedException : DeviceException
    {
        public DeviceNotStartedException(string message) : base(message) { }
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IHostTerminalSettings
    {
        CultureInfo Culture { get; }
        CultureInfo UICulture { get; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public enum State
    {
        Stopped,
        Starting,
        Started,
        Error,
        Failure,
        Off
    }

    public interface ICafeSession
    {
    }

    public sealed class DeviceInfo
    {
        public State State { get; set; }
        public string Comment { get; set; }
        public DeviceSettings Settings { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Settings
{
    public class DeviceSetting
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public sealed class DeviceCustomEnumSettingValue
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool IsDefault { get; set; }
    }

    public sealed class DeviceCustomEnumSetting : DeviceSetting
    {
        public bool IsList { get; set; }
        public List<DeviceCustomEnumSettingValue> Values { get; set; }
    }

    public enum DeviceNumberSettingKind
    {
        Integer,
        IntegerNumber
    }

    public sealed class DeviceNumberSetting : DeviceSetting
    {
        public decimal? Value { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public DeviceNumberSettingKind SettingKind { get; set; }
    }

    public sealed class DeviceStringSetting : DeviceSetting
    {
        public string Value { get; set; }
        public int MaxLength { get; set; }
    }

    public sealed class FiscalRegisterPaymentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class FiscalRegisterTaxItem
    {
        public FiscalRegisterTaxItem(string id, bool isEnabled, bool isDefault, decimal vatPercent, string name)
        {
            Id = id;
            IsEnabled = isEnabled;
            IsDefault = isDefault;
            VatPercent = vatPercent;
            Name = name;
        }

        public string Id { get; }
        public bool IsEnabled { get; }
        public bool IsDefault { get; }
        public decimal VatPercent { get; }
        public string Name { get; }
    }

    public class DeviceSettings
    {
        public string FactoryCode { get; set; }
        public string Description { get; set; }
        public string FriendlyName { get; set; }
        public bool Autorun { get; set; }
        public List<DeviceSetting> Settings { get; set; }
    }

    public class CashRegisterSettings : DeviceSettings
    {
        public DeviceNumberSetting Font0Width { get; set; }
        public DeviceCustomEnumSetting OfdProtocolVersion { get; set; }
        public List<FiscalRegisterPaymentType> FiscalRegisterPaymentTypes { get; set; }
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public sealed class CashRegisterResult
    {
        public CashRegisterResult(decimal? cashSum, decimal? totalIncomeSum, int? sessionNumber, string serialNumber,
            int? documentNumber, int? chequeNumber, string fiscalSign, string dateTime, string registrationNumber,
            string message, string additionalData)
        {
            CashSum = cashSum;
            TotalIncomeSum = totalIncomeSum;
            SessionNumber = sessionNumber;
            SerialNumber = serialNumber;
            DocumentNumber = documentNumber;
            ChequeNumber = chequeNumber;
            FiscalSign = fiscalSign;
            DateTime = dateTime;
            RegistrationNumber = registrationNumber;
            Message = message;
            AdditionalData = additionalData;
        }

        public decimal? CashSum { get; }
        public decimal? TotalIncomeSum { get; }
        public int? SessionNumber { get; }
        public string SerialNumber { get; }
        public int? DocumentNumber { get; }
        public int? ChequeNumber { get; }
        public string FiscalSign { get; }
        public string DateTime { get; }
        public string RegistrationNumber { get; }
        public string Message { get; }
        public string AdditionalData { get; }
    }

    public sealed class CashRegisterDriverParameters
    {
        public bool CanPrintText { get; set; }
        public bool CanPrintBarcode { get; set; }
        public bool CanPrintLogo { get; set; }
        public bool CanPrintQRCode { get; set; }
        public bool CanUseFontSizes { get; set; }
        public int Font0Width { get; set; }
        public int Font1Width { get; set; }
        public int Font2Width { get; set; }
        public bool IsCancellationSupported { get; set; }
        public bool ZeroCashOnClose { get; set; }
        public bool IsBillTaskSupported { get; set; }
        public bool IsRegisterStatusSupported { get; set; }
        public bool SupportsPayInAfterSessionClose { get; set; }
        public bool PrintNonFiscalPrepayCheque { get; set; }
        public bool PrintDatailedChequeWithPrepay { get; set; }
        public bool IsCustomDuplicateCheckSupported { get; set; }
    }

    public sealed class CashRegisterStatus
    {
        public int ErrorCode { get; set; }
        public int SessionStatus { get; set; }
        public string StatusBarInfo { get; set; }
    }

    public sealed class DirectIoResult
    {
        public DirectIoResult(Document document, string message)
        {
            Document = document;
            Message = message;
        }

        public Document Document { get; }
        public string Message { get; set; }
    }

    public sealed class SupportedCommand
    {
        public SupportedCommand(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }

    public sealed class QueryInfoResult
    {
        public List<SupportedCommand> SupportedCommands { get; set; }
        public bool CapQueryElectronicJournalByLastSession { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public enum EInvoiceType
    {
        Document = 1,
        DocumentOnly = 2
    }

    public sealed class ChequeSale
    {
        public Guid ProductId { get; set; }
        public string Name { get; set; }
        public decimal? Price { get; set; }
        public decimal Amount { get; set; }
        public decimal? Sum { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? Increase { get; set; }
        public string TaxId { get; set; }
    }

    public sealed class ChequePayment
    {
        public decimal Sum { get; set; }
    }

    public sealed class ChequeTask
    {
        public Guid Id { get; set; }
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public int TableNumber { get; set; }
        public string CashierName { get; set; }
        public DateTime OpenTime { get; set; }
        public bool IsRefund { get; set; }
        public bool IsPaymentTypeFastReplacement { get; set; }
        public EInvoiceType EInvoiceType { get; set; }
        public OrganizationDetailsInfo CustomerDetailsInfo { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public decimal ResultSum { get; set; }
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();

        /// <summary>The cash part of the payments.</summary>
        public decimal CashPayment => CashPayments.Sum(payment => payment.Sum);

        public List<Guid> PrepaymentIds { get; set; } = new List<Guid>();
        public decimal PrepaymentSum { get; set; }
        public Document TextAfterCheque { get; set; }
    }

    public sealed class BillTask
    {
    }

    public sealed class OpenSessionTask
    {
    }

    public sealed class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public sealed class PayOutTask
    {
        public decimal Sum { get; set; }
    }

    public sealed class XReportTask
    {
    }

    public sealed class ZReportTask
    {
    }

    public sealed class GetCashRegisterStatusTask
    {
    }

    public sealed class CustomerDisplayTextTask
    {
    }

    public sealed class DirectIoCommand
    {
        public string Name { get; set; }
    }

    public sealed class DirectIoTask
    {
        public DirectIoCommand Command { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public sealed class OrganizationDetailsInfo
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string AccountingReasonCode { get; set; }
        public string Address { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
        int Number { get; }
        Guid? StornedOrderId { get; }
        IEnumerable<IOrderRootItem> Items { get; }
        IEnumerable<IPaymentItem> Payments { get; }
    }

    public interface IPaymentType
    {
        string Name { get; }
    }

    public interface IPaymentItem
    {
        decimal Sum { get; }
        IPaymentType Type { get; }
    }

    public interface ITaxCategory
    {
        decimal VatPercent { get; }
    }

    public interface IProduct
    {
        string Name { get; }
        string FullName { get; }
        string MeasuringUnitName { get; }
        ITaxCategory TaxCategory { get; }
    }

    public interface IService
    {
        string Name { get; }
        string MeasuringUnitName { get; }
    }

    public interface IProductSize
    {
        string Name { get; }
    }

    public interface IOrderModifierItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderRootItem
    {
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
        IEnumerable<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IService Service { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
        IEnumerable<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IProductSize Size { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IEnumerable<IOrderModifierItem> CommonModifiers { get; }
    }
}

namespace Brarovo.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Number
    }

    public class InputDialogResult
    {
    }

    public sealed class NumberInputDialogResult : InputDialogResult
    {
        public NumberInputDialogResult(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }

    /// <summary>A marked-up text (lines as elements).</summary>
    public sealed class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Returns the index of the chosen item, or -1 when the user cancels.</summary>
        int ShowChooserPopup(string title, IList<string> items);

        bool ShowOkCancelPopup(string title, string message);

        /// <summary>Returns null when the user cancels.</summary>
        InputDialogResult ShowInputDialog(string title, InputDialogTypes type);
    }
}

namespace Brarovo.Front.Api.Devices
{
    public interface IOperationDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }

    public interface ICashRegisterInfo
    {
        bool PrintOrderNumber { get; }
        bool FullCheque { get; }
    }

    public interface IChequeTaskProcessor
    {
    }

    public interface ICashRegister : IDisposable
    {
        Guid DeviceId { get; }
        string DeviceName { get; }
        void Start();
        void Stop();
        void RemoveDevice();
        void Setup(DeviceSettings newSettings);
        DeviceInfo GetDeviceInfo();
        CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context);
        CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager);
        CashRegisterResult GetCashRegisterData();
        CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task);
        CashRegisterDriverParameters GetCashRegisterDriverParameters();
        QueryInfoResult GetQueryInfo();
        void OpenDrawer(IUser cashier, IViewManager viewManager);
        bool IsDrawerOpened();
        DirectIoResult DirectIo(DirectIoTask task, IUser cashier);
        void CustomerDisplayText(CustomerDisplayTextTask task);
        void CustomerDisplayIdle(TimeSpan timeToIdle);
    }

    public interface ICashRegisterFactory
    {
        string FactoryCode { get; }
        string Description { get; }
        DeviceSettings DefaultDeviceSettings { get; }
        ICashRegister Create(Guid deviceId, CashRegisterSettings settings);
    }
}
