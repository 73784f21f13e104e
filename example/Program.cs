// The start: a short example host. It sets PluginContext through the host stand-in, loads the
// plug-in as the POS does (the IFrontPlugin class of the plug-in assembly), takes the factory that
// the plug-in registered and runs each job by typed commands, one a line, from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Host;
using Brarovo.Front.Api.UI;

namespace ExampleHost
{
    /// <summary>
    /// Keeps one cheque under construction in _order and _task; commands add to it until "cheque"
    /// sends it. Every device command goes through the Device property, so each fails with a
    /// message until "create" has run.
    /// </summary>
    internal static class Program
    {
        private const string Usage = @"commands:
  settings | load | quit | culture NAME
  create com PORT BAUD | create tcp ADDRESS PORT | setup com PORT BAUD [autorun] | setup tcp ADDRESS PORT [autorun]
  start | stop | info | remove | full on|off | order-number on|off
  open-session | pay-in SUM | pay-out SUM | x-report | z-report
  cheque parts: item NAME PRICE AMOUNT TAX [-DISCOUNT|+INCREASE] | modifier NAME PRICE AMOUNT TAX
                compound SIZE AMOUNT TAX NAME PRICE [NAME PRICE] | table N | cashier NAME | cash SUM | card SUM
                prepay SUM | footer TEXT | invoice [NAME CODE REASON-CODE ADDRESS]
  cheque | again | refund ORDER-NUMBER | zero | bill
  data | status | params | query | drawer | drawer? | print-last | diag | display";

        /// <summary>
        /// One dialog handler serves every device call, so any dialog a call opens reads its answer
        /// from the same standard input as the commands.
        /// </summary>
        private static readonly ConsoleViewManager ViewManager = new ConsoleViewManager();
        /// <summary>
        /// Sent cheques keyed by order number, each with its order and task as built, so "refund N"
        /// can rebuild them; a cheque is stored before sending, so one whose send failed is kept
        /// too.
        /// </summary>
        private static readonly Dictionary<int, Tuple<Order, ChequeTask>> Cheques = new Dictionary<int, Tuple<Order, ChequeTask>>();
        private static FrontHost _host;
        private static IFrontPlugin _plugin;
        private static ICashRegisterFactory _factory;
        private static ICashRegister _device;
        private static Order _order;
        private static ChequeTask _task;
        /// <summary>
        /// The item most recently added by "item"; "modifier" attaches to it, and NewCheque clears
        /// it so a modifier cannot reach a sent cheque's item.
        /// </summary>
        private static ProductItem _lastItem;
        /// <summary>
        /// Task and context of the last send, replayed by "again".
        /// </summary>
        private static ChequeTask _lastTask;
        private static OperationDataContext _lastContext;
        /// <summary>
        /// Counter shared by cheques and refunds; each takes the next value, starting at 1.
        /// </summary>
        private static int _orderNumber;

        /// <summary>
        /// Thrown for an unknown command, a missing word, an unparsable number or an unknown tax
        /// group; Main answers it by printing Usage.
        /// </summary>
        private sealed class UsageException : Exception
        {
        }

        /// <summary>
        /// Runs until "quit" or the end of standard input, then disposes the plug-in if one was
        /// loaded.
        /// </summary>
        private static void Main()
        {
            // The terminal culture comes from the TerminalCulture app setting and falls back to
            // the current culture's name when that setting is absent.
            _host = new FrontHost(new CultureInfo(ConfigurationManager.AppSettings["TerminalCulture"] ?? CultureInfo.CurrentCulture.Name));
            Load();
            // A fresh empty cheque exists before the first command, so the cheque-part commands
            // always have an order and task to fill.
            NewCheque();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits on whitespace but keeps a double-quoted run as one word without its
                // quotes: item "Green tea" 2.50 1 A gives item, Green tea, 2.50, 1 and A.
                var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                    .Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Value).ToList();
                // Blank lines are skipped without echo.
                if (words.Count == 0)
                    continue;
                // The command is echoed so that output from piped input shows each answer under
                // its command.
                Console.WriteLine("> " + line);
                if (words[0] == "quit")
                    break;
                // Each command runs on its own: a usage error prints Usage, any other exception
                // prints its type name and message, and in either case the loop reads the next
                // line.
                try
                {
                    Run(words);
                }
                catch (UsageException)
                {
                    Console.WriteLine(Usage);
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"{exception.GetType().Name}: {exception.Message}");
                }
            }
            // Reached on quit or end of input; with no plug-in loaded, only the message prints.
            _plugin?.Dispose();
            Console.WriteLine("plug-in disposed");
        }

        /// <summary>
        /// Loads the plug-in assembly from the program's directory and hands it to the host; on
        /// success the plug-in and the last registered cash register factory become current.
        /// </summary>
        private static void Load()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DatecsCashRegister.dll"));
            // A null result means the plug-in's registration failed; any plug-in and factory from
            // an earlier load stay in use.
            var plugin = _host.Load(assembly);
            if (plugin == null)
            {
                Console.WriteLine("plug-in shut down: its registration failed");
                return;
            }
            _plugin = plugin;
            // Last() takes the most recently registered factory, so after a repeated "load" the
            // newest one in the list is used.
            _factory = _host.Operations.CashRegisterFactories.Last();
            Console.WriteLine($"plug-in loaded: {plugin.GetType().Name}, culture {CultureInfo.CurrentCulture.Name}, " +
                              $"factory '{_factory.FactoryCode}', cheque task processors {_host.Operations.ChequeTaskProcessors.Count}");
        }

        /// <summary>
        /// Dispatches on the first word; the remaining words are read with Word and Number, which
        /// throw UsageException when one is missing or bad.
        /// </summary>
        private static void Run(List<string> w)
        {
            switch (w[0])
            {
                // The cast requires the factory's default settings to be CashRegisterSettings.
                case "settings": PrintSettings((CashRegisterSettings)_factory.DefaultDeviceSettings); break;
                case "load": Load(); break;
                case "culture":
                    _host.ChangeCulture(new CultureInfo(Word(w, 1)));
                    Console.WriteLine("culture " + CultureInfo.CurrentCulture.Name);
                    break;
                case "create":
                    // Each create builds a device under a new random id from the connection words,
                    // never with autorun, and makes it the current device.
                    _device = _factory.Create(Guid.NewGuid(), Connection(w, false));
                    Console.WriteLine("device created: " + Device.DeviceId);
                    break;
                // Autorun applies only when it is the last word, as in setup com 3 9600 autorun.
                case "setup": Device.Setup(Connection(w, w.Last() == "autorun")); Print(Device.GetDeviceInfo()); break;
                case "start": Device.Start(); Print(Device.GetDeviceInfo()); break;
                case "stop": Device.Stop(); break;
                case "info": Print(Device.GetDeviceInfo()); break;
                // After remove, the program has no device until the next create.
                case "remove": Device.RemoveDevice(); _device = null; break;
                // Both switches write to the host's info record for the current device; any word
                // other than on turns them off.
                case "full": Info().FullCheque = Word(w, 1) == "on"; break;
                case "order-number": Info().PrintOrderNumber = Word(w, 1) == "on"; break;
                case "open-session": Print(Device.DoOpenSession(new OpenSessionTask(), null, ViewManager)); break;
                case "pay-in": Print(Device.DoPayIn(new PayInTask { Sum = Number(w, 1) }, null, ViewManager)); break;
                case "pay-out": Print(Device.DoPayOut(new PayOutTask { Sum = Number(w, 1) }, null, ViewManager)); break;
                case "x-report": Print(Device.DoXReport(new XReportTask(), null, ViewManager)); break;
                case "z-report": Print(Device.DoZReport(null, new ZReportTask(), null, ViewManager)); break;
                case "item": AddItem(w); break;
                case "modifier": AddModifier(w); break;
                case "compound": AddCompound(w); break;
                // The cast drops any fractional part, so table 3.7 gives 3.
                case "table": _task.TableNumber = (int)Number(w, 1); break;
                case "cashier": _task.CashierName = Word(w, 1); break;
                case "cash": _task.CashPayments.Add(Payment(w)); break;
                case "card": _task.CardPayments.Add(Payment(w)); break;
                case "prepay":
                    // A prepayment is recorded in three places: as a payment on the order, as a
                    // new id in the task's prepayment list and as an addition to PrepaymentSum,
                    // which ProceedSalesSummary later spreads over the sale lines as a reduction.
                    _order.Payments.Add(new PaymentItem { Sum = Number(w, 1), Type = new PaymentType { Name = "Аванс" } });
                    _task.PrepaymentIds.Add(Guid.NewGuid());
                    _task.PrepaymentSum += Number(w, 1);
                    break;
                case "footer":
                    // The footer document gets a text root on first use; each call adds one line
                    // element holding the remaining words joined by single spaces.
                    _task.TextAfterCheque = _task.TextAfterCheque ?? new Document { Markup = new XElement("text") };
                    _task.TextAfterCheque.Markup.Add(new XElement("line", string.Join(" ", w.Skip(1))));
                    break;
                case "invoice":
                    _task.EInvoiceType = EInvoiceType.Document;
                    // Once a name is given, code, reason code and address must all follow or Word
                    // throws UsageException; with no arguments, only the invoice type is set.
                    if (w.Count > 1)
                        _task.CustomerDetailsInfo = new OrganizationDetailsInfo { Name = w[1], Code = Word(w, 2), AccountingReasonCode = Word(w, 3), Address = Word(w, 4) };
                    break;
                case "cheque": SendCheque(); break;
                // Needs a previous send, and reuses that task and its context unchanged.
                case "again": Print(Device.DoCheque(_lastTask ?? throw new UsageException(), ViewManager, _lastContext)); break;
                case "refund": Refund((int)Number(w, 1)); break;
                case "zero":
                    // A one-sale task with zero sum and price, no tax, no payments and no order;
                    // it is not kept in Cheques, so it cannot be refunded.
                    Send(new ChequeTask { Id = Guid.NewGuid(), Sales = { new ChequeSale { Sum = 0, Price = 0 } } });
                    break;
                case "bill": Print(Device.DoBillCheque(new BillTask(), ViewManager)); break;
                case "data": Print(Device.GetCashRegisterData()); break;
                case "status": Print(Device.GetCashRegisterStatus(new GetCashRegisterStatusTask())); break;
                case "params": Print(Device.GetCashRegisterDriverParameters()); break;
                case "query": Print(Device.GetQueryInfo()); break;
                case "drawer": Device.OpenDrawer(null, ViewManager); break;
                case "drawer?": Console.WriteLine("drawer opened: " + Device.IsDrawerOpened()); break;
                // Both print jobs go through the device's direct command channel, carrying only a
                // command name.
                case "print-last": Print(DirectIo("PrintLastReceipt")); break;
                case "diag": Print(DirectIo("PrintDiagnosticInfo")); break;
                case "display": Device.CustomerDisplayText(new CustomerDisplayTextTask()); break;
                default: throw new UsageException();
            }
        }

        /// <summary>
        /// Every device command reads this; with no device it throws InvalidOperationException,
        /// which Main prints.
        /// </summary>
        private static ICashRegister Device => _device ?? throw new InvalidOperationException("No device: create one first.");

        /// <summary>
        /// Index 0 is the command itself; a missing word counts as a usage error.
        /// </summary>
        private static string Word(List<string> w, int index) => index < w.Count ? w[index] : throw new UsageException();

        /// <summary>
        /// Parsed with the invariant culture, so the decimal separator is a dot whatever culture is
        /// set; text that does not parse is a usage error.
        /// </summary>
        private static decimal Number(List<string> w, int index) =>
            decimal.TryParse(Word(w, index), NumberStyles.Number, CultureInfo.InvariantCulture, out var number) ? number : throw new UsageException();

        private static ChequePayment Payment(List<string> w) => new ChequePayment { Sum = Number(w, 1) };

        /// <summary>
        /// The full and order-number switches write through this cast of the host's info for the
        /// current device.
        /// </summary>
        private static CashRegisterInfo Info() => (CashRegisterInfo)_host.Operations.TryGetCashRegisterInfoById(Device.DeviceId);

        private static DirectIoResult DirectIo(string command) =>
            Device.DirectIo(new DirectIoTask { Command = new DirectIoCommand { Name = command } }, null);

        /// <summary>The device's connection settings: COM with port and baud rate, or TCP/IP with address and port.</summary>
        private static CashRegisterSettings Connection(List<string> w, bool autorun)
        {
            var chosen = new Dictionary<string, string>();
            // Word 1 picks the transport and words 2 and 3 give its two values as text, so create
            // com 3 9600 sets COM with port 3 and baud rate 9600.
            switch (Word(w, 1))
            {
                case "com":
                    chosen["DeviceConnectionChoiceSetting"] = "COM";
                    chosen["ComPortSetting"] = Word(w, 2);
                    chosen["DatecsCashRegisteCOMBaudRate"] = Word(w, 3);
                    break;
                case "tcp":
                    chosen["DeviceConnectionChoiceSetting"] = "TCP/IP";
                    chosen["DatecsCashIPAddress"] = Word(w, 2);
                    chosen["DatecsCashIPPort"] = Word(w, 3);
                    break;
                default:
                    throw new UsageException();
            }
            return FrontHost.ChooseSettings(_factory.DefaultDeviceSettings, chosen, autorun);
        }

        /// <summary>
        /// Looks the tax group up by id or by name in the factory's default settings; the first
        /// match wins, and no match is a usage error.
        /// </summary>
        private static FiscalRegisterTaxItem Tax(List<string> w, int index) =>
            ((CashRegisterSettings)_factory.DefaultDeviceSettings).FiscalRegisterTaxItems
            .FirstOrDefault(tax => tax.Id == Word(w, index) || tax.Name == Word(w, index)) ?? throw new UsageException();

        /// <summary>
        /// Every product gets the same measuring unit and takes its VAT percent from the tax group.
        /// </summary>
        private static Product Product(string name, FiscalRegisterTaxItem tax) =>
            new Product { Name = name, MeasuringUnitName = "бр.", TaxCategory = new TaxCategory { VatPercent = tax.VatPercent } };

        /// <summary>
        /// Each sale gets a new product id; its tax id is the group's id even when the group was
        /// given by name.
        /// </summary>
        private static ChequeSale Sale(string name, decimal price, decimal amount, decimal sum, FiscalRegisterTaxItem tax) =>
            new ChequeSale { ProductId = Guid.NewGuid(), Name = name, Price = price, Amount = amount, Sum = sum, TaxId = tax.Id };

        /// <summary>
        /// Adds the line twice, as an order item and as a sale on the task, both with the same
        /// result sum.
        /// </summary>
        private static void AddItem(List<string> w)
        {
            // The optional sixth word is a signed adjustment: -1 is a discount of 1, +1 an
            // increase of 1, and no word means 0.
            decimal price = Number(w, 2), amount = Number(w, 3), adjust = w.Count > 5 ? Number(w, 5) : 0;
            var tax = Tax(w, 4);
            // The result sum is price times amount rounded to cents plus the adjustment: item Tea
            // 2.50 3 A -1 gives 7.50 - 1 = 6.50.
            _lastItem = new ProductItem
            {
                Product = Product(w[1], tax),
                Amount = amount,
                Price = price,
                ResultSum = Math.Round(price * amount, 2) + adjust,
                TaxPercent = tax.VatPercent
            };
            _order.Items.Add(_lastItem);
            var sale = Sale(w[1], price, amount, _lastItem.ResultSum, tax);
            // A non-zero adjustment sets exactly one of DiscountSum and Increase and zero sets
            // neither; PrintReceiptLine prints an adjusted line when either is above zero.
            sale.DiscountSum = adjust < 0 ? -adjust : (decimal?)null;
            sale.Increase = adjust > 0 ? adjust : (decimal?)null;
            _task.Sales.Add(sale);
        }

        /// <summary>
        /// A modifier needs an item added earlier in this cheque; it is attached to that item on
        /// the order and sent as its own sale line at price times amount, rounded to cents.
        /// </summary>
        private static void AddModifier(List<string> w)
        {
            decimal price = Number(w, 2), amount = Number(w, 3);
            var tax = Tax(w, 4);
            var modifier = new ModifierItem { Product = Product(w[1], tax), Amount = amount, Price = price, ResultSum = Math.Round(price * amount, 2) };
            ((List<Brarovo.Front.Api.Data.Orders.IOrderModifierItem>)(_lastItem ?? throw new UsageException()).AssignedModifiers).Add(modifier);
            _task.Sales.Add(Sale(w[1], price, amount, modifier.ResultSum, tax));
        }

        /// <summary>A compound item of one or two halves; each half takes its share of the amount.</summary>
        private static void AddCompound(List<string> w)
        {
            var amount = Number(w, 2);
            var tax = Tax(w, 3);
            // A seventh word means a second half, as in compound L 1 A Margherita 10 Pepperoni 12;
            // a second name without a price after it is a usage error.
            var halves = w.Count > 6 ? 2 : 1;
            // Each half's result sum is its price times its share of the amount, rounded to cents:
            // with amount 1 and two halves, prices 10 and 12 give 5.00 and 6.00.
            var components = Enumerable.Range(0, halves).Select(half => new CompoundItemComponent
            {
                Product = Product(Word(w, 4 + 2 * half), tax),
                Price = Number(w, 5 + 2 * half),
                ResultSum = Math.Round(Number(w, 5 + 2 * half) * amount / halves, 2),
                TaxPercent = tax.VatPercent
            }).ToList();
            // With one half, the secondary component stays null.
            _order.Items.Add(new CompoundItem
            {
                Amount = amount,
                Size = new ProductSize { Name = w[1] },
                PrimaryComponent = components[0],
                SecondaryComponent = components.ElementAtOrDefault(1)
            });
            // Each half becomes a sale named by product and size, such as Margherita L, for the
            // amount divided by the number of halves, here 0.5.
            components.ForEach(component => _task.Sales.Add(
                Sale(component.Product.Name + " " + w[1], component.Price, amount / halves, component.ResultSum, tax)));
        }

        /// <summary>
        /// Starts a new order and a task tied to it by OrderId, with a default cashier name and the
        /// current time as open time.
        /// </summary>
        private static void NewCheque()
        {
            _order = new Order();
            _task = new ChequeTask { Id = Guid.NewGuid(), OrderId = _order.Id, CashierName = "Касир", OpenTime = DateTime.Now };
            _lastItem = null;
        }

        /// <summary>Sends the cheque built so far; the host keeps its order.</summary>
        private static void SendCheque()
        {
            var order = _order;
            var task = _task;
            // Order and task share the next number from the common counter.
            task.OrderNumber = order.Number = ++_orderNumber;
            // The total is the sum of the sale sums, a null sum counting as zero; the prepayment
            // is not subtracted here.
            task.ResultSum = task.Sales.Sum(sale => sale.Sum.GetValueOrDefault());
            // Cash and card payments are copied onto the order as payment items with one common
            // type name.
            order.Payments.AddRange(task.CashPayments.Concat(task.CardPayments)
                .Select(payment => new PaymentItem { Sum = payment.Sum, Type = new PaymentType { Name = "Плащане" } }));
            // The host gets the order under its id and the cheque is stored for refund, both
            // before the device call.
            _host.Operations.Orders[order.Id] = order;
            Cheques[order.Number] = Tuple.Create(order, task);
            // A new cheque starts before sending, so a device error still leaves the next cheque
            // empty, and "again" can resend the failed task.
            NewCheque();
            Console.WriteLine("order " + order.Number);
            Send(task);
        }

        /// <summary>Refunds an earlier cheque: a refund order that storns the original, with its items and payments.</summary>
        private static void Refund(int orderNumber)
        {
            // Only a cheque sent during this run can be refunded.
            if (!Cheques.TryGetValue(orderNumber, out var cheque))
                throw new UsageException();
            var original = cheque.Item2;
            // The refund order takes a new number, points at the original through StornedOrderId
            // and takes over the original's items and payments.
            var order = new Order { Number = ++_orderNumber, StornedOrderId = cheque.Item1.Id, Items = cheque.Item1.Items, Payments = cheque.Item1.Payments };
            _host.Operations.Orders[order.Id] = order;
            Console.WriteLine("order " + order.Number);
            // The task repeats the original's sales, total, payments, prepayments and invoice
            // data, with IsRefund set, a new id and the current time.
            Send(new ChequeTask
            {
                Id = Guid.NewGuid(), OrderId = order.Id, OrderNumber = order.Number, TableNumber = original.TableNumber,
                CashierName = original.CashierName, OpenTime = DateTime.Now, IsRefund = true, EInvoiceType = original.EInvoiceType,
                CustomerDetailsInfo = original.CustomerDetailsInfo, Sales = original.Sales, ResultSum = original.ResultSum,
                CashPayments = original.CashPayments, CardPayments = original.CardPayments,
                PrepaymentIds = original.PrepaymentIds, PrepaymentSum = original.PrepaymentSum
            });
        }

        /// <summary>Sends a task with a new operation context; "again" sends it once more with the same context.</summary>
        private static void Send(ChequeTask task)
        {
            // The last task is recorded before the device call, so "again" works even when this
            // call throws.
            _lastTask = task;
            _lastContext = new OperationDataContext();
            Print(Device.DoCheque(task, ViewManager, _lastContext));
        }

        /// <summary>
        /// Shows a setting's current value: the default entry's label for a list, the number or
        /// text for those kinds, and null for any other kind.
        /// </summary>
        private static string Value(DeviceSetting setting)
        {
            switch (setting)
            {
                case DeviceCustomEnumSetting list: return list.Values.FirstOrDefault(item => item.IsDefault)?.Label;
                case DeviceNumberSetting number: return number.Value?.ToString();
                case DeviceStringSetting text: return text.Value;
                default: return null;
            }
        }

        private static void PrintSettings(CashRegisterSettings settings)
        {
            Console.WriteLine($"{settings.FactoryCode} ({settings.Description})");
            // Font0Width and OfdProtocolVersion sit outside the Settings list, so they are
            // appended in order to be printed too.
            foreach (var setting in settings.Settings.Concat(new DeviceSetting[] { settings.Font0Width, settings.OfdProtocolVersion }))
            {
                // Number settings show their allowed range, and list settings show every label
                // with a star after the default one.
                var range = setting is DeviceNumberSetting number ? $" [{number.MinValue}..{number.MaxValue}]" : "";
                var values = setting is DeviceCustomEnumSetting list
                    ? " {" + string.Join(", ", list.Values.Select(item => item.Label + (item.IsDefault ? "*" : ""))) + "}"
                    : "";
                Console.WriteLine($"  {setting.Name} \"{setting.Label}\" = {Value(setting)}{range}{values}");
            }
            Console.WriteLine("  payment types: " + string.Join(", ", settings.FiscalRegisterPaymentTypes.Select(type => type.Id + " " + type.Name)));
            Console.WriteLine("  tax groups: " + string.Join(", ", settings.FiscalRegisterTaxItems.Select(tax => $"{tax.Name} {tax.VatPercent}%")));
        }

        /// <summary>Prints a result's fields that hold a value.</summary>
        private static void Print(object result)
        {
            // Public properties whose inline text is empty, such as nulls, empty strings and empty
            // lists, are left out.
            foreach (var property in result.GetType().GetProperties())
            {
                var value = Inline(property.GetValue(result));
                if (value != string.Empty)
                    Console.WriteLine($"  {property.Name} = {value}");
            }
        }

        private static string Inline(object value)
        {
            // String has to come before IEnumerable, because a string is itself enumerable and
            // would otherwise print character by character; lists join their items' texts with
            // semicolons.
            switch (value)
            {
                case null: return "";
                case string text: return text;
                case DeviceSettings settings: return string.Join(", ", settings.Settings.Select(setting => $"{setting.Name}={Value(setting)}"));
                case IEnumerable list: return string.Join("; ", list.Cast<object>().Select(Inline));
                default:
                    var type = value.GetType();
                    // Simple values print as they are; any other object prints the inline texts of
                    // its properties joined by spaces, recursively.
                    return type.IsPrimitive || type.IsEnum || value is decimal || value is Guid
                        ? value.ToString()
                        : string.Join(" ", type.GetProperties().Select(property => Inline(property.GetValue(value))));
            }
        }

        /// <summary>The host's dialogs on the console: each prints its question and takes the next input line; an empty line cancels.</summary>
        private sealed class ConsoleViewManager : IViewManager
        {
            /// <summary>
            /// A numeric answer is returned as the index exactly as typed; any other text returns
            /// its position in items, or -1 when absent, so an empty line gives -1.
            /// </summary>
            public int ShowChooserPopup(string title, IList<string> items)
            {
                Console.WriteLine("[dialog] " + title);
                for (var i = 0; i < items.Count; i++)
                    Console.WriteLine($"  {i}: {items[i]}");
                var answer = Answer();
                return int.TryParse(answer, out var index) ? index : items.IndexOf(answer);
            }

            public bool ShowOkCancelPopup(string title, string message)
            {
                Console.WriteLine($"[dialog] {title}: {message} (ok / empty line to cancel)");
                // Only ok, in any letter case, confirms; anything else, the empty line included,
                // cancels.
                return Answer().Equals("ok", StringComparison.OrdinalIgnoreCase);
            }

            public InputDialogResult ShowInputDialog(string title, InputDialogTypes type)
            {
                Console.WriteLine("[dialog] " + title);
                // Only an integer answer gives a number result; any other answer returns null.
                return int.TryParse(Answer(), out var number) ? new NumberInputDialogResult(number) : null;
            }

            private static string Answer()
            {
                // End of input reads as an empty line, which each dialog treats as a cancel; the
                // answer is echoed like a command.
                var answer = (Console.ReadLine() ?? string.Empty).Trim();
                Console.WriteLine("> " + answer);
                return answer;
            }
        }
    }
}
