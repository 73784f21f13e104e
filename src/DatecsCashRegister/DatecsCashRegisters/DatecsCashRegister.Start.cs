/*
 * Starts the device. Init reads the connection values from the stored settings and creates the
 * driver COM object. OpenDevice then connects, and the driver's status flag is checked. A failed
 * connection sets state Error, stops the device and throws DeviceNotStartedException. A
 * DeviceException sets state Failure, stops and throws the same exception. Any other exception
 * sets Failure and stops without rethrowing.
 */
using System;
using System.Reflection;
using System.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions; 
using System.Globalization;
using Resourses = Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister : ICashRegister
    {
        #region Запуск

        public void Start()
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            // State stays Starting until one of the outcomes below replaces it.
            _state = Data.Device.State.Starting;

            bool isOpened = true;
            try
            {
                Init();
                isOpened = OpenDevice();
                // Both the driver's connection-status flag and OpenDevice's result must be true
                // for the start to succeed.
                if (!_fP.checkDeviceStatusOnCheckConnection || !isOpened)
                {
                    PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod()?.Name} :: Device: {DeviceName} ({DeviceId}) wasn't started.");
                    PluginContext.Log.Error($"{MethodBase.GetCurrentMethod()?.Name} :: Error code - {(int)_fP.lastError_Code}, Error text - {_fP.lastError_Message}");
                    PluginContext.Log.Error($"{MethodBase.GetCurrentMethod()?.Name} :: ErrorEx code - {(int)_fP.lastError_Code}, ErrorEx text - {_fP.lastError_Message}");
                    // State Error is set before Stop, so the failure stays visible through
                    // GetDeviceInfo.
                    _state = Data.Device.State.Error;
                    Stop();
                    throw new DeviceNotStartedException(Resourses.Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
                }
                _state = Data.Device.State.Started;
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod()?.Name} :: Device: {DeviceName} ({DeviceId}) was started");
            }
            catch (DeviceException ex)
            {
                // Reached, for example, when Init cannot create the COM object.
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod()?.Name}: {DeviceName} ({DeviceId}) was stopped, because printer couldn't be open.");

                // _fP is null when the COM object was never created, so the driver's error fields
                // are read only when it exists.
                if (_fP != null)
                {
                    PluginContext.Log.Error($"{MethodBase.GetCurrentMethod()?.Name} :: Error code - {(int)_fP.lastError_Code}, Error text - {_fP.lastError_Message}");
                    PluginContext.Log.Error($"{MethodBase.GetCurrentMethod()?.Name} :: ErrorEx code - {(int)_fP.lastError_Code}, ErrorEx text - {_fP.lastError_Message}");
                }
                PluginContext.Log.Error(ex.Message ?? "");
                _state = Data.Device.State.Failure;
                Stop();
                throw new DeviceNotStartedException(Resourses.Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
            }
            catch (Exception ex)
            {
                // This path does not rethrow. The caller sees Start return normally and must check
                // the Failure state.
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod()?.Name}: {DeviceName} ({DeviceId}) internal error.");
                PluginContext.Log.Error(ex.Message ?? "");
                _state = Data.Device.State.Failure;
                Stop();
            }
        }

        /// <summary>
        /// Инициализация использования устройства 
        /// </summary>
        private void Init()
        {
            // The baud rate is the Label of the default choice, or null when no choice list or
            // default exists.
            _baudRate = _datecsCashRegisterSettings.DatecsCashRegisteCOMBaudRate.Values?.Where(x => x.IsDefault)?.FirstOrDefault()?.Label;
            // True only when the default choice's Name is exactly "COM". A missing choice means
            // non-COM.
            _isCom = (_datecsCashRegisterSettings.DeviceConnectionChoiceSetting.Values?.Where(x => x.IsDefault)?.FirstOrDefault()?.Name == "COM");
            _comPort = _datecsCashRegisterSettings.ComPortSetting.Value.ToString();
            _ipAddress = _datecsCashRegisterSettings.DatecsCashIPAddress.Value;
            // A null port becomes 0.
            _ipPort = (int)_datecsCashRegisterSettings.DatecsCashIPPort.Value.GetValueOrDefault();
            try
            {
                // Creates the driver by its ProgID. Every later _fP call depends on this step
                // having succeeded.
                _fP = Microsoft.VisualBasic.Interaction.CreateObject(_progID);
            }
            catch (Exception ex)
            {
                // State Error is set here, and Start's catch then changes it to Failure.
                _state = Data.Device.State.Error;
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " ::", ex);
                throw new DeviceException(Resourses.Resource.ResourceManager.GetString("COMObjectNotFoundString", CultureInfo.CurrentCulture));
            }
        }

        #endregion Запуск

    }

}
