/*
 * Applies new device settings and provides the state snapshots used to detect a retried cheque.
 * GetStateBefore restores the snapshot stored in the operation context, and GetCurrentState reads
 * the device's total income. The four-argument IsChequeOperationSuccessful compares the two. Setup
 * restarts the connection only when a connection setting changed and Autorun is set. In every case
 * it stores the new settings and rebuilds the register info.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Models;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
  sealed partial class DatecsCashRegister : ICashRegister
  {
    /// <summary>
    /// Returns true when either total is unknown, or when the income moved by exactly the expected
    /// amount. For example, before 100, now 150, expected 50 gives true; before 100, now 100,
    /// expected 50 gives false. Only the total-income figures are compared.
    /// </summary>
    private bool IsChequeOperationSuccessful(VerifierState stateBefore, VerifierState currentState, decimal expectedCashSumDiff,
      decimal expectedTotalIncomeSumDiff)
    {
      if (currentState.TotalIncomeSum == null || stateBefore.TotalIncomeSum == null || currentState.TotalIncomeSum - stateBefore.TotalIncomeSum == expectedTotalIncomeSumDiff)
      {
        // Logs only when both totals are known, which is the case where the difference was
        // actually checked.
        if (currentState.TotalIncomeSum != null && stateBefore.TotalIncomeSum != null)
          PluginContext.Log.InfoFormat($"Total income sum deviation: expected diff: {expectedTotalIncomeSumDiff}, but actual diff is: {currentState.TotalIncomeSum.Value - stateBefore.TotalIncomeSum.Value}");

        return true;
      }

      return false;
    }

    private VerifierState GetCurrentState()
    {
      var totalIncomeSum = GetTotalIncomeSum();
      return new VerifierState
      {
        TotalIncomeSum = totalIncomeSum
      };
    }

    /// <summary>
    /// Returns null when the context holds no data. The caller treats that as a first attempt and
    /// stores the current state.
    /// </summary>
    private static VerifierState GetStateBefore(IOperationDataContext operationDataContext)
    {
      if (string.IsNullOrEmpty(operationDataContext.GetCustomData()))
        return null;

      return VerifierState.DeserializeState(operationDataContext.GetCustomData());
    }

    public void RemoveDevice()
    {
      PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}) was removed.", DeviceName, _deviceId);
      // Stop runs after logging; removal does nothing else here.
      Stop();
    }

    public void Setup(DeviceSettings newSettings)
    {
      PluginHelpers.Debug(PluginContext.Log,
        MethodBase.GetCurrentMethod().Name + " :: started.");

      // Wraps the base settings so the Datecs-specific connection values can be read.
      var newCashRegisterSettings = new DatecsCashRegisterSettings((CashRegisterSettings)newSettings);

      // Compares the default connection type, the default baud-rate name, the COM port, the IP
      // address and the IP port. A missing choice list compares as an empty string. A restart
      // happens only when at least one differs and Autorun is on.
      if (((_datecsCashRegisterSettings.DeviceConnectionChoiceSetting.Values?
            .FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty) != (newCashRegisterSettings.DeviceConnectionChoiceSetting.Values?
            .FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
          || (_datecsCashRegisterSettings.DatecsCashRegisteCOMBaudRate.Values?
            .FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty) != (newCashRegisterSettings.DatecsCashRegisteCOMBaudRate.Values?
                                                        .FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
          || _datecsCashRegisterSettings.ComPortSetting.Value != newCashRegisterSettings.ComPortSetting.Value
          || _datecsCashRegisterSettings.DatecsCashIPAddress.Value != newCashRegisterSettings.DatecsCashIPAddress.Value
          || _datecsCashRegisterSettings.DatecsCashIPPort.Value != newCashRegisterSettings.DatecsCashIPPort.Value)
          && newSettings.Autorun)
      {
        // The device is stopped before the settings are replaced, because Start's Init reads the
        // connection values from the stored settings.
        Stop();
        _cashRegisterSettings = (CashRegisterSettings)newSettings;
        _datecsCashRegisterSettings = newCashRegisterSettings;
        Start();
      }
      else
      {
        // No restart here. New connection values take effect only at the next Start.
        _cashRegisterSettings = (CashRegisterSettings)newSettings;
        _datecsCashRegisterSettings = newCashRegisterSettings;
      }

      // Rebuilds the register info from the new settings after either branch.
      InitCashRegisterInfo();

      PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: Device: '{DeviceName} ({_deviceId})' was setup");


      // An IP port of 0 is logged as an empty value.
      PluginContext.Log.InfoFormat("Device Settings :: Connection type: " +
                                   $"{_datecsCashRegisterSettings.DeviceConnectionChoiceSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty}" +
                                   $", COM Port: {_datecsCashRegisterSettings.ComPortSetting.Value}, Baud Rate: {_datecsCashRegisterSettings.DatecsCashRegisteCOMBaudRate.Values?.FirstOrDefault(x => x.IsDefault)?.Label ?? string.Empty}" +
                                   $", IP Address: {_datecsCashRegisterSettings.DatecsCashIPAddress.Value}, IP Port: {(_datecsCashRegisterSettings.DatecsCashIPPort.Value == 0 ? (object)"" : _datecsCashRegisterSettings.DatecsCashIPPort.Value)}"
      );
      PluginHelpers.Debug(PluginContext.Log,
        MethodBase.GetCurrentMethod().Name + " :: finished.");
    }
  }
}
