/*
 * Takes command strings from the web side, barcode scanners and the PLC and runs the matching
 * handler on the thread pool for each station. FunWork splits each string into device, request
 * type, station and value, builds a CustomeEvetnArgs and queues a handler. The handlers read and
 * write PLC tags through MesServerWork.MIS_BASE, store and query data through MisDataFun, call the
 * entry and exit web services, and push "MES|command|station|value" messages to the operator
 * screen. Handlers share the static per-station hashtables on MIS_BASE: the current tightening
 * group (hashtable_WorkGroupIndex) and the last tightening result (hashtable_QualityMesRead). A
 * part passes through entry (EngineTypeGetOver_PLC or Barcode), the bolt-by-bolt loop
 * (NextWorkStep, FixOK, FixOver) and exit (ConfirmOkGo or FalseGO).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DeviceDriver_BasicData;
using MyLog4Net;
using Newtonsoft.Json;
using MesServerWork;
using MisDataSaveDate;
using MisDataSaveDateMesRead;
using MisDataFunDll;
using System.Threading;

namespace MesServerFunctions
{
    /// <summary>
    /// Each handler gets its station and value from its CustomeEvetnArgs and keeps its per-station
    /// state in MIS_BASE tags and hashtables, not in fields of this class. Because every event is
    /// queued separately on the thread pool, two events for the same station can run at the same
    /// time, and their order depends on when the PLC raises them.
    /// </summary>
    public class FunctionMES
    {
        private Object lockMesRead = new object();
        private Object lockFunWork;
        //需要各功能进程打开，把脚本写在这里，如果脚本过长，可以写在别的.cs文件，在本文件中写接入口
        #region 总程序入口，处理旧的web传递入PLC数据
        public void FunWork(string recData)
        {
            // The command string must yield at least four fields: device, web request type, station and value.
            // For PLC, the value is the JSON of the event args.
            List<string> list = MisDataFun.GetCmdStringList(recData);
            // If the command list has fewer than four entries, list[3] throws
            // ArgumentOutOfRangeException. FunWork does not catch it, so the exception goes back
            // to its caller and no handler is queued.
            string deviceID = list[0];
            string webRequestType = list[1];
            string opName = list[2];
            string recValue = list[3];
            // BarCode and WEB fill this fresh instance. The PLC branch replaces it with the
            // deserialized one, so for PLC events the handlers use the station name from the JSON,
            // not list[2].
            CustomeEvetnArgs e = new CustomeEvetnArgs();
            switch (deviceID)
            {
                // The raw scanned text goes to Barcode unchanged as TagValue. Barcode treats it
                // first as a possible engine ID and then as a pallet or material code.
                case "BarCode":
                    e.OpName = opName;
                    e.TagValue = recValue;
                    fun_Barcode(e);
                    break;
                // The request type and value are joined with '|' because WebSubmit accepts only
                // exactly two '|' fields. For example, type "FixAllow" and value "1" become
                // "FixAllow|1". A value that itself contains '|' gives more than two fields, and
                // WebSubmit then ignores the request.
                case "WEB":
                    e.OpName = opName;
                    e.TagValue = webRequestType + "|" + recValue;
                    fun_WebSubmit(e);
                    break;
                case "PLC":
                    // The JSON must carry TagTypeCodeID, OpName and TagValue. TagTypeCodeID is
                    // turned into a string because the dispatch below switches on string codes.
                    e = JsonConvert.DeserializeObject<CustomeEvetnArgs>(recValue);
                    string tagTypeIDStr = Convert.ToString(e.TagTypeCodeID);
                    // Boolean tag values are rewritten as "0"/"1" because most handlers run
                    // Convert.ToInt32 on TagValue and WorkStart compares it with "1". For example,
                    // a bool true becomes "True", then "true", then "1". Any other value keeps its
                    // original ToString text, such as "0" or "2".
                    string tagValueStr = e.TagValue.ToString().ToLower();
                    switch (tagValueStr)
                    {
                        case "false":
                            tagValueStr = "0";
                            break;
                        case "true":
                            tagValueStr = "1";
                            break;
                        default:
                            tagValueStr = e.TagValue.ToString();
                            break;
                    }
                    e.TagValue = tagValueStr;

                    // Any code not listed, and code "67", is dropped without action. Codes 63 and
                    // 61 are handled inline on this thread; every other listed code is queued on
                    // the thread pool.
                    switch (tagTypeIDStr)
                    {
                        case "2":
                            fun_WorkStart(e);
                            break;
                        case "44":
                            fun_EngineTypeGetOverPLC(e);
                            break;
                        case "51":
                            fun_ConfirmOkGo(e);
                            break;
                        case "8":
                            fun_FalseGo(e);
                            break;
                        case "19":
                            fun_MesRead(e);
                            break;
                        case "20":
                            fun_MesReadOver(e);
                            break;
                        case "21":
                            fun_IsOk(e);
                            break;
                        case "43":
                            PartLoad(e);
                            break;
                        case "65":
                            fun_MesSaveNowData(e);
                            break;
                        case "14":
                            fun_HeartBeatMIS(e);
                            break;
                        case "59":
                            fun_FixOK(e);
                            break;
                        case "67":
                            break;
                        case "63":
                            string plcStatus = "";
                            // This reads the tag for opName as taken from the command list
                            // (list[2]), not from the deserialized event. Both names must match
                            // for the status to refer to the station that raised the event.
                            MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(63, opName, out plcStatus);
                            // "true" or "1" is reported as 1 (running), any other value as 0.
                            if (plcStatus.ToLower() != "true" && plcStatus.ToLower() != "1")
                            {
                                SendMessageFun.SendInfomation("PlcStatus", "0", opName);
                            }
                            else
                            {
                                SendMessageFun.SendInfomation("PlcStatus", "1", opName);
                            }
                            break;
                        case "61":
                            // Clears the station's MES error type to 0 directly on this thread,
                            // without a worker.
                            MesServerWork.MIS_BASE.Write_MesErrorType(opName, 0);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        #region 各task实现函数
        /// <summary>
        /// Each fun_* wrapper queues its handler on the thread pool and returns at once, so FunWork
        /// never waits on PLC writes, database calls or web-service calls. The handlers catch their
        /// own exceptions, so a failing handler does not reach the pool.
        /// </summary>
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            // fun_Barcode is also called from WebSubmit for "Barcode" web commands. Scans from the
            // scanner and scans typed on the screen take the same path.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }
        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }
        public void fun_ConfirmOkGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ConfirmOkGo), e);
        }
        public void fun_FalseGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FalseGO), e);
        }
        public void fun_MesRead(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesRead), e);
        }
        public void fun_MesReadOver(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesReadOver), e);
        }
        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }
        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }
        public void fun_IsOk(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(IsOk), e);
        }
        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(HeartBeat), e);
        }
        public void fun_MesSaveNowData(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesSaveNowData), e);
        }
        public void fun_FixOK(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FixOK), e);
        }
        public void fun_FixOver(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FixOver), e);
        }

        /// <summary>
        /// 扫条码起手
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        /// <param name="engineID"></param>
        private void InitWorkStep(string OpName, int engineTypeID, string engineType, string engineID)
        {
            // Any exception from NextWorkStep is caught and discarded here. Callers such as
            // Barcode and EngineTypeGetOver_PLC_Work therefore go on normally even if the first
            // bolt could not be assigned.
            try
            {
                NextWorkStep(OpName, engineTypeID, engineType, engineID);

            }
            catch (Exception ex)
            {
            }
        }

        private void NextWorkStep(string OpName, int engineTypeID, string engineType, string engineID)
        {
            // 0x200 is the default when the station has no configured property. It equals neither
            // 0x10 nor 0x40, so an unconfigured station does nothing below.
            int workStepProperty = 0x200;
            // The shared tables are built on first use. Every handler that reads a MIS_BASE
            // hashtable checks it for null first and calls InitHashtable_MesServerCode before the
            // lookup.
            if (MesServerWork.MIS_BASE.hashtable_workStepProperty == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }
            if (MesServerWork.MIS_BASE.hashtable_workStepProperty.ContainsKey(OpName))
            {
                workStepProperty = Convert.ToInt32(MesServerWork.MIS_BASE.hashtable_workStepProperty[OpName]);
            }
            // Only stations whose configured property is 0x10 or 0x40 take part in the tightening
            // loop. For example, property 0x10 enters the branch, while 0x20 or the 0x200 default
            // leaves NextWorkStep with nothing written.
            if (workStepProperty == 0x10 || workStepProperty == 0x40)  //拧紧工位
            {
                //获取当前工件下的项序
                int BoltCode = 0;
                int ProcessCode = 0x200;
                bool isHaveNg = false;
                // The helper returns the next unfinished group and socket from the database and
                // also stores that group in hashtable_WorkGroupIndex. FixOK later reads that
                // stored group to know which group its result belongs to. The workStepProperty out
                // value overwrites the local.
                bool isOver = GetShaftWorkingStepIsWorked_WorkGroup(OpName, engineTypeID, engineType, out ProcessCode, out BoltCode, out workStepProperty, out isHaveNg);

                // Position and socket number go to the PLC before FixAllow is set to true. The PLC
                // therefore already holds the target group and socket when tightening becomes
                // allowed.
                if (!isOver)
                {
                    //发送给Web位置信息到操作屏――ShaftPosition
                    SendInfomation("ShaftPosition", "1", OpName);
                    //发送给Web允许 将工位位置 和 套筒号 传递到操作屏
                    SendInfomation("FixAllowGuid", System.Convert.ToString(ProcessCode) + "&" + System.Convert.ToString(BoltCode), OpName);
                    //发送写入位置 和 套筒号到Plc
                    MesServerWork.MIS_BASE.Write_ProcessCode(OpName, ProcessCode);
                    MesServerWork.MIS_BASE.Write_BoltCode(OpName, BoltCode);
                    //允许拧紧
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES允许手动拧紧！位置：" + ProcessCode + "，套筒：" + BoltCode);
                }
                else
                {
                    //全部拧紧完成 允许出站
                    if (!isHaveNg)
                    {
                        // ConfirmOkGo is set and FalseGO is cleared together, so the PLC never
                        // sees both release signals set by this step. When a bolt is marked NG,
                        // neither signal is written here. The station then waits for a web command
                        // such as NgGO, FixAllow or FixAllow_Ng.
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                        MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES所有拧紧任务完成！");
                    }

                }
            }
        }


        /// <summary>
        /// 获取该轴下的工位是否已经工作完成，返回True 工序已完成 False 工序未完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        /// <param name="ProcessCode"></param>
        /// <param name="BoltCode"></param>
        /// <param name="workStepProperty"></param>
        /// <param name="isHaveNg"></param>
        /// <returns></returns>
        private bool GetShaftWorkingStepIsWorked_WorkGroup(string opName, int engineTypeID, string engineType, out int ProcessCode, out int BoltCode, out int workStepProperty, out bool isHaveNg)
        {
            // The out values are given defaults only to satisfy the compiler.
            // MesServer_ShaftPosition_Select_FinishResult assigns all of them on the next line, so
            // the defaults never reach the caller.
            ProcessCode = 0;
            BoltCode = 0;
            workStepProperty = 0;
            bool isOver = true;
            isHaveNg = false;

            // The finished state comes from the database, not the PLC. isOver is true when no
            // group is left to tighten, and isHaveNg reports whether any saved group was judged
            // not OK.
            MisDataFun.MesServer_ShaftPosition_Select_FinishResult(opName, out ProcessCode, out BoltCode, out workStepProperty, out isOver, out isHaveNg);
            if (MesServerWork.MIS_BASE.hashtable_WorkGroupIndex == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }

            // The group is cached only for stations already present in the table; no new key is
            // added. For a station without a key, FixOK falls back to group 1.
            if (MesServerWork.MIS_BASE.hashtable_WorkGroupIndex.ContainsKey(opName))
            {
                MesServerWork.MIS_BASE.hashtable_WorkGroupIndex[opName] = ProcessCode;
            }

            // Called by NextWorkStep, FixOver, FixOK_Ng_Next and InitializeSignalToWeb. After each
            // call the cached group for the station matches the position just reported.
            return isOver;
        }

        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            int mesErrorType = 0;

            // These three database updates run before the screen output and before
            // MesServer_Judge_IsCanWork, so the readiness check below runs after them.
            MisDataFun.MesServer_ProcessList_EngineTypeOver(OpName);
            MisDataFun.MesServer_ShaftPosition_EngineTypeOver(OpName);
            MisDataFun.MesServer_Process_EngineTypeOver(OpName);


            //工况图输出 
            SendMessageFun.SendMessage("5123", "1111", OpName);//出站图输出

            // The repair status read from the PLC is forwarded to the screen as its integer text,
            // for example 0 becomes "0".
            int repairStatusPLC = 0;
            MesServerWork.MIS_BASE.Read_RepairStatus_PLC(OpName, out repairStatusPLC);
            SendMessageFun.SendInfomation("RepairPartStatusPLC", Convert.ToString(repairStatusPLC), OpName);

            // mesErrorType must come back as 1 for work to start. Any other value sends one of the
            // notices below instead.
            MisDataFun.MesServer_Judge_IsCanWork(OpName, out mesErrorType);

            // 判断是否扫描物料码，工件工序开始工作
            string barCodeChecked = "";
            // Tag type 54 holds the PLC's flag that all materials were verified; the existing
            // comment below describes how the PLC sets it.
            MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(54, OpName, out barCodeChecked);
            //现在改为PLC实时传递是否扫描物料标志PLCSCANMATERIAL，验证了所有物料后自动变成“1”
            if (!MisDataFun.GetSpecialOpExist(OpName, "到站扫托盘码")) barCodeChecked = "1";

            // Both conditions must hold. Example: with mesErrorType 1 but barCodeChecked "0" on a
            // pallet-scan station, no bolt is assigned and the operator sees the pallet-comparison
            // notice. With mesErrorType 0 and barCodeChecked "1", the material notice is shown.
            if (mesErrorType == 1 && barCodeChecked == "1")
            {
                InitWorkStep(OpName, EngineTypeID, EngineType, EngineID);
            }
            else
            {
                string str = "请扫描物料!";
                if (barCodeChecked != "1") str = "请扫码进行托盘比对！";
                SendMessageFun.AsyncSendMessage_Notice(OpName, str, "misServer");
                MisDataFun.LogRecording_OP(OpName, "INFO", "barcode", str);
            }

        }

        //前一工序没工作开始工作
        private void EngineTypeGetOver_PLC_Work_two( string OpName)
        {

            // Runs for the web command "twoWork". It follows the same start-up as
            // EngineTypeGetOver_PLC but without the type verification and without the entry
            // web-service request.
            MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");



            //发送给PLC允许写入完成
            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);

            //发送验证发动机机型--获取机型信息
            int EngineTypeID;
            string EngineType;
            string EngineID;
            int PartPallet_Code;
            string outOrderForm;
            // Engine data is read from the PLC first and is used only to reject an empty type or
            // ID. The database lookup below supplies the type values actually used.
            MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code, out outOrderForm);
            //机型为空提示出错
            if (EngineTypeID <= 0 || EngineID == "")
            {
                // Tag type 34 is cleared at the start of the handler and set back to true only on
                // this rejected path. Example: EngineTypeID 0 or an empty EngineID sets it, sends
                // the notice and logs an error.
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);
                string message = string.Format("【{0}】PLC机型写入为空，EngineTypeID：{1}，EngineID：{2}", OpName, EngineTypeID, EngineID);
                SendMessage.AsyncSendMessage_Notice(OpName, message);
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", message);
            }
            else
            {
                //PLC传来跳变量
                MisDataFun.Moby_Select_PDC(EngineID, out outOrderForm, out EngineType, out EngineTypeID);

                // Before this insert, Moby_Select_PDC has replaced the order form, engine type and
                // type ID with the database values for the engine ID. This differs from
                // EngineTypeGetOver_PLC, which keeps the PLC type ID.
                MisDataFun.OpName_MIS_MOBY_Insert(OpName, EngineTypeID, EngineType, EngineID, PartPallet_Code, outOrderForm, 0, 0, "");
                //显示工况图等

                EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, PartPallet_Code, outOrderForm);
            }
        }

        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {         

            // The "twoWorkSkip" web command releases the station at once by setting MesWorkFinish,
            // with no record insert, tightening or exit submission.
            MesServerWork.MIS_BASE.Write_MesWorkFinish(OpName, true);
        }


        /// <summary>
        /// 是否需要返修发现OK 处理方式
        /// </summary>
        /// <param name="OpName"></param>
        private void IsNeedRepaire_OK(string OpName)
        {
        }

        /// <summary>
        /// Sends one screen message for each character of MessageNums, using the character of Value
        /// at the same index. Value must be at least as long as MessageNums. For example, "24" with
        /// "11" sends types 2 and 4, each with "1".
        /// </summary>
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            for (int i = 0; i < MessageNums.Length; i++)
            {
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }

        /// <summary>
        /// 读取数据库信息  发送MES信息 显示位置 名称对应编号 
        /// 0未使用 1工件工艺卡 2物料清单 3发动机图片 4定义表信息(订单)  5出站图 6拧紧操作步骤 7开始工作 8不合格提示 9确定结束
        ///@NET|MES|DeviceInforShow|B2右下装有PCV阀装配工位|工艺卡2|物料清单2|发动机图片2|订单3
        /// B2右下装有PCV阀装配工位 工位的名称
        ///工艺卡2  通过后2位字符串判定，判断需要 显示工况图的图片信息
        ///物料清单2
        ///发动机图片2
        ///订单信息
        /// </summary>
        /// <param name="Num"></param>
        /// <param name="OpName"></param>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            String message;
            string resultInfo = "";
            // Maps one character code to a screen command, for example '2' with "1" builds
            // "MES|MaterialList|OP10|1". For '4' the send result is not kept, so it returns ""
            // like '8' and any unknown code.
            switch (Num)
            {
                case '1':
                    message = "MES|ProcessList|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);//工艺卡
                    break;
                case '2':
                    message = "MES|MaterialList|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);//物料清单
                    break;
                case '3':
                    message = "MES|PicShow|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);//发动机图片
                    break;
                case '4':
                    message = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(message);//定义表信息
                    break;
                case '5':
                    message = "MES|ShowMoby|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);//出站图
                    break;
                case '6':
                    message = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);
                    break;
                case '7':
                    message = "MES|WorkStart|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);//开始工作
                    break;
                case '8'://不合格
                    break;
                case '9':
                    message = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);//允许出站
                    break;
                case 'a':
                    message = "MES|FixAllow|" + OpName + "|" + Value;
                    resultInfo = AsyncSendMessage(message);//是否允许拧紧
                    break;
                default:
                    break;
            }

            return resultInfo;
        }

        private string SendInfomation(string Command, string Value, string OpName)
        {
            // Every screen command uses the layout "MES|command|station|value". For example,
            // SendInfomation("FixAllowGuid", "3&2", "OP10") sends "MES|FixAllowGuid|OP10|3&2".
            string message = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(message);
        }

        /// <summary>
        /// 需确认发送实时数量信息
        /// </summary>
        private void SendActuallyCount(string OpName, int tagValue)
        {
            //完成数量信息传入
            if (tagValue == 0)
            {
                try
                {
                    int lineCount = 0;
                    int partCount = 0;
                    string Message = "MES|ActuallyCount|" + OpName + "|" + lineCount + "&" + partCount;
                    AsyncSendMessage(Message);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// 异步发送消息给Web接口
        /// </summary>
        /// <param name="Message"></param>
        private string AsyncSendMessage(string Message)
        {
            // Returns whatever MIS_SendMessage.asyncSendMessage returns. The Sendmessage and
            // SendInfomation helpers pass that value on to their callers.
            return MIS_SendMessage.asyncSendMessage(Message);
        }

        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            string message = "MES|Notice|" + opname + "|1";
            MIS_SendMessage.asyncSendMessage(message);
        }

        private void asyncSendMessageToMark(string Message)
        {

            string message = Message;
        }

        /// <summary>
        /// 发送打标消息
        /// </summary>
        /// <param name="OpName"></param>
        private void asyncSendMessageLED(string OpName)
        {
            string message = "MIS|" + OpName + "|0|1";
        }

        #endregion
        #endregion

        #region 项目代码
        /// <summary>
        /// 扫描物料 校验托盘码与物料
        /// </summary>
        /// <param name="e"></param>
        public void Barcode(object e)
        {
            try
            {
                // The state object is always the CustomeEvetnArgs queued by fun_Barcode. The
                // scanned code arrives in TagValue, either as the raw scan or as the value after
                // '|' in a web "Barcode" command.
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                String opName = Convert.ToString(_e.OpName);
                string materialCode = Convert.ToString(_e.TagValue);

                int mesErrorType = 0;

                #region 扫描值跳转功能

                // Redirect step: while the part is loaded but MES has not yet confirmed the engine
                // type, the scan is first offered to WriteEngineDataByEngineID as an engine ID. A
                // true result consumes the scan and ends the handler. On false the same code goes
                // on to the pallet and material checks.
                bool plcPartLoad;
                MesServerWork.MIS_BASE.Read_PartLoad(opName, out plcPartLoad);
                bool engineTypeGetOverMES;
                MesServerWork.MIS_BASE.Read_EngineTypeGetOver_MES(opName, out engineTypeGetOverMES);
                if (plcPartLoad && (!engineTypeGetOverMES))
                {
                    if (MisDataBaseFun.WriteEngineDataByEngineID(opName, materialCode)) return;
                }

                #endregion

                #region 判断MES点是否具备申请条件
                bool engineGetOverPLC;
                // No scan can be processed before the PLC has passed the engine type. In that case
                // the operator gets an error notice and the handler returns.
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(opName, out engineGetOverPLC);
                //工件到位，PLC上传打标机型信息 开始申请二维码信息，机型为空返回

                if (!engineGetOverPLC)
                {
                    string message = "【" + opName + "】无法扫码，PLC未传递机型";
                    SendMessageFun.AsyncSendMessage_Notice_Error(opName, message, "条码扫描");
                    MisDataFun.LogRecording_OP(opName, "ERROR", "barcode", message);
                    return;
                }

                int EngineTypeID_PLC;
                string EngineType_PLCString;
                string EngineID_PLCString;
                int PartPallet_Code;
                string outOrderForm;
                // The PLC engine ID is the key for all later checks. Moby_Select_PDC then
                // overwrites the engine type text and order form from the database, while the PLC
                // type ID stays in EngineTypeID_PLC and the database type ID goes to
                // engineTypeID_PDC.
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out EngineTypeID_PLC, out EngineType_PLCString, out EngineID_PLCString, out PartPallet_Code, out outOrderForm);
                int engineTypeID_PDC = 0;
                MisDataFun.Moby_Select_PDC(EngineID_PLCString, out outOrderForm, out EngineType_PLCString, out engineTypeID_PDC);//对号加工单，机型
                #endregion


                #region 调用扫托盘码接口
                // The entry API must report OK before the pallet scan is accepted. If it does not,
                // the scan is dropped without a notice from this method.
                if (!MisDataBaseFun.CheckMesApiIsOk(opName, EngineID_PLCString, "miFindCustomAndSfcData")) return;
                // ScanPalletCode checks the scanned code against the engine ID. A result of 2 ends
                // handling. A result of 3 starts the station's work straight away, and any other
                // value goes on to the material check.
                int palletState = MisDataBaseFun.ScanPalletCode(opName, materialCode, EngineID_PLCString);
                if (palletState == 2) return;
                // Here the record is inserted and work starts without a material check, exactly as
                // after a successful entry in EngineTypeGetOver_PLC. The handler then returns so
                // that the material branch below does not run too.
                if (palletState == 3)//没有工序
                {
                    MisDataFun.OpName_MIS_MOBY_Insert(opName, EngineTypeID_PLC, EngineType_PLCString, EngineID_PLCString, PartPallet_Code, outOrderForm, 0, 0, "");
                    EngineTypeGetOver_PLC_Work(opName, EngineTypeID_PLC, EngineType_PLCString, EngineID_PLCString, PartPallet_Code, outOrderForm);
                    return;
                }
                #endregion

                //取物料校验时 工位延时
                if (MisDataFun.Moby_Select_OP200_DelayResult(opName, EngineID_PLCString) == 1) Thread.Sleep(1000);
                #region 物料匹配校验
                // Before this check the handler waits one second when
                // Moby_Select_OP200_DelayResult returns 1 for the station and engine. The check
                // receives the scanned code and the engine ID and reports the material's type,
                // state and batch.
                int materialTypeID = 0;
                bool isMaterialOk = false;
                bool isMaterialRepeat = false;
                bool isMaterialOver = false;
                string materialName = null;
                string materialRule = null;
                string materialBatch = null;
                int materialCount = 0;
                bool IsSaveBarCode = false; //需要处理 DM里 四个bool值
                // The start decision that follows comes from MesServer_Judge_IsCanWork, which is
                // queried after this check has run for the scanned material.
                MisDataFun.PartMaterial_DM_Check(opName, materialCode, EngineID_PLCString, out materialTypeID, out isMaterialOk, out isMaterialRepeat, out isMaterialOver, out materialName, out materialRule, out materialBatch, out materialCount, out IsSaveBarCode);
                #endregion

                #region 判断进站条件 4标志位全部满足
                //判断是否满足开始工作条件
                MisDataFun.MesServer_Judge_IsCanWork(opName, out mesErrorType);

                // Each scan runs the whole check again. The scan that completes the last required
                // material gets mesErrorType 1 and starts the first bolt, while earlier scans only
                // produce the "continue scanning" notice.
                if (mesErrorType == 1)
                {
                    //发送消息给工位机条码信息 同时发送工位名
                    SendMessageFun.SendMessage("2", "11", opName);
                    //开始工作
                    InitWorkStep(opName, EngineTypeID_PLC, EngineType_PLCString, EngineID_PLCString);
                }
                else
                {
                    SendMessageFun.AsyncSendMessage_Notice(opName, "请继续扫描物料！", "misServer");
                }
                #endregion
            }
            catch (Exception ex)
            {
            }
        }

        private void ConfirmOkGo(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                // TagValue is "0" or "1" after the bool normalisation in FunWork. Only the rising
                // value 1 submits the part, and 0 is ignored.
                int tagValue = Convert.ToInt32(_e.TagValue);
                if (tagValue == 1)
                {
                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int partPallet_Code;
                    string orderForm;
                    // The exit uses the engine ID as the PLC reports it now, with no database
                    // lookup, so the PLC must still hold the part's data when the OK exit is
                    // triggered.
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);
                    // The OK path passes 1 to both Material_Insert and WorkStartInsert. FalseGO
                    // passes 2 and uses Material_Insert_NG, which keeps OK and NG parts apart in
                    // these records.
                    MisDataFun.Material_Insert(opName, 1);
                    if (MisDataFun.GetSpecialOpExist(opName, "涂胶时间差校验")) MisDataFun.CheckTJTimeAndSave(opName, engineID, "", 1, 1);
                    // Each character pairs with the same position in the value: '2' with '1' sends
                    // MaterialList "1", and '4' with '1' sends OrderFormList "1".
                    Sendmessage("24", "11", opName);
                    MisDataFun.WorkStartInsert(opName, 1);

                    //出站提交质量数据
                    DataTable qualityTable = null;
                    string code = null;
                    string message = null;
                    MisDataFun.GetPartQualityGroupParams(opName, engineID, out qualityTable);
                    // This assumes the query always fills the table. A null table throws here, and
                    // the catch logs the exception, so no completion is sent.
                    if (qualityTable.Rows.Count > 0)
                    {
                        // When quality parameters exist they are sent with the exit via
                        // dataCollectForSfcEx. Otherwise a plain sfcComplete is sent. Both pass 1
                        // as the OK flag, while FalseGO passes 0.
                        MisDataSaveDate.CallWebService.Call_dataCollectForSfcEx(opName, engineID, qualityTable, 1, out code, out message);
                    }
                    else
                    {
                        MisDataSaveDate.CallWebService.Call_sfcComplete(opName, engineID, 1, out code, out message);
                    }

                    // Only code "0" releases the part through MesWorkFinish. Code "13921" is
                    // logged as a failed quality judgement and sets tag type 8, the type FunWork
                    // routes to FalseGO. Any other code logs the exit failure and leaves the
                    // station unreleased.
                    if (code == "0")
                    {
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES保存数据完成！");
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES工作完成！");
                        MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, true);
                    }
                    else if (code == "13921")
                    {
                        MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(8, opName, true);
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "质量判定不合格！");
                    }
                    else
                    {
                        string str = "出站失败：" + engineID + "，code：" + code + "，message：" + message;
                        MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", str);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch logs the exception text under the station name, including a null
                // quality table from GetPartQualityGroupParams. After a failure MesWorkFinish is
                // not written.
                MisDataFun.LogRecording_OP(((CustomeEvetnArgs)e).OpName, "ERROR", "ConfirmOkGo", ex.Message);
            }
        }

        private void EngineTypeGetOver_PLC(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                // A value of 1 means the PLC has delivered the engine type. Any other value is the
                // cancel case below, which clears FixAllow and NotAllowWork for the station.
                if (tagValue == 1)
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC传递机型！");
                    //发送给PLC允许写入完成
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, opName, false);

                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int partPallet_Code;
                    string orderForm;
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);
                    int engineTypeID_PDC = 0;
                    // Only the order form and type text are taken from the database here. The type
                    // ID looked up goes to engineTypeID_PDC, so EngineTypeVerify checks the PLC's
                    // engineTypeID.
                    MisDataFun.Moby_Select_PDC(engineID, out orderForm, out engineType, out engineTypeID_PDC);

                    // Either verification returning false ends the handler before the entry
                    // request. No entry is logged and no work starts.
                    if (!MisDataBaseFun.EngineTypeVerify(opName, engineID, engineTypeID)) return;
                    if (!MisDataBaseFun.NotAllowWorkVerify(opName, engineID)) return;

                    //进站申请
                    string code = null;
                    string message = null;
                    // The entry request is sent with the engine ID. On code "0" the station record
                    // is inserted and start-up runs; on any other code only the failure is logged.
                    // The web command "ContinueMatch|1" queues this handler again with TagValue
                    // "1", which retries the whole entry.
                    MisDataSaveDate.CallWebService.Call_miFindCustomAndSfcData(opName, engineID, out code, out message);
                    if (code == "0")
                    {
                        string str = "进站成功：" + engineID;
                        MisDataFun.LogRecording_OP(opName, "INFO", "MOM", str);
                        MisDataFun.OpName_MIS_MOBY_Insert(opName, engineTypeID, engineType, engineID, partPallet_Code, orderForm, 0, 0, "");
                        EngineTypeGetOver_PLC_Work(opName, engineTypeID, engineType, engineID, partPallet_Code, orderForm);
                    }
                    else
                    {
                        string str = "进站失败：" + engineID + "，code：" + code + "，message：" + message;
                        MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", str);
                    }
                }
                else
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC传递机型取消！");
                    MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
                    MesServerWork.MIS_BASE.Write_NotAllowWork(opName, false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void FalseGO(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                if (tagValue == 1)
                {
                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int partPallet_Code;
                    string orderForm;
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);
                    // The NG path records materials with Material_Insert_NG and passes 2 to
                    // WorkStartInsert, where ConfirmOkGo passes 1.
                    MisDataFun.Material_Insert_NG(opName, 2);
                    if (MisDataFun.GetSpecialOpExist(opName, "涂胶时间差校验")) MisDataFun.CheckTJTimeAndSave(opName, engineID, "", 1, 1);
                    MisDataFun.WorkStartInsert(opName, 2);
                    Sendmessage("24", "11", opName);

                    bool confirmOkGo = false;
                    // When the ConfirmOkGo tag is still set, the quality submission is skipped.
                    // Only the reset of tag type 51 and the release below run.
                    MesServerWork.MIS_BASE.Read_ConfirmOkGo(opName, out confirmOkGo);
                    if (!confirmOkGo)
                    {
                        DataTable qualityTable = null;
                        string code = null;
                        string message = null;
                        MisDataFun.GetPartQualityGroupParams(opName, engineID, out qualityTable);
                        if (qualityTable.Rows.Count > 0)
                        {
                            MisDataSaveDate.CallWebService.Call_dataCollectForSfcEx(opName, engineID, qualityTable, 0, out code, out message);
                        }
                        else
                        {
                            MisDataSaveDate.CallWebService.Call_sfcComplete(opName, engineID, 0, out code, out message);
                        }

                        // Code "13921" writes 2 to OpNameIsOk and still continues to the release.
                        // Code "0" continues directly. Any other code logs and returns before the
                        // tag reset, so the station stays held.
                        if (code == "13921")
                        {
                            MesServerWork.MIS_BASE.Write_OpNameIsOk(opName, 2);
                        }
                        else if (code != "0")
                        {
                            string str = "出站失败：" + engineID + "，code：" + code + "，message：" + message;
                            MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", str);
                            return;
                        }
                        MisDataFun.LogRecording_OP(opName, "INFO", "FalseGO", "MES保存数据完成！");
                        MisDataFun.LogRecording_OP(opName, "INFO", "FalseGO", "MES工作完成，不合格放行！");
                    }

                    // Tag type 51 is the type FunWork routes to ConfirmOkGo. It is cleared so the
                    // OK signal is not left set beside the NG release.
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(51, opName, false);
                    // On stations configured as manual PC stations the release is held for the
                    // operator: the screen shows the confirmation box and MesWorkFinish is not
                    // written. The web command "OpWorkFalseGoByWeb" later writes it, but only
                    // while the FalseGo tag is set.
                    if (MisDataFun.GetSpecialOpExist(opName, "人工PC工位"))
                    {
                        SendInfomation("showOpWorkFalseGoBox", "1", opName);
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", engineID + " 产品不合格 待人工确认后不合格放行！");
                        return;
                    }
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void FixOK(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                int engineTypeID;
                string engineType;
                string engineID;
                int partPallet_Code;
                // Engine data for tightening comes from the database record, not the PLC. It is
                // read before the branch, so the 0 path also reads it.
                MesServerWork.MIS_BASE.GetEngineTypeFromDB(opName, out engineTypeID, out engineType, out engineID, out partPallet_Code);
                // The falling edge of this tag (value 0) drives the next step. It clears FixOver
                // and queues FixOver with TagValue "1", which picks the next bolt using the result
                // cached on the rising edge.
                if (tagValue == 0)
                {
                    MesServerWork.MIS_BASE.Write_FixOver(opName, false);
                    _e.TagValue = "1";
                    fun_FixOver(_e);
                    return;
                }

                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC本次拧紧完成！");
                // FixAllow is cleared first, so no further tightening is allowed until FixOver or
                // a web command has chosen the next position.
                MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
                if (MesServerWork.MIS_BASE.hashtable_WorkGroupIndex == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                // Group 1 is the fallback when the station has no cached group. Because
                // GetTagValue clears old quality data for any group not greater than 1, a missing
                // cache entry also clears the engine's earlier tightening data.
                int processCode = 1;
                if (MesServerWork.MIS_BASE.hashtable_WorkGroupIndex.ContainsKey(opName))
                {
                    processCode = Convert.ToInt32(MesServerWork.MIS_BASE.hashtable_WorkGroupIndex[opName]);
                }

                //保存本次拧紧结果
                int fixResult = GetTagValue(opName, engineTypeID, engineType, engineID, processCode, partPallet_Code);
                SendInfomation("ShowTimelyQuality_Tight", processCode + "&" + fixResult, opName);
                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC本次拧紧结果！" + fixResult);
                bool isUpdate = true;
                MisDataFun.MesServer_ShaftPosition_Update(opName, processCode, fixResult, out isUpdate);
                if (MesServerWork.MIS_BASE.hashtable_QualityMesRead == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                // The result is cached here for FixOver, before FixOver is raised, so the handler
                // the PLC's answer starts reads this bolt's result. If the station has no key,
                // FixOver falls back to assuming 1 (OK).
                if (MesServerWork.MIS_BASE.hashtable_QualityMesRead.ContainsKey(opName))
                {
                    MesServerWork.MIS_BASE.hashtable_QualityMesRead[opName] = fixResult;
                }
                // FixOver is set only after the result is saved and cached. When the PLC then
                // drops the FixOK tag, the FixOver handler finds the database and the cache up to
                // date.
                MesServerWork.MIS_BASE.Write_FixOver(opName, true);
                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES保存本次拧紧数据完成！");
            }
            catch (Exception ex)
            {
            }
        }

        private void FixOver(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                if (tagValue == 1)
                {
                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int partPallet_Code;
                    MesServerWork.MIS_BASE.GetEngineTypeFromDB(opName, out engineTypeID, out engineType, out engineID, out partPallet_Code);
                    // With no cached result the bolt counts as OK (1), and the next position is
                    // released.
                    int fixResult = 1;
                    if (MesServerWork.MIS_BASE.hashtable_QualityMesRead == null)
                    {
                        MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                    }
                    if (MesServerWork.MIS_BASE.hashtable_QualityMesRead.ContainsKey(opName))
                    {
                        fixResult = Convert.ToInt32(MesServerWork.MIS_BASE.hashtable_QualityMesRead[opName]);
                    }

                    int workStepProperty = 0;
                    int BoltCode = 0;
                    int ProcessCode = 0;
                    bool isHaveNg = false;
                    // The next group is read again from the database after FixOK's update. A bolt
                    // just saved as not OK can therefore still leave isOver false.
                    bool isOver = GetShaftWorkingStepIsWorked_WorkGroup(opName, engineTypeID, engineType, out ProcessCode, out BoltCode, out workStepProperty, out isHaveNg);
                    if (!isOver)
                    {
                        //本次拧紧合格 才允许下一颗
                        if (fixResult == 1)
                        {
                            // These writes repeat NextWorkStep's first-bolt sequence for the next
                            // group. When fixResult is 2, nothing is written and FixAllow stays
                            // false until the web command FixAllow (WorkAgain) or FixAllow_Ng
                            // (FixOK_Ng_Next) is sent.
                            SendInfomation("FixAllowGuid", System.Convert.ToString(ProcessCode) + "&" + System.Convert.ToString(BoltCode), opName);
                            MesServerWork.MIS_BASE.Write_ProcessCode(opName, ProcessCode);
                            MesServerWork.MIS_BASE.Write_BoltCode(opName, BoltCode);
                            MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                            MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES允许手动拧紧！位置：" + ProcessCode + "，套筒：" + BoltCode);
                        }
                    }
                    else
                    {
                        // With every group done and none NG, the station gets the OK release. With
                        // an NG group, no release signal is written and the operator must choose
                        // NgGO or a retry.
                        if (!isHaveNg)
                        {
                            MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, true);
                            MesServerWork.MIS_BASE.Write_FalseGO(opName, false);
                            MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES所有拧紧任务完成！");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 重新拧紧当前位置
        /// </summary>
        /// <param name="OpName"></param>
        private void WorkAgain(string OpName)
        {
            try
            {
                // FixAllow is dropped before the retry position is read, so the PLC cannot tighten
                // while the position is being reset.
                MesServerWork.MIS_BASE.Write_FixAllow(OpName, false);
                int BoltCode = 0;
                int ProcessCode = 0;
                MesServerWork.MIS_BASE.Read_BoltCode(OpName, out BoltCode);
                MesServerWork.MIS_BASE.Read_ProcessCode(OpName, out ProcessCode);
                // The retry uses the position and socket the PLC currently holds. If either is 0,
                // as after WorkStart's departure reset, nothing further happens.
                if (BoltCode > 0 && ProcessCode > 0)
                {
                    if (MesServerWork.MIS_BASE.hashtable_WorkGroupIndex.ContainsKey(OpName))
                    {
                        MesServerWork.MIS_BASE.hashtable_WorkGroupIndex[OpName] = ProcessCode;
                    }
                    // The database is told to allow this group again, and the cache is pointed at
                    // it, so the next FixOK saves its result under the same group.
                    MisDataFun.MesServer_ShaftPosition_FixAllow_Again(OpName, ProcessCode);
                    SendInfomation("FixAllowGuid", System.Convert.ToString(ProcessCode) + "&" + System.Convert.ToString(BoltCode), OpName);
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                    MisDataFun.LogRecording_OP(OpName, "WARNING", "MIS", "位置" + ProcessCode + "套筒号" + BoltCode + " 重新拧紧开始！");
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 跳过不合格的一颗，进入下一颗拧紧
        /// </summary>
        /// <param name="OpName"></param>
        private void FixOK_Ng_Next(string OpName)
        {
            try
            {
                int engineTypeID;
                string engineType;
                string engineID;
                int partPallet_Code;
                MesServerWork.MIS_BASE.GetEngineTypeFromDB(OpName, out engineTypeID, out engineType, out engineID, out partPallet_Code);
                int workStepProperty = 0;
                int BoltCode = 0;
                int ProcessCode = 0;
                bool isHaveNg = false;
                // Unlike FixOver, the next position is released whatever the last bolt's result
                // was. This is how the operator moves past an NG bolt.
                bool isOver = GetShaftWorkingStepIsWorked_WorkGroup(OpName, engineTypeID, engineType, out ProcessCode, out BoltCode, out workStepProperty, out isHaveNg);
                // When no group is left, nothing is written here, and ConfirmOkGo is not set
                // either, so the release comes from the web side.
                if (!isOver)
                {
                    SendInfomation("FixAllowGuid", System.Convert.ToString(ProcessCode) + "&" + System.Convert.ToString(BoltCode), OpName);
                    MesServerWork.MIS_BASE.Write_ProcessCode(OpName, ProcessCode);
                    MesServerWork.MIS_BASE.Write_BoltCode(OpName, BoltCode);
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES允许跳过前一颗手动拧紧！位置：" + ProcessCode + "，套筒：" + BoltCode);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void MesSaveNowData(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                // The real-time quality data is sent to the screen as the last field of the
                // "MES|ShowTimelyQuality_Resources|station|data" message.
                string qualityData = MisDataSaveDateMesRead.Funtion.GetRealTimeQualityData(opName);
                SendMessage.AsyncSendMessage("MES|ShowTimelyQuality_Resources|" + opName + "|" + qualityData);
            }
            catch (Exception ex)
            {
            }
        }

        private void HeartBeat(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                // The PLC heartbeat value is written back unchanged to tag type 15. For example, a
                // PLC value of 1 writes 1 and a later 0 writes 0.
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(15, opName, tagValue);
            }
            catch (Exception ex)
            {
            }
        }

        private void MesRead(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                if (tagValue == 1)
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MesRead", "PLC允许保存数据！");
                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int partPallet_Code;
                    string orderForm;
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);
                    MisDataFun.Moby_Select_PDC(engineID, out orderForm, out engineType, out engineTypeID);
                    // OpNameIsOk is set to -99 and, one second later, to 1. The tag therefore
                    // changes value even if it already held 1 from the previous part.
                    MesServerWork.MIS_BASE.Write_OpNameIsOk(opName, -99);
                    Thread.Sleep(1000);
                    MesServerWork.MIS_BASE.Write_OpNameIsOk(opName, 1);
                }
                else
                {
                    // When the PLC withdraws MesRead, both MesReadOver and MesWorkFinish are
                    // cleared, so neither stays set into the next cycle.
                    MesServerWork.MIS_BASE.Write_MesReadOver(opName, false);
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, false);
                    MisDataFun.LogRecording_OP(opName, "INFO", "MesRead", "PLC允许保存数据取消！");
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void MesReadOver(object e)
        {
        }

        private void PartLoad(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
            }
            catch (Exception ex)
            {
                MyLogHelper.Error("PartLoad", ex.Message);
                MisDataFun.LogRecording_OP("Function1051", "INFO", "PartLoad", ex.Message);
            }
        }

        private void WebSubmit(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                string recValue = Convert.ToString(_e.TagValue);
                string engineID = "";
                // The value must be exactly "command|value", as built by FunWork's WEB branch. For
                // example, "IsNeedRepaire|1" gives command "IsNeedRepaire" and value "1"; anything
                // else returns at once.
                string[] recList = recValue.Split('|');
                if (recList.Length != 2) return;
                string command = recList[0];
                string commandValue = recList[1];
                // The '&' count is used only by "Barcode": a value such as "A&B" gives 2 and is
                // rejected, so only a single code is scanned.
                int valueCount = commandValue.Split('&').Length;
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                // The engine ID comes from the shared cache when the station has an entry and
                // stays "" otherwise. "NgGO" replaces it with the PLC's current engine ID.
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(opName))
                {
                    engineID = MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID[opName].ToString();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                // These args carry the command value as TagValue for the handlers queued from here
                // ("Barcode" and "ContinueMatch"). The other commands use opName and commandValue
                // directly.
                CustomeEvetnArgs args = new CustomeEvetnArgs();
                args.OpName = opName;
                args.TagValue = commandValue;
                string notice;
                bool workStart;
                switch (command)
                {
                    case "Barcode":
                        if (valueCount > 1) return;
                        fun_Barcode(args);
                        break;
                    case "ConfirmOkGo":
                        // This command pulses ConfirmOkGo for one second with FalseGO cleared.
                        // FalseGO and NgGO instead leave FalseGO set until WorkStart resets it.
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, true);
                        MesServerWork.MIS_BASE.Write_FalseGO(opName, false);
                        Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                        break;
                    case "FalseGO":
                        MesServerWork.MIS_BASE.Write_FalseGO(opName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                        break;
                    // The NG record is written before FalseGO is set, using the engine ID read
                    // from the PLC now.
                    case "NgGO":
                        MesServerWork.MIS_BASE.Read_EngineID(opName, out engineID);
                        MisDataFun.TightenNoOkRecord(opName, engineID);
                        MesServerWork.MIS_BASE.Write_FalseGO(opName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                        break;
                    // "FixAllow" retries the current position (WorkAgain), and "FixAllow_Ng" skips
                    // to the next unfinished one (FixOK_Ng_Next). These are the two ways on after
                    // FixOver has held back a not-OK bolt.
                    case "FixAllow":
                        WorkAgain(opName);
                        break;
                    case "FixAllow_Ng":
                        FixOK_Ng_Next(opName);
                        break;
                    case "RepairUplineMES":
                        MesServerWork.MIS_BASE.Write_RepairUpline_MES(opName, true);
                        break;
                    // Normal and UnNormal are always written as a complementary pair, 1/0 or 0/1,
                    // so the PLC never sees both set by these commands.
                    case "Normal":
                        MesServerWork.MIS_BASE.Write_Normal(opName, 1);
                        MesServerWork.MIS_BASE.Write_UnNormal(opName, 0);
                        break;
                    case "UnNormal":
                        MesServerWork.MIS_BASE.Write_Normal(opName, 0);
                        MesServerWork.MIS_BASE.Write_UnNormal(opName, 1);
                        break;
                    case "ResetDevice":
                        MesServerWork.MIS_BASE.Write_ResetDevice(opName, true);
                        Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_ResetDevice(opName, false);
                        break;
                    // A value of 1 writes pallet info 3 and the pallet update flag, and a value of
                    // 0 releases the station. Other numbers do nothing, and non-numeric text
                    // throws, which the catch absorbs.
                    case "IsNeedRepaire":
                        if (Convert.ToInt32(commandValue) == 1)
                        {
                            MesServerWork.MIS_BASE.Write_PalletInfo(opName, 3);
                            MesServerWork.MIS_BASE.Write_UpdatePalletOK(opName, true);
                            IsNeedRepaire_OK(opName);
                        }
                        else if (Convert.ToInt32(commandValue) == 0)
                        {
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, true);
                        }
                        break;
                    case "PalletGO":
                        if (Convert.ToInt32(commandValue) == 1)
                        {
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, true);
                        }
                        break;
                    case "ContinueMatch":
                        fun_EngineTypeGetOverPLC(args);
                        break;
                    case "IniSingalToWeb":
                        InitializeSignalToWeb(opName);
                        break;
                    case "checkWorkOver":
                        break;
                    // Requesting part load again is allowed only while the WorkStart tag shows a
                    // part present. It then writes 1 to tag type 35; otherwise the operator is
                    // told that no part is present.
                    case "againPartLoad":
                        MesServerWork.MIS_BASE.Read_WorkStart(opName, out workStart);
                        if (workStart)
                        {
                            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(35, opName, 1);
                            notice = "【" + opName + "】重新申请上线完成！";
                            SendMessage.AsyncSendMessage_Notice(opName, notice);
                        }
                        else
                        {
                            notice = "【" + opName + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opName, notice);
                        }
                        break;
                    // Skipping sets in one go every signal the normal cycle would raise (engine
                    // confirmed, FixAllow, tag type 30, MesReadOver, MesWorkFinish), but only
                    // while a part is present.
                    case "skipWork":
                        MesServerWork.MIS_BASE.Read_WorkStart(opName, out workStart);
                        if (workStart)
                        {
                            MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(opName, true);
                            MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(30, opName, 1);
                            MesServerWork.MIS_BASE.Write_MesReadOver(opName, true);
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, true);
                            notice = "【" + opName + "】跳过交互完成！";
                            SendMessage.AsyncSendMessage_Notice(opName, notice);
                        }
                        else
                        {
                            notice = "【" + opName + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opName, notice);
                        }
                        break;
                    case "twoWorkSkip":
                        EngineTypeGetOver_PLC_Work_Skip(opName);
                        break;
                    case "twoWork":
                        EngineTypeGetOver_PLC_Work_two(opName);
                        break;
                    // Only the FalseGo tag decides here. The release is written only when it is
                    // set, which matches the hold that FalseGO leaves on manual PC stations.
                    case "OpWorkFalseGoByWeb":
                        bool falseGo = false;
                        bool mesRead = false;
                        MesServerWork.MIS_BASE.Read_FalseGo(opName, ref falseGo);
                        MesServerWork.MIS_BASE.Read_MesRead(opName, ref mesRead);
                        if (falseGo)
                        {
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, true);
                            MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "人工确认不合格放行成功！");
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 将当前工位信号状态同步到Web
        /// </summary>
        /// <param name="Opname"></param>
        private void InitializeSignalToWeb(string Opname)
        {
            int engineTypeID;
            string engineType;
            string engineID;
            int partPallet_Code;
            int ProcessCode;
            int BoltCode;
            int workStepProperty;
            bool isHaveNg;
            bool fixAllow, fixOK, fixOver, workStart, partLoad, engineGetOverPLC, qualityDataRead, mesReadOver, materialVerifyOver;
            int qualityMask;
            // The PLC's communication state (type 63), as FunWork reports its changes.
            string plcStatus = MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(63, Opname);
            // All states are read first and sent afterwards, so the screen gets one snapshot. This
            // runs for the web command "IniSingalToWeb". For most flags only true values are sent,
            // and false flags send nothing.
            MesServerWork.MIS_BASE.GetEngineTypeFromDB(Opname, out engineTypeID, out engineType, out engineID, out partPallet_Code);
            MesServerWork.MIS_BASE.Read_FixAllow(Opname, out fixAllow);
            MesServerWork.MIS_BASE.Read_FixOK(Opname, out fixOK);
            MesServerWork.MIS_BASE.Read_FixOver(Opname, out fixOver);
            MesServerWork.MIS_BASE.Read_WorkStart(Opname, out workStart);
            MesServerWork.MIS_BASE.Read_PartLoad(Opname, out partLoad);
            MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(Opname, out engineGetOverPLC);
            MesServerWork.MIS_BASE.Read_QualityData_Read_CF(Opname, out qualityDataRead);
            MesServerWork.MIS_BASE.Read_MesReadOver(Opname, out mesReadOver);
            MesServerWork.MIS_BASE.Read_MaterialVerifyOver(Opname, out materialVerifyOver);
            MesServerWork.MIS_BASE.Read_QualityMask(Opname, out qualityMask);
            bool falseGo = false;
            MesServerWork.MIS_BASE.Read_FalseGo(Opname, ref falseGo);

            if (workStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(workStart)), Opname);
            }
            if (partLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(partLoad)), Opname);
            }
            if (engineGetOverPLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(engineGetOverPLC)), Opname);
                SendMessageFun.SendMessage("5123", "1111", Opname);
                // The tightening guide is rebuilt only once the PLC has passed the engine type.
                // This call also updates the cached group to the database's next unfinished
                // position.
                bool isOver = GetShaftWorkingStepIsWorked_WorkGroup(Opname, engineTypeID, engineType, out ProcessCode, out BoltCode, out workStepProperty, out isHaveNg);
                // While FixAllow is set, the current group is shown with status 0 (in progress).
                // When FixAllow is off and OP_Tight_isShowAgainWork is true, it is shown with
                // status 2, the same value GetTagValue returns for a not-OK bolt.
                if (fixAllow)
                {
                    if (!isOver)
                    {
                        SendMessageFun.SendInfomation("ShaftPosition", "1", Opname);
                        SendMessageFun.SendInfomation("ShowTimelyQuality_Tight", ProcessCode + "&" + 0, Opname);
                        SendMessageFun.SendInfomation("FixAllowGuid", Convert.ToString(ProcessCode) + "&" + Convert.ToString(BoltCode), Opname);
                    }
                }
                else
                {
                    if (MisDataFun.OP_Tight_isShowAgainWork(Opname))
                    {
                        SendMessageFun.SendInfomation("ShaftPosition", "1", Opname);
                        SendMessageFun.SendInfomation("ShowTimelyQuality_Tight", ProcessCode + "&" + 2, Opname);
                        SendMessageFun.SendInfomation("FixAllowGuid", Convert.ToString(ProcessCode) + "&" + Convert.ToString(BoltCode), Opname);
                    }
                }
            }
            if (fixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(fixAllow)), Opname);
            }
            if (qualityDataRead)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(qualityDataRead)), Opname);
            }
            if (falseGo && MisDataFun.GetSpecialOpExist(Opname, "人工PC工位")) SendInfomation("showOpWorkFalseGoBox", "1", Opname);
            if (mesReadOver)
            {
                SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(mesReadOver)), Opname);
            }
            if (materialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(materialVerifyOver)), Opname);
            }
            if (qualityMask == 1)
            {
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(qualityMask), Opname);
            }
            // Same mapping as FunWork's code 63: "true" or "1", in any case, sends 1, and any
            // other text sends 0.
            if (plcStatus.ToLower() != "true" && plcStatus.ToLower() != "1")
            {
                SendMessageFun.SendInfomation("PlcStatus", "0", Opname);
            }
            else
            {
                SendMessageFun.SendInfomation("PlcStatus", "1", Opname);
            }
            if (fixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(fixAllow)), Opname);
            }
            if (fixOK)
            {
                SendMessageFun.SendInfomation("FixOK", Convert.ToString(Convert.ToInt32(fixOK)), Opname);
            }
            if (fixOver)
            {
                SendMessageFun.SendInfomation("FixOver", Convert.ToString(Convert.ToInt32(fixOver)), Opname);
            }
            // Alarms are sent last, after all signal states.
            InitAlarm(Opname);
        }

        private void InitAlarm(string Opname)
        {
            Hashtable alarmTable = null;
            // Alarm_InitAlarm_Send fills the table for the station. Each key and value is then
            // sent on as its own alarm message.
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, out alarmTable);
            foreach (DictionaryEntry entry in alarmTable)
            {
                string alarmKey = entry.Key.ToString();
                string alarmValue = entry.Value.ToString();
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(alarmKey, alarmValue);
            }
        }

        private void WorkStart(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                string tagValue = _e.TagValue.ToString();
                // TagValue is compared as a string, which works because FunWork has already turned
                // bools into "0"/"1". Any value other than "1", including "0", is treated as the
                // part leaving.
                if (tagValue == "1")
                {
                    string str = "工件到位！";
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", str);
                    // On arrival both release signals are cleared, so a release left from the
                    // previous part cannot let the new one go.
                    MesServerWork.MIS_BASE.Write_FalseGO(opName, false);
                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                    MisDataFun.MOBY_TrayStart_Update(opName);
                }
                else
                {
                    string str = "工件离开！";
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", str);
                    //工件离开 复位所有信号
                    MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(opName, false);
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, false);
                    MesServerWork.MIS_BASE.Write_FalseGO(opName, false);
                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                    MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
                    MesServerWork.MIS_BASE.Write_FixOver(opName, false);
                    MesServerWork.MIS_BASE.Write_ProcessCode(opName, 0);
                    MesServerWork.MIS_BASE.Write_BoltCode(opName, 0);
                    MesServerWork.MIS_BASE.Write_MesReadOver(opName, false);
                    MesServerWork.MIS_BASE.Write_EngineTypeID_MES(opName, 0);
                    MesServerWork.MIS_BASE.Write_EngineID_MES(opName, "");
                    MesServerWork.MIS_BASE.Write_EngineType_MES(opName, "");
                    MesServerWork.MIS_BASE.Write_OrderForm_MES(opName, "");
                    MesServerWork.MIS_BASE.Write_MachineTime_ReadOver(opName, false);
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(77, opName, 0);
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(88, opName, 0);
                    MesServerWork.MIS_BASE.Write_NotAllowWork(opName, false);
                    MesServerWork.MIS_BASE.Write_MesErrorType(opName, 0);
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP("Function1051", "INFO", "WorkStart", ex.Message);
            }
        }

        private void IsOk(object e)
        {
            try
            {
                CustomeEvetnArgs _e = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(_e.OpName);
                int tagValue = Convert.ToInt32(_e.TagValue);
                int qualityMask;
                MesServerWork.MIS_BASE.Read_QualityMask(opName, out qualityMask);
                // The mask is sent to the screen as 1 only when the PLC value is exactly 1. Any
                // other value, for example 2 or -1, is sent as 0.
                if (qualityMask == 1)
                {
                    qualityMask = 1;
                }
                else
                {
                    qualityMask = 0;
                }
                string message = "MES|QualityMask|" + opName + "|" + qualityMask;
                SendMessage.AsyncSendMessage(message);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 读取本次拧紧结果并保存，返回1 合格 2 不合格
        /// </summary>
        private int GetTagValue(string opName, int engineTypeID, string engineType, string engineID, int ProcessCode, int PartPallet_Code)
        {
            // 2 (not OK) is the default, so a missing step table or a group with no matching row
            // is saved as a failed bolt.
            int fixResult = 2;
            DataTable workingStepTable = null;
            // The working-step rows are selected by station and engine type ID, and each row
            // carries its group number in the column "组号".
            ShaftPosition.ShaftPosition_Select_WorkingStep(opName, engineTypeID, out workingStepTable);
            if (workingStepTable != null)
            {
                //第一组时清除旧的质量数据
                if (!(ProcessCode > 1))
                {
                    MisDataFun.BaseData_tagTable_QualityData_B5A_SubTable_Delete(engineID, opName);
                }
                // Every row whose group matches runs GetTagValue_DCT, which reads the PLC and
                // saves data again, and the last match decides the result. Example: rows for
                // groups 1, 2 and 3 with ProcessCode 2 give one call. A DCT result of 0 (tags
                // missing) becomes 2.
                for (int i = 0; i < workingStepTable.Rows.Count; i++)
                {
                    int groupNumber = Convert.ToInt32(workingStepTable.Rows[i]["组号"]);
                    if (groupNumber == ProcessCode)
                    {
                        if (GetTagValue_DCT(opName, engineTypeID, engineType, engineID, ProcessCode, PartPallet_Code) == 1)
                        {
                            fixResult = 1;
                        }
                        else
                        {
                            fixResult = 2;
                        }
                    }
                }
            }
            return fixResult;
        }

        /// <summary>
        /// Returns 1 when both result values are 1. Otherwise it returns the failing value, with
        /// the second group taking priority over the first; a second result that is not read (no
        /// second group, or an array result) counts as 1. It returns 0 when the result tag or the
        /// first value tag is missing. The data is saved before the result is judged.
        /// </summary>
        private int GetTagValue_DCT(string opName, int engineTypeID, string engineType, string engineID, int sn_ShaftStep, int PartPallet_Code)
        {
            int result = 1;
            int tagID, tagID1, tagID2;
            string tagValue1, tagValue2;
            int isGoodBad1, isGoodBad2;
            string MaxValue1, MaxValue2, MinValue1, MinValue2;
            Hashtable valueList;
            // One snapshot of all quality tags is read from the PLC. Both groups are taken from
            // this same snapshot.
            MesServerWork.MIS_BASE.ReadPLC_Sync_ValueList(opName, out valueList);
            GetTagIDByTagOrder(valueList, sn_ShaftStep, out tagID, out tagID1, out tagID2, out tagValue1, out tagValue2, out isGoodBad1, out isGoodBad2, out MaxValue1, out MaxValue2, out MinValue1, out MinValue2);
            // A missing result tag or first value tag makes the step count as 0. Nothing is saved
            // in that case, and GetTagValue turns the 0 into 2.
            if (tagID == -1 || tagID1 == -1)
            {
                return 0;
            }
            else
            {
                GetPressData_Save(opName, engineTypeID, engineType, engineID, sn_ShaftStep, tagID, tagID1, tagID2, tagValue1, tagValue2, isGoodBad1, isGoodBad2, PartPallet_Code, MaxValue1, MaxValue2, MinValue1, MinValue2, sn_ShaftStep);
                // Group 2 is checked last, so its failure wins. Example: isGoodBad1 2 and
                // isGoodBad2 3 returns 3, isGoodBad1 2 with isGoodBad2 1 returns 2, and both 1
                // returns 1.
                if (isGoodBad1 != 1) result = isGoodBad1;
                if (isGoodBad2 != 1) result = isGoodBad2;
                if (result == -1)
                {
                    result = 0;
                }
                return result;
            }
        }

        private void GetTagIDByTagOrder(Hashtable valueList, int sn_ShaftStep, out int tagID, out int tagID1, out int tagID2, out string tagValue1, out string tagValue2, out int isGoodBad1, out int isGoodBad2, out string MaxValue1, out string MaxValue2, out string MinValue1, out string MinValue2)
        {
            // The 32-element array is only an initial value. The 8203 case replaces it with the
            // PLC's own array, whose length decides which steps can be indexed.
            int[] resultArray = new int[32];
            bool isArrayResult = false;
            tagID = -1;
            tagID1 = -1;
            tagID2 = -1;
            tagValue1 = "";
            tagValue2 = "";
            MaxValue1 = "";
            MaxValue2 = "";
            MinValue1 = "";
            MinValue2 = "";
            isGoodBad1 = 0;
            // No second result group (or an array result, which is the first group's) leaves it
            // at 1, so the step is judged by the first group alone.
            isGoodBad2 = 1;
            string tagValueStr = "0";
            // Each entry is sorted by tagOrderBy (group 1 or 2) and tagItemOrderBy (0 result, 1
            // value, 2 maximum, 3 minimum). Hashtable enumeration order is not defined, so the
            // outputs must not depend on which entry comes first.
            foreach (DictionaryEntry entry in valueList)
            {
                try
                {
                    // A null value counts as 0. Its text is then "0", so a null result tag gives
                    // isGoodBad 0 rather than an exception.
                    MesServerWork.QualityDataType args = (MesServerWork.QualityDataType)entry.Value;
                    int tagProperty = Convert.ToInt32(args.tagProperty);
                    int tagIDValue = Convert.ToInt32(args.tagID);
                    int tagTypeID = Convert.ToInt32(args.tagTypeID);
                    object tagValue = args.tagValue;
                    int tagOrderBy = Convert.ToInt32(args.tagOrderBy);
                    int tagItemOrderBy = Convert.ToInt32(args.tagItemOrderBy);
                    if (tagValue == null)
                    {
                        tagValue = 0;
                    }
                    switch (tagTypeID)
                    {
                        case 8209:
                            break;
                        case 8203:
                            //结果为数组
                            isArrayResult = true;
                            try
                            {
                                resultArray = (int[])tagValue;
                                tagID = tagIDValue;
                                // The step number is 1-based. Example: step 3 reads
                                // resultArray[2]. A step beyond the array's length throws, the
                                // catch sets tagID to -1, and GetTagValue_DCT then returns 0.
                                isGoodBad1 = Convert.ToInt32(resultArray[sn_ShaftStep - 1]);
                                if (isGoodBad1 == -1)
                                {
                                    isGoodBad1 = 0;
                                }
                            }
                            catch
                            {
                                tagID = -1;
                                isGoodBad1 = 0;
                            }
                            break;
                        case 8210:
                            // Type 8210 values are pairs converted by GetNoNormalReal, for example
                            // {12, 5} becomes "12.05". Every other type except 8203 and 8209 uses
                            // the value's own string form.
                            tagValueStr = GetNoNormalReal(tagValue);
                            break;
                        default:
                            tagValueStr = Convert.ToString(tagValue);
                            break;
                    }
                    // Once an array result has been seen, later order-0 entries no longer set the
                    // result for group 1. An order-0 entry enumerated before the array entry may
                    // still set it first, and the array entry then overwrites it.
                    if (tagOrderBy == 1)
                    {
                        switch (tagItemOrderBy)
                        {
                            case 0:
                                if (!isArrayResult)
                                {
                                    tagID = tagIDValue;
                                    try
                                    {
                                        isGoodBad1 = Convert.ToInt32(tagValueStr);
                                        if (isGoodBad1 == -1)
                                        {
                                            isGoodBad1 = 0;
                                        }
                                    }
                                    catch
                                    {
                                        isGoodBad1 = 0;
                                    }
                                }
                                break;
                            case 1:
                                tagID1 = tagIDValue;
                                tagValue1 = tagValueStr;
                                break;
                            case 2:
                                MaxValue1 = tagValueStr;
                                break;
                            case 3:
                                MinValue1 = tagValueStr;
                                break;
                        }
                    }
                    if (tagOrderBy == 2)
                    {
                        switch (tagItemOrderBy)
                        {
                            case 0:
                                if (!isArrayResult)
                                {
                                    // The result tag ID is offset by four per step. Example:
                                    // tagIDValue 100 at step 3 gives 112. Whichever result entry
                                    // is enumerated last sets tagID.
                                    tagID = tagIDValue + sn_ShaftStep * 4;
                                    try
                                    {
                                        isGoodBad2 = Convert.ToInt32(tagValueStr);
                                        if (isGoodBad2 == -1)
                                        {
                                            isGoodBad2 = 0;
                                        }
                                    }
                                    catch
                                    {
                                        isGoodBad2 = 0;
                                    }
                                }
                                break;
                            case 1:
                                tagID2 = tagIDValue;
                                tagValue2 = tagValueStr;
                                break;
                            case 2:
                                MaxValue2 = tagValueStr;
                                break;
                            case 3:
                                MinValue2 = tagValueStr;
                                break;
                        }
                    }
                }
                catch
                {
                    // A failure on any entry resets every output, including values set by earlier
                    // entries, and sets isGoodBad2 to 0. Entries enumerated later can fill the
                    // outputs again.
                    tagID = -1;
                    tagID1 = -1;
                    tagID2 = -1;
                    tagValue1 = "";
                    tagValue2 = "";
                    MaxValue1 = "";
                    MaxValue2 = "";
                    MinValue1 = "";
                    MinValue2 = "";
                    isGoodBad1 = 0;
                    isGoodBad2 = 0;
                }
            }
        }

        private void GetPressData_Save(string opName, int engineTypeID, string engineType, string engineID, int tagOrderBy, int tagID, int tagID1, int tagID2, string tagValue1, string tagValue2, int isGoodBad1, int isGoodBad2, int PartPallet_Code, string MaxValue1, string MaxValue2, string MinValue1, string MinValue2, int sn_ShaftStep)
        {
            // One row is saved per group. The tag ID is passed for both ID arguments, and group 2
            // is saved even when no second group exists, with an empty value and the default
            // isGoodBad2 of 1.
            MisDataFun.BaseData_tagTable_QualityData_B5A_Insert(engineTypeID, engineType, engineID, tagValue1, isGoodBad1, opName, PartPallet_Code.ToString(), tagID1, tagID1, MaxValue1, MinValue1, sn_ShaftStep, 1);
            MisDataFun.BaseData_tagTable_QualityData_B5A_Insert(engineTypeID, engineType, engineID, tagValue2, isGoodBad2, opName, PartPallet_Code.ToString(), tagID2, tagID2, MaxValue2, MinValue2, sn_ShaftStep, 2);
        }

        private static string GetNoNormalReal(object vDataValue)
        {
            try
            {
                // Only a two-element array is accepted. Any other length returns "0.0", and a
                // value that is not an array, or does not fit UInt16, throws into the catch and
                // also returns "0.0".
                Array valueArray = (Array)vDataValue;
                if (valueArray.Length != 2) return "0.0";
                string intPart = Convert.ToUInt16(valueArray.GetValue(0)).ToString();
                // "00" pads the second element to at least two digits without cutting it. Example:
                // {3, 5} gives "3.05" and {3, 150} gives "3.150".
                string decimalPart = Convert.ToUInt16(valueArray.GetValue(1)).ToString("00");
                return intPart + "." + decimalPart;
            }
            catch
            {
                return "0.0";
            }
        }
        #endregion
    }
}
