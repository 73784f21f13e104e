/*
 * Runs a fiscal cheque on the device in a fixed order: open a receipt, register the sales,
 * register the payments, append a footer, close it, and then save the order record.
 * OpenFiscalReceipt stores the receipt count and UNP returned by the device in the shared fields
 * _fiscalReceiptCount and _uNP. SaveOrderEntity reads those fields at the end, so opening must run
 * first within the same operation. A failure while opening cancels the receipt on the device and
 * is rethrown as PaymentActionFailedException.
 */
using System;
using System.Globalization;
using System.Reflection;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister
    {
        public CashRegisterResult DoFiscalCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext)
        {
            PluginHelpers.Debug(PluginContext.Log, "DoCheque :: started. " + new string('=', 30));

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: {DeviceId} ({DeviceName}) started.");

            // Opening has to come first because it fills _fiscalReceiptCount and _uNP, which
            // SaveOrderEntity reads at the end.
            OpenFiscalReceipt();

            ProceedSales(chequeTask, chequeTask.IsPaymentTypeFastReplacement);

            ProcessPayments(chequeTask, viewManager);

            // The footer, which includes prepayment lines, is added after the payments and before
            // the receipt is closed.
            var footer = PrintHelpers.GetFooterWithPrepayments(chequeTask);
            AddTextInCheque(footer);

            EndFiscalOperation();

            // The order is saved only after EndFiscalOperation returns, so an exception in any
            // earlier step leaves no saved order.
            SalesHelper.SaveOrderEntity(_fP, chequeTask, _storage, _fiscalReceiptCount, _uNP);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: {DeviceId} ({DeviceName}) finished.");

            // The result is built from the device's global counter, cast to int.
            return GetCashRegisterData((int)_fP.GlobalCounter);
        }

        private void OpenFiscalReceipt()
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started");

            // Both start empty and are passed by ref to ReceiptOpen, which fills them; they are
            // logged at the end.
            string allReceiptCount = "";
            string fiscalReceiptCount = "";

            try
            {
                _fP.init_OperatorValues();

                InitOpenReceipt(out string operatorNumber, out string tillNumber, out string UNP);

                FiscalCommand(() => ExecuteReceiptFiscal.ReceiptOpen(_fP, operatorNumber, OPERATOR_PASSWORD, tillNumber, UNP, ref allReceiptCount, ref fiscalReceiptCount));

                // These are stored only when ReceiptOpen returns without throwing; on failure the
                // fields keep their earlier values.
                _fiscalReceiptCount = fiscalReceiptCount;
                _uNP = UNP;
            }
            catch (DeviceException ex)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::", ex);

                // The receipt is cancelled before rethrowing; this branch replaces the device
                // error with a localized generic message.
                ExecuteReceipt.ReceiptCancel(_fP);

                throw new PaymentActionFailedException(Resource.ResourceManager.GetString("CommandNotExecutedString", CultureInfo.CurrentCulture));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::", ex);

                ExecuteReceipt.ReceiptCancel(_fP);

                // For any other exception, the original message is passed on instead.
                throw new PaymentActionFailedException(ex.Message);
            }

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished : allReceiptCount :{allReceiptCount}. fiscalReceiptCount : {fiscalReceiptCount}");
        }
    }
}
