/*
 * Builds the default settings template for the Datecs cash register driver and creates driver
 * instances from per-device settings. The template is assembled once, in the constructor. It
 * starts with the generic device settings, gathered by reflection from the public static fields of
 * DatecsCashRegisterSettings. It then adds a row-width setting, a single-choice OFD protocol
 * setting, payment types taken from the PaymentMode enum and a fixed tax table. Labels are read
 * from the resource manager in the culture current at construction, so they do not follow later
 * culture changes.
 */
using Microsoft.CSharp.RuntimeBinder;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
using Brarovo.Front.Api.DatecsCashRegisterPlugin;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DatecsCashRegisterTypes = Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisterTypes;

namespace Brarovo.Front.Api.DatecsCashRegister
{
    /// <summary>
    /// Фабрика касс.
    /// </summary>
    internal sealed class DatecsCashRegisterFactory : ICashRegisterFactory
    {
        /// <summary>
        /// One text serves as the factory code, the description and the friendly name.
        /// </summary>
        private const string _cashRegisterName = "Datecs Cash Register Driver";

        #region Constructors

        public DatecsCashRegisterFactory()
        {
            // Built once, and every read of DefaultDeviceSettings returns this same object.
            DefaultDeviceSettings = InitDefaultDeviceSettings();
        }

        #endregion Constructors

        #region Publics

        /// <summary>
        /// Возвращает код фабрики.
        /// </summary>
        public string FactoryCode
        {
            get
            {
                return _cashRegisterName;
            }
        }

        /// <summary>
        /// Возвращает описание драйвера кассы.
        /// </summary>
        public string Description
        {
            get
            {
                return _cashRegisterName;
            }
        }

        public DeviceSettings DefaultDeviceSettings { get; }

        /// <summary>
        /// Создает экземпляр устройства.
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства.</param>
        /// <param name="settings">Настройки устройства.</param>
        /// <returns></returns>
        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            // Each call returns a new DatecsCashRegister bound to the given device id. Null
            // settings are rejected before anything is built.
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            return new DatecsCashRegister.DatecsCashRegisters
                        .DatecsCashRegister(deviceId, settings);
        }

        #endregion Publics

        #region Supporting methods

        private CashRegisterSettings InitDefaultDeviceSettings()
        {
            const int DefaultFont0Width = 42;
            const int MaxFont0Width = 100;
            const int MinFont0Width = 10;
            CashRegisterSettings result = new CashRegisterSettings
            {
                FactoryCode = this.FactoryCode,
                Description = this.Description,
                FriendlyName = this.FactoryCode,
                Settings = new List<DeviceSetting>(typeof(DatecsCashRegisterSettings)
                    .GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(info => (DeviceSetting)info.GetValue(null)))
            };

            // Sets the characters per row for font 0 as an integer, with default 42 and accepted
            // range 10 to 100.
            result.Font0Width = new DeviceNumberSetting
            {
                Name = nameof(CashRegisterSettings.Font0Width),
                Value = DefaultFont0Width,
                Label = Resource.ResourceManager.GetString("SymbolsPerRowString", CultureInfo.CurrentCulture),
                MaxValue = MaxFont0Width,
                MinValue = MinFont0Width,
                SettingKind = DeviceNumberSettingKind.Integer,
            };

            result.OfdProtocolVersion = new DeviceCustomEnumSetting
            {
                Name = nameof(CashRegisterSettings.OfdProtocolVersion),
                Label = Resource.ResourceManager.GetString("OfdString", CultureInfo.CurrentCulture),
                Values = new List<DeviceCustomEnumSettingValue>
                {
                    new DeviceCustomEnumSettingValue
                    {
                        // This is the only choice. It has an empty name, is marked as default and
                        // uses the same resource label as the setting itself.
                        Name = string.Empty,
                        IsDefault = true,
                        Label = Resource.ResourceManager.GetString("OfdString",CultureInfo.CurrentCulture)
                    }
                }
            };

            result.FiscalRegisterPaymentTypes = GetPaymentTypes();
            result.FiscalRegisterTaxItems = GetTaxes();
            return result;
        }

        /// <summary>
        /// Получаем типы платежей
        /// </summary>
        /// <returns></returns>
        private List<FiscalRegisterPaymentType> GetPaymentTypes()
        {
            List<FiscalRegisterPaymentType> result = new List<FiscalRegisterPaymentType>();
            // Each enum name is parsed back to its value. Id is the numeric value as a string and
            // Name is the enum name, so a member with value 2 yields Id "2".
            foreach (var item in Enum.GetNames(typeof(DatecsCashRegisterTypes.PaymentMode)))
            { 
                Enum.TryParse(item, out DatecsCashRegisterTypes.PaymentMode paymentMode);
                result.Add(new FiscalRegisterPaymentType()
                {
                    Id = ((int)paymentMode).ToString(),
                    Name = paymentMode.ToString()
                });
            }
            return result;
        }
        /// <summary>
        /// Получаем условия налогайобложения
        /// </summary>
        /// <returns></returns>
        private List<FiscalRegisterTaxItem> GetTaxes()
        {
            // Defines four fixed tax groups with rates 0, 20, 20 and 9. The first argument is the
            // code and the last is the display label.
            return new List<FiscalRegisterTaxItem>()
            {
                new FiscalRegisterTaxItem("A", true, false,0.0m, "А"),
                new FiscalRegisterTaxItem("Б", true, false,20.0m, "Б"),
                new FiscalRegisterTaxItem("В", true, false,20.0m, "В"),
                new FiscalRegisterTaxItem("Г", true, false,9.0m, "Г"),
            };

        }
        #endregion Supporting methods
    }
}
