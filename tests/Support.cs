/*
 * Test fixtures that stand up a host with the plug-in, build cheques and answer dialogs. A Till
 * creates the host in a given culture, points its data folder at a fresh temporary directory,
 * loads the plug-in, creates a device through the only registered factory on a port of its own,
 * and optionally starts it. A Cheque keeps an order and its cheque task in step while items and
 * payments are added. Till.Send fills the task's result sum and registers the order before calling
 * DoCheque. ScriptedViews answers the plug-in's dialogs from a queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.DatecsCashRegister;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Host;
using Brarovo.Front.Api.UI;
using Xunit;

// The plug-in keeps the host's context in a static field, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DatecsCashRegisterTests
{
    /// <summary>
    /// The host stand-in with the plug-in loaded as the example host loads it, a data folder of its own
    /// and a device from the registered factory, on a printer of its own (a TCP/IP port of its own).
    /// </summary>
    internal sealed class Till : IDisposable
    {
        /// <summary>
        /// Each Till takes the next port, 7000, 7001 and so on, so two Tills in one run never share
        /// a printer port.
        /// </summary>
        private static int _nextPort = 7000;

        public readonly FrontHost Host;
        public readonly IFrontPlugin Plugin;
        public readonly ICashRegisterFactory Factory;
        public readonly ScriptedViews Views = new ScriptedViews();
        public readonly int Port = _nextPort++;
        public readonly ICashRegister Device;
        /// <summary>
        /// The operation context of the most recent Send, kept for inspection after the call.
        /// </summary>
        public OperationDataContext LastContext;

        public Till(bool start = true, string culture = "ru-RU")
        {
            Host = new FrontHost(new CultureInfo(culture));
            // A fresh directory per Till means no stored rows carry over between tests; the test
            // that expects an empty invoice table relies on this.
            Host.Integration.DataStorageDirectoryPath = Path.Combine(Path.GetTempPath(), "datecs-tests", Guid.NewGuid().ToString());
            Plugin = Host.Load(typeof(DatecsCashRegisterDriverPlugin).Assembly);
            // Single throws unless the plug-in registered exactly one cash register factory.
            Factory = Host.Operations.CashRegisterFactories.Single();
            Device = Factory.Create(Guid.NewGuid(), Settings(Port));
            if (start)
                Device.Start();
        }

        public CashRegisterInfo Info => (CashRegisterInfo)Host.Operations.TryGetCashRegisterInfoById(Device.DeviceId);

        /// <summary>
        /// Overrides only the connection choice, address and port over the factory's defaults; the
        /// address parameter lets a test try an empty address.
        /// </summary>
        public CashRegisterSettings Settings(int port, string address = "127.0.0.1", bool autorun = false) =>
            FrontHost.ChooseSettings(Factory.DefaultDeviceSettings, new Dictionary<string, string>
            {
                ["DeviceConnectionChoiceSetting"] = "TCP/IP",
                ["DatecsCashIPAddress"] = address,
                ["DatecsCashIPPort"] = port.ToString()
            }, autorun);

        public CashRegisterResult PayIn(decimal sum) => Device.DoPayIn(new PayInTask { Sum = sum }, null, Views);

        /// <summary>Sends a cheque as the host does: its order held by the host, a new operation context.</summary>
        public CashRegisterResult Send(Cheque cheque)
        {
            // Null sums count as zero; for example, soup at 5 and fish at 10 with a discount of 1
            // give 5 + 9 = 14.
            cheque.Task.ResultSum = cheque.Task.Sales.Sum(sale => sale.Sum.GetValueOrDefault());
            // The order is put under its id, replacing any earlier entry.
            Host.Operations.Orders[cheque.Order.Id] = cheque.Order;
            LastContext = new OperationDataContext();
            return Device.DoCheque(cheque.Task, Views, LastContext);
        }

        /// <summary>A refund of a sent cheque: an order that storns the original, with its items and payments.</summary>
        public Cheque Refund(Cheque original)
        {
            // The lists are assigned rather than copied, so the refund shares items, payments and
            // sales with the original. The refund still gets a new order id, order number and task
            // id from the Cheque constructor.
            var refund = new Cheque { Order = { StornedOrderId = original.Order.Id, Items = original.Order.Items, Payments = original.Order.Payments } };
            var task = refund.Task;
            task.IsRefund = true;
            task.Sales = original.Task.Sales;
            task.CashPayments = original.Task.CashPayments;
            task.CardPayments = original.Task.CardPayments;
            task.EInvoiceType = original.Task.EInvoiceType;
            task.CustomerDetailsInfo = original.Task.CustomerDetailsInfo;
            return refund;
        }

        public void Dispose()
        {
            Device.Dispose();
            Plugin?.Dispose();
        }

        /// <summary>What the printer prints while the action runs.</summary>
        public static string Printed(Action action)
        {
            // Output to the console is captured. The old writer is restored in finally, so an
            // assertion failing inside the action does not leave the console redirected.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }
    }

    /// <summary>An order that the host holds and the cheque task for it.</summary>
    internal sealed class Cheque
    {
        /// <summary>
        /// Tax letters used by the builders; В and Б both mean 20 percent, and an unlisted letter
        /// makes Product and Item throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, decimal> Vat = new Dictionary<string, decimal> { ["А"] = 0, ["Б"] = 20, ["В"] = 20, ["Г"] = 9 };
        private static int _number;

        /// <summary>
        /// Field initializers run before the constructor body, so the order and its number exist
        /// when the constructor copies them into the task; numbers start at 1.
        /// </summary>
        public readonly Order Order = new Order { Number = ++_number };
        public readonly ChequeTask Task = new ChequeTask { CashierName = "Иван", OpenTime = new DateTime(2026, 12, 18, 15, 30, 0) };

        public Cheque()
        {
            Task.Id = Guid.NewGuid();
            Task.OrderId = Order.Id;
            Task.OrderNumber = Order.Number;
        }

        public static Product Product(string name, string tax) =>
            new Product { Name = name, MeasuringUnitName = "бр.", TaxCategory = new TaxCategory { VatPercent = Vat[tax] } };

        /// <summary>An item; adjust is a discount (negative) or an increase (positive).</summary>
        public Cheque Item(string name, decimal price, decimal amount = 1, string tax = "Б", decimal adjust = 0)
        {
            // For example, price 10, amount 1 and adjust -1 give a sum of 9, with a DiscountSum of
            // 1 and no Increase; an adjust of 0 leaves both null.
            var sum = price * amount + adjust;
            Order.Items.Add(new ProductItem { Product = Product(name, tax), Price = price, Amount = amount, ResultSum = sum, TaxPercent = Vat[tax] });
            Task.Sales.Add(new ChequeSale
            {
                ProductId = Guid.NewGuid(), Name = name, Price = price, Amount = amount, Sum = sum, TaxId = tax,
                DiscountSum = adjust < 0 ? -adjust : (decimal?)null, Increase = adjust > 0 ? adjust : (decimal?)null
            });
            return this;
        }

        public Cheque Cash(decimal sum) => Pay(Task.CashPayments, sum);

        public Cheque Card(decimal sum) => Pay(Task.CardPayments, sum);

        /// <summary>
        /// A prepayment goes to the order's payments and the task's prepayment id and sum, not to
        /// the cash or card lists; repeated calls add up.
        /// </summary>
        public Cheque Prepay(decimal sum)
        {
            Order.Payments.Add(new PaymentItem { Sum = sum, Type = new PaymentType { Name = "Аванс" } });
            Task.PrepaymentIds.Add(Guid.NewGuid());
            Task.PrepaymentSum += sum;
            return this;
        }

        /// <summary>
        /// Builds markup with one line element per string.
        /// </summary>
        public Cheque Footer(params string[] lines)
        {
            Task.TextAfterCheque = new Document { Markup = new XElement("text", lines.Select(line => new XElement("line", line))) };
            return this;
        }

        /// <summary>
        /// Adds the sum both to the given task payment list and to the order's payments, under a
        /// type name that differs from prepayments.
        /// </summary>
        private Cheque Pay(List<ChequePayment> payments, decimal sum)
        {
            payments.Add(new ChequePayment { Sum = sum });
            Order.Payments.Add(new PaymentItem { Sum = sum, Type = new PaymentType { Name = "Плащане" } });
            return this;
        }
    }

    /// <summary>The host's dialogs, answered from a script; an empty script cancels.</summary>
    internal sealed class ScriptedViews : IViewManager
    {
        /// <summary>
        /// One answer is dequeued per dialog, in order; its type decides whether the dialog accepts
        /// it.
        /// </summary>
        public readonly Queue<object> Answers = new Queue<object>();
        public readonly List<string> Asked = new List<string>();

        /// <summary>
        /// A queued int is the chosen index; anything else, or an empty queue, gives -1.
        /// </summary>
        public int ShowChooserPopup(string title, IList<string> items) => Answer(title) is int index ? index : -1;

        /// <summary>
        /// Only a queued true confirms; any other value or an empty queue gives false.
        /// </summary>
        public bool ShowOkCancelPopup(string title, string message) => Answer(title) is bool ok && ok;

        public InputDialogResult ShowInputDialog(string title, InputDialogTypes type) =>
            Answer(title) is int number ? new NumberInputDialogResult(number) : null;

        /// <summary>
        /// Every title is recorded, even when no answer is left.
        /// </summary>
        private object Answer(string title)
        {
            Asked.Add(title);
            return Answers.Count > 0 ? Answers.Dequeue() : null;
        }
    }
}
