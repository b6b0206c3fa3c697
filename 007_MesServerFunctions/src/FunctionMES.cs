/*
 * Dispatches PLC tag events for a workstation to background handlers and relays station state to
 * front-end clients as "MES|Command|OpName|Value" messages. FunWork splits an incoming command
 * string and deserializes the JSON payload from PLC senders. It normalizes boolean tag values to
 * "0"/"1" and routes by tag type code to a fun_ wrapper. Each wrapper queues its handler on the
 * ThreadPool, so handlers for one station may run concurrently and in any order. The
 * material-check handler reads eight material numbers, checks each through a web service, records
 * the outcomes and writes them back to PLC tags. WebSubmit turns front-end button commands into
 * PLC tag writes and pulses some signals for one second.
 */
using DeviceDriver_BasicData;
using MesServerWork;
using MisDataFunDll;
using MisDataSaveDate;
using MisDataSaveDateMesRead;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace MesServerFunctions
{
    public class FunctionMES
    {
        private object lockFunWork;

        /// <summary>
        /// MES作业数据，通过Socket传送到Socket客户端
        /// </summary>
        /// <param name="recData"></param>
        public void FunWork(string recData)
        {
            // The list must have at least four fields: sender, receiver, station and payload. With
            // fewer, the indexing below throws, and FunWork has no catch, so the exception reaches
            // its caller.
            List<string> cmdStrList = MisDataFun.GetCmdStringList(recData);
            string Sender = cmdStrList[0];
            string Receiver = cmdStrList[1];
            string OpName = cmdStrList[2];
            string mesDataInfo = cmdStrList[3];

            //反序列化十进制的MesDataInfo的数据
            CustomeEvetnArgs CEvetnArgs = new CustomeEvetnArgs();

            string TagValue;
            string TagID;
            // Only "PLC" senders are handled. Any other sender is parsed and then ignored.
            switch (Sender)
            {
                case "PLC":
                    // The payload must be JSON for CustomeEvetnArgs. A null TagID, TagValue or
                    // TagTypeCodeID after deserializing makes the ToString calls below throw.
                    CEvetnArgs = JsonConvert.DeserializeObject<CustomeEvetnArgs>(mesDataInfo);
                    TagID = CEvetnArgs.TagID.ToString();
                    // Booleans are normalized case-insensitively so handlers can Convert.ToInt32
                    // the value: "True" becomes "1" and "FALSE" becomes "0". Anything else passes
                    // through as its string form, so 12 stays "12".
                    switch (CEvetnArgs.TagValue.ToString().ToLower())
                    {
                        case "false":
                            TagValue = "0";
                            break;

                        case "true":
                            TagValue = "1";
                            break;

                        default:
                            TagValue = CEvetnArgs.TagValue.ToString();
                            break;
                    }

                    CEvetnArgs.TagValue = TagValue;

                    // Type codes other than 2, 44 and 61 are dropped silently. Codes 2 and 44 are
                    // queued on the thread pool and return at once. Code 61 writes the error type
                    // synchronously on the caller's thread.
                    switch (CEvetnArgs.TagTypeCodeID.ToString())
                    {
                        case "2":///MES工序启动信号
                            fun_WorkStart(CEvetnArgs);
                            break;

                        case "44":///机型跳读完成信号
                            fun_EngineTypeGetOverPLC(CEvetnArgs);
                            break;

                        case "61":
                            MIS_BASE.Write_MesErrorType(OpName, 0);
                            break;
                    }
                    break;
            }
        }

        #region 各状态写入Mes对应工作

        /// <summary>
        /// Each fun_ wrapper returns immediately after queuing. The queued handlers that have
        /// bodies catch their own exceptions, because an unhandled exception on a ThreadPool thread
        /// would end the process.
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
            /// 车型条码检验结果
            ThreadPool.QueueUserWorkItem(ConfirmOkGo, e);
        }

        public void fun_FalseGo(CustomeEvetnArgs e)
        {
            /// NG放行信号
            ThreadPool.QueueUserWorkItem(FalseGO, e);
        }

        public void fun_MesRead(CustomeEvetnArgs e)
        {
            /// MES读码
            ThreadPool.QueueUserWorkItem(MesRead, e);
        }

        public void fun_MesReadOver(CustomeEvetnArgs e)
        {
            ///  MES读码完成
            ThreadPool.QueueUserWorkItem(MesReadOver, e);
        }

        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            ///  零件到位信号
            ThreadPool.QueueUserWorkItem(WorkStart, e);
        }

        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            /// 按钮操作  前端界面的按键操作
            ThreadPool.QueueUserWorkItem(WebSubmit, e);
        }

        public void fun_IsOk(CustomeEvetnArgs e)
        {
            /// 质量
            ThreadPool.QueueUserWorkItem(IsOk, e);
        }

        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            /// MIS心跳
            ThreadPool.QueueUserWorkItem(HeartBeat, e);
        }

        public void fun_Handshake(CustomeEvetnArgs e)
        {
            ///车型号请求
            ThreadPool.QueueUserWorkItem(Handshake_Fun, e);
        }


        public void fun_MesSaveNowData(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesSaveNowData, e);
        }

        #endregion 各状态写入Mes对应工作

        /// <summary>
        /// 工件流转到当前工位，核对上料物料并将结果写入PLC
        /// </summary>
        /// <param name="OpName">工位号</param>
        private void EngineTypeGetOver_PLC_Work(string OpName)
        {
            // Tag 66 is set before any material is checked. Only the cancel branch of
            // EngineTypeGetOver_PLC resets it to 0.
            MIS_BASE.Write_TagValueByTagTypeID(66, OpName, true);//写入机型读取完成
            // One millisecond-precision timestamp is shared by all sixteen check and pass-station
            // records written below.
            string flowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string materialNumOne = "";//MES执行上料1总成编号
            string materialNumTwo = "";//JSG悬置右前壳体总成编号
            string materialNumThree = "";//JSG悬置左前壳体总成编号
            string materialNumFour = "";//JSG悬置右悬置总成编号
            string materialNumFive = "";//JSG悬置左悬置总成编号
            string materialNumSix = "";//JSG悬置变速箱侧悬置
            string materialNumSeven = "";//JSG悬置发动机上支架
            string materialNumEight = "";//JSG悬置传动轴材料编号
             // Tag types 200 to 207 are read in order. A material's position in this sequence
             // decides which result tag, 114 to 121, receives its outcome below.
             materialNumOne = MIS_BASE.Read_TagValueByTagTypeID(200, OpName).ToString();
             materialNumTwo = MIS_BASE.Read_TagValueByTagTypeID(201, OpName).ToString();
             materialNumThree = MIS_BASE.Read_TagValueByTagTypeID(202, OpName).ToString();
             materialNumFour = MIS_BASE.Read_TagValueByTagTypeID(203, OpName).ToString();
             materialNumFive = MIS_BASE.Read_TagValueByTagTypeID(204, OpName).ToString();
             materialNumSix = MIS_BASE.Read_TagValueByTagTypeID(205, OpName).ToString();
             materialNumSeven = MIS_BASE.Read_TagValueByTagTypeID(206, OpName).ToString();
             materialNumEight = MIS_BASE.Read_TagValueByTagTypeID(207, OpName).ToString();
            List<string> materialNumList = new List<string>
            {
                materialNumOne,
                materialNumTwo,
                materialNumThree,
                materialNumFour,
                materialNumFive,
                materialNumSix,
                materialNumSeven,
                materialNumEight
            };
            //上料核对接口结果  0-成功,非0-失败
            Dictionary<string, string> materialNumAndResult = new Dictionary<string, string>();
            // The web service is called once per material, including empty readings. A cnt of "0"
            // maps to 1, and any other answer, including an empty cnt, maps to 999.
            foreach (var item in materialNumList)
            {
                CallWebService.Call_miCheckInventoryAttributes(OpName, item, out string cnt, out string msg);
                string resultValue = cnt == "0" ? "1" : "999";
                // Keys are material numbers, so two slots holding the same number (for example two
                // empty reads) share one entry. The later check wins, and both slots report that
                // result.
                materialNumAndResult[item] = resultValue;
            }

            // 1-合格 999-不合格
            int result1 = Convert.ToInt32(materialNumAndResult[materialNumOne]);
            int result2 = Convert.ToInt32(materialNumAndResult[materialNumTwo]);
            int result3 = Convert.ToInt32(materialNumAndResult[materialNumThree]);
            int result4 = Convert.ToInt32(materialNumAndResult[materialNumFour]);
            int result5 = Convert.ToInt32(materialNumAndResult[materialNumFive]);
            int result6 = Convert.ToInt32(materialNumAndResult[materialNumSix]);
            int result7 = Convert.ToInt32(materialNumAndResult[materialNumSeven]);
            int result8 = Convert.ToInt32(materialNumAndResult[materialNumEight]);

            // All check records are written before any pass-station record, and both come before
            // the PLC result tags. If something throws midway, the rows already saved remain, but
            // no result tag is written.
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumOne, flowTime, result1);
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumTwo, flowTime, result2);
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumThree, flowTime, result3);
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumFour, flowTime, result4);
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumFive, flowTime, result5);
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumSix, flowTime, result6);
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumSeven, flowTime, result7);
            MisDataFunDll.MisDataFun.Cell_CheckDataAdd(OpName, materialNumEight, flowTime, result8);

            // The fourth argument is the constant 1 for every material, while the fifth carries
            // that material's 1 or 999.
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumOne, flowTime, 1, result1);
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumTwo, flowTime, 1, result2);
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumThree, flowTime, 1, result3);
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumFour, flowTime, 1, result4);
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumFive, flowTime, 1, result5);
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumSix, flowTime, 1, result6);
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumSeven, flowTime, 1, result7);
            MisDataFunDll.MisDataFun.Cell_PassStation(OpName, materialNumEight, flowTime, 1, result8);



            ///向PLC写入物料核对结果
            MIS_BASE.Write_TagValueByTagTypeID(114, OpName, result1);
            MIS_BASE.Write_TagValueByTagTypeID(115, OpName, result2);
            MIS_BASE.Write_TagValueByTagTypeID(116, OpName, result3);
            MIS_BASE.Write_TagValueByTagTypeID(117, OpName, result4);
            MIS_BASE.Write_TagValueByTagTypeID(118, OpName, result5);
            MIS_BASE.Write_TagValueByTagTypeID(119, OpName, result6);
            MIS_BASE.Write_TagValueByTagTypeID(120, OpName, result7);
            MIS_BASE.Write_TagValueByTagTypeID(121, OpName, result8);
            // Tag 7 is written after all eight result tags. The cancel branch of
            // EngineTypeGetOver_PLC resets tags 114 to 121, 7 and 66 to 0 together.
            MIS_BASE.Write_TagValueByTagTypeID(7, OpName, 1);
            MisDataFunDll.MisDataFun.LogRecording_OP(OpName, "INFO", "MIS","MES工作完成！");

        }

        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            MIS_BASE.GetEngineTypeFromPLC(OpName, out int TypeID, out string engineWorkNum, out string engineID, out int result,out string exceptionMsg);//读取前-读取机械变速箱的型号信息
        }

        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {
            MIS_BASE.Write_MesWorkFinish(OpName, true);
        }

        /// <summary>
        /// 判定是否需要返修
        /// </summary>
        /// <param name="OpName"></param>
        private void IsNeedRepaire_OK(string OpName)
        {

        }

        /// <summary>
        /// Expects a CustomeEvetnArgs whose TagValue is an integer count; for example "5" stores 5
        /// for the station. The Db result is ignored. There is no try here, so a non-numeric
        /// TagValue throws to the caller.
        /// </summary>
        private void UpdateWait_NUM_PLC(Object e)
        {
            CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
            string OpName = Convert.ToString(CEvetnArgs.OpName);
            int Wait_NUM = Convert.ToInt32(CEvetnArgs.TagValue);
            Db.UpdateWait_NUM_PLC(OpName, Wait_NUM);
        }


        private void Handshake_Fun(Object e)
        {

        }

        /// <summary>
        /// 发送消息到OP机，标记计数值
        /// </summary>
        /// <param name="MessageNums"></param>
        /// <param name="Value"></param>
        /// <param name="OpName"></param>
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            // Sends one message per character of MessageNums, taking the value at the same index
            // of Value. Value must be at least as long as MessageNums, or indexing throws.
            for (int i = 0; i < MessageNums.Length; i++)
            {
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }

        /// <summary>
        /// 发送单个消息到OP机
        /// </summary>
        /// <param name="Num"></param>
        /// <param name="Value"></param>
        /// <param name="OpName"></param>
        /// <returns></returns>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            string Command;
            string Result = "";
            // Maps a one-character code to a front-end command. For example, Num '5' with Value
            // "1" and OpName "OP10" sends "MES|ShowMoby|OP10|1". Code '8' and any unlisted
            // character send nothing and return an empty string.
            switch (Num)
            {
                //工序信息
                case '1':
                    Command = "MES|ProcessList|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;

                //物料信息
                case '2':
                    Command = "MES|MaterialList|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;

                //引图
                case '3':
                    Command = "MES|PicShow|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;

                //订单信息
                case '4':
                    Command = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(Command);
                    break;

                //机型
                case '5':
                    Command = "MES|ShowMoby|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;

                //上料栈板对应显示颜色
                case '6':
                    Command = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;

                //开始作业
                case '7':
                    Command = "MES|WorkStart|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;

                //JSG 上下料不显示数
                case '8':
                    break;

                //放行标志
                case '9':
                    Command = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;

                //机型表读取完成
                case 'a':
                    Command = "MES|FixAllow|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Command);
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Builds the same message shape as the char-coded sender, but takes the command name
        /// directly, and returns the send call's reply.
        /// </summary>
        private string SendInfomation(string Command, string Value, string OpName)
        {
            string SendCommand = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(SendCommand);
        }

        private void SendActuallyCount(string OpName, int tagValue)
        {
            // Only a tag value of 0 sends anything: zero quality and zero online counts joined by
            // '&', as "MES|ActuallyCount|OpName|0&0". Every other value is ignored.
            if (tagValue == 0)
            {
                try
                {
                    //上料设备未投入使用
                    int qualityCount = 0;
                    int onlineCount = 0;
                    string sendCommand = "MES|ActuallyCount|" + OpName + "|"
                        + qualityCount.ToString() + "&" + onlineCount.ToString();
                    AsyncSendMessage(sendCommand);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void MobySendWebAndSaveData(string OpName, string tagType, string tagValue)
        {
        }

        /// <summary>
        /// Sendmessage, SendInfomation and SendActuallyCount all send through this wrapper to
        /// MIS_SendMessage.asyncSendMessage. Several handlers below use SendMessage or
        /// SendMessageFun instead.
        /// </summary>
        private string AsyncSendMessage(string Message)
        {
            return MIS_SendMessage.asyncSendMessage(Message);
        }

        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            string CommandMessage = "MES|Notice|" + opname + "|" + "1";
            MIS_SendMessage.asyncSendMessage(CommandMessage);
        }

        private void asyncSendMessageToMark(string Message)
        {
            string ReadStr = Message;
        }

        private void asyncSendMessageLED(string OpName)
        {
            string Message = "MIS|" + OpName + "|0|1";
        }

        #region Thread

        public void Barcode(Object e)
        {
        }

        private void ConfirmOkGo(Object e)
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }

        private void EngineTypeGetOver_PLC(Object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                // Convert.ToString yields "" for a null OpName, so a missing station name does not
                // throw here and is passed on as empty.
                string OpName = Convert.ToString(CEvetnArgs.OpName);

                // Only the exact string "1" starts the material check. FunWork has already turned
                // a PLC true into "1", so true also qualifies. "0", "false" or any other value
                // takes the reset branch.
                if (CEvetnArgs.TagValue.ToString() == "1")///   开始读码
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
                    EngineTypeGetOver_PLC_Work(OpName);
                }
                else
                {
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型取消！");
                    // Clears every tag the material check sets: the eight results, tag 7 and tag
                    // 66.
                    MIS_BASE.Write_TagValueByTagTypeID(114, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(115, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(116, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(117, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(118, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(119, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(120, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(121, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(7, OpName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(66, OpName, 0);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the method name and the raw event argument. Any PLC
                // tags already written before the failure keep their values.
                FuntionMesRead.Alarm_SaveFileLog4Error(MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
            }
        }

        private void FalseGO(Object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(CEvetnArgs.OpName);
                int tagValue = Convert.ToInt32(CEvetnArgs.TagValue);

                if (tagValue == 1)//FalSeGO
                {
                }
            }
            catch (Exception)
            {
            }
        }

        private void HeartBeat(Object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(CEvetnArgs.OpName);
                int tagValue = Convert.ToInt32(CEvetnArgs.TagValue);
                // Echoes the received heartbeat value to tag type 15 for the station. A
                // non-numeric value throws into the empty catch, and nothing is written.
                MIS_BASE.Write_TagValueByTagTypeID(15, OpName, tagValue);
            }
            catch (Exception)
            {
            }
        }

        private void MesRead(Object e)
        {
        }

        private void MesReadOver(Object e)
        {
        }

        private void MesSaveNowData(Object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(CEvetnArgs.OpName);
                // The value is converted before the fetch, so a non-numeric TagValue ends in the
                // empty catch and nothing is sent.
                int tagValue = Convert.ToInt32(CEvetnArgs.TagValue);

                // The station's real-time quality data is fetched as one string and sent unchanged
                // to the front end.
                string reString = Funtion.GetRealTimeQualityData(OpName);
                SendMessage.AsyncSendMessage("MES|ShowTimelyQuality_Resources" + "|" + OpName + "|" + reString);
            }
            catch (Exception)
            {
            }
        }

        private void PartLoad(object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(CEvetnArgs.OpName);
                int tagValue = Convert.ToInt32(CEvetnArgs.TagValue);
            }
            catch (Exception ex)
            {
                FuntionMesRead.Alarm_SaveFileLog4Error(MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
            }
        }

        private void WebSubmit(Object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(CEvetnArgs.OpName);
                string TagValue = Convert.ToString(CEvetnArgs.TagValue);
                string 反序列化前的数据 = "";
                string 反序列化的OpName = "";
                // TagValue must be "command|args" with exactly one '|'. For example,
                // "IsNeedRepaire|1" gives command "IsNeedRepaire" and args "1", while "Normal"
                // alone or "A|B|C" is ignored.
                string[] TagValues = TagValue.Split('|');
                if (TagValues.Length != 2)
                {
                    return;
                }
                string command = TagValues[0];
                string commandArgs = TagValues[1];

                // The args are split on '&' only to count the parts. Only Barcode uses the count
                // and rejects more than one part, so "x&y" gives 2 and is ignored.
                string[] reTagValues = commandArgs.Split('&');
                int tagValueCount = reTagValues.Length;

                // Builds MIS_BASE's shared hashtables on first use, before the lookups below read
                // them.
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    反序列化的OpName = MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }
                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }

                // Barcode and ContinueMatch receive this fresh event, which carries only the
                // station and the args part. Their handlers therefore see "1" as TagValue, not
                // "ContinueMatch|1".
                CustomeEvetnArgs CEvetnArgsClick = new CustomeEvetnArgs();
                CEvetnArgsClick.OpName = OpName;
                CEvetnArgsClick.TagValue = commandArgs;

                switch (command)
                {
                    case "Barcode":		///   请求连接码
                        if (tagValueCount > 1)
                        {
                            return;
                        }
                        fun_Barcode(CEvetnArgsClick);
                        break;

                    case "ConfirmOkGo":	     ///   放行
                        // Pulses the release signal. ConfirmOkGo goes up while FalseGO goes down,
                        // holds for one second, then ConfirmOkGo drops, and FalseGO stays low. The
                        // Sleep blocks this pool thread for that second.
                        MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;

                    case "FalseGO":	     ///   Fail
                        // This mirrors ConfirmOkGo with the two signals swapped. NgGO below
                        // performs the same writes.
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        break;

                    case "NgGO":    ///NG放行
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        break;

                    case "FixAllow":
                        break;

                    case "RepairUplineMES":      /// 返修上线
                        // The repair-upline signal is set here and is not reset anywhere in this
                        // method.
                        MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;

                    case "Normal":
                        // Normal and UnNormal are always written as a pair, one 1 and the other 0.
                        MIS_BASE.Write_Normal(OpName, 1);
                        MIS_BASE.Write_UnNormal(OpName, 0);
                        break;

                    case "UnNormal":
                        MIS_BASE.Write_Normal(OpName, 0);
                        MIS_BASE.Write_UnNormal(OpName, 1);
                        break;

                    case "ResetDevice":
                        // Same one-second pulse pattern: the reset signal is raised, held, then
                        // lowered.
                        MIS_BASE.Write_ResetDevice(OpName, true);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(OpName, false);
                        break;

                    case "IsNeedRepaire":
                        // The argument must be an integer; text such as "yes" throws and the
                        // command is lost (the error is logged). Values other than 0 or 1 do nothing.
                        if (Convert.ToInt32(commandArgs) == 1)
                        {
                            // A 1 writes pallet info 3 and raises the pallet-update flag. A 0
                            // instead signals that MES work is finished.
                            MIS_BASE.Write_PalletInfo(OpName, 3);
                            MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            IsNeedRepaire_OK(OpName);
                        }
                        else if (Convert.ToInt32(commandArgs) == 0)
                        {
                            MIS_BASE.Write_MesWorkFinish(OpName, true);
                        }

                        break;
                    //pallet GO
                    case "PalletGO":
                        // Only 1 signals that work is finished. The argument must be numeric, as
                        // for IsNeedRepaire.
                        if (Convert.ToInt32(commandArgs) == 1)
                        {
                            MIS_BASE.Write_MesWorkFinish(OpName, true);
                        }
                        break;
                    case "ContinueMatch":
                        // Reruns the material-check handler on the pool with args as TagValue.
                        // "ContinueMatch|1" reruns the check, while "ContinueMatch|0" clears the
                        // result tags.
                        fun_EngineTypeGetOverPLC(CEvetnArgsClick);
                        break;

                    case "IniSingalToWeb":
                        InitializeSignalToWeb(OpName);
                        break;
                    case "checkWorkOver":
                        break;
                    case "againPartLoad":
                        // Acts only while the PLC reports the work-start signal. It then sets tag
                        // type 35 to 1 and sends a notice. Without the signal, only the warning
                        // notice is sent.
                        MIS_BASE.Read_WorkStart(OpName, out bool WorkStart);
                        if (WorkStart)
                        {
                            MIS_BASE.Write_TagValueByTagTypeID(35, OpName, 1);
                            string messageNotice = "【" + OpName + "】" + "重新申请上线完成！";
                            SendMessage.AsyncSendMessage_Notice(OpName, messageNotice);
                        }
                        else
                        {
                            string messageNotice = "【" + OpName + "】" + "当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(OpName, messageNotice);
                        }
                        break;
                    case "skipWork":
                        // With the work-start signal present, this raises in order the
                        // engine-type-over, fix-allow, tag 30, read-over and work-finish signals.
                        // None of them is reset in this method.
                        MIS_BASE.Read_WorkStart(OpName, out bool WorkStart_skip);
                        if (WorkStart_skip)
                        {
                            MIS_BASE.Write_EngineTypeGetOver_MES(OpName, true);
                            MIS_BASE.Write_FixAllow(OpName, true);
                            MIS_BASE.Write_TagValueByTagTypeID(30, OpName, 1);
                            MIS_BASE.Write_MesReadOver(OpName, true);
                            MIS_BASE.Write_MesWorkFinish(OpName, true);
                            string messageNotice = "【" + OpName + "】" + "跳过交互完成！";
                            SendMessage.AsyncSendMessage_Notice(OpName, messageNotice);
                        }
                        else
                        {
                            string messageNotice = "【" + OpName + "】" + "当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(OpName, messageNotice);
                        }
                        break;


                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the raw event, including a failed Convert.ToInt32
                // in a case. Signals already written before it stay written.
                FuntionMesRead.Alarm_SaveFileLog4Error(MethodBase.GetCurrentMethod().Name, e, "Fun1053", ex);
            }
        }



        /// <summary>
        /// Replays the station's state to the front end. First come the PLC signals via
        /// InitOpPosition, then the picture, the process list, code "5" with value "1" through
        /// SendMessageFun, the material list, and finally the alarms.
        /// </summary>
        private void InitializeSignalToWeb(string Opname)
        {
            //状态信息

            InitOpPosition(Opname);
            SendMessage.PicShow_FirstOpName(Opname);
            SendMessage.ProcessList_FirstOpName(Opname);
            SendMessageFun.SendMessage("5", "1", Opname);
            SendMessage.MaterialList(Opname);
            //初始化报警信息
            InitAlarm(Opname);
        }

        /// <summary>
        /// Works like SendInfomation but takes an int value, sends through SendMessageFun, and
        /// discards the reply.
        /// </summary>
        private void sendmessage(string OpName, int tagValue, string Command)
        {
            string SendCommand = "MES|" + Command + "|" + OpName + "|" + tagValue.ToString();
            SendMessageFun.AsyncSendMessage(SendCommand);
        }

        private void InitAlarm(string Opname)
        {
            Hashtable messageAlarm;
            FuntionMesRead.Alarm_InitAlarm_Send(Opname, out messageAlarm);
            // Each alarm key/value pair goes out as its own message. Hashtable order is not
            // defined, so the alarms may arrive in any order.
            foreach (DictionaryEntry item in messageAlarm)
            {
                string message_AlarmKey = item.Key.ToString();
                string message_AlarmValue = item.Value.ToString();
                FuntionMesRead.Send_AlarmMsg(message_AlarmKey, message_AlarmValue);
            }
        }

        /// <summary>
        /// 更新所有OP工位之前所显示记录的状态
        /// </summary>
        /// <param name="Opname"></param>
        private void InitOpPosition(string Opname)
        {
            // Each signal is sent only when it is set, so the front end receives positive states
            // and never an explicit clear. True goes out as "1" via Convert.ToInt32.
            MIS_BASE.Read_WorkStart(Opname, out bool WorkStart);
            if (WorkStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(WorkStart)), Opname);
            }
            MIS_BASE.Read_PartLoad(Opname, out bool PartLoad);
            if (PartLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(PartLoad)), Opname);
            }
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out bool EngineGetOver_PLC);
            if (EngineGetOver_PLC)/// 查询工位正在加工的机型，并更新加工情况
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(EngineGetOver_PLC)), Opname);
                // When the engine-type signal is set, the model display and the material list are
                // also sent again for this station.
                SendMessage.ShowMoby_FirstOpName(Opname);
                SendMessage.MaterialList_FirstOpName(Opname);
            }
            MIS_BASE.Read_FixAllow(Opname, out bool FixAllow);
            if (FixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(FixAllow)), Opname);
            }
            MIS_BASE.Read_QualityData_Read_CF(Opname, out bool QualityData_Read_CF);
            if (QualityData_Read_CF)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(QualityData_Read_CF)), Opname);
            }
            MIS_BASE.Read_MesReadOver(Opname, out bool MesReadOver);
            if (MesReadOver)
            {
                SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(MesReadOver)), Opname);
            }
            MIS_BASE.Read_MaterialVerifyOver(Opname, out bool MaterialVerifyOver);
            if (MaterialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(MaterialVerifyOver)), Opname);
            }
            MIS_BASE.Read_QualityMask(Opname, out int QualityMask);
            // Only a quality mask of exactly 1 is sent. A 0 or any other value is skipped.
            if (QualityMask == 1)
            {
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(Convert.ToInt32(QualityMask)), Opname);
            }

            // The PLC's communication state (type 63): "true" or "1" is sent as 1, any other as 0.
            string PlcStatus = MIS_BASE.Read_TagValueByTagTypeID(63, Opname);
            if (PlcStatus.ToLower() != "true" && PlcStatus.ToLower() != "1")
            {
                SendMessageFun.SendInfomation("PlcStatus", "0", Opname);
            }
            else
            {
                SendMessageFun.SendInfomation("PlcStatus", "1", Opname);
            }
        }

        private void IsOk(Object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(CEvetnArgs.OpName);
                // The event value is converted but not used further. A non-numeric TagValue still
                // throws before the PLC read, and nothing is sent.
                int tagValue = Convert.ToInt32(CEvetnArgs.TagValue);
                MIS_BASE.Read_QualityMask(OpName, out int QualityMask);
                // The front end gets the mask read from the PLC, not the event value. A 1 stays 1,
                // and every other reading, such as 2, is sent as 0.
                if (QualityMask == 1)
                {
                    QualityMask = 1;
                }
                else
                {
                    QualityMask = 0;
                }

                string message = "MES|QualityMask" + "|" + OpName + "|" + QualityMask.ToString();
                SendMessage.AsyncSendMessage(message);
            }
            catch (Exception)
            {
            }
        }

        private void WorkStart(Object e)
        {
            try
            {
                CustomeEvetnArgs CEvetnArgs = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(CEvetnArgs.OpName);
                int tagValue = Convert.ToInt32(CEvetnArgs.TagValue);
            }
            catch (Exception)
            {
            }
        }

        #endregion Thread
    }
}
