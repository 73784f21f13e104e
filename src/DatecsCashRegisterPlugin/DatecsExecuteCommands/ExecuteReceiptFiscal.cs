/*
 * Wraps three commands of the CFD_BGR fiscal device: opening a storno (refund) receipt, opening a
 * fiscal receipt, and printing text inside a fiscal receipt. Each method follows the same sequence
 * on the device object. It stages each named input parameter of a named command, executes that
 * command, then reads its named outputs into ref arguments. Inputs must therefore be set before
 * execution, and outputs can only be read after it. The result is -1 when the device object is
 * null, is not connected or throws. Otherwise it is the device's lastError_Code, taken at the
 * first failing step or after the last one.
 */
using System;
using System.Reflection;
using FP3530;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands
{
    internal class ExecuteReceiptFiscal : BaseExecuteReceipt
    {
        /// <summary>
        /// Возвращение товаров
        /// </summary>
        /// <param name="myFP"></param>
        /// <param name="operatorNumber">Код кассира</param>
        /// <param name="operatorPassword">Пароль кассира</param>
        /// <param name="tillNumber">Номер кассы</param>
        /// <param name="UNP">УНП плательщика (10 цифр, заканчивается контрольной цифрой)</param>
        /// <param name="storno_Type">Причина сторнирования
        /// 0 – ошибочно пробитый чек,
        /// 1 – возврат по рекламации,
        /// 2 – возврат товаров,
        /// 3 – возврат предоплаты.</param>
        /// <param name="storno_DocumentNumber">Документ № (в формате 0000000000 или 0000000000/0000000000) (10 символов, заполняется нулями слева)</param>
        /// <param name="storno_UNP">УНП Продавца (10 цифр, заканчивается контрольной цифрой)</param>
        /// <param name="storno_DateTime">Дата и время (ddmmyyhhnn)</param>
        /// <param name="storno_FMNumber">Заводской номер ФУ (не более 8 символов)</param>
        /// <param name="storno_Reason">Номер кассового чека (не более 4 символов)</param>
        /// <param name="allReceiptCount">Общий счетчик чеков</param>
        /// <param name="stornoReceiptCount">Счетчик сторно чеков</param>
        /// <returns>Last_Error , -1 при ошибке кода</returns>
        public static int OpenRefund(  CFD_BGR myFP,
                                       string operatorNumber,
                                       string operatorPassword,
                                       string tillNumber,
                                       string UNP,
                                       string storno_Type,
                                       string storno_DocumentNumber,
                                       string storno_UNP,
                                       string storno_DateTime,
                                       string storno_FMNumber,
                                       string storno_Reason,
                                       ref string allReceiptCount,
                                       ref string stornoReceiptCount)
        {
            // The call is logged with the operator password replaced by ***. All other arguments
            // are written exactly as given.
            PluginHelpers.Debug(PluginContext.Log, MethodInfo.GetCurrentMethod().Name + "(\"_fP\", "
                              + operatorNumber + ", "
                              + "***" + ", "
                              + tillNumber + ", "
                              + UNP + ", "
                              + storno_Type + ", "
                              + storno_DocumentNumber + ", "
                              + storno_UNP + ", "
                              + storno_DateTime + ", "
                              + storno_FMNumber + ", "
                              + storno_Reason + ")");
            // -1 marks a failure detected on this side (no device, no connection, an exception),
            // as distinct from a code reported by the device.
            var retValue = -1;
            //Если соединения с девайсом нет, то выходим
            if (myFP == null) return retValue;
            try
            {
                // A device object that exists but is not connected also gives -1, before any
                // parameter is touched.
                if (!myFP.connected_ToDevice) return retValue;
                // Each set_InputParam_ByName returns nonzero on failure. The method then returns
                // the device's lastError_Code at once, so the remaining parameters stay unset and
                // the command never runs.
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "OperatorNumber", operatorNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "OperatorPassword", operatorPassword) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "TillNumber", tillNumber) != 0)
                    return myFP.lastError_Code;
                // UNP is passed through as text, and no format check is made here.
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "UNP", UNP) != 0)
                    return myFP.lastError_Code;
                // Указываем параметры документа сторнирования
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "Storno_Type", storno_Type) != 0)
                    return myFP.lastError_Code;
                // The storno fields are passed as strings exactly as received. No zero padding or
                // length trimming to the widths described above happens in this method.
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "Storno_DocumentNumber", storno_DocumentNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "Storno_UNP", storno_UNP) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "Storno_DateTime", storno_DateTime) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "Storno_FMNumber", storno_FMNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("046_receipt_StornoOpen_A08", "Storno_Reason", storno_Reason) != 0)
                    return myFP.lastError_Code;
                // Выполняем команду
                if (myFP.execute_Command_ByName("046_receipt_StornoOpen_A08") != 0)
                    return myFP.lastError_Code;
                // Получаем начение выходних переменных после выполнения команды
                if (myFP.get_OutputParam_ByName("046_receipt_StornoOpen_A08", "AllReceiptCount", ref allReceiptCount) != 0)
                    return myFP.lastError_Code;
                // If the AllReceiptCount read succeeded but this read fails, allReceiptCount
                // already holds the device value while stornoReceiptCount keeps what the caller
                // passed in.
                if (myFP.get_OutputParam_ByName("046_receipt_StornoOpen_A08", "StornoReceiptCount", ref stornoReceiptCount) != 0)
                    return myFP.lastError_Code;
                // Reached only when every step returned 0. The result is whatever lastError_Code
                // the device reports after the command.
                retValue = myFP.lastError_Code;
            }
            catch (Exception exp)
            {
                // Exceptions are logged with the method name and turned into -1, so callers get
                // the same result as for a missing connection.
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + exp.Message);
                retValue = -1;
            }
            return retValue;
        }

        /// <summary>
        /// Команда: Открытие фискалного чека
        /// </summary>
            public static int ReceiptOpen(CFD_BGR myFP,
                                            string operatorNumber,
                                            string operatorPassword,
                                            string tillNumber,
                                            string UNP,
                                            ref string allReceiptCount,
                                            ref string fiscalReceiptCount)
        {
            // Uses the same masked logging as OpenRefund. A fiscal receipt takes no storno fields.
            PluginHelpers.Debug(PluginContext.Log, MethodInfo.GetCurrentMethod().Name + "(\"_fP\", "
                              + operatorNumber + ", "
                              + "***" + ", "
                              + tillNumber + ", "
                              + UNP + ",)");
            var retValue = -1;
            //Если соединения с девайсом нет, то выходим
            if (myFP == null) return retValue;
            try
            {
                if (!myFP.connected_ToDevice) return retValue;
                // Stages the operator, password, till and UNP inputs of command
                // 048_receipt_Fiscal_Open. The command answers with the overall and fiscal receipt
                // counters.
                if (myFP.set_InputParam_ByName("048_receipt_Fiscal_Open", "OperatorNumber", operatorNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("048_receipt_Fiscal_Open", "OperatorPassword", operatorPassword) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("048_receipt_Fiscal_Open", "TillNumber", tillNumber) != 0)
                    return myFP.lastError_Code;
                if (myFP.set_InputParam_ByName("048_receipt_Fiscal_Open", "UNP", UNP) != 0)
                    return myFP.lastError_Code;

                // Выполняем команду
                if (myFP.execute_Command_ByName("048_receipt_Fiscal_Open") != 0)
                    return myFP.lastError_Code;
                // Получаем начение выходних переменных после выполнения команды
                if (myFP.get_OutputParam_ByName("048_receipt_Fiscal_Open", "AllReceiptCount", ref allReceiptCount) != 0)
                    return myFP.lastError_Code;
                // As in OpenRefund, a failed second read leaves allReceiptCount updated and
                // fiscalReceiptCount as passed in.
                if (myFP.get_OutputParam_ByName("048_receipt_Fiscal_Open", "FiscalReceiptCount", ref fiscalReceiptCount) != 0)
                    return myFP.lastError_Code;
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
        /// Команда: Печать текста в фискальном чеке
        /// </summary>
        public static int PrintTextAfterTotal(CFD_BGR myFP,
                                              string inputText)
        {
            // inputText is written to the log unmasked.
            PluginHelpers.Debug(PluginContext.Log, MethodInfo.GetCurrentMethod().Name + "(\"_fP\", "
                                                   + inputText + ", ");
            var retValue = -1;
            //Если соединения с девайсом нет, то выходим
            if (myFP == null) return retValue;
            try
            {
                if (!myFP.connected_ToDevice) return retValue;
                // Only one input, InputText, is set before command 054_receipt_Fiscal_Text runs.
                // No outputs are read afterwards.
                if (myFP.set_InputParam_ByName("054_receipt_Fiscal_Text", "InputText", inputText) != 0)
                    return myFP.lastError_Code;
                if (myFP.execute_Command_ByName("054_receipt_Fiscal_Text") != 0)
                    return myFP.lastError_Code;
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
