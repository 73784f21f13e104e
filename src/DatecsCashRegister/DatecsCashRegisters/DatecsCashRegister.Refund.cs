/*
 * Runs a refund on the fiscal printer and opens invoice receipts. Refund first checks that the
 * drawer holds enough cash, so nothing is sent to the printer when it does not. It then opens the
 * refund receipt, prints the sales, takes the payments, prints client info when needed, ends the
 * fiscal operation and returns the register data. OpenFiscalInvoice opens an invoice receipt and
 * keeps its counters. On any failure it asks the user, may re-initialise the invoice range,
 * cancels the receipt and throws.
 */
using System;
using System.Reflection;
using Microsoft.CSharp.RuntimeBinder;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    sealed partial class DatecsCashRegister : ICashRegister
    {
        /// <summary>
        /// Open Invoice Receipt
        /// </summary>
        private void OpenFiscalInvoice(IViewManager viewManager)
        {
            // These three are filled through out parameters by InitOpenReceipt before the driver's
            // Open command uses them.
            string operatorNumber;
            string tillNumber;
            string UNP;
            // Both counters start empty and are filled by reference inside
            // ExecuteReceiptInvoice.Open. Only fiscalReceiptCount is kept afterwards.
            string allReceiptCount = ""; string fiscalReceiptCount = "";

            try
            {
                _fP.open_InvoiceReceipt();
                InitOpenReceipt(out operatorNumber, out tillNumber, out UNP);
                FiscalCommand(() => ExecuteReceiptInvoice.Open(_fP, operatorNumber, OPERATOR_PASSWORD, tillNumber, EXTENDED_INVOICE_RECEIPT, UNP, ref allReceiptCount, ref fiscalReceiptCount));
                // Kept in instance fields. DoCheque resets them through
                // SalesHelper.InitializeFields at the start of each cheque.
                _fiscalReceiptCount = fiscalReceiptCount;
                _uNP = UNP;
            }
            catch(Exception e)
            {
                // Every exception here is reported as an exhausted invoice range. If the user
                // confirms, InitInvoice runs, but the receipt is still cancelled and the exception
                // still thrown, so no invoice is issued in this call.
                if (viewManager.ShowOkCancelPopup(Resource.IssueInvoiceString, Resource.RangeInvoiceHasBeenExhausted))
                {
                    InitInvoice(viewManager);
                }

                ExecuteReceipt.ReceiptCancel(_fP);
                PluginContext.Log.Error(Resource.RangeInvoiceHasBeenExhausted);
                throw new PaymentActionFailedException(Resource.RangeInvoiceHasBeenExhausted + ", ERROR: " + e.Message);
            }
        }

        public CashRegisterResult Refund(ChequeTask chequeTask, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log,
                $"{MethodBase.GetCurrentMethod().Name} :: {DeviceId} ({DeviceName}) started.");

            if (!SalesValidator.IsEnoughCash(this, chequeTask))
                throw new PaymentActionFailedException(Resource.NotEnoughCash);

            // The returned flag decides at the end whether client info is printed.
            var isLastReceiptFiscal =  OpenFiscalRefund(chequeTask, viewManager);

            ProceedSales(chequeTask, chequeTask.IsPaymentTypeFastReplacement);

            ProcessPayments(chequeTask, viewManager, true);

            if (isLastReceiptFiscal)
                PrintClientInfo(chequeTask, true);

            EndFiscalOperation();

            PluginHelpers.Debug(PluginContext.Log,
                $"{MethodBase.GetCurrentMethod().Name} :: {DeviceId} ({DeviceName}) finished.");

            // Reads the register state after the refund has been closed.
            return GetCashRegisterData();
        }
    }
}
