/*
 * Wraps the invoice commands of the CFD_BGR fiscal device: opening an invoice receipt, printing
 * the client block, opening a storno receipt tied to an invoice, and querying the invoice number
 * range. Each method stages named inputs on a named command, executes it and reads named outputs
 * into ref arguments. At the first nonzero status it stops and returns the device's
 * lastError_Code. A null device gives -1, and an exception is logged and turned into -1. Open
 * differs from the other methods both in how it reports a missing connection and in how it treats
 * its output reads.
 */
using System;
using FP3530;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using System.Reflection;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands
{
    internal class ExecuteReceiptInvoice : BaseExecuteReceipt
    {
        /// <summary>
        /// Opens an invoice receipt with command 048_receipt_Invoice_Open. It passes the operator,
        /// till, UNP and invoice text, and returns the receipt counters through the ref arguments.
        /// </summary>
        public static int Open
            (
                CFD_BGR myFP, 
                string operatorNumber,
                string operatorPassword,
                string tillNumber,
                string invoice,
                string UNP,
                ref string allReceiptCount,
                ref string fiscalReceiptCount
            )
        {
            // Logs the call with the password masked as *** and all other arguments as given.
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + "(\"_fP\", "
                                                   + operatorNumber + ", "
                                                   + "***" + ", "
                                                   + tillNumber + ", "
                                                   + invoice + ", "
                                                   + UNP + ")"
            );
            // num stays -1 for the null-device and exception paths.
            int num = -1;
            if (myFP == null) return num;
            try
            {
                // Unlike the other methods, a disconnected device here yields the device's
                // lastError_Code rather than -1.
                if (!myFP.connected_ToDevice) return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("048_receipt_Invoice_Open", "OperatorNumber", operatorNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("048_receipt_Invoice_Open", "OperatorPassword", operatorPassword) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("048_receipt_Invoice_Open", "TillNumber", tillNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("048_receipt_Invoice_Open", "UNP", UNP) != 0)
                    return myFP.lastError_Code;
                // Invoice is set last, after UNP. Any setter that returns nonzero ends the method
                // with lastError_Code before the command runs.
                if (myFP.set_InputParam_ByName("048_receipt_Invoice_Open", "Invoice", invoice) != 0)
                    return myFP.lastError_Code;
                if (myFP.execute_Command_ByName("048_receipt_Invoice_Open") != 0)
                    return myFP.lastError_Code;
                // The status of these two reads is ignored. A failed read leaves its ref argument
                // as the caller passed it, and the method still reports success.
                myFP.get_OutputParam_ByName("048_receipt_Invoice_Open", "AllReceiptCount", ref allReceiptCount);
                myFP.get_OutputParam_ByName("048_receipt_Invoice_Open", "FiscalReceiptCount", ref fiscalReceiptCount);
                // Once the command has executed, the method returns 0 regardless of lastError_Code
                // or the output reads.
                return 0;
            }
            catch (Exception exc)
            {
                num = -1;
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + exc.Message);
            }
            return num;
        }

        /// <summary>
        /// Печать информации о клиенте
        /// </summary>
        /// <param name="myFP"></param>
        /// <param name="EIKType">Тип идентификационного номера фирмы: 1 - код ЕИК, 2 - УНП, 3 - ЕГН</param>
        /// <param name="EIK">Идентификационный номер фирмы (ЕИК, УНП, ЕГН)</param>
        /// <param name="sellerName">Имя лица – получател на фактурата</param>
        /// <param name="receiverName">Имя лица – продавач на фактурата</param>
        /// <param name="ClientName">Име или наименование лица – плательщик</param>
        /// <param name="TaxNo">УНП на лица – плательщик</param>
        /// <param name="Address1">Адрес, табулация, номер телефона на лица – получател на фактурата</param>
        /// <returns></returns>
        public static int PrintClientInfo(
            CFD_BGR myFP,
            string EIKType,
            string EIK,
            string sellerName,
            string receiverName,
            string ClientName,
            string TaxNo,
            string Address1
            )
        {
            // All client fields, including EIK and TaxNo, are written to the log as given.
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + "(\"_fP\", "
                                                     + EIKType + ", "
                                                     + EIK + ", "
                                                     + sellerName + ", "
                                                     + receiverName + ", "
                                                     + ClientName + ", "
                                                     + TaxNo + ", "
                                                     + Address1
                                                     + ")");
            var retValue = -1;
            //Если соединения с девайсом нет, то выходим
            if (myFP == null) return retValue;
            try
            {
                // A null or disconnected device gives -1 before any input is staged.
                if (!myFP.connected_ToDevice) return retValue;
                // Seven inputs of command 057_receipt_PrintClientInfo_06 are set in this order.
                // Any nonzero status stops the method with lastError_Code, and the command itself
                // has no outputs read here.
                if (myFP.set_InputParam_ByName("057_receipt_PrintClientInfo_06", "EIKType", EIKType) != 0) return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("057_receipt_PrintClientInfo_06", "EIK", EIK) != 0) return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("057_receipt_PrintClientInfo_06", "SellerName", sellerName) != 0) return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("057_receipt_PrintClientInfo_06", "ReceiverName", receiverName) != 0) return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("057_receipt_PrintClientInfo_06", "ClientName", ClientName) != 0) return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("057_receipt_PrintClientInfo_06", "TaxNo", TaxNo) != 0) return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("057_receipt_PrintClientInfo_06", "Address1", Address1) != 0) return myFP.lastError_Code;
                // Выполняем команду
                if (myFP.execute_Command_ByName("057_receipt_PrintClientInfo_06") != 0) return myFP.lastError_Code;
                // Reached only when every setter and the command returned 0.
                retValue = myFP.lastError_Code;
            }
            catch (Exception exp)
            {
                retValue = -1;
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + exp.Message);
            }
            return retValue;
        }

        /// <summary>
        /// Возвращение товаров
        /// </summary>
        /// <param name="myFP"></param>
        /// <param name="OperatorNumber"></param>
        /// <param name="OperatorPassword"></param>
        /// <param name="TillNumber"></param>
        /// <param name="InvoiceNumber"></param>
        /// <param name="UNP"></param>
        /// <param name="Storno_Type"></param>
        /// <param name="Storno_DocumentNumber"></param>
        /// <param name="Storno_UNP"></param>
        /// <param name="Storno_DateTime"></param>
        /// <param name="Storno_FMNumber"></param>
        /// <param name="Storno_Reason"></param>
        /// <param name="AllReceiptCount"></param>
        /// <param name="StornoReceiptCount"></param>
        /// <returns></returns>
        public static int RefundInvoiceOpen(
            CFD_BGR myFP,
            string OperatorNumber,
            string OperatorPassword,
            string TillNumber,
            string InvoiceNumber,
            string UNP,
            string Storno_Type,
            string Storno_DocumentNumber,
            string Storno_UNP,
            string Storno_DateTime,
            string Storno_FMNumber,
            string Storno_Reason,
            ref string AllReceiptCount,
            ref string StornoReceiptCount)
        {
            // Uses the same masked logging as Open, extended with the storno fields.
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + "(\"_fP\", "
                                                   + OperatorNumber + ", "
                                                   + "***" + ", "
                                                   + TillNumber + ", "
                                                   + InvoiceNumber + ", "
                                                   + UNP + ", "
                                                   + Storno_Type + ", "
                                                   + Storno_DocumentNumber + ", "
                                                   + Storno_UNP + ", "
                                                   + Storno_DateTime + ", "
                                                   + Storno_FMNumber + ", "
                                                   + Storno_Reason + ")");
            var retValue = -1;
            //Если соединения с девайсом нет, то выходим
            if (myFP == null) return retValue;
            try
            {
                // Here a disconnected device returns -1, in contrast to Open.
                if (!myFP.connected_ToDevice) return retValue;
                // Uses command 046_receipt_StornoOpen_A16. It takes InvoiceNumber, set after
                // TillNumber, in addition to the inputs that ExecuteReceiptFiscal.OpenRefund
                // stages on its own storno command.
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "OperatorNumber", OperatorNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "OperatorPassword", OperatorPassword) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "TillNumber", TillNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "InvoiceNumber", InvoiceNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "UNP", UNP) != 0)
                    return myFP.lastError_Code;
                // Указываем параметры документа сторнирования
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "Storno_Type", Storno_Type) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "Storno_DocumentNumber", Storno_DocumentNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "Storno_UNP", Storno_UNP) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "Storno_DateTime", Storno_DateTime) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "Storno_FMNumber", Storno_FMNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A16", "Storno_Reason", Storno_Reason) != 0)
                    return myFP.lastError_Code;
                // Выполняем команду
                if (myFP.execute_Command_ByName("046_receipt_StornoOpen_A16") != 0) return myFP.lastError_Code;
                // Получаем начение выходних переменных после выполнения команды
                if (myFP.get_OutputParam_ByName("046_receipt_StornoOpen_A16", "AllReceiptCount", ref AllReceiptCount) != 0) return myFP.lastError_Code;
                // If the first read succeeded but this one fails, AllReceiptCount is already
                // updated while StornoReceiptCount keeps the incoming value.
                if (myFP.get_OutputParam_ByName("046_receipt_StornoOpen_A16", "StornoReceiptCount", ref StornoReceiptCount) != 0) return myFP.lastError_Code;
                retValue = myFP.lastError_Code;
            }
            catch (Exception exp)
            {
                // Exceptions are logged with the method name and reported as -1.
                retValue = -1;
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + exp.Message);
            }
            return retValue;
        }
        /// <summary>
        /// Команда: Получение диапазона номеров фактур
        /// </summary>
        public static int GetInvoiceRange(
            CFD_BGR myFP,
            ref string Value_Start,
            ref string Value_End,
            ref string Value_Current
            )
        {
            // Unlike the other methods, this call itself is not logged, only an exception from it.
            var retValue = -1;
            //Если соединения с девайсом нет, то выходим
            if (myFP == null) return retValue;
            try
            {
                if (!myFP.connected_ToDevice) return retValue;
                // 066_info_Get_InvoiceRange takes no inputs. The command is executed directly, and
                // the start, end and current invoice numbers are then read in that order.
                if (myFP.execute_Command_ByName("066_info_Get_InvoiceRange") != 0) return myFP.lastError_Code;
                if (myFP.get_OutputParam_ByName("066_info_Get_InvoiceRange", "Value_Start", ref Value_Start) != 0) return myFP.lastError_Code;
                if (myFP.get_OutputParam_ByName("066_info_Get_InvoiceRange", "Value_End", ref Value_End) != 0) return myFP.lastError_Code;
                // A failing read leaves the later ref arguments untouched. For example, a failure
                // on Value_End leaves Value_End and Value_Current as passed in, while Value_Start
                // is already filled.
                if (myFP.get_OutputParam_ByName("066_info_Get_InvoiceRange", "Value_Current", ref Value_Current) != 0) return myFP.lastError_Code;
                // When all three reads succeed, the result is the device's lastError_Code after
                // the query.
                retValue = myFP.lastError_Code;
            }
            catch (Exception exp)
            {
                retValue = -1;
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + exp.Message);
            }
            return retValue;
        }
    }
}
