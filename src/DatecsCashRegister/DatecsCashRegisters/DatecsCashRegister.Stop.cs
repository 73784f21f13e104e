/*
 * Shuts down the Datecs cash register device. Stop closes the connection of `_fP` if it is
 * connected, drops the reference and sets `_state` to Off. If that throws, it logs `_fP`'s error
 * codes, sets `_state` to Failure, clears `_fP` and calls Stop again. StopFiscalPrinterProcess is
 * a separate static helper that Stop does not call.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister : ICashRegister
    {
        /// <summary>
        /// Ends external processes whose ProcessName exactly matches `FR_PROCESS_NAME`, using a
        /// case-sensitive ordinal string comparison.
        /// </summary>
        private static void StopFiscalPrinterProcess()
        {
            // Kills every matching process, not only the first one found.
            foreach (var p in Process.GetProcesses())
                if (p.ProcessName == FR_PROCESS_NAME)
                    p.Kill();
        }

        #region Реализация ICashRegister

        /// <summary>
        /// Once `_fP` is null, a call skips all device work and leaves `_state` unchanged.
        /// </summary>
        public void Stop()
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            try
            {

                if (_fP != null)
                {
                    // A disconnected `_fP` is not closed, but it is still released and `_state`
                    // still becomes Off.
                    if (_fP.connected_ToDevice)
                    {
                        _fP.CLOSE_CONNECTION();
                    }
                    _fP = null;

                    PluginContext.Log.Info(string.Format("{0} :: Device: {1} ({2}) was stopped", MethodBase.GetCurrentMethod().Name, DeviceName, _deviceId));
                    // `_state` becomes Off only when there was a device object to release.
                    _state = State.Off;
                }
            }
            catch (DeviceException ex)
            {
                PluginContext.Log.Error(string.Format("{0}: {1} ({2}) was stopped, because printer couldn't be open.", MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
                // The error details are read from `_fP` before it is cleared, because afterwards
                // they are no longer reachable.
                PluginContext.Log.Error(string.Format("{0} :: Error code - {1}, Error text - {2}", MethodBase.GetCurrentMethod().Name, (int)_fP.LastError, _fP.LastErrorText));
                PluginContext.Log.Error(
                    string.Format("{0} :: ErrorEx code - {1}, ErrorEx text - {2}", MethodBase.GetCurrentMethod().Name,
                        (int)_fP.LastErrorEx, _fP.LastErrorExText));
                PluginContext.Log.Error(ex.Message ?? "");
                _state = State.Failure;
                // _fP is cleared first, so this call closes nothing again and _state stays Failure.
                _fP = null;
                Stop();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(
                    string.Format("{0}: {1} ({2}) internal error.", MethodBase.GetCurrentMethod().Name, DeviceName,
                        DeviceId));
                PluginContext.Log.Error(
                    string.Format("{0} :: Error code - {1}, Error text - {2}", MethodBase.GetCurrentMethod().Name,
                        (int)_fP.LastError, _fP.LastErrorText));
                PluginContext.Log.Error(
                    string.Format("{0} :: ErrorEx code - {1}, ErrorEx text - {2}", MethodBase.GetCurrentMethod().Name,
                        (int)_fP.LastErrorEx, _fP.LastErrorExText));
                PluginContext.Log.Error(ex.Message ?? "");
                _state = State.Failure;
                _fP = null;
                // Clearing `_fP` first makes the recursive call only log its started and finished
                // lines, so `_state` stays Failure.
                Stop();
            }
            // Runs after both the normal path and the handled error paths, because neither catch
            // block rethrows.
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");

        }
        #endregion
    }
}
