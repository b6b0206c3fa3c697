/*
 * Receives command strings from the WinForm server, splits each into sender, receiver, station
 * name and payload, and acts only on messages whose sender is the PLC. For those, the payload is
 * deserialized into CustomeEvetnArgs, boolean tag values are normalized to "0" or "1", and the tag
 * type code picks a handler that is queued on the thread pool. Handlers read and write station
 * tags through MIS_BASE, record cell pass-station data through MisDataFun, call a web-service
 * quality check, and push "MES|Command|Station|Value" messages to the front end. Web front-end
 * actions arrive as "Type|Content" text and are dispatched by WebSubmit. Queued handlers can run
 * concurrently and in any order.
 */
using DataLinkMesWork;
using DeviceDriver_BasicData;
using MesServerWork;
using MisDataFunDll;
using MisDataSaveDate;
using MisDataSaveDateMesRead;
using MyLog4Net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace MesServerFunctions
{
    public class FunctionMES
    {
        /// <summary>
        /// 加锁对象
        /// </summary>
        private object lockFunWork;

        /// <summary>
        /// 接收到WinForm服务端下发的指令
        /// </summary>
        /// <param name="recData"></param>
        public void FunWork(string recData)
        {
            // Indexes 0 to 3 are read unconditionally, so a command that splits into fewer than
            // four fields throws ArgumentOutOfRangeException here.
            List<string> cmdStrList = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
            string Sender = cmdStrList[0];
            string Receiver = cmdStrList[1];
            string OpName = cmdStrList[2];
            string mesDataInfo = cmdStrList[3];
            // This default instance is used only on paths that never read it; the PLC branch
            // replaces it with the deserialized arguments.
            CustomeEvetnArgs e = new CustomeEvetnArgs();
            switch (Sender)
            {
                // Commands from the MES sender are accepted but do nothing.
                case "Mes":
                    break;
                case "PLC":
                    string value = "";
                    // mesDataInfo carries the event arguments as JSON; a null or malformed payload
                    // throws before any handler is queued.
                    e = JsonConvert.DeserializeObject<CustomeEvetnArgs>(mesDataInfo);

                    // Normalizing booleans lets handlers call Convert.ToInt32 on TagValue: "True"
                    // becomes "1", "false" becomes "0", and a numeric value such as "12" passes
                    // through unchanged.
                    switch (e.TagValue.ToString().ToLower())
                    {
                        case "false":
                            value = "0";
                            break;
                        case "true":
                            value = "1";
                            break;
                        default:
                            value = e.TagValue.ToString();
                            break;
                    }

                    e.TagValue = value;

                    // Only codes 2, 44, 19, 20 and 61 do anything; every other code is silently
                    // dropped.
                    switch (e.TagTypeCodeID.ToString())
                    {
                        case "2":
                            fun_WorkStart(e);//开工
                            break;
                        case "44":
                            fun_EngineTypeGetOverPLC(e);//工位开机型
                            break;
                        case "19":
                            fun_MesRead(e);//机型匹配上传电芯码
                            break;
                        case "20":
                            fun_MesReadOver(e);
                            break;
                        case "61":
                            // Unlike the other codes, the alarm reset runs on the calling thread
                            // and writes error type 0, which clears the 1004 that
                            // EngineTypeGetOver_PLC_Work writes when it fails.
                            MIS_BASE.Write_MesErrorType(OpName, 0);//将报警复位
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        #region Fun_Start-交互功能触发开始

        /// <summary>
        /// Each fun_ method queues its handler with ThreadPool.QueueUserWorkItem and returns at
        /// once, so the caller never sees the handler's result or exceptions, and two queued events
        /// for one station are not ordered.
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
            ThreadPool.QueueUserWorkItem(ConfirmOkGo, e);//点击;//PLC通知服务端点击【确认OK放行】按钮  
        }
        public void fun_FalseGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(FalseGO, e);//点击【确认NG放行】按钮  
        }
        public void fun_MesRead(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesRead, e);//点击【确认后读取MES码】按钮  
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
            ThreadPool.QueueUserWorkItem(WebSubmit, e);//点击【与WEB交互信息变化】按钮 
        }
        public void fun_IsOk(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(IsOk, e);
        }
        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(HeartBeat, e);//MIS与PLC通讯心跳
        }
        public void fun_MesSaveNowData(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesSaveNowData, e);//MES电芯上传，实时实体查询数据
        }
        #endregion Fun_Start-交互功能触发开始

        #region Way_WorkPublics-固定工位工作过程公共函数

        //设备加机型
        private void EngineTypeGetOver_PLC_Work(string OpName)
        {
            // The eight strings hold the cell codes read from tag types 200 to 207; each read
            // result is converted with ToString before the check below.
            string tagvalue1 = "";
            string tagvalue2 = "";
            string tagvalue3 = "";
            string tagvalue4 = "";
            string tagvalue5 = "";
            string tagvalue6 = "";
            string tagvalue7 = "";
            string tagvalue8 = "";
            tagvalue1 = MIS_BASE.Read_TagValueByTagTypeID(200, OpName).ToString();
            tagvalue2 = MIS_BASE.Read_TagValueByTagTypeID(201, OpName).ToString();
            tagvalue3 = MIS_BASE.Read_TagValueByTagTypeID(202, OpName).ToString();
            tagvalue4 = MIS_BASE.Read_TagValueByTagTypeID(203, OpName).ToString();
            tagvalue5 = MIS_BASE.Read_TagValueByTagTypeID(204, OpName).ToString();
            tagvalue6 = MIS_BASE.Read_TagValueByTagTypeID(205, OpName).ToString();
            tagvalue7 = MIS_BASE.Read_TagValueByTagTypeID(206, OpName).ToString();
            tagvalue8 = MIS_BASE.Read_TagValueByTagTypeID(207, OpName).ToString();
            // One timestamp is shared by all eight pass-station records, so they are saved as a
            // single event.
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // All eight codes must be non-empty; if any one is empty, none are recorded and the
            // error path runs instead.
            if (tagvalue1 != "" && tagvalue2 != "" && tagvalue3 != "" && tagvalue4 != "" && tagvalue5 != "" && tagvalue6 != "" && tagvalue7 != "" && tagvalue8 != "")
            {



                // The last two arguments are 1 and 1 here, whereas MesRead passes 2 and the
                // station number read from tag type 21.
                MisDataFun.Cell_PassStation(OpName, tagvalue1, time, 1, 1);
                MisDataFun.Cell_PassStation(OpName, tagvalue2, time, 1, 1);
                MisDataFun.Cell_PassStation(OpName, tagvalue3, time, 1, 1);
                MisDataFun.Cell_PassStation(OpName, tagvalue4, time, 1, 1);
                MisDataFun.Cell_PassStation(OpName, tagvalue5, time, 1, 1);
                MisDataFun.Cell_PassStation(OpName, tagvalue6, time, 1, 1);
                MisDataFun.Cell_PassStation(OpName, tagvalue7, time, 1, 1);
                MisDataFun.Cell_PassStation(OpName, tagvalue8, time, 1, 1);
                // Tag type 66 is set true only after all eight records are written;
                // EngineTypeGetOver_PLC clears it again on a cancel.
                MIS_BASE.Write_TagValueByTagTypeID(66, OpName, true);
            }
            else
            {
                // Each value is labelled with its position, so an empty one shows up as, for
                // example, "【3】" followed directly by "【4】".
                string MessageInfo = "电芯码读取失败：【1】" + tagvalue1 + "【2】" + tagvalue2 + "【3】" + tagvalue3 + "【4】" + tagvalue4 + "【5】" + tagvalue5 + "【6】" + tagvalue6 + "【7】" + tagvalue7 + "【8】" + tagvalue8;

                MisDataFun.LogRecording_OP(OpName, "ERROR", "MIS", MessageInfo);
                MyLogHelper.Error("EngineTypeGetOver", MessageInfo);
                MIS_BASE.Write_MesErrorType(OpName, 1004);
            }

        }
        /// <summary>
        /// Clears tag type 34, then reads the engine type, engine ID, plan and order from the PLC.
        /// An engine type ID of 0 or less, or an empty engine ID, sets 34 back to true and sends a
        /// notice. Otherwise the method looks up the PDC data, inserts the MOBY record and runs the
        /// eight-cell pass-station step.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
            // Tag type 34 is cleared before the read and set true again only on the failure path.
            MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);
            int EngineTypeID;
            string EngineTypeName;
            string EngineID;
            int PlansPreproductionID;
            string OrderForm;
            MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineTypeName, out EngineID, out PlansPreproductionID, out OrderForm);
            if (EngineTypeID <= 0 || EngineID == "")
            {
                MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);
                string MessageInfo = "【" + OpName + "】PLC机型写入为空，EngineTypeID：" + EngineTypeID + "，EngineID：" + EngineID;
                SendMessage.AsyncSendMessage_Notice(OpName, MessageInfo);
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", MessageInfo);
            }
            else
            {

                int ProductSpecID = 0;
                // The PDC lookup overwrites OrderForm, EngineTypeName and EngineTypeID with values
                // tied to EngineID.
                MisDataFun.Moby_Select_PDC(EngineID, out OrderForm, out EngineTypeName, out EngineTypeID);
                // ProductSpecID is always 0 at this point, and the trailing arguments are fixed at
                // 0 and "".
                MisDataFun.OpName_MIS_MOBY_Insert(OpName, EngineTypeID, EngineTypeName, EngineID, PlansPreproductionID, OrderForm, ProductSpecID, 0, "");
                // The cell pass-station step runs only after the MOBY record has been inserted.
                EngineTypeGetOver_PLC_Work(OpName);
            }
        }

        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {
            // This skip path sets the work-finish flag directly and reads nothing from the PLC.
            MIS_BASE.Write_MesWorkFinish(OpName, true);
        }

        //当前托盘物件需要去返修正常放行
        private void IsNeedRepaire_OK(string OpName)
        {
        }

        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            // Each character of MessageNums selects a message, and the character at the same index
            // of Value is its payload, so Value must be at least as long as MessageNums, for
            // example "13" with "01" sends ProcessList 0 and PicShow 1.
            for (int i = 0; i < MessageNums.Length; i++)
            {
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }

        /// <summary>
        /// Maps '1' to '7', '9' and 'a' to front-end command names and returns the reply. '8' and
        /// any other character send nothing and return "". Case '4' sends but keeps ReadValue as
        /// "".
        /// </summary>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            string Message;
            string ReadValue = "";

            switch (Num)
            {
                case '1':
                    Message = "MES|ProcessList|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                case '2':
                    Message = "MES|MaterialList|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                case '3':
                    Message = "MES|PicShow|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                case '4':
                    Message = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(Message);
                    break;
                case '5':
                    Message = "MES|ShowMoby|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                case '6':
                    Message = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                case '7':
                    Message = "MES|WorkStart|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                case '8':
                    break;
                case '9':
                    Message = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                case 'a':
                    Message = "MES|FixAllow|" + OpName + "|" + Value;
                    ReadValue = AsyncSendMessage(Message);
                    break;
                   
                default:
                    break;
            }

            return ReadValue;

        }


        private string SendInfomation(string Command, string Value, string OpName)
        {
            // This builds the same "MES|Command|Station|Value" layout as Sendmessage, but for any
            // command name.
            string Message = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(Message);
        }

        private void SendActuallyCount(string OpName, int tagValue)
        {
            // Counts are sent only when tagValue is 0, and both counts are then 0, so the message
            // ends with "0&0".
            if (tagValue == 0)
            {
                try
                {
                    int iActualCount1;
                    int iActualCount2;
                    iActualCount1 = 0;
                    iActualCount2 = 0;
                    //上传MSGW
                    string Message = "MES|ActuallyCount|" + OpName + "|" + iActualCount1.ToString() + "&" + iActualCount2.ToString();
                    AsyncSendMessage(Message);
                }
                catch (Exception ex)
                {

                }
            }
        }

        //异步发送MSGW消息
        private string AsyncSendMessage(string Message)
        {
            //异步发送MSGW消息
            return MIS_SendMessage.asyncSendMessage(Message);
        }

        //告警
        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            // The message carries the station and the value 1; the notice text passed in is not
            // part of it.
            string Message = "MES|Notice|" + opname + "|" + 1;
            MIS_SendMessage.asyncSendMessage(Message);
        }
        //下模红标
        private void asyncSendMessageToMark(string Message)
        {
            string str = Message;
        }

        private void asyncSendMessageLED(string OpName)
        {
            string Message = "MIS|" + OpName + "|0|1";
        }
        #endregion Way_WorkPublics

        #region Deal-Custome-Event 交互事件触发 业务逻辑写到这里
        public void Barcode(Object e)
        {
        }

        private void ConfirmOkGo(Object e)
        {
        }

        /// <summary>
        /// 【MES机型已获取】按钮点击
        /// </summary>
        private void EngineTypeGetOver_PLC(Object e)
        {
            try
            {
                // The cast throws InvalidCastException if the queued state is not a
                // CustomeEvetnArgs, and the empty catch swallows it.
                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(arg.OpName);
                // TagValue has already been normalized by FunWork, or it is the raw Content when
                // the call comes from WebSubmit's ContinueMatch case; text that is not numeric
                // throws here and is swallowed.
                int tagValue = Convert.ToInt32(arg.TagValue);
                if (tagValue == 1)
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
                    EngineTypeGetOver_PLC_Work(OpName);
              
                }
                else
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型取消！");
                    // A cancel clears tag types 66, 20 and 7. Tag type 66 is the one
                    // EngineTypeGetOver_PLC_Work sets, and 20 is the one MesRead sets on success.
                    MIS_BASE.Write_TagValueByTagTypeID(66, OpName, false);
                    MIS_BASE.Write_TagValueByTagTypeID(20, OpName, false);
                    MIS_BASE.Write_TagValueByTagTypeID(7, OpName, false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 【NG放行】按钮点击
        /// </summary>
        private void FalseGO(Object e)
        {
            try
            {
                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(arg.OpName);
                int tagValue = Convert.ToInt32(arg.TagValue);
                if (tagValue == 1)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 【MIS与PLC交互心跳】
        /// </summary>
        private void HeartBeat(Object e)
        {
            try
            {
                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(arg.OpName);
                int tagValue = Convert.ToInt32(arg.TagValue);
                // The heartbeat value received is written straight back to tag type 15.
                MIS_BASE.Write_TagValueByTagTypeID(15, OpName, tagValue);//心跳数据写入                  
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 【MES电芯上传】按钮点击
        /// </summary>
        private void MesRead(Object e)
        {
            try
            {
                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(arg.OpName);
                int tagValue = Convert.ToInt32(arg.TagValue);
                // A tag value of 1 uploads and checks the cells; any other value takes the reset
                // path below.
                if (tagValue == 1)
                {
                    //得到当前的条码
                    string[] cell = new string[8];
                    cell[0] = MIS_BASE.Read_TagValueByTagTypeID(200, OpName).ToString();
                    cell[1] = MIS_BASE.Read_TagValueByTagTypeID(201, OpName).ToString();
                    cell[2] = MIS_BASE.Read_TagValueByTagTypeID(202, OpName).ToString();
                    cell[3] = MIS_BASE.Read_TagValueByTagTypeID(203, OpName).ToString();
                    cell[4] = MIS_BASE.Read_TagValueByTagTypeID(204, OpName).ToString();
                    cell[5] = MIS_BASE.Read_TagValueByTagTypeID(205, OpName).ToString();
                    cell[6] = MIS_BASE.Read_TagValueByTagTypeID(206, OpName).ToString();
                    cell[7] = MIS_BASE.Read_TagValueByTagTypeID(207, OpName).ToString();
                    string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // The station number comes from tag type 21. It feeds MesRead_Cell, every
                    // pass-station record and Write_OpNameIsOk, and a non-numeric value throws and
                    // is logged by the catch.
                    int station = Convert.ToInt32(MIS_BASE.Read_TagValueByTagTypeID(21, OpName));//工位
                    // All eight codes are saved together before the per-cell loop runs, and no
                    // code is checked for being empty first.
                    MisDataSaveDateMesRead.Funtion.MesRead_Cell(cell, OpName, tagValue.ToString(), arg.TagID.ToString(), station);

                    for (int i = 0; i < cell.Length; i++)
                    {
                        string productCode = cell[i];
                        // Unlike EngineTypeGetOver_PLC_Work, each cell is recorded even when its
                        // code is empty.
                        MisDataFun.Cell_PassStation(OpName, productCode, time, 2, station);

                        //角度检测工位上传电芯数据校验
                        if (MisDataFun.GetSpecialOpExist(OpName, "角度检测工位"))
                        {
                            DataTable dt = new DataTable();
                            MisDataFun.GetPartQualityGroupParams(OpName, productCode, out dt);

                            string Code, Message, qualityResult;
                            // The cell's quality parameters in dt are sent to the web service, and
                            // its Code decides the value written for this cell.
                            MisDataSaveDate.CallWebService.Call_cellCustomOneDCCheck(OpName, productCode, dt, out Code, out Message, out qualityResult);
                            //成功
                            if (Code == "0")
                            {
                                MisDataFun.LogRecording_OP(OpName, "INFO", "MOM", "电芯" + productCode + "结果写入1 合格");
                                // Each cell writes its own result tag: cell i goes to tag type 114
                                // + i, so cell 0 uses 114 and cell 7 uses 121; the values are 1, 5
                                // or 6 as the log texts state.
                                MIS_BASE.Write_TagValueByTagTypeID(114 + i, OpName, 1);
                            }
                            //质量不合格
                            else if (Code == "13921")
                            {
                                string MesInfo = "电芯数据存在质量不合格：" + productCode + "，code：" + Code + "，message：" + Message;
                                MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", MesInfo);
                                MisDataFun.LogRecording_OP(OpName, "INFO", "MOM", "电芯" + productCode + "结果写入5 质量不合格");
                                MIS_BASE.Write_TagValueByTagTypeID(114 + i, OpName, 5);
                            }
                            else
                            {
                                string MesInfo = "电芯数据保存失败：" + productCode + "，code：" + Code + "，message：" + Message;
                                MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", MesInfo);
                                MisDataFun.LogRecording_OP(OpName, "INFO", "MOM", "电芯" + productCode + "结果写入6 上传失败");
                                MIS_BASE.Write_TagValueByTagTypeID(114 + i, OpName, 6);
                            }
                        }
                    }
                    //首件判定
                    if (MIS_BASE.Read_TagValueByTagTypeID(62, OpName) == "1") MisDataFun.Save_FristWorkData(OpName, cell[0]);
                    // These three writes come after every cell has been processed, so the quality
                    // flag, tag type 20 and work finish are set only once the loop has completed
                    // without throwing.
                    MIS_BASE.Write_OpNameIsOk(OpName, station); //设置质量判定ok                        
                    MIS_BASE.Write_TagValueByTagTypeID(20, OpName, true);
                    MIS_BASE.Write_MesWorkFinish(OpName, true);
                }
                else//读取电芯异常
                {
                    // The failure path writes -99 and false, then zeroes tag types 114 to 121 so
                    // no per-cell result from a previous run remains.
                    MIS_BASE.Write_OpNameIsOk(OpName, -99);
                    MIS_BASE.Write_TagValueByTagTypeID(20, OpName, false);
                    MIS_BASE.Write_MesWorkFinish(OpName, false);
                    //结果判定清空
                    MIS_BASE.Write_TagValueByTagTypeID(114, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(115, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(116, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(117, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(118, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(119, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(120, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(121, OpName, 0);
                }
            }
            catch (Exception ex)
            {
                // The error is logged under the station name from the same event, with the
                // exception message as the detail.
                MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "MesRead", ex.Message);
            }
        }

        /// <summary>
        /// 【电芯数据更新】结果清0事件触发
        /// </summary>
        private void MesReadOver(Object e)
        {
        }

        /// <summary>
        /// 【当前实体数据】快捷展示按钮
        /// </summary>
        private void MesSaveNowData(Object e)
        {
            try
            {
                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(arg.OpName);
                int tagValue = Convert.ToInt32(arg.TagValue);
                // The real-time quality data for the station is fetched as one string and
                // forwarded unchanged as the ShowTimelyQuality_Resources value.
                string ShowTimelyQuality_Resources = MisDataSaveDateMesRead.Funtion.GetRealTimeQualityData(opname);
                SendMessage.AsyncSendMessage("MES|ShowTimelyQuality_Resources|" + opname + "|" + ShowTimelyQuality_Resources);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 【WEB交互触发】文本器件值变化事件触发
        /// </summary>
        private void WebSubmit(Object e)
        {
            try
            {
                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string opname = Convert.ToString(arg.OpName);
                string strText = Convert.ToString(arg.TagValue);
                string MesServerCode = "";
                // The expected text is "Type|Content", for example "Normal|1"; any text that does
                // not split into exactly two parts, including Content that itself contains '|', is
                // dropped without a log.
                string[] strTypes = strText.Split('|');
                if (strTypes.Length != 2) return;
                string Type = strTypes[0];
                string Content = strTypes[1];


                // The '&'-separated count is used only by the Barcode case, so "Barcode|A&B" has
                // two values and is ignored.
                string[] values = Content.Split('&');
                int valueCount = values.Length;

                //============================================================================================
                //如果静态数据表为空
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(opname))
                {
                    MesServerCode = MIS_BASE.hashtable_EngineGetOver_EngineID[opname].ToString();
                }
                //同理返修数据
                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                //============================================================================================

                
                CustomeEvetnArgs arg1 = new CustomeEvetnArgs();
                arg1.OpName = opname;
                arg1.TagValue = Content;

                switch (Type)
                {
                    case "Barcode":
                        if (valueCount > 1) return;
                        fun_Barcode(arg1);
                        break;
                    case "ConfirmOkGo":
                        // The OK-release command works as a pulse: it sets true and clears
                        // FalseGO, holds for one second, then clears. This blocks the pool thread
                        // for that second.
                        MIS_BASE.Write_ConfirmOkGo(opname, true);
                        MIS_BASE.Write_FalseGO(opname, false);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_ConfirmOkGo(opname, false);
                        break;
                    case "FalseGO":
                        MIS_BASE.Write_FalseGO(opname, true);
                        MIS_BASE.Write_ConfirmOkGo(opname, false);
                        break;
                    // NgGO makes exactly the same writes as FalseGO.
                    case "NgGO":
                        MIS_BASE.Write_FalseGO(opname, true);
                        MIS_BASE.Write_ConfirmOkGo(opname, false);
                        break;
                    case "RepairUplineMES":
                        MIS_BASE.Write_RepairUpline_MES(opname, true);
                        break;
                    case "Normal":
                        MIS_BASE.Write_Normal(opname, 1);
                        MIS_BASE.Write_UnNormal(opname, 0);
                        break;
                    case "UnNormal":
                        MIS_BASE.Write_Normal(opname, 0);
                        MIS_BASE.Write_UnNormal(opname, 1);
                        break;
                    // The device reset is a one-second pulse, like ConfirmOkGo.
                    case "ResetDevice":
                        MIS_BASE.Write_ResetDevice(opname, true);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(opname, false);
                        break;
                    case "IsNeedRepaire":
                        // Content "1" marks the pallet with 3 and sets the update flag, and "0"
                        // sets work finish. Any other number does nothing, and non-numeric text
                        // throws and is logged by the catch.
                        if (Convert.ToInt32(Content) == 1)
                        {
                            MIS_BASE.Write_PalletInfo(opname, 3);
                            MIS_BASE.Write_UpdatePalletOK(opname, true);
                            IsNeedRepaire_OK(opname);
                        }
                        else if (Convert.ToInt32(Content) == 0)
                        {
                            MIS_BASE.Write_MesWorkFinish(opname, true);
                        }
                        break;
                    case "PalletGO":

                        if (Convert.ToInt32(Content) == 1)
                        {
                            MIS_BASE.Write_MesWorkFinish(opname, true);
                        }
                        break;
                    case "ContinueMatch":
                        // This reuses the PLC handler, so Content "1" runs the eight-cell step and
                        // any other number clears tag types 66, 20 and 7.
                        fun_EngineTypeGetOverPLC(arg1);
                        break;
                    case "IniSingalToWeb":
                        InitializeSignalToWeb(opname);
                        break;
                    case "checkWorkOver":
                        break;
                    case "againPartLoad":
                        // Flag is declared in this case but is in scope for the whole switch
                        // block, which is why skipWork can reuse it; the out call assigns it
                        // before each use.
                        bool Flag;
                        MIS_BASE.Read_WorkStart(opname, out Flag);
                        if (Flag)
                        {
                            // Tag type 35 is written only when Read_WorkStart reports true;
                            // otherwise the station gets a notice that no workpiece is present.
                            MIS_BASE.Write_TagValueByTagTypeID(35, opname, 1);
                            string MessageInfo = "【" + opname + "】重新申请上线完成！";
                            SendMessage.AsyncSendMessage_Notice(opname, MessageInfo);
                        }
                        else
                        {
                            string MessageInfo = "【" + opname + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opname, MessageInfo);
                        }
                        break;
                    case "skipWork":
                        MIS_BASE.Read_WorkStart(opname, out Flag);
                        if (Flag)
                        {
                            // Skipping the interaction sets, in this order, engine type received,
                            // fixture allowed, tag type 30, MES read done and work finish, so the
                            // station can continue without the normal steps.
                            MIS_BASE.Write_EngineTypeGetOver_MES(opname, true);
                            MIS_BASE.Write_FixAllow(opname, true);
                            MIS_BASE.Write_TagValueByTagTypeID(30, opname, 1);
                            MIS_BASE.Write_MesReadOver(opname, true);
                            MIS_BASE.Write_MesWorkFinish(opname, true);
                            string MessageInfo = "【" + opname + "】跳过交互完成！";
                            SendMessage.AsyncSendMessage_Notice(opname, MessageInfo);
                        }
                        else
                        {
                            string MessageInfo = "【" + opname + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opname, MessageInfo);
                        }
                        break;
                    case "twoWorkSkip":
                        EngineTypeGetOver_PLC_Work_Skip(opname);
                        break;
                    case "twoWork":
                        EngineTypeGetOver_PLC_Work_two(opname);
                        break;
                    
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "WebSubmit", ex.Message);
            }
        }

        /// <summary>
        /// 接收前台请求，推送初始化单体数据
        /// </summary>
        /// <param name="Opname"></param>
        private void InitializeSignalToWeb(string Opname)
        {
            // The engine-type values are read from the database here, but none of them feed the
            // messages below.
            int EngineTypeID;
            string EngineTypeName;
            string EngineID;
            int PlansPreproductionID;

            MIS_BASE.GetEngineTypeFromDB(Opname, out EngineTypeID, out EngineTypeName, out EngineID, out PlansPreproductionID);

            bool FixAllow = false;
            bool FixOK = false;
            bool FixOver = false;
            bool WorkStart = false;
            bool PartLoad = false;
            bool EngineGetOver_PLC = false;
            bool QualityData_Read_CF = false;
            bool MesReadOver = false;
            bool MaterialVerifyOver = false;
            int QualityMask = 0;

            // Each flag keeps its false or 0 initial value unless the read sets it.
            MIS_BASE.Read_FixAllow(Opname, out FixAllow);
            MIS_BASE.Read_FixOK(Opname, out FixOK);
            MIS_BASE.Read_FixOver(Opname, out FixOver);
            MIS_BASE.Read_WorkStart(Opname, out WorkStart);
            MIS_BASE.Read_PartLoad(Opname, out PartLoad);
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out EngineGetOver_PLC);
            MIS_BASE.Read_QualityData_Read_CF(Opname, out QualityData_Read_CF);
            MIS_BASE.Read_MesReadOver(Opname, out MesReadOver);
            MIS_BASE.Read_MaterialVerifyOver(Opname, out MaterialVerifyOver);
            MIS_BASE.Read_QualityMask(Opname, out QualityMask);

            //给前端信号
            if (WorkStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(WorkStart)), Opname);
            }
            if (PartLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(PartLoad)), Opname);
            }

            //需要单独处理
            if (EngineGetOver_PLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(EngineGetOver_PLC)), Opname);


                // When the PLC has delivered the engine type, the MOBY display and the material
                // list are also pushed.
                SendMessage.ShowMoby(Opname, 1);
                SendMessage.MaterialList(Opname);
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
            if (QualityMask == 1)
            {
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(Convert.ToInt32(QualityMask)), Opname);
            }


            // The PLC's communication state (type 63): "true" or "1" is sent as 1, any other as 0.
            string strPlcactive = MIS_BASE.Read_TagValueByTagTypeID(63, Opname);

            // "True" or "1" in any letter case is sent as PlcStatus 1, and "0", "False" or "" is
            // sent as 0; PlcStatus is sent on every call.
            if (strPlcactive.ToLower() != "true" && strPlcactive.ToLower() != "1")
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


            //推送报警
            InitAlarm(Opname);
        }

        /// <summary>
        /// 初始化报警信息
        /// </summary>
        /// <param name="Opname"></param>
        private void InitAlarm(string Opname)
        {
            Hashtable hash;
            // The alarm table is filled by the call; each entry's key and value are sent as one
            // alarm message, in the Hashtable's unspecified enumeration order.
            FuntionMesRead.Alarm_InitAlarm_Send(Opname, out hash);
            foreach (DictionaryEntry entry in hash)
            {
                string key = entry.Key.ToString();
                string value = entry.Value.ToString();
                FuntionMesRead.Send_AlarmMsg(key, value);
            }
        }

        /// <summary>
        /// 点击【与MIS质量判定】按钮
        /// </summary>
        private void IsOk(Object e)
        {
            try
            {

                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(arg.OpName);
                int tagValue = Convert.ToInt32(arg.TagValue);
                int QualityMask;
                MIS_BASE.Read_QualityMask(OpName, out QualityMask);
                // Any mask other than 1 is sent as 0; for example, a stored 2 goes out as "0".
                if (QualityMask == 1)
                {
                    QualityMask = 1;
                }
                else
                {
                    QualityMask = 0;
                }
                string Message = "MES|QualityMask|" + OpName + "|" + QualityMask.ToString();
                SendMessage.AsyncSendMessage(Message);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 点击【MES上传读取】按钮
        /// </summary>
        private void WorkStart(Object e)
        {
            try
            {
                CustomeEvetnArgs arg = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(arg.OpName);
                int tagValue = Convert.ToInt32(arg.TagValue);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion Deal-Custome-Event
    }
}
