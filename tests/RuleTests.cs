/*
 * xUnit tests that pin down the rules of the cash register plug-in: sales helpers, receipt lines,
 * item models, validation, payment strategies, order storage and raw printer commands. Most tests
 * open a Till, which loads the plug-in into a host with its own data folder and printer port. With
 * start: false the device is not started, but the host stays loaded around the calls. Tests build
 * a Cheque fluently, pass it to Till.Send, and match the text that Till.Printed captures from the
 * console against the expected receipt rows. Printer.Connected gives tests their own driver object
 * on the Till's port, for calling printer commands directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Models;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.StrategyProcessPayments;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Host;
using FP3530;
using Xunit;
using HostCompoundItem = Brarovo.Front.Api.Host.CompoundItem;
using HostOrder = Brarovo.Front.Api.Host.Order;

namespace DatecsCashRegisterTests
{
    public class SalesHelperRules
    {
        /// <summary>
        /// The UNP joins the serial, the operator padded to four digits and the next receipt number
        /// padded to seven, so operator "7" and last number 41 give "-0007-0000042"; the serial
        /// comes from the same printer object, so the test holds for whatever serial it reports.
        /// </summary>
        [Fact]
        public void Unp_IsSerialOperatorAndTheNextReceiptNumber()
        {
            using (var till = new Till())
            {
                var printer = Printer.Connected(till.Port);
                Assert.Equal(printer.device_Number_Serial + "-0007-0000042", SalesHelper.GetUNP(printer, 41, "7"));
            }
        }

        /// <summary>
        /// The first argument is the increase and the second the discount: a discount of 3 comes
        /// back as -3, an increase of 2 as +2, and when both are given only the increase is
        /// returned.
        /// </summary>
        [Fact]
        public void DiscountIsNegative_IncreaseIsPositive_AndTheIncreaseWins()
        {
            SalesHelper.GetDiscountOrIncreaseAmount(null, 3, out var discount);
            SalesHelper.GetDiscountOrIncreaseAmount(2, null, out var increase);
            SalesHelper.GetDiscountOrIncreaseAmount(2, 3, out var both);
            Assert.Equal(new[] { -3m, 2m, 2m }, new[] { discount, increase, both });
        }

        /// <summary>
        /// Till's default culture is ru-RU, whose decimal separator is a comma, so these checks
        /// show that the formatting always writes a point.
        /// </summary>
        [Fact]
        public void Numbers_AreFormattedWithAPoint_AndSumsParsedFromHundredths()
        {
            using (new Till(start: false))
            {
                Assert.Equal("1234.50", SalesHelper.DecimalToFormattedStrings(1234.5m, "F2"));
                Assert.Equal(string.Empty, SalesHelper.DecimalToFormattedStrings(null, "F2"));
                // Item 10 paid with cash 4, card 3 and prepayment 3; without the flag the sum is 7
                // (4 + 3), and with it the sum is 10, which equals both the item sum and the
                // payments plus the prepayment.
                var task = new Cheque().Item("Кафе", 10).Cash(4).Card(3).Prepay(3).Task;
                Assert.Equal("7.00", SalesHelper.DecimalToFormattedStrings(task, false, "F2"));
                Assert.Equal("10.00", SalesHelper.DecimalToFormattedStrings(task, true, "F2"));
                // Printer sums arrive in hundredths: "12345" is 123.45 and an empty string is 0;
                // the total income adds its eight fields the same way, (100 + 250) / 100 = 3.5.
                Assert.Equal(123.45m, SalesHelper.StringToDecimal("12345"));
                Assert.Equal(0m, SalesHelper.StringToDecimal(""));
                Assert.Equal(3.5m, SalesHelper.GetTotalIncomeSum("100", "", "250", "", "", "", "", ""));
            }
        }

        /// <summary>
        /// Only the two document types count as an invoice; a task with the default type does not.
        /// </summary>
        [Fact]
        public void IsInvoice_ForDocumentAndDocumentOnly()
        {
            Assert.False(SalesHelper.IsInvoice(new ChequeTask()));
            Assert.True(SalesHelper.IsInvoice(new ChequeTask { EInvoiceType = EInvoiceType.Document }));
            Assert.True(SalesHelper.IsInvoice(new ChequeTask { EInvoiceType = EInvoiceType.DocumentOnly }));
        }

        /// <summary>
        /// A receipt number that is not a plain integer, such as "4,2", fails the payment with
        /// PaymentActionFailedException rather than letting a parse error through.
        /// </summary>
        [Fact]
        public void LastChequeNumber_FromBadOutput_FailsThePayment()
        {
            using (new Till(start: false))
            {
                Assert.Equal(42, SalesHelper.TryGetLastChequeNumber("42"));
                Assert.Throws<PaymentActionFailedException>(() => SalesHelper.TryGetLastChequeNumber("4,2"));
            }
        }
    }

    public class ReceiptLineRules
    {
        /// <summary>
        /// The name is 73 characters long: 35 А, 35 Б, then 3 В. The receipt shows the first two
        /// rows of 35, each with its own "PRINTER| " prefix, and drops anything after 70
        /// characters.
        /// </summary>
        [Fact]
        public void LongName_IsSplitIntoTwoRowsOf35()
        {
            using (var till = new Till())
            {
                var name = new string('А', 35) + new string('Б', 35) + "ВВВ";
                var printed = Till.Printed(() => till.Send(new Cheque().Item(name, 1).Cash(1)));

                Assert.Contains("PRINTER| " + new string('А', 35) + Environment.NewLine + "PRINTER| " + new string('Б', 35) + Environment.NewLine, printed);
                Assert.DoesNotContain("ВВВ", printed);
            }
        }

        /// <summary>
        /// The prepayment is used up line by line. Soup costs 5 and takes 5 of the 6, giving -5 =
        /// 0.00. Fish has its own discount of 1 and takes the remaining 1, giving -2 = 8.00. Only
        /// the cash of 8 counts as income.
        /// </summary>
        [Fact]
        public void Prepayment_IsSpreadOverTheLinesInTurn_WithTheirDiscountOrIncrease()
        {
            using (var till = new Till())
            {
                var printed = Till.Printed(() => till.Send(new Cheque().Item("Супа", 5).Item("Риба", 10, adjust: -1).Prepay(6).Cash(8)));

                Assert.Contains("1 x 5.00 discount -5.00 = 0.00 Б", printed);
                Assert.Contains("1 x 10.00 discount -2.00 = 8.00 Б", printed);
                Assert.Contains("Авансово плащане", printed);
                Assert.Equal(8m, till.Device.GetCashRegisterData().TotalIncomeSum);

                // The line's increase and its prepayment are netted into a single adjustment: +3 -
                // 5 prints as discount -2, so 20 becomes 18.
                Assert.Contains("1 x 20.00 discount -2.00 = 18.00 Б", Till.Printed(() => till.Send(new Cheque().Item("Вино", 20, adjust: 3).Prepay(5).Cash(18))));
            }
        }

        [Fact]
        public void RefusedSale_CancelsTheReceipt_AndNamesThePrintersError()
        {
            using (var till = new Till())
            {
                var cheque = new Cheque().Item("Кафе", 2, tax: "В").Item("Чай", 1).Cash(3);
                // The letter is set directly because Cheque.Item looks up its tax in a table that
                // has no "Z".
                cheque.Task.Sales[1].TaxId = "Z";
                // The printer refuses the second sale. The payment then fails with the printer's
                // last error in its message, and the status shows the receipt closed, not left
                // open.
                var error = Assert.Throws<PaymentActionFailedException>(() => till.Send(cheque));

                Assert.Contains("LastError: InvalidInput", error.Message);
                Assert.StartsWith("Receipt closed", till.Device.GetCashRegisterStatus(new GetCashRegisterStatusTask()).StatusBarInfo);
            }
        }

        /// <summary>
        /// A sale's own TaxId is used only when it has one and the task has payments; otherwise the
        /// default group passed in ("Б") is returned.
        /// </summary>
        [Fact]
        public void TaxGroup_FallsBackToTheDefaultWithoutTaxOrWithoutPayments()
        {
            var paid = new ChequeTask { CashPayments = { new ChequePayment { Sum = 1 } } };
            Assert.Equal("Г", PluginTaxHelpers.GetTaxGroup(paid, "Б", new ChequeSale { TaxId = "Г" }));
            Assert.Equal("Б", PluginTaxHelpers.GetTaxGroup(paid, "Б", new ChequeSale()));
            Assert.Equal("Б", PluginTaxHelpers.GetTaxGroup(new ChequeTask(), "Б", new ChequeSale { TaxId = "Г" }));
        }
    }

    public class ModelRules
    {
        /// <summary>
        /// The expected sum is amount × price, 2 × 10 = 20, so a result of 18 gives a discount of 2
        /// and 21 an increase of 1. VAT 9 maps to Г, 0 to А, and 20, the unlisted 7 and null all
        /// map to Б.
        /// </summary>
        [Fact]
        public void Modifier_TakesItsDiscountIncreaseAndVatLetter()
        {
            var discounted = new Modifier("Кафе", 2, "бр.", 10, 18, 9);
            var increased = new Modifier("Кафе", 2, "бр.", 10, 21, 0);
            Assert.Equal(new[] { 2m, 0m, 0m, 1m }, new[] { discounted.Discount, discounted.Increase, increased.Discount, increased.Increase });
            Assert.Equal(new[] { "Г", "А", "Б", "Б", "Б" },
                new decimal?[] { 9, 0, 20, 7, null }.Select(vat => new Modifier("Кафе", 1, "бр.", 1, 1, vat).TaxId));
        }

        /// <summary>
        /// An amount of 3 split between two halves gives each 1.5, primary first, named by product
        /// then size; a single component keeps the whole 3. The amount is printed invariantly so
        /// the expected text has a point.
        /// </summary>
        [Fact]
        public void CompoundItem_GivesThePrimaryHalfFirst_EachWithHalfTheAmount()
        {
            // Builds one component with VAT group Б; price and result sum are the same for both
            // halves.
            IOrderCompoundItemComponent Half(string name) => new CompoundItemComponent { Product = Cheque.Product(name, "Б"), Price = 10, ResultSum = 15 };
            var two = new HostCompoundItem { Amount = 3, Size = new ProductSize { Name = "L" }, PrimaryComponent = Half("Маргарита"), SecondaryComponent = Half("Пеперони") };
            var one = new HostCompoundItem { Amount = 3, Size = new ProductSize { Name = "L" }, PrimaryComponent = Half("Маргарита") };

            Assert.Equal(new[] { "Маргарита L 1.5", "Пеперони L 1.5" },
                new Brarovo.Front.Api.DatecsCashRegisterPlugin.Models.CompoundItem(two).CreateComponentItem().Select(item => item.NameProduct + " " + item.Amount.ToString(CultureInfo.InvariantCulture)));
            Assert.Equal(3m, new Brarovo.Front.Api.DatecsCashRegisterPlugin.Models.CompoundItem(one).CreateComponentItem().Single().Amount);
        }

        /// <summary>
        /// A root item type the item factory has no case for.
        /// </summary>
        private sealed class UnknownItem : IOrderRootItem
        {
        }

        [Fact]
        public void ItemFactory_RefusesAnUnsupportedItem()
        {
            // ToList forces the enumeration, so the exception is raised inside Assert.Throws even
            // if the items are produced lazily; a service item precedes the unknown one.
            var order = new HostOrder { Items = { new ServiceItem { Service = Cheque.Product("Доставка", "Б"), Price = 3, ResultSum = 3 }, new UnknownItem() } };
            Assert.Throws<NotSupportedException>(() => PluginItemFactory.GetOrderItems(order).ToList());
        }
    }

    public class ValidationRules
    {
        /// <summary>
        /// With Sum and Price set but no TaxId, the sale passes when the flag is false and fails
        /// when it is true. A missing Sum or a missing Price fails even with a tax.
        /// </summary>
        [Fact]
        public void Sale_NeedsSumPriceAndATaxUnlessTheTypeIsNotAFastReplacement()
        {
            using (new Till(start: false))
            {
                var sale = new ChequeSale { Sum = 1, Price = 1 };
                Assert.True(SalesValidator.ValidateSale(sale, false));
                Assert.False(SalesValidator.ValidateSale(sale, true));
                Assert.False(SalesValidator.ValidateSale(new ChequeSale { Price = 1, TaxId = "Б" }, false));
                Assert.False(SalesValidator.ValidateSale(new ChequeSale { Sum = 1, TaxId = "Б" }, false));
            }
        }

        /// <summary>
        /// Null fails, a Code alone fails, and a Code with an AccountingReasonCode passes.
        /// </summary>
        [Fact]
        public void Customer_NeedsACodeAndAnAccountingReasonCode()
        {
            Assert.False(SalesValidator.ValidateCustomer(null));
            Assert.False(SalesValidator.ValidateCustomer(new OrganizationDetailsInfo { Code = "1" }));
            Assert.True(SalesValidator.ValidateCustomer(new OrganizationDetailsInfo { Code = "1", AccountingReasonCode = "2" }));
        }

        /// <summary>
        /// The sale puts 6 in cash into the register. Refunding 6 in cash fits, but refunding 6
        /// cash plus 4 card needs 10, because card is refunded in cash, and 10 exceeds 6.
        /// </summary>
        [Fact]
        public void Refund_NeedsEnoughCashForCashAndCard_AndIsRefusedBeforePrinting()
        {
            using (var till = new Till())
            {
                var cheque = new Cheque().Item("Кафе", 10).Cash(6).Card(4);
                till.Send(cheque);
                // IsEnoughCash takes the concrete register type, not the interface.
                var device = (DatecsCashRegister)till.Device;
                Assert.True(SalesValidator.IsEnoughCash(device, new Cheque().Cash(6).Task));
                Assert.False(SalesValidator.IsEnoughCash(device, cheque.Task));

                // The refund is refused with NotEnoughCash before any row reaches the printer.
                var printed = Till.Printed(() => Assert.Equal(Resource.NotEnoughCash,
                    Assert.Throws<PaymentActionFailedException>(() => till.Send(till.Refund(cheque))).Message));
                Assert.DoesNotContain("PRINTER|", printed);
            }
        }

        /// <summary>
        /// The device is made through the factory with an empty address. Start fails and leaves the
        /// device in Failure, and after that a session cannot be opened.
        /// </summary>
        [Fact]
        public void Start_WithAnEmptyAddress_IsRefusedAndTheDeviceFails()
        {
            using (var till = new Till(start: false))
            {
                var device = till.Factory.Create(Guid.NewGuid(), till.Settings(till.Port, address: ""));
                Assert.Throws<DeviceNotStartedException>(() => device.Start());
                Assert.Equal(State.Failure, device.GetDeviceInfo().State);
                Assert.ThrowsAny<Exception>(() => device.DoOpenSession(new OpenSessionTask(), null, till.Views));
            }
        }
    }

    public class PaymentRules
    {
        /// <summary>
        /// Item 10 with a prepayment of 3 and cash of 7; the task is never sent, so the order is
        /// registered and ResultSum set by hand, as Send would do.
        /// </summary>
        [Fact]
        public void PrepaymentLines_ListTheOrdersOtherPayments_ThenTheCashier()
        {
            using (var till = new Till(start: false))
            {
                var cheque = new Cheque().Item("Кафе", 10).Prepay(3).Cash(7);
                till.Host.Operations.Orders[cheque.Order.Id] = cheque.Order;
                cheque.Task.ResultSum = 10;

                Assert.True(PluginPaymentHelps.IsTherePrepayment(cheque.Task));
                // The expected lines are the prepayment with the order number, the payment type
                // name and the sum, then the cashier's line.
                Assert.Equal(new[] { $"Авансово плащане {cheque.Order.Number} : Аванс : 3", "Кассир : Иван" }, PluginPaymentHelps.GetPaymentsStr(cheque.Task));
                // A result sum of 11 instead of 10 makes the check false; a task with no order and
                // default values makes it true.
                cheque.Task.ResultSum = 11;
                Assert.False(PluginPaymentHelps.IsTherePrepayment(cheque.Task));
                Assert.True(PluginPaymentHelps.IsTherePrepayment(new ChequeTask()));
            }
        }

        [Fact]
        public void Card_PaysByCardOnASale_AndInCashOnARefund_CashAlwaysInCash()
        {
            using (var till = new Till())
            {
                // Opens a receipt, sells one item at 10.00 and captures only what the payment step
                // prints. It cancels the receipt afterwards so the next call can open a fresh one.
                string Pay(Action<CFD_BGR> pay)
                {
                    var printer = Printer.Connected(till.Port);
                    var all = ""; var fiscal = "";
                    ExecuteReceiptFiscal.ReceiptOpen(printer, "1", "0000", "1", "UNP", ref all, ref fiscal);
                    ExecuteReceipt.Sale(printer, "Кафе", "", "Б", "10.00", "1.000");
                    var printed = Till.Printed(() => pay(printer));
                    ExecuteReceipt.ReceiptCancel(printer);
                    return printed;
                }

                // The card strategy pays by card on a sale and in cash on a refund, and the cash
                // strategy pays in cash. The internal service strategy pays the whole 10.00 total
                // in cash, laid out in a 30-wide name column and a 12-wide sum column.
                Assert.Contains("CARD", Pay(printer => new PaymentCardStrategy(4).Process(printer, false)));
                Assert.Contains("CASH", Pay(printer => new PaymentCardStrategy(4).Process(printer, true)));
                Assert.Contains("CASH", Pay(printer => new PaymentCashStrategy(4).Process(printer, false)));
                Assert.Contains("CASH".PadRight(30) + "10.00".PadLeft(12), Pay(printer => new PaymentInternalServiceStrategy().Process(printer, false)));
            }
        }

        [Fact]
        public void StornoType_IsTheChosenReasonsLetter_AndACancelFails()
        {
            using (var till = new Till(start: false))
            {
                // The first call takes the queued choice 2 and returns "T". The second finds the
                // queue empty, so the chooser returns -1 and the call throws with
                // CommandNotExecutedString.
                till.Views.Answers.Enqueue(2);
                Assert.Equal("T", PluginStornoTypeHelpers.GetStornoType(till.Views));
                Assert.Equal(Resource.CommandNotExecutedString, Assert.Throws<Exception>(() => PluginStornoTypeHelpers.GetStornoType(till.Views)).Message);
            }
        }
    }

    public class StorageRules
    {
        /// <summary>
        /// Builds a stored order row with a fixed receipt count and timestamp; -1 marks a row
        /// without an invoice number.
        /// </summary>
        private static OrderEntity Entity(Guid orderId, string unp, bool isInvoice = false, int invoiceNumber = -1) =>
            new OrderEntity { OrderId = orderId, UNP = unp, FiscalReceiptCount = "1", DateTime = "181226153000", IsInvoice = isInvoice, InvoiceNumber = invoiceNumber };

        /// <summary>
        /// Saving twice under one order id keeps only the second row, and a new Storage instance
        /// still finds it, so the rows outlive the instance in the Till's data folder.
        /// </summary>
        [Fact]
        public void SecondSave_ReplacesTheFirst_AndARestartFindsIt()
        {
            using (var till = new Till(start: false))
            {
                var order = new HostOrder();
                till.Host.Operations.Orders[order.Id] = order;
                new Storage().InsertOrDelete(Entity(order.Id, "first"));
                new Storage().InsertOrDelete(Entity(order.Id, "second"));

                Assert.Equal("second", new Storage().TryGetOrderEntityByOrderId(order.Id).UNP);
            }
        }

        /// <summary>
        /// UpdateGuid lets the renamed id find the row saved under the original id. A refund whose
        /// StornedOrderId is the original finds the same row. An order without a row and a null id
        /// both give null.
        /// </summary>
        [Fact]
        public void Lookup_ByTheFormerId_AndThroughTheRefundOrdersStornedOrder()
        {
            using (var till = new Till(start: false))
            {
                var order = new HostOrder();
                var renamed = new HostOrder();
                var refund = new HostOrder { StornedOrderId = order.Id };
                // All three orders are registered with the host so lookups can read them,
                // including the refund's StornedOrderId.
                new[] { order, renamed, refund }.ToList().ForEach(item => till.Host.Operations.Orders[item.Id] = item);
                var storage = new Storage();
                storage.InsertOrDelete(Entity(order.Id, "unp"));
                storage.UpdateGuid(renamed.Id, order.Id);

                Assert.Equal("unp", storage.TryGetOrderEntityByOrderId(renamed.Id).UNP);
                Assert.Equal("unp", storage.TryGetOrderEntityByOrderId(refund.Id).UNP);
                var other = new HostOrder();
                till.Host.Operations.Orders[other.Id] = other;
                Assert.Null(storage.TryGetOrderEntityByOrderId(other.Id));
                Assert.Null(storage.TryGetOrderEntityByOrderId(null));
                var unknown = Guid.NewGuid();
                // A row saved for an id the host does not hold can still be found by that id.
                storage.InsertOrDelete(Entity(unknown, "unknown"));
                Assert.Equal("unknown", storage.TryGetOrderEntityByOrderId(unknown).UNP);
            }
        }

        /// <summary>
        /// An empty table gives 1. After the numbers 7 and 3 are stored, the result is 7, the
        /// highest stored, not the last one inserted.
        /// </summary>
        [Fact]
        public void LastInvoiceNumber_IsOneOnAnEmptyTable_ThenTheHighestStored()
        {
            using (var till = new Till(start: false))
            {
                var storage = new Storage();
                Assert.Equal(1, storage.GetLastOrDefaultInvoiceNumber());
                foreach (var number in new[] { 7, 3 })
                {
                    var order = new HostOrder();
                    till.Host.Operations.Orders[order.Id] = order;
                    storage.InsertOrDelete(Entity(order.Id, "unp", true, number));
                }
                Assert.Equal(7, storage.GetLastOrDefaultInvoiceNumber());
            }
        }

        /// <summary>
        /// Sending the cheque stores one payment per prepayment id of its task under the order's
        /// id.
        /// </summary>
        [Fact]
        public void Prepayment_OfAChequeIsStoredWithItsOrder()
        {
            using (var till = new Till())
            {
                var cheque = new Cheque().Item("Кафе", 10).Prepay(4).Cash(6);
                till.Send(cheque);
                Assert.Equal(cheque.Task.PrepaymentIds, new Storage().GetPaymentEntityByOrderId(cheque.Order.Id).Select(payment => payment.PaymentId));
            }
        }
    }

    public class CommandRules
    {
        /// <summary>
        /// A null driver or an unconnected one gives -1 instead of throwing.
        /// </summary>
        [Fact]
        public void Commands_WithoutADriverOrAConnection_GiveMinusOne()
        {
            using (new Till(start: false))
            {
                var open = ""; var items = ""; var amount = ""; var tender = "";
                Assert.Equal(-1, ExecuteReceipt.Sale(null, "Кафе", "", "Б", "1.00", "1.000"));
                Assert.Equal(-1, ExecuteReceipt.Sale(new CFD_BGR(), "Кафе", "", "Б", "1.00", "1.000"));
                Assert.Equal(-1, ExecuteCommands.TransactionStatus(new CFD_BGR(), "T", ref open, ref items, ref amount, ref tender));
            }
        }

        /// <summary>
        /// A sale with a null second text field returns 1, and the open receipt afterwards reports
        /// "0" items, so nothing was registered; the receipt is cancelled so the printer is left
        /// without an open receipt.
        /// </summary>
        [Fact]
        public void Command_StopsAtTheFirstFailingInput_AndGivesItsCode()
        {
            using (var till = new Till())
            {
                var printer = Printer.Connected(till.Port);
                var all = ""; var fiscal = ""; var open = ""; var items = ""; var amount = ""; var tender = "";
                ExecuteReceiptFiscal.ReceiptOpen(printer, "1", "0000", "1", "UNP", ref all, ref fiscal);

                Assert.Equal(1, ExecuteReceipt.Sale(printer, "Кафе", null, "Б", "1.00", "1.000"));
                ExecuteCommands.TransactionStatus(printer, "T", ref open, ref items, ref amount, ref tender);
                Assert.Equal("0", items);
                ExecuteReceipt.ReceiptCancel(printer);
            }
        }
    }

    /// <summary>A driver object of the printer stand-in, connected as the plug-in connects it.</summary>
    internal static class Printer
    {
        /// <summary>
        /// Sets the TCP/IP transport first, then the loopback address and port, then opens the
        /// connection, to reach the same printer as the Till whose port is passed.
        /// </summary>
        public static CFD_BGR Connected(int port)
        {
            var printer = new CFD_BGR();
            printer.set_TransportType(TTransportProtocol.itTCPIP);
            printer.set_TCPIP("127.0.0.1", (ushort)port);
            printer.OPEN_CONNECTION();
            return printer;
        }
    }
}
