/*
 * Opens a refund receipt on the Datecs fiscal printer for an order found in plugin storage by the
 * task's order id. The original sale's date, receipt count and UNP from the stored order form the
 * storno data, together with the device's fiscal memory number and a reason text. A fiscal-open
 * command is sent first, and its output yields the last cheque number from which a new UNP is
 * built. Only then is the refund opened, as either an invoice refund or a plain fiscal refund. A
 * parameterless overload returns shift data by passing null to another overload.
 */
using System;
using System.Reflection;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    /// <summary>
    /// Реализация кассового аппарата Datecs
    /// </summary>
    sealed partial class DatecsCashRegister : ICashRegister
    {
        /// <summary>
        /// Открывает возврат фискальным чеком, т.е. чек сформируется с типом Кредит.
        /// Возвращает true, если возврат открыт по счёт-фактуре.
        /// </summary>
        bool OpenFiscalRefund(ChequeTask chequeTask, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            OrderEntity orderEntity = GetOrderEntity(chequeTask);

            // Filled by the fiscal-open command through ref, then parsed for the last cheque
            // number.
            string output              = "";
            string storno_DateTime     = orderEntity.DateTime;
            string storno_FMNumber     = _fP.device_Number_FMemory;
            string storno_Reason       = Resource.ResonReturnString;
            string allReceiptCount     = "";
            string stornoReceiptCount  = "";

            string operatorNumber               = _fP.Operator_Code.ToString();
            string tillNumber                   = _fP.Till_Number.ToString();

            // The storno type is obtained by passing the view manager to the helper.
            var storno_Type                     = PluginStornoTypeHelpers.GetStornoType(viewManager);
            var storno_DocumentNumber           = orderEntity.FiscalReceiptCount;
            var storno_UNP                      = orderEntity.UNP;

            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_FISCAL_OPEN, "", ref output));

            var lastChequeNumber    = SalesHelper.TryGetLastChequeNumber(output);

            string UNP              = SalesHelper.GetUNP(_fP, lastChequeNumber, operatorNumber);

            // Invoice orders add the invoice number as an extra argument. Both branches return the
            // device's all-receipt and storno-receipt counts through the ref strings, which are
            // only logged.
            if (orderEntity.IsInvoice)
            {
                string  invoiceNumber       = orderEntity.InvoiceNumber.ToString();

                FiscalCommand(() => ExecuteReceiptInvoice.RefundInvoiceOpen(_fP, operatorNumber, OPERATOR_PASSWORD, tillNumber, invoiceNumber, 
                    UNP, storno_Type, storno_DocumentNumber, storno_UNP, storno_DateTime, storno_FMNumber, storno_Reason, 
                    ref allReceiptCount, ref stornoReceiptCount ));
            }
            else
            {
                FiscalCommand(() => ExecuteReceiptFiscal.OpenRefund(_fP, operatorNumber, OPERATOR_PASSWORD, tillNumber, UNP, 
                    storno_Type, storno_DocumentNumber, storno_UNP, storno_DateTime, storno_FMNumber, storno_Reason, 
                    ref allReceiptCount, ref stornoReceiptCount ));   
            }

            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished. AllReceiptCount : "
                + allReceiptCount + ". stornoReceiptCount : " + stornoReceiptCount);

            // The order's invoice state decides both the branch taken and this result.
            return orderEntity.IsInvoice;
        }


        OrderEntity GetOrderEntity(ChequeTask chequeTask)
        {
            return _storage.TryGetOrderEntityByOrderId(chequeTask.OrderId);
        }

        /// <summary>
        /// Получить результат смены с фискального регистратора.
        /// </summary>
        public CashRegisterResult GetCashRegisterData()
        {
            return GetCashRegisterData(null);
        }
    }
}
