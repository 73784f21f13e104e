/*
 * Issues a fiscal invoice in the same order as the cheque path, with two additions: the customer
 * is checked before anything is opened, and a client-info block is printed after the footer and
 * before closing. PrintClientInfo takes customer data from one of two sources. With isRefund set,
 * it reads the saved order entity; otherwise it reads the task's customer details, and this path
 * always passes false. Names and addresses are shortened with SubStrMaxLength or become empty. A
 * missing code or tax number falls back to DEFAULT_VALUE.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using System.Reflection;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister
    {
        public CashRegisterResult DoFiscalInvoice(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext)
        {
            PluginHelpers.Debug(PluginContext.Log, "DoInvoice :: started. " + new string('=', 30));

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: {DeviceId} ({DeviceName}) started.");

            // Validation runs before OpenFiscalInvoice, so a customer that fails the check never
            // leaves an invoice open on the device.
            if (!SalesValidator.ValidateCustomer(chequeTask.CustomerDetailsInfo))
            {
                PluginHelpers.Debug(PluginContext.Log, "This Customer had emptied");
                throw new PaymentActionFailedException(Resource.UnknowInformationAboutClient);
            }

            // The invoice must be open before sales and payments are registered on it.
            OpenFiscalInvoice(viewManager);

            ProceedSales(chequeTask, chequeTask.IsPaymentTypeFastReplacement);

            ProcessPayments(chequeTask, viewManager);

            var footer = PrintHelpers.GetFooterWithPrepayments(chequeTask);
            AddTextInCheque(footer);

            // Client info goes in after the footer and before EndFiscalOperation. Passing false
            // selects the task's customer details rather than the stored order.
            PrintClientInfo(chequeTask, false);

            EndFiscalOperation();

            SalesHelper.SaveOrderEntity(_fP, chequeTask, _storage, _fiscalReceiptCount, _uNP);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: {DeviceId} ({DeviceName}) finished.");

            return GetCashRegisterData((int)_fP.GlobalCounter);
        }

        private void PrintClientInfo(ChequeTask chequeTask, bool isRefund)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");

            // A fixed EIK type marker is sent unchanged with every client-info command.
            var EIKType = "^";
            var sellerName = chequeTask.CashierName;

            string customerAddress;

            string EIK;
            string  taxNo;

            string receiverName;
            string clientName;

            // The refund branch reads the stored order. If no order is found, the address and
            // names become empty and EIK and taxNo become DEFAULT_VALUE.
            if (isRefund)
            {
                var orderEntity = GetOrderEntity(chequeTask);
                // The invoice address is shortened with SubStrMaxLength, or becomes empty when
                // missing.
                customerAddress = orderEntity?.AddressInvoice?.SubStrMaxLength() ?? string.Empty;
                EIK = orderEntity?.CustomerDetailsInfoCodeInvoice ?? DEFAULT_VALUE;
                taxNo = orderEntity?.CustomerAccountingReasonCodeInvoice ?? DEFAULT_VALUE;

                receiverName = orderEntity?.CustomerNameInvoice?.SubStrMaxLength() ?? string.Empty;
                clientName = orderEntity?.CustomerNameInvoice?.SubStrMaxLength() ?? string.Empty;
            }
            else
            {
                // The customer code is trimmed, and a null code or accounting reason code becomes
                // DEFAULT_VALUE.
                customerAddress = SalesHelper.GetCustomerAddress(chequeTask.CustomerDetailsInfo);
                EIK = chequeTask.CustomerDetailsInfo.Code?.Trim() ?? DEFAULT_VALUE;
                taxNo = chequeTask.CustomerDetailsInfo.AccountingReasonCode ?? DEFAULT_VALUE;

                // The receiver and client names are the same shortened customer name, or empty
                // when any link in the chain is null.
                receiverName = chequeTask?.CustomerDetailsInfo?.Name?.SubStrMaxLength() ?? string.Empty;
                clientName = chequeTask?.CustomerDetailsInfo?.Name?.SubStrMaxLength() ?? string.Empty;
            }

            // All collected values are sent in a single device command through the FiscalCommand
            // wrapper.
            FiscalCommand(() => ExecuteReceiptInvoice.PrintClientInfo(_fP, EIKType, EIK, sellerName, receiverName, clientName, taxNo, customerAddress));

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
        }
    }
}
