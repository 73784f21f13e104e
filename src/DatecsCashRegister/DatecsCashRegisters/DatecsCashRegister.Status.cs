/*
 * Reads state from the Datecs printer and describes what the driver supports. GetCashRegisterData
 * combines the drawer cash, the total income, the storage serial number and a document number into
 * a CashRegisterResult. Status and drawer queries send CMD_PRINTER_STATUS with "P" or "D". The
 * two-argument IsChequeOperationSuccessful guards against reprinting. On the first attempt it
 * stores a snapshot of the total income in the operation context. On a retry it checks whether the
 * totals already moved by this cheque's amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Models;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    sealed partial class DatecsCashRegister : ICashRegister
    {
        #region Методы
        /// <summary>
        /// Получить состояние кассы
        /// </summary>
        /// <param name="documentNumber"></param>
        /// <returns>Состояние кассы</returns>
        public CashRegisterResult GetCashRegisterData(Int32? documentNumber)
        {
            PluginHelpers.Debug(PluginContext.Log, System.Reflection.MethodBase.GetCurrentMethod().Name + " :: started.");
            //сумма в денежном ящике
            decimal cashSum = GetCashSum();
            //сумма внесений
            decimal totalIncomeSum = GetTotalIncomeSum();
            //серийный номер фискального накопителя
            dynamic storageSerialNumber = _fP.device_Number_Serial;
            //последний номер внесения/выплаты
            if (documentNumber == null)
            {
                // When no number is given, the driver's AllReceipt_Count is used.
                documentNumber = _fP.AllReceipt_Count;
            }
            // Only the cash sum, income, serial number, document number and the local time string
            // are filled; the other fields are null.
            CashRegisterResult cashRegisterResult = new CashRegisterResult(
                cashSum,
                totalIncomeSum,
                null,
                storageSerialNumber,
                documentNumber,
                null,
                null,
                DateTime.Now.ToString(),
                null,
                null,
                null
            );
            PluginHelpers.Debug(PluginContext.Log, JsonConvert.SerializeObject(cashRegisterResult, Formatting.Indented));
            PluginHelpers.Debug(PluginContext.Log, System.Reflection.MethodBase.GetCurrentMethod().Name + " :: finished.");
            return cashRegisterResult;
        }

        internal decimal GetCashSum()
        {
            string err = "";
            string cashSum = "";
            string servIn = "";
            string servOut = "";
            // Only the cashSum output is used. The error and service in/out outputs are ignored.
            FiscalCommand(() => ExecuteCommands.GetCashInfo(_fP, ref err, ref cashSum, ref servIn, ref servOut));
            return SalesHelper.StringToDecimal(cashSum);
        }
        internal decimal GetTotalIncomeSum()
        {
            // Option "0" is passed to GetAdditionalDailyInfo. Its eight sums are combined by
            // SalesHelper.GetTotalIncomeSum.
            string Option = "0";
            string SumA = string.Empty;
            string SumB = string.Empty;
            string SumC = string.Empty;
            string SumD = string.Empty;
            string SumE = string.Empty;
            string SumF = string.Empty;
            string SumG = string.Empty;
            string SumH = string.Empty;
            // Runs through ExecuteCommand, so a failed read cancels any open receipt and throws
            // PaymentActionFailedException.
            ExecuteCommand(() => ExecuteCommands.GetAdditionalDailyInfo(_fP, Option, ref SumA, ref SumB, ref SumC, ref SumD, ref SumE, ref SumF, ref SumG, ref SumH));
            return SalesHelper.GetTotalIncomeSum(SumA, SumB, SumC, SumD, SumE, SumF, SumG, SumH);
        }
        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            // These are fixed values and are not queried from the device.
            return new CashRegisterDriverParameters()
            {
                CanPrintText = true,
                CanPrintBarcode = true,
                CanPrintLogo = true,
                CanPrintQRCode = true,
                CanUseFontSizes = false,
                Font0Width = 44,
                Font1Width = 42,
                Font2Width = 22,
                IsCancellationSupported = false,
                ZeroCashOnClose = false,
                IsBillTaskSupported = true,
                IsRegisterStatusSupported = false,
                SupportsPayInAfterSessionClose = false,
                PrintNonFiscalPrepayCheque = false,
                PrintDatailedChequeWithPrepay = true,
                IsCustomDuplicateCheckSupported = true
            };
        }
        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            PluginHelpers.Debug(PluginContext.Log, System.Reflection.MethodBase.GetCurrentMethod().Name + " :: started.");
            string status = "";
            string inputValue = "P";
            // Query "P" fills status. lastError_Code is read right afterwards, so it reflects this
            // command.
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_PRINTER_STATUS, inputValue, ref status));
            Int32 errorCode = _fP.lastError_Code;
            // The session status comes from the stored _shiftOpenOldState, not from this query.
            CashRegisterStatus cashRegisterStatus = new CashRegisterStatus() { ErrorCode = errorCode, SessionStatus = Convert.ToInt32(_shiftOpenOldState), StatusBarInfo = status };
            PluginHelpers.Debug(PluginContext.Log, System.Reflection.MethodBase.GetCurrentMethod().Name + " :: finished.");
            return cashRegisterStatus;
        }
        /// <summary>
        /// Полуение информации об устройстве.
        /// </summary>
        /// <returns>Информация об устройстве</returns>
        public DeviceInfo GetDeviceInfo()
        {
            PluginContext.Log.Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: {this.DeviceName} ({this.DeviceId})");
            // Comment holds the name of the current state.
            DeviceInfo deviceInfo = new DeviceInfo()
            {
                State = _state,
                Comment = this._state.ToString(),
                Settings = this._cashRegisterSettings,
            };

            return deviceInfo;
        }
        public QueryInfoResult GetQueryInfo()
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. Get query info.", this.DeviceName, this._deviceId);
            // The two command names match the cases handled in DirectIo.
            return new QueryInfoResult()
            {
                SupportedCommands = new List<SupportedCommand>()
          {
            new SupportedCommand("PrintLastReceipt", Resource.PrintDuplicateReceipt),
            new SupportedCommand("PrintDiagnosticInfo", Resource.PrintDiagnosticInformation)
          },
                CapQueryElectronicJournalByLastSession = false
            };
        }
        /// <summary>
        /// Получить состояние денежного ящика
        /// </summary>
        /// <returns></returns>
        public bool IsDrawerOpened()
        {
            string outputValue = string.Empty;
            string inputValue = "D";
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_PRINTER_STATUS, inputValue, ref outputValue));
            // The drawer counts as open only when the "D" query returns exactly OPEN_DRAWER.
            if (outputValue == OPEN_DRAWER)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Открыть денежный ящик
        /// </summary>
        /// <param name="cashier"></param>
        /// <param name="viewManager"></param>
        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, System.Reflection.MethodBase.GetCurrentMethod().Name + ":: started.");
            // The drawer pulse is sent only after CheckStarted, and it lasts OPTIONS_M_SEC_PULSE.
            CheckStarted();
            FiscalCommand(() => ExecuteReceipt.OpenDrawer(_fP, mSec: OPTIONS_M_SEC_PULSE));
            PluginContext.Log.InfoFormat($"{System.Reflection.MethodBase.GetCurrentMethod().Name} :: {{0}} ({{1}}). Drawer is open.", DeviceName, _deviceId);
            PluginHelpers.Debug(PluginContext.Log, System.Reflection.MethodBase.GetCurrentMethod().Name + " :: finished.");
        }

        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext)
        {
            // The current snapshot is taken before anything is printed. On a first attempt it
            // becomes the baseline that a retry of the same operation compares against.
            VerifierState stateBefore = GetStateBefore(operationDataContext);
            VerifierState state = GetCurrentState();

            if (stateBefore != null)
            {
                if (IsChequeOperationSuccessful(chequeTask, stateBefore, state))
                {
                    PluginContext.Log.InfoFormat($"Checking success for operation {chequeTask.Id}, previous operation attempt successful.");
                    return true;
                }

                PluginContext.Log.InfoFormat($"Checking success for operation {chequeTask.Id}, previous operation attempt unsuccessful, continuing.");
            }
            else
            {
                PluginContext.Log.InfoFormat($"stateBefore == null, setting customData for operation {chequeTask.Id}");
                // The baseline is stored and false is returned, so the cheque is printed.
                operationDataContext.SetCustomData(VerifierState.SerializeState(state));
            }

            return false;
        }
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, VerifierState stateBefore, VerifierState currentState)
        {
            // The expected cash change is the cash payment. The expected total change adds every
            // card payment. For example, cash 30 with cards 20 and 10 gives a total of 60, and a
            // refund gives -30 and -60.
            decimal receiptCashSum = chequeTask.CashPayment;
            decimal receiptTotalSum = chequeTask.CashPayment + chequeTask.CardPayments.Sum(item => item.Sum);
            if (chequeTask.IsRefund)
            {
                receiptCashSum = -receiptCashSum;
                receiptTotalSum = -receiptTotalSum;
            }
            return this.IsChequeOperationSuccessful(stateBefore, currentState, receiptCashSum, receiptTotalSum);
        }
        #endregion
    }
}
