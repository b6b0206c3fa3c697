/*
 * Dispatches command strings for a station, named by its op name, to handlers. The handlers read
 * and write the station's tags through MIS_BASE, store records and logs through MisDataFun, and
 * push "MES|command|opName|value" messages to clients. FunWork splits the received text into
 * command, tag type name, op name and value. Barcode and web commands are packed into event args
 * directly, while a PLC command carries a JSON event whose tag type code picks the handler. Most
 * handlers are queued on the thread pool through the fun_ wrappers, so they run concurrently with
 * no set order between them.
 */
using DeviceDriver_BasicData;
using MesServerWork;
using MisDataFunDll;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace MesServerFunctions
{
    public class FunctionMES
    {
        private object lockFunWork;

        /// <summary>
        /// Reads the first four entries of the list that MisDataFun.GetCmdStringList builds from
        /// recData, so a shorter list makes the indexing throw. FunWork has no try block, so that
        /// exception and any thrown by the inline PLC cases reach its caller. The queued handlers
        /// catch their own exceptions inside their try blocks.
        /// </summary>
        public void FunWork(string recData)
        {
            List<string> list = MisDataFun.GetCmdStringList(recData);
            string command = list[0];
            string tagTypeName = list[1];
            string opName = list[2];
            string value = list[3];
            CustomeEvetnArgs customeEvetnArgs = new CustomeEvetnArgs();
            // Matching is exact and case-sensitive, so "BarCode" is routed but "barcode" or
            // "Barcode" is not. Any command not listed here is ignored.
            switch (command)
            {
                case "BarCode":
                    customeEvetnArgs.OpName = opName;
                    customeEvetnArgs.TagValue = value;
                    fun_Barcode(customeEvetnArgs);
                    break;
                case "WEB":
                    customeEvetnArgs.OpName = opName;
                    // WebSubmit splits this on '|' and needs exactly two parts. For example, tag
                    // type name "ConfirmOkGo" and value "1" become "ConfirmOkGo|1", while a value
                    // that itself contains '|' yields three parts and is dropped there.
                    customeEvetnArgs.TagValue = tagTypeName + "|" + value;
                    fun_WebSubmit(customeEvetnArgs);
                    break;
                case "PLC":
                    {
                        // The deserialized event replaces the args built above, so OpName, TagID,
                        // TagTypeCodeID and TagValue come from the JSON. Cases 63 and 61 below
                        // still use opName from the command list.
                        customeEvetnArgs = JsonConvert.DeserializeObject<CustomeEvetnArgs>(value);
                        string tagID = customeEvetnArgs.TagID.ToString();
                        string normalizedValue;
                        // Lower-casing makes "True", "TRUE" and "true" all become "1", and the
                        // false forms become "0". This lets the handlers that call Convert.ToInt32
                        // accept booleans, while any other value, such as "5", passes through
                        // unchanged.
                        switch (customeEvetnArgs.TagValue.ToString().ToLower())
                        {
                            case "false":
                                normalizedValue = "0";
                                break;
                            case "true":
                                normalizedValue = "1";
                                break;
                            default:
                                normalizedValue = customeEvetnArgs.TagValue.ToString();
                                break;
                        }
                        customeEvetnArgs.TagValue = normalizedValue;
                        // The code is compared by its string form, so a numeric 2 in the JSON
                        // matches "2". A code not listed here does nothing.
                        switch (customeEvetnArgs.TagTypeCodeID.ToString())
                        {
                            case "2":
                                fun_WorkStart(customeEvetnArgs);
                                break;
                            case "19":
                                fun_MesRead(customeEvetnArgs);
                                break;
                            case "20":
                                fun_MesReadOver(customeEvetnArgs);
                                break;
                            case "44":
                                fun_EngineTypeGetOverPLC(customeEvetnArgs);
                                break;
                            case "51":
                                fun_ConfirmOkGo(customeEvetnArgs);
                                break;
                            case "8":
                                fun_FalseGo(customeEvetnArgs);
                                break;
                            case "21":
                                fun_IsOk(customeEvetnArgs);
                                break;
                            case "65":
                                fun_MesSaveNowData(customeEvetnArgs);
                                break;
                            case "14":
                                fun_HeartBeatMIS(customeEvetnArgs);
                                break;
                            // Runs inline rather than on the thread pool and reads tag type 63 for
                            // the command's opName. It reports PlcStatus 1 only for "true" or "1"
                            // in any letter case; any other text, including "false" or "", reports
                            // 0.
                            case "63":
                                {
                                    string tagValue;
                                    MIS_BASE.Read_TagValueByTagTypeID(63, opName, out tagValue);
                                    if (tagValue.ToLower() != "true" && tagValue.ToLower() != "1")
                                    {
                                        SendMessageFun.SendInfomation("PlcStatus", "0", opName);
                                    }
                                    else
                                    {
                                        SendMessageFun.SendInfomation("PlcStatus", "1", opName);
                                    }
                                    break;
                                }
                            // Runs inline and resets the MES error type for this station to 0.
                            case "61":
                                MIS_BASE.Write_MesErrorType(opName, 0);
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Each fun_ wrapper queues its handler on the thread pool with the same args object and
        /// returns at once. Several handlers for one station can therefore run at the same time.
        /// </summary>
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(Barcode, e);
        }

        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(EngineTypeGetOver_PLC, e);
        }

        public void fun_ConfirmOkGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(ConfirmOkGo, e);
        }

        public void fun_FalseGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(FalseGO, e);
        }

        public void fun_MesRead(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesRead, e);
        }

        public void fun_MesReadOver(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesReadOver, e);
        }

        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(WorkStart, e);
        }

        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(WebSubmit, e);
        }

        public void fun_IsOk(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(IsOk, e);
        }

        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(HeartBeat, e);
        }

        public void fun_MesSaveNowData(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesSaveNowData, e);
        }

        /// <summary>
        /// Runs after a PLC engine type has been stored. It updates the station's process list and
        /// process for that type, sends message 5123 with "1111", and reports the PLC repair status
        /// to clients. It then either opens FixAllow or asks the operator to scan material.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            int IsCanWork = 0, RepairStatus;
            MisDataFun.MesServer_ProcessList_EngineTypeOver(OpName);
            MisDataFun.MesServer_Process_EngineTypeOver(OpName);
            SendMessageFun.SendMessage("5123", "1111", OpName);
            MIS_BASE.Read_RepairStatus_PLC(OpName, out RepairStatus);
            SendMessageFun.SendInfomation("RepairPartStatusPLC", Convert.ToString(RepairStatus), OpName);
            MisDataFun.MesServer_Judge_IsCanWork(OpName, out IsCanWork);
            // Only the value 1 from MesServer_Judge_IsCanWork opens FixAllow. Any other value,
            // including the initial 0 if it is left unchanged, sends the scan-material notice and
            // logs it under "barcode".
            if (IsCanWork == 1)
            {
                MIS_BASE.Write_FixAllow(OpName, true);
            }
            else
            {
                string message = "请扫描物料!";
                SendMessageFun.AsyncSendMessage_Notice(OpName, message, "misServer");
                MisDataFun.LogRecording_OP(OpName, "INFO", "barcode", message);
            }
        }

        /// <summary>
        /// Tag type 34 is set false before the PLC read and set back to true only on the failure
        /// path. A failed read is one with EngineTypeID of 0 or less or an empty EngineID, such as
        /// ID 0 with EngineID "E1". On success, the stored record and the follow-up call carry the
        /// pallet code and engine ID read from the PLC.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
            MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);
            MIS_BASE.GetEngineTypeFromPLC(OpName, out int EngineTypeID, out string EngineType, out string EngineID, out int PalletCode, out string OrderForm);
            if (EngineTypeID <= 0 || EngineID == "")
            {
                MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);
                string msgInfo = "【" + OpName + "】PLC机型写入为空，EngineTypeID：" + EngineTypeID + "，EngineID：" + EngineID;
                SendMessage.AsyncSendMessage_Notice(OpName, msgInfo);
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", msgInfo);
                return;
            }
            // The lookup replaces the PLC-supplied order form, type and type ID. The insert and
            // the follow-up call then use the looked-up values.
            MisDataFun.Moby_Select_PDC(EngineID, out OrderForm, out EngineType, out EngineTypeID);
            // The trailing 0, 0 and "" are passed as fixed values for this insert.
            MisDataFun.OpName_MIS_MOBY_Insert(OpName, EngineTypeID, EngineType, EngineID, PalletCode, OrderForm, 0, 0, "");
            EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, PalletCode, OrderForm);
        }

        /// <summary>
        /// Only raises the MES work-finish flag, with no PLC read or database record.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {
            MIS_BASE.Write_MesWorkFinish(OpName, true);
        }

        private void IsNeedRepaire_OK(string OpName)
        {
        }

        /// <summary>
        /// Pairs each character of MessageNums with the character at the same index in Value, so
        /// Value must be at least as long. For example ("24", "11") sends MaterialList with "1",
        /// then OrderFormList with "1".
        /// </summary>
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            for (int i = 0; i < MessageNums.Length; i++)
            {
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }

        /// <summary>
        /// Maps one code character to a command name and sends "MES|Name|OpName|Value", returning
        /// the send result. Code '4' sends but returns "" instead of the result. Code '8', and any
        /// character with no case such as 'b', sends nothing and returns "".
        /// </summary>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            string Message;
            string result = "";
            switch (Num)
            {
                case '1':
                    Message = "MES|ProcessList|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case '2':
                    Message = "MES|MaterialList|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case '3':
                    Message = "MES|PicShow|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case '4':
                    Message = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(Message);
                    return result;
                case '5':
                    Message = "MES|ShowMoby|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case '6':
                    Message = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case '7':
                    Message = "MES|WorkStart|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case '9':
                    Message = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case 'a':
                    Message = "MES|FixAllow|" + OpName + "|" + Value;
                    return AsyncSendMessage(Message);
                case '8':
                    return result;
            }
            return result;
        }

        /// <summary>
        /// Builds the same four-part message as Sendmessage, but with any command name.
        /// </summary>
        private string SendInfomation(string Command, string Value, string OpName)
        {
            string Message = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(Message);
        }

        /// <summary>
        /// Sends only when tagValue is 0, and then always the fixed counts "0&amp;0", for example
        /// "MES|ActuallyCount|OP10|0&amp;0". Any other value sends nothing.
        /// </summary>
        private void SendActuallyCount(string OpName, int tagValue)
        {
            if (tagValue == 0)
            {
                try
                {
                    int ok = 0, ng = 0;
                    string Message = "MES|ActuallyCount|" + OpName + "|" + ok.ToString() + "&" + ng.ToString();
                    AsyncSendMessage(Message);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Every send helper in this class passes through here and returns the string that
        /// MIS_SendMessage.asyncSendMessage gives back.
        /// </summary>
        private string AsyncSendMessage(string Message)
        {
            return MIS_SendMessage.asyncSendMessage(Message);
        }

        /// <summary>
        /// The message holds opname and a fixed "1"; the notice text does not appear in it.
        /// </summary>
        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            string Message = "MES|Notice|" + opname + "|1";
            MIS_SendMessage.asyncSendMessage(Message);
        }

        private void asyncSendMessageToMark(string Message)
        {
            string Message2 = Message;
        }

        private void asyncSendMessageLED(string OpName)
        {
            string Message = "MIS|" + OpName + "|0|1";
        }

        /// <summary>
        /// The cast sits outside the try block, so an argument that is not CustomeEvetnArgs throws
        /// from this method.
        /// </summary>
        public void Barcode(object e)
        {
            CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
            string opname = Convert.ToString(customeEvetnArgs.OpName);
            string barcode = Convert.ToString(customeEvetnArgs.TagValue);
            try
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A TagValue of 1 sends MaterialList "1" and then OrderFormList "1" through the string
        /// overload of Sendmessage. Any other number does nothing. A non-numeric value throws in
        /// Convert.ToInt32 and ends in the empty catch.
        /// </summary>
        private void ConfirmOkGo(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                int confirm = Convert.ToInt32(customeEvetnArgs.TagValue);
                if (confirm == 1) { Sendmessage("24", "11", opname); }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Handles the PLC engine-type signal for the repair line. A value of 1 reads the type from
        /// the PLC, stores it in the FX table and raises MesWorkFinish. An invalid read lowers
        /// MesWorkFinish, sets tag type 34 back to true, and sends a notice. Any other value logs a
        /// cancel and lowers MesWorkFinish. Unlike EngineTypeGetOver_PLC_Work_two, it never calls
        /// EngineTypeGetOver_PLC_Work.
        /// </summary>
        private void EngineTypeGetOver_PLC(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                int EngineTypeGetOver_PLC = Convert.ToInt32(customeEvetnArgs.TagValue);
                if (EngineTypeGetOver_PLC == 1)
                {
                    MisDataFun.LogRecording_OP(opname, "INFO", "MIS", "PLC传递机型！");
                    MIS_BASE.Write_TagValueByTagTypeID(34, opname, false);
                    MIS_BASE.GetEngineTypeFromPLC(opname, out var EngineTypeID, out var EngineType, out var EngineID, out var PalletCode, out var OrderForm);
                    if (EngineTypeID <= 0 || EngineID == "")
                    {
                        MIS_BASE.Write_MesWorkFinish(opname, false);
                        MIS_BASE.Write_TagValueByTagTypeID(34, opname, true);
                        string msgInfo = "【" + opname + "】PLC机型写入为空，EngineTypeID：" + EngineTypeID + "，EngineID：" + EngineID;
                        SendMessage.AsyncSendMessage_Notice(opname, msgInfo);
                        MisDataFun.LogRecording_OP(opname, "ERROR", "EngineTypeGetOver", msgInfo);
                        return;
                    }
                    // The lookup by EngineID overwrites the PLC's OrderForm, EngineType and
                    // EngineTypeID. PalletCode and EngineID keep the values read from the PLC.
                    MisDataFun.Moby_Select_PDC(EngineID, out OrderForm, out EngineType, out EngineTypeID);
                    MisDataFun.OpName_MIS_MOBY_FX_Insert(opname, EngineTypeID, EngineType, EngineID, PalletCode, OrderForm);
                    // MesWorkFinish is raised only after the FX insert returns; if the insert
                    // throws, the catch logs and the flag is not set.
                    MIS_BASE.Write_MesWorkFinish(opname, true);
                    MisDataFun.LogRecording_OP(opname, "INFO", "MIS", "返修下线完成！");
                }
                else
                {
                    MisDataFun.LogRecording_OP(opname, "INFO", "MIS", "PLC传递机型取消！");
                    MIS_BASE.Write_MesWorkFinish(opname, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the fixed name "Function1051" instead of the station's
                // op name.
                MisDataFun.LogRecording_OP("Function1051", "ERROR", "EngineTypeGetOver_PLC", ex.Message);
            }
        }

        private void FalseGO(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                int FalseGO = Convert.ToInt32(customeEvetnArgs.TagValue);
                if (FalseGO == 1)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Fetches the station's real-time quality data and sends it as
        /// ShowTimelyQuality_Resources. Exceptions end in the empty catch, so a failed fetch sends
        /// nothing.
        /// </summary>
        private void MesSaveNowData(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                // The converted number is discarded. The call only makes a non-numeric TagValue
                // throw, which skips the fetch and the send.
                Convert.ToInt32(customeEvetnArgs.TagValue);
                string timelyQualityData = MisDataSaveDateMesRead.Funtion.GetRealTimeQualityData(opname);
                SendMessage.AsyncSendMessage("MES|ShowTimelyQuality_Resources|" + opname + "|" + timelyQualityData);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Copies the PLC's heartbeat value into tag type 15. "true" and "false" already arrive as
        /// "1" and "0" from FunWork, so they convert; other non-numeric text throws and is
        /// swallowed.
        /// </summary>
        private void HeartBeat(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                int heartBeat = Convert.ToInt32(customeEvetnArgs.TagValue);
                MIS_BASE.Write_TagValueByTagTypeID(15, opname, heartBeat);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A value of 1 means the PLC allows saving. VIN is read from tag type 74 and the pallet
        /// code from tag type 110, and they are stored through WorkStartInsert_FX with IsOk 1. Any
        /// other value clears the MES read state for the station instead.
        /// </summary>
        private void MesRead(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                int MesRead = Convert.ToInt32(customeEvetnArgs.TagValue);
                string PartPalletCode = "";
                if (MesRead == 1)
                {
                    MisDataFun.LogRecording_OP(opname, "INFO", "MIS", "PLC允许保存数据！");
                    int IsOk = 1;
                    MIS_BASE.Read_TagValueByTagTypeID(74, opname, out string VIN);
                    MIS_BASE.Read_TagValueByTagTypeID(110, opname, out PartPalletCode);
                    string orderForm = null;
                    string engineType = null;
                    int engineTypeID = 0;
                    MisDataFun.Moby_Select_PDC(VIN, out orderForm, out engineType, out engineTypeID);
                    MisDataFun.WorkStartInsert_FX(opname, PartPalletCode, VIN, IsOk);
                    // MesReadOver and OpNameIsOk are written only after the insert returns; an
                    // exception there skips both and is logged by the catch.
                    MIS_BASE.Write_MesReadOver(opname, true);
                    MIS_BASE.Write_OpNameIsOk(opname, IsOk);
                    MisDataFun.LogRecording_OP(opname, "INFO", "MIS", "MES保存数据完成！");
                }
                else
                {
                    MIS_BASE.Write_MesReadOver(opname, false);
                    // -99 is the cleared value written to OpNameIsOk on the reset path.
                    MIS_BASE.Write_OpNameIsOk(opname, -99);
                    // The reset clears the VIN and pallet tags read above, along with the stored
                    // engine ID, type, type ID and order form. Most of these writes also appear in
                    // WorkStart's departure reset.
                    MIS_BASE.Write_TagValueByTagTypeID(74, opname, "");
                    MIS_BASE.Write_TagValueByTagTypeID(110, opname, "");
                    MIS_BASE.Write_TagValueByTagTypeID(28, opname, false);
                    MIS_BASE.Write_EngineTypeID_MES(opname, 0);
                    MIS_BASE.Write_EngineID_MES(opname, "");
                    MIS_BASE.Write_EngineType_MES(opname, "");
                    MIS_BASE.Write_OrderForm_MES(opname, "");
                    MIS_BASE.Write_MachineTime_ReadOver(opname, false);
                    MIS_BASE.Write_MesErrorType(opname, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(93, opname, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(28, opname, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(118, opname, 0);
                    MisDataFun.LogRecording_OP(opname, "INFO", "MIS", "PLC允许保存数据取消！");
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP("Function1051", "ERROR", "MesRead", ex.Message);
            }
        }

        private void MesReadOver(object e)
        {
        }

        /// <summary>
        /// Expects TagValue in the form "command|value". Value parts are separated by '&amp;' and,
        /// for repair upline, by '^'. An error is logged.
        /// </summary>
        private void WebSubmit(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                string signal = Convert.ToString(customeEvetnArgs.TagValue);
                string VIN = "";
                string[] workContent_signal = signal.Split('|');
                // Any other part count, for example "a|b|c" or a value with no '|', returns
                // silently without logging.
                if (workContent_signal.Length != 2)
                {
                    return;
                }
                string workContent = workContent_signal[0];
                string tagValue = workContent_signal[1];
                string[] tagValueParts = tagValue.Split('&');
                int tagValuePartCount = tagValueParts.Length;
                // The MesServerCode tables are set up on first use; either missing table triggers
                // the same initializer.
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                // VIN stays "" when this station has no entry in the engine-ID table.
                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(opname))
                {
                    VIN = MIS_BASE.hashtable_EngineGetOver_EngineID[opname].ToString();
                }
                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                // Fresh args carry only the value part, so fun_Barcode receives the raw barcode
                // without the command prefix.
                CustomeEvetnArgs customeEvetnArgs2 = new CustomeEvetnArgs();
                customeEvetnArgs2.OpName = opname;
                customeEvetnArgs2.TagValue = tagValue;
                switch (workContent)
                {
                    case "Barcode":
                        // A barcode is accepted only when the value holds no '&', meaning a
                        // single part.
                        if (tagValuePartCount <= 1)
                        {
                            fun_Barcode(customeEvetnArgs2);
                        }
                        break;
                    case "ConfirmOkGo":
                        // Pulses ConfirmOkGo for about one second while holding FalseGO low, then
                        // drops it. Sleep blocks this thread-pool thread for that second.
                        MIS_BASE.Write_ConfirmOkGo(opname, true);
                        MIS_BASE.Write_FalseGO(opname, false);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_ConfirmOkGo(opname, false);
                        break;
                    case "FalseGO":
                        // Mirror of the ConfirmOkGo pulse: FalseGO goes high for about one second
                        // while ConfirmOkGo is held low.
                        MIS_BASE.Write_FalseGO(opname, true);
                        MIS_BASE.Write_ConfirmOkGo(opname, false);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(opname, false);
                        break;
                    case "NgGO":
                        // NgGO performs exactly the same writes and one-second pulse as FalseGO.
                        MIS_BASE.Write_FalseGO(opname, true);
                        MIS_BASE.Write_ConfirmOkGo(opname, false);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(opname, false);
                        break;
                    case "RepairUplineMES":
                        string[] timelyInfo = tagValue.Split('^');
                        // Needs exactly five '^' parts. For example, "OP20^V1^F1^C1^3" writes
                        // engine type ID 3, VIN V1, code C1, order form F1, tag type 118 = "20"
                        // and tag type 28 = 1. A non-numeric fifth part throws and is logged by
                        // the outer catch.
                        if (timelyInfo.Length == 5)
                        {
                            string fixOperateName = timelyInfo[0];
                            string vin = timelyInfo[1];
                            string orderForm = timelyInfo[2];
                            string engineCode = timelyInfo[3];
                            int engineTypeID = Convert.ToInt32(timelyInfo[4]);
                            MIS_BASE.Write_EngineTypeID_MES(opname, engineTypeID);
                            MIS_BASE.Write_EngineID_MES(opname, vin);
                            MIS_BASE.Write_EngineType_MES(opname, engineCode);
                            MIS_BASE.Write_OrderForm_MES(opname, orderForm);
                            // Replace strips every "OP" in the name, not only a leading one.
                            MIS_BASE.Write_TagValueByTagTypeID(118, opname, fixOperateName.Replace("OP", ""));
                            MIS_BASE.Write_TagValueByTagTypeID(28, opname, 1);
                            MisDataFun.LogRecording_OP(opname, "INFO", "WEB", "MES申请返修上线！上线工位号：" + fixOperateName + "，上产产品：" + vin);
                            SendMessage.AsyncSendNotOpMessage("RepairUplinePAD", "MES|RepairUplineMES|" + opname + "|" + vin);
                        }
                        else
                        {
                            MisDataFun.LogRecording_OP(opname, "ERROR", "WEB", "MES申请返修上线信息错误！信息：" + tagValue);
                        }
                        break;
                    case "EmptyUplineMES":
                        // 999 in tag type 118 marks an empty pallet, and the same 999 is sent to
                        // the RepairUplinePAD clients.
                        MIS_BASE.Write_TagValueByTagTypeID(118, opname, 999);
                        MIS_BASE.Write_TagValueByTagTypeID(28, opname, 1);
                        MisDataFun.LogRecording_OP(opname, "INFO", "WEB", "空托盘上线成功！");
                        SendMessage.AsyncSendNotOpMessage("RepairUplinePAD", "MES|EmptyUplineMES|" + opname + "|999");
                        break;
                    case "IniSingalToWeb":
                        InitializeSignalToWeb(opname);
                        break;
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP("Function1051", "ERROR", "WebSubmit", ex.Message);
            }
        }

        /// <summary>
        /// Replays the station's current signal state to clients, typically after a client asks for
        /// it. Each flag is sent only when raised, and always as "1", so cleared flags produce no
        /// message. PlcStatus is always sent as 0 or 1, and a raised FixAllow is sent twice. Alarms
        /// are replayed last.
        /// </summary>
        private void InitializeSignalToWeb(string Opname)
        {
            MIS_BASE.GetEngineTypeFromDB(Opname, out var EngineTypeID, out var EngineCode, out var EngineID, out var PalletCode);
            // The PLC's communication state (type 63), as FunWork reports its changes.
            string PlcOnline = MIS_BASE.Read_TagValueByTagTypeID(63, Opname);
            MIS_BASE.Read_FixAllow(Opname, out var FixAllow);
            MIS_BASE.Read_FixOK(Opname, out var FixOK);
            MIS_BASE.Read_FixOver(Opname, out var FixOver);
            MIS_BASE.Read_WorkStart(Opname, out var WorkStart);
            MIS_BASE.Read_PartLoad(Opname, out var PartLoad);
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out var EngineGetOver_PLC);
            MIS_BASE.Read_QualityData_Read_CF(Opname, out var QualityData_Read_CF);
            MIS_BASE.Read_MesReadOver(Opname, out var MesReadOver);
            MIS_BASE.Read_MaterialVerifyOver(Opname, out var MaterialVerifyOver);
            MIS_BASE.Read_QualityMask(Opname, out var QualityMask);
            if (WorkStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(WorkStart)), Opname);
            }
            if (PartLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(PartLoad)), Opname);
            }
            if (EngineGetOver_PLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(EngineGetOver_PLC)), Opname);
                // A raised engine-type signal also resends message 5123 "1111", as
                // EngineTypeGetOver_PLC_Work does when a type is stored.
                SendMessageFun.SendMessage("5123", "1111", Opname);
            }
            if (FixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(FixAllow)), Opname);
            }
            if (QualityData_Read_CF)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(QualityData_Read_CF)), Opname);
            }
            if (MesReadOver)
            {
                SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(MesReadOver)), Opname);
            }
            if (MaterialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(MaterialVerifyOver)), Opname);
            }
            // QualityMask is read as a number and sent only when it equals 1.
            if (QualityMask == 1)
            {
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(Convert.ToInt32(QualityMask)), Opname);
            }
            // Uses the same test as FunWork's case 63: "true" or "1" in any letter case reports 1,
            // and anything else reports 0.
            if (PlcOnline.ToLower() != "true" && PlcOnline.ToLower() != "1")
            {
                SendMessageFun.SendInfomation("PlcStatus", "0", Opname);
            }
            else
            {
                SendMessageFun.SendInfomation("PlcStatus", "1", Opname);
            }
            if (FixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(FixAllow)), Opname);
            }
            if (FixOK)
            {
                SendMessageFun.SendInfomation("FixOK", Convert.ToString(Convert.ToInt32(FixOK)), Opname);
            }
            if (FixOver)
            {
                SendMessageFun.SendInfomation("FixOver", Convert.ToString(Convert.ToInt32(FixOver)), Opname);
            }
            InitAlarm(Opname);
        }

        /// <summary>
        /// Sends each alarm entry from MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send as an ID
        /// and detail pair, in whatever order the Hashtable enumerates them. There is no try here,
        /// so an exception such as a null table reaches WebSubmit's catch.
        /// </summary>
        private void InitAlarm(string Opname)
        {
            Hashtable hs_AlarmData = null;
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, out hs_AlarmData);
            foreach (DictionaryEntry item in hs_AlarmData)
            {
                string mesAlarmID = item.Key.ToString();
                string mesAlarmDetail = item.Value.ToString();
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(mesAlarmID, mesAlarmDetail);
            }
        }

        /// <summary>
        /// Compares the text with "1" rather than converting it. "1", or "true" as normalized by
        /// FunWork, means the workpiece has arrived and the tray start is updated. Anything else,
        /// such as "0" or "01", counts as departure and resets the station's MES flags and engine
        /// data.
        /// </summary>
        private void WorkStart(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                string WorkStart = customeEvetnArgs.TagValue.ToString();
                if (WorkStart == "1")
                {
                    string workstart = "工件到位！";
                    MisDataFun.LogRecording_OP(opname, "INFO", "MIS", workstart);
                    MisDataFun.MOBY_TrayStart_Update(opname);
                    return;
                }
                string workstartnot = "工件离开！";
                MisDataFun.LogRecording_OP(opname, "INFO", "MIS", workstartnot);
                // The departure reset lowers every handshake flag, including MesWorkFinish,
                // FalseGO, ConfirmOkGo, FixAllow and MesReadOver. It also zeroes the process and
                // bolt codes and tag types 93, 28 and 118.
                MIS_BASE.Write_EngineTypeGetOver_MES(opname, false);
                MIS_BASE.Write_MesWorkFinish(opname, false);
                MIS_BASE.Write_FalseGO(opname, false);
                MIS_BASE.Write_ConfirmOkGo(opname, false);
                MIS_BASE.Write_FixAllow(opname, false);
                MIS_BASE.Write_ProcessCode(opname, 0);
                MIS_BASE.Write_BoltCode(opname, 0);
                MIS_BASE.Write_MesReadOver(opname, false);
                MIS_BASE.Write_EngineTypeID_MES(opname, 0);
                MIS_BASE.Write_EngineID_MES(opname, "");
                MIS_BASE.Write_EngineType_MES(opname, "");
                MIS_BASE.Write_OrderForm_MES(opname, "");
                MIS_BASE.Write_MachineTime_ReadOver(opname, false);
                MIS_BASE.Write_MesErrorType(opname, 0);
                MIS_BASE.Write_TagValueByTagTypeID(93, opname, 0);
                MIS_BASE.Write_TagValueByTagTypeID(28, opname, 0);
                MIS_BASE.Write_TagValueByTagTypeID(118, opname, 0);
            }
            catch (Exception e2)
            {
                MisDataFun.LogRecording_OP("Function1051", "INFO", "WorkStart", e2.Message);
            }
        }

        /// <summary>
        /// Sends the station's QualityMask as a 0 or 1 flag, whatever signal value arrives. For
        /// example, a stored mask of 2 is sent as 0.
        /// </summary>
        private void IsOk(object e)
        {
            try
            {
                CustomeEvetnArgs customeEvetnArgs = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(customeEvetnArgs.OpName);
                // The result is discarded, but a non-numeric TagValue throws here and nothing is
                // sent.
                Convert.ToInt32(customeEvetnArgs.TagValue);
                MIS_BASE.Read_QualityMask(opname, out var QualityMask);
                if (QualityMask == 1)
                {
                    QualityMask = 1;
                }
                else
                {
                    QualityMask = 0;
                }
                string Message = "MES|QualityMask|" + opname + "|" + QualityMask;
                SendMessage.AsyncSendMessage(Message);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
