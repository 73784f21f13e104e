/*
 * Wraps a CashRegisterSettings object and exposes its stored device settings as typed properties.
 * It also declares static default definitions for the connection type (COM or TCP/IP), COM port,
 * baud rate list, IP address and IP port. Each default and its matching getter take their Name
 * from the same nameof, so a getter finds the stored setting created from that default by
 * comparing names. The constructor must receive the settings before any getter or
 * FiscalRegisterTaxItems is read.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Linq;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;

namespace Brarovo.Front.Api.DatecsCashRegister
{
    internal sealed class DatecsCashRegisterSettings
    {
        internal CashRegisterSettings _deviceSettings = null;
        
        /// <summary>
        /// Upper bound of the COM port number setting, which accepts 0 to 99.
        /// </summary>
        const int MAX_COMPORT_COUNT = 99;

        /// <summary>
        /// 65535 is the largest TCP port number, so the IP port setting accepts 0 to 65535.
        /// </summary>
        const int MAX_IPPORT_COUNT = 65535;

        public DatecsCashRegisterSettings(CashRegisterSettings settings)
        {
            _deviceSettings = settings;
        }
        
        /// <summary>
        /// Static field: every Label here is read from the resources once, with the culture current
        /// when the type is first used, and does not follow later culture changes.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultDeviceConnectionChoiceSetting = new DeviceCustomEnumSetting
        {
            Name = nameof(DeviceConnectionChoiceSetting),
            Label = Resource.ResourceManager.GetString("ConnectionTypeString", CultureInfo.CurrentCulture),
            IsList = false,
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue
                {
                    // COM is the value marked as default; TCP/IP is the alternative that uses the
                    // IP address and port settings.
                    Name = "COM",
                    IsDefault = true,
                    Label = "COM"
                },
                new DeviceCustomEnumSettingValue
                {
                    Name = "TCP/IP",
                    IsDefault = false,
                    Label = "TCP/IP"
                },
            }
        };
        
        public static readonly DeviceNumberSetting DefaultComPortSetting = new DeviceNumberSetting
        {
            Name = nameof(ComPortSetting),
            Label = Resource.ResourceManager.GetString("COMPortNumberString", CultureInfo.CurrentCulture),
            MinValue = 0,
            MaxValue = MAX_COMPORT_COUNT,
            SettingKind = DeviceNumberSettingKind.IntegerNumber
        };
        
        /// <summary>
        /// IsList is true and the choices come from the BaudRate enum through GetBaudrates.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultListCOMBaudRate = new DeviceCustomEnumSetting
        {
            Name = nameof(DatecsCashRegisteCOMBaudRate),
            Label = Resource.ResourceManager.GetString("BaudRateString", CultureInfo.CurrentCulture),
            IsList = true,
            Values = PluginDefaultHelpers.GetBaudrates()
        };
        
        /// <summary>
        /// Starts empty and accepts at most 50 characters.
        /// </summary>
        public static readonly DeviceStringSetting DefaultDatecsCashIPAddressSetting = new DeviceStringSetting
        {
            Name = nameof(DatecsCashIPAddress),
            Label = Resource.ResourceManager.GetString("IPAddressString", CultureInfo.CurrentCulture),
            Value = "",
            MaxLength = 50
        };
        
        public static readonly DeviceNumberSetting DefaultDatecsCashIPPortSetting = new DeviceNumberSetting
        {
            Name = nameof(DatecsCashIPPort),
            Label = Resource.ResourceManager.GetString("IPPortString", CultureInfo.CurrentCulture),
            MinValue = 0,
            MaxValue = MAX_IPPORT_COUNT,
            SettingKind = DeviceNumberSettingKind.IntegerNumber
        };


        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems
        {
            get
            {
                return _deviceSettings.FiscalRegisterTaxItems;
            }
        }

        /// <summary>
        /// Returns the first stored setting whose Name equals name, so a duplicate name leaves the
        /// later entries unreachable. Returns null when none matches, and throws
        /// InvalidCastException when the match is not of type T.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            return (T)_deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }

        public DeviceCustomEnumSetting DeviceConnectionChoiceSetting
        {
            get { return GetSetting<DeviceCustomEnumSetting>(nameof(DeviceConnectionChoiceSetting)); }
        }
        
        public DeviceNumberSetting ComPortSetting
        {
            get { return GetSetting<DeviceNumberSetting>(nameof(ComPortSetting)); }
        }

        /// <summary>
        /// The property name is kept exactly as spelled because DefaultListCOMBaudRate takes its
        /// Name from it through nameof.
        /// </summary>
        public DeviceCustomEnumSetting DatecsCashRegisteCOMBaudRate
        {
            get { return GetSetting<DeviceCustomEnumSetting>(nameof(DatecsCashRegisteCOMBaudRate)); }
        }
        
        public DeviceStringSetting DatecsCashIPAddress
        {
            get { return GetSetting<DeviceStringSetting>(nameof(DatecsCashIPAddress)); }
        }
        
        public DeviceNumberSetting DatecsCashIPPort
        {
            get { return GetSetting<DeviceNumberSetting>(nameof(DatecsCashIPPort)); }
        }
    }
}
