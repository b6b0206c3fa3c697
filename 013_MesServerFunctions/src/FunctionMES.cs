/*
 * Receives pipe-separated station records, builds an event argument from each and queues a handler
 * on the thread pool, so handlers for several stations can run at the same time. Handlers read and
 * write controller flags through MIS_BASE, store and query records through
 * bizFacade.BaseDataSystemMES, and push "MES|command|station|value" display messages back out. A
 * sub-line station is paired with a second station found in MIS_BASE.hashtable_OpNameRepair. Match
 * compares the engine type IDs of the two stations, keeps a per-station count of successful
 * matches in the database, and writes FixAllow once SubLineLoadPartCount is reached. The static
 * match counter and its lock are shared by every instance and thread, and MIS_BASE lookup tables
 * are built on first use when found null.
 */
using MesServerWork;
using System;
using System.Data;
using System.Threading;

namespace MesServerFunctions
{
    /// <summary>
    /// Station handlers for sub-line part matching; the public fun_ methods queue the work on the
    /// thread pool so the caller returns at once and the handlers may run concurrently.
    /// </summary>
    // The host calls MesServerFunctions.FunctionMES.FunWork(string).
    public class FunctionMES
    {
        //通用数据传输通道: "type|from|station|value", routed as 002's FunWork routes it
        public void FunWork(string recData)
        {
            // Element 2 is read just below for every record type, and each branch reads element 3.
            // A record with fewer elements therefore throws, and FunWork catches nothing, so the
            // exception reaches the host.
            System.Collections.Generic.List<string> cmdElements = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
            // A new argument object is built for each call, so each queued handler gets its own
            // object.
            DeviceDriver_BasicData.CustomeEvetnArgs e = new DeviceDriver_BasicData.CustomeEvetnArgs();
            e.OpName = cmdElements[2];
            switch (cmdElements[0])
            {
                // Any record type other than BarCode, WEB or PLC falls through the switch and is
                // ignored.
                case "BarCode":
                    e.TagValue = cmdElements[3];
                    this.fun_Barcode(e);
                    break;
                case "WEB":
                    // Element 1 becomes the command that WebSubmit dispatches on. Example:
                    // elements "WEB", "Reset", "OP1", "1" give TagValue "Reset|1", which WebSubmit
                    // splits into command Reset and value 1. WebSubmit needs exactly two '|'
                    // parts, so a value containing '|' makes it drop the request.
                    e.TagValue = cmdElements[1] + "|" + cmdElements[3];
                    this.fun_WebSubmit(e);
                    break;
                case "PLC":
                    // The deserialized object replaces e entirely. OpName, TagValue and
                    // TagTypeCodeID therefore all come from the JSON, and the station name taken
                    // from element 2 is discarded. If the JSON carries no TagValue, the ToString
                    // call below throws.
                    e = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceDriver_BasicData.CustomeEvetnArgs>(cmdElements[3]);
                    // The handlers parse TagValue with Convert.ToInt32: booleans become "1"/"0".
                    e.TagValue = e.TagValue.ToString().ToLower() == "true" ? "1" : e.TagValue.ToString().ToLower() == "false" ? "0" : e.TagValue.ToString();
                    // Type codes other than the five listed are ignored.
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
        /// <summary>
        /// The number of successful matches after which Match writes FixAllow and resets the stored
        /// count. With the value 2, the first match stores 1; the second reaches 2, writes FixAllow
        /// and stores 0. The field is static and writable, so changing it affects every station.
        /// </summary>
        public static int SubLineLoadPartCount = 2;
        /// <summary>
        /// Static and shared by every station and thread; Match overwrites it from the database for
        /// the station it is handling, under lockSubLineLoadPartCountMatch.
        /// </summary>
        public static int SubLineLoadPartCountMatch = 0;
        /// <summary>
        /// Static, so one lock serializes Match across all instances and stations.
        /// </summary>
        private static readonly object lockSubLineLoadPartCountMatch = new object();
        #region 扫条码
        public void fun_Barcode(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            // Returns before the scan is handled. The result reaches the station only through
            // display messages and notices, never through a return value.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }
        #endregion
        #region 是否允许投料
        public void fun_EngineTypeGetOverPLC(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }
        #endregion
        #region 检测通过后允许投料
        public void fun_ConfirmOkGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ConfirmOkGo), e);
        }
        #endregion
        #region 检测不通过也允许投料
        public void fun_FalseGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            // FalseGO does the same work for a PLC tag as ConfirmOkGo: it writes the same flag and
            // sends the same message.
            ThreadPool.QueueUserWorkItem(new WaitCallback(FalseGO), e);

        }
        #endregion
        #region MES处理完成
        public void fun_MesReadOver(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesReadOver), e);
        }
        #endregion
        #region 开工
        public void fun_WorkStart(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }
        #endregion
        #region Web提交
        public void fun_WebSubmit(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            // WebSubmit can queue more work itself (Barcode, ContinueMatch), so one web request
            // may become two pool items that run one after the other.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }
        #endregion
        #region 分线的装配数量
        public int fun_SubLineLoadPartCountMatch()
        {
            // Returns whatever count Match last left in the shared field. That count may belong to
            // any station, and it is 0 right after a reset.
            return SubLineLoadPartCountMatch;
        }
        #endregion
        #region 转交IO客户端
        private void AsyncSendMessage(String Message) {
            MIS_BASE.asyncSendMessage(Message);//发送显示单信息
        }
        private void AsyncSendMessage_Notice(String opname, String notice)
        {
            // The notice text goes only to the database, which is written first. The pushed
            // message carries just the station name and 1.
            bizFacade.BaseDataSystemMES.Web_Notice_Insert(opname, notice);
            String mes = "MES|Notice|"+ opname + "|1";
            MIS_BASE.asyncSendMessage(mes);
        }
        #endregion
        /// <summary>
        /// Registers the engine that a station reported, then decides whether matching runs. It
        /// stores the moby row with repair and decomposition state, refreshes the cache and the
        /// displays, and branches on the station's pallet code. It is called for a fresh PLC signal
        /// and also by IsNeedRepaire_OK, which replays a stored record.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID,int PartPallet_Code,string OrderForm)
        {
            int IsCanWork = 1;
            int RepairStatus;
            int IsDecompose = 0;
            string DecomposeBarCode = "";
            MIS_BASE.Read_OnlineRepair(OpName, out RepairStatus);//读取返修状态
            DataTable dtDirve_Decompose;
            bizFacade.BaseDataSystemMES.GetEngineID_Select(OpName, EngineID, out dtDirve_Decompose);
            // Only the first row is used. With no row or a null table, the engine is stored as not
            // decomposed, with an empty repair barcode.
            if (dtDirve_Decompose != null && dtDirve_Decompose.Rows.Count > 0)
            {
                IsDecompose = Convert.ToInt32(dtDirve_Decompose.Rows[0]["拆解标志"]);
                DecomposeBarCode = Convert.ToString(dtDirve_Decompose.Rows[0]["拆解返修条码"]);
            }
            // Repair status comes from the controller read above; the pallet code comes from the
            // caller.
            bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, OrderForm, EngineTypeID, EngineType, EngineID, PartPallet_Code, RepairStatus, IsDecompose, DecomposeBarCode);
            //将机型存储在HashTable
            SaveMobyMessage(OpName, EngineTypeID, EngineType, EngineID, OrderForm);
            //出发客户端插入MateriaID
            bizFacade.BaseDataSystemMES.MaterialPush_EngineIDStatus_Insert(OpName);
            //存储过程处理工序数据
            bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);
            //工序号451不刷新问题
            Sendmessage("5123", "1111", OpName);
            //读取工件形状状态
            MIS_BASE.Read_PalletInfo(OpName,out int PalletCode);
            // The raw pallet code is shown on the web before it is tested.
            SendInfomation("QualityMask", Convert.ToString(PalletCode), OpName);
            // Any code other than 1 (for example 0 or 2) skips matching: it marks the material
            // check over and sends NgGO. Only 1 goes on to the work check and Match.
            if (PalletCode!=1)
            {
                //写入物料检测结束
                MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                SendInfomation("NgGO", "1", OpName);
            }
            else
            {
                //获取工位是否可以投料
                bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out IsCanWork);
                // Match runs only when the database judge returns exactly 1. Any other value ends
                // the method with no message.
                if (IsCanWork == 1)
                {
                    //工位判断是否允许投料k
                    Match(OpName, EngineID, EngineTypeID, EngineType, PartPallet_Code);
                }
            }
        }
        /// <summary>
        /// 将机型存储在HashTable
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        /// <param name="engineID"></param>
        /// <param name="orderForm"></param>
        private void SaveMobyMessage(string OpName,int engineTypeID, string engineType, string engineID, string orderForm)
        {
            if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
            {
                MIS_BASE.InitHashtable_MesServerCode();//初始化HashTable
            }
            // Each table is updated only where the station is already a key. A station missing
            // from a table is not added, and later lookups for it (as in WebSubmit) get the empty
            // default.
            if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID.ContainsKey(OpName))
            {
                MIS_BASE.hashtable_EngineGetOver_EngineTypeID[OpName] = engineTypeID;
            }
            if (MIS_BASE.hashtable_EngineGetOver_EngineType.ContainsKey(OpName))
            {
                MIS_BASE.hashtable_EngineGetOver_EngineType[OpName] = engineType;
            }
            if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
            {
                MIS_BASE.hashtable_EngineGetOver_EngineID[OpName] = engineID;
            }
            if (MIS_BASE.hashtable_EngineGetOver_OrderForm.ContainsKey(OpName))
            {
                MIS_BASE.hashtable_EngineGetOver_OrderForm[OpName] = orderForm;
            }

        }
        /// <summary>
        /// 分线的工票读取PLC
        /// </summary>
        /// <param name="OpName"></param>
        private void IsNeedRepaire_OK(string OpName)
        {
            int EngineTypeID, IsRepairBarcode;
            string EngineType = "";
            string EngineID = "";
            string PartPallet_Code = "";
            string OrderForm = "";
            string RepairBarcode = "";
            // Loads the last stored moby record for the station and feeds it to
            // EngineTypeGetOver_PLC_Work. Registration, the display refresh and the pallet-code
            // branch then run again with database values instead of a fresh controller read.
            bizFacade.BaseDataSystemMES.OpName_MIS_Moby_Select(OpName, out OrderForm, out EngineTypeID,
                                        out EngineType, out EngineID,
                                        out PartPallet_Code, out IsRepairBarcode, out RepairBarcode);
            // An empty or non-numeric pallet code counts as 0 (the table's default).
            int.TryParse(PartPallet_Code, out int palletNo);
            EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID,
                palletNo, OrderForm);
        }
        /// <summary>
        /// 物料校验及机型匹配判断
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="engineID"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        private void Match(string opName, string engineID, int engineTypeID, string engineType, int PartPallet_Code)
        {
            bool EngineGetOver;
            int EngineTypeID_EngineID, PartPallet_Code_MachineNumber, PalletCode;
            string EngineType_EngineID, EngineTypeName, MachineNumber;
            try
            {
                // Stays 1 unless the paired station's EngineGetOver flag is set and its pallet
                // info is read.
                PalletCode = 1;//默认为1
                MachineNumber = "";
                //获取该工位的返修公用工位名称
                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();//初始化HashTable
                }
                // MachineNumber is the paired station. Its controller supplies the engine type
                // that is compared with this station's type.
                if (MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    MachineNumber = MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                // A station with no pair gets no notice and no flag write, so neither the
                // controller nor the web sees a match result.
                if (MachineNumber == "") { return; }//防报错

                //读取PLC上传的EngineType
                MIS_BASE.Read_EngineGetOver_PLC(MachineNumber, out EngineGetOver);
                // Until the paired station has reported its engine, nothing is written and no
                // message is sent.
                if (EngineGetOver)
                {
                    // The pallet info read here is the paired station's, not opName's.
                    MIS_BASE.Read_PalletInfo(MachineNumber, out PalletCode);
                    // The braces that follow form a plain block, not an else. They run whenever
                    // the paired pallet code is not 2.
                    if (PalletCode == 2) { return; }//如果工件为两件套关闭扫条码按钮
                    {
                        //这里是分线的Match等
                        //从plc中取数据 OpName为 Assemble_Cover_2等  
                        string OrderForm_MachineNumber;
                        // The paired station's type ID is compared with engineTypeID from the
                        // caller. Its engine ID is stored as the sub-line side of the pairing.
                        MIS_BASE.GetEngineTypeFromPLC(MachineNumber, out EngineTypeID_EngineID, out EngineTypeName,
                                    out EngineType_EngineID, out PartPallet_Code_MachineNumber, out OrderForm_MachineNumber);

                        //机型匹配
                        // One match at a time: the shared count is read, raised and stored under the lock.
                        lock (lockSubLineLoadPartCountMatch)
                        if (EngineTypeID_EngineID == engineTypeID)
                        {
                            //机型匹配成功                        
                            bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Select(opName, out SubLineLoadPartCountMatch);
                            // The count is reloaded from the database for opName each time, so the
                            // static field holds only the latest station's value. Example with
                            // SubLineLoadPartCount 2: a stored 0 becomes 1 and is saved; the next
                            // match loads 1, makes 2, writes FixAllow and saves 0.
                            SubLineLoadPartCountMatch++;
                            //Hash存储匹配成功的数量
                            bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Update(opName, SubLineLoadPartCountMatch);
                            //存储MAILLINE和SUBLINE的产品关系表
                            bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(engineID, engineTypeID, engineType, EngineType_EngineID);
                            //向客户端传送【匹配正确】信号
                            MIS_BASE.Write_Match(opName, true);
                            //写入完成信号
                            MIS_BASE.Write_MatchingCompleted(opName, true);
                            //分线到达指定数量，则向PLC发送允许修理信号
                            if (SubLineLoadPartCountMatch == SubLineLoadPartCount)
                            {
                                // FixAllow is written only when the count reaches the target. The
                                // 0 saved below starts the next cycle for this station.
                                MIS_BASE.Write_FixAllow(opName, true);
                                SubLineLoadPartCountMatch = 0;//记得清0			
                                bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Update(opName, SubLineLoadPartCountMatch);
                            }
                            // Both branches send MatchSuccess and Match, with 1 for success and 0
                            // for failure.
                            SendInfomation("MatchSuccess", "1", opName);
                            sendmessage(opName, 1, "Match");
                        }
                        else
                        { //机型匹配错误	
                            //向PLC发送匹配错误信号
                            MIS_BASE.Write_Match(opName, false);
                            //写入完成信号
                            MIS_BASE.Write_MatchingCompleted(opName, true);
                            //错误信息框
                            AsyncSendMessage_Notice(opName, "匹配失败，工件型号不匹配！");
                            // MatchingCompleted was set true here as in the success branch, so the
                            // controller sees completion either way and must read the outcome from
                            // the Match flag.
                            SendInfomation("MatchSuccess", "0", opName);
                            sendmessage(opName, 0, "Match");
                        }
                    }//如果工件为两件套关闭扫条码按钮.....结束
                }
            }
            catch (Exception ex)
            {
                // After a failure, flags already written stay as they are; only a log entry under
                // the station name is added.
                MisDataFunDll.MisDataFun.LogRecording_OP(opName, "ERROR", "Match", ex.Message);
            }
        }
        /// <summary>
        /// Pairs the station with its partner without comparing engine types. It needs only both
        /// stations' EngineGetOver flags to be set, then stores the pairing and writes Match,
        /// MatchingCompleted and FixAllow true together. The shared match counter is neither read
        /// nor changed, and any exception is dropped silently.
        /// </summary>
        private void ForceMatch(string opName)
        {
            //数据插入数据库，写入匹配成功信号,写入机型，写入完成信号
            try
            {
                bool MbyOK, MbyOK_Current;
                int EngineTypeID_EngineID, EngineTypeID_EngineID_Current, PartPallet_Code_MachineNumber, PartPallet_Code_Current;
                string EngineType_EngineID, EngineType_MachineNumber, EngineType_MachineNumber_Current, EngineType_EngineID_Current;
                string MachineNumber = "";
                string OrderForm;
                //获取该工位的返修公用工位名称
                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();//初始化HashTable
                }
                if (MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    MachineNumber = MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                if (MachineNumber == "") { return; }//防报错

                //读取此工位的PLC机型获取OK标志位
                MIS_BASE.Read_EngineGetOver_PLC(MachineNumber, out MbyOK);
                // If either station has not reported its engine, nothing is stored, written or
                // sent.
                if (!MbyOK) return;
                //读取当前工位的PLC机型获取OK标志位
                MIS_BASE.Read_EngineGetOver_PLC(opName, out MbyOK_Current);
                if (!MbyOK_Current) return;

                //读取此工位的PLC机型
                MIS_BASE.GetEngineTypeFromPLC(MachineNumber, out EngineTypeID_EngineID, out EngineType_MachineNumber,
                    out EngineType_EngineID, out PartPallet_Code_MachineNumber, out OrderForm);
                //读取当前工位的PLC机型
                MIS_BASE.GetEngineTypeFromPLC(opName, out EngineTypeID_EngineID_Current, out EngineType_MachineNumber_Current,
                    out EngineType_EngineID_Current, out PartPallet_Code_Current, out OrderForm);

                //插入数据
                bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(EngineType_EngineID_Current, EngineTypeID_EngineID_Current,
                    EngineType_MachineNumber_Current, EngineType_EngineID);
                //向PLC发送匹配正确信号
                MIS_BASE.Write_Match(opName, true);
                //写入完成信号
                MIS_BASE.Write_MatchingCompleted(opName, true);
                // MatchSuccess is sent before FixAllow is written, and the two web commands follow
                // after.
                SendInfomation("MatchSuccess", "1", opName);
                //写入允许修理信号
                MIS_BASE.Write_FixAllow(opName, true);
                //定位网页当前的轴并关闭MessageBox
                sendmessage(opName, 1, "MatchingComplete");
                //设置允许投料按钮状态及右侧信号灯
                sendmessage(opName, 1, "Match");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Example: "5123" with "1111" sends ShowMoby, MaterialList, ProcessList and PicShow, in
        /// that order, each with value 1.
        /// </summary>
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            for (int i = 0; i < MessageNums.Length; i++)
            {
                // Each character of MessageNums picks a message and the character at the same
                // index of Value is its value, so Value must be at least as long as MessageNums,
                // or indexing throws.
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }
        /// <summary>
        /// Digits '1' to '9' and lowercase 'a' to 'c' map to commands, and '4' and '8' both send
        /// OrderFormList. Any other character sends nothing.
        /// </summary>
        private void Sendmessage(char Num, string Value, string OpName)

        {
            String mes = "";
            switch (Num)
            {
                case '1': mes = "MES|ProcessList|" + OpName + "|" + Value;
                    AsyncSendMessage(mes); break;
                case '2': mes = "MES|MaterialList|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case '3': mes = "MES|PicShow|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case '4': mes = "MES|OrderFormList|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case '5': mes = "MES|ShowMoby|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case '6': mes = "MES|MaterialCheckPosition|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case '7': mes = "MES|WorkStart|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case '8': mes = "MES|OrderFormList|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case '9': mes = "MES|ConfirmOkGo|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case 'a': mes = "MES|FixAllow|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case 'b': mes = "MES|ShaftPosition|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
                case 'c': mes = "MES|ShowQuality|" + OpName + "|" + Value; AsyncSendMessage(mes); break;
            }
        }
        /// <summary>
        /// Uses the same four-field layout that FunWork parses. Example: ("MatchSuccess", "1",
        /// "OP1") sends "MES|MatchSuccess|OP1|1".
        /// </summary>
        private void SendInfomation(string Command, string Value, string OpName)
        {
            string mes;
            mes = "MES|" + Command + "|" + OpName + "|" + Value;
            AsyncSendMessage(mes);
        }
        /// <summary>
        /// Acts only when tagValue is 0. Example: a count of 120 and a time of 5 send the value
        /// "120&amp;5". A database failure is dropped and nothing is sent.
        /// </summary>
        private void SendActuallyCount(string OpName, int tagValue)
        {
            if (tagValue == 0)
            {
                try
                {
                    int opNameCount = 0, opNameCountTime = 0;
                    //取得已加工量和良品率
                    bizFacade.BaseDataSystemMES.OpNameCount_New(OpName, out opNameCount, out opNameCountTime);
                    //向网页发送已加工量和良品率
                    SendInfomation("ActuallyCount", (opNameCount.ToString() + "&" + opNameCountTime.ToString()), OpName);
                }
                catch (Exception ex)
                {
                }
            }
        }
        #region [事件]
        /// <summary>
        /// 扫条码       
        /// </summary>
        public void Barcode(Object e)
        {
            // Exceptions are swallowed so a failure stays inside this pool item; an unhandled
            // exception on a pool thread would end the process.
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eCE = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                String OpName = eCE.OpName;
                String msg = Convert.ToString(eCE.TagValue);//工件条码                
                bool isok;

                // The database call checks and records the code. An invalid code stops here with a
                // notice, before any controller read.
                bizFacade.BaseDataSystemMES.PartMaterial_DM_Update(OpName, msg, out isok);
                if (!isok) { AsyncSendMessage_Notice(OpName, "条码无效,请确认！"); return; }
                //将“物料列表”显示在web端
                SendInfomation("MaterialList", "1", OpName);

                //判断工件是否匹配
                bool EngineGetOver;
                // This reads this station's own flag, while Match later checks the paired
                // station's flag as well.
                MIS_BASE.Read_EngineGetOver_PLC(OpName, out EngineGetOver);
                if (EngineGetOver)
                {
                    int IsCanWork;
                    //获取工位是否可以投料
                    bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out IsCanWork);
                    // When the judge returns anything but 1, the station is asked to scan material
                    // and no match is attempted.
                    if (IsCanWork == 1)
                    {
                        //获取工位是否允许投料
                        int EngineTypeID_EngineID, PartPallet_Code;
                        string EngineType_EngineID, MachineNumber, EngineTypeName, OrderForm; //MachineNumber--设备编号
                        MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID_EngineID, out EngineTypeName,
                            out EngineType_EngineID, out PartPallet_Code, out OrderForm);
                        // Here the engine ID passed to Match is the one read from this
                        // station's controller.
                        Match(OpName, EngineType_EngineID, EngineTypeID_EngineID, EngineTypeName, PartPallet_Code);
                    }
                    else
                    {
                        AsyncSendMessage_Notice(OpName, "请扫描物料！");
                    }
                }
                else
                {
                    AsyncSendMessage_Notice(OpName, "PLC未传递机型");
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 检测通过后允许投料
        /// </summary>
        private void ConfirmOkGo(Object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eCE = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                String OpName = eCE.OpName;
                // On the PLC path the value arrives as "1" or "0". A non-numeric value throws, and
                // the catch drops it silently.
                int tagValue = Convert.ToInt32(eCE.TagValue);

                // Only 1 acts. A 0 neither clears the flag nor sends anything.
                if (tagValue == 1)
                {
                    //检测通过，允许投料
                    MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                    //显示在网页上				
                    SendInfomation("OrderFormList", "1", OpName);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// PLC读取机型确认是否允许投料
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC(Object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eCE = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                String OpName = eCE.OpName;
                int tagValue = Convert.ToInt32(eCE.TagValue);
                // Only 1 starts registration. The ContinueMatch web command also queues this
                // handler, passing its own value.
                if (tagValue == 1)
                {
                    bool IsQualityDataRead = false;
                    //检查质量数据是否已读上传
                    MIS_BASE.Read_QualityData_Read_CF(OpName, out IsQualityDataRead);
                    // When the controller reports this flag set, the web is asked to reset and
                    // nothing is registered.
                    if (IsQualityDataRead)
                    {
                        //质量数据没有上传，必须重开再传							
                        SendInfomation("AskReset", "1", OpName);
                        return;
                    }
                    int EngineTypeID;
                    int PartPallet_Code;
                    string EngineType, EngineID, OrderForm;
                    //从工位读取PLC机型
                    MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType,
                        out EngineID, out PartPallet_Code, out OrderForm);
                    // The type and the engine ID must both be non-empty; an empty one is
                    // reported and nothing is stored.
                    if (EngineType == "" || EngineID == "")
                    {
                        AsyncSendMessage_Notice(OpName, "传递信号为空值！");
                        return;
                    }
                    // Reached only with a non-empty type and engine ID; the pallet code and order
                    // form are passed through unchecked.
                    EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType,
                                                EngineID, PartPallet_Code, OrderForm);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 检测不通过也允许投料    
        /// </summary>
        private void FalseGO(Object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eCE = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                String OpName = eCE.OpName;
                int tagValue = Convert.ToInt32(eCE.TagValue);
                // Behaves exactly like ConfirmOkGo's handler: same flag, same message, only 1
                // acts.
                if (tagValue == 1)
                {
                    //检测不通过，允许投料
                    MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                    //显示在网页上
                    SendInfomation("OrderFormList", "1", OpName);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// MES处理完成
        /// </summary>
        private void MesReadOver(Object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eCE = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                String OpName = eCE.OpName;
                int tagValue = Convert.ToInt32(eCE.TagValue);
                // Material_Insert receives the tag value, which is always 1 here. The database
                // step runs before ConfirmOkGo is written.
                if (tagValue == 1)
                {
                    //清除即将插入的数据(包括PLC匹配成功使得物料信息没有即时清除的时候)
                    //分线清除已匹配标志位(包括PLC匹配成功使得物料信息没有即时清除的时候)
                    //完全等于清除MOBY
                    bizFacade.BaseDataSystemMES.Material_Insert(OpName, tagValue);
                    //允许MES点击投料按钮
                    MIS_BASE.Write_ConfirmOkGo(OpName, true);
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void WebSubmit(Object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eCE = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                String OpName = eCE.OpName;
                string msg = Convert.ToString(eCE.TagValue);
                string MachineNumber = "", EngineID = "";
                string[] parts = msg.Split(new char[] { '|' });
                // Example: "Barcode|ABC" passes; "Barcode" or "A|B|C" returns silently.
                if (parts.Length != 2)
                    return;
                string command = parts[0];
                string value = parts[1];
                string[] values = value.Split(new char[] { '&' });
                // Counts '&'-separated fields, so "1&2" gives 2. Commands that take a single value
                // return when there is more than one.
                int valueCount = values.Length;
                //获取该工位的返修公用工位名称
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();//初始化HashTable
                }
                // The engine ID comes from the cache that SaveMobyMessage fills. It is "" when the
                // station is absent, and that "" is passed to the NG delete or insert.
                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    EngineID = MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }
                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();//初始化HashTable
                }
                if (MIS_BASE.hashtable_OpNameRepair.ContainsKey(OpName))
                {
                    MachineNumber = MIS_BASE.hashtable_OpNameRepair[OpName].ToString();
                }
                // Every command is dropped silently when the station has no pair, including
                // commands that use only OpName.
                if (MachineNumber == "") { return; }//防报错
                // eceSelf carries only the value part, so handlers queued from here see "1", not
                // "ContinueMatch|1".
                DeviceDriver_BasicData.CustomeEvetnArgs eceSelf = new DeviceDriver_BasicData.CustomeEvetnArgs();
                eceSelf.OpName = OpName;
                eceSelf.TagValue = value;
                switch (command)
                {             
                    case "Barcode":  //扫条码 Barcode
                        if (valueCount > 1) return;
                        fun_Barcode(eceSelf);
						break;
                    case "ConfirmOkGo"://检测通过后允许投料  
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, EngineID);
                        // ConfirmOkGo and FalseGO are always written as a pair, one true and one
                        // false. After ConfirmOkGo, FalseGO or NgGO, only one of the two is set.
                        MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MIS_BASE.Write_FalseGO(OpName, false);
						break;
                    case "FalseGO"://检测不通过也允许投料 
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, EngineID);
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
						break;
                    case "NgGO"://检测不OK也允许投料 												
                        // NgGO inserts an NG record with empty extra fields, whereas ConfirmOkGo
                        // and FalseGO delete the station's record.
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Insert(OpName, EngineID, "", "");
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
						break;
                    case "OnLineState"://设置web显示线态，不允许其它性质的作业顺序发生
                        try
                        {
                            if (valueCount > 1) return;
                            // Values up to 2 (negatives included) are stored and written, and 3 or
                            // more are ignored. A non-numeric value throws into the inner catch
                            // and is dropped. The return above leaves WebSubmit, not only this
                            // case.
                            int onLineState = Convert.ToInt32(value);                            
                            if (onLineState <= 2)
                            {
                                bizFacade.BaseDataSystemMES.IsOnLine_Update(OpName, value);
                                MIS_BASE.Write_OnLineState(OpName, Convert.ToInt32(value));
                            }
                        }
                        catch
                        {

                        }
                        break;
                    case "Reset":  //发送reset信号
                                   //清除Moby           
                        SetMoby(OpName);
                        break;
                    // FixAllow, CancelRepair and PartPalletCode are accepted but do nothing.
                    case "FixAllow":  //允许修理
						break;
                    case "IsAutoGetEngineID"://设置是否自动取得机型ID
                        if (valueCount > 1) return;
                        MIS_BASE.Write_IsAutoGetEngineID(OpName, Convert.ToInt32(value));
                        break;
                    case "PartPalletGoOver":
                        // Both writes go to the paired station, not to OpName.
                        MIS_BASE.Write_RepairUpline_MES(MachineNumber, true);
                        //写入物料检测
                        MIS_BASE.Write_MaterialVerifyOver(MachineNumber, true);
                        break;
                    case "SetMoby":
                        SetMoby(OpName);
                        break;
                    case "RepairUplineMES":
                        MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;
                    case "CancelRepair":
						break;
                    case "PartPalletCode":  //工件隔盘号	
                        break;
                    case "WritePartPalletCode"://写工件托盘号
                        if (valueCount > 1) return;
                        MIS_BASE.Write_PalletCode(OpName, Convert.ToInt32(value));
                        break;
                    case "Normal"://正常
                        MIS_BASE.Write_Normal(OpName, 1);
                        MIS_BASE.Write_UnNormal(OpName, 0);
                        break;
                    case "UnNormal"://不正常
                        MIS_BASE.Write_Normal(OpName, 0);
                        MIS_BASE.Write_UnNormal(OpName, 1);
                        break;
                    case "ResetDevice":
                        //发送重置设备信号
                        MIS_BASE.Write_ResetDevice(OpName, true);
                        // A one-second pulse that blocks this pool thread while ResetDevice is
                        // held true.
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(OpName, false);
                        break;
                    // Values other than 0 or 1 do nothing, and a non-numeric value throws to the
                    // outer catch.
                    case "IsNeedRepaire"://是否需要更换发动机
									 //读取物料检测
						if (Convert.ToInt32(value) == 1)
						{
							//写入issue$_DAT.iDivision=3
							MIS_BASE.Write_PalletInfo(OpName, 3);
							//写入物料检测结束
							MIS_BASE.Write_UpdatePalletOK(OpName, true);
							// Runs after PalletInfo 3 and UpdatePalletOK are written. If
							// Read_PalletInfo then returns that 3, the replay takes the not-1
							// branch and sends NgGO instead of matching.
							IsNeedRepaire_OK(OpName);
						}
						else if (Convert.ToInt32(value) == 0)//GO
						{
							//分线
							MIS_BASE.Write_MaterialVerifyOver(OpName, true);
						}
						break;
                    case "ForceMatch":
						// Only 1 forces the match; this bypasses the type comparison and the
						// counter.
						if (Convert.ToInt32(value) == 1)
							ForceMatch(OpName);				
						break;
                    case "PalletGO"://机油盘			 
						// Writes the paired station's material check, not OpName's.
						if (Convert.ToInt32(value) == 1)
							MIS_BASE.Write_MaterialVerifyOver(MachineNumber, true);				
						break;
                    case "ContinueMatch"://允许继续投料		 
						// The status is written before the handler is queued, because the queued
						// handler runs later on another thread.
						bizFacade.BaseDataSystemMES.QualityVerifyStatus_Hash_Write(OpName, true);
						// The queued handler continues only when the value converts to 1, for
						// example "ContinueMatch|1".
						fun_EngineTypeGetOverPLC(eceSelf);
						break;
                    case "IniSingalToWeb":
                        InitializeSignalToWeb(OpName);
						break;
                }
            }
            catch (Exception ex)
            {
                // Logged under a fixed name, not the station. This catch also receives exceptions
                // from InitializeSignalToWeb and SetMoby's callers' conversions.
                MisDataFunDll.MisDataFun.LogRecording_OP("Function1051", "ERROR", "WebSubmit", ex.Message);
            }
        }
        private void SetMoby(string OpName)
        {
            try
            {
                // The steps run in order: clear the moby, process the stage data, refresh four
                // displays, then pulse ResetDevice for one second. A failure at any step skips the
                // rest silently.
                MIS_BASE.Write_ClearMesMoby(OpName);
                //清除内存及工序状态及发送工序显示
                //清除内存
                //存储过程处理工序数据
                bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);
                //工序号451不刷新问题
                Sendmessage("5123", "1111", OpName);
                //发送重置设备信号
                MIS_BASE.Write_ResetDevice(OpName, true);
                System.Threading.Thread.Sleep(1000);
                MIS_BASE.Write_ResetDevice(OpName, false);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Replays the station's current controller flags to the web. Most flags are sent only when
        /// set, but EngineTypeGetOverMES_Subline is always sent with 0 or 1. There is no try/catch,
        /// so an exception reaches WebSubmit's catch and is logged there.
        /// </summary>
        private void InitializeSignalToWeb(string Opname)
        {
            bool WorkStart_Load, EngineTypeGetOver_Load, FixAllow_Load, MaterialVerifyOver_Load;
            int MatchingCompleted, Match_Load, PalletInfo_Load;
            MIS_BASE.Read_WorkStart(Opname, out WorkStart_Load);
            if (WorkStart_Load)
            {
                SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(WorkStart_Load)), Opname);
                sendmessage(Opname, Convert.ToInt32(WorkStart_Load), "WorkStart_Subline");
            }
            MIS_BASE.Read_EngineTypeGetOver_MES(Opname, out bool EngineTypeGetOverMES_Load);
            sendmessage(Opname, Convert.ToInt32(EngineTypeGetOverMES_Load), "EngineTypeGetOverMES_Subline");
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out EngineTypeGetOver_Load);
            if (EngineTypeGetOver_Load)
            {
                SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(EngineTypeGetOver_Load)), Opname);
                // When the PLC flag is set, EngineTypeGetOverMES_Subline is sent again, this time
                // with 1.
                sendmessage(Opname, Convert.ToInt32(EngineTypeGetOver_Load), "EngineTypeGetOverMES_Subline");
            }
            MIS_BASE.Read_FixAllow(Opname, out FixAllow_Load);
            if (FixAllow_Load)
            {
                SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(FixAllow_Load)), Opname);
            }
            MIS_BASE.Read_MaterialVerifyOver(Opname, out MaterialVerifyOver_Load);
            if (MaterialVerifyOver_Load)
            {
                SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(MaterialVerifyOver_Load)), Opname);
            }
            MIS_BASE.Read_MatchingCompleted(Opname, out MatchingCompleted);
            MIS_BASE.Read_Match(Opname, out Match_Load);
            // There are three cases. Completed with match 1 sends three success messages;
            // completed with match 0 sends MatchSuccess 0; not completed sends nothing.
            if (MatchingCompleted == 1 && Match_Load == 1)
            {
                SendInfomation("MatchingCompleted", "1", Opname);
                SendInfomation("Match", "1", Opname);
                SendInfomation("MatchSuccess", "1", Opname);
            }
            else if (MatchingCompleted == 1 && Match_Load == 0)
            {
                SendInfomation("MatchSuccess", "0", Opname);
            }
            //获取该工位的返修公用工位名称
            if (MIS_BASE.hashtable_OpNameRepair == null)
            {
                MIS_BASE.InitHashtable_MesServerCode();//初始化HashTable
            }
            string MachineNumber = "";
            if (MIS_BASE.hashtable_OpNameRepair.ContainsKey(Opname))
            {
                MachineNumber = MIS_BASE.hashtable_OpNameRepair[Opname].ToString();
            }
            // Without a pair, neither the pallet display nor the paired station name is sent.
            if (MachineNumber == "") { return; }//防报错
            MIS_BASE.Read_PalletInfo(Opname, out PalletInfo_Load);
            // This station's pallet info is sent as SubQualityMask.
            sendmessage(Opname, PalletInfo_Load, "SubQualityMask");
            // The value field carries the paired station's name, not a number.
            SendInfomation("ShowMobySubLine", MachineNumber, Opname);
        }
        /// <summary>
        /// Same layout as SendInfomation, but the value is an int, written in decimal.
        /// </summary>
        private void sendmessage(string OpName, int tagValue,string Command)
        {
            string mes;
            mes = "MES|"+ Command + "|" + OpName + "|" + tagValue.ToString();
            AsyncSendMessage(mes);
        }

        #region 开始工作-其它关联功能WorkStart_Other 
        /// <summary>
        /// 开工
        /// </summary>
        private void WorkStart(Object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eCE = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                String OpName = eCE.OpName;
                // The value is converted first, so a non-numeric one ends the handler before any
                // flag is written. After that, Match and MatchingCompleted are cleared whatever
                // the value.
                int tagValue = Convert.ToInt32(eCE.TagValue);
                //清除匹配正确标志位	
                MIS_BASE.Write_Match(OpName, false);
                //写入匹配完成标志
                MIS_BASE.Write_MatchingCompleted(OpName, false);
                //开始工作
                if (tagValue == 0)
                {
                    //清除匹配正确标志位	
                    MIS_BASE.Write_Match(OpName, false);
                    //写入匹配完成标志
                    MIS_BASE.Write_MatchingCompleted(OpName, false);

                    // Only when the value is 0 are the flags written false a second time and the
                    // processed count and time sent to the web.
                    SendActuallyCount(OpName, tagValue);
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #endregion
    }
}
