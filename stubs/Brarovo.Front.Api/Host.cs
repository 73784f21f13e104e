// A plain stand-in for the POS host's services behind PluginContext (the host program itself is
// not rebuilt): a log on standard error, registrations, the terminal's culture and its change
// notification, the registers' flags, the orders that the host holds, messages, the data folder,
// loading a plug-in and filling in a device's settings. No UI and no licensing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.Host
{
    public sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + " " + exception);
        public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));

        private static void Write(string level, string text) => Console.Error.WriteLine("[" + level + "] " + text);
    }

    public sealed class HostTerminalSettings : IHostTerminalSettings
    {
        public CultureInfo Culture { get; set; }
        public CultureInfo UICulture { get; set; }
    }

    public sealed class CashRegisterInfo : ICashRegisterInfo
    {
        public bool PrintOrderNumber { get; set; }
        public bool FullCheque { get; set; }
    }

    public sealed class HostOperations : IOperationService
    {
        private readonly List<ICashRegisterFactory> _factories = new List<ICashRegisterFactory>();
        private readonly List<IChequeTaskProcessor> _processors = new List<IChequeTaskProcessor>();

        public IReadOnlyList<ICashRegisterFactory> CashRegisterFactories => _factories;
        public IReadOnlyList<IChequeTaskProcessor> ChequeTaskProcessors => _processors;
        public HostTerminalSettings TerminalSettings { get; } = new HostTerminalSettings();
        public Dictionary<Guid, CashRegisterInfo> CashRegisters { get; } = new Dictionary<Guid, CashRegisterInfo>();
        public Dictionary<Guid, IOrder> Orders { get; } = new Dictionary<Guid, IOrder>();

        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory)
        {
            if (_factories.Any(registered => registered.FactoryCode == factory.FactoryCode))
                throw new PaymentSystemRegistrationException($"A cash register factory '{factory.FactoryCode}' is already registered.");
            _factories.Add(factory);
            return Disposable.Create(() => _factories.Remove(factory));
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            _processors.Add(processor);
            return Disposable.Create(() => _processors.Remove(processor));
        }

        public IHostTerminalSettings GetHostTerminalSettings() => TerminalSettings;

        /// <summary>The register's flags; a register that the host has not set up yet gets both off.</summary>
        public ICashRegisterInfo TryGetCashRegisterInfoById(Guid cashRegisterId)
        {
            if (!CashRegisters.TryGetValue(cashRegisterId, out var info))
                CashRegisters[cashRegisterId] = info = new CashRegisterInfo();
            return info;
        }

        public IOrder TryGetOrderById(Guid orderId) => Orders.TryGetValue(orderId, out var order) ? order : null;

        public IOrder GetOrderById(Guid orderId) =>
            TryGetOrderById(orderId) ?? throw new KeyNotFoundException($"Order {orderId} not found.");

        public void AddNotificationMessage(string title, string message) => Console.WriteLine($"[notification] {title}: {message}");

        public void AddWarningMessage(string title, string message) => Console.WriteLine($"[warning] {title}: {message}");
    }

    public sealed class HostNotifications : INotificationService
    {
        private readonly Subject<Tuple<CultureInfo, CultureInfo>> _cultureChanged = new Subject<Tuple<CultureInfo, CultureInfo>>();

        public IObservable<Tuple<CultureInfo, CultureInfo>> CurrentCultureChanged => _cultureChanged;

        public void FireCultureChanged(CultureInfo culture, CultureInfo uiCulture) =>
            _cultureChanged.OnNext(Tuple.Create(culture, uiCulture));
    }

    public sealed class HostIntegration : IIntegrationService
    {
        /// <summary>The host's data folder setting; by default "data" under the working folder.</summary>
        public string DataStorageDirectoryPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "data");

        public string GetDataStorageDirectoryPath() => DataStorageDirectoryPath;
    }

    public sealed class OperationDataContext : IOperationDataContext
    {
        private string _customData;

        public string GetCustomData() => _customData;

        public void SetCustomData(string data) => _customData = data;
    }

    /// <summary>The host: its services, set into PluginContext, and the plug-ins that it loads.</summary>
    public sealed class FrontHost
    {
        private bool _shutdownRequested;

        public FrontHost(CultureInfo culture)
        {
            Operations.TerminalSettings.Culture = culture;
            Operations.TerminalSettings.UICulture = culture;
            PluginContext.Log = Log;
            PluginContext.Operations = Operations;
            PluginContext.Notifications = Notifications;
            PluginContext.Integration = Integration;
            PluginContext.ShutdownHandler = () => _shutdownRequested = true;
        }

        public ConsoleLog Log { get; } = new ConsoleLog();
        public HostOperations Operations { get; } = new HostOperations();
        public HostNotifications Notifications { get; } = new HostNotifications();
        public HostIntegration Integration { get; } = new HostIntegration();

        /// <summary>
        /// Creates the IFrontPlugin class of the assembly. A plug-in that asks to be shut down while it
        /// loads is disposed, and null is returned.
        /// </summary>
        public IFrontPlugin Load(Assembly pluginAssembly)
        {
            _shutdownRequested = false;
            var pluginType = pluginAssembly.GetTypes().Single(type => typeof(IFrontPlugin).IsAssignableFrom(type) && !type.IsAbstract);
            var plugin = (IFrontPlugin)Activator.CreateInstance(pluginType);
            if (!_shutdownRequested)
                return plugin;
            plugin.Dispose();
            return null;
        }

        public void ChangeCulture(CultureInfo culture)
        {
            Operations.TerminalSettings.Culture = culture;
            Operations.TerminalSettings.UICulture = culture;
            Notifications.FireCultureChanged(culture, culture);
        }

        /// <summary>
        /// A copy of a factory's default settings with the values that the user chose, by setting name:
        /// a number, a text, or the name or label of the chosen value of a list, which is marked IsDefault.
        /// </summary>
        public static CashRegisterSettings ChooseSettings(DeviceSettings defaults, IDictionary<string, string> chosen, bool autorun)
        {
            var source = (CashRegisterSettings)defaults;
            return new CashRegisterSettings
            {
                FactoryCode = source.FactoryCode,
                Description = source.Description,
                FriendlyName = source.FriendlyName,
                Autorun = autorun,
                Font0Width = source.Font0Width,
                OfdProtocolVersion = source.OfdProtocolVersion,
                FiscalRegisterPaymentTypes = source.FiscalRegisterPaymentTypes,
                FiscalRegisterTaxItems = source.FiscalRegisterTaxItems,
                Settings = source.Settings.Select(setting => ChooseSetting(setting, chosen)).ToList()
            };
        }

        private static DeviceSetting ChooseSetting(DeviceSetting setting, IDictionary<string, string> chosen)
        {
            var isChosen = chosen.TryGetValue(setting.Name, out var value);
            switch (setting)
            {
                case DeviceCustomEnumSetting list:
                    return new DeviceCustomEnumSetting
                    {
                        Name = list.Name,
                        Label = list.Label,
                        IsList = list.IsList,
                        Values = list.Values.Select(item => new DeviceCustomEnumSettingValue
                        {
                            Name = item.Name,
                            Label = item.Label,
                            IsDefault = isChosen ? item.Name == value || item.Label == value : item.IsDefault
                        }).ToList()
                    };
                case DeviceNumberSetting number:
                    return new DeviceNumberSetting
                    {
                        Name = number.Name,
                        Label = number.Label,
                        MinValue = number.MinValue,
                        MaxValue = number.MaxValue,
                        SettingKind = number.SettingKind,
                        Value = isChosen ? decimal.Parse(value, CultureInfo.InvariantCulture) : number.Value
                    };
                case DeviceStringSetting text:
                    return new DeviceStringSetting
                    {
                        Name = text.Name,
                        Label = text.Label,
                        MaxLength = text.MaxLength,
                        Value = isChosen ? value : text.Value
                    };
                default:
                    return setting;
            }
        }
    }
}
