/*
 * Takes command strings from the device, web and scanner side and drives the handshake for one
 * station at a time. FunWork splits each command into four fields and routes it by event type. PLC
 * tag events arrive as JSON, their boolean values become "0"/"1", and they are dispatched by tag
 * type code. Almost every handler is queued on the thread pool through a fun_ wrapper and gets its
 * CustomeEvetnArgs as an object. Handlers read and write station flags through
 * MesServerWork.MIS_BASE by station name and look up records through MisDataFun. They also call
 * the MOM web services and push "MES|…" screen messages. A station normally goes through the
 * engine type handshake (code 44), then scans (BarCode), then the quality save (code 19), and ends
 * with WorkStart "0", which resets the flags when the part leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DeviceDriver_BasicData;
using MesWork;
using Newtonsoft.Json;
using System.Data;
using System.Web.UI;
using System.IO.Ports; //引入串口的命名空间
using System.Threading;

namespace MesServerFunctions
{
    public class FunctionMES
    {
        private object lockFunWork;
        //通用数据传输通道
        public void FunWork(string recData)
        {
            // The list must hold at least four elements: event type, web request type, station
            // name and value. A shorter list makes the List indexer throw
            // ArgumentOutOfRangeException, and FunWork has no catch, so the exception reaches its
            // caller.
            List<string> cmdElements = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
            string eventType = cmdElements[0];
            string webRequestType = cmdElements[1];
            string opname = cmdElements[2];
            string value = cmdElements[3];

            DeviceDriver_BasicData.CustomeEvetnArgs e = new CustomeEvetnArgs();

            // An event type other than the three cases below matches nothing, so the command is
            // dropped without any message.
            switch (eventType)
            {
                case "BarCode":
                    {
                        //扫描取料码
                        e.OpName = opname;
                        e.TagValue = value;
                        this.fun_Barcode(e);
                    }
                    break;
                case "WEB":
                    {
                        //网页提交
                        e.OpName = opname;
                        // The request type and body are joined with '|' for WebSubmit. For example
                        // "Barcode" and "ABC123" become "Barcode|ABC123". WebSubmit stops unless
                        // the split gives exactly two parts, so a body that itself contains '|' is
                        // ignored.
                        e.TagValue = webRequestType + "|" + value;
                        this.fun_WebSubmit(e);
                    }
                    break;
                case "PLC":
                    {
                        //通用交互
                        e = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomeEvetnArgs>(value);
                        string tagid = e.TagID.ToString();
                        string tagValue;
                        // The comparison ignores case, so "True", "TRUE" and "true" become "1",
                        // and "False" becomes "0". Any other text, such as "5", passes through
                        // unchanged. This lets handlers that call Convert.ToInt32 accept boolean
                        // tags.
                        switch (e.TagValue.ToString().ToLower())
                        { 
                            case "false":
                                tagValue = "0";
                                break;
                            case "true":
                                tagValue = "1";
                                break;
                            default:                                 
                                tagValue =e.TagValue.ToString();
                                break;
                        }
                        e.TagValue = tagValue;
                        // Codes not listed here are ignored. Codes 63 and 61 run inline on the
                        // caller's thread; every other listed code is queued.
                        switch (e.TagTypeCodeID.ToString())
                        {
                            case "2":
                                this.fun_WorkStart(e);
                                break;
                            //单元通用
                            case "19":
                                this.fun_MesRead(e);
                                break;
                            case "20":
                                this.fun_MesReadOver(e);
                                break;
                            case "44":
                                this.fun_EngineTypeGetOverPLC(e);
                                break;
                            case "51":
                                this.fun_ConfirmOkGo(e);
                                break;
                            case "8":
                                this.fun_FalseGo(e);
                                break;
                            case "21":
                                this.fun_IsOk(e);
                                break;
                            case "65":
                                this.fun_MesSaveNowData(e);
                                break;
                            case "14":
                                this.fun_HeartBeatMIS(e);
                                break;
                            case "63":
                                string plcHeart;
                                // This case uses the station name from the command's third field,
                                // not OpName from the JSON, and reads tag type 63 again instead of
                                // using the received value.
                                MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(63, opname, out plcHeart);
                                // The screen is sent "1" for "true" or "1", "0" for any other value.
                                if (plcHeart.ToLower() != "true" && plcHeart.ToLower() != "1")
                                {
                                    SendMessageFun.SendInfomation("PlcStatus", "0", opname);
                                }
                                else
                                {
                                    SendMessageFun.SendInfomation("PlcStatus", "1", opname);
                                }
                                break;
                            //送过一个窗口报错标示
                            case "61":
                                // Error type 0 is written at once for the station named in the
                                // command field.
                                MesServerWork.MIS_BASE.Write_MesErrorType(opname, 0);
                                break;
                        }
                    }
                    break;
            }
        }
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            // QueueUserWorkItem returns at once and Barcode runs later on a pool thread. Each fun_
            // wrapper works this way, so two events for the same station can run at the same time
            // and finish in any order.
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
        #region 机型传递完成 处理函数
        
        /// <summary>
        /// Finishes the engine type step once the part record exists. It marks the step done,
        /// refreshes the screen, sends the repair status and then decides between releasing the
        /// station and asking for a scan. Only OpName is read here; the other arguments are not
        /// used in the body.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            int workFlag = 0;
            int repairFlag = 0;
            MisDataFunDll.MisDataFun.MesServer_ProcessList_EngineTypeOver(OpName);
            //机型先通过不进行其他操作
            MisDataFunDll.MisDataFun.MesServer_Process_EngineTypeOver(OpName);
            //机型获取完成 展示画面
            SendMessageFun.SendMessage("5123", "1111", OpName);
            MesServerWork.MIS_BASE.Read_RepairStatus_PLC(OpName, out repairFlag);
            //机型获取完成 发送维修状态
            SendMessageFun.SendInfomation("RepairPartStatusPLC", Convert.ToString(repairFlag), OpName);
            //机型获取完成 是否允许上线
            MisDataFunDll.MisDataFun.MesServer_Judge_IsCanWork(OpName, out workFlag);
            string tagvalue;
            MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(54, OpName, out tagvalue);
            // A station without the "到站扫托盘码" special op has its pallet tag forced to "1", so only
            // workFlag decides. For example, workFlag 1 with tag 54 reading "0" still releases
            // such a station.
            if (!MisDataFunDll.MisDataFun.GetSpecialOpExist(OpName, "到站扫托盘码")) tagvalue = "1";
            if (workFlag == 1 && tagvalue == "1")
            {
                // Stations with the "手动入箱工位" special op are finished straight away with
                // MesWorkFinish. All others get FixAllow, so the part can be processed and the
                // save follows later through MesRead.
                if (MisDataFunDll.MisDataFun.GetSpecialOpExist(OpName, "手动入箱工位"))
                {
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
                }
                else
                {
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                }

            }
            else
            {
                string notice = "请扫描物料!";
                // The pallet prompt replaces the material prompt whenever tag 54 is not "1", even
                // if workFlag is also 0.
                if (tagvalue != "1")  notice = "请扫码进行托盘比对！";
                //机型获取完成 发送通知请扫描物料
                SendMessageFun.AsyncSendMessage_Notice(OpName, notice, "misServer");
                MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "barcode", notice);
            }
        }
        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
            // Tag 34 is cleared before the PLC data is read. It is set back to true below only
            // when the data is empty.
            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);//机型获取OK 复位
            int engineTypeIDMoby;
            string engineTypeMoby;
            string engineIDMoby;
            int PartPallet_CodeMoby;
            string OrderFormMoby;
            //从PLC中获取机型相关信息
            MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeIDMoby, out engineTypeMoby, out engineIDMoby, out PartPallet_CodeMoby, out OrderFormMoby);
            // An engine type ID of 0 or less, or an empty engine ID, counts as no data. The record
            // is then neither looked up nor inserted.
            if (engineTypeIDMoby <= 0 || engineIDMoby == "")
            {
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);
                string notice = "【" + OpName + "】PLC机型写入为空，" + "EngineTypeID：" + engineTypeIDMoby + "，EngineID：" + engineIDMoby;
                SendMessage.AsyncSendMessage_Notice(OpName, notice);
                MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", notice);
            }
            else
            {
                //基础表的机型名称获取 未绑定的其他数据复制WP相应的后续数据
                MisDataFunDll.MisDataFun.Moby_Select_PDC(engineIDMoby, out OrderFormMoby, out engineTypeMoby, out engineTypeIDMoby);
                //数据表新增订单数据 
                MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(OpName, engineTypeIDMoby, engineTypeMoby, engineIDMoby, PartPallet_CodeMoby, OrderFormMoby, 0, 0,"");
                // This web-triggered path looks up the order data and inserts the record without
                // the EngineTypeVerify, NotAllowWorkVerify and miFindCustomAndSfcData checks that
                // EngineTypeGetOver_PLC makes.
                EngineTypeGetOver_PLC_Work(OpName, engineTypeIDMoby, engineTypeMoby, engineIDMoby, PartPallet_CodeMoby, OrderFormMoby);

            }
        }
        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {
            // Used by the web "twoWorkSkip" request: it only sets MesWorkFinish, with no lookup or
            // record insert.
            MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
        }
        /// <summary>
        /// 允许上线
        /// </summary>
        /// <param name="OpName"></param>
        private void IsNeedRepaire_OK(string OpName)
        {
        }
        #endregion

        #region 通用函数

        /// <summary>
        /// MessageNums and Value are read position by position, so Value must be at least as long
        /// as MessageNums. For example, ("5123", "1111") sends ShowMoby, ProcessList, MaterialList
        /// and PicShow, each with the value "1".
        /// </summary>
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            for (int i = 0; i < MessageNums.Length; i++)
            {
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }
        private string Sendmessage(char Num, string Value, string OpName)
        {
            string Message;
            string str = "";
            switch (Num)
            {
                case '1':
                    Message = "MES|ProcessList|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
                case '2':
                    Message = "MES|MaterialList|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
                case '3':
                    Message = "MES|PicShow|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
                case '4':
                    Message = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(Message);
                    break;
                case '5':
                    Message = "MES|ShowMoby|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
                case '6':
                    Message = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
                case '7':
                    Message = "MES|WorkStart|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
                case '8':
                    break;
                case '9':
                    Message = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
                case 'a':
                    Message = "MES|FixAllow|" + OpName + "|" + Value;
                    str = AsyncSendMessage(Message);
                    break;
            }
            return str;

        }
        /// <summary>
        /// Builds "MES|Command|Station|Value". For example ("showOpWorkFalseGoBox", "1", "OP10")
        /// sends "MES|showOpWorkFalseGoBox|OP10|1". The result of the send is returned unchanged.
        /// </summary>
        private string SendInfomation(string Command, string Value, string OpName)
        {
            string Message = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(Message);
        }
        private void SendActuallyCount(string OpName, int tagValue)
        {
            if (tagValue == 0)
            {
                try
                {
                    int OkCount = 0, NgCount = 0;
                    string Message = "MES|ActuallyCount|" + OpName + "|" + OkCount.ToString() + "&" + NgCount.ToString();
                    AsyncSendMessage(Message);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Every screen message built in this class goes out through this wrapper, which returns
        /// the send result unchanged.
        /// </summary>
        private string AsyncSendMessage(string Message)
        {
            return MIS_SendMessage.asyncSendMessage(Message);
        }
        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            string Message = "MES|Notice|" + opname + "|1";
            MIS_SendMessage.asyncSendMessage(Message);

        }
        //异步发送数据标记
        private void asyncSendMessageToMark(string Message)
        {
            string tmpMessage = Message;
        }
        //异步发送数据,画面显示
        private void asyncSendMessageLED(string OpName)
        {
            string Message = "MIS|" + OpName + "|0|1";
        }
        #endregion
        /// <summary>
        /// 条码扫描
        /// </summary>
        /// <param name="e"></param>
        public void Barcode(object e)
        {
            try
            {
                // A scanned value goes through a chain of gates, and any gate may stop it: direct
                // engine data write, PLC engine type present, MOM API check, pallet result, glue
                // and cover checks. After that the material check and the can-work judgement run.
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                string TagValue = Convert.ToString(eventArgs.TagValue);
                //扫描托盘不需要判断 只用从数据库查询锁住的机型
                bool PartLoad;//工件上料
                bool EngineTypeGetOver;
                //确定PLC已经上料
                MesServerWork.MIS_BASE.Read_PartLoad(OpName, out PartLoad);
                MesServerWork.MIS_BASE.Read_EngineTypeGetOver_MES(OpName, out EngineTypeGetOver);
                // Only while the part is loaded but the MES engine type step is not yet done is
                // the scan first tried as engine data. If WriteEngineDataByEngineID returns true,
                // the scan is fully handled.
                if (PartLoad && !EngineTypeGetOver)
                {
                    if (MisDataFunDll.MisDataBaseFun.WriteEngineDataByEngineID(OpName, TagValue)) return;
                }
                bool EngineGetOver;
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(OpName, out EngineGetOver);
                // Without the PLC engine type flag no record can be matched, so the scan is
                // refused with an error notice and a log entry.
                if (!EngineGetOver)
                {
                    String notice = string.Format("【{0}】无法扫码，PLC未传递机型", OpName);
                    SendMessageFun.AsyncSendMessage_Notice_Error(OpName, notice, "条码扫描");
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "ERROR", "barcode", notice);
                    return;
                }
                int engineTypeIDMoby;
                string engineTypeMoby;
                string engineIDMoby;
                int PartPallet_CodeMoby;
                string OrderFormMoby;
                int engineTypeIDPdc = 0;
                // The PDC lookup below overwrites the order form and engine type name, but its
                // type ID goes to engineTypeIDPdc. engineTypeIDMoby keeps the PLC value, and the
                // cover check and the record insert use that value.
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeIDMoby, out engineTypeMoby, out engineIDMoby, out PartPallet_CodeMoby, out OrderFormMoby);
                //通过机型ID获取工单
                MisDataFunDll.MisDataFun.Moby_Select_PDC(engineIDMoby, out OrderFormMoby, out engineTypeMoby, out engineTypeIDPdc);
                //以下的功能统一使用Web接口实现数据库保存
                if (!MisDataFunDll.MisDataBaseFun.CheckMesApiIsOk(OpName, engineIDMoby, "miFindCustomAndSfcData")) return;
                // ScanPalletCode runs only after CheckMesApiIsOk has passed. A result of 2 ends
                // the scan. A result of 3 treats the scan as a pallet match and finishes the
                // engine type step. Any other value goes on to the checks below.
                int readPallet = MisDataFunDll.MisDataBaseFun.ScanPalletCode(OpName, TagValue, engineIDMoby);
                if (readPallet == 2) return;
                if (readPallet == 3)
                {
                    // The record is inserted before EngineTypeGetOver_PLC_Work runs, the same
                    // order the PLC handshake uses.
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(OpName, engineTypeIDMoby, engineTypeMoby, engineIDMoby, PartPallet_CodeMoby, OrderFormMoby, 0, 0,"");
                    EngineTypeGetOver_PLC_Work(OpName, engineTypeIDMoby, engineTypeMoby, engineIDMoby, PartPallet_CodeMoby, OrderFormMoby);
                    return;
                }
                //涂胶检验防错接口
                if (MisDataFunDll.MisDataFun.GetSpecialOpExist(OpName, "涂胶时间差校验") && TagValue.IndexOf("P000") != -1 && TagValue.Length > 21)
                {
                    // Reached only at a station with the "涂胶时间差校验" special op, and only for a scan
                    // that contains "P000" and is longer than 21 characters. A 22-character value
                    // with "P000" qualifies; a 21-character one does not. The last argument
                    // selects glue gun 1.
                    int TJ_Failure = MisDataFunDll.MisDataFun.CheckTJTimeAndSave(OpName, engineIDMoby, TagValue, 0,1);
                }
                //第二把胶枪
                if (MisDataFunDll.MisDataFun.GetSpecialOpExist(OpName, "涂胶时间差校验2") && TagValue.IndexOf("P000") != -1 && TagValue.Length > 21)
                {
                    // Same conditions as above with the "涂胶时间差校验2" special op. The last argument
                    // selects glue gun 2, so a station with both ops runs both checks on the same
                    // scan.
                    int TJ_Failure = MisDataFunDll.MisDataFun.CheckTJTimeAndSave(OpName, engineIDMoby, TagValue, 0, 2);
                }
                //如果上盖产品需验证流水码是否存在并且pass
                if (MisDataFunDll.MisDataFun.GetSpecialOpExist(OpName, "上盖固定架扫码校验") && TagValue.IndexOf("P000") != -1 && TagValue.Length > 21 && (engineTypeIDMoby == 1 | engineTypeIDMoby == 5))
                {
                    // Applies only to engine type IDs 1 and 5 taken from the PLC. Any result other
                    // than 1 ends the scan before the material check and the can-work judgement.
                    int checkResult = MisDataFunDll.MisDataFun.CheckLineOutDataIsAllOk(OpName, TagValue);
                    if (checkResult != 1) return;

                }
                int PartMaterial_Code = 0;
                bool isMustPartMaterial = false;
                bool isPartMaterial_CodeOk = false;
                bool physicsmatchingFlag = false;
                string VR_MODEL = "";
                string phyT_VRModel = "";
                string physicsmatching = "";
                int VR_RESULT = 0;
                bool isMaterialMask = false;
                //物料检测
                MisDataFunDll.MisDataFun.PartMaterial_DM_Check(OpName, TagValue, engineIDMoby, out PartMaterial_Code, out isMustPartMaterial, out isPartMaterial_CodeOk,
                                                              out physicsmatchingFlag,
                                                              out VR_MODEL, out phyT_VRModel, out physicsmatching, out VR_RESULT, out isMaterialMask);
                //判断工位防呆条件
                int workflag = 0;
                // The judgement runs after the material check, so it sees the state after this
                // scan was checked.
                MisDataFunDll.MisDataFun.MesServer_Judge_IsCanWork(OpName, out workflag);
                if (workflag == 1)
                {
                    //如果是手动入箱则工序之间产品隔离
                    if (MisDataFunDll.MisDataFun.GetSpecialOpExist(OpName, "手动入箱工位"))
                    {
                        // At manual boxing stations the engine ID and the scanned value go to
                        // WorkPlan_TurnLine with 1 before FixAllow is set.
                        MisDataFunDll.MisDataFun.WorkPlan_TurnLine(engineIDMoby, TagValue, 1);
                    }
                    SendMessageFun.SendMessage("2", "11", OpName);
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                }

                else
                {
                    // Without a release, a notice asks the operator to scan material. Nothing is
                    // written to the station flags.
                    SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描物料！", "misServer");
                }
            }
            catch (Exception ex)
            {
                MisDataFunDll.MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "Barcode", ex.Message);
            }
        }

        private void ConfirmOkGo(object e)
        {
            try
            {
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                if (tagValue == 1)
                {
                }
            }
            catch (Exception)
            {
            }
        }
        //PLC传递机型MES向MOM确认机型正确性
        private void EngineTypeGetOver_PLC(object e)
        {
            try
            {
                // Value 1 starts the engine type handshake, and any other number cancels it. A
                // value that is not a number throws in Convert.ToInt32 and is logged by the catch.
                // Because FunWork maps "true" to "1", a boolean tag also parses.
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagvalue = Convert.ToInt32(eventArgs.TagValue);

                #region 机型传递
                if (tagvalue == 1)
                {
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
                    //机型传递接收成功，PLC复位通知完成时间及是否完成
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);//机型获取OK 复位
                    //从PLC中获取机型相关信息
                    int engineTypeIDMoby;
                    string engineTypeMoby;
                    string engineIDMoby;
                    int PartPallet_CodeMoby;
                    string OrderFormMoby;
                    // Unlike Barcode, this path lets the PDC lookup overwrite the type ID as well.
                    // The checks below therefore use the database type, not the PLC type.
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeIDMoby, out engineTypeMoby, out engineIDMoby, out PartPallet_CodeMoby, out OrderFormMoby);
                    //通过机型ID获取工单
                    MisDataFunDll.MisDataFun.Moby_Select_PDC(engineIDMoby, out OrderFormMoby, out engineTypeMoby, out engineTypeIDMoby);
                    //机型的正确性判断
                    if (!MisDataFunDll.MisDataBaseFun.EngineTypeVerify(OpName, engineIDMoby, engineTypeIDMoby)) return;
                    //下托盘是否允许重新上线，即是否下托后需要消除托盘信息
                    if (!MisDataFunDll.MisDataBaseFun.NotAllowWorkVerify(OpName, engineIDMoby)) return;
                    //调用ws和mom的服务接口 返回结果
                    string resultCode = null;
                    string resultMessage = null;
                    // Runs only when both verifications returned true; either false ends the
                    // handshake with no further write here.
                    MisDataSaveDate.CallWebService.Call_miFindCustomAndSfcData(OpName, engineIDMoby, out resultCode, out resultMessage);
                    // Only result code "0" inserts the record and finishes the step. Any other
                    // code is logged with its code and message, and the station stays without a
                    // record or release.
                    if (resultCode == "0")
                    {
                        String notice = string.Format("进站成功：{0}", engineIDMoby);
                        MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MOM", notice);
                        //机型获取 添加机型表信息
                        MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(OpName, engineTypeIDMoby, engineTypeMoby, engineIDMoby, PartPallet_CodeMoby, OrderFormMoby, 0, 0,"");
                        EngineTypeGetOver_PLC_Work(OpName, engineTypeIDMoby, engineTypeMoby, engineIDMoby, PartPallet_CodeMoby, OrderFormMoby);
                    }
                    else
                    {
                        String notice = string.Format("进站失败：{0}，code：{1}，message：{2}",engineIDMoby,resultCode, resultMessage);
                        MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", notice);
                    }

                }else{
                    // On cancel, FixAllow and NotAllowWork are both cleared so the station can no
                    // longer start on the withdrawn type.
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型取消！");
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, false);
                    MesServerWork.MIS_BASE.Write_NotAllowWork(OpName, false);
                }
                #endregion

            }
            catch (Exception ex)
            {
                MisDataFunDll.MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "EngineTypeGetOver_PLC", ex.Message);
            }

        }

        private void FalseGO(object e)
        {
            try
            {

                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                if (tagValue == 1)
                {
                }
            }
            catch (Exception)
            {
            }

        }

        private void MesSaveNowData(object e)
        {
            try
            {
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                // The converted number itself is not used. A value that is not a number throws
                // before the quality data is fetched, and the catch drops it silently.
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                // The string returned for the station is sent as is in a
                // "ShowTimelyQuality_Resources" message.
                string cmd = MisDataSaveDateMesRead.Funtion.GetRealTimeQualityData(OpName);
                SendMessage.AsyncSendMessage("MES|ShowTimelyQuality_Resources|" + OpName + "|" + cmd);
            }
            catch (Exception)
            {
            }

        }

        private void HeartBeat(object e)
        {
            try
            {
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                // The received heartbeat value is written back to tag type 15. For example, a PLC
                // heartbeat of "true" arrives here as "1" and is written as 1.
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(15, OpName, tagValue);
            }
            catch (Exception)
            {
            }
        }
        object lockMesRead= new object();

        private void MesRead(object e)
        {
            try
            {
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                // Value 1 means the PLC allows the quality save. Any other number withdraws it and
                // resets the save flags below.
                if (tagValue == 1)
                {
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "PLC允许保存数据！");
                    int QualityMask;
                    // This mask is replaced by the value that MisDataSaveDateMesRead returns
                    // before it is used anywhere.
                    MesServerWork.MIS_BASE.Read_QualityMask(OpName, out QualityMask);//品质信息MASK掩码（用来自定义品质信息项）
                    //首先从PLC上“实体化”机型信息
                    int engineTypeIDMoby;
                    string engineTypeMoby;
                    string engineIDMoby;
                    int PartPallet_CodeMoby;
                    string OrderFormMoby;
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeIDMoby, out engineTypeMoby, out engineIDMoby, out PartPallet_CodeMoby, out OrderFormMoby);
                    // The PDC lookup overwrites the order form, type name and type ID read from
                    // the PLC for this engine ID.
                    MisDataFunDll.MisDataFun.Moby_Select_PDC(engineIDMoby, out OrderFormMoby, out engineTypeMoby, out engineTypeIDMoby);
                    //1、记录产出品质数据
                    QualityMask = MisDataSaveDateMesRead.Funtion.MesRead(OpName, tagValue.ToString(), eventArgs.TagID.ToString(), false);//最新的品质判定依据
                    //2、记录物料置位情况
                    MisDataFunDll.MisDataFun.Material_Insert(OpName, QualityMask);
                    //记录到立即过站
                    MisDataFunDll.MisDataFun.WorkStartInsert(OpName, QualityMask);
                    //调用ws和mom的服务接口 返回结果 首先获取绑定的所有参数
                    DataTable dtParams = null;
                    // Parameters bound to the part's quality group decide which MOM call closes
                    // the job.
                    MisDataFunDll.MisDataFun.GetPartQualityGroupParams(OpName, engineIDMoby, out dtParams);
                    string resultCode = null;
                    string resultMessage = null;
                    // With at least one bound parameter the data is collected along with the mask.
                    // With none, only the job completion is reported.
                    if (dtParams.Rows.Count > 0)
                    {
                        MisDataSaveDate.CallWebService.Call_dataCollectForSfcEx(OpName, engineIDMoby, dtParams, QualityMask, out resultCode, out resultMessage);
                    }
                    else
                    {
                        MisDataSaveDate.CallWebService.Call_sfcComplete(OpName, engineIDMoby, QualityMask, out resultCode, out resultMessage);
                    }
                    // Code "0" keeps the mask as it is.
                    if (resultCode == "0") { 
                          
                    }
                    else if (resultCode == "13921")
                    {
                        // Code 13921 forces the mask to 2 and records the start entry again. The
                        // entry is then written twice, first with the earlier mask and then with
                        // 2, and processing goes on.
                        QualityMask = 2;
                        MisDataFunDll.MisDataFun.WorkStartInsert(OpName, QualityMask);
                    }
                    else
                    {
                        // Any other code is logged and the method returns without writing
                        // OpNameIsOk, MesReadOver or MesWorkFinish, so the station stays waiting.
                        String notice = string.Format("出站失败：{0}，code：{1}，message：{2}", engineIDMoby,resultCode, resultMessage);
                        MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", notice);
                        return;
                    }
                    //回传品质判定信息字
                    // 普通工位通用代码，非关键工位需自行修改
                    MesServerWork.MIS_BASE.Write_OpNameIsOk(OpName, QualityMask);
                    // Only a mask of exactly 1 counts as OK. For example, a mask of 2 from code
                    // 13921 takes this branch.
                    if (QualityMask != 1)
                    {
                        //判断是否要看人工确认OK判OK/NG判NG
                        if (MisDataFunDll.MisDataFun.GetSpecialOpExist(OpName, "人工PC工位"))
                        {
                            // At stations with the "人工PC工位" special op a failed part is not
                            // finished here. The screen shows the confirm box, and the web request
                            // "OpWorkFalseGoByWeb" later sets MesWorkFinish and MesReadOver.
                            SendInfomation("showOpWorkFalseGoBox", "1", OpName);
                            MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", engineIDMoby + " 产品不合格 待人工确认后不合格放行！");
                            return;
                        }
                    }

                    //保存数据完成 PLC复位通知完成时间及是否完成
                    MesServerWork.MIS_BASE.Write_MesReadOver(OpName, true);
                    // MesReadOver and MesWorkFinish are both set to true here. This is the normal
                    // end of the save for an OK part, or for a failed part at a station without
                    // manual confirmation.
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "MES保存数据完成！");
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "MES工作完成！");
                }else{
                    //保存数据完成 PLC复位通知完成时间及是否完成
                    MesServerWork.MIS_BASE.Write_MesReadOver(OpName, false);
                    // When the save is withdrawn, both completion flags are cleared and the OK
                    // result is set to -99.
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, false);
                    MesServerWork.MIS_BASE.Write_OpNameIsOk(OpName,-99);
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "PLC允许保存数据取消！");
                }
            }
            catch (Exception ex)
            {
                MisDataFunDll.MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "MesRead", ex.Message);
            }
        }
        private void MesReadOver(object e)
        {


        }

        private void WebSubmit(object e)
        {
            try
            {
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                string TagValue = Convert.ToString(eventArgs.TagValue);
                string EngineType = "";
                string EngineID = "";
                // The text must be "type|body". For example "Barcode|ABC123" gives type "Barcode"
                // and body "ABC123"; any other number of parts ends the request silently.
                string[] ss = TagValue.Split('|');
                if (ss.Length != 2) return;
                string type = ss[0];
                string bodyvalue = ss[1];
                string[] formdata = bodyvalue.Split('&');
                // count is the number of '&'-separated fields in the body. Only the Barcode case
                // uses it.
                int count = formdata.Length;//根据传值字段数量判断
                // The shared hashtables are built on first use. Either table being null triggers
                // InitHashtable_MesServerCode before the lookup that follows.
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    EngineID = MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                // The sub-handlers get a new args object whose TagValue is the body alone, without
                // the type prefix.
                CustomeEvetnArgs comargs = new CustomeEvetnArgs();
                comargs.OpName = OpName;
                comargs.TagValue = bodyvalue;
                switch (type)
                {
                    case "Barcode":
                        // A barcode body with more than one field, such as "A&B", is ignored.
                        if (count > 1) return;
                        this.fun_Barcode(comargs);
                        break;
                    case "ConfirmOkGo":
                        // Sets ConfirmOkGo, clears FalseGO, holds the signal for one second and
                        // then clears it. The sleep blocks this pool thread for that second.
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                        System.Threading.Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    case "FalseGO":
                        // FalseGO is pulsed the same way for one second. "NgGO" below does exactly
                        // the same.
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        System.Threading.Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                        break;
                    case "NgGO":
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        System.Threading.Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                        break;
                    case "FixAllow":
                        break;
                    case "RepairUplineMES":
                        // This is set to true here and is not cleared in this handler.
                        MesServerWork.MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;
                    case "Normal":
                        // Normal and UnNormal are always written as an opposite pair: 1/0 here and
                        // 0/1 below.
                        MesServerWork.MIS_BASE.Write_Normal(OpName, 1);
                        MesServerWork.MIS_BASE.Write_UnNormal(OpName, 0);
                        break;
                    case "UnNormal":
                        MesServerWork.MIS_BASE.Write_Normal(OpName, 0);
                        MesServerWork.MIS_BASE.Write_UnNormal(OpName, 1);
                        break;
                    case "ResetDevice":
                        // The reset signal is held for one second and then cleared.
                        MesServerWork.MIS_BASE.Write_ResetDevice(OpName, true);
                        System.Threading.Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_ResetDevice(OpName, false);
                        break;
                    case "IsNeedRepaire":
                        // A body that is not a number throws here; the outer catch logs it.
                        if (Convert.ToInt32(bodyvalue) == 1)//只允许从Web触发然后进行后续发送PLC
                        {
                            // Body 1 writes pallet info 3 and sets UpdatePalletOK. Body 0 only
                            // finishes the work. Other numbers do nothing.
                            MesServerWork.MIS_BASE.Write_PalletInfo(OpName, 3);//发送空产品号
                            MesServerWork.MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            //允许上线
                            this.IsNeedRepaire_OK(OpName);
                        }
                        else if (Convert.ToInt32(bodyvalue) == 0)//只允许从Web触发然后进行后续发送PLC
                        {
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
                        }
                        break;
                    case "PalletGO":
                        // Only body 1 finishes the work; a body that is not a number throws and is
                        // logged.
                        if (Convert.ToInt32(bodyvalue) == 1)
                        {
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
                        }
                        break;
                    case "ContinueMatch":
                        // The body becomes the handshake value, so "1" reruns the engine type
                        // handshake and "0" cancels it.
                        this.fun_EngineTypeGetOverPLC(comargs);
                        break;
                    case "IniSingalToWeb":
                        // Runs on this pool thread, not through the thread pool queue.
                        this.InitializeSignalToWeb(OpName);
                        break;
                    case "checkWorkOver":
                        break;
                    case "againPartLoad":
                        bool PartLoad;

                        // The WorkStart flag decides this case. Tag type 35 is written as 1 only
                        // while a part is present; otherwise the operator gets a notice.
                        MesServerWork.MIS_BASE.Read_WorkStart(OpName, out PartLoad);
                        if (PartLoad)
                        {
                            //机型获取完成 上料请求完成          
                            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(35, OpName, 1);
                            string notice = "【" + OpName + "】重新申请上线完成！";
                            SendMessage.AsyncSendMessage_Notice(OpName, notice);
                        }
                        else
                        {
                            string notice = "【" + OpName + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(OpName, notice);
                        }

                        break;
                    case "skipWork":
                        bool Start;

                        MesServerWork.MIS_BASE.Read_WorkStart(OpName, out Start);
                        // With a part present, every handshake flag is driven to its done state at
                        // once: MES engine type, FixAllow, tag type 30, MesReadOver and
                        // MesWorkFinish.
                        if (Start)
                        {
                            //修改标志字至EngineTypeGetOver为1 WorkStart为1 并允许发送修改fixallow
                            MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(OpName, true);

                            MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(30, OpName, 1);
                            MesServerWork.MIS_BASE.Write_MesReadOver(OpName, true);
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
                            string notice = "【" + OpName + "】跳过交互完成！";
                            SendMessage.AsyncSendMessage_Notice(OpName, notice);
                        }
                        else
                        {
                            string notice = "【" + OpName + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(OpName, notice);
                        }

                        break;
                    case "twoWorkSkip":


                        // Only sets MesWorkFinish; see EngineTypeGetOver_PLC_Work_Skip.
                        this.EngineTypeGetOver_PLC_Work_Skip(OpName);

                        break;
                    case "twoWork":


                        // Reruns the engine type step from PLC data without the MOM checks; see
                        // EngineTypeGetOver_PLC_Work_two.
                        this.EngineTypeGetOver_PLC_Work_two(OpName);


                        break;
                    case "selectOkGo":
                        // Sets the OK choice. If the PLC read flag is already on, the save is run
                        // right away.
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                        bool isRead1 = false;

                        MesServerWork.MIS_BASE.Read_MesRead(OpName, ref isRead1);
                        // The received args object is changed in place so that MesRead sees value
                        // 1 and tag ID "1". MesRead then runs on this thread, not through the
                        // thread pool queue.
                        eventArgs.TagValue = "1";
                        eventArgs.TagID = "1";
                        if(isRead1)this.MesRead(eventArgs);


                        break;

                    case "selectFalseGo":

                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        // Same as "selectOkGo", but with the false-go choice set.
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, true);
                        bool isRead2 = false;

                        MesServerWork.MIS_BASE.Read_MesRead(OpName, ref isRead2);
                        eventArgs.TagValue = "1";
                        eventArgs.TagID = "1";
                        if (isRead2)this.MesRead(eventArgs);
                        break;
                    case "VisionOK":
                        // Tag type 31 is cleared again by the reset in WorkStart when the part
                        // leaves.
                        MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(31, OpName, true);

                        break;
                    case "VisionNG":
                        MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(32, OpName, true);

                        break;
                    case "OpWorkFalseGoByWeb":
                        bool isFalse = false;
                        bool isRead = false;
                        MesServerWork.MIS_BASE.Read_FalseGo(OpName, ref isFalse);
                        MesServerWork.MIS_BASE.Read_MesRead(OpName, ref isRead);
                        // Finishes only when both the false-go flag and the read flag are set.
                        // This ends the wait that MesRead leaves for a failed part at a manual PC
                        // station.
                        if (isFalse && isRead)
                        {
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
                            MesServerWork.MIS_BASE.Write_MesReadOver(OpName, true);
                            MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "人工确认不合格放行成功！");
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                MisDataFunDll.MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "WebSubmit", ex.Message);
            }
        }
        private void InitializeSignalToWeb(string Opname)
        {
            int engineTypeID;
            string EngineType;
            string EngineID;
            int PartPallet_Code;
            // Rebuilds the screen state after a page load by reading every handshake flag and
            // sending each one that is set.
            MesServerWork.MIS_BASE.GetEngineTypeFromDB(Opname, out engineTypeID, out EngineType, out EngineID, out PartPallet_Code);
            bool FixAllow;
            bool FixOK;
            bool FixOver;
            bool WorkStart;
            bool PartLoad;
            bool EngineGetOver_PLC;
            bool QualityData_Read;
            bool MesReadOver;
            bool MaterialVerifyOver;
            int QualityMask;
            MesServerWork.MIS_BASE.Read_FixAllow(Opname, out FixAllow);
            MesServerWork.MIS_BASE.Read_FixOK(Opname, out FixOK);
            MesServerWork.MIS_BASE.Read_FixOver(Opname, out FixOver);
            MesServerWork.MIS_BASE.Read_WorkStart(Opname, out WorkStart);
            MesServerWork.MIS_BASE.Read_PartLoad(Opname, out PartLoad);
            MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(Opname, out EngineGetOver_PLC);
            MesServerWork.MIS_BASE.Read_QualityData_Read_CF(Opname, out QualityData_Read);
            MesServerWork.MIS_BASE.Read_MesReadOver(Opname, out MesReadOver);
            MesServerWork.MIS_BASE.Read_MaterialVerifyOver(Opname, out MaterialVerifyOver);
            MesServerWork.MIS_BASE.Read_QualityMask(Opname, out QualityMask);
            bool FalseGO = false;
            MesServerWork.MIS_BASE.Read_FalseGo(Opname, ref FalseGO);
           
            // Flags that are false are not sent, so the screen keeps whatever it held for them.
            // Only a QualityMask of exactly 1 is sent.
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
                SendMessageFun.SendMessage("5123", "1111", Opname);
            }
            if (FixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(FixAllow)), Opname);
            }
            if (QualityData_Read)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(QualityData_Read)), Opname);
                // Shows the confirm box again when a failed part is still waiting at a manual PC
                // station, as MesRead shows it.
                if (FalseGO&& MisDataFunDll.MisDataFun.GetSpecialOpExist(Opname, "人工PC工位")) SendInfomation("showOpWorkFalseGoBox", "1", Opname);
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
            // PlcStatus is always sent as 1 for "true" or "1" in any case, and as 0 for anything
            // else.
            string str = MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(63, Opname);
            if (str.ToLower() != "true" && str.ToLower() != "1")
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
            //发送报警信息
            InitAlarm(Opname);
        }
        private void InitAlarm(string Opname)
        {
            Hashtable ht = null;
            // The alarm table for the station is filled by Alarm_InitAlarm_Send.
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, out ht);
            // Each entry is sent as its own key and value. Hashtable enumeration order is not
            // defined, so alarms may arrive in any order.
            foreach (DictionaryEntry d in ht)
            {
                string key = d.Key.ToString();
                string value = d.Value.ToString();
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(key, value);
            }
        }
        private void WorkStart(object e)
        {
            try
            {
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                string tagValue = eventArgs.TagValue.ToString();
                // Only the exact string "1" counts as the part arriving. "0", "true" or any other
                // text takes the reset branch.
                if (tagValue == "1")
                {

                    String notice = "工件到位！";
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", notice);
                    //上料到位变True 相关条件下工序开始时间为零不是零则追加时间继续算
                    MisDataFunDll.MisDataFun.MOBY_TrayStart_Update(OpName);
                }
                else
                {
                    String notice = "工件离开！";
                    MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", notice);
                    // When the part leaves, the engine type, completion, choice and release flags
                    // are cleared. Process and bolt codes go to 0, the MES engine data is emptied,
                    // and the machine time, NotAllowWork, tag type 31 and the error type are
                    // reset, which leaves the station ready for the next part.
                    MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(OpName, false);
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, false);
                    MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, false);
                    MesServerWork.MIS_BASE.Write_ProcessCode(OpName, 0);
                    MesServerWork.MIS_BASE.Write_BoltCode(OpName, 0);
                    MesServerWork.MIS_BASE.Write_MesReadOver(OpName, false);
                    MesServerWork.MIS_BASE.Write_EngineTypeID_MES(OpName, 0);
                    MesServerWork.MIS_BASE.Write_EngineID_MES(OpName, "");
                    MesServerWork.MIS_BASE.Write_EngineType_MES(OpName, "");
                    MesServerWork.MIS_BASE.Write_OrderForm_MES(OpName, "");
                    MesServerWork.MIS_BASE.Write_MachineTime_ReadOver(OpName, false);
                    MesServerWork.MIS_BASE.Write_NotAllowWork(OpName, false);
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(31, OpName, false);
                    MesServerWork.MIS_BASE.Write_MesErrorType(OpName, 0);
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged as INFO under the fixed name "Function1051", not under
                // the station name.
                MisDataFunDll.MisDataFun.LogRecording_OP("Function1051", "INFO", "WorkStart", ex.Message);
            }
        }

        private void IsOk(object e)
        {
            try
            {
                CustomeEvetnArgs eventArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                // The number is not used; a value that is not a number throws and is dropped
                // silently by the catch.
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                int QualityMask;
                MesServerWork.MIS_BASE.Read_QualityMask(OpName, out QualityMask);
                // The mask is reduced to 1 or 0. For example 2 (from MOM code 13921) or -99 (save
                // withdrawn) is sent as 0.
                if (QualityMask == 1)
                { QualityMask = 1; }
                else
                { QualityMask = 0; }
                //主动发送OK或者NG
                string Message = "MES|QualityMask|" + OpName + "|" + QualityMask.ToString();
                // Sends "MES|QualityMask|Station|1" or "…|0" to the screen without waiting for any
                // request.
                SendMessage.AsyncSendMessage(Message);
            }
            catch (Exception)
            {
            }
        }

    }


}
