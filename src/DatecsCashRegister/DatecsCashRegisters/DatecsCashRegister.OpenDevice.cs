/*
 * Connects the printer object to the device over COM or TCP/IP according to the stored settings,
 * closing any existing connection first. A failed first open triggers one full retry: the printer
 * process is stopped, Init runs again, the transport is set anew and the connection is opened once
 * more. A second failure stops the device and throws DeviceNotStartedException with the localized
 * connection-failed text.
 */
using System.Globalization;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister : ICashRegister
	{
		private bool OpenDevice()
		{
			PluginContext.Log.InfoFormat(System.Reflection.MethodBase.GetCurrentMethod().Name + " :: started");
			// An open connection is closed first; if closing fails, the method throws at once
			// without trying to reconnect.
			if (_fP.connected_ToDevice)
			{
				if (_fP.CLOSE_CONNECTION() != SUCCESS_RESULT)
				{
					PluginContext.Log.Error(string.Format("{0} :: Error code - {1}, Error text - {2}", System.Reflection.MethodBase.GetCurrentMethod().Name, (int)_fP.lastError_Code, _fP.lastError_Message));
					PluginContext.Log.Error(string.Format("{0} :: ErrorEx code - {1}, ErrorEx text - {2}", System.Reflection.MethodBase.GetCurrentMethod().Name, (int)_fP.lastError_Code, _fP.lastError_Message));
					throw new DeviceNotStartedException(DatecsCashRegisterPlugin.Resourses.Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
				}
			}
			if (_isCom)
			{
				PluginContext.Log.Info(System.Reflection.MethodBase.GetCurrentMethod().Name + " :: Connecting by COM to " + (this._comPort) + ", baud is " + (this._baudRate));
				_errorCode = _fP.set_TransportType(FP3530.TTransportProtocol.itCOM);
				// A failing transport setting returns false with its code left in _errorCode,
				// without throwing.
				if (_errorCode != SUCCESS_RESULT)
				{
					return false;
				}
				// Port and baud rate are kept as text and parsed here, so a non-numeric value
				// throws FormatException.
				_errorCode = _fP.set_RS232(int.Parse(_comPort), int.Parse(_baudRate));
				if (_errorCode != SUCCESS_RESULT)
				{
					return false;
				}
			}
			else
			{
				PluginContext.Log.Info(string.Format("{0} :: Connecting by TCP/IP to {1}:{2}", System.Reflection.MethodBase.GetCurrentMethod().Name, _ipAddress, _ipPort));
				_errorCode = _fP.set_TransportType(FP3530.TTransportProtocol.itTCPIP);
				if (_errorCode != SUCCESS_RESULT)
				{
					return false;
				}
				_errorCode = _fP.set_TCPIP(_ipAddress, (ushort) this._ipPort);
				if (_errorCode != SUCCESS_RESULT)
				{
					return false;
				}
			}
			_errorCode = _fP.OPEN_CONNECTION();
			var open_isCorrect = true;
			// On the retry path, the transport and address have to be set again after
			// StopFiscalPrinterProcess and Init, before the second open.
			if (_errorCode != SUCCESS_RESULT)
			{
				StopFiscalPrinterProcess();
				Init();
				_fP.set_TransportType(_isCom ? FP3530.TTransportProtocol.itCOM : FP3530.TTransportProtocol.itTCPIP);
				if (_isCom)
					_fP.set_RS232(int.Parse(_comPort), int.Parse(_baudRate));
				else
					_fP.set_TCPIP(_ipAddress, (ushort) this._ipPort);
				_errorCode = _fP.OPEN_CONNECTION();
				if (_errorCode != SUCCESS_RESULT)
				{
					open_isCorrect = false;
				}
			}
			if (!open_isCorrect)
			{
				PluginContext.Log.Error(System.Reflection.MethodBase.GetCurrentMethod().Name + " :: Connection failed.");
				PluginContext.Log.Error(string.Format("{0} :: Error code - {1}, Error text - {2}", System.Reflection.MethodBase.GetCurrentMethod().Name, (int)_fP.lastError_Code, _fP.lastError_Message));
				PluginContext.Log.Error(string.Format("{0} :: ErrorEx code - {1}, ErrorEx text - {2}", System.Reflection.MethodBase.GetCurrentMethod().Name, (int)_fP.lastError_Code, _fP.lastError_Message));
				// Stop runs before the exception, so the device is left stopped.
				Stop();
				throw new DeviceNotStartedException(DatecsCashRegisterPlugin.Resourses.Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
			}

			PluginContext.Log.InfoFormat("{0} :: Device: {1} ({2}) was opened", System.Reflection.MethodBase.GetCurrentMethod().Name, DeviceName, _deviceId);
			PluginContext.Log.Info(System.Reflection.MethodBase.GetCurrentMethod().Name + " :: finished.");
			// Reaching here means the connection opened, so the result is true; false comes only
			// from the transport setting steps above.
			return open_isCorrect;
		}
    }
}
