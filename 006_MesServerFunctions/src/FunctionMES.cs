/*
 * Turns pipe-delimited command strings into station actions for one station, named by OpName. The
 * sources are barcode scans, print requests, web front-end clicks and PLC tag changes. FunWork
 * splits each command and routes it by source. PLC commands carry a JSON CustomeEvetnArgs whose
 * boolean value is normalized to "0"/"1" and then routed by TagTypeCodeID. Most handlers are
 * queued on the thread pool, so FunWork returns before they run. Handlers read and write PLC tags
 * through MIS_BASE, keep records through MisDataFun, call MES web services through CallWebService,
 * and push "MES|Command|OpName|Value" messages to the front end. A piece normally goes through
 * arrival, model hand-over ending in FixAllow, data save and report-out ending in
 * MesWorkFinish/MesReadOver, and then a reset when it leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using DeviceDriver_BasicData;
using MesDataFunction;
using MesServerWork;
using MisDataFunDll;
using MisDataSaveDate;
using MisDataSaveDateMesRead;
using Newtonsoft.Json;


namespace MesServerFunctions
{
    /// <summary>
    /// Stateless dispatcher: each call gets the station name with its arguments, and all station
    /// state lives in PLC tags and the database reached through MIS_BASE and MisDataFun.
    /// </summary>
    public class FunctionMES
    {
        object lockFunWork;

        /// <summary>
        /// PLC允许继续流转后的工作
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            // Stays 0 unless MesServer_Judge_IsCanWork reports 1; only the value 1 can grant
            // FixAllow at the end of this method.
            int iWorkOK = 0;
            int iRepairStatus = 0;
            // The process list and process records are marked as having received the model before
            // the front end is told to show the station lists.
            MisDataFun.MesServer_ProcessList_EngineTypeOver(OpName);
            MisDataFun.MesServer_Process_EngineTypeOver(OpName);
            //启用铺底
            SendMessageFun.SendMessage("5123", "1111", OpName);

            //读取返修标志
            MIS_BASE.Read_RepairStatus_PLC(OpName, out iRepairStatus);
            // The repair status read from the PLC is forwarded as-is to the front end under the
            // "RepairPartStatusPLC" command.
            SendMessageFun.SendInfomation("RepairPartStatusPLC", Convert.ToString(iRepairStatus), OpName);

            //根据PDC 工程码，查看该工程是否存在
            MisDataFun.MesServer_Judge_IsCanWork(OpName, out iWorkOK);

            //托盘码为OK
            string value = "1";

            // Only stations configured with this special op read tag type 54; its value overwrites
            // the default and decides both the scan prompt here and the FixAllow decision below.
            if (MisDataFun.GetSpecialOpExist(OpName, "到站扫托盘码"))
            {

                // Any value other than the exact string "1" counts as an unverified pallet,
                // including "0", "true" and an empty string.
                MIS_BASE.Read_TagValueByTagTypeID(54, OpName, out value);
                if (value != "1")
                {
                    //模组打印工位 
                    if (MisDataFun.GetSpecialOpExist(OpName, "模组码打印工位"))
                    {
                        // The print is issued only when the pallet is not yet verified and the
                        // station is also a module-code print station, so a verified pallet skips
                        // reprinting.
                        PrinterCommandCenter.PrintToPrinter(OpName, EngineID);
                    }

                    // This prompt is followed by a second pallet notice from the else-branch
                    // below, because the same value also blocks FixAllow.
                    SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描二维码进行托盘校验！", "条码扫描");

                }
            }
            if (MisDataFun.GetSpecialOpExist(OpName, "客户标签验证工位"))
            {

                //客户标签生成
                string sValue = MisDataFun.GetMesClientTagValue(OpName, EngineID, EngineTypeID);
                // Values longer than 40 characters are split at 38, for example a 45-character
                // value sends 38 characters to tag type 116 and the last 7 to 117. Values of 39 or
                // 40 characters go whole into 116, and 117 is left untouched.
                if (sValue.Length > 40)
                {
                    MIS_BASE.Write_TagValueByTagTypeID(116, OpName, sValue.Substring(0, 38));
                    MIS_BASE.Write_TagValueByTagTypeID(117, OpName, sValue.Substring(38));
                }
                else
                    MIS_BASE.Write_TagValueByTagTypeID(116, OpName, sValue);
            }
            if (MisDataFun.GetSpecialOpExist(OpName, "模组码校验工位"))
            {

                //模组码生成
                DataTable dt = MisDataFun.GetMesModelPrintData(OpName, EngineID);
                // Only the first row is used. With no rows the three tags keep whatever the
                // previous piece left, unless WorkStart has cleared 116 and 117 when that piece
                // left.
                if (dt.Rows.Count > 0)
                {
                    string sLeftTop = dt.Rows[0]["LeftTop"].ToString();//左上编码
                    string sRightTop = dt.Rows[0]["RightTop"].ToString();//右上编号
                    string sLeftBottom = dt.Rows[0]["LeftBottom"].ToString();//左下编码

                    // Left-bottom goes to tag type 117 and right-top to 121, so the order of the
                    // columns differs from the order of the tag numbers.
                    MIS_BASE.Write_TagValueByTagTypeID(116, OpName, sLeftTop);
                    MIS_BASE.Write_TagValueByTagTypeID(117, OpName, sLeftBottom);
                    MIS_BASE.Write_TagValueByTagTypeID(121, OpName, sRightTop);
                }
            }

            // Both conditions must hold to release the fixture. For example iWorkOK 1 with pallet
            // value "0" falls into the else-branch and only sends a notice, so the PLC keeps
            // waiting.
            if (iWorkOK == 1 && value == "1")
            {
                //允许开机
                MIS_BASE.Write_FixAllow(OpName, true);

            }
            else
            {
                // The material prompt is the default; when the pallet check also failed, the
                // pallet message replaces it, so one notice is sent even if both conditions
                // failed.
                string sCode = "请扫描物料!";
                if (value != "1")
                    sCode = "请扫码进行托盘比对！";
                SendMessageFun.AsyncSendMessage_Notice(OpName, sCode, "misServer");
                // The same text is logged with the "barcode" category, so a blocked station leaves
                // a trace in the operation log.
                MisDataFun.LogRecording_OP(OpName, "INFO", "barcode", sCode);
            }
        }

        /// <summary>
        /// PLC允许继续流转后的工作
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            // Reached from the web "twoWork" command with no tag value. Unlike
            // EngineTypeGetOver_PLC it does not run EngineTypeVerify, NotAllowWorkVerify or the
            // miFindCustomAndSfcData call before inserting the record and releasing the fixture.
            MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
            // Tag type 34 is written false at the start and set back to true only on the
            // empty-model early return below, so a successful pass leaves it false.
            MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);


            int iEngineTypeID = 0;
            string sEngineType = "";
            string sEngineID = "";
            int iPartPallet_Code = 0;
            string sOrderForm = "";
            MIS_BASE.GetEngineTypeFromPLC(OpName, out iEngineTypeID, out sEngineType, out sEngineID, out iPartPallet_Code, out sOrderForm);
            // A non-positive type ID or an empty engine ID means the PLC has not written a model.
            // The method restores tag 34, notifies and logs, and stops before any database write.
            if (iEngineTypeID <= 0 || sEngineID == "")
            {
                MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);
                string text = "【" + OpName + "】PLC机型写入为空，EngineTypeID：" + iEngineTypeID + "，EngineID：" + sEngineID;
                SendMessage.AsyncSendMessage_Notice(OpName, text);
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", text);
                return;
            }
            //取机型
            MisDataFun.Moby_Select_PDC(sEngineID, out sOrderForm, out sEngineType, out iEngineTypeID);
            // The type, type ID and order values from the PLC were just overwritten by
            // Moby_Select_PDC, looked up by engine ID. The inserted record therefore carries
            // database values, and only the pallet code still comes from the PLC.
            MisDataFun.OpName_MIS_MOBY_Insert(OpName, iEngineTypeID, sEngineType, sEngineID, iPartPallet_Code, sOrderForm, 0, 0, "");
            // Continues into the shared release logic with the same database-derived values that
            // were just inserted.
            EngineTypeGetOver_PLC_Work(OpName, iEngineTypeID, sEngineType, sEngineID, iPartPallet_Code, sOrderForm);
        }

        /// <summary>
        /// PLC取消继续流转后的工作
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {

            //开始工作
            MIS_BASE.Write_MesWorkFinish(OpName, true);
        }


        /// <summary>
        /// 工序存在后的工作
        /// </summary>
        /// <param name="e"></param>
        private void IsNeedRepaire_OK(string OpName)
        {
        }



        //向消息系统发送消息
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            // Pairs each code character with the character of Value at the same index. For example
            // "5123" with "1111" sends ShowMoby, ProcessList, MaterialList and PicShow, each with
            // "1". Value must be at least as long as MessageNums, or indexing Value throws.
            for (int i = 0; i < MessageNums.Length; i++)
            {
                // Goes to the char overload, whose return value is discarded here.
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }
        /// <summary>
        /// Maps one code character to a front-end command and returns the send result.
        /// </summary>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            string Str = "";
            string Result = "";
            // '8' and any character not listed send nothing and return an empty string. '4' sends,
            // but its result is not stored, so it also returns an empty string.
            switch (Num)
            {
                case '1': Str = "MES|ProcessList|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送工序列表
                case '2': Str = "MES|MaterialList|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送物料列表
                case '3': Str = "MES|PicShow|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送图片显示
                case '4': Str = "MES|OrderFormList|" + OpName + "|" + Value; AsyncSendMessage(Str); break; //发送订单列表
                case '5': Str = "MES|ShowMoby|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送工序停泊位
                case '6': Str = "MES|MaterialCheckPosition|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送检测符合位
                case '7': Str = "MES|WorkStart|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送开始工作
                case '8': //发送工作结束
                    break;
                case '9': Str = "MES|ConfirmOkGo|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送确认合格放行
                case 'a': Str = "MES|FixAllow|" + OpName + "|" + Value; Result = AsyncSendMessage(Str); break; //发送准许开始工作
            }
            return Result;
        }

        private string SendInfomation(string Command, string Value, string OpName)
        {
            // Builds the same four-field "MES|Command|OpName|Value" layout that the char overload
            // uses, but with a free command name.
            string Str = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(Str);
        }

        private void SendActuallyCount(string OpName, int tagValue)
        {
            // A message is sent only for tag value 0, and it reports both counts as zero, giving
            // the value "0&0".
            if (tagValue == 0)
            {
                try
                {

                    int OkCountNow = 0;
                    int NgCountNow = 0;

                    string Str = "MES|ActuallyCount|" + OpName + "|" + OkCountNow.ToString() + "&" + NgCountNow.ToString();
                    AsyncSendMessage(Str);
                }
                catch (Exception ex)
                {

                }

            }
        }



        /// <summary>
        /// Expects recData to split into at least four fields: source, type, station and value.
        /// FunWork has no try block, so a shorter list throws back to the caller.
        /// </summary>
        public void FunWork(string recData)
        {

            List<string> list = MisDataFun.GetCmdStringList(recData);
            string CommandSource = list[0];
            string CommandType = list[1];
            string OpName = list[2];
            string TagValue = list[3];

            // Starts empty; the BarCode and WEB branches fill it from the split fields, and the
            // PLC branch replaces it completely.
            CustomeEvetnArgs e = new CustomeEvetnArgs();




            switch (CommandSource)
            {
                // The scan is handled on a pool thread, and the raw scanned text becomes TagValue.
                case "BarCode":
                    {
                        e.OpName = OpName;
                        e.TagValue = TagValue;
                        fun_Barcode(e);
                        break;
                    }
                case "PrintCode":
                    {
                        // Printing runs synchronously on the calling thread, unlike the queued
                        // handlers.
                        PrinterCommandCenter.PrintToPrinter(OpName, TagValue);
                        break;
                    }

                case "WEB":
                    e.OpName = OpName;
                    // The command type and value are rejoined with '|' because WebSubmit splits on
                    // '|' and needs exactly two parts. A value that itself contains '|' is
                    // therefore dropped by WebSubmit.
                    e.TagValue = CommandType + "|" + TagValue;
                    fun_WebSubmit(e);
                    break;
                case "PLC":
                    {
                        // Replaces e completely with the JSON payload, so handlers take OpName
                        // from the JSON, while the "63" branch below uses OpName from the split
                        // command.
                        e = JsonConvert.DeserializeObject<CustomeEvetnArgs>(TagValue);

                        string TagID = e.TagID.ToString();
                        string PLCValue = "";



                        // Makes boolean tags compare like integers in the handlers. "True" becomes
                        // "1" and "FALSE" becomes "0", and any other text, such as "3", passes
                        // through unchanged.
                        switch (e.TagValue.ToString().ToLower())
                        {
                            case "false":
                                PLCValue = "0";
                                break;
                            case "true":
                                PLCValue = "1";
                                break;
                            default:
                                PLCValue = e.TagValue.ToString();
                                break;

                        }
                        e.TagValue = PLCValue;


                        // Routes by tag type code. Codes not listed fall through without any
                        // action.
                        switch (e.TagTypeCodeID.ToString())
                        {
                            case "2": //工件到位
                                {
                                    fun_WorkStart(e);
                                    break;
                                }

                            case "19": //MES允许读取数据
                                fun_MesRead(e);
                                break;
                            case "20": //MES读取结束
                                fun_MesReadOver(e);
                                break;
                            case "44": //PLC允许机型带入
                                fun_EngineTypeGetOverPLC(e);
                                break;
                            case "51"://确认合格放行
                                fun_ConfirmOkGo(e);
                                break;
                            case "8"://不合格放行
                                fun_FalseGo(e);
                                break;
                            case "21":
                                fun_IsOk(e);
                                break;
                            case "65":
                                fun_MesSaveNowData(e);
                                break;
                            case "14":
                                //MIS心跳
                                fun_HeartBeatMIS(e);
                                break;
                            case "63": //PLC通讯状态
                                {
                                    string sPlcStatus = "";
                                    // Reads the communication tag directly instead of using the
                                    // event value. Either "true" or "1", in any case, reports
                                    // status 1, and anything else reports 0.
                                    MIS_BASE.Read_TagValueByTagTypeID(63, OpName, out sPlcStatus);
                                    if (sPlcStatus.ToLower() != "true" && sPlcStatus.ToLower() != "1")
                                    {
                                        SendMessageFun.SendInfomation("PlcStatus", "0", OpName);
                                    }
                                    else
                                        SendMessageFun.SendInfomation("PlcStatus", "1", OpName);

                                    break;
                                }
                            case "61": //重置报警
                                {
                                      // Resets the station error type to 0 synchronously, inside
                                      // FunWork.
                                      MIS_BASE.Write_MesErrorType(OpName, 0);

                                    break;
                                }

                        }
                        // Leaves the outer switch after the PLC sub-dispatch.
                        break;


                    }
                default:
                    break;

            }

        }


        //以下为MONO工作
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            // Each fun_ method only queues its handler and returns. Queued items for the same
            // station have no ordering guarantee, so a later tag change can run before an earlier
            // one finishes.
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
        /// 启动异步消息发送
        /// </summary>
        /// <param name="Message"></param>
        private string AsyncSendMessage(string Message)
        {
            // Every shorter send helper in this class ends here and returns the result of
            // MIS_SendMessage.asyncSendMessage.
            return MIS_SendMessage.asyncSendMessage(Message);
        }

        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            // The message always carries the value "1"; the notice text passed in is not part of
            // it.
            string Message = "MES|Notice|" + opname + "|1";
            MIS_SendMessage.asyncSendMessage(Message);
        }

        /// <summary>
        /// 启动异步消息发送
        /// </summary>
        /// <param name="Message"></param>
        private void asyncSendMessageToMark(string Message)
        {
            string SendString = Message;
        }

        private void asyncSendMessageLED(string OpName)
        {
            string SendString = "MIS" + "|" + OpName + "|" + 0 + "|" + 1;
        }





        public void Barcode(Object e)
        {
            // 从参数中恢复  
            CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
            //标签采集编号


            string OpName = Convert.ToString(eventArgs.OpName);
            // The scanned text is compared against the pallet in ScanPalletCode; the model itself
            // comes from the PLC and the database, not from the scan.
            string sBarcode = Convert.ToString(eventArgs.TagValue);

            try
            {
                int NewEngineTypeID = 0;
                string NewEngineType = "";
                string NewEngineID = "";
                int NewPartPallet_Code = 0;
                string NewOrderForm = "";

                // Reads the model the PLC currently holds; the scan does not carry model data.
                MIS_BASE.GetEngineTypeFromPLC(OpName, out NewEngineTypeID, out NewEngineType, out NewEngineID, out NewPartPallet_Code, out NewOrderForm);

                // Receives the database type code, which is not used further. NewEngineTypeID
                // keeps the PLC value while the type name and order come from the database.
                int iEngineTypeCode = 0;

                //去USOM中取机型信息
                MisDataFun.Moby_Select_PDC(NewEngineID, out NewOrderForm, out NewEngineType, out iEngineTypeCode);



                // Stops without further action when the MES check for this engine fails; any
                // operator message is left to that method.
                if (!MisDataBaseFun.CheckMesApiIsOk(OpName, NewEngineID, "miFindCustomAndSfcData"))
                    return;

                // A result of 2 stops processing here. Any other result goes on to record the
                // model and run the release logic.
                int iValue = MisDataBaseFun.ScanPalletCode(OpName, sBarcode, NewEngineID);

                if (iValue == 2)
                    return;
                // The record is inserted before the release logic, which reads station data in the
                // database by OpName.
                MisDataFun.OpName_MIS_MOBY_Insert(OpName, NewEngineTypeID, NewEngineType, NewEngineID, NewPartPallet_Code, NewOrderForm, 0, 0, "");

                //处发下一步工作
                EngineTypeGetOver_PLC_Work(OpName, NewEngineTypeID, NewEngineType, NewEngineID, NewPartPallet_Code, NewOrderForm);
            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast or a failed PLC read, is logged under the
                // station with the "Barcode" category and ends the scan handling.
                MisDataFun.LogRecording_OP(OpName, "ERROR", "Barcode", ex.Message);
            }
        }

        private void ConfirmOkGo(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号


                string OpName = Convert.ToString(eventArgs.OpName);
                int TagValue = Convert.ToInt32(eventArgs.TagValue);
                if (TagValue == 1)
                {
                }
            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Handles PLC tag type 44. The value 1 starts the model hand-over and any other number
        /// cancels it.
        /// </summary>
        private void EngineTypeGetOver_PLC(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号      
                string OpName = Convert.ToString(eventArgs.OpName);
                // Values were normalized to "0"/"1" in FunWork. A non-numeric value throws here
                // and is logged by the catch below.
                int TagValue = Convert.ToInt32(eventArgs.TagValue);

                if (TagValue == 1)
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
                    // Tag type 34 is cleared at the start of the hand-over, the same as in
                    // EngineTypeGetOver_PLC_Work_two.
                    MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);


                    int iEngineTypeID = 0;
                    string sEngineType = "";
                    string sEngineID = "";
                    int iPartPallet_Code = 0;
                    string sOrderForm = "";
                    MIS_BASE.GetEngineTypeFromPLC(OpName, out iEngineTypeID, out sEngineType, out sEngineID, out iPartPallet_Code, out sOrderForm);
                    //取机型
                    int iEngineTypeCode = 0;

                    // The type name and order come from the database, but the type code output is
                    // discarded. The verification below and the inserted record use the PLC type
                    // ID.
                    MisDataFun.Moby_Select_PDC(sEngineID, out sOrderForm, out sEngineType, out iEngineTypeCode);

                    //上送当前工序
                    SendMessageFun.SendMessage("5", "1", OpName);

                    // Each failed check returns silently from here; any message to the operator is
                    // produced inside the verify method.
                    if (!MisDataBaseFun.EngineTypeVerify(OpName, sEngineID, iEngineTypeID))
                        return;

                    if (!MisDataBaseFun.NotAllowWorkVerify(OpName, sEngineID))
                        return;


                    string sCode = "";
                    string sMessage = "";
                    // A MES code "0" means the piece is accepted at this station. Any other code
                    // leaves the fixture locked and only logs the code and message.
                    CallWebService.Call_miFindCustomAndSfcData(OpName, sEngineID, out sCode, out sMessage);

                    if (sCode == "0")
                    {

                        // The record is written only after MES accepted the piece, so a rejected
                        // piece leaves no station record from this path.
                        MisDataFun.OpName_MIS_MOBY_Insert(OpName, iEngineTypeID, sEngineType, sEngineID, iPartPallet_Code, sOrderForm, 0, 0, "");

                        //处发下一步工作
                        EngineTypeGetOver_PLC_Work(OpName, iEngineTypeID, sEngineType, sEngineID, iPartPallet_Code, sOrderForm);
                    }
                    else
                    {
                        // Code and message are kept in the log so that a failed entry can be
                        // traced to the MES reply.
                        string MESSAGE = "进站失败：" + sEngineID + "，code：" + sCode + "，message：" + sMessage;
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", MESSAGE);
                    }
                }
                else
                {

                    // On cancel, FixAllow and NotAllowWork are cleared, which withdraws any
                    // earlier release from this station.
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型取消！");
                    MIS_BASE.Write_FixAllow(OpName, false);
                    MIS_BASE.Write_NotAllowWork(OpName, false);
                }

            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "EngineTypeGetOver_PLC", ex.Message);
            }
        }

        private void FalseGO(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号


                string OpName = Convert.ToString(eventArgs.OpName);
                int TagValue = Convert.ToInt32(eventArgs.TagValue);
                if (TagValue == 1)
                {
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void MesSaveNowData(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号


                string OpName = Convert.ToString(eventArgs.OpName);
                // The value is parsed but not used further. A non-numeric value ends in the empty
                // catch before any message is sent.
                int TagValue = Convert.ToInt32(eventArgs.TagValue);


                // The quality JSON is forwarded unchanged as the value field of the message.
                string qualityJson = MisDataSaveDateMesRead.Funtion.GetRealTimeQualityData(OpName);
                SendMessage.AsyncSendMessage("MES|ShowTimelyQuality_Resources|" + OpName + "|" + qualityJson);//发送消息
            }
            catch (Exception ex)
            {

            }
        }

        private void HeartBeat(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号


                string OpName = Convert.ToString(eventArgs.OpName);
                // Echoes the PLC heartbeat value back into tag type 15, so the two tags hold the
                // same number after each beat.
                int TagValue = Convert.ToInt32(eventArgs.TagValue);
                MIS_BASE.Write_TagValueByTagTypeID(15, OpName, TagValue);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Handles PLC tag type 19. The value 1 saves data and reports the piece out to MES, and
        /// any other number withdraws all completion signals.
        /// </summary>
        private void MesRead(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号
                string OpName = Convert.ToString(eventArgs.OpName);
                int TagValue = Convert.ToInt32(eventArgs.TagValue);
                if (TagValue == 1)
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC允许保存数据！");
                    int iMask = 0;
                    // The quality mask is read first and drives every record and report below. A
                    // mask of 1 is treated as a good piece by the manual-PC check further down.
                    MIS_BASE.Read_QualityMask(OpName, out iMask);
                    int iEngineTypeID = 0;
                    string sEngineType = "";
                    string sEngineID = "";
                    int iPartPallet_Code = 0;
                    string sOrderForm = "";
                    MIS_BASE.GetEngineTypeFromPLC(OpName, out iEngineTypeID, out sEngineType, out sEngineID, out iPartPallet_Code, out sOrderForm);

                    string sCode = "";
                    string sMessage = "";

                    //PACK自动入箱工位
                    if (MisDataFun.GetSpecialOpExist(OpName, "自动入箱工位"))
                    {
                        // At box-packing stations the module code from tag type 203 is assembled
                        // into the pack in MES before anything else is saved. A failure there
                        // stops the whole save.
                        string sModule = MIS_BASE.Read_TagValueByTagTypeID(203, OpName);

                        CallWebService.Call_miAssmebleAndCollectDataForSfc(OpName, sEngineID, sModule, "", out sCode, out sMessage);
                        if (sCode != "0")
                        {
                            MisDataFun.LogRecording_OP(OpName, "ERROR", "MIS", "PACK装配模组失败！message: " + sMessage);
                            return;
                        }
                        //模组完成
                        MisDataFun.WorkPlan_TurnLine(sEngineID, sModule, 1);

                    }





                    //取机型
                    int iEngineTypeCode = 0;
                    // The order and type name are refreshed from the database for the engine ID
                    // read above, and the type code output is not used.
                    MisDataFun.Moby_Select_PDC(sEngineID, out sOrderForm, out sEngineType, out iEngineTypeCode);

                    //MES保存机型结束
                    MisDataSaveDateMesRead.Funtion.MesRead(OpName, TagValue.ToString(), eventArgs.TagID.ToString(), false);  //保存所有数据               
                    //工作开始插入一条新纪录
                    MisDataFun.WorkStartInsert(OpName, iMask);

                    //首件数据保存
                    if (MIS_BASE.Read_TagValueByTagTypeID(62, OpName) == "1")
                        MisDataFun.Save_FristWorkData(OpName, sEngineID);

                    //物料保存
                    MisDataFun.Material_Insert(OpName, iMask);


                    DataTable dt = null;

                   // Parameter rows decide the report style: one or more rows send collected data
                   // with the report, and zero rows only complete the unit in MES.
                   MisDataFun.GetPartQualityGroupParams(OpName, sEngineID, out dt);


                    // Both branches set sCode and sMessage, so the result check below covers
                    // either call.
                    if (dt.Rows.Count > 0)
                    {
                        CallWebService.Call_dataCollectForSfcEx(OpName, sEngineID, dt, iMask, out sCode, out sMessage);
                    }
                    else
                    {
                        CallWebService.Call_sfcComplete(OpName, sEngineID, iMask, out sCode, out sMessage);
                    }



                    //运作配置出站
                    if (sCode == "0")
                    {
                        //PLC写入结束
                        MIS_BASE.Write_OpNameIsOk(OpName, iMask);
                    }
                    //已存在则更新【13921】
                    else if (sCode == "13921")
                    {
                        // For this code the mask is forced to 2 and written to the PLC and the
                        // record. As 2 is not 1, a manual-PC station then waits for operator
                        // confirmation below.
                        iMask = 2;
                        MIS_BASE.Write_OpNameIsOk(OpName, iMask);
                        MisDataFun.WorkStartInsert(OpName, iMask);


                    }
                    else
                    {
                        string MESSAGE = "出站失败：" + sEngineID + "，code：" + sCode + "，message：" + sMessage;
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", MESSAGE);
                        // Any other code returns without writing MesWorkFinish or MesReadOver, so
                        // the PLC stays waiting and only the log shows the failure.
                        return;
                    }




                    //当出站后再更新工作开始，防止出站前质量读取工作开始读取结果为false；
                    MisDataFun.WorkStartInsert(OpName, iMask);



                    //当产品不合格，且不为人工PC时，不允许放行
                    if (iMask != 1 && MisDataFun.GetSpecialOpExist(OpName, "人工PC工位"))
                    {
                        // The front end opens the confirmation box, and the PLC handshake is
                        // finished later by the web "OpWorkFalseGoByWeb" command once the PLC
                        // shows FalseGo and MesRead.
                        SendInfomation("showOpWorkFalseGoBox", "1", OpName);
                        MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", sEngineID + " 产品不合格 待人工确认后不合格放行！");
                        return;
                    }

                    //MES工作完成
                    MIS_BASE.Write_MesWorkFinish(OpName, true);

                    //MES读取结束
                    MIS_BASE.Write_MesReadOver(OpName, true);

                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES保存数据完成！");
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES工作完成！");

                }
                else
                {
                    //MES读取结束
                    MIS_BASE.Write_MesReadOver(OpName, false);

                    //MES工作完成
                    MIS_BASE.Write_MesWorkFinish(OpName, false);

                    // -99 is written as the quality result when the PLC withdraws its save
                    // request, after both completion flags were cleared.
                    MIS_BASE.Write_OpNameIsOk(OpName, -99);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC允许保存数据取消！");

                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged under the station with the "MesRead" category; the
                // handshake flags keep whatever was last written.
                MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "MesRead", ex.Message);
            }
        }

        private void MesReadOver(Object e)
        {
        }

        /// <summary>
        /// Handles web commands in the form "Type|Value", where Value may hold '&amp;'-separated
        /// parts; their count is checked by some commands.
        /// </summary>
        private void WebSubmit(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs tag = (CustomeEvetnArgs)e;
                //标签采集编号


                string OpName = Convert.ToString(tag.OpName);
                string tagValue = Convert.ToString(tag.TagValue);
                string EngineID = "";
                string[] arr = tagValue.Split('|');
                // Exactly one '|' is accepted. A missing type or extra separators end the command
                // silently.
                if (arr.Length != 2)
                    return;

                string commandType = arr[0];
                string commandValue = arr[1];

                string[] valueArr = commandValue.Split('&');
                int valueCount = valueArr.Length;

                // Both lookup tables are filled by the same init call, so whichever one is checked
                // first loads both when they are missing.
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    EngineID = MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }



                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }




                // A fresh argument object carries only the value part, so handlers reached from
                // here see no TagID or TagTypeCodeID.
                CustomeEvetnArgs commandArgs = new CustomeEvetnArgs();
                commandArgs.OpName = OpName;
                commandArgs.TagValue = commandValue;

                switch (commandType)
                {
                    //条码
                    case "Barcode":
                        // A barcode containing '&' splits into several parts and is rejected
                        // without a message.
                        if (valueCount > 1)
                            return;
                        fun_Barcode(commandArgs);

                        break;


                    //合格继续流转
                    case "ConfirmOkGo":
                        {
                            // Pulses the signal: OK-go is raised and false-go cleared, held for
                            // one second, then dropped. This blocks the pool thread for that
                            // second.
                            MIS_BASE.Write_ConfirmOkGo(OpName, true);
                            MIS_BASE.Write_FalseGO(OpName, false);
                            Thread.Sleep(1000);
                            MIS_BASE.Write_ConfirmOkGo(OpName, false);
                            break;
                        }
                    //不合格放行
                    case "FalseGO":
                        {
                            MIS_BASE.Write_FalseGO(OpName, true);
                            MIS_BASE.Write_ConfirmOkGo(OpName, false);
                            Thread.Sleep(1000);
                            MIS_BASE.Write_FalseGO(OpName, false);
                            break;
                        }
                    //NG放行
                    case "NgGO":
                        {
                            // Writes the same pulse as "FalseGO", so both commands reach the PLC
                            // identically.
                            MIS_BASE.Write_FalseGO(OpName, true);
                            MIS_BASE.Write_ConfirmOkGo(OpName, false);
                            Thread.Sleep(1000);
                            MIS_BASE.Write_FalseGO(OpName, false);
                            break;
                        }
                    //允许开工Http
                    case "FixAllow":
                        {
                            break;
                        }
                    //返修机上送MES
                    case "RepairUplineMES":
                        {
                            MIS_BASE.Write_RepairUpline_MES(OpName, true);
                            break;
                        }
                    //正常值
                    case "Normal":
                        {
                            // Normal and UnNormal are always written as an opposite pair, so only
                            // one of them is 1 after either command.
                            MIS_BASE.Write_Normal(OpName, 1);
                            MIS_BASE.Write_UnNormal(OpName, 0);
                            break;
                        }
                    //不正常值
                    case "UnNormal":
                        {
                            MIS_BASE.Write_Normal(OpName, 0);
                            MIS_BASE.Write_UnNormal(OpName, 1);
                            break;
                        }
                    //复位链条
                    case "ResetDevice":
                        {
                            // A one-second reset pulse, built the same way as the go pulses.
                            MIS_BASE.Write_ResetDevice(OpName, true);
                            Thread.Sleep(1000);
                            MIS_BASE.Write_ResetDevice(OpName, false);
                            break;
                        }
                    case "IsNeedRepaire":
                        {
                            // A value of 1 marks the pallet for repair with pallet info 3, and 0
                            // releases the piece by finishing MES work. Other numbers do nothing,
                            // and non-numeric text throws into the catch.
                            if (Convert.ToInt32(commandValue) == 1)
                            {

                                MIS_BASE.Write_PalletInfo(OpName, 3);
                                MIS_BASE.Write_UpdatePalletOK(OpName, true);
                                IsNeedRepaire_OK(OpName);
                            }
                            else if (Convert.ToInt32(commandValue) == 0)
                            {
                                MIS_BASE.Write_MesWorkFinish(OpName, true);
                            }
                            break;
                        }
                    case "PalletGO":
                        {
                            if (Convert.ToInt32(commandValue) == 1)
                            {
                                MIS_BASE.Write_MesWorkFinish(OpName, true);
                            }
                            break;
                        }
                    case "ContinueMatch":
                        {
                            // Reuses the PLC model hand-over handler with the web value as tag
                            // value. "1" runs the full hand-over, and any other number cancels it
                            // and clears FixAllow.
                            fun_EngineTypeGetOverPLC(commandArgs);
                            break;
                        }
                    case "IniSingalToWeb":
                        {
                            // Runs synchronously on this pool thread, replaying the current PLC
                            // state to the front end.
                            InitializeSignalToWeb(OpName);
                            break;
                        }
                    //检查工作完成
                    case "checkWorkOver":
                        {
                            break;
                        }
                    //重新申请补料
                    case "againPartLoad":
                        {
                            bool WorkStart = false;
                            // Re-requests loading only while the piece-present signal is set;
                            // otherwise the operator gets a notice and no tag is written.
                            MIS_BASE.Read_WorkStart(OpName, out WorkStart);
                            if (WorkStart)
                            {
                                MIS_BASE.Write_TagValueByTagTypeID(35, OpName, 1);
                                String notice1 = "【" + OpName + "】重新申请上线完成！";
                                SendMessage.AsyncSendMessage_Notice(OpName, notice1);
                            }
                            else
                            {
                                String notice1 = "【" + OpName + "】当前无工件到位信号，请确认是否存在工件！";
                                SendMessage.AsyncSendMessage_Notice(OpName, notice1);
                            }

                            break;
                        }
                    //跳过工件
                    case "skipWork":
                        {
                            bool WorkStart = false;
                            MIS_BASE.Read_WorkStart(OpName, out WorkStart);
                            if (WorkStart)
                            {


                                // Skipping writes the whole set of hand-over, release and
                                // completion signals at once, so the PLC can move the piece on
                                // without any MES exchange.
                                MIS_BASE.Write_EngineTypeGetOver_MES(OpName, true);
                                MIS_BASE.Write_FixAllow(OpName, true);
                                MIS_BASE.Write_TagValueByTagTypeID(30, OpName, 1);

                                MIS_BASE.Write_MesReadOver(OpName, true);
                                MIS_BASE.Write_MesWorkFinish(OpName, true);

                                string notice1 = "【" + OpName + "】跳过交互完成！";
                                SendMessage.AsyncSendMessage_Notice(OpName, notice1);
                            }
                            else
                            {
                                String notice1 = "【" + OpName + "】当前无工件到位信号，请确认是否存在工件！";
                                SendMessage.AsyncSendMessage_Notice(OpName, notice1);
                            }

                            break;
                        }
                    //二次工作（在工件到位前触发）
                    case "twoWorkSkip":
                        {
                            // Only finishes MES work, without reading the model or touching any
                            // record.
                            EngineTypeGetOver_PLC_Work_Skip(OpName);
                            break;
                        }
                    case "twoWork":
                        {
                            //读取信号

                            EngineTypeGetOver_PLC_Work_two(OpName);
                            break;
                        }
                    case "PrintCode":
                        {
                            PrinterCommandCenter.PrintToPrinter(OpName, commandValue);
                            break;
                        }
                    case "OpWorkFalseGoByWeb"://人工确认不合格放行
                        {
                            bool B_FalseGo = false;
                            // Both flags must be read true, which matches the state MesRead leaves
                            // behind when it opens the confirmation box for a bad piece.
                            MIS_BASE.Read_FalseGo(OpName, ref B_FalseGo);

                            bool B_MesRead = false;
                            MIS_BASE.Read_MesRead(OpName, ref B_MesRead);
                            if (B_FalseGo && B_MesRead)
                            {
                                MIS_BASE.Write_MesWorkFinish(OpName, true);
                                MIS_BASE.Write_MesReadOver(OpName, true);
                                MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "人工确认不合格放行成功！");
                            }

                            break;
                        }
                    default:
                        break;

                }
            }
            catch (Exception ex)
            {

            }


        }


        /// <summary>
        /// Replays the station's PLC signals to the front end, for example after a page reload, so
        /// its display matches the PLC.
        /// </summary>
        private void InitializeSignalToWeb(string Opname)
        {
            int iEngineTypeID = 0;
            string sEngineType = "";
            string sEngineID = "";
            int iPartPallet_Code = 0;
            MIS_BASE.GetEngineTypeFromDB(Opname, out iEngineTypeID, out sEngineType, out sEngineID, out iPartPallet_Code);

            bool Value_FixAllow;
            bool Value_FixOk;
            bool Value_FixOver;
            bool Value_WorkStart;
            bool Value_PartLoad;
            bool Value_EngineGetOver_PLC;
            bool Value_QualityData_Read_CF;
            bool Value_MesReadOver;
            bool Value_MaterialVerifyOver;
            int Value_QualityMask = 0;
            MIS_BASE.Read_FixAllow(Opname, out Value_FixAllow);
            MIS_BASE.Read_FixOK(Opname, out Value_FixOk);
            MIS_BASE.Read_FixOver(Opname, out Value_FixOver);
            MIS_BASE.Read_WorkStart(Opname, out Value_WorkStart);
            MIS_BASE.Read_PartLoad(Opname, out Value_PartLoad);
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out Value_EngineGetOver_PLC);
            MIS_BASE.Read_QualityData_Read_CF(Opname, out Value_QualityData_Read_CF);
            MIS_BASE.Read_MesReadOver(Opname, out Value_MesReadOver);
            MIS_BASE.Read_MaterialVerifyOver(Opname, out Value_MaterialVerifyOver);
            MIS_BASE.Read_QualityMask(Opname, out Value_QualityMask);
            bool falsego = false;
            MIS_BASE.Read_FalseGo(Opname, ref falsego);

            // Only flags that are true are sent, so the front end gets no message for false flags
            // and keeps its own default for them.
            if (Value_WorkStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(Value_WorkStart)), Opname);
            }
            if (Value_PartLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(Value_PartLoad)), Opname);
            }
            if (Value_EngineGetOver_PLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(Value_EngineGetOver_PLC)), Opname);
                // Like the PLC hand-over path, a station with the model loaded also gets its
                // process, material and picture lists re-sent.
                SendMessageFun.SendMessage("5123", "1111", Opname);
            }
            if (Value_FixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(Value_FixAllow)), Opname);
            }
            if (Value_QualityData_Read_CF)
            {
                // A station waiting in the data-save state also reopens the manual false-go box
                // when FalseGo is set at a manual-PC station, matching what MesRead shows.
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(Value_QualityData_Read_CF)), Opname);

                //检查falsego状态
                if (falsego && MisDataFun.GetSpecialOpExist(Opname, "人工PC工位"))
                    SendInfomation("showOpWorkFalseGoBox", "1", Opname);
            }
            if (Value_MesReadOver)
            {
                SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(Value_MesReadOver)), Opname);
            }

            if (Value_MaterialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(Value_MaterialVerifyOver)), Opname);
            }

            // The quality mask is sent only when it equals 1; any other value is not replayed.
            if (Value_QualityMask == 1)
            {
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(Convert.ToInt32(Value_QualityMask)), Opname);
            }

            string tagValue = MIS_BASE.Read_TagValueByTagTypeID(63, Opname);
            // The same text test as the "63" branch in FunWork: "true" or "1", in any case, means
            // connected.
            if (tagValue.ToLower() != "true" && tagValue.ToLower() != "1")
            {
                SendMessageFun.SendInfomation("PlcStatus", "0", Opname);
            }
            else
                SendMessageFun.SendInfomation("PlcStatus", "1", Opname);

            // FixAllow is sent a second time here, next to the other Fix flags.
            if (Value_FixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(Value_FixAllow)), Opname);
            }
            if (Value_FixOk)
            {
                SendMessageFun.SendInfomation("FixOK", Convert.ToString(Convert.ToInt32(Value_FixOk)), Opname);
            }
            if (Value_FixOver)
            {
                SendMessageFun.SendInfomation("FixOver", Convert.ToString(Convert.ToInt32(Value_FixOver)), Opname);
            }
            // Alarms are replayed last, after all signal messages.
            InitAlarm(Opname);
        }

        private void InitAlarm(string Opname)
        {
            Hashtable list = null;
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, out list);

            // Each hashtable entry is sent as one alarm, with the key and the value text passed
            // through unchanged; the order follows the hashtable's enumeration.
            foreach (DictionaryEntry e in list)
            {
                string key = e.Key.ToString();
                string message = e.Value.ToString();

                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(key, message);
            }


        }

        //启动MES生产工作-middleWare
        private void WorkStart(Object e)
        {
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号
                string OpName = Convert.ToString(eventArgs.OpName);
                // Compared as a string. After FunWork's normalization "1" means the piece has
                // arrived, and every other value, including "0", counts as the piece leaving.
                string TagValue = eventArgs.TagValue.ToString();
                if (TagValue == "1")
                {

                    string msg = "工件到位！";
                     MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", msg);

                    // On arrival only the tray start time is updated; release waits for the model
                    // hand-over.
                    MisDataFun.MOBY_TrayStart_Update(OpName);

                }
                else   //工件离开清空信息
                {

                     string msg = "工件离开！";
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", msg);

                    // Clears every flag and model value this class sets for a piece, so the next
                    // piece cannot inherit a release, a completion or a stale model.
                    MIS_BASE.Write_EngineTypeGetOver_MES(OpName, false);
                    MIS_BASE.Write_MesWorkFinish(OpName, false);
                    MIS_BASE.Write_FalseGO(OpName, false);
                    MIS_BASE.Write_ConfirmOkGo(OpName, false);
                    MIS_BASE.Write_FixAllow(OpName, false);
                    
                    MIS_BASE.Write_ProcessCode(OpName, 0);
                    MIS_BASE.Write_BoltCode(OpName, 0);
                    MIS_BASE.Write_MesReadOver(OpName, false);


                    MIS_BASE.Write_EngineTypeID_MES(OpName, 0);
                    MIS_BASE.Write_EngineID_MES(OpName, "");
                    MIS_BASE.Write_EngineType_MES(OpName, "");
                    MIS_BASE.Write_OrderForm_MES(OpName, "");
                    MIS_BASE.Write_MachineTime_ReadOver(OpName, false);
                    MIS_BASE.Write_NotAllowWork(OpName, false);

                    MIS_BASE.Write_MesErrorType(OpName, 0);
                    // Clears the label or module code tags written in EngineTypeGetOver_PLC_Work,
                    // so the next piece does not show the previous codes.
                    MIS_BASE.Write_TagValueByTagTypeID(116, OpName, "");
                    MIS_BASE.Write_TagValueByTagTypeID(117, OpName, "");
                }

            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP("Function1051", "INFO", "WorkStart", ex.Message);
            }
        }
        //BIN是否可以放行
        private void IsOk(Object e)
        {
            // Reports the PLC quality mask to the front end for the light and sound alarm, reduced
            // to 1 or 0. For example a mask of 2 or -99 is sent as 0.
            try
            {
                // 从参数中恢复  
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                //标签采集编号


                string OpName = Convert.ToString(eventArgs.OpName);
                // The tag value is parsed but not used further; a non-numeric value ends in the
                // empty catch before anything is sent.
                int TagValue = Convert.ToInt32(eventArgs.TagValue);

                //发送消息去前端，声光报警
                int MesValue = 0;
                MIS_BASE.Read_QualityMask(OpName, out MesValue);
                if (MesValue == 1)
                {
                    MesValue = 1;
                }
                else
                {
                    MesValue = 0;
                }

                //发送报警
                string sendMessage = "MES|QualityMask|" + OpName + "|" + MesValue.ToString();
                SendMessage.AsyncSendMessage(sendMessage); //发送消息
            }
            catch (Exception ex)
            {

            }
        }



    }
}
