/*
 * Sends the steps of a fiscal receipt to the printer, one static wrapper per device command. Each
 * method returns -1 when the driver is null or not connected. Otherwise it sets named inputs,
 * executes the command under the same name string and reads named outputs into ref strings. It
 * returns myFP.lastError_Code from the first failing step, or after the last one. Exceptions
 * become -1 and are logged through PluginContext.Log in most methods. The methods share no state
 * and none checks what was sent before it, so the order of calls across a receipt is left entirely
 * to the caller.
 */
using System;
using System.Reflection;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands
{
    /// <summary>
    /// Declares no fields; every method takes the driver from the caller and returns an int, where
    /// -1 means the outcome could not be determined.
    /// </summary>
    internal class ExecuteReceipt : BaseExecuteReceipt
    {

        /// <summary>
        /// Печать субтотала 
        /// </summary>
        /// <param name="myFP">драйвер принтера</param>
        /// <param name="toPrint">печатать? 1 - да, 0 – нет</param>
        /// <param name="toDisplay">выводить на дисплей? 1 - да, 0 – нет</param>
        /// <param name="subtotal">сумма чека на данный момент</param>
        public static int ReceiptSubtotal
        (
            FP3530.CFD_BGR myFP,
            string toPrint,
            string toDisplay,
            ref string subtotal,
            ref string sSumTaxGroupA,
            ref string sumTaxGroupB,
            ref string sumTaxGroupC,
            ref string sumTaxGroupD,
            ref string sumTaxGroupE,
            ref string sumTaxGroupF,
            ref string sumTaxGroupG,
            ref string sumTaxGroupH
        )
        {
            // -1 is kept for a null or disconnected driver or an exception; every other return
            // value comes from lastError_Code.
            int result = -1; //"-1" неопределено 
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено 
                }

                // Both flags are sent as given and both must be accepted, or the subtotal command
                // never runs.
                if (myFP.set_InputParam_ByName("051_receipt_Subtotal", "ToPrint", toPrint) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.set_InputParam_ByName("051_receipt_Subtotal", "ToDisplay", toDisplay) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.execute_Command_ByName("051_receipt_Subtotal") != 0)
                {
                    return myFP.lastError_Code;
                }

                // Subtotal is read first, then tax-group sums A to H; a failed read returns at
                // once and leaves the later ref strings unread.
                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "Subtotal", ref subtotal) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupA", ref sSumTaxGroupA) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupB", ref sumTaxGroupB) != 0)
                {
                    return myFP.lastError_Code;

                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupC", ref sumTaxGroupC) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupD", ref sumTaxGroupD) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupE", ref sumTaxGroupE) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupF", ref sumTaxGroupF) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupG", ref sumTaxGroupG) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("051_receipt_Subtotal", "SumTaxGroupH", ref sumTaxGroupH) != 0)
                {
                    return myFP.lastError_Code;
                }
                // Reached only after the two inputs, the execution and all nine reads succeeded.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                result = -1; //"-1" неопределено 
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Метод для регистрации продажи
        /// </summary>
        /// <param name="myFP">драйвер принтера</param>
        /// <param name="textRow1">текст строки 1</param>
        /// <param name="textRow2">текст строки 2</param>
        /// <param name="taxGroup">номер налоговой группы</param>
        /// <param name="singlePrice">цена</param>
        /// <param name="quantity">количество</param>
        public static int Sale
        (
            FP3530.CFD_BGR myFP
            , string textRow1
            , string textRow2 
            , string taxGroup 
            , string singlePrice
            , string quantity
        )
        {
            // The debug entry lists textRow1, taxGroup, singlePrice and quantity but not textRow2;
            // it is written before any check, so it appears even for a null driver.
            PluginHelpers.Debug(
                PluginContext.Log,
                $@"{MethodBase.GetCurrentMethod().Name}(""_fP"", {textRow1}, {taxGroup}, {singlePrice}, {quantity})");
            // Stays -1 for a null or disconnected driver; later returns carry the driver's code.
            int result = -1; //"-1" неопределено
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено
                }
                //Ввод параметров
                if(  myFP.set_InputParam_ByName("049_receipt_Sale", "TextRow1", textRow1) != 0)
                {
                    // If any input is rejected the command is not executed, so no sale line
                    // reaches the receipt.
                    return myFP.lastError_Code;
                }
                
                // Inputs are set in the order TextRow1, TextRow2, TaxGroup, SinglePrice, Quantity;
                // all five must be accepted before execution.
                if(  myFP.set_InputParam_ByName("049_receipt_Sale", "TextRow2", textRow2) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.set_InputParam_ByName("049_receipt_Sale", "TaxGroup", taxGroup) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.set_InputParam_ByName("049_receipt_Sale", "SinglePrice", singlePrice) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.set_InputParam_ByName("049_receipt_Sale", "Quantity", quantity) != 0)
                {
                    return myFP.lastError_Code;
                }
                //Выполнение команды
                if(  myFP.execute_Command_ByName("049_receipt_Sale") != 0)
                {
                    return myFP.lastError_Code;
                }
                // Prices and quantities travel as strings; nothing here parses or formats them, so
                // the caller must pass them in the form the device accepts.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                //"-1" неопределено
                result = -1;
                // The log entry is written after result is set, so the return value is -1 whatever
                // the logger does.
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Метод для регистрации скидки/наценки
        /// </summary>
        public static int SaleDiscountOrIncrease
        (
            FP3530.CFD_BGR myFP
            , string textRow1
            , string textRow2 
            , string taxGroup 
            , string singlePrice
            , string quantity
            , string abs
        )
        {
            // Uses a different command name from Sale, with the same five inputs plus Abs; the
            // debug entry again omits textRow2.
            PluginHelpers.Debug(
                PluginContext.Log,
                $@"{MethodBase.GetCurrentMethod().Name}(""_fP"", {textRow1}, {taxGroup}, {singlePrice}, {quantity}, {abs})");
            // Same early -1 for a null or disconnected driver as Sale.
            int result = -1; //"-1" неопределено
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено
                }
                //Ввод параметров
                if(  myFP.set_InputParam_ByName("049_receipt_Sale_CBySum", "TextRow1", textRow1) != 0)
                {
                    return myFP.lastError_Code;
                }
                if(  myFP.set_InputParam_ByName("049_receipt_Sale_CBySum", "TextRow2", textRow2) != 0)
                {
                    return myFP.lastError_Code;
                }
                if(  myFP.set_InputParam_ByName("049_receipt_Sale_CBySum", "TaxGroup", taxGroup) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.set_InputParam_ByName("049_receipt_Sale_CBySum", "SinglePrice", singlePrice) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.set_InputParam_ByName("049_receipt_Sale_CBySum", "Quantity", quantity) != 0)
                {
                    return myFP.lastError_Code;
                }

                // Abs is the one input that Sale does not send; it is set last, just before
                // execution.
                if(  myFP.set_InputParam_ByName("049_receipt_Sale_CBySum", "Abs", abs) != 0)
                {
                    return myFP.lastError_Code;
                }

                //Выполнение команды
                if(  myFP.execute_Command_ByName("049_receipt_Sale_CBySum") != 0)
                {
                    return myFP.lastError_Code;
                }
                // Every input must be stored under this same command name, or the execution would
                // not see it.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                //"-1" неопределено
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Sends LineType, which is "1" when the caller omits it, then executes the separating-line
        /// command; returns -1 for a null or disconnected driver or an exception, otherwise
        /// lastError_Code.
        /// </summary>
        public static int ReceiptDividerLine(FP3530.CFD_BGR myFP, string lineType = "1")
        {
            int result = -1; //"-1" неопределено  
           if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено  
                }

                if (myFP.set_InputParam_ByName("092_receipt_Separating_Line", "LineType", lineType) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.execute_Command_ByName("092_receipt_Separating_Line") != 0)
                {
                    return myFP.lastError_Code;
                }

                result = myFP.lastError_Code;
            }
            catch (Exception)
            {
                // The exception is swallowed here without a log entry.
                result = -1; //"-1" неопределено  
            }
            return result;
        }

        /// <summary>
        /// Печать фискальных текстов 
        /// </summary>
        public static int ReceiptFiscalText(FP3530.CFD_BGR myFP, string inputText)
        {
            // Same flow as ReceiptNonFiscalText in ExecuteCommands, but under the fiscal-text
            // command name.
            int result = -1; //"-1" неопределено  
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено  
                }
                //Ввод параметров
                if (myFP.set_InputParam_ByName("054_receipt_Fiscal_Text", "InputText", inputText) != 0)
                {
                    // A rejected text ends the method before execution, so nothing is printed.
                    return myFP.lastError_Code;
                }

                //Выполнение команды
                if (myFP.execute_Command_ByName("054_receipt_Fiscal_Text") != 0)
                {
                    return myFP.lastError_Code;
                }
                result = myFP.lastError_Code;
            }
            catch (Exception)
            {
                // No log entry is written for this exception.
                result = -1; //"-1" неопределено  
            }
            return result;
        }

        /// <summary>
        /// Метод для регистрации платежа
        /// </summary>
        /// <param name="paidMode">Тип платежа. 2 - кредитная карта. 1 – чек. 0 - налчиные</param>         
        public static int PrintPayment
        (
            FP3530.CFD_BGR myFP,
            string paidMode, 
            string inputAmount, 
            ref string deviceCode, 
            ref string outputAmount
        )
        {
            // Logs paidMode and inputAmount before any check, so the entry appears even for a null
            // driver.
            PluginHelpers.Debug(
                PluginContext.Log,
                $@"{MethodBase.GetCurrentMethod().Name}(""_fP"", {paidMode}, {inputAmount})");
            int result = -1; //"-1" неопределено
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено
                }

                // PaidMode and InputAmount must both be accepted before execution; the amount
                // string is passed as given, with no parsing here.
                if(  myFP.set_InputParam_ByName("053_receipt_Total_PAmountWithoutText", "PaidMode", paidMode) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.set_InputParam_ByName("053_receipt_Total_PAmountWithoutText", "InputAmount", inputAmount) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.execute_Command_ByName("053_receipt_Total_PAmountWithoutText") != 0)
                {
                    return myFP.lastError_Code;
                }

                // Output names are looked up exactly as written, "deviceCode" and "outputAmount";
                // they are read only after the payment command succeeded.
                if(  myFP.get_OutputParam_ByName("053_receipt_Total_PAmountWithoutText", "deviceCode", ref deviceCode) != 0)
                {
                    return myFP.lastError_Code;
                }

                if(  myFP.get_OutputParam_ByName("053_receipt_Total_PAmountWithoutText", "outputAmount", ref outputAmount) != 0)
                {
                    // A failure here comes after the payment was executed, so the non-zero result
                    // does not mean the payment was refused.
                    return myFP.lastError_Code;
                }
                // Both ref strings now hold device output.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                //"-1" неопределено
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Открытие ящика
        /// </summary>
        public static int OpenDrawer(FP3530.CFD_BGR myFP, string mSec)
        {
            // mSec is passed as text; no range is checked here, so the device decides whether the
            // value is accepted.
            int result = -1; //"-1" неопределено 
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено 
                }

                //Ввод параметров
                if (myFP.set_InputParam_ByName("106_receipt_Drawer_KickOut", "mSec", mSec) != 0)
                {
                    return myFP.lastError_Code;
                }

                //Выполнение команды
                if (myFP.execute_Command_ByName("106_receipt_Drawer_KickOut") != 0)
                {
                    // Reached only when the mSec input was accepted.
                    return myFP.lastError_Code;
                }
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
                result = -1; //"-1" неопределено 
            }
            return result;
        }

        /// <summary>
        /// Метод для закрытия операции
        /// </summary>
        /// <param name="myFP">драйвер принтера</param>
        /// <param name="allReceiptCount">Общее количество чеков на фискальной памяти </param>
        /// <param name="fiscalReceiptCount">Номер последнего фискального чека </param>
        public static int Close
        (            
            FP3530.CFD_BGR myFP,            
            ref string allReceiptCount, 
            ref string fiscalReceiptCount
        )
        {
            // Sets no inputs; executes the close command and then reads back the two receipt
            // counters.
            int result = -1; //"-1" неопределено            
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено 
                }

                //Выполнение команды
                if (myFP.execute_Command_ByName("056_receipt_Fiscal_Close") != 0)
                    return myFP.lastError_Code;

                //Получить выходные данные    
                if (myFP.get_OutputParam_ByName("056_receipt_Fiscal_Close", "AllReceiptCount", ref allReceiptCount) != 0)
                {
                    // A failed AllReceiptCount read returns before FiscalReceiptCount is read,
                    // even though the close command itself has already succeeded.
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("056_receipt_Fiscal_Close", "FiscalReceiptCount", ref fiscalReceiptCount) != 0)
                {
                    return myFP.lastError_Code;
                }
                // Both counters were read, so the caller can use them as the device reported them.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                result = -1; //"-1" неопределено 
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Отмена
        /// </summary>
        public static int ReceiptCancel(FP3530.CFD_BGR myFP)
        {
            // Only executes the cancel command; no outputs are read, so the return code is the
            // only sign of success.
            int result = -1; //"-1" неопределено
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено
                }

                //Выполнение команды
                if (myFP.execute_Command_ByName("060_receipt_Fiscal_Cancel") != 0)
                    return myFP.lastError_Code;

                // Reached only when the cancel command returned zero.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                //"-1" неопределено
                result = -1;
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Диапазон накладных
        /// </summary>
        public static int SetInvoiceRange
        (
            FP3530.CFD_BGR myFP,
            string StartValue, 
            string EndValue, 
            ref string Value_Start, 
            ref string Value_End,
            ref string Value_Current
        )
        {
            // StartValue and EndValue are sent as given; the device's Value_Start, Value_End and
            // Value_Current are read back afterwards, so the caller can compare them with what it
            // asked for.
            int result = -1; //"-1" неопределено
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено
                }

                //Ввод параметров
                if (myFP.set_InputParam_ByName("066_config_Set_InvoiceRange", "StartValue", StartValue) != 0)
                {
                    // If either bound is rejected, the range command is not executed.
                    return myFP.lastError_Code;
                }
                if (myFP.set_InputParam_ByName("066_config_Set_InvoiceRange", "EndValue", EndValue) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.execute_Command_ByName("066_config_Set_InvoiceRange") != 0)
                {
                    return myFP.lastError_Code;
                }

                // Reads run Start, End, Current; a failure leaves the later values unread even
                // though the range command has already run.
                if (myFP.get_OutputParam_ByName("066_config_Set_InvoiceRange", "Value_Start", ref Value_Start) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("066_config_Set_InvoiceRange", "Value_End", ref Value_End) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("066_config_Set_InvoiceRange", "Value_Current", ref Value_Current) != 0)
                {
                    return myFP.lastError_Code;
                }
                // Reached only when both inputs, the execution and all three reads succeeded.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                //"-1" неопределено
                result = -1;
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
            }
            // -1 here means a null or disconnected driver or an exception; any other value is the
            // driver's code.
            return result;
        }
    }
}
