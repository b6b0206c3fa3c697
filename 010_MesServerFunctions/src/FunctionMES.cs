/*
 * Routes station messages from the PLC driver and the web page to work routines for each station.
 * FunWork splits a message into command, request type, station and value, then picks a routine by
 * command. For PLC messages it also picks by tag type code. Each public fun_ wrapper queues its
 * routine on the thread pool, so FunWork returns at once and routines for one station can run at
 * the same time. The routines read and write station tags through MIS_BASE, query and log through
 * MisDataFun, and call the web service. They report to the web client as "MES|kind|station|value"
 * strings. Their shared state is the station tags: the leave branch of WorkStart clears the flags
 * that the type-upload, save and web routines set.
 */
using DeviceDriver_BasicData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using MesServerWork;
using MisDataFunDll;
using MisDataSaveDateMesRead;

namespace MesServerFunctions
{
    /// <summary>
    /// Each routine gets all of its input from the CustomeEvetnArgs handed to it and from the
    /// station tags, and no routine reads an instance field, so work items for different stations
    /// share nothing in this object.
    /// </summary>
    public class FunctionMES
    {
        #region 变量定义
        object lockFunWork;//线程锁
                                           
        #endregion

        #region 公共方法
        /// <summary>
        /// Entry point for one received message. It fills a CustomeEvetnArgs and hands it to a fun_
        /// wrapper, which only queues the work. Any exception thrown later inside a routine never
        /// reaches the caller of this method.
        /// </summary>
        public void FunWork(string recData)
        {
            // The message must carry at least four fields in this order: command, web request type,
            // station name and value. With fewer fields this indexing throws, and nothing in this
            // method catches it.
            List<string> list = MisDataFun.GetCmdStringList(recData);
            string Command = list[0];
            string webRequestType = list[1];
            string OpName = list[2];
            string Value = list[3];

            //2.1 发送过来的数据解析
            CustomeEvetnArgs customizeEvents = new CustomeEvetnArgs();
            // Commands are matched by exact, case-sensitive text. A command other than "BarCode",
            // "WEB" or "PLC" reaches the default branch, and no routine runs.
            switch (Command)
            {
                case "BarCode"://操作员扫描条码

                    //从该操作员对应的客户端
                    customizeEvents.OpName = OpName;
                    // The scanned value is passed through unchanged as TagValue. The web request
                    // type field is not used on this path.
                    customizeEvents.TagValue = Value;
                    fun_Barcode(customizeEvents);
                    break;
                case "WEB":

                    customizeEvents.OpName = OpName;
                    // The web request type is placed in front of the web value with a '|' between them.
                    // WebSubmit later splits TagValue on '|' and stops unless it gets exactly two
                    // fields.
                    customizeEvents.TagValue = (webRequestType + "|" + Value);
                    fun_WebSubmit(customizeEvents);
                    break;
                case "PLC"://PLC

                    // For PLC messages the value field must hold a JSON object of
                    // CustomeEvetnArgs. The station, tag ID, tag type code and tag value then come
                    // from that JSON, not from the message's station field.
                    customizeEvents = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceDriver_BasicData.CustomeEvetnArgs>(Value);

                    string tagID = customizeEvents.TagID.ToString();


                    string tagValueStr;
                    // Boolean tag values are turned into "0" and "1", so later Convert.ToInt32
                    // calls and string tests against "1" work. For example, a JSON true gives
                    // "True", which is lowered to "true" and stored as "1".
                    // Convert.ToInt32("True") would throw a FormatException. Other values, such as
                    // "42", are kept as their text.
                    switch (customizeEvents.TagValue.ToString().ToLower())
                    {
                        case "false":
                            tagValueStr = "0";
                            break;
                        case "true":
                            tagValueStr = "1";
                            break;
                        default:
                            tagValueStr = customizeEvents.TagValue.ToString();
                            break;

                    }

                    // TagValue is a string from here on, whatever type the JSON held.
                    customizeEvents.TagValue = tagValueStr;

                    // The tag type code is compared as text. A code with no case here leaves the
                    // message with no effect.
                    switch (customizeEvents.TagTypeCodeID.ToString())
                    {
                        case "2"://工位到位
                            // Workpiece arrival and departure share code 2. WorkStart tells them
                            // apart by whether the value is "1".
                            fun_WorkStart(customizeEvents);

                            break;
                        case "19"://允许保存数据
                            // Upload of the quality results for both positions runs when the save
                            // permission tag changes. Both the set and the cleared state are
                            // handled inside MesRead.
                            fun_MesRead(customizeEvents);

                            break;
                        case "20"://数据保存完成
                            fun_MesReadOver(customizeEvents);
                            break;
                        case "44"://允许上传机型
                            // Type-upload permission: with value 1 the routine checks both product
                            // codes in and, if both pass, grants FixAllow. With any other value it
                            // withdraws FixAllow and NotAllowWork.
                            fun_EngineTypeGetOverPLC(customizeEvents);

                            break;
                        // Codes 62 and 63: position 1 / position 2 reported NG.
                        case "62":
                            fun_EngineTypeGetOverPLC_part1Ng(customizeEvents);
                            break;
                        case "63":
                            fun_EngineTypeGetOverPLC_part2Ng(customizeEvents);
                            break;
                        case "51"://允许上线
                            fun_ConfirmOkGo(customizeEvents);
                            break;
                        case "8"://不允许上线
                            fun_FalseGo(customizeEvents);
                            break;
                        case "21"://健康是否合格
                            // Sends the station's current quality mask to the web page. The
                            // incoming tag value does not change what is sent.
                            fun_IsOk(customizeEvents);

                            break;
                        case "14":////MIS心跳
                            // The heartbeat value read from the PLC is written back to tag type 15
                            // of the same station.
                            fun_HeartBeatMIS(customizeEvents);
                            break;
                        case "64":
                            // Codes 64 and 65 each ask for the pack code that matches one box
                            // code. They use separate tag sets, so the two requests do not
                            // overwrite each other's answers.
                            fun_GetPackByCode1(customizeEvents);
                            break;
                        case "65":
                            fun_GetPackByCode2(customizeEvents);
                            break;
                        case "61":////报警类型
                            // Unlike the other cases, this one runs on the caller's thread and
                            // uses the station name from the message's third field. It always
                            // writes 0, whatever the tag value is.
                            MIS_BASE.Write_MesErrorType(OpName, 0);
                            break;

                    }

                    break;
                // Unrecognised commands are dropped without logging.
                default:

                    break;
            }
        }
        #endregion

        #region 功能模块
        /// <summary>
        /// 调用条码扫描交互
        /// </summary>
        /// <param name="e"></param>
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            // Each fun_ wrapper queues its routine on the thread pool and returns at once. The
            // queued routine receives the same argument object, so the caller must not change it
            // afterwards. The order in which queued routines for one station run is not
            // guaranteed.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }
        /// <summary>
        /// 调用机型上传交互
        /// </summary>
        /// <param name="e"></param>
        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            // Queues the check-in of the codes at both positions. The queued routine reads the
            // codes from the PLC itself, not from the argument.
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }
        public void fun_EngineTypeGetOverPLC_part1Ng(CustomeEvetnArgs e)
        {
            // Handles a position 1 NG report. The queued routine only consults the stored
            // not-allowed state for the code and does not call the web service.
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC_part1Ng), e);
        }
        public void fun_EngineTypeGetOverPLC_part2Ng(CustomeEvetnArgs e)
        {
            // Position 2 counterpart of the wrapper above, reading the code from tag type 204
            // instead of 203.
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC_part2Ng), e);
        }
            /// <summary>
            /// 调用PLC判断允许过站交互
            /// </summary>
            /// <param name="e"></param>
            public void fun_ConfirmOkGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ConfirmOkGo), e);
        }
        /// <summary>
        /// 调用PLC判断不允许过站的交互
        /// </summary>
        /// <param name="e"></param>
        public void fun_FalseGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FalseGO), e);
        }
        /// <summary>
        /// 调用mes保存交互
        /// </summary>
        /// <param name="e"></param>
        public void fun_MesRead(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesRead), e);
        }
        /// <summary>
        /// 调用mes保存完成交互
        /// </summary>
        /// <param name="e"></param>
        public void fun_MesReadOver(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesReadOver), e);
        }
        /// <summary>
        /// 调用开始工作工作
        /// </summary>
        /// <param name="e"></param>
        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }
        /// <summary>
        /// 调用从界面点击按钮的工作
        /// </summary>
        /// <param name="e"></param>
        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            // The argument's TagValue must have the form "type|value". WebSubmit drops anything
            // that does not split on '|' into exactly two parts.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }

        /// <summary>
        /// 调用健康是否合格判断
        /// </summary>
        /// <param name="e"></param>
        public void fun_IsOk(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(IsOk), e);
        }

        /// <summary>
        /// 调用mes心跳
        /// </summary>
        /// <param name="e"></param>
        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(HeartBeat), e);
        }

        public void fun_GetPackByCode1(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetPackCode1), e);
        }
        public void fun_GetPackByCode2(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetPackCode2), e);
        }

        /// <summary>
        /// 调用保存实时数据
        /// </summary>
        /// <param name="e"></param>
        public void fun_MesSaveNowData(CustomeEvetnArgs e)
        {
            // Queues a push of real-time quality data for the argument's station to the web page.
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesSaveNowData), e);
        }
        #endregion

        #region 自定义方法

        /// <summary>
        /// Follow-up after a type has been stored for a station. It refreshes the process data,
        /// forwards the repair status, and grants FixAllow only when the database judges the
        /// station able to work. The type, ID, pallet and order parameters are passed in but not
        /// read here.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {


            int isCanWork = 0;
            int repairStatus = 0;
            // The process list and the process record for the new type are updated before anything
            // is shown, so the web page and the check below see current data.
            MisDataFun.MesServer_ProcessList_EngineTypeOver(OpName);
            MisDataFun.MesServer_Process_EngineTypeOver(OpName);

            //存储维修状态
            SendMessageFun.SendMessage("5123", "1111", OpName);
            // The repair status read from the PLC is forwarded to the web page as its decimal
            // text, for example 2 becomes "2".
            MIS_BASE.Read_RepairStatus_PLC(OpName, out repairStatus);
            SendMessageFun.SendInfomation("RepairPartStatusPLC", Convert.ToString(repairStatus), OpName);

            // isCanWork starts at 0, so if the check leaves it unchanged the operator is asked to
            // scan material instead of FixAllow being granted.
            MisDataFun.MesServer_Judge_IsCanWork(OpName, out isCanWork);
            if (isCanWork == 1)
            {
                MIS_BASE.Write_FixAllow(OpName, true);
            }
            else
            {
                SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描物料！", "misServer");
            }
        }

        /// <summary>
        /// Web-driven type upload. It reads type data from the PLC, validates it, replaces it with
        /// the stored record for the engine ID, saves the station's record and then runs the common
        /// follow-up.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
            // Tag type 34 is cleared first, so a stale failure mark from an earlier run cannot
            // survive a successful one. It is set again only on the failure path below.
            MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);

            int EngineTypeID;
            string EngineType;
            string EngineID;
            int PartPallet_Code;
            string OrderForm;
            // Only the engine ID and pallet code from this read survive. The order, type and type
            // ID are overwritten by the lookup below.
            MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType,
                out EngineID, out PartPallet_Code, out OrderForm);

            // Stops when the PLC gave no usable identity. For example, EngineTypeID 0 or an empty
            // EngineID sets tag 34, sends a notice naming the station and logs an error. No
            // database row is written.
            if ((EngineTypeID <= 0 || EngineID == ""))
            {
                MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);

                string notice = "【" + OpName + "】PLC机型写入为空，EngineTypeID：" + EngineTypeID + "，EngineID：" + EngineID;
                SendMessage.AsyncSendMessage_Notice(OpName, notice);
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", notice);
                return;
            }

            // The lookup overwrites the order, type and type ID through out before they are
            // stored (with empty values and 0 when it finds no row). The insert and the follow-up
            // therefore use the looked-up values.
            MisDataFun.Moby_Select_PDC(EngineID, out OrderForm, out EngineType, out EngineTypeID);
            //添加事务箱体码对应
            MisDataFun.OpName_MIS_MOBY_Insert(OpName, EngineTypeID, EngineType, EngineID, PartPallet_Code, OrderForm, 0, 0, "");

            // The follow-up gets the looked-up type values, not the ones the PLC supplied.
            EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, PartPallet_Code, OrderForm);

        }





        /// <summary>
        /// Marks MES work finished for the station without the type lookup and checks that the
        /// "twoWork" path performs.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {
            MIS_BASE.Write_MesWorkFinish(OpName, true);
        }

        private void IsNeedRepaire_OK(string OpName)
        {
        }
        #region 发送消息
        /// <summary>
        /// 给前端返回信号
        /// </summary>
        /// <param name="MessageNums">发送的数字用于确定发送什么类型信号以List<char>的转为string方式连接</param>
        /// <param name="Value">List<string>对应的Value</param>
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            // Each character of MessageNums is paired with the character at the same position in
            // Value. Value must be at least as long as MessageNums, or the indexing throws. For
            // example, ("57", "10") sends ShowMoby=1 and WorkStart=0.
            for (int i = 0; i < MessageNums.Length; i++)
            {
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }
        /// <summary>
        /// 向对应ip的客户端发送信号
        /// </summary>
        /// <param name="Num">类型</param>
        /// <param name="Value">该类型的Value</param>
        /// <param name="OpName">工位</param>
        /// <returns></returns>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            string str;
            string sendValue = "";
            // Maps one code character to a message kind and builds "MES|kind|station|value". For
            // example, ('7', "1", "ST1") sends "MES|WorkStart|ST1|1". A character with no case
            // sends nothing and returns an empty string.
            switch (Num)
            {
                case '1':
                    str = "MES|ProcessList|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
                case '2':
                    str = "MES|MaterialList|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
                case '3':
                    str = "MES|PicShow|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
                case '4':
                    str = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(str);
                    break;
                case '5':
                    str = "MES|ShowMoby|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
                case '6':
                    str = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
                case '7':
                    str = "MES|WorkStart|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
                case '8':
                    break;
                case '9':
                    str = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
                case 'a':
                    str = "MES|FixAllow|" + OpName + "|" + Value;
                    sendValue = AsyncSendMessage(str);
                    break;
            }
            // Returns the reply from the send call, or the initial empty string when no send
            // happened.
            return sendValue;
        }

        /// <summary>
        /// 向对应ip的客户端发送信号
        /// </summary>
        /// <param name="Command">命令类型</param>
        /// <param name="Value">该类型的Value</param>
        /// <param name="OpName">工位名称</param>
        /// <returns></returns>
        private string SendInfomation(string Command, string Value, string OpName)
        {

            // For example, ("FixAllow", "1", "ST1") sends "MES|FixAllow|ST1|1". The reply of the
            // send call is returned to the caller.
            string str = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(str);
        }

        private void SendActuallyCount(string OpName, int tagValue)
        {

            // Only a tag value of 0 sends anything, and the message then carries the fixed counts
            // as "0&0", for example "MES|ActuallyCount|ST1|0&0".
            if (tagValue == 0)
            {
                try
                {
                    int totalCount = 0;
                    int actualCount = 0;

                    string str = "MES|ActuallyCount|" + OpName + "|" + totalCount.ToString() + "&" + actualCount.ToString();
                    AsyncSendMessage(str);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 向设备发送数据
         /// </summary>
        /// <param name="Message"></param>
        private string AsyncSendMessage(string Message)
        {
            // Every outgoing string built in this class's helpers ends up here.
            return MIS_SendMessage.asyncSendMessage(Message);
        }

        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            string str = "MES|Notice|" + opname + "|1";
            MIS_SendMessage.asyncSendMessage(str);
        }

        private void asyncSendMessageToMark(string Message)
        {
            string str = Message;
        }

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
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 工位收到确认过站信号
        /// </summary>
        /// <param name="e"></param>
        private void ConfirmOkGo(object e)
        {
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 获取plc机型
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC(object e)
        {

            // Check-in of the products at positions 1 and 2 when the PLC allows type upload. Each
            // code longer than five characters must pass the not-allowed check and the web service
            // check-in. FixAllow is granted only if every present code passes. Any exception is
            // logged under a fixed name rather than the station.
            try
            {
                
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                // The value was normalised to "0" or "1" by FunWork. Text that is not a number
                // makes this throw, and the catch below logs it.
                int Value = Convert.ToInt32(customizeEvents.TagValue);

                if (Value == 1)
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
                    // Clears the failure mark before validation, so only this run's result decides
                    // it.
                    MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);

                    string part1;
                    // Tag types 203 and 204 hold the codes for positions 1 and 2, as the notices
                    // below name them.
                    MIS_BASE.Read_TagValueByTagTypeID(203, OpName, out part1);
                    string part2;
                    MIS_BASE.Read_TagValueByTagTypeID(204, OpName, out part2);

                    // The run stops when neither position holds a code longer than five characters,
                    // the only codes processed below. The fix permission is withdrawn and tag 34
                    // marks the failure.
                    if ((part2 == "" && part1 == "") || (part2 == null && part1 == null) || (part2.Length <= 5 && part1.Length <= 5))
                    {
                        MIS_BASE.Write_FixAllow(OpName, false);
                        MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);

                        string notice = "【" + OpName + "】PLC两个产品信息为空，part1：" + part1 + "，part2：" + part2;
                        SendMessage.AsyncSendMessage_Notice(OpName,notice);
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", notice);
                        return;
                    }
                    //部件1
                    bool bo_part1In = true;
                    // Both results start as passed, so a position without a usable code does not
                    // block FixAllow. For example, part1 "ABC12345" and part2 "" check in only
                    // part1. FixAllow is then granted if part1 succeeds.
                    bool bo_part2In = true;
                    // Codes of five characters or fewer are skipped for this position and count as
                    // passed.
                    if (part1!=null&&part1 != "" && part1.Length > 5)
                    {
                        bool bo_NotAllowWork1 = false;
                        // A code already marked as not allowed to work is not sent to the web
                        // service. The station gets NotAllowWork, and this position fails.
                        MisDataFun.Get_NotAllowWork(part1, OpName, out bo_NotAllowWork1);
                        if (bo_NotAllowWork1)
                        {
                            // NotAllowWork is set for the whole station, not for one position. A
                            // single blocked code therefore marks the station.
                            MIS_BASE.Write_NotAllowWork(OpName, true);
                            bo_part1In = false;
                        }
                        else
                        {
                            string msg_code = null;
                            string msg_message = null;   
                            // Check-in through the web service. The code and message returned
                            // through out decide the outcome, and the message is kept only for the
                            // error log.
                            MisDataSaveDate.CallWebService.Call_miFindCustomAndSfcData(OpName, part1, out msg_code, out msg_message);
                            // Only the exact code "0" counts as success. Any other code, including
                            // null, fails this position.
                            if (msg_code=="0")
                            {
                                string normalData = "进站成功：" + part1 ;
                                MisDataFun.LogRecording_OP(OpName, "INFO", "MOM", normalData);
                                // A check-in record for the code is stored only after the web
                                // service accepted it.
                                MisDataFun.OpName_MIS_MOBY_Insert_JZ(OpName, part1);
                            }
                            else
                            {
                                // A failed check-in is logged with the code and message but sends
                                // no notice. The only visible effect is that FixAllow is not
                                // granted below.
                                bo_part1In = false;
                                string errorData = "进站失败：" + part1 + "，code：" + msg_code + "，message：" + msg_message;
                                MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", errorData);
                            }
                        }
                    }
                    //部件2
                    if (part2 != null && part2 != "" && part2.Length > 5)
                    {
                        // Same steps as position 1, applied to the position 2 code.
                        bool bo_NotAllowWork2 = false;
                        MisDataFun.Get_NotAllowWork(part2, OpName, out bo_NotAllowWork2);
                        if (bo_NotAllowWork2)
                        {
                            MIS_BASE.Write_NotAllowWork(OpName, true);
                            bo_part2In = false;
                        }
                        else
                        {
                            string msg_code = null;
                            string msg_message = null;   
                            MisDataSaveDate.CallWebService.Call_miFindCustomAndSfcData(OpName, part2, out msg_code, out msg_message);
                            if (msg_code == "0")
                            {
                                string normalData = "进站成功：" + part2;
                                MisDataFun.LogRecording_OP(OpName, "INFO", "MOM", normalData);
                                MisDataFun.OpName_MIS_MOBY_Insert_JZ(OpName, part2);
                            }
                            else
                            {
                                bo_part2In = false;
                                string errorData = "进站失败：" + part2 + "，code：" + msg_code + "，message：" + msg_message;
                                MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", errorData);
                            }
                        }
                    }
                    // When either position failed, FixAllow is not written at all here. The flag
                    // keeps whatever value it had before this run.
                    if (bo_part1In && bo_part2In)
                    {
                        MIS_BASE.Write_FixAllow(OpName, true);
                    }
                }
                else
                {                    
                    // A cleared permission tag withdraws both FixAllow and NotAllowWork. This
                    // resets the station for the next piece, whether or not the last check-in
                    // passed.
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型取消！");
                    MIS_BASE.Write_FixAllow(OpName, false);
                    MIS_BASE.Write_NotAllowWork(OpName, false);
                }
            }
            catch (Exception ex)
            {
                // The log entry uses the fixed name "Function1057" instead of the station. The
                // station name may not have been read yet when the exception happened.
                MisDataFun.LogRecording_OP("Function1057", "ERROR", "EngineTypeGetOver", ex.Message);
            }
        }

        /// <summary>
        /// 获取plc机型,产品1不合格
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC_part1Ng(object e)
        {
            try
            {
                // Runs when the PLC reports position 1 as NG. It compares the PLC's verdict with
                // the stored not-allowed state for the position 1 code and only logs when the two
                // disagree. It grants no FixAllow and calls no web service. Exceptions end the
                // work item without logging.
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);
                // Value 1 means the NG report is raised. Any other integer runs the cancel branch.
                if (Value == 1)
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "EngineTypeGetOver_PLC_part1Ng", "PLC产品1Ng传递机型！");
                    // The failure mark is cleared before the code check, as in the two-position
                    // check-in.
                    MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);

                    string part1;
                    MIS_BASE.Read_TagValueByTagTypeID(203, OpName, out part1);

                    // A code of five characters or fewer cannot be looked up. The failure mark is
                    // set, and the operator gets a notice that the position 1 data is empty.
                    if ((part1 == "" ||part1 == null)||part1.Length<=5)
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);

                        string notice = "【" + OpName + "】PLC位置1产品信息为空，part1：" + part1; 
                        SendMessage.AsyncSendMessage_Notice(OpName, notice);
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver_PLC_part1Ng", notice);
                        return;
                    }

                    if (part1 != null && part1 != "" && part1.Length > 5)
                    {
                        bool bo_NotAllowWork1 = false;
                        // The out flag starts false, so a lookup that leaves it unchanged takes
                        // the mismatch branch.
                        MisDataFun.Get_NotAllowWork(part1, OpName, out bo_NotAllowWork1);
                        if (bo_NotAllowWork1)
                        {
                            // The stored state agrees with the PLC, so the station is marked not
                            // allowed to work.
                            MIS_BASE.Write_NotAllowWork(OpName, true);
                            string notice = "产品不合格，不允许工作！"+part1;
                            MisDataFun.LogRecording_OP(OpName, "INFO", "EngineTypeGetOver_PLC_part1Ng", notice);                         
                        }
                        else
                        {
                            // The PLC calls the product NG but the stored state calls it OK. This
                            // is only logged as an error, and no tag is written.
                            string notice = "产品1PLC中记录不合格，但PLCS中记录合格！" + part1;
                            MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver_PLC_part1Ng", notice);
                        }
                    }

                }
                else
                {
                    // A cleared NG report resets NotAllowWork for the station. That also removes a
                    // mark that the two-position check-in may have set.
                    MisDataFun.LogRecording_OP(OpName, "INFO", "EngineTypeGetOver_PLC_part1Ng", "PLC产品1Ng传递机型取消！");
                    MIS_BASE.Write_NotAllowWork(OpName, false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取plc机型,产品2不合格
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC_part2Ng(object e)
        {

            try
            {
                // Position 2 counterpart of the NG routine above. It reads the code from tag type
                // 204 and uses the same failure mark, tag 34.
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);

                if (Value == 1)
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "EngineTypeGetOver_PLC_part2Ng", "PLC产品2Ng传递机型！");
                    MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);

                    string part2;
                    MIS_BASE.Read_TagValueByTagTypeID(204, OpName, out part2);

                    // Same gate as position 1: a null, empty or short code sets the failure mark
                    // and stops with a notice.
                    if ((part2 == "" || part2 == null) ||part2.Length<=5)
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);

                        string notice = "【" + OpName + "】PLC位置2产品信息为空，part2：" + part2;
                        SendMessage.AsyncSendMessage_Notice(OpName, notice);
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver_PLC_part2Ng", notice);
                        return;
                    }

                    if (part2 != null && part2 != "" && part2.Length > 5)
                    {
                        bool bo_NotAllowWork1 = false;
                        MisDataFun.Get_NotAllowWork(part2, OpName, out bo_NotAllowWork1);
                        // Only the position 2 code is looked up. A blocked result marks the whole
                        // station as not allowed to work.
                        if (bo_NotAllowWork1)
                        {
                            MIS_BASE.Write_NotAllowWork(OpName, true);
                            string notice = "产品2不合格，不允许工作！" + part2;
                            MisDataFun.LogRecording_OP(OpName, "INFO", "EngineTypeGetOver_PLC_part2Ng", notice);
                        }
                        else
                        {
                            string notice = "产品2PLC中记录不合格，但PLCS中记录合格！" + part2;
                            MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver_PLC_part2Ng", notice);
                        }
                    }

                }
                else
                {
                    // Like position 1, cancelling clears the station-wide NotAllowWork flag.
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC产品2Ng传递机型取消！");
                    MIS_BASE.Write_NotAllowWork(OpName, false);
                }
            }
            catch (Exception)
            {
            }
        }


        private void FalseGO(object e)
        {
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 保存实时数据
        /// </summary>
        /// <param name="e"></param>
        private void MesSaveNowData(object e)
        {
            // Gets the current quality data text for the station and sends it to the web page as
            // "MES|ShowTimelyQuality_Resources|station|data". Exceptions end the work item without
            // logging.
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);

                string realData = Funtion.GetRealTimeQualityData(OpName);
                SendMessage.AsyncSendMessage("MES|ShowTimelyQuality_Resources|" + OpName + "|" + realData);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// mes心跳
        /// </summary>
        /// <param name="e"></param>
        private void HeartBeat(object e)
        {
            try
            {
                // The heartbeat value is parsed as an integer and written back unchanged to tag
                // type 15. For example, "1" writes 1 and "0" writes 0. Text that is not a number
                // ends the work item without logging.
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);

                MIS_BASE.Write_TagValueByTagTypeID(15, OpName, Value);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uploads the results for both positions when the PLC allows saving. Tag types 205 and 206
        /// give the codes, and 18 and 202 the NG counts. For each code longer than five characters
        /// it stores a record and then either sends the quality parameters or completes the
        /// product, depending on whether a parameter table has rows. MesReadOver and MesWorkFinish
        /// are set only when every present code succeeded. Exceptions end the work item without
        /// logging.
        /// </summary>
        private void MesRead(object e)
        {
            
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);
               
                // Value 1 starts the upload. Any other integer clears the two completion flags in
                // the else branch.
                if (Value == 1)
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "PLC允许保存数据！");

                    string PlcCode, ActualCount, ActualCount_ng;
                    string PlcCode2,ActualCount2, ActualCount_ng2;
                    // Both positions are read before any upload, so a failure on position 1 does
                    // not stop position 2 from running.
                    MIS_BASE.Read_TagValueByTagTypeID(205, OpName, out PlcCode);
                    MIS_BASE.Read_TagValueByTagTypeID(17, OpName, out ActualCount);
                    MIS_BASE.Read_TagValueByTagTypeID(18, OpName, out ActualCount_ng);

                    MIS_BASE.Read_TagValueByTagTypeID(206, OpName, out PlcCode2);
                    MIS_BASE.Read_TagValueByTagTypeID(201, OpName, out ActualCount2);
                    MIS_BASE.Read_TagValueByTagTypeID(202, OpName, out ActualCount_ng2);
                    // Both results start as passed, so a position without a usable code does not
                    // hold back completion.
                    bool bo_part1 = true;
                    bool bo_part2 = true;
                    // Stops when neither position has a code longer than five characters. The
                    // failure mark is set and a notice is sent, and the completion flags stay
                    // unset. For example, codes "" and "ABCDEFGH" pass this gate, and only
                    // position 2 is uploaded.
                    if ((PlcCode2 == "" && PlcCode == "") || (PlcCode2 == null && PlcCode == null) || (PlcCode2.Length <= 5 && PlcCode.Length <= 5))
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);

                        string notice = "【" + OpName + "】PLC两个产品信息为空，part1：" + PlcCode + "，part2：" + PlcCode2;
                        SendMessage.AsyncSendMessage_Notice(OpName, notice);
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "MesRead", notice);
                        return;
                    }

                    if (PlcCode != null && PlcCode != "" && PlcCode.Length > 5)
                    {
                        // The NG count text must be a number. Text such as "" throws here, and the
                        // whole work item ends with neither completion flag written.
                        MisDataFun.WorkStartInsert_JZ(OpName, PlcCode, Convert.ToInt32(ActualCount_ng));
                        DataTable dt = null;
                        // dt is expected back non-null. Its row count decides whether quality data
                        // goes with the completion.
                        MisDataFun.GetPartQualityGroupParams(OpName, PlcCode, out dt);

                        string msg_code = null;
                        string msg_message = null;

                        // With parameter rows the data-collect call sends them together with the
                        // NG count. Without rows the plain completion call sends only the NG
                        // count.
                        if (dt.Rows.Count > 0)
                        {
                            MisDataSaveDate.CallWebService.Call_dataCollectForSfcEx(OpName, PlcCode, dt, Convert.ToInt32(ActualCount_ng), out msg_code, out msg_message);
                        }
                        else
                        {
                            MisDataSaveDate.CallWebService.Call_sfcComplete(OpName, PlcCode, Convert.ToInt32(ActualCount_ng), out msg_code, out msg_message);
                        }

                        // Code "0" is success and writes nothing extra.
                        if (msg_code == "0")
                        {
                        }
                        else if (msg_code == "13921")
                        {
                            // Code 13921 writes value 2 to the station's OpNameIsOk tag. It is not
                            // counted as a failure, so completion can still be set below.
                            MIS_BASE.Write_OpNameIsOk(OpName, 2);
                        }
                        else
                        {
                            // Any other code, including null, fails this position. The failure is
                            // only logged.
                            bo_part1 = false;
                            string errorData = "出站失败：" + PlcCode + "，code：" + msg_code + "，message：" + msg_message;
                            MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", errorData);
                        }

                    }

                    // Position 2 repeats the position 1 steps with its own code, NG count and
                    // parameter table.
                    if (PlcCode2 != null && PlcCode2 != "" && PlcCode2.Length > 5)
                    {
                        DataTable dt2 = null;
                        MisDataFun.WorkStartInsert_JZ(OpName, PlcCode2, Convert.ToInt32(ActualCount_ng2));
                        
                        MisDataFun.GetPartQualityGroupParams(OpName, PlcCode2, out dt2);
                        string msg_code = null;
                        string msg_message = null;

                        if (dt2.Rows.Count > 0)
                        {
                            MisDataSaveDate.CallWebService.Call_dataCollectForSfcEx(OpName, PlcCode2, dt2, Convert.ToInt32(ActualCount_ng2), out msg_code, out msg_message);
                        }
                        else
                        {
                            MisDataSaveDate.CallWebService.Call_sfcComplete(OpName, PlcCode2, Convert.ToInt32(ActualCount_ng2), out msg_code, out msg_message);
                        }

                        if (msg_code == "0")
                        {
                        }
                        else if (msg_code == "13921")
                        {
                            MIS_BASE.Write_OpNameIsOk(OpName, 2);
                        }
                        else
                        {
                            bo_part2 = false;
                            string errorData = "出站失败：" + PlcCode2 + "，code：" + msg_code + "，message：" + msg_message;
                            MisDataFun.LogRecording_OP(OpName, "ERROR", "MOM", errorData);
                        }

                    }
                    // Both flags are written together and only on full success. On a failure they
                    // keep their previous values, and the PLC sees no completion for this request.
                    if (bo_part1 && bo_part2)
                    {
                        MIS_BASE.Write_MesReadOver(OpName, true);
                        MIS_BASE.Write_MesWorkFinish(OpName, true);
                        MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "MES保存数据完成！");
                        MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "MES工作完成！");
                    }
                }
                else
                {
                    // A cleared save permission drops both completion flags, ready for the next
                    // piece.
                    MIS_BASE.Write_MesReadOver(OpName, false);
                    MIS_BASE.Write_MesWorkFinish(OpName, false);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MesRead", "PLC允许保存数据取消！");

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// mes保存完成
        /// </summary>
        /// <param name="e"></param>
        private void MesReadOver(object e)
        {
        }

        /// <summary>
        /// 界面接口
        /// </summary>
        /// <param name="e"></param>
        private void WebSubmit(object e)
        {
            // Runs one button action from the web page. TagValue is "button|value", as FunWork
            // built it. Pulse actions hold one signal for one second on the pool thread before
            // dropping it. Any exception, such as a value that is not a number where one is
            // expected, ends the action without logging.
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);

                string engineID = "";
                // For example, "IsNeedRepaire|1" gives button "IsNeedRepaire" and value "1". A
                // value that itself contains '|' gives more than two parts, and the action is
                // dropped.
                string[] strArray = Convert.ToString(customizeEvents.TagValue).Split('|');
                if (strArray.Length != 2)
                    return;
                string button = strArray[0];
                string Value = strArray[1];
                // Counts '&'-separated fields. For example, "A&B" gives 2 and "A" gives 1. Only
                // the Barcode action uses this count.
                int valueCount = Value.Split('&').Length;
                // The shared station tables are set up on first use, before they are read below.
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }

                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    engineID = MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }

                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }

                // A separate argument object carries only the value part, for the actions that
                // queue another routine.
                CustomeEvetnArgs webEvents = new CustomeEvetnArgs();

                //从该操作员对应的客户端
                webEvents.OpName = OpName;
                webEvents.TagValue = Value;
                bool workStart;
               
                // Button names are matched exactly. An unknown name does nothing.
                switch (button)
                {
                    case "Barcode":
                        // A barcode value must be a single field. "A&B" is dropped.
                        if (valueCount > 1)
                            return;
                        fun_Barcode(webEvents);
                        break;
                    // One-second pulse: ConfirmOkGo goes true with FalseGO forced false, then
                    // ConfirmOkGo drops back. The two signals are never both true from this
                    // action.
                    case "ConfirmOkGo":
                        MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    // Mirror pulse: FalseGO goes true with ConfirmOkGo forced false for one
                    // second.
                    case "FalseGO":
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        break;
                    // Writes the same pulse as "FalseGO".
                    case "NgGO":
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        break;
                    case "FixAllow":
                        break;
                    case "RepairUplineMES":
                        // Sets the MES repair upline signal and leaves it set. No pulse follows
                        // here.
                        MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;
                    case "Normal":
                        // Normal and UnNormal are always written as a pair with opposite values,
                        // 1/0 or 0/1.
                        MIS_BASE.Write_Normal(OpName, 1);
                        MIS_BASE.Write_UnNormal(OpName, 0);
                        break;
                    case "UnNormal":
                        MIS_BASE.Write_Normal(OpName, 0);
                        MIS_BASE.Write_UnNormal(OpName, 1);
                        break;
                    // One-second reset pulse on the device reset signal.
                    case "ResetDevice":
                        MIS_BASE.Write_ResetDevice(OpName, true);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(OpName, false);
                        break;
                    case "IsNeedRepaire":
                        // Value 1 writes pallet info 3 and sets UpdatePalletOK. Value 0 finishes
                        // MES work for the station. Any other number writes nothing, and text that
                        // is not a number throws.
                        if (Convert.ToInt32(Value) == 1)
                        {
                            MIS_BASE.Write_PalletInfo(OpName, 3);
                            MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            IsNeedRepaire_OK(OpName);

                        }
                        else if (Convert.ToInt32(Value) == 0)
                        {
                            MIS_BASE.Write_MesWorkFinish(OpName, true);
                        }
                        break;
                    case "PalletGO":
                        // Only value 1 finishes MES work. Other numbers write nothing.
                        if (Convert.ToInt32(Value) == 1)
                        {
                            MIS_BASE.Write_MesWorkFinish(OpName, true);
                        }
                        break;
                    case "ContinueMatch":
                        // Reruns the two-position check-in with the web value as the tag value.
                        // Value "1" repeats the check-in, and any other number runs its cancel
                        // branch, which clears FixAllow and NotAllowWork.
                        fun_EngineTypeGetOverPLC(webEvents);
                        break;
                    case "IniSingalToWeb":
                        // Resends the station's current signal states to the web page, for example
                        // after the page is reopened.
                        InitializeSignalToWeb(OpName);
                        break;
                    case "checkWorkOver":
                        break;
                    case "againPartLoad":

                        // Writes 1 to tag type 35 only when a workpiece is present, as read from
                        // WorkStart. Otherwise the operator gets a notice and nothing is written.
                        MIS_BASE.Read_WorkStart(OpName, out workStart);
                        if (workStart)
                        {
                            MIS_BASE.Write_TagValueByTagTypeID(35, OpName, 1);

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
                        // With a workpiece present, this sets at once every completion flag the
                        // normal flow sets: type done, FixAllow, tag type 30, save done and work
                        // finished. Without a workpiece only a notice is sent.
                        MIS_BASE.Read_WorkStart(OpName, out workStart);
                        if (workStart)
                        {
                            MIS_BASE.Write_EngineTypeGetOver_MES(OpName, true);
                            MIS_BASE.Write_FixAllow(OpName, true);
                            MIS_BASE.Write_TagValueByTagTypeID(30, OpName, 1);
                            MIS_BASE.Write_MesReadOver(OpName, true);
                            MIS_BASE.Write_MesWorkFinish(OpName, true);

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
                        // Finishes MES work directly, without the type lookup.
                        EngineTypeGetOver_PLC_Work_Skip(OpName);
                        break;
                        case "twoWork":                        
                        // Runs the web-driven type upload synchronously, on this pool thread.
                        EngineTypeGetOver_PLC_Work_two(OpName);
                        break;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the station's stored signal states and sends each one that is set to the web page
        /// as "MES|name|station|1". Signals that are false are not sent, so the page keeps its own
        /// value for them. It ends by resending the alarm history.
        /// </summary>
        private void InitializeSignalToWeb(string Opname)
        {
            int EngineTypeID;
            string EngineType;
            string EngineID;
            int PartPallet_Code;

            string PLCStatus = "false";

            MIS_BASE.GetEngineTypeFromDB(Opname, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code);
            // The boolean reads fill out variables, and each one is then turned into "1" through
            // Convert.ToInt32 when it is set.
            MIS_BASE.Read_FixAllow(Opname, out bool fixAllow);
            MIS_BASE.Read_FixOK(Opname, out bool fixOK);
            MIS_BASE.Read_FixOver(Opname, out bool fixOver);
            MIS_BASE.Read_WorkStart(Opname, out bool workStart);
            MIS_BASE.Read_PartLoad(Opname, out bool partLoad);
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out bool engineGetOverPLC);
            MIS_BASE.Read_QualityData_Read_CF(Opname, out bool qualityDataRead);
            MIS_BASE.Read_MesReadOver(Opname, out bool mesReadOver);
            MIS_BASE.Read_MaterialVerifyOver(Opname, out bool materialVerifyOver);
            MIS_BASE.Read_QualityMask(Opname, out int QualityMask);

            // true becomes "1" through Convert.ToInt32. A false signal sends nothing.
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
                // When the PLC has passed the type, the same four-digit display message as the
                // type follow-up is resent, so the page shows those panels again.
                SendMessageFun.SendMessage("5123", "1111", Opname);
            }
            if (fixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(fixAllow)), Opname);
            }
            if (qualityDataRead)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(qualityDataRead)), Opname);
            }
            if (mesReadOver)
            {
                SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(mesReadOver)), Opname);
            }
            if (materialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(materialVerifyOver)), Opname);
            }
            // The quality mask is sent only when it equals 1. Any other value sends nothing.
            if (QualityMask == 1)
            {
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(QualityMask), Opname);
            }


            if (PLCStatus.ToLower() == "false")
            {
                SendMessageFun.SendInfomation("PlcStatus", "0", Opname);
            }
            else
            {
                SendMessageFun.SendInfomation("PlcStatus", "1", Opname);
            }


            #region 维修问题在界面显示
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

            //报警索引
            InitAlarm(Opname);

            #endregion
        }

        /// <summary>
        /// Resends every stored alarm for the station, one message per Hashtable entry. The order
        /// follows the Hashtable, which is unspecified. The table must come back non-null, or the
        /// loop throws to the caller.
        /// </summary>
        private void InitAlarm(string Opname)
        {
            Hashtable hashtable_AlarmMsg_LocalHistory = null;
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, out hashtable_AlarmMsg_LocalHistory);

            // Key and value are sent as their ToString text, in the form the alarm sender takes.
            foreach (DictionaryEntry de in hashtable_AlarmMsg_LocalHistory)
            {
                string AlarmId = de.Key.ToString();
                string AlarmValue = de.Value.ToString();
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(AlarmId, AlarmValue);
            }
        }

        /// <summary>
        /// Answers a PLC request for the pack code matching box code 1. With value "1" it looks up
        /// the code from tag type 10, writes it to tag type 74 and sets tag type 31. Any other
        /// value clears both. Exceptions are logged under a fixed name.
        /// </summary>
        private void GetPackCode1(object e)
        {
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                // The value is compared as text. FunWork has already turned true into "1".
                string tagValue = customizeEvents.TagValue.ToString();

                if (tagValue == "1")
                {
                    string boxCode;
                    MIS_BASE.Read_TagValueByTagTypeID(10, OpName, out boxCode);

                    string packCode = null;
                    // The pack code comes back through out and is logged before it is used, so
                    // failed lookups appear in the log.
                    MisDataFun.GetPackByXT(OpName, boxCode, out packCode);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "GetPackCode", "获取箱体码1对应的PACK码1：" + packCode);

                    // Only an empty string counts as a failed lookup here.
                    if (packCode != "")
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(74, OpName, packCode);
                        // Tag type 31 is set true whether or not a code was found. Only the empty
                        // value written to tag type 74 tells the two outcomes apart.
                        MIS_BASE.Write_TagValueByTagTypeID(31, OpName, true);
                        MisDataFun.LogRecording_OP(OpName, "INFO", "GetPackCode", "PACK码1写入完成！");
                    }
                    else
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(74, OpName, "");
                        MIS_BASE.Write_TagValueByTagTypeID(31, OpName, true);
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "GetPackCode", "获取PACK码1错误！");
                    }
                }
                else
                {
                    // A cleared request empties the answer and drops tag type 31, so the next
                    // request starts from false.
                    MIS_BASE.Write_TagValueByTagTypeID(74, OpName, "");
                    MIS_BASE.Write_TagValueByTagTypeID(31, OpName, false);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "GetPackCode", "PLC取消获取PACK码1！");
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP("Function1057", "ERROR", "GetPackCode", ex.Message);
            }
        }

        /// <summary>
        /// Same handshake as GetPackCode1 for box code 2. It reads tag type 11 and answers through
        /// tag types 75 and 32.
        /// </summary>
        private void GetPackCode2(object e)
        {
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                string tagValue = customizeEvents.TagValue.ToString();

                if (tagValue == "1")
                {
                    string boxCode;
                    MIS_BASE.Read_TagValueByTagTypeID(11, OpName, out boxCode);

                    string packCode = null;
                    MisDataFun.GetPackByXT(OpName, boxCode, out packCode);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "GetPackCode", "获取箱体码2对应的PACK码2：" + packCode);

                    if (packCode != "")
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(75, OpName, packCode);
                        MIS_BASE.Write_TagValueByTagTypeID(32, OpName, true);
                        MisDataFun.LogRecording_OP(OpName, "INFO", "GetPackCode", "PACK码2写入完成！");
                    }
                    else
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(75, OpName, "");
                        MIS_BASE.Write_TagValueByTagTypeID(32, OpName, true);
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "GetPackCode", "获取PACK码2错误！");
                    }
                }
                else
                {
                    MIS_BASE.Write_TagValueByTagTypeID(75, OpName, "");
                    MIS_BASE.Write_TagValueByTagTypeID(32, OpName, false);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "GetPackCode", "PLC取消获取PACK码2！");
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP("Function1057", "ERROR", "GetPackCode", ex.Message);
            }
        }


        /// <summary>
        /// 工位到位
        /// </summary>
        /// <param name="e"></param>
        private void WorkStart(object e)
        {
            try
            {
                // Handles workpiece arrival and departure. On departure it clears the MES
                // handshake signals and the stored type data, so the next piece starts from a
                // reset state. Exceptions are logged, at INFO level and under a fixed name.
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                string TagValue = customizeEvents.TagValue.ToString();
                // Arrival is exactly "1". Any other text, including "0", is treated as departure.
                if (TagValue == "1")
                {
                    string normalData = "工件到位！";
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", normalData);
                    
                    // On arrival only the tray start record is updated. No tag is written.
                    MisDataFun.MOBY_TrayStart_Update(OpName);
                    

                }
                else
                {
                    string normalData = "工件离开！";
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", normalData);
                    // Clears every flag that type upload, save, pass and fix handling set,
                    // together with the process and bolt codes and the MES type data. For example,
                    // a piece that left with FixAllow true leaves it false for the next piece.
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
                    MIS_BASE.Write_MesErrorType(OpName, 0);


                }

            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP("Function1051", "INFO", "WorkStart", ex.Message);
            }
        }

        /// <summary>
        /// 健康是否合格
        /// </summary>
        /// <param name="e"></param>
        private void IsOk(object e)
        {
            // Sends the station's quality mask to the web page as "MES|QualityMask|station|0 or
            // 1". The tag value must parse as an integer, or the work item ends without sending.
            try
            {
                var customizeEvents = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(customizeEvents.OpName);
                int Value = Convert.ToInt32(customizeEvents.TagValue);

                MIS_BASE.Read_QualityMask(OpName, out int QualityMask);
                // Any mask other than 1 is sent as 0. For example, 3 or -1 becomes 0, and only 1
                // stays 1.
                if (QualityMask == 1)
                    QualityMask = 1;
                else
                    QualityMask = 0;
                string str = "MES|QualityMask|" + OpName + "|" + QualityMask.ToString();
                SendMessage.AsyncSendMessage(str);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
