/*
 * Wraps a fiscal printer, driven through the dynamic handle _fP, as an ICashRegister. The
 * constructor stores the device id and settings, creates the storage and printer-specific
 * settings, and then looks up register info by id. Each printer command is passed as a lambda to
 * FiscalCommand. On a DeviceException, FiscalCommand logs the error, cancels the current receipt
 * and rethrows it as PaymentActionFailedException. CheckStarted requires the Started state and
 * cancels any transaction the printer still reports as open. The customer display methods only log
 * and then throw NotSupportedException.
 */
using System;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using State = Brarovo.Front.Api.Data.Device.State;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage;
using System.Xml.Serialization;
using System.Globalization;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using System.Reflection;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister : ICashRegister
    {
        private readonly Guid _deviceId;
        /// <summary>
        /// Printer handle that every command here is sent through; InitInvoice also reads
        /// lastError_Code from it after a command.
        /// </summary>
        private dynamic _fP;

        private CashRegisterSettings _cashRegisterSettings;
        private DatecsCashRegisterSettings _datecsCashRegisterSettings;

        private bool _isCom;
        private string _ipAddress;
        private int _ipPort;
        private string _comPort;
        private string _baudRate;
        private Storage _storage;
        private int _errorCode;
        private string _fiscalReceiptCount;
        private string _uNP;

        private ICashRegisterInfo _cashRegisterInfo;

        private const int MAX_LENGHT_IN_LINE = 35;
        private const string PARTIAL_PAYMENT_VAT_DEFAULT = "Б";

        private const string OPEN_TRANSACTION = "1";
        private const string STATUS_OF_THE_BIL = "T";
        private const string RECEIPT_DUBLICATE = "1";
        private const string GET_LAST_NUMBER_CHECK = "";
        private const string OPERATOR_PASSWORD = "0000";
        private const string FR_PROCESS_NAME = "FP3530";
        private const string _progID = "FP3530.CFD_BGR";
        private const string X_REPORNT = "2";
        private const string PRINT_Z_REPORNT = "0";
        private const string OPTIONS_M_SEC_PULSE = "50";
        private const string CLOSED_DRAWER = "0";
        private const string DEFAULT_VALUE = "00000000000";
        private const string EXTENDED_INVOICE_RECEIPT = "I";
        private const string OPEN_DRAWER = "1";
        private const int SUCCESS_RESULT = 0;
        /// <summary>
        /// Command codes are passed as the second argument of ExecuteCommands.CmdCommand; the
        /// string constants above are their text arguments or printer flags.
        /// </summary>
        private const int CMD_Z_X_REPORT = 69;
        private const int CMD_FISCAL_OPEN = 48;
        private const int CMD_INIT_INVOICE = 66;
        private const int CMD_DIAGNOSTIC_INFORMATION = 71;
        private const int CMD_DUBLICATE_RECEIPT = 109;
        private const int RESET_MEMORY = 128;
        private const int CMD_PRINTER_STATUS = 74;
        private const int COMMAND_CHASH_IN_CASH_OUT = 70;

        /// <summary>
        /// Always logs the call and then throws, so callers must treat the customer display as
        /// unavailable on this device.
        /// </summary>
        public void CustomerDisplayIdle(System.TimeSpan timeToIdle)
        {
            PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}).", DeviceName, _deviceId);
            throw new NotSupportedException();
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
            PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}).", DeviceName, _deviceId);
            throw new NotSupportedException();
        }

        public Guid DeviceId => _deviceId;
        public string DeviceName => _cashRegisterSettings.FriendlyName;

        /// <summary>
        /// Starts as Stopped; CheckStarted rejects every state other than Started.
        /// </summary>
        private State _state = State.Stopped;
        private bool? _shiftOpenOldState = false;
        /// <summary>
        /// _deviceId is assigned first because InitCashRegisterInfo reads it through DeviceId.
        /// </summary>
        public DatecsCashRegister(Guid deviceId, CashRegisterSettings cashRegisterSettings)
        {
            _deviceId = deviceId;
            _cashRegisterSettings = cashRegisterSettings;
            _storage = new Storage();
            _datecsCashRegisterSettings = new DatecsCashRegisterSettings(cashRegisterSettings);
            InitCashRegisterInfo();
        }

        private void InitCashRegisterInfo()
        {
            _cashRegisterInfo = PluginContext.Operations.TryGetCashRegisterInfoById(DeviceId);
        }

        internal void InitInvoice(IViewManager viewManager)
        {
            // Both dialogs are shown before either result is checked, so the user is asked for the
            // end number even after cancelling the first prompt.
            var numberBeginInvoice = (NumberInputDialogResult)viewManager.ShowInputDialog(Resource.EnterBeginningInvoiceNumber, InputDialogTypes.Number);
            var numberEndInvoice = (NumberInputDialogResult)viewManager.ShowInputDialog(Resource.EnterEndInvoiceNumber, InputDialogTypes.Number);
            // A null result from either dialog means no range, so no command is sent and only a
            // notification is added.
            if (numberBeginInvoice == null || numberEndInvoice == null)
            {
                PluginContext.Operations.AddNotificationMessage(Resource.DatecsFiscalDriverPluginString, Resource.ButtonTextCancel);
                return;
            }
            var outputValue = string.Empty;
            // The range is sent as "begin,end"; for example, 100 and 250 become "100,250".
            var invoiceRange = $"{numberBeginInvoice.Number},{numberEndInvoice.Number}";
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_INIT_INVOICE, invoiceRange, ref outputValue));
            // Reached only when FiscalCommand did not throw, and success is then judged by the
            // printer's last error code being 0.
            if (_fP.lastError_Code == SUCCESS_RESULT)
            {
                PluginContext.Operations.AddNotificationMessage(Resource.DatecsFiscalDriverPluginString, Resource.ExecutedSuccessfullyString);
            }
            else
            {
                PluginContext.Operations.AddWarningMessage(Resource.DatecsFiscalDriverPluginString, Resource.ExecutedNotSuccessfullyString);
            }
        }

        internal void PrintDuplicateReceipt()
        {
            var outputValue = string.Empty;
            // The output value is not used; failure is reported only through FiscalCommand's
            // exception.
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_DUBLICATE_RECEIPT, RECEIPT_DUBLICATE, ref outputValue));
        }

        internal void PrintDiagnosticInformation()
        {
            var outputValue = string.Empty;
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_DIAGNOSTIC_INFORMATION, string.Empty, ref outputValue));
        }

        /// <summary>
        /// Forwards the current _fP to the static overload, so code holding another handle gets the
        /// same error handling.
        /// </summary>
        internal void FiscalCommand(Func<object> func)
        {
            FiscalCommand(_fP, func);
        }

        internal static void FiscalCommand(dynamic fP, Func<object> func)
        {
            try
            {
                // Only DeviceException is caught; any other exception type propagates unchanged
                // and no receipt is cancelled.
                ExecuteCommand(fP, func);
            }
            catch (DeviceException ex)
            {
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " ::", ex);
                // The receipt is cancelled before the rethrow, so a failed command does not leave
                // a receipt open on the printer.
                ExecuteReceipt.ReceiptCancel(fP);
                throw new PaymentActionFailedException(Resource.ResourceManager.GetString("CommandNotExecutedString"), false);
            }
        }

        public void Dispose()
        {
            // Disposal only stops the device.
            Stop();
        }

        private void CheckStarted()
        {
            // The state check comes first, so a stopped device throws without any printer command
            // being sent.
            if (_state != State.Started)
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("DeviceNotStartedString", CultureInfo.CurrentCulture));

            // These locals are filled by ref from TransactionStatus; only open is examined
            // afterwards.
            var open = "";
            var items = "";
            var amount = "";
            var tender = "";
            FiscalCommand(() => ExecuteCommands.TransactionStatus(_fP, STATUS_OF_THE_BIL, ref open, ref items, ref amount, ref tender));
            // When the printer reports "1", a transaction left open is cancelled so that the next
            // operation starts with no open receipt.
            if (open == OPEN_TRANSACTION)
                ExecuteReceipt.ReceiptCancel(_fP);
        }
    }
}
