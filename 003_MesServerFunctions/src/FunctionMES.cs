/*
 * Takes pipe-delimited messages from barcode scanners, the web front end and PLC tag changes, and
 * hands each one to a per-station handler that runs on a thread-pool worker. FunWork splits each
 * message into fields. Field 0 picks the channel and field 2 names the station (OpName). Field 3
 * carries the value, or for PLC a JSON event whose TagTypeCodeID picks the handler. Handlers read
 * and write PLC signals through MesServerWork.MIS_BASE, store data through
 * bizFacade.BaseDataSystemMES, and report back as "MES|command|station|value" strings. They share
 * state through MIS_BASE hashtables keyed by station, which map a station to its repair sub-line
 * and cache the latest model data. In the usual flow, a model-transfer signal runs the pallet and
 * material checks and then Match, and a later WorkStart clears the match flags for the next
 * workpiece.
 */
using System;
using System.Data;
using System.Threading; 

namespace MesServerFunctions
{
    // The host calls MesServerFunctions.FunctionMES.FunWork(string).
    public class FunctionMES
    {
        //通用数据传输通道: "type|from|station|value", routed as 002's FunWork routes it
        public void FunWork(string recData)
        {
            // Field 2 is read for every message, and the BarCode, WEB and PLC branches also read
            // field 3, so those messages need at least four elements or the list indexer throws.
            System.Collections.Generic.List<string> cmdElements = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
            // This instance is passed on for BarCode and WEB; the PLC branch discards it and uses
            // the deserialized one instead.
            DeviceDriver_BasicData.CustomeEvetnArgs e = new DeviceDriver_BasicData.CustomeEvetnArgs();
            // For PLC messages this OpName is lost when e is replaced, so the JSON payload must
            // carry its own OpName.
            e.OpName = cmdElements[2];
            switch (cmdElements[0])
            {
                // The scanned code in field 3 becomes TagValue unchanged, and Barcode later reads
                // it as the scan.
                case "BarCode":
                    e.TagValue = cmdElements[3];
                    this.fun_Barcode(e);
                    break;
                case "WEB":
                    // WebSubmit splits TagValue on '|' into command and value, so field 1 carries
                    // the web command name: fields [WEB, ResetDevice, OP10, 1] give TagValue
                    // "ResetDevice|1", command ResetDevice and value "1".
                    e.TagValue = cmdElements[1] + "|" + cmdElements[3];
                    this.fun_WebSubmit(e);
                    break;
                case "PLC":
                    // TagTypeCodeID, OpName and TagValue all come from this JSON; a null result
                    // would make the next line throw an exception that FunWork does not catch.
                    e = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceDriver_BasicData.CustomeEvetnArgs>(cmdElements[3]);
                    // The handlers parse TagValue with Convert.ToInt32: booleans become "1"/"0".
                    e.TagValue = e.TagValue.ToString().ToLower() == "true" ? "1" : e.TagValue.ToString().ToLower() == "false" ? "0" : e.TagValue.ToString();
                    // A TagTypeCodeID that matches none of these five codes is ignored without a
                    // reply.
                    switch (e.TagTypeCodeID)
                    {
                        case (int)MisDataFunDll.EnumTagTypeCodeID.WorkStart:
                            this.fun_WorkStart(e);
                            break;
                        case (int)MisDataFunDll.EnumTagTypeCodeID.MesReadOver:
                            this.fun_MesReadOver(e);
                            break;
                        case (int)MisDataFunDll.EnumTagTypeCodeID.EngineTypeGetOverPLC:
                            this.fun_EngineTypeGetOverPLC(e);
                            break;
                        case (int)MisDataFunDll.EnumTagTypeCodeID.ConfirmOkGo:
                            this.fun_ConfirmOkGo(e);
                            break;
                        case (int)MisDataFunDll.EnumTagTypeCodeID.FalseGo:
                            this.fun_FalseGo(e);
                            break;
                    }
                    break;
            }
        }
        #region 方法1（线程匹配查询）2015-12-09测试
        private void aa()
        {
            #region 线程示例
            
            #endregion
        }
        #endregion



        #region 扫描抽油机尾座条码完
        /// <summary>
        /// Queues Barcode on the thread pool and returns at once, so events for the same station
        /// can run at the same time and finish in any order. WebSubmit also calls this for the
        /// Barcode web command.
        /// </summary>
        public void fun_Barcode(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }
        #endregion

        #region 队列方式读取值（已经完成）
        /// <summary>
        /// Besides the PLC path, WebSubmit's ContinueMatch command calls this with the web value as
        /// TagValue, so only a value of "1" reruns model-transfer handling.
        /// </summary>
        public void fun_EngineTypeGetOverPLC(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }
        #endregion

        #region MES确认放行完成
        /// <summary>
        /// Queues ConfirmOkGo, which acts only when the PLC tag is 1.
        /// </summary>
        public void fun_ConfirmOkGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ConfirmOkGo), e);
        }
        #endregion

        #region 不放行完成
        /// <summary>
        /// Queues FalseGO, which acts only when the PLC tag is 1.
        /// </summary>
        public void fun_FalseGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FalseGO), e);
        }
        #endregion

        #region 读码产品信息把发送MES服务信息给设备完成
        /// <summary>
        /// Queues MesReadOver, which stores the material record and sets the PLC ConfirmOkGo
        /// signal.
        /// </summary>
        public void fun_MesReadOver(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesReadOver), e);
        }
        #endregion

        #region 尾座工序开始
        /// <summary>
        /// Queues WorkStart, which clears the station's match flags on every event.
        /// </summary>
        public void fun_WorkStart(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }
        #endregion

        #region Web封装数据提交
        /// <summary>
        /// Queues WebSubmit with TagValue in the form "command|value".
        /// </summary>
        public void fun_WebSubmit(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }
        #endregion



        #region 发送MessageToMows的消息
        /// <summary>
        /// Every outgoing message built by Sendmessage, SendInfomation and sendmessage ends here;
        /// AsyncSendMessage_Notice calls asyncSendMessage directly instead.
        /// </summary>
        private void AsyncSendMessage(string Message)
        {
            MesServerWork.MIS_BASE.asyncSendMessage(Message);


        }
        #endregion

        #region 发送消息到报警编辑中心
        /// <summary>
        /// The notice text goes only to Web_Notice_Insert; the outgoing message carries just the
        /// station and the value 1.
        /// </summary>
        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            bizFacade.BaseDataSystemMES.Web_Notice_Insert(opname, notice);

            string Message = "MES|Notice|" + opname + "|1";
            MesServerWork.MIS_BASE.asyncSendMessage(Message);
        }
        #endregion  

        #region 发送信息到标识卡
        private void asyncSendMessageToMark(string Message)
        {
            string Message2 = Message;
        }
        #endregion

        #region 让线复位OpName工序的LED灯闪烁1次
        private void asyncSendMessageLED(string OpName)
        {
            string Message = "MIS" + "|" + OpName + "|" + '0' + "|" +"1";
     
        }
        #endregion

        #region 机型传递完成 处理函数
        /// <summary>
        /// Handles a completed model transfer for one station, called from EngineTypeGetOver_PLC
        /// and replayed by IsNeedRepaire_OK. It reads the online-repair flag, looks up the order
        /// for the workpiece ID, writes the MOBY record and caches it for the web. It then pushes
        /// traceability and refreshes the displays. Processing stops unless the pallet info is 1,
        /// and Match runs only when the material check returns 1.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code)
        {
            int Material_IsReady; //物料确认完成
            int FixAllow;//允许维修完成
            int OnlineRepair;//工件是否为返修件
            int EngineNumber; //拆解标志
            string OrderForm; //订单号
            string EngineID_compound;//拆解返修条码

            // The out calls below always assign FixAllow and OnlineRepair, so only OrderForm,
            // EngineNumber and EngineID_compound keep these defaults, and only when the lookup
            // finds no row.
            FixAllow = 1;
            OnlineRepair = 0;
            EngineNumber = 0;
            OrderForm = "";
            EngineID_compound = "";
            MesServerWork.MIS_BASE.Read_OnlineRepair(OpName,out OnlineRepair);

            {
                #region 添加订单

                System.Data.DataTable dt;
                // A null table or an empty result leaves the empty order and the zero disassembly
                // flag in place.
                bizFacade.BaseDataSystemMES.GetEngineID_Select(OpName, EngineID, out dt);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is used. Convert.ToString turns DBNull into an empty
                    // string, but Convert.ToInt32 throws on DBNull, and that exception reaches the
                    // caller's catch.
                    OrderForm = Convert.ToString(dt.Rows[0]["订单号"]);
                    EngineNumber = Convert.ToInt32(dt.Rows[0]["拆解标志"]);
                    EngineID_compound = Convert.ToString(dt.Rows[0]["拆解返修条码"]);
                }
                // IsNeedRepaire_OK later reads this record back through OpName_MIS_Moby_Select to
                // replay this method.
                bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, OrderForm, EngineTypeID, EngineType, EngineID, PartPallet_Code, OnlineRepair, EngineNumber, EngineID_compound);
                #endregion
            
                //为显示订单号服务 在工件上线口给MES服务发送确认信息后，可以在Web上获取工件的订单号等信息
                SaveMobyMessage(OpName, EngineTypeID, EngineType, EngineID, OrderForm);




                #region 正常产品


                //根据发来的工件信息得到追溯矩阵
                bizFacade.BaseDataSystemMES.MaterialPush_EngineIDStatus_Insert(OpName);
                //发送成品批次查询信息

                bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);


                //召唤追溯矩阵显示
                Sendmessage("5123", "1111", OpName);


                #region 判断有没有该工件在MEST4NC..的追溯矩阵里面，如果存在直接匹配，否则不匹配等PLC放行工件，匹配成功则进入正式的匹配，失败退回。

                //判断是否该工件已经投入进线的零件托盘车检测中若是 直接进行报废 ，若果没有检测到拖盘车在检测光栅上 则继续向下执行
                MesServerWork.MIS_BASE.Read_PalletInfo(OpName, out FixAllow);
                // The pallet value goes to the web as QualityMask before the branch, so the page
                // shows it whether or not processing continues.
                SendInfomation("QualityMask", Convert.ToString(FixAllow), OpName);
                // Any value other than 1 ends processing here: verification is marked over, NgGO
                // is sent and neither the material check nor Match runs. IsNeedRepaire writes 3 to
                // this value just before replaying this method.
                if (FixAllow != 1)
                {
                    //物料确认工件完成
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                    // NgGO tells the web the workpiece passes as not good; no match flags are
                    // written on this path.
                    SendInfomation("NgGO", "1", OpName);
                    return;
                }
                //判断物料是否合法
                bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out Material_IsReady);
                // Any result other than 1 ends the method with no notice; matching then waits for
                // a later Barcode scan, which repeats this check.
                if (Material_IsReady == 1)
                {
                    // The workpiece ID and pallet come from this transfer, so Match compares the
                    // model ID the PLC just reported.
                    Match(OpName, EngineID, EngineTypeID, EngineType, PartPallet_Code);
                }
                #endregion

                #endregion
            }

            
        }
        #endregion

        /// <summary>
        /// 缓存发送来的机型信息 方便web显示用
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        /// <param name="engineID"></param>
        /// <param name="orderForm"></param>
        private void SaveMobyMessage(string OpName, int engineTypeID, string engineType, string engineID, string orderForm)
        {
            // Only the EngineTypeID table is null-checked before initializing; the other three
            // tables are used directly after that.
            if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }

            // Values are stored only for stations already present as keys, so a station missing
            // from a table gets nothing cached and WebSubmit later finds no workpiece ID for it.
            if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID.ContainsKey(OpName))
            {
                MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID[OpName] = engineTypeID;
            }
            if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineType.ContainsKey(OpName))
            {
                MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineType[OpName] = engineType;
            }
            if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
            {
                MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID[OpName] = engineID;
            }
            if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_OrderForm.ContainsKey(OpName))
            {
                MesServerWork.MIS_BASE.hashtable_EngineGetOver_OrderForm[OpName] = orderForm;
            }
        }

        /// <summary>
        /// 判断线体是否需要返修 
        /// </summary>
        /// <param name="OpName"></param>
        private void IsNeedRepaire_OK(string OpName)
        {
            // Replays model-transfer handling from the stored MOBY record when the web asks for a
            // repair, so the station runs its pallet check and matching again without a new PLC
            // transfer signal.
            int IsOnlineRepair; int EngineTypeID;
            string EngineType;
            string EngineID;
            string IsAutoGetEngine; string PartPallet_Code;
            string Order_Form;

            // The replay looks the order up again by workpiece ID rather than using Order_Form
            // from this read.
            bizFacade.BaseDataSystemMES.OpName_MIS_Moby_Select(OpName, out Order_Form, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code, out IsOnlineRepair, out IsAutoGetEngine);

            // Replays the model-transfer handling with the values saved earlier by
            // OpName_MIS_MOBY_Insert. PartPallet_Code comes back as a string; an empty or
            // non-numeric value counts as 0 (the table's default), so the replay still runs.
            int.TryParse(PartPallet_Code, out int palletNo);
            EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, palletNo);
        }

        #region 匹配函数
        /// <summary>
        /// Pairs this station's workpiece with the repair sub-line mapped to it in
        /// hashtable_OpNameRepair. It succeeds only when the sub-line PLC reports the same model
        /// ID. On success it records the pairing, sets Match, MatchingCompleted and FixAllow, and
        /// reports MatchSuccess 1; on a mismatch it clears Match, sets MatchingCompleted and raises
        /// a notice.
        /// </summary>
        private void Match(string opName, string engineID, int engineTypeID, string engineType, int PartPallet_Code)
        {
            bool EngineGetOver_PLC;
            int EngineTypeID_RepairLine;
            int PalletCode_RepairLine;
            int FixAllow;
            string EngineType_RepairLine;
            string repair;
            string SubLine;
           


            // An exception in any step ends matching silently, leaving whatever flags were already
            // written.
            try
            {
                FixAllow = 1;
                repair = "";
                //获取MES连接到PLC的IP编号
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                // A station with no entry, or an empty entry, returns below without writing any
                // flag, so matching never runs for it.
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    repair = MesServerWork.MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }

                if (repair == "")
                {
                    return;
                }

                //机型传递完成
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(repair, out EngineGetOver_PLC);
                // The sub-line must have finished its own model transfer; until then no result is
                // written and the station waits for the next Barcode or transfer event.
                if (!EngineGetOver_PLC) return;

                //判断是否该工件已经被检测装置检测到故返回 FixAllow = 2 同时匹配失
                //否则 正常执行
                MesServerWork.MIS_BASE.Read_PalletInfo(repair, out FixAllow);
                // Only 2 stops here, so 1 and 3 go on to matching, while
                // EngineTypeGetOver_PLC_Work stops on anything but 1.
                if (FixAllow == 2)
                {
                    return;
                }

                //获得返修子线匹配信息
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(repair, out EngineTypeID_RepairLine, out EngineType_RepairLine, out SubLine, out PalletCode_RepairLine);

                //匹配
                if (EngineTypeID_RepairLine == engineTypeID)
                {
                    bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(engineID, engineTypeID, engineType, SubLine);
                    //匹配成功
                    MesServerWork.MIS_BASE.Write_Match(opName, true);
                    // MatchingCompleted is written after Match, and InitializeSignalToWeb reads
                    // both to rebuild the web state.
                    MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);

                    //匹配成功 允许工件投入
                    MesServerWork.MIS_BASE.Write_FixAllow(opName, true);

                    // The web gets MatchSuccess 1 and the station-command form
                    // "MES|Match|station|1".
                    SendInfomation("MatchSuccess", "1", opName);
                    sendmessage(opName, 1, "Match");



                }
                else
                {
                    //未匹配成功
                    MesServerWork.MIS_BASE.Write_Match(opName, false);
                    // MatchingCompleted is set true on failure as well, so the PLC and
                    // InitializeSignalToWeb can tell a failed match (Completed 1, Match 0) from
                    // one that has not run yet.
                    MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                    // The notice carries only the station to the web; its text is stored by
                    // Web_Notice_Insert.
                    AsyncSendMessage_Notice(opName, "匹配失败，工件型号不匹配！");

                    SendInfomation("MatchSuccess", "0", opName);
                    sendmessage(opName, 0, "Match");




                }

            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// 强制匹配 没有子线的时候 强制物料通过
        /// </summary>
        /// <param name="OpName"></param>
        private void ForceMatch(string opName)
        {
            // Marks the station as matched without comparing model IDs. It needs a repair mapping
            // and both the station and the repair station to report model transfer done. After
            // recording the pairing, it writes the same PLC flags and web messages as a successful
            // Match, plus MatchingComplete.
            bool EngineGetOver_PLC1; bool EngineGetOver_PLC2;
            int engineTypeID; int engineTypeID_BeforeRepaire;
            int palletCode; int palletCode_BeforeRepaire;
            string engineType; string engineType_BeforeRepaire;
            string repair;
            string subLine;
            string engineID;

            try
            {
                repair = ""; 
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    repair = MesServerWork.MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                if (repair == "")
                {
                    return;
                }

                //读取返修环节机型传递完成
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(repair, out EngineGetOver_PLC1);
                // The repair station's transfer flag is checked first, then this station's; either
                // being false ends the method with nothing written.
                if (!EngineGetOver_PLC1) return;

                // Unlike Match, this also requires the main station's own transfer flag.
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(opName, out EngineGetOver_PLC2);
                if (!EngineGetOver_PLC2) return;

                //获得前序返修信息返修子线匹配信息
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(repair, out engineTypeID_BeforeRepaire, out engineType_BeforeRepaire, out subLine, out palletCode_BeforeRepaire);

                //获得返修子线机型信息 便于Web显示
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out palletCode);

                // Records the station's own model and workpiece ID with the repair station's
                // sub-line name, whatever model the repair station reports.
                bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(engineID, engineTypeID, engineType, subLine);
            
                // From here the writes match a successful Match, except that FixAllow is written
                // after MatchSuccess is sent.
                MesServerWork.MIS_BASE.Write_Match(opName, true);
                MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                SendInfomation("MatchSuccess", "1", opName);

                //匹配成功 允许工件投入
                MesServerWork.MIS_BASE.Write_FixAllow(opName, true);

                //匹配成功后，工序的动作结束
                sendmessage(opName, 1, "MatchingComplete");
                // Sends MatchingComplete before Match, while Match sends only Match.
                sendmessage(opName, 1, "Match");


            }
            catch
            {

            }
        }
        #endregion


        #region “1”= ProcessList “2”= MaterialList “3”= PicShow “4”= OrderFormList “5”= ShowMoby “6”= MaterialCheckPosition “7”= WorkStart “8”= OrderFormList”9”= ConfirmOkGo  “a”= FixAllow  “b”= ShaftPosition “c”= ShowQuality
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            // Each character of MessageNums is paired with the character at the same index in
            // Value, so Value must be at least as long as MessageNums or the indexer throws.
            // Sendmessage("5123", "1111", op) sends ShowMoby, ProcessList, MaterialList and
            // PicShow, each with value 1.
            for (int i = 0; i < MessageNums.Length; i++)
            {
                // Characters other than '1'–'9' and lowercase 'a'–'c' fall through the char
                // overload's switch and send nothing.
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }
        #endregion

        #region Sendmessage
        /// <summary>
        /// Turns one code character into "MES|command|station|value" and sends it; '4' and '8' both
        /// produce OrderFormList, and an uppercase 'A' matches no case.
        /// </summary>
        private void Sendmessage(char Num, string Value, string OpName)
        {
            
            switch (Num)
            {
                case '1':
                    string Message = "MES|ProcessList" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message);
                    
                    break;
                case '2':
                    string Message2 = "MES|MaterialList" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message2);
                   
                    break;
                case '3':
                    string Message3 = "MES|PicShow" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message3);
                    break;
                case '4':
                    string Message4 = "MES|OrderFormList" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message4);
                    break;
                case '5':
                    string Message5 = "MES|ShowMoby" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message5);
                    break;
                case '6':
                    string Message6 = "MES|MaterialCheckPosition" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message6);
                    break;
                case '7':
                    string Message7 = "MES|WorkStart" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message7);
                    break;
                case '8':
                    string Message8 = "MES|OrderFormList" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message8);
                    break;
                case '9':
                    string Message9 = "MES|ConfirmOkGo" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message9);
                    break;
                case 'a':
                    string Message10 = "MES|FixAllow" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message10);
                    break;
                case 'b':
                    string Message11 = "MES|ShaftPosition" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message11);
                    break;
                case 'c':
                    string Message12 = "MES|ShowQuality" + "|" + OpName + "|" + Value;
                    AsyncSendMessage(Message12);
                    break;
            }
        
        }
        #endregion

        #region 发送到web的命令为带Value的命令 如ProcessList 为单值 不合法
        /// <summary>
        /// Example: SendInfomation("MatchSuccess", "0", "OP10") sends "MES|MatchSuccess|OP10|0".
        /// </summary>
        private void SendInfomation(string Command, string Value, string OpName)
        {
            string Message = "MES|" + Command + "|" + OpName + "|" + Value;
            AsyncSendMessage(Message);
        }
        #endregion

        #region 发送当班产量   tagValue 1当班 0   全部
        /// <summary>
        /// Only a tagValue of 0 sends anything, and WorkStart, the only caller, passes just 0.
        /// </summary>
        private void SendActuallyCount(string OpName, int tagValue)
        {
            if (tagValue == 0)
            {
                try
                {
                         int okCount = 0; int allCount = 0;
                        // With okCount 95 and allCount 100 the message is
                        // "MES|ActuallyCount|OP10|95&100"; a failing count query sends nothing.
                        bizFacade.BaseDataSystemMES.OpNameCount_New(OpName, out okCount, out allCount);
                        SendInfomation("ActuallyCount", okCount.ToString() + "&" + allCount.ToString(), OpName);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region "Barcode"(扫描抽油机尾座物料条码/中心传动物料条码)
        /// <summary>
        /// Handles one scan for a station. The scan must first pass PartMaterial_DM_Update, or an
        /// invalid-barcode notice is raised. It also needs the station's model-transfer flag and
        /// MesServer_Judge_IsCanWork returning 1 before matching starts, using the PLC's model data
        /// for the workpiece in place.
        /// </summary>
        public void Barcode(object e)
        {
            DeviceDriver_BasicData.CustomeEvetnArgs E;
            string OpName;
            string ScanCode;

            bool IsMaterialCorrect;
            bool EngineGetOver_PLC;
            int Barcode_IsCorrect;
            int EngineTypeID;
            int PartPalletCode;
            string EngineType;
            string EngineID;
            try
            {
                E = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                OpName = Convert.ToString(E.OpName);
                ScanCode = Convert.ToString(E.TagValue);

                IsMaterialCorrect = false;
                //1判断物料是否合法  如果是则继续执行 如果不是则发送信息提示
                bizFacade.BaseDataSystemMES.PartMaterial_DM_Update(OpName, ScanCode, out IsMaterialCorrect);
                if (!IsMaterialCorrect)
                {
                    AsyncSendMessage_Notice(OpName, "条码无效,请确认！");
                    return;
                }

                // The material list on the web is refreshed after every valid scan, even when
                // matching cannot run yet.
                SendInfomation("MaterialList", "1", OpName);
                //物料层次


                //工件信息  是否为返修件 
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(OpName, out EngineGetOver_PLC);
                // Without the transfer flag the scan is kept but no matching happens; the notice
                // asks for the PLC model transfer.
                if (EngineGetOver_PLC)
                {
                    #region 正常产品


                    //判断物料是否合法
                    bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName,out Barcode_IsCorrect);
                    // Match is reached either here, when this check passes at scan time, or in
                    // EngineTypeGetOver_PLC_Work, when it already passes at transfer time.
                    if (Barcode_IsCorrect == 1)
                    {
                        // Matching uses the workpiece ID the PLC reports, not the scanned code.
                        MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType, out EngineID, out PartPalletCode);
                        
                         // The pallet code also comes from the PLC, not from the scan.
                         Match(OpName, EngineID, EngineTypeID, EngineType, PartPalletCode);
                       
                    }
                    else
                    {
                        AsyncSendMessage_Notice(OpName, "请扫描物料！");
                    }
                    #endregion
                }
                else
                {
                    AsyncSendMessage_Notice(OpName, "PLC未传递机型");
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 工件将要离开本工序  显示当班产量信息
        /// <summary>
        /// On a PLC ConfirmOkGo value of 1, marks material verification over and refreshes the
        /// order list. A 0 is ignored, and a non-numeric value throws into the empty catch.
        /// </summary>
        private void ConfirmOkGo(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs E = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(E.OpName);
                // FunWork has already turned "true" and "false" into "1" and "0", so boolean tags
                // parse here.
                int IsOver = Convert.ToInt32(E.TagValue);
                if (IsOver == 1)
                {
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                    SendInfomation("OrderFormList", "1", OpName);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion      

        #region PLC确认 机型信息传送完成
        /// <summary>
        /// Runs when the PLC reports that the model transfer is done. It stops and asks for a reset
        /// if CF quality data is present, and stops with a notice if the model or workpiece ID is
        /// empty. Otherwise it calls EngineTypeGetOver_PLC_Work with the PLC values.
        /// </summary>
        private void EngineTypeGetOver_PLC(object e)
        {
            DeviceDriver_BasicData.CustomeEvetnArgs E;
            string OpName; int EngineTypeID;
            int PartPallet_Code;
            bool IsexistCF;
            string EngineType; string EngineID;
            int IsOver;
            IsOver = 0;

            try
            {
                E = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                OpName = Convert.ToString(E.OpName);
                IsOver = Convert.ToInt32(E.TagValue);
                if (IsOver == 1)
                {

                    IsexistCF = false;
                    // Pending CF data blocks the whole transfer; the web gets AskReset 1 and no
                    // MOBY record is written.
                    MesServerWork.MIS_BASE.Read_QualityData_Read_CF(OpName, out IsexistCF);
                    if (IsexistCF)
                    {
                        SendInfomation("AskReset", "1", OpName);
                        return;
                    }

                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code);
                    // Either string being empty counts as no transfer, whatever the model ID; a
                    // null from the PLC read would pass this check.
                    if (EngineType == "" || EngineID == "")
                    {
                        AsyncSendMessage_Notice(OpName, "传递信号为空值！");
                        return;
                    }
                    EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, PartPallet_Code);

                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 标记FalseGO
        /// <summary>
        /// Same steps as ConfirmOkGo: a tag of 1 marks verification over and refreshes the order
        /// list.
        /// </summary>
        private void FalseGO(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs E = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(E.OpName);
                int IsOver = Convert.ToInt32(E.TagValue);
                if (IsOver == 1)
                {
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                    SendInfomation("OrderFormList", "1", OpName);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region MesRead程序完成
        /// <summary>
        /// On a PLC tag of 1, stores the material record and then sets the PLC ConfirmOkGo signal,
        /// so the workpiece is released only after the record is written.
        /// </summary>
        private void MesReadOver(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs E = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(E.OpName);
                int IsOver = Convert.ToInt32(E.TagValue);
                if (IsOver == 1)
                {
                    // IsOver is always 1 here, so the insert always receives 1.
                    bizFacade.BaseDataSystemMES.Material_Insert(OpName,IsOver);
                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, true);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion



        #region Web封装数据提交处理
        /// <summary>
        /// Runs one web command for a station, taken from TagValue in the form "command|value".
        /// Every command needs a repair mapping for the station. Most commands write PLC signals
        /// directly, while a few reuse the handlers above: Barcode, SetMoby and Reset,
        /// IsNeedRepaire, ForceMatch, ContinueMatch and IniSingalToWeb. Exceptions are logged with
        /// the station name.
        /// </summary>
        private void WebSubmit(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs E = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(E.OpName);
                string MessageInfo = Convert.ToString(E.TagValue);
                string repair = "";
                string engineID = "";

                string[] messageItem = MessageInfo.Split(new char[] { '|' });

                // "Barcode|ABC" passes; "Barcode|A|B" splits into three parts and is dropped
                // without a reply.
                if (messageItem.Length != 2) return;

                string cmd = messageItem[0];
                string ValueMessage = messageItem[1];

                // The value can hold several '&'-separated parts: "1&2" gives MessageLength 2,
                // which the single-value commands reject.
                string[] message = ValueMessage.Split(new char[] { '&' });

                int MessageLength = message.Length;

                // The null check is on the EngineTypeID table, but the EngineID table is read
                // next.
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    // This is the workpiece ID SaveMobyMessage cached at the last model transfer;
                    // it stays empty if the station has no key, and the NG commands then use an
                    // empty ID.
                    engineID = MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(OpName))
                {
                    repair = MesServerWork.MIS_BASE.hashtable_OpNameRepair[OpName].ToString();
                }


                 
                // Stations without a repair sub-line ignore every web command here, including
                // commands that only touch their own signals.
                if (repair == "")
                {
                    return;
                }

                // A new event carries just the value part, so Barcode receives the scanned code
                // and ContinueMatch receives "1" or "0".
                DeviceDriver_BasicData.CustomeEvetnArgs Eve = new DeviceDriver_BasicData.CustomeEvetnArgs();
                Eve.OpName = OpName;
                Eve.TagValue = ValueMessage;


                switch (cmd)
                {
                    #region 本程序仍支持上位机修改的参数
                    case "Barcode": //条码扫描   1条
                        // More than one '&' part drops the scan.
                        if (MessageLength > 1) return;
                        fun_Barcode(Eve);
                        break;
                    case "ConfirmOkGo": //确认放行 1位
                        // ConfirmOkGo and FalseGO are always written as an opposite pair, so the
                        // PLC never gets both set by the same command.
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, engineID);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                        break;
                    case "FalseGO": //不放行
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, engineID);
                        // FalseGO clears the NG record as ConfirmOkGo does, and only the PLC
                        // signals differ.
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    case "NgGO"://不合格放行
                        // NgGO stores an NG record with empty detail fields and then writes the
                        // same signals as FalseGO.
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Insert(OpName, engineID, "", "");

                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    case "OnLineState": //上线状态 1位
                        try
                        {
                            // A parse failure is caught by the inner catch, and any value above 2
                            // returns without writing; 0, 1, 2 and negative numbers go to both the
                            // database and the PLC.
                            if (MessageLength > 1) return;
                            int value = Convert.ToInt32(ValueMessage);
                            if (value > 2) return;
                            bizFacade.BaseDataSystemMES.IsOnLine_Update(OpName, ValueMessage);
                            MesServerWork.MIS_BASE.Write_OnLineState(OpName, Convert.ToInt32(ValueMessage));
                        }
                        catch { }
                        break;
                    case "Reset": //复位 置1 到PLC
                        // Reset and SetMoby run the same routine.
                        SetMoby(OpName);
                        break;
                    case "FixAllow": //允许工件被维修  取消blockgo的状态 1位

                        break;
                    case "IsAutoGetEngineID":

                        if (MessageLength > 1) return;
                        // A non-numeric value throws into the outer catch and is logged.
                        MesServerWork.MIS_BASE.Write_IsAutoGetEngineID(OpName, Convert.ToInt32(ValueMessage));
                        break;
            
                    case "PartPalletGoOver":
                        // Both writes go to the repair station, not to the station that sent the
                        // command.
                        MesServerWork.MIS_BASE.Write_RepairUpline_MES(repair, true);
                        MesServerWork.MIS_BASE.Write_MaterialVerifyOver(repair, true);
                        break;
                #endregion

                    case "SetMoby":
                        SetMoby(OpName);
                        break;

                    case "RepairUplineMES"://允许本工位的工件被返修
                        // Unlike PartPalletGoOver, this writes to the sending station itself.
                        MesServerWork.MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;
                    case "CancelRepair"://取消工件的前序返修请求
                        break;
                    case "PartPalletCode"://下发工件托盘车状态
                        break;

                    case "WritePartPalletCode"://下发工件托盘车状态
                        if (MessageLength > 1) return;
                        // The pallet code must be a single integer; a parse failure is logged by
                        // the outer catch.
                        MesServerWork.MIS_BASE.Write_PalletCode(OpName, Convert.ToInt32(ValueMessage));
                        break;

                    case "Normal":
                        // Normal and UnNormal are always written as opposite values, 1 and 0.
                        MesServerWork.MIS_BASE.Write_Normal(OpName, 1);
                        MesServerWork.MIS_BASE.Write_UnNormal(OpName, 0);
                        break;

                    case "UnNormal":
                        MesServerWork.MIS_BASE.Write_Normal(OpName, 0);
                        MesServerWork.MIS_BASE.Write_UnNormal(OpName, 1);
                        break;

                    case "ResetDevice"://复位设备
                        // Pulses ResetDevice for one second; the pool thread is blocked for that
                        // time.
                        MesServerWork.MIS_BASE.Write_ResetDevice(OpName, true);
                        Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_ResetDevice(OpName, false);
                        break;
                        
                        //是否需要维修
                    case "IsNeedRepaire":
                        // A value of 1 writes pallet info 3, confirms the pallet update and
                        // replays model-transfer handling, and 0 only marks verification over.
                        // Other numbers do nothing, and text throws into the logged catch.
                        if (Convert.ToInt32(ValueMessage) == 1)
                        {
                            MesServerWork.MIS_BASE.Write_PalletInfo(OpName, 3);
                            MesServerWork.MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            IsNeedRepaire_OK(OpName);
                        }
                        else if (Convert.ToInt32(ValueMessage) == 0)
                        {
                            MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                        }

                        break;
                        //直接匹配
                    case "ForceMatch":
                        if (Convert.ToInt32(ValueMessage) == 1)
                        {
                            // Only a value of 1 forces the match; other numbers are ignored.
                            ForceMatch(OpName);
                        }
                        break;
                        //直接放行
                    case "PalletGO":

                        if (Convert.ToInt32(ValueMessage) == 1)
                        {

                            // Like PartPalletGoOver, this marks verification over on the repair
                            // station, but does not set RepairUpline_MES.
                            MesServerWork.MIS_BASE.Write_MaterialVerifyOver(repair, true);
                            

                        }
                        break;
                    case "ContinueMatch":
                        // The quality status is written before the requeue, so the queued
                        // model-transfer handling runs after it is set.
                        bizFacade.BaseDataSystemMES.QualityVerifyStatus_Hash_Write(OpName, true);
                        fun_EngineTypeGetOverPLC(Eve);
                        break;

                    case "IniSingalToWeb":
                        // Lets a newly opened web page request the current PLC state of its
                        // station.
                        InitializeSignalToWeb(OpName);
                        break;
                }
            }
            catch (Exception ex)
            {
                // This is the only handler in the class that logs exceptions; the others end
                // silently in empty catches.
                MisDataFunDll.MisDataFun.LogRecording_OP(((DeviceDriver_BasicData.CustomeEvetnArgs)e).OpName, "ERROR", "WebSubmit", ex.Message);
            }
        }
        #endregion

        #region BaseSetMoby
        /// <summary>
        /// Clears the station's MOBY data on the PLC, re-requests batch data and refreshes the same
        /// four displays as after a model transfer. It then pulses ResetDevice for one second, and
        /// any exception ends it silently.
        /// </summary>
        private void SetMoby(string OpName)
        {
            try
            {
                MesServerWork.MIS_BASE.Write_ClearMesMoby(OpName);
                //发送成品批次查询信息
                bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);
                //召唤追溯矩阵显示
                Sendmessage("5123", "1111", OpName);

                // The reset pulse comes last, after the clear and the display refresh have been
                // sent.
                MesServerWork.MIS_BASE.Write_ResetDevice(OpName, true);
                Thread.Sleep(1000);
                MesServerWork.MIS_BASE.Write_ResetDevice(OpName, false);
              
            }
            catch
            {
            }
        }
        #endregion

        #region 功能程序:初始化管理的工位的信号和状态告知Web2.0
        /// <summary>
        /// Reads the station's current PLC signals and reports them to the web. Most flags are sent
        /// only when set, while EngineTypeGetOverMES_Subline is always sent. The match result
        /// follows MatchingCompleted and Match. Pallet info and the sub-line name are sent only for
        /// stations with a repair mapping.
        /// </summary>
        private void InitializeSignalToWeb(string Opname)
        {
            bool WorkStart;
            bool EngineTypeGetOverPLC;
            bool FixAllow;
            bool MaterialVerifyOver;
            int MatchingCompleted;
            int Match;
            int tagValue;

            //开工信号
            MesServerWork.MIS_BASE.Read_WorkStart(Opname, out WorkStart);
            if (WorkStart)
            {
                SendInfomation("WorkStart", System.Convert.ToString(System.Convert.ToInt32(WorkStart)), Opname);
                sendmessage(Opname, System.Convert.ToInt32(WorkStart), "WorkStart_Subline");
            }

            //传油机尾座工位信息
            MesServerWork.MIS_BASE.Read_EngineTypeGetOver_MES(Opname, out bool EngineTypeGetOverMES);
            // Sent whether true or false, so the sub-line view always gets a value for this flag.
            sendmessage(Opname, System.Convert.ToInt32(EngineTypeGetOverMES), "EngineTypeGetOverMES_Subline");

            //油机尾座工件传送完成信号
            MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(Opname, out EngineTypeGetOverPLC);
            if (EngineTypeGetOverPLC)
            {
                SendInfomation("EngineTypeGetOverPLC", System.Convert.ToString(System.Convert.ToInt32(EngineTypeGetOverPLC)), Opname);
                // When the PLC transfer flag is set, this overwrites the same sub-line command
                // with 1.
                sendmessage(Opname, System.Convert.ToInt32(EngineTypeGetOverPLC), "EngineTypeGetOverMES_Subline");
            }

            //允许维修请求
            MesServerWork.MIS_BASE.Read_FixAllow(Opname, out FixAllow);
            if (FixAllow)
            {
                SendInfomation("FixAllow", System.Convert.ToString(System.Convert.ToInt32(FixAllow)), Opname);
            }


            //物料检查信号完成请求
            MesServerWork.MIS_BASE.Read_MaterialVerifyOver(Opname, out MaterialVerifyOver);
            if (MaterialVerifyOver)
            {
                SendInfomation("MaterialVerifyOver", System.Convert.ToString(System.Convert.ToInt32(MaterialVerifyOver)), Opname);
            }





            //机型匹配
            MesServerWork.MIS_BASE.Read_MatchingCompleted(Opname, out MatchingCompleted);
            MesServerWork.MIS_BASE.Read_Match(Opname, out Match);
            // Completed 1 with Match 1 sends three success messages, and Completed 1 with Match 0
            // sends MatchSuccess 0. Completed 0, as left by WorkStart, sends nothing.
            if (MatchingCompleted == 1 && Match == 1)
            {
                //匹配完成

                SendInfomation("MatchingCompleted", "1", Opname);
                SendInfomation("Match", "1", Opname);
                //匹配成功
                SendInfomation("MatchSuccess", "1", Opname);
            }
            else if (MatchingCompleted == 1 && Match == 0)
            {
                //匹配失败
                SendInfomation("MatchSuccess", "0", Opname);
            }



            //检测装置发送封装信息
            if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }
            string repairOp = "";
            if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(Opname))
            {
                repairOp = MesServerWork.MIS_BASE.hashtable_OpNameRepair[Opname].ToString();
            }
            
            if (repairOp=="")
            {
                return;
            }
            // Only stations with a repair mapping reach this point; the raw pallet value, such as
            // 2 for detected or 3 after IsNeedRepaire, goes to SubQualityMask, followed by the
            // sub-line name.
            MesServerWork.MIS_BASE.Read_PalletInfo(Opname,out tagValue);
            sendmessage(Opname, tagValue, "SubQualityMask");

            //返修子线描述
            SendInfomation("ShowMobySubLine", repairOp, Opname);
        }
        #endregion

        #region 带工序的Sendmessage命令带值方式
        /// <summary>
        /// Same format as SendInfomation but with the station first and an integer value:
        /// sendmessage("OP10", 1, "Match") sends "MES|Match|OP10|1".
        /// </summary>
        private void sendmessage(string OpName, int tagValue, string Command)
        {
            string Message = "MES|" + Command + "|" + OpName + "|" + tagValue;
            AsyncSendMessage(Message);
        }
        #endregion

        #region WorkStart 工序开始动作程序
        /// <summary>
        /// Runs on every WorkStart tag change. Whatever the tag value, it clears Match and
        /// MatchingCompleted so that an earlier result is not carried into the new cycle. A value
        /// of 0 also sends the count.
        /// </summary>
        private void WorkStart(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs E = (DeviceDriver_BasicData.CustomeEvetnArgs)e;

                string OpName = Convert.ToString(E.OpName);
                int tagValue = Convert.ToInt32(E.TagValue);
                //事件触发将匹配信号置为0
                MesServerWork.MIS_BASE.Write_Match(OpName, false);
                // After this reset InitializeSignalToWeb reports no match result until Match or
                // ForceMatch runs again.
                MesServerWork.MIS_BASE.Write_MatchingCompleted(OpName, false);

                //发送当班产量
                if (tagValue == 0)
                {                    
                    // A tag of 0 sends the count, and non-numeric values throw into the empty
                    // catch after the flags have already been cleared.
                    SendActuallyCount(OpName, tagValue);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }

}
