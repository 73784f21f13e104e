/*
 * Wraps single fiscal-printer driver commands in static methods that all follow one pattern. Each
 * method gives up with -1 when the driver is null or not connected, sets named inputs, runs the
 * command by name and reads named outputs into the caller's ref strings. The first driver call
 * that returns nonzero ends the method with myFP.lastError_Code. Except in CmdCommand, a method
 * that gets through every step also returns lastError_Code, so the integer result is the device
 * status. Exceptions become -1, and most methods log them under their own name through
 * PluginContext.Log.
 */
using System;
using System.Reflection;
using Brarovo.Front.Api.DatecsCashRegister.Helpers;
using Brarovo.Front.Api.DatecsCashRegisterPlugin;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsExecuteCommands
{
    /// <summary>
    /// Declares no fields of its own; every method takes the driver instance from the caller and
    /// reports through an int, where -1 means the outcome could not be determined.
    /// </summary>
    internal class ExecuteCommands : BaseExecuteReceipt
    {
        /// <summary>
        /// Получение суммы в ящике, сумма внесения, сумма выплаты
        /// </summary>
        public static int GetCashInfo(FP3530.CFD_BGR myFP, ref string errorCode, ref string cashSum, ref string servIn, ref string servOut)
        {
            // -1 comes back for a null driver, a lost connection or an exception; any other value
            // is read from myFP.lastError_Code.
            int result = -1; //"-1" неопределено
            // errorCode is cleared before any early return, so after a null driver or a failure
            // before the ErrorCode read the caller gets an empty string instead of a stale value.
            errorCode = "";
            if (myFP == null) { return result; }
            try
            {
                // Checked before touching the device, so a disconnected driver yields -1 rather
                // than a driver error code.
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено
                }

                // This command takes no inputs; it must run before the reads below, which fetch
                // its outputs by the same command name string.
                if (myFP.execute_Command_ByName("070_info_Get_CashIn_CashOut") != 0)
                {
                    return myFP.lastError_Code;
                }

                // Outputs are read one at a time; if a read fails the method returns at once, so
                // values read earlier keep their new text and later ref strings are not read.
                if (myFP.get_OutputParam_ByName("070_info_Get_CashIn_CashOut", "CashSum", ref cashSum) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("070_info_Get_CashIn_CashOut", "ServIn", ref servIn) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("070_info_Get_CashIn_CashOut", "ServOut", ref servOut) != 0)
                {
                    return myFP.lastError_Code;
                }

                // The device's own error text goes into errorCode, separate from the integer
                // result.
                if (myFP.get_OutputParam_ByName("070_info_Get_CashIn_CashOut", "ErrorCode", ref errorCode) != 0)
                {
                    return myFP.lastError_Code;
                }
                // Success is not forced to 0; the driver's last code is passed through as it
                // stands.
                result = myFP.lastError_Code;
            }
            catch (Exception ex)
            {
                result = -1; //"-1" неопределено
                // The method name from reflection prefixes the log line, e.g. "GetCashInfo ::
                // <exception message>".
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Печать нефискальных текстов
        /// </summary>
        public static int ReceiptNonFiscalText(FP3530.CFD_BGR myFP, string inputText)
        {
            // Same -1 / lastError_Code convention as GetCashInfo; here one input is set and
            // nothing is read back.
            int result = -1; //"-1" неопределено  
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено  
                }

                //Ввод параметров
                if (myFP.set_InputParam_ByName("042_receipt_NonFiscal_Text", "InputText", inputText) != 0)
                {
                    // A rejected InputText stops here, so the command is never executed and
                    // nothing is printed.
                    return myFP.lastError_Code;
                }
                //Выполнение команды
                if (myFP.execute_Command_ByName("042_receipt_NonFiscal_Text") != 0)
                {
                    return myFP.lastError_Code;
                }
                // The input must already be stored under the same command name for the execution
                // above to use it.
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
        /// Получение информации о состоянии фискального счета.
        /// </summary>
        public static int TransactionStatus
        (
            FP3530.CFD_BGR myFP,
            string option,
            ref string open,
            ref string items,
            ref string amount,
            ref string tender
        )
        {
            // option is passed unchanged as the command's Option input; open, items, amount and
            // tender are filled only as far as the steps before them succeeded.
            int result = -1; //"-1" неопределено 
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result; //"-1" неопределено 
                }

                //Ввод параметров
                if (myFP.set_InputParam_ByName("076_info_Get_FTransactionStatus", "Option", option) != 0)
                {
                    return myFP.lastError_Code;
                }

                //Выполнение команды
                if (myFP.execute_Command_ByName("076_info_Get_FTransactionStatus") != 0)
                {
                    return myFP.lastError_Code;
                }

                // Reads run in the order Open, Items, Amount, Tender; a failure at one leaves the
                // later ref strings unread.
                if (myFP.get_OutputParam_ByName("076_info_Get_FTransactionStatus", "Open", ref open) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("076_info_Get_FTransactionStatus", "Items", ref items) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("076_info_Get_FTransactionStatus", "Amount", ref amount) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("076_info_Get_FTransactionStatus", "Tender", ref tender) != 0)
                {
                    return myFP.lastError_Code;
                }
                // Reached only when the input, the execution and all four reads returned zero.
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
        /// Выполнение команды с определенным параметром
        /// </summary>
        /// <param name="myFP">драйвер принтера</param>
        /// <param name="cmd">команда</param>
        /// <param name="inputValue">данные для печати</param>
        /// <param name="outputValue">резултат печати</param>
        public static int CmdCommand(FP3530.CFD_BGR myFP, int cmd, string inputValue, ref string outputValue)
        {
            // Written before the try and before any use of myFP, so the debug line appears even
            // when the call then fails.
            PluginHelpers.Debug(
                PluginContext.Log, 
                $@"{MethodBase.GetCurrentMethod().Name}(""_fP"", {cmd}, : {inputValue})");
            // Unlike the other methods, result starts at 0, so a successful execute_Command
            // returns 0 without consulting lastError_Code.
            int result = 0;
            try
            {
                // Runs a command by number with a raw input string; a null myFP makes this call
                // throw, which the catch turns into -1 after logging.
                if (myFP.execute_Command(cmd, inputValue, ref outputValue) != 0)
                {
                    return myFP.lastError_Code;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + " :: " + ex.Message);
                // outputValue keeps whatever the driver wrote before the exception, if anything.
                result = -1; //"-1" неопределено
            }

            return result;
        }

        /// <summary>
        /// Выполнение команды
        /// </summary>
        public static int SetDateTime(FP3530.CFD_BGR myFP, string DateTime)
        {
            // The string parameter DateTime hides the System.DateTime type name inside this
            // method; it is sent to the device unchanged, with no format check here.
            int result = -1; //"-1" неопределено
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result;
                }

                //Ввод параметров
                if (myFP.set_InputParam_ByName("061_config_Set_DateTime", "DateTime", DateTime) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.execute_Command_ByName("061_config_Set_DateTime") != 0)
                {
                    return myFP.lastError_Code;
                }

                // Reached only after the device accepted the value and executed the command.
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
        /// Выполнение команды
        /// </summary>
        public static int GetAdditionalDailyInfo
        (
             FP3530.CFD_BGR myFP
            , string Option
            , ref string SumA
            , ref string SumB
            , ref string SumC
            , ref string SumD
            , ref string SumE
            , ref string SumF
            , ref string SumG
            , ref string SumH
        )
        {
            // Option is the single input; SumA through SumH are read back in that order, and the
            // first failing read ends the method with the later sums unread.
            int result = -1; //"-1" неопределено
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result;
                }

                //Ввод параметров
                if (myFP.set_InputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "Option", Option) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.execute_Command_ByName("065_info_Get_AdditionalDailyInfo_01") != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumA", ref SumA) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumB", ref SumB) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumC", ref SumC) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumD", ref SumD) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumE", ref SumE) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumF", ref SumF) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumG", ref SumG) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("065_info_Get_AdditionalDailyInfo_01", "SumH", ref SumH) != 0)
                {
                    return myFP.lastError_Code;
                }
                // All eight sums were read, so every ref string now holds device output.
                result = myFP.lastError_Code;
            }
            catch (Exception)
            {
                //"-1" неопределено
                result = -1;
            }
            // Exceptions here give -1 with no log entry, so the result alone does not tell them
            // apart from a null or disconnected driver.
            return result;
        }

        /// <summary>
        /// Информация текущего чека 
        /// </summary>
        public static int GetCurrentInfo(FP3530.CFD_BGR myFP, ref string InvNumber)
        {
            string CanVd = "";
            string TaxA = "";
            string TaxB = "";
            string TaxC = "";
            string TaxD = "";
            string TaxE = "";
            string TaxF = "";
            string TaxG = "";
            string TaxH = "";
            string Inv = "";
            // Stays -1 for a null or disconnected driver.
            int result = -1;
            if (myFP == null) { return result; }
            try
            {
                if (!myFP.connected_ToDevice)
                {
                    return result;
                }

                // The command takes no inputs, so it is executed straight away.
                if (myFP.execute_Command_ByName("103_receipt_Current_Info") != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "CanVd", ref CanVd) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxA", ref TaxA) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxB", ref TaxB) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxC", ref TaxC) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxD", ref TaxD) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxE", ref TaxE) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxF", ref TaxF) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxG", ref TaxG) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "TaxH", ref TaxH) != 0)
                {
                    return myFP.lastError_Code;
                }

                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "Inv", ref Inv) != 0)
                {
                    return myFP.lastError_Code;
                }

                // InvNumber is read last, so it is filled only when CanVd, the eight tax values
                // and Inv were all read without error.
                if (myFP.get_OutputParam_ByName("103_receipt_Current_Info", "InvNumber", ref InvNumber) != 0)
                {
                    return myFP.lastError_Code;
                }
                result = myFP.lastError_Code;
            }
            catch (Exception)
            {
                //"-1" неопределено
                result = -1;
            }
            // As in GetAdditionalDailyInfo, an exception yields -1 without a log entry.
            return result;
        }
    }
}
