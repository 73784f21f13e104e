/*
 * xUnit tests that drive the Datecs cash register plug-in end to end. Each test either loads the
 * plug-in into a FrontHost or builds a Till around one device, then sends tasks through DoCheque,
 * DoPayOut and the device's other methods. It checks the returned register data, the text captured
 * by Till.Printed, and orders read back through Storage. Till carries the host, factory, device,
 * port and a Views object: its Answers queue feeds replies to operator prompts in order, and its
 * Asked list records those prompts. Tests that switch on Settings.Default["FiscalInvoices"] switch
 * it off again in a finally block, because that setting is shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.DatecsCashRegister;
using Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Properties;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Storage;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Host;
using Xunit;

namespace DatecsCashRegisterTests
{
    /// <summary>One test a job of shared/JOBS.md, through the plug-in as the example host joins it.</summary>
    public class JobTests
    {
        /// <summary>
        /// The test expects the host's culture to reach the thread while the plug-in is loaded:
        /// Load applies bg-BG to the UI culture, and a later ChangeCulture moves the current
        /// culture. After Dispose, the same call must leave ru-RU in place, and both registries
        /// must be empty again.
        /// </summary>
        [Fact]
        public void PluginLoad_TakesTheTerminalCulture_RegistersAndFollowsCultureChanges_DisposeReleases()
        {
            var host = new FrontHost(new CultureInfo("bg-BG"));
            var plugin = host.Load(typeof(DatecsCashRegisterDriverPlugin).Assembly);
            Assert.Equal("bg-BG", CultureInfo.CurrentUICulture.Name);
            Assert.Single(host.Operations.CashRegisterFactories);
            Assert.Single(host.Operations.ChequeTaskProcessors);

            host.ChangeCulture(new CultureInfo("ru-RU"));
            Assert.Equal("ru-RU", CultureInfo.CurrentCulture.Name);

            plugin.Dispose();
            host.ChangeCulture(new CultureInfo("bg-BG"));
            Assert.Equal("ru-RU", CultureInfo.CurrentCulture.Name);
            Assert.Empty(host.Operations.CashRegisterFactories);
            Assert.Empty(host.Operations.ChequeTaskProcessors);
        }

        [Fact]
        public void PluginLoad_OnARegistrationFailure_ShutsDownAndReleasesWhatItRegistered()
        {
            var host = new FrontHost(new CultureInfo("ru-RU"));
            var plugin = host.Load(typeof(DatecsCashRegisterDriverPlugin).Assembly);

            // Loading the same assembly a second time is the failing registration. It must give
            // null, and the processor count staying at one shows that the second load kept nothing
            // of its own and left the first plug-in's registration in place.
            Assert.Null(host.Load(typeof(DatecsCashRegisterDriverPlugin).Assembly));
            Assert.Single(host.Operations.ChequeTaskProcessors);
            plugin.Dispose();
        }

        [Fact]
        public void DefaultDeviceSettings_OfferConnectionComPortBaudRatesIpPaymentTypesAndTaxGroups()
        {
            using (var till = new Till(start: false))
            {
                var settings = (CashRegisterSettings)till.Factory.DefaultDeviceSettings;
                // ToDictionary throws on a repeated Name, so this line also requires every setting
                // name to be unique.
                var byName = settings.Settings.ToDictionary(setting => setting.Name);
                var connection = (DeviceCustomEnumSetting)byName["DeviceConnectionChoiceSetting"];
                var baudRates = (DeviceCustomEnumSetting)byName["DatecsCashRegisteCOMBaudRate"];

                Assert.Equal("Тип подключения", connection.Label);
                Assert.Equal(new[] { "COM", "TCP/IP" }, connection.Values.Select(value => value.Name));
                Assert.Equal("Порт COM фискального печатающего модуля", byName["ComPortSetting"].Label);
                Assert.Equal("Скорость", baudRates.Label);
                Assert.Contains(baudRates.Values, value => value.Name == "9600" && value.Label == "9600");
                Assert.Equal("IP адрес фискального печатающего модуля", byName["DatecsCashIPAddress"].Label);
                Assert.Equal("IP порт фискального печатающего модуля", byName["DatecsCashIPPort"].Label);
                Assert.Equal(42, settings.Font0Width.Value);
                Assert.Equal("ОФД", settings.OfdProtocolVersion.Label);
                // Id and name are joined with a space, so the expected list fixes both the order
                // 0, 1, 2 and each name.
                Assert.Equal(new[] { "0 Cash", "1 Cheque", "2 CreditCard" }, settings.FiscalRegisterPaymentTypes.Select(type => type.Id + " " + type.Name));
                // Each VAT percent is formatted with the invariant format "0", so 20 gives "20"
                // and 9 gives "9", and the four tax groups must come in this order.
                Assert.Equal(new[] { "А 0", "Б 20", "В 20", "Г 9" },
                    settings.FiscalRegisterTaxItems.Select(tax => tax.Name + " " + tax.VatPercent.ToString("0", CultureInfo.InvariantCulture)));
            }
        }

        [Fact]
        public void Create_OpensTheOrderStorage()
        {
            // The storage file must already exist once the factory has created the device,
            // although the device was never started.
            using (var till = new Till(start: false))
                Assert.True(File.Exists(Path.Combine(till.Host.Integration.DataStorageDirectoryPath, "DatecsCashRegister", "OrderStorage.sdf")));
        }

        [Fact]
        public void Start_ConnectsOverTcpIpAndOverCom_EachDeviceToItsOwnPrinter()
        {
            using (var till = new Till(start: false))
            {
                // A second device built from the default settings, with only the COM port and baud
                // rate chosen; till.Device keeps the TCP/IP settings the Till gave it.
                var com = till.Factory.Create(Guid.NewGuid(), FrontHost.ChooseSettings(till.Factory.DefaultDeviceSettings,
                    new Dictionary<string, string> { ["ComPortSetting"] = "3", ["DatecsCashRegisteCOMBaudRate"] = "9600" }, false));
                till.Device.Start();
                com.Start();
                Assert.Equal(State.Started, till.Device.GetDeviceInfo().State);
                Assert.Equal(State.Started, com.GetDeviceInfo().State);
                // The printer found on till.Port gives the serial the TCP/IP device must report.
                // The COM device must report a different one, and stopping it must not change what
                // the TCP/IP device reports.
                var serial = Printer.Connected(till.Port).device_Number_Serial;
                Assert.Equal(serial, till.Device.GetCashRegisterData().SerialNumber);
                Assert.NotEqual(serial, com.GetCashRegisterData().SerialNumber);

                com.Stop();
                Assert.Equal(serial, till.Device.GetCashRegisterData().SerialNumber);
            }
        }

        [Fact]
        public void StopRemoveAndDispose_TurnTheDeviceOff()
        {
            using (var till = new Till())
            {
                // Start is called again between steps, so Stop, RemoveDevice and Dispose are each
                // checked from a started device.
                till.Device.Stop();
                Assert.Equal(State.Off, till.Device.GetDeviceInfo().State);
                till.Device.Start();
                till.Device.RemoveDevice();
                Assert.Equal(State.Off, till.Device.GetDeviceInfo().State);
                till.Device.Start();
                till.Device.Dispose();
                Assert.Equal(State.Off, till.Device.GetDeviceInfo().State);
            }
        }

        [Fact]
        public void Setup_ReconnectsWhenTheConnectionChangesAndAutorunIsOn()
        {
            using (var till = new Till())
            {
                var serial = till.Device.GetCashRegisterData().SerialNumber;
                // Moving to another port with autorun off keeps the old connection, so the serial
                // stays that of the printer on till.Port. With autorun on, the device reconnects,
                // reports a different serial and must be Started again.
                till.Device.Setup(till.Settings(till.Port + 20000));
                Assert.Equal(serial, till.Device.GetCashRegisterData().SerialNumber);

                till.Device.Setup(till.Settings(till.Port + 30000, autorun: true));
                Assert.NotEqual(serial, till.Device.GetCashRegisterData().SerialNumber);
                Assert.Equal(State.Started, till.Device.GetDeviceInfo().State);
            }
        }

        [Fact]
        public void DeviceInfo_GivesTheStateAndTheSettings()
        {
            using (var till = new Till())
            {
                var info = till.Device.GetDeviceInfo();
                Assert.Equal(State.Started, info.State);
                // The port in the reported settings must equal the one the Till configured, read
                // as the single number setting named DatecsCashIPPort.
                Assert.Equal(till.Port, ((CashRegisterSettings)info.Settings).Settings.OfType<DeviceNumberSetting>().Single(setting => setting.Name == "DatecsCashIPPort").Value);
            }
        }

        [Fact]
        public void OpenSession_OnAStartedDevice_GivesTheRegisterData()
        {
            using (var till = new Till())
                Assert.StartsWith("DT", till.Device.DoOpenSession(new OpenSessionTask(), null, till.Views).SerialNumber);
        }

        [Fact]
        public void PayInAndPayOut_MoveTheCashInTheDrawer()
        {
            using (var till = new Till())
            {
                // Cash trace: 0 + 100 = 100, then 100 − 30 = 70. A pay-out of 500 exceeds 70, so
                // it fails with NotEnoughCash in the message and leaves 70 in the drawer.
                Assert.Equal(100m, till.PayIn(100).CashSum);
                Assert.Equal(70m, till.Device.DoPayOut(new PayOutTask { Sum = 30 }, null, till.Views).CashSum);
                var error = Assert.Throws<PaymentActionFailedException>(() => till.Device.DoPayOut(new PayOutTask { Sum = 500 }, null, till.Views));
                Assert.Contains("NotEnoughCash", error.Message);
                Assert.Equal(70m, till.Device.GetCashRegisterData().CashSum);
            }
        }

        [Fact]
        public void XReportKeepsAndZReportClearsTheDayTurnover()
        {
            using (var till = new Till())
            {
                // Four items at 2.50 make 10, paid in cash. The X report must still show 10, while
                // the Z report's result must show 0, because that report clears the day's
                // turnover.
                till.Send(new Cheque().Item("Кафе", 2.50m, 4).Cash(10));
                Assert.Equal(10m, till.Device.DoXReport(new XReportTask(), null, till.Views).TotalIncomeSum);
                Assert.Equal(0m, till.Device.DoZReport(null, new ZReportTask(), null, till.Views).TotalIncomeSum);
            }
        }

        [Fact]
        public void FiscalCheque_PrintsSalesTableLinePaymentsAndFooter_AndStoresTheOrder()
        {
            using (var till = new Till())
            {
                till.Info.PrintOrderNumber = true;
                // Line sums: 2 × 12.50 = 25.00 less 2.50 gives 22.50 in group Б, and 3 × 3.20 =
                // 9.60 plus 0.40 gives 10.00 in group Г. The total of 32.50 is met by 20 in cash
                // and 12.50 by card.
                var cheque = new Cheque { Task = { TableNumber = 4 } }.Item("Салата", 12.50m, 2, adjust: -2.50m)
                    .Item("Бира", 3.20m, 3, "Г", 0.40m).Cash(20).Card(12.50m).Footer("Благодарим!");
                var result = default(Brarovo.Front.Api.Data.Device.Results.CashRegisterResult);
                var printed = Till.Printed(() => result = till.Send(cheque));

                Assert.Contains($"Стол №: 4, Заказ №: {cheque.Order.Number}", printed);
                Assert.Contains("2 x 12.50 discount -2.50 = 22.50 Б", printed);
                Assert.Contains("3 x 3.20 increase 0.40 = 10.00 Г", printed);
                Assert.Contains("CARD", printed);
                Assert.Contains("Благодарим!", printed);
                Assert.Contains("Кассир : Иван", printed);
                // Income is the full 32.50, while CashSum counts only the 20 paid in cash on a
                // drawer that started empty.
                Assert.Equal(32.50m, result.TotalIncomeSum);
                Assert.Equal(20m, result.CashSum);
                // A new Storage reads the order back by its id, so these values must have been
                // written during the send. The timestamp string is the same one the refund test
                // expects in its storno line.
                var stored = new Storage().TryGetOrderEntityByOrderId(cheque.Order.Id);
                Assert.Equal("1", stored.FiscalReceiptCount);
                Assert.EndsWith("-0001-0000001", stored.UNP);
                Assert.Equal("181226153000", stored.DateTime);
            }
        }

        [Fact]
        public void FiscalCheque_InDetailedMode_PrintsTheOrderItemsWithModifiersAndBothHalves()
        {
            using (var till = new Till())
            {
                till.Info.FullCheque = true;
                // Income trace: Паста at 9 plus its modifier at 1 makes 10, and the two halves
                // below give 10 and 13, so the total is 33, paid exactly in cash.
                var cheque = new Cheque().Item("Паста", 9).Cash(33);
                ((ProductItem)cheque.Order.Items[0]).AssignedModifiers = new List<Brarovo.Front.Api.Data.Orders.IOrderModifierItem>
                    { new ModifierItem { Product = Cheque.Product("Пармезан", "Б"), Price = 1, Amount = 1, ResultSum = 1 } };
                // Each half carries its full price and a result sum of half of it, 20 to 10 and 26
                // to 13, which the detailed print shows as 0.5 x 26.00 = 13.00 for the secondary
                // half.
                cheque.Order.Items.Add(new CompoundItem
                {
                    Amount = 1, Size = new ProductSize { Name = "Голяма" },
                    PrimaryComponent = new CompoundItemComponent { Product = Cheque.Product("Маргарита", "Б"), Price = 20, ResultSum = 10, TaxPercent = 20 },
                    SecondaryComponent = new CompoundItemComponent { Product = Cheque.Product("Пеперони", "Б"), Price = 26, ResultSum = 13, TaxPercent = 20 }
                });
                var printed = Till.Printed(() => till.Send(cheque));

                // The position checks require the item, then its modifier, then the primary half
                // and then the secondary half, each half named with the size appended.
                Assert.True(printed.IndexOf("Паста") < printed.IndexOf("Пармезан"));
                Assert.True(printed.IndexOf("Пармезан") < printed.IndexOf("Маргарита Голяма"));
                Assert.True(printed.IndexOf("Маргарита Голяма") < printed.IndexOf("Пеперони Голяма"));
                Assert.Contains("0.5 x 26.00 = 13.00 Б", printed);
                Assert.Equal(33m, till.Device.GetCashRegisterData().TotalIncomeSum);
            }
        }

        [Fact]
        public void RepeatedTask_WithItsContext_IsNotPrintedTwice()
        {
            using (var till = new Till())
            {
                var cheque = new Cheque().Item("Кафе", 2.50m).Cash(2.50m);
                till.Send(cheque);
                // Sending the same task again with the context of the first send must print no new
                // fiscal receipt and leave income at 2.50.
                var printed = Till.Printed(() => till.Device.DoCheque(cheque.Task, till.Views, till.LastContext));

                Assert.DoesNotContain("FISCAL RECEIPT", printed);
                Assert.Equal(2.50m, till.Device.GetCashRegisterData().TotalIncomeSum);
            }
        }

        [Fact]
        public void FiscalInvoice_WithNoRange_OffersANewRange_ThenPrintsWithTheClientsDetails()
        {
            // FiscalInvoices is a shared setting, so it is switched on only for this test and
            // switched back off in finally.
            Settings.Default["FiscalInvoices"] = true;
            try
            {
                using (var till = new Till())
                {
                    var cheque = new Cheque().Item("Кафе", 5).Cash(5);
                    cheque.Task.EInvoiceType = EInvoiceType.Document;
                    cheque.Task.CustomerDetailsInfo = new OrganizationDetailsInfo { Name = "Фирма", Code = "123456789", AccountingReasonCode = "BG123456789", Address = "София" };
                    // Answers are taken in order: true for the invoice question, then 1 and 100 as
                    // the first and last number of the new range, matching the three prompts
                    // checked below.
                    new object[] { true, 1, 100 }.ToList().ForEach(till.Views.Answers.Enqueue);

                    // The first send still fails with InvoiceRangeExhausted after the range is
                    // entered. The retry with its context prints invoice 1 as ten digits, shows
                    // Code as EIK and AccountingReasonCode as VAT number, and stores the order as
                    // invoice 1.
                    var error = Assert.Throws<PaymentActionFailedException>(() => till.Send(cheque));
                    Assert.Contains("InvoiceRangeExhausted", error.Message);
                    Assert.Equal(new[] { Resource.IssueInvoiceString, Resource.EnterBeginningInvoiceNumber, Resource.EnterEndInvoiceNumber }, till.Views.Asked);

                    var printed = Till.Printed(() => till.Device.DoCheque(cheque.Task, till.Views, till.LastContext));
                    Assert.Contains("INVOICE No 0000000001", printed);
                    Assert.Contains("EIK: 123456789", printed);
                    Assert.Contains("VAT No: BG123456789", printed);
                    var stored = new Storage().TryGetOrderEntityByOrderId(cheque.Order.Id);
                    Assert.True(stored.IsInvoice);
                    Assert.Equal(1, stored.InvoiceNumber);
                }
            }
            finally
            {
                Settings.Default["FiscalInvoices"] = false;
            }
        }

        [Fact]
        public void Refund_OfAPrintedCheque_OpensAStornoWithTheOriginalReceiptsData()
        {
            using (var till = new Till())
            {
                // Cash trace: 50 paid in plus the 10 cheque gives 60, and refunding the 10 brings
                // it back to 50 with income 0.
                till.PayIn(50);
                var cheque = new Cheque().Item("Кафе", 10).Cash(10);
                till.Send(cheque);
                var unp = new Storage().TryGetOrderEntityByOrderId(cheque.Order.Id).UNP;
                // The queued 1 answers the prompt the refund raises.
                till.Views.Answers.Enqueue(1);
                var result = default(Brarovo.Front.Api.Data.Device.Results.CashRegisterResult);
                var printed = Till.Printed(() => result = till.Send(till.Refund(cheque)));

                // The storno must name receipt 1 and carry the stored UNP and the same timestamp
                // string as the stored order.
                Assert.Contains("Storno (R) of receipt 1", printed);
                Assert.Contains($"UNP {unp}  181226153000", printed);
                Assert.Equal(50m, result.CashSum);
                Assert.Equal(0m, result.TotalIncomeSum);
            }
        }

        [Fact]
        public void Refund_OfAPrintedInvoice_OpensTheInvoiceStornoWithTheClientsDetails()
        {
            Settings.Default["FiscalInvoices"] = true;
            try
            {
                using (var till = new Till())
                {
                    // InitInvoice takes 5 and 9 as the invoice range, so the first invoice gets
                    // number 5, which the storno below must refer to.
                    new object[] { 5, 9 }.ToList().ForEach(till.Views.Answers.Enqueue);
                    ((DatecsCashRegister)till.Device).InitInvoice(till.Views);
                    var cheque = new Cheque().Item("Кафе", 5).Cash(5);
                    cheque.Task.EInvoiceType = EInvoiceType.DocumentOnly;
                    cheque.Task.CustomerDetailsInfo = new OrganizationDetailsInfo { Name = "Фирма", Code = "123", AccountingReasonCode = "BG123" };
                    till.Send(cheque);
                    // The queued 0 answers the prompt the refund raises.
                    till.Views.Answers.Enqueue(0);
                    var printed = Till.Printed(() => till.Send(till.Refund(cheque)));

                    Assert.Contains("Storno (E) of receipt 1, invoice 5", printed);
                    Assert.Contains("Client: Фирма", printed);
                    // The client details give no Address, so the storno must print dashes in its
                    // place.
                    Assert.Contains("Address: -------", printed);
                }
            }
            finally
            {
                Settings.Default["FiscalInvoices"] = false;
            }
        }

        [Fact]
        public void BillAndZeroCheque_GiveTheRegisterDataWithoutPrinting()
        {
            using (var till = new Till())
            {
                // A cheque whose only sale has zero price and zero sum serves as the zero cheque.
                var zero = new Cheque();
                zero.Task.Sales.Add(new ChequeSale { Sum = 0, Price = 0 });
                var printed = Till.Printed(() =>
                {
                    Assert.Equal(0, till.Device.DoBillCheque(new BillTask(), till.Views).DocumentNumber);
                    Assert.Equal(0, till.Send(zero).DocumentNumber);
                });
                // Printed lines carry the PRINTER| prefix, as the duplicate check further down
                // shows, so its absence means neither call printed anything.
                Assert.DoesNotContain("PRINTER|", printed);
            }
        }

        [Fact]
        public void RegisterDataStatusDriverParametersAndSupportedCommands()
        {
            using (var till = new Till())
            {
                // The drawer starts at 0, so paying in 12.30 must show 12.30 both in the register
                // data and in the status bar text.
                till.PayIn(12.30m);
                Assert.Equal(12.30m, till.Device.GetCashRegisterData().CashSum);
                var status = till.Device.GetCashRegisterStatus(new GetCashRegisterStatusTask());
                Assert.Equal(0, status.ErrorCode);
                Assert.StartsWith("Receipt closed, drawer closed, cash 12.30", status.StatusBarInfo);
                Assert.True(till.Device.GetCashRegisterDriverParameters().IsCustomDuplicateCheckSupported);
                // The supported direct commands must be exactly these two, in this order;
                // DirectIo_PrintsTheLastReceiptsDuplicateAndTheDiagnostics runs both of them.
                Assert.Equal(new[] { "PrintLastReceipt", "PrintDiagnosticInfo" }, till.Device.GetQueryInfo().SupportedCommands.Select(command => command.Name));
            }
        }

        [Fact]
        public void OpenDrawer_ThenTheDrawerIsOpen()
        {
            using (var till = new Till())
            {
                // A fresh Till must report the drawer closed before OpenDrawer is called.
                Assert.False(till.Device.IsDrawerOpened());
                till.Device.OpenDrawer(null, till.Views);
                Assert.True(till.Device.IsDrawerOpened());
            }
        }

        [Fact]
        public void DirectIo_PrintsTheLastReceiptsDuplicateAndTheDiagnostics()
        {
            using (var till = new Till())
            {
                till.Send(new Cheque().Item("Чай", 3).Cash(3));
                // Runs one named direct command, requires the OK message and returns the text it
                // printed.
                string Run(string command) => Till.Printed(() => Assert.Equal("OK",
                    till.Device.DirectIo(new DirectIoTask { Command = new DirectIoCommand { Name = command } }, null).Message));

                // The duplicate marker must be followed on the very next line by a printed
                // separator line.
                Assert.Contains("*** DUPLICATE ***" + Environment.NewLine + "PRINTER| ====", Run("PrintLastReceipt"));
                Assert.Contains("DIAGNOSTIC INFORMATION", Run("PrintDiagnosticInfo"));
            }
        }

        [Fact]
        public void CustomerDisplay_IsNotSupported()
        {
            using (var till = new Till())
            {
                // Both customer display calls must throw NotSupportedException, even with an empty
                // text task and a zero idle time.
                Assert.Throws<NotSupportedException>(() => till.Device.CustomerDisplayText(new CustomerDisplayTextTask()));
                Assert.Throws<NotSupportedException>(() => till.Device.CustomerDisplayIdle(TimeSpan.Zero));
            }
        }
    }
}
