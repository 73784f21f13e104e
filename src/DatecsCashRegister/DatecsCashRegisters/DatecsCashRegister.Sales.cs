/*
 * Sends cheques and plain text to the Datecs printer through a late-bound driver object. DoCheque
 * is the entry point. It returns at once for non-fiscal tasks, resets the receipt fields, and
 * skips printing when a retried operation already moved the totals. Otherwise it routes the task
 * to Refund, to DoFiscalInvoice or to DoFiscalCheque. Driver calls go through ExecuteCommand,
 * which reads the device error on failure, cancels the open receipt and throws
 * PaymentActionFailedException. ProceedSales prints an optional table/order line, then either
 * every order item with its modifiers or a summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Security.Permissions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.DatecsCashRegisterPlugin;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Models;
using DatecsCashRegisterTypes = Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisterTypes;

namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    /// <summary>
    /// Касса Датэкс.
    /// </summary>
    sealed partial class DatecsCashRegister : ICashRegister, IDisposable
    {

        /// <summary>
        /// Отправка команды на выполнение драйверу.
        /// </summary>
        /// <param name="action">Результат выполнения команды драйвером.</param>
        private void ExecuteCommand(Func<object> action)
        {
            // Uses this instance's driver object; the static overload holds the logic.
            ExecuteCommand(_fP, action);
        }

        private static void ExecuteCommand(dynamic fP, Func<object> action)
        {
            // The name of the method behind the delegate, passed through GetMethodName, is used
            // only in the log lines.
            var commandName = PluginHelpers.GetMethodName(action.GetMethodInfo().Name);
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + "." + commandName + " :: started");
            // The result is compared dynamically with SUCCESS_RESULT, and any other value counts
            // as a failure.
            dynamic commandResult = action();
            string errCode = string.Empty;
            string errText = "";

            if (commandResult != SUCCESS_RESULT)
            {
                try
                {
                    // Command 32 fills errText with comma-separated text. The second field is
                    // parsed as an ErrorCode. For example, "0,12" splits into "0" and "12", and 12
                    // becomes the enum's name, or "12" if no member has that value.
                    ExecuteCommands.CmdCommand(fP, 32, "", ref errText);
                    errCode = ((DatecsCashRegisterTypes.ErrorCode)int.Parse(errText.Split(',')[1])).ToString();
                }
                catch (Exception ex)
                {
                    // A failed error lookup is only logged. errCode stays empty and the command
                    // failure is still thrown below.
                    PluginContext.Log.Warn(ex.Message);
                }

                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + "." + commandName + " :: Command not executed.");
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + "." + commandName + " :: Error code - " + errText);
                // Cancels the open receipt before throwing, so a failed command does not leave a
                // half-printed receipt open on the device.
                ExecuteReceipt.ReceiptCancel(fP);
                throw new PaymentActionFailedException("LastError: " + errCode + " " + Resource.CommandNotExecutedString + " " + errText + " " + Environment.NewLine);
            }
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + "." + commandName +
                " :: finished");
        }

        private void PrintNonFiscalData(XElement data)
        {
            // When there are zero lines, nothing is printed, not even the separator.
            var strings = PrintHelpers.GetTextLines(data);

            if (strings.Count > 0)
            {
                // A 30-dash separator goes before the block of lines.
                PrintNonFiscalData(new String('-', 30));
                foreach (var line in strings)
                {
                    ExecuteCommand(() => _fP.printText(line));
                    PluginHelpers.Debug(PluginContext.Log, @"Line added: " + line);
                }
            }
        }

        private void PrintNonFiscalData(string data)
        {
            ExecuteCommand(() => _fP.printText(data));
            PluginHelpers.Debug(PluginContext.Log, @"Line added: " + data);
        }

        #region ICashRegister Members

        /// <summary>
        /// Получить и напечатать последний перед диагностикой чек.
        /// </summary>
        /// <param name="task">Задача операции.</param>
        /// <param name="cashier">Кассир.</param>
        /// <returns></returns>
        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier)
        {
            // The parameter name given is "Command", not "task".
            if (task.Command == null)
                throw new ArgumentNullException("Command");

            var result = new DirectIoResult(new Document(), "OK");
            PluginContext.Log.Info(string.Format("{0} :: '{1} ({2})' started.", MethodBase.GetCurrentMethod().Name,
                DeviceName, DeviceId));

            try
            {
                // Any other command name falls through and returns the "OK" result without
                // printing anything.
                switch (task.Command.Name)
                {
                    case "PrintLastReceipt":
                        PluginContext.Log.Info(string.Format("{0} (PrintLastReceipt) :: '{1} ({2})' started.",
                            MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
                        PrintDuplicateReceipt();
                        break;
                    case "PrintDiagnosticInfo":
                        PrintDiagnosticInformation();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The message is set and the error logged, then the exception is rethrown to the
                // caller.
                result.Message = Resource.CommandUnSuccessfulString + Environment.NewLine + ex.Message;
                PluginContext.Log.Error(string.Format("{0} ::  {1} ({2})",
                    MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId), ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Биллинг.
        /// </summary>
        /// <param name="billTask">Задача на биллинг.</param>
        /// <param name="viewManager">Менеджер представления.</param>
        /// <returns></returns>
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            // Billing prints nothing here; it only logs and returns the current register data.
            PluginContext.Log.InfoFormat("{0} :: Device: {1} ({2}).",
                MethodBase.GetCurrentMethod().Name, DeviceName, _deviceId);
            return GetCashRegisterData();
        }

        /// <summary>
        /// Печать чека.
        /// </summary>
        /// <param name="chequeTask">Задача на печать чека.</param>
        /// <param name="viewManager">Менеджер представления.</param>
        /// <param name="context">Контекст операции.</param>
        /// <returns></returns>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context)
        {
            // Non-fiscal tasks return before CheckStarted, so they work even when the device is
            // not started.
            if (!IsFiscalOperation(chequeTask.Sales))
                return GetCashRegisterData();
            PluginHelpers.Debug(PluginContext.Log, string.Format("{0} {1} ({2}):: started.", MethodBase.GetCurrentMethod().Name, DeviceId, DeviceName));
            CheckStarted();
            PluginHelpers.Debug(PluginContext.Log, chequeTask);
            // Clears the counters and UNP kept from a previous receipt before any branch can open
            // a new one.
            SalesHelper.InitializeFields(ref _fiscalReceiptCount, ref _uNP);
            // отменяем обработку, что бы не печатать чек второй раз
            if (IsChequeOperationSuccessful(chequeTask, context))
            {
                // The totals already show this cheque, so the cheque is not printed again.
                return GetCashRegisterData();
            }

            // Refund is tested before invoice, so a refund never takes the invoice path.
            if (SalesHelper.IsRefund(chequeTask))
            {
                return Refund(chequeTask, viewManager);
            }

            // Invoices use the invoice receipt only when the FiscalInvoices setting is on.
            // Otherwise they print as an ordinary fiscal cheque.
            if (SalesHelper.IsInvoice(chequeTask) && DatecsCashRegisterPlugin.Properties.Settings.Default.FiscalInvoices)
            {
                return DoFiscalInvoice(chequeTask, viewManager, context);
            }

            return DoFiscalCheque(chequeTask, viewManager, context);
        }

        /// <summary>
        /// A sale with zero Sum, zero Price and an empty ProductId counts as a placeholder. One
        /// such row makes the whole task non-fiscal. An empty list is fiscal, because Any returns
        /// false.
        /// </summary>
        private bool IsFiscalOperation(List<ChequeSale> sales)
        {
            if (!sales.Any(x => x.Sum == 0 && x.Price == 0 && x.ProductId == new Guid()))
            {
                return true;
            }
            return false;
        }

        private void ProceedSales(ChequeTask chequeTask, bool IsPaymentTypeFastReplacement)
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started");

            try
            {
                // Gives output such as "<table label>: 5, <order label>: 12", using the task's
                // table and order numbers.
                if (_cashRegisterInfo.PrintOrderNumber)
                {
                    PluginHelpers.Debug(PluginContext.Log, string.Format("{0} Printing table and order: {1}: {2}, {3}: {4}",
                        MethodBase.GetCurrentMethod().Name,
                        Resource.RestaurantTable,
                        chequeTask.TableNumber,
                        Resource.RestaurantOrder,
                        chequeTask.OrderNumber));
                    var text = string.Format("{0}: {1}, {2}: {3}", Resource.RestaurantTable, chequeTask.TableNumber, Resource.RestaurantOrder, chequeTask.OrderNumber);
                    FiscalCommand(() =>
                        ExecuteReceipt.ReceiptFiscalText(_fP, text));
                }

                PluginHelpers.Debug(PluginContext.Log, string.Format("{0} Printing fullCheque = {1}", MethodBase.GetCurrentMethod().Name, _cashRegisterInfo.FullCheque));
                // FullCheque selects item-by-item lines; otherwise the summary form is printed.
                if (_cashRegisterInfo.FullCheque)
                {
                    ProceedSalesDetailed(chequeTask, IsPaymentTypeFastReplacement);
                }
                else
                {
                    ProceedSalesSummary(chequeTask, IsPaymentTypeFastReplacement);
                }
            }
            catch (Exception ex)
            {
                // Any failure while printing lines is logged and the receipt is cancelled. The
                // failure is rethrown as PaymentActionFailedException with the original message.
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " ::", ex);
                ExecuteReceipt.ReceiptCancel(_fP);
                throw new PaymentActionFailedException(ex.Message);
            }
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished");
        }

        private void ProceedSalesDetailed(ChequeTask chequeTask, bool IsPaymentTypeFastReplacement)
        {

            // With any prepayment, the detailed form is replaced by the summary form.
            if (chequeTask.PrepaymentIds.Count > 0)
            {
                ProceedSalesSummary(chequeTask, IsPaymentTypeFastReplacement);
                return;
            }

            //Пролог чека
            IOrder order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            // This local copy is passed by reference through every PrintReceiptLine call in item
            // order. A change made by one line's call is seen by the next line.
            var prepaymentSum = chequeTask.PrepaymentSum;
            // A divider opens the item block, and another one follows each item with its
            // modifiers.
            FiscalCommand(() => ExecuteReceipt.ReceiptDividerLine(_fP));

            //Печать позиций
            var list = PluginItemFactory.GetOrderItems(order);
            foreach (Item item in list)
            {
                // An item without a TaxId is printed in the PARTIAL_PAYMENT_VAT_DEFAULT tax group.
                var taxGroup = !string.IsNullOrEmpty(item.TaxId) ? item.TaxId : PARTIAL_PAYMENT_VAT_DEFAULT;
                // Quantity is formatted with "F3" and unit price with "F2" before being sent.
                var quantity = SalesHelper.DecimalToFormattedStrings(item.Amount, "F3");
                var singlePrice = SalesHelper.DecimalToFormattedStrings(item.Price, "F2");
                PrintReceiptLine(item.NameProduct, item.ResultSum, item.Discount, item.Increase, taxGroup, singlePrice, quantity, ref prepaymentSum);

                // Modifiers follow their parent item's line and use the same tax-group fallback
                // and formatting.
                foreach (var fiscalModifier in item.Modifiers)
                {
                    taxGroup = !string.IsNullOrEmpty(fiscalModifier.TaxId) ? fiscalModifier.TaxId : PARTIAL_PAYMENT_VAT_DEFAULT;
                    quantity = SalesHelper.DecimalToFormattedStrings(fiscalModifier.Amount, "F3");
                    singlePrice = SalesHelper.DecimalToFormattedStrings(fiscalModifier.Price, "F2");
                    PrintReceiptLine(fiscalModifier.NameProduct, fiscalModifier.ResultSum, fiscalModifier.Discount, fiscalModifier.Increase, taxGroup, singlePrice, quantity, ref prepaymentSum);
                }
                // завершают любую продажу позиции
                FiscalCommand(() => ExecuteReceipt.ReceiptDividerLine(_fP));
            }
        }

        #endregion
    }
}
