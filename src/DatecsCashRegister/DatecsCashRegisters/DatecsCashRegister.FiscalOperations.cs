/*
 * Implements the device's cash operations: opening a session, paying cash in and out, and printing
 * X and Z reports, plus two helpers used while a receipt is built. Each public operation first
 * calls CheckStarted, runs its one device command, if it has one, inside FiscalCommand, logs, and
 * returns the register data read afterwards by GetCashRegisterData. Pay-in and pay-out send the
 * same command and differ only by the sign of the amount, while the two reports share one command
 * with a different argument. InitOpenReceipt opens a fiscal receipt and derives the value returned
 * through UNP, and AddTextInCheque prints text lines after the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.UI;

// ReSharper disable ReturnTypeCanBeNotNullable

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister : ICashRegister
    {
        #region Фискальные операции

        /// <summary>
        /// Sends nothing to the device: after the started check it only logs and returns the
        /// current register data.
        /// </summary>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            CheckStarted();
            PluginContext.Log.InfoFormat("Device: {0} ({1}). Session opened.", DeviceName, _deviceId);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            return GetCashRegisterData();
        }

        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");
            // Receives the command's output text, which is only written to the debug log at the
            // end.
            var outputValue = string.Empty;

            CheckStarted();
            // The sum goes to the device as text made with the F2 pattern.
            var cash = SalesHelper.DecimalToFormattedStrings(task.Sum, "F2");
            FiscalCommand(
                () => ExecuteCommands.CmdCommand(
                    _fP, COMMAND_CHASH_IN_CASH_OUT, cash,
                    ref outputValue
                )
            );


            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayIn.", DeviceName, _deviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished. cash : {cash}. outputValue : {outputValue}");
            return GetCashRegisterData();
        }

        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");

            var outputValue = string.Empty;
            CheckStarted();
            // Pay-out reuses the pay-in command with a minus sign put before the formatted sum;
            // that sign alone tells the two operations apart.
            var cash = "-" + SalesHelper.DecimalToFormattedStrings(task.Sum, "F2");
            FiscalCommand(
                () => ExecuteCommands.CmdCommand(
                    _fP, COMMAND_CHASH_IN_CASH_OUT, cash,
                    ref outputValue
                )
            );

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayOut.", DeviceName, _deviceId);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished. : cash : {cash}. outputValue : {outputValue}");
            return GetCashRegisterData();
        }

        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            // Receives the command's output; the X and Z reports differ only in the argument
            // constant passed with the shared command.
            var errorCode = string.Empty;
            CheckStarted();
            FiscalCommand(
                () => ExecuteCommands.CmdCommand(
                    _fP, CMD_Z_X_REPORT, X_REPORNT,
                    ref errorCode
                )
            );
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. X-Report printed.", DeviceName, _deviceId);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            return GetCashRegisterData();
        }

        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier,
            IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            CheckStarted();
            var errorCode = string.Empty;
            FiscalCommand(
                () => ExecuteCommands.CmdCommand(
                    _fP, CMD_Z_X_REPORT, PRINT_Z_REPORNT,
                    ref errorCode
                )
            );
            PluginContext.Log.InfoFormat("Device: {0} ({1}). Z-Report printed.", DeviceName, _deviceId);

            // The command output is logged only here, on finish.
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished. errorCode : {errorCode}");
            return GetCashRegisterData();
        }
        /// <summary>
        /// Prints each non-blank string, trimmed, as its own text line after the total, one device
        /// command per string; null, empty and whitespace-only strings send nothing.
        /// </summary>
        void AddTextInCheque(IEnumerable<string> strings)
        {
            strings.Where(text => !string.IsNullOrWhiteSpace(text)).ForEach(
                text =>
                {
                    FiscalCommand(
                        () => ExecuteReceiptFiscal.PrintTextAfterTotal(
                            _fP, text?.Trim()
                        )
                    );
                }
            );
        }
        /// <summary>
        /// Reads the operator code and till number from the printer object before it sends the
        /// fiscal-open command with an empty argument.
        /// </summary>
        void InitOpenReceipt(out string operatorNumber, out string tillNumber, out string UNP)
        {
            operatorNumber = _fP.Operator_Code.ToString();
            tillNumber = _fP.Till_Number.ToString();
            var output = "";
            FiscalCommand(
                () => ExecuteCommands.CmdCommand(
                    _fP, CMD_FISCAL_OPEN, "",
                    ref output
                )
            );
            // The last cheque number is parsed from the open command's output and combined with
            // the printer object and the operator code into UNP, so UNP depends on that open
            // having produced output.
            var lastChequeNumber = SalesHelper.TryGetLastChequeNumber(output);
            UNP = SalesHelper.GetUNP(
                _fP,
                lastChequeNumber, operatorNumber
            );
        }
        #endregion
    }
}
