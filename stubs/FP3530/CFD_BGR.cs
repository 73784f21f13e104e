// Stand-in for the Datecs fiscal printer driver FP3530.CFD_BGR and the printer behind it (the device
// is not rebuilt): a plain in-memory printer, one per connection address, that does what the
// plug-in's calls ask for. What the printer prints goes to standard output, each line marked
// "PRINTER|". Error codes are those that DatecsCashRegisterTypes.ErrorCode names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace FP3530
{
    public enum TTransportProtocol
    {
        itCOM,
        itTCPIP
    }

    [ComVisible(true)]
    [ProgId("FP3530.CFD_BGR")]
    public class CFD_BGR
    {
        private const int OK = 0;
        private const int INVALID_INPUT = 1;
        private const int UNKNOWN_COMMAND = 2;
        private const int NOT_CONNECTED = 3;
        private const int RECEIPT_NOT_OPEN = 4;
        private const int RECEIPT_ALREADY_OPEN = 5;
        private const int PAYMENT_NOT_COMPLETE = 6;
        private const int INVOICE_RANGE_EXHAUSTED = 7;
        private const int NOT_ENOUGH_CASH = 8;
        private const int NO_LAST_RECEIPT = 9;

        private static readonly string[] Messages =
        {
            "OK", "Invalid input", "Unknown command", "Not connected", "No receipt is open", "A receipt is already open",
            "The receipt is not fully paid", "No invoice number is left in the range", "Not enough cash in the drawer",
            "No receipt has been printed"
        };

        /// <summary>The inputs that each named command takes.</summary>
        private static readonly Dictionary<string, string[]> CommandInputs = new Dictionary<string, string[]>
        {
            ["048_receipt_Fiscal_Open"] = new[] { "OperatorNumber", "OperatorPassword", "TillNumber", "UNP" },
            ["048_receipt_Invoice_Open"] = new[] { "OperatorNumber", "OperatorPassword", "TillNumber", "UNP", "Invoice" },
            ["046_receipt_StornoOpen_A08"] = new[] { "OperatorNumber", "OperatorPassword", "TillNumber", "UNP", "Storno_Type",
                "Storno_DocumentNumber", "Storno_UNP", "Storno_DateTime", "Storno_FMNumber", "Storno_Reason" },
            ["046_receipt_StornoOpen_A16"] = new[] { "OperatorNumber", "OperatorPassword", "TillNumber", "InvoiceNumber", "UNP",
                "Storno_Type", "Storno_DocumentNumber", "Storno_UNP", "Storno_DateTime", "Storno_FMNumber", "Storno_Reason" },
            ["049_receipt_Sale"] = new[] { "TextRow1", "TextRow2", "TaxGroup", "SinglePrice", "Quantity" },
            ["049_receipt_Sale_CBySum"] = new[] { "TextRow1", "TextRow2", "TaxGroup", "SinglePrice", "Quantity", "Abs" },
            ["092_receipt_Separating_Line"] = new[] { "LineType" },
            ["054_receipt_Fiscal_Text"] = new[] { "InputText" },
            ["053_receipt_Total_PAmountWithoutText"] = new[] { "PaidMode", "InputAmount" },
            ["057_receipt_PrintClientInfo_06"] = new[] { "EIKType", "EIK", "SellerName", "ReceiverName", "ClientName", "TaxNo", "Address1" },
            ["056_receipt_Fiscal_Close"] = new string[0],
            ["060_receipt_Fiscal_Cancel"] = new string[0],
            ["076_info_Get_FTransactionStatus"] = new[] { "Option" },
            ["070_info_Get_CashIn_CashOut"] = new string[0],
            ["065_info_Get_AdditionalDailyInfo_01"] = new[] { "Option" },
            ["103_receipt_Current_Info"] = new string[0],
            ["106_receipt_Drawer_KickOut"] = new[] { "mSec" },
        };

        /// <summary>Tax groups as the plug-in sends them: А Б В Г (and a Latin A for the first).</summary>
        private static readonly string[] TaxGroups = { "А", "Б", "В", "Г" };

        /// <summary>The printers, by connection address; a printer's memory outlives a connection.</summary>
        private static readonly Dictionary<string, Printer> Printers = new Dictionary<string, Printer>();

        private TTransportProtocol _transport;
        private string _address;
        private Printer _printer;
        private readonly Dictionary<string, Dictionary<string, string>> _inputs = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, Dictionary<string, string>> _outputs = new Dictionary<string, Dictionary<string, string>>();

        private sealed class Receipt
        {
            public int InvoiceNumber;
            public bool IsStorno;
            public readonly List<string> Lines = new List<string>();
            public readonly decimal[] Groups = new decimal[8];
            public int Items;
            public decimal Paid;
            public decimal CashPaid;
            public decimal Total => Groups.Sum();
        }

        private sealed class Printer
        {
            public string Serial;
            public string FMNumber;
            public int ReceiptCount;
            public int FiscalReceiptCount;
            public int StornoReceiptCount;
            public int DocumentCount;
            public int ZReportCount;
            public int InvoiceNext;
            public int InvoiceEnd = -1;
            public decimal Cash;
            public decimal ServIn;
            public decimal ServOut;
            public readonly decimal[] Turnover = new decimal[8];
            public bool DrawerOpen;
            public Receipt Open;
            public Receipt Last;
            public string LastFailure = "0,0";
        }

        #region Connection

        public int lastError_Code { get; private set; }
        public string lastError_Message { get; private set; } = Messages[OK];
        public int LastError => lastError_Code;
        public string LastErrorText => lastError_Message;
        public int LastErrorEx => lastError_Code;
        public string LastErrorExText => lastError_Message;

        public bool connected_ToDevice => _printer != null;

        /// <summary>Whether the printer answers on the open connection.</summary>
        public bool checkDeviceStatusOnCheckConnection => connected_ToDevice;

        public int set_TransportType(TTransportProtocol transport)
        {
            _transport = transport;
            return Result(OK);
        }

        public int set_RS232(int comPort, int baudRate)
        {
            if (_transport != TTransportProtocol.itCOM || comPort <= 0 || baudRate <= 0)
                return Result(INVALID_INPUT);
            _address = "COM" + comPort;
            return Result(OK);
        }

        public int set_TCPIP(string address, ushort port)
        {
            if (_transport != TTransportProtocol.itTCPIP || string.IsNullOrWhiteSpace(address) || port == 0)
                return Result(INVALID_INPUT);
            _address = address.Trim() + ":" + port;
            return Result(OK);
        }

        /// <summary>
        /// No port or socket is opened here: the address is only a key into the shared printers, so
        /// any address that was set connects at once. A driver for a real device would fail when
        /// nothing answers at that address.
        /// </summary>
        public int OPEN_CONNECTION()
        {
            if (_address == null)
                return Result(INVALID_INPUT);
            lock (Printers)
            {
                if (!Printers.TryGetValue(_address, out _printer))
                {
                    var number = Printers.Count + 1;
                    Printers[_address] = _printer = new Printer
                    {
                        Serial = "DT" + number.ToString("000000"),
                        FMNumber = (number + 50000000).ToString()
                    };
                }
            }
            return Result(OK);
        }

        public int CLOSE_CONNECTION()
        {
            _printer = null;
            return Result(OK);
        }

        #endregion

        #region Identity and counters

        public string device_Number_Serial => _printer?.Serial ?? string.Empty;
        public string device_Number_FMemory => _printer?.FMNumber ?? string.Empty;
        public int Operator_Code { get; } = 1;
        public int Till_Number { get; } = 1;
        public int AllReceipt_Count => _printer?.ReceiptCount ?? 0;
        public int GlobalCounter => _printer?.DocumentCount ?? 0;

        /// <summary>The operator values are the printer's own: operator 1 at till 1.</summary>
        public int init_OperatorValues() => Result(_printer == null ? NOT_CONNECTED : OK);

        /// <summary>Checks that an invoice receipt can be opened: a number is left in the invoice range.</summary>
        public int open_InvoiceReceipt()
        {
            if (_printer == null)
                return Result(NOT_CONNECTED);
            return Result(_printer.InvoiceNext > _printer.InvoiceEnd ? INVOICE_RANGE_EXHAUSTED : OK);
        }

        #endregion

        #region Named commands

        public int set_InputParam_ByName(string command, string name, string value)
        {
            if (!CommandInputs.TryGetValue(command, out var names))
                return Result(UNKNOWN_COMMAND);
            if (!names.Contains(name) || value == null)
                return Result(INVALID_INPUT);
            if (!_inputs.ContainsKey(command))
                _inputs[command] = new Dictionary<string, string>();
            _inputs[command][name] = value;
            return Result(OK);
        }

        public int get_OutputParam_ByName(string command, string name, ref string value)
        {
            if (!_outputs.TryGetValue(command, out var outputs) || !outputs.TryGetValue(name, out var output))
                return Result(INVALID_INPUT);
            value = output;
            return Result(OK);
        }

        public int execute_Command_ByName(string command)
        {
            if (!CommandInputs.ContainsKey(command))
                return Fail(command, UNKNOWN_COMMAND);
            if (_printer == null)
                return Fail(command, NOT_CONNECTED);
            _inputs.TryGetValue(command, out var inputs);
            _inputs.Remove(command);
            var input = new Func<string, string>(name => inputs != null && inputs.TryGetValue(name, out var value) ? value : string.Empty);
            var output = new Dictionary<string, string>();
            _outputs[command] = output;
            int code;
            try
            {
                code = Execute(command, input, output);
            }
            catch (FormatException)
            {
                code = INVALID_INPUT;
            }
            return code == OK ? Result(OK) : Fail(command, code);
        }

        private int Execute(string command, Func<string, string> input, Dictionary<string, string> output)
        {
            var p = _printer;
            var receipt = p.Open;
            switch (command)
            {
                case "048_receipt_Fiscal_Open":
                case "048_receipt_Invoice_Open":
                case "046_receipt_StornoOpen_A08":
                case "046_receipt_StornoOpen_A16":
                    return OpenReceipt(command, input, output);
                case "049_receipt_Sale":
                case "049_receipt_Sale_CBySum":
                    if (receipt == null)
                        return RECEIPT_NOT_OPEN;
                    var group = Array.IndexOf(TaxGroups, input("TaxGroup") == "A" ? "А" : input("TaxGroup"));
                    var price = Amount(input("SinglePrice"));
                    var quantity = Amount(input("Quantity"));
                    var correction = command.EndsWith("CBySum") ? Amount(input("Abs")) : 0m;
                    var sum = decimal.Round(price * quantity, 2, MidpointRounding.AwayFromZero) + correction;
                    if (group < 0 || quantity <= 0 || sum < 0 || receipt.Paid > 0)
                        return INVALID_INPUT;
                    receipt.Groups[group] += sum;
                    receipt.Items++;
                    Print(receipt, input("TextRow1"), input("TextRow2"),
                        $"  {quantity.ToString("0.###", CultureInfo.InvariantCulture)} x {Money(price)}{(correction == 0 ? "" : correction < 0 ? " discount " : " increase ")}{(correction == 0 ? "" : Money(correction))} = {Money(sum)} {TaxGroups[group]}");
                    return OK;
                case "092_receipt_Separating_Line":
                case "054_receipt_Fiscal_Text":
                    if (receipt == null)
                        return RECEIPT_NOT_OPEN;
                    Print(receipt, command.StartsWith("092") ? new string('-', 42) : input("InputText"));
                    return OK;
                case "053_receipt_Total_PAmountWithoutText":
                    return Pay(input("PaidMode"), Amount(input("InputAmount")), output);
                case "057_receipt_PrintClientInfo_06":
                    if (receipt == null)
                        return RECEIPT_NOT_OPEN;
                    Print(receipt, "EIK: " + input("EIK"), "VAT No: " + input("TaxNo"), "Client: " + input("ClientName"),
                        "Receiver: " + input("ReceiverName"), "Address: " + input("Address1"), "Seller: " + input("SellerName"));
                    return OK;
                case "056_receipt_Fiscal_Close":
                    return CloseReceipt(output);
                case "060_receipt_Fiscal_Cancel":
                    if (receipt != null)
                    {
                        p.Cash -= receipt.CashPaid * (receipt.IsStorno ? -1 : 1);
                        Print(receipt, "*** CANCELLED ***");
                        p.Open = null;
                    }
                    return OK;
                case "076_info_Get_FTransactionStatus":
                    output["Open"] = receipt == null ? "0" : "1";
                    output["Items"] = (receipt?.Items ?? 0).ToString();
                    output["Amount"] = Cents(receipt?.Total ?? 0);
                    output["Tender"] = Cents(receipt?.Paid ?? 0);
                    return OK;
                case "070_info_Get_CashIn_CashOut":
                    output["ErrorCode"] = OK.ToString();
                    output["CashSum"] = Cents(p.Cash);
                    output["ServIn"] = Cents(p.ServIn);
                    output["ServOut"] = Cents(p.ServOut);
                    return OK;
                case "065_info_Get_AdditionalDailyInfo_01":
                    for (var i = 0; i < 8; i++)
                        output["Sum" + (char)('A' + i)] = Cents(p.Turnover[i]);
                    return OK;
                case "103_receipt_Current_Info":
                    var current = receipt ?? p.Last;
                    output["CanVd"] = receipt != null && receipt.Paid == 0 ? "1" : "0";
                    for (var i = 0; i < 8; i++)
                        output["Tax" + (char)('A' + i)] = Cents(current?.Groups[i] ?? 0);
                    output["Inv"] = current?.InvoiceNumber > 0 ? "1" : "0";
                    output["InvNumber"] = p.InvoiceNext.ToString();
                    return OK;
                case "106_receipt_Drawer_KickOut":
                    // The pulse length is only parsed, so text that is not a whole number fails
                    // with invalid input, but the length itself is ignored. A real cash drawer is
                    // driven for that many milliseconds.
                    int.Parse(input("mSec"), CultureInfo.InvariantCulture);
                    // Nothing in this stub clears the flag again, so after one kick-out, status 74
                    // with "D" reports the drawer open for as long as the process runs. A real
                    // drawer reads as closed again once it is pushed shut.
                    p.DrawerOpen = true;
                    return OK;
            }
            return UNKNOWN_COMMAND;
        }

        private int OpenReceipt(string command, Func<string, string> input, Dictionary<string, string> output)
        {
            var p = _printer;
            if (p.Open != null)
                return RECEIPT_ALREADY_OPEN;
            var storno = command.StartsWith("046");
            var invoice = command == "048_receipt_Invoice_Open";
            if (storno && !new[] { "E", "R", "T" }.Contains(input("Storno_Type")))
                return INVALID_INPUT;
            if (invoice && input("Invoice") == string.Empty)
                return INVALID_INPUT;
            if (invoice && p.InvoiceNext > p.InvoiceEnd)
                return INVOICE_RANGE_EXHAUSTED;
            var receipt = new Receipt { IsStorno = storno, InvoiceNumber = invoice ? p.InvoiceNext : 0 };
            p.ReceiptCount++;
            p.DocumentCount++;
            var number = storno ? ++p.StornoReceiptCount : ++p.FiscalReceiptCount;
            p.Open = receipt;
            Print(receipt, new string('=', 42), $"{p.Serial}  FM {p.FMNumber}",
                $"{(storno ? "STORNO RECEIPT" : "FISCAL RECEIPT")} No {number}", invoice ? $"INVOICE No {receipt.InvoiceNumber:0000000000}" : null,
                $"Operator {input("OperatorNumber")}  till {input("TillNumber")}  UNP {input("UNP")}");
            if (storno)
                Print(receipt, $"Storno ({input("Storno_Type")}) of receipt {input("Storno_DocumentNumber")}" +
                               (command.EndsWith("A16") ? $", invoice {input("InvoiceNumber")}" : ""),
                    $"UNP {input("Storno_UNP")}  {input("Storno_DateTime")}  FM {input("Storno_FMNumber")}", input("Storno_Reason"));
            output["AllReceiptCount"] = p.ReceiptCount.ToString();
            output[storno ? "StornoReceiptCount" : "FiscalReceiptCount"] = number.ToString();
            return OK;
        }

        private int Pay(string paidMode, decimal amount, Dictionary<string, string> output)
        {
            var p = _printer;
            var receipt = p.Open;
            if (receipt == null)
                return RECEIPT_NOT_OPEN;
            if (paidMode != "P" && paidMode != "D" || amount < 0)
                return INVALID_INPUT;
            // An amount of 0 pays what is left.
            if (amount == 0)
                amount = Math.Max(receipt.Total - receipt.Paid, 0);
            var cash = paidMode == "P" ? amount : 0;
            if (receipt.IsStorno && cash > p.Cash)
                return NOT_ENOUGH_CASH;
            if (receipt.Paid == 0)
                Print(receipt, Row("TOTAL", receipt.Total));
            receipt.Paid += amount;
            receipt.CashPaid += cash;
            p.Cash += receipt.IsStorno ? -cash : cash;
            Print(receipt, Row(paidMode == "P" ? "CASH" : "CARD", amount));
            var rest = receipt.Total - receipt.Paid;
            output["deviceCode"] = rest > 0 ? "R" : "D";
            output["outputAmount"] = Cents(Math.Abs(rest));
            return OK;
        }

        private int CloseReceipt(Dictionary<string, string> output)
        {
            var p = _printer;
            var receipt = p.Open;
            if (receipt == null)
                return RECEIPT_NOT_OPEN;
            if (receipt.Paid < receipt.Total || receipt.Paid == 0 && receipt.Items == 0)
                return PAYMENT_NOT_COMPLETE;
            var change = receipt.Paid - receipt.Total;
            if (change > 0)
            {
                Print(receipt, Row("CHANGE", change));
                p.Cash += receipt.IsStorno ? change : -change;
            }
            for (var i = 0; i < 4; i++)
                if (receipt.Groups[i] != 0)
                    Print(receipt, Row("  group " + TaxGroups[i], receipt.Groups[i]));
            for (var i = 0; i < 8; i++)
                p.Turnover[i] += receipt.IsStorno ? -receipt.Groups[i] : receipt.Groups[i];
            if (receipt.InvoiceNumber > 0)
                p.InvoiceNext++;
            Print(receipt, $"{DateTime.Now:dd.MM.yyyy HH:mm:ss}  FISCAL RECEIPT", new string('=', 42));
            p.Open = null;
            p.Last = receipt;
            output["AllReceiptCount"] = p.ReceiptCount.ToString();
            output["FiscalReceiptCount"] = p.FiscalReceiptCount.ToString();
            return OK;
        }

        #endregion

        #region Numbered commands

        public int execute_Command(int command, string inputValue, ref string outputValue)
        {
            if (_printer == null)
                return Fail(command.ToString(), NOT_CONNECTED);
            var p = _printer;
            var code = OK;
            try
            {
                switch (command)
                {
                    case 32: // the last error, as "command,code"
                        outputValue = p.LastFailure;
                        break;
                    case 48: // the last receipt number
                        outputValue = p.ReceiptCount.ToString();
                        break;
                    case 66: // the invoice range, "start,end"
                        var range = inputValue.Split(',').Select(value => int.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                        if (range.Length != 2 || range[0] <= 0 || range[1] < range[0])
                            code = INVALID_INPUT;
                        else if (p.Open != null)
                            code = RECEIPT_ALREADY_OPEN;
                        else
                        {
                            p.InvoiceNext = range[0];
                            p.InvoiceEnd = range[1];
                            outputValue = $"{range[0]},{range[1]}";
                        }
                        break;
                    case 69: // "2" X report, "0" Z report
                        code = inputValue != "2" && inputValue != "0" ? INVALID_INPUT : p.Open != null ? RECEIPT_ALREADY_OPEN : OK;
                        if (code == OK)
                            outputValue = Report(inputValue == "0");
                        break;
                    case 70: // cash in (+) or out (-)
                        var sum = Amount(inputValue);
                        code = p.Open != null ? RECEIPT_ALREADY_OPEN : -sum > p.Cash ? NOT_ENOUGH_CASH : OK;
                        if (code == OK)
                        {
                            p.Cash += sum;
                            if (sum >= 0) p.ServIn += sum; else p.ServOut -= sum;
                            p.DocumentCount++;
                            Print(null, new string('=', 42), Row(sum >= 0 ? "CASH IN" : "CASH OUT", Math.Abs(sum)),
                                Row("IN DRAWER", p.Cash), new string('=', 42));
                            outputValue = $"{Cents(p.Cash)},{Cents(p.ServIn)},{Cents(p.ServOut)}";
                        }
                        break;
                    case 71: // diagnostic information
                        p.DocumentCount++;
                        Print(null, new string('=', 42), "DIAGNOSTIC INFORMATION", $"Serial {p.Serial}  FM {p.FMNumber}",
                            $"Connection {_address}", $"Receipts {p.ReceiptCount}  fiscal {p.FiscalReceiptCount}  storno {p.StornoReceiptCount}",
                            $"Z reports {p.ZReportCount}  invoice range {(p.InvoiceEnd < 0 ? "not set" : $"{p.InvoiceNext}..{p.InvoiceEnd}")}",
                            new string('=', 42));
                        break;
                    case 74: // status "P", drawer "D"
                        if (inputValue == "D")
                            outputValue = p.DrawerOpen ? "1" : "0";
                        else if (inputValue == "P")
                            outputValue = $"Receipt {(p.Open == null ? "closed" : "open")}, drawer {(p.DrawerOpen ? "open" : "closed")}, " +
                                          $"cash {Money(p.Cash)}, invoices left {Math.Max(p.InvoiceEnd - p.InvoiceNext + 1, 0)}";
                        else
                            code = INVALID_INPUT;
                        break;
                    case 109: // a duplicate of the last receipt
                        code = p.Last == null ? NO_LAST_RECEIPT : p.Open != null ? RECEIPT_ALREADY_OPEN : OK;
                        if (code == OK)
                        {
                            p.DocumentCount++;
                            Print(null, new[] { "*** DUPLICATE ***" }.Concat(p.Last.Lines).ToArray());
                        }
                        break;
                    default:
                        code = UNKNOWN_COMMAND;
                        break;
                }
            }
            catch (FormatException)
            {
                code = INVALID_INPUT;
            }
            return code == OK ? Result(OK) : Fail(command.ToString(), code);
        }

        private string Report(bool zero)
        {
            var p = _printer;
            p.DocumentCount++;
            if (zero)
                p.ZReportCount++;
            Print(null, new string('=', 42), zero ? $"Z REPORT No {p.ZReportCount}" : "X REPORT");
            for (var i = 0; i < 4; i++)
                Print(null, Row("  group " + TaxGroups[i], p.Turnover[i]));
            Print(null, Row("TOTAL", p.Turnover.Sum()), Row("CASH IN", p.ServIn), Row("CASH OUT", p.ServOut),
                Row("IN DRAWER", p.Cash), $"Receipts {p.ReceiptCount}", $"{DateTime.Now:dd.MM.yyyy HH:mm:ss}", new string('=', 42));
            if (zero)
            {
                Array.Clear(p.Turnover, 0, p.Turnover.Length);
                p.ServIn = p.ServOut = 0;
            }
            return p.ZReportCount.ToString();
        }

        #endregion

        private static decimal Amount(string text) => decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);

        private static string Row(string label, decimal sum) => label.PadRight(30) + Money(sum).PadLeft(12);

        private static string Money(decimal sum) => sum.ToString("0.00", CultureInfo.InvariantCulture);

        private static string Cents(decimal sum) => decimal.Round(sum * 100).ToString("0", CultureInfo.InvariantCulture);

        /// <summary>Prints lines (those of a receipt are kept for its duplicate).</summary>
        private static void Print(Receipt receipt, params string[] lines)
        {
            foreach (var line in lines.Where(line => !string.IsNullOrEmpty(line)))
            {
                receipt?.Lines.Add(line);
                Console.WriteLine("PRINTER| " + line);
            }
        }

        private int Result(int code)
        {
            lastError_Code = code;
            lastError_Message = Messages[code];
            return code;
        }

        private int Fail(string command, int code)
        {
            if (_printer != null)
                _printer.LastFailure = command.Split('_')[0] + "," + code;
            return Result(code);
        }
    }
}
