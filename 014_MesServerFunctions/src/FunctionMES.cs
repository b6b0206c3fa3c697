/*
 * Handles station events for a gearbox line. FunWork splits a command string into CustomeEvetnArgs
 * and picks a fun_* entry point by message type and, for PLC messages, by tag type code. Each
 * entry point queues a worker on the thread pool. The workers read and write station tags through
 * MIS_BASE, store data through BaseDataSystemMES and notify pages through SendMessageFun and
 * SendMessage. A serial scan sets the MES type tags, and the type-over event compares them with
 * the PLC's values. Match and ForceMatch pair a station with the partner found in the MIS_BASE
 * hashtable_OpNameRepair. State is shared through MIS_BASE hashtables keyed by station and through
 * static counters and locks.
 */
using System;
using System.Threading;
using MesServerWork;
using bizFacade;
using DataLinkMesWork;
using DeviceDriver_BasicData;
using MisDataSaveDateMesRead;
using System.Data;
using System.Data.SqlClient;
namespace MesServerFunctions
{
    /// <summary>
    /// Station logic for one gearbox line. PLC tag events and web-page commands arrive through the
    /// fun_* entry points, and each one is handed to the thread pool. Handlers for different events
    /// can therefore run at the same time, and only MesRead is serialised by lock1.
    /// </summary>
    // The host calls MesServerFunctions.FunctionMES.FunWork(string).
    public class FunctionMES
    {
        //通用数据传输通道: "type|from|station|value", routed as 002's FunWork routes it
        public void FunWork(string recData)
        {
            // Elements 0 to 3 are all read below. Element 2 becomes the station for the BarCode
            // and WEB types.
            System.Collections.Generic.List<string> cmdElements = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
            DeviceDriver_BasicData.CustomeEvetnArgs e = new DeviceDriver_BasicData.CustomeEvetnArgs();
            e.OpName = cmdElements[2];
            switch (cmdElements[0])
            {
                case "BarCode":
                    e.TagValue = cmdElements[3];
                    this.fun_Barcode(e);
                    break;
                case "WEB":
                    // WebSubmit splits on a single '|', so element 1 becomes the command and
                    // element 3 the payload. For example, "WEB|SetMoby|OP20|1" gives TagValue
                    // "SetMoby|1".
                    e.TagValue = cmdElements[1] + "|" + cmdElements[3];
                    this.fun_WebSubmit(e);
                    break;
                case "PLC":
                    // For PLC messages element 3 is JSON for a whole CustomeEvetnArgs, so OpName,
                    // TagID and TagTypeCodeID come from that JSON and the station set above is
                    // replaced.
                    e = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceDriver_BasicData.CustomeEvetnArgs>(cmdElements[3]);
                    // The handlers parse TagValue with Convert.ToInt32: booleans become "1"/"0".
                    e.TagValue = e.TagValue.ToString().ToLower() == "true" ? "1" : e.TagValue.ToString().ToLower() == "false" ? "0" : e.TagValue.ToString();
                    // Tag type codes not listed here are ignored, and so is any unknown first
                    // element in the outer switch.
                    switch (e.TagTypeCodeID)
                    {
                        case (int)MisDataFunDll.EnumTagTypeCodeID.WorkStart:
                            this.fun_WorkStart(e);
                            break;
                        case (int)MisDataFunDll.EnumTagTypeCodeID.MesRead:
                            this.fun_MesRead(e);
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
        private void aa()
        {
        }

        #region 线体委托 + 回调
        public void fun_Barcode(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            // Each fun_* method returns at once and passes e as the state object. The worker runs
            // later on a pool thread, so the caller sees neither its result nor its exceptions.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }

        public void fun_EngineTypeGetOverPLC(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }

        public void fun_ConfirmOkGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ConfirmOkGo), e);
        }

        public void fun_FalseGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FalseGO), e);
        }

        public void fun_MesReadOver(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesReadOver), e);
        }

        public void fun_MesRead(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesRead), e);
        }

        public void fun_WorkStart(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }

        public void fun_WebSubmit(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }

        #endregion

        /// <summary>
        /// Number of successful matches after which Match writes FixAllow and resets the stored
        /// count. With 2, every second match at a station releases the fixture.
        /// </summary>
        public static int SubLineLoadPartCount = 2;

        /// <summary>
        /// Returns the shared static field, which holds whatever the last Match on any station left
        /// in it.
        /// </summary>
        public int fun_SubLineLoadPartCountMatch()
        {
            return SubLineLoadPartCountMatch;
        }
        /// <summary>
        /// The counter is static, so all instances and all stations share it. Match reloads it from
        /// the database for the given station before incrementing, so the database row is the real
        /// per-station count. Matches read, increment and write it one at a time, under
        /// lockSubLineLoadPartCountMatch.
        /// </summary>
        public static int SubLineLoadPartCountMatch = 0;
        /// <summary>
        /// Guards the read, increment and write of the count in Match. ForceMatch does not take
        /// this lock, because it leaves the count alone.
        /// </summary>
        private static readonly object lockSubLineLoadPartCountMatch = new object();

        /// <summary>
        /// 写标签到MARK
        /// </summary>
        /// <param name="Message"></param>
        private void asyncSendMessageToMark(string Message)
        {
            string strMes = Message;
        }

        /// <summary>
        /// 给LED发送数据
        /// </summary>
        /// <param name="OpName"></param>
        private void asyncSendMessageLED(string OpName)
        {
           
            string strMes = "MIS|" + OpName + "|0|1";
           
        }

        /// <summary>
        /// 线体2机型机型扫描OK后动作--模块无需通知
        /// 填工件条码前的动作集合
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="EngineTypeID"></param>
        /// <param name="EngineType"></param>
        /// <param name="EngineID"></param>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID,int PartPallet_Code,string OrderForm)
        {
           
            // IsCanWork has no initial value. It relies on MesServer_Judge_IsCanWork always
            // assigning it as an out parameter.
            int IsCanWork;
            int IsNeedQualityVerify = 1;
            int IsOnlineRepair;
            int IsNeedRepaire = 0;
            string RepaireID = "";
           
            // The online-repair flag is read first because it is stored in the MOBY record written
            // below.
            MesServerWork.MIS_BASE.Read_OnlineRepair(OpName, out IsOnlineRepair);
            
            DataTable dtEngineInformation;
            // Looks up the teardown flag and repair barcode for this serial. When no row comes
            // back they stay 0 and empty and are stored that way.
            bizFacade.BaseDataSystemMES.GetEngineID_Select(OpName, EngineID, out dtEngineInformation);
            if (dtEngineInformation != null && dtEngineInformation.Rows.Count > 0)
            {
                IsNeedRepaire = Convert.ToInt32(dtEngineInformation.Rows[0]["拆解标志"]);
                RepaireID = Convert.ToString(dtEngineInformation.Rows[0]["拆解返修条码"]);
           
            }
            // Order of steps: the MOBY record is written, then cached in memory, then
            // material-push status and process state are updated, all before any tag write.
            bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, OrderForm, EngineTypeID, EngineType, EngineID, PartPallet_Code, IsOnlineRepair, IsNeedRepaire,RepaireID);

            SaveMobyMessage(OpName, EngineTypeID, EngineType, EngineID, OrderForm);

            bizFacade.BaseDataSystemMES.MaterialPush_EngineIDStatus_Insert(OpName);

            // This is the same process call and message pair that SetMoby sends.
            bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);

            SendMessageFun.SendMessage("5123", "1111", OpName);

            //先判断是否需要质量校验
            MesServerWork.MIS_BASE.Read_PalletInfo(OpName, out IsNeedQualityVerify);

            // The page gets the quality mask before the branch below, so it sees the mask whether
            // or not verification follows.
            SendMessageFun.SendInfomation("QualityMask", Convert.ToString(IsNeedQualityVerify), OpName);

            // Any value other than 1 skips verification. Material verification is marked done, the
            // page gets NgGO, and no match is tried.
            if (IsNeedQualityVerify != 1)//不需要质量校验？
            {
                MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true); //给PLC发送扫描工装完成
                SendMessageFun.SendInfomation("NgGO", "1", OpName);
                return;
            }
            //判断是否可以柴油机下线，允许自已获得变速器序列号
            bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out IsCanWork);
            // Only a result of 1 leads to Match. Any other value ends the flow here with no
            // further tag writes.
            if (IsCanWork == 1)
            {
                //匹配生成工件的过程
                Match(OpName, EngineID, EngineTypeID, EngineType, PartPallet_Code);
            }
            return;
            
        }

        /// <summary>
        /// Copies the four values into the MIS_BASE hashtables for this station; WebSubmit later
        /// reads the engine ID from them. Only keys that already exist are updated, and a station
        /// not present in a table is not added.
        /// </summary>
        private void SaveMobyMessage(string OpName, int engineTypeID, string engineType, string engineID, string orderForm)
        {
            // The null check covers only the EngineTypeID table. The other three tables are used
            // straight after it.
            if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }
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
        /// This replays the machine-type-over flow from the stored MOBY record after the operator
        /// confirms repair. PartPallet_Code is stored as a string; an empty or non-numeric one
        /// counts as 0 (the table's default).
        /// </summary>
        private void IsNeedRepaire_OK(string OpName)
        {
            int MobyStatus;
            int EngineTypeID;
            string EngineType = "";
            string EngineID = "";
            string PartPallet_Code = "";
            string OrderForm = "";
            string MobyRemark = "";
            bizFacade.BaseDataSystemMES.OpName_MIS_Moby_Select(OpName, out OrderForm, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code, out MobyStatus, out MobyRemark);
            int.TryParse(PartPallet_Code, out int palletNo);
            // Replays the whole type-over flow with the stored values. The MOBY insert, cache
            // update, signals and a possible Match all run again.
            EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, palletNo, OrderForm);
        }


        /// <summary>
        /// 匹配 2工位特有
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="engineID"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        private void Match(string opName, string engineID, int engineTypeID, string engineType, int PartPallet_Code)
        {
            //读出PLC发来的机型信息
            bool EngineGetOver;
            int plc_engineTypeID;
            int IsPartPallet = 1;
            int plc_partPalletCode;
            string plc_engineType;
            string plc_orderForm;
            string plc_engineID;
            string OpNameRepair = "";
            // Requires the partner's type-over bit and a partner pallet value other than 2. It
            // then compares the partner's PLC type ID with this part's engineTypeID; the type name
            // and serial are not compared.
            try
            {
                IsPartPallet = 1;

                // With no partner entry for opName, Match returns before any tag is written, so no
                // match signal reaches the station.
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    OpNameRepair = MesServerWork.MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                if (OpNameRepair == "")
                {
                    return;
                }
                //1）判断主线机型是否已经扫描
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(OpNameRepair, out EngineGetOver);
                if (!EngineGetOver)
                    return;
                MesServerWork.MIS_BASE.Read_PalletInfo(OpNameRepair, out IsPartPallet);//无箱分拣
                if (IsPartPallet == 2)//无箱分拣
                    return;
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpNameRepair, out plc_engineTypeID, out plc_engineType, out plc_engineID, out plc_partPalletCode, out plc_orderForm);
                //2）读取对比PLC机型是否与MES一致
                // One match at a time: the shared count is read, raised and stored under the lock.
                lock (lockSubLineLoadPartCountMatch)
                if (plc_engineTypeID == engineTypeID)
                {
                    bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Select(opName, out SubLineLoadPartCountMatch);
                    SubLineLoadPartCountMatch = SubLineLoadPartCountMatch + 1;
                    bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Update(opName, SubLineLoadPartCountMatch);
                    // Stores the pairing of this part's serial with the partner's PLC serial.
                    bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(engineID, engineTypeID, engineType, plc_engineID);
                    MesServerWork.MIS_BASE.Write_Match(opName, true);
                    MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                    //发两个机型匹配完成的信号 
                    //如果本工序发过两个产品那么 发允许工装上线的信号次数   
                    //线体5 需求二个工装先发
                    if (SubLineLoadPartCountMatch == SubLineLoadPartCount)
                    {
                        MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                        //发二次允许工装的信号后才 归零
                        SubLineLoadPartCountMatch = 0;
                        bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Update(opName, SubLineLoadPartCountMatch);
                    }
                    SendMessageFun.SendInfomation("MatchSuccess", "1", opName);
                    sendmessage(opName, 1, "Match");

                }
                else
                {

                    // On a mismatch the match bit is false but MatchingCompleted is still set
                    // true, so the station sees a finished, failed match. The counter is left
                    // unchanged.
                    MesServerWork.MIS_BASE.Write_Match(opName, false);
                    MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                    SendMessageFun.AsyncSendMessage_Notice(opName, "匹配失败，工件型号不匹配！");
                    SendMessageFun.SendInfomation("MatchSuccess", "0", opName);
                    sendmessage(opName, 0, "Match");

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pairs this station with its partner without comparing types. Both type-over bits must be
        /// set. The subline serial and type are then stored against the partner's PLC serial, and
        /// match, completion and FixAllow are all set true.
        /// </summary>
        private void ForceMatch(string opName)
        {
           
            try
            {
                bool EngineGetOver1;
                bool EngineGetOver2;
                int plc_engineTypeID;
                int subEngineTypeID;
                string plc_engineType;
                string subengineType;
                string plc_engineID;
                string subengineID;
                string orderForm;
                string OpNameRepair = "";
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    OpNameRepair = MesServerWork.MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                if (OpNameRepair == "")
                {
                    return;
                }
                //1）判断主线机型是否已经扫描
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(OpNameRepair, out EngineGetOver1);
                if (!EngineGetOver1)
                    return;
                //2）判断分线机型是否已经扫描
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(opName, out EngineGetOver2);
                if (!EngineGetOver2)
                    return;
                //读取并对比机型
                int plc_partPalletCode;
                int subPartPalletCode;

                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpNameRepair, out plc_engineTypeID, out plc_engineType, out plc_engineID, out plc_partPalletCode, out orderForm);
                // orderForm is written by both calls, and only the second value survives. The
                // pallet codes are read but not used.
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out subEngineTypeID, out subengineType, out subengineID, out subPartPalletCode, out orderForm);
                //分线的变速器序列号传给主线
                bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(subengineID, subEngineTypeID, subengineType, plc_engineID);
                MesServerWork.MIS_BASE.Write_Match(opName, true);
                MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                SendMessageFun.SendInfomation("MatchSuccess", "1", opName);
                MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                sendmessage(opName, 1, "MatchingComplete");
                sendmessage(opName, 1, "Match");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles one scanned code, and nothing is saved unless the station's work-start bit is
        /// set. A code with at least two '*' separators is treated as a gearbox serial; any other
        /// code is treated as a part material code.
        /// </summary>
        public void Barcode(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs ee = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string opName = ee.OpName;

                // TagValue is either the raw scan from FunWork or the payload that WebSubmit
                // passes on.
                string tagValue = Convert.ToString(ee.TagValue);
                bool IsWorkStart = false;
                bool isNotRepeatedNumber=false;
                int EngineTypeID = 0;
                string EngineType = null;
                int planCount = 0;
                string orderForm = null;
                int completeCount = 0;
                string EngineID;

                MesServerWork.MIS_BASE.Read_WorkStart(opName, out IsWorkStart);
                
                if (!IsWorkStart)//没有到位 ，无法保存条码
                {
                    SendMessageFun.AsyncSendMessage_Notice(opName, "请检查设备是否到位（DBX500.1=1）");
                    return;
                }
                
                //(3) 保存条码到Mobyh
                if (tagValue.Split(new char[] { '*' }).Length > 2)//说明是新的一排线 ,给主线保存机型
                {
                    EngineID = tagValue;
                    // The serial is stored in the MOBY record before the duplicate check, so a
                    // repeated serial is recorded even though its type tags are not written.
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, bizFacade.MobyTagType.EngineID_MES, EngineID);

                    //序列号查重  
                    isNotRepeatedNumber = bizFacade.BaseDataSystemMES.EngineTypeID_IsNotRepeatedNumber(tagValue);

                    if (isNotRepeatedNumber == true)
                    {
                        // Type and order form come from the station's current plan through
                        // GetEngineTypeUpLoadOpName, not from the scanned serial.
                        bizFacade.BaseDataSystemMES.GetEngineTypeUpLoadOpName(opName, ref EngineTypeID, ref EngineType, ref orderForm, ref completeCount, ref planCount);
                        MesServerWork.MIS_BASE.Write_EngineTypeID_MES(opName, EngineTypeID); //因为这3个都只是这个线体启动需要用到的数据，而且不需要显示到页面，所以故意不保存
                        MesServerWork.MIS_BASE.Write_EngineType_MES(opName, EngineType);
                        MesServerWork.MIS_BASE.Write_EngineID_MES(opName, EngineID);
                        MesServerWork.MIS_BASE.Write_OrderForm_MES(opName, orderForm);
                        // The type-over bit is raised last, after the four values it announces
                        // have been written.
                        MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(opName, true);

                    }
                    else
                    {
                        SendMessageFun.AsyncSendMessage_Notice(opName, "变速器序列号 重号,请确认！");
                    }

                }
                else
                {
                   
                 

                    //工件扫描
                    bool EngineGetOver;
                    // Material codes are accepted only after the type-over bit is set for this
                    // station.
                    MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(opName, out EngineGetOver);

                    if (EngineGetOver)
                    {

                        bool IsSave = false;
                        // IsSave reports whether the code was accepted for this station. A
                        // rejected code stops here with a notice.
                        bizFacade.BaseDataSystemMES.PartMaterial_DM_Update(opName, tagValue, out IsSave);
                        if (!IsSave)
                        {
                            SendMessageFun.AsyncSendMessage_Notice(opName, "条码无效,请确认");
                            return;

                        }

                        SendMessageFun.SendInfomation("MaterialList", "1", opName);

                        int IsLoadFixture;
                        // A result of 1 sends a message and writes FixAllow. Any other value asks
                        // the operator for more material scans.
                        bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(opName, out IsLoadFixture);

                        if (IsSave)
                        {
                            if (IsLoadFixture == 1)
                            {
                                SendMessageFun.SendMessage("24", "11", opName);
                                MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                            }
                            else
                            {
                                SendMessageFun.AsyncSendMessage_Notice(opName, "请扫描物料！");

                            }
                        }
                        else
                        {
                            SendMessageFun.AsyncSendMessage_Notice(opName, "PLC未传递机型");
                        }
                    }
                    else
                    {
                        SendMessage.AsyncSendMessage_Notice(opName, "产品上线后，变速器序列号后，再验证物料！");
                    }


                }





            }
            catch (Exception)
            {
                //服务器出问题，无法操作数据库
            }
        }

        /// <summary>
        /// 物料确认OK 线体2
        /// </summary>
        /// <param name="e"></param>
        private void ConfirmOkGo(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs ee = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string opName = ee.OpName;
                // A non-numeric TagValue throws and the catch swallows it. Only 1 acts; 0 and
                // other values do nothing.
                int tagValue = Convert.ToInt32(ee.TagValue);
                if (tagValue == 1)
                {

                    //01。通知PLC物料已经验证通过OK
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(opName, true); //给PLC发送扫描工装完成
                    SendMessageFun.SendInfomation("OrderFormList", "1", opName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 线体2机型机型扫描OK后动作
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs ee = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string opName = ee.OpName;
                // Only tag value 1 starts the comparison, and a 0 event does nothing.
                int tagValue = Convert.ToInt32(ee.TagValue);
                if (tagValue == 1)
                {
                    //机型扫描
                    //保存MES/PLC机型工件条码、类型等信息，用于上位显示 借 Moby3栏位  1 OrderForm 2 EngineID 3 EngineType 4 EngineTypeID
                    bool IsQualityDataRead = false;
                    // When the quality-data-read bit is set, the operator is asked to reset and
                    // nothing else runs: no MOBY writes and no comparison.
                    MesServerWork.MIS_BASE.Read_QualityData_Read_CF(opName, out IsQualityDataRead);

                    if(IsQualityDataRead)
                    {
                        SendMessageFun.SendInfomation("AskReset", "1", opName);
                        return;
                        //如果bit3读出1出就提示操作员按Reset，bit3在PLC中有操作员按触摸屏Reset后清0
                    }






                    int engineTypeID_PLC;
                    int PartPallet_Code;
                    string engineType_PLC;
                    string engineID_PLC;
                    int engineTypeID_MES;
                    string engineType_MES;
                    string engineID_MES;
                    string orderForm;
                    string orderForm_PLC;
                    // Two sources are read: the PLC's values, including pallet code and order
                    // form, and the MES-side values.
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID_PLC, out engineType_PLC, out engineID_PLC, out PartPallet_Code, out orderForm_PLC);
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC_MES(opName, out engineTypeID_MES, out engineType_MES, out engineID_MES, out orderForm);

                    // Type ID, type and serial stored here come from the PLC side, while the order
                    // form comes from the MES side.
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.EngineTypeID, engineTypeID_PLC.ToString());
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.EngineType, engineType_PLC);
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.EngineID, engineID_PLC);
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.OrderForm, orderForm);
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.PartPallet_Code, PartPallet_Code.ToString());

                    // The page is refreshed from the MOBY record right after the inserts, before
                    // the comparison result is known.
                    SendMessage.ShowMoby(opName);

                    //3）电气对比PLC的基础型号与MIS是否一致
                    if (engineTypeID_MES == engineTypeID_PLC && engineID_MES == engineID_PLC && engineType_MES == engineType_PLC)
                    {
                        MesServerWork.MIS_BASE.Write_FixAllow(opName, true);


                    }
                    else
                    {
                        //比较不成功
                        SendMessage.AsyncSendMessage_Notice(opName, "码块RFID机型与MES机型不匹配！");
                    }

                }
            }
            catch (Exception)
            {
            }
        }
        //线体2物料确认NOK
        private void FalseGO(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs ee = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string opName = ee.OpName;
                int tagValue = Convert.ToInt32(ee.TagValue);
                if (tagValue == 1)
                {
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(opName, true); //给PLC发送扫描工装完成
                    SendMessageFun.SendInfomation("OrderFormList", "1", opName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serialises MesRead so that two go-online events cannot insert and count at the same
        /// time. It is static, as the host makes a new instance for every message.
        /// </summary>
        private static object lock1 = new object();
        /// <summary>
        /// 工装上线通知MES 线体2/3
        /// </summary>
        /// <param name="e"></param>
        private void MesRead(object e)//发送工装上线数据至MIS （线体2/3）
        {

            try
            {
                lock (lock1)
                { 
                DeviceDriver_BasicData.CustomeEvetnArgs ee = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string opName = ee.OpName;
                int tagValue = Convert.ToInt32(ee.TagValue);
                // A value of 1 records the pallet going online. Any other value clears five
                // handshake bits.
                if (tagValue == 1)
                {
                    int engineTypeID_PLC;
                    int partpallet;
                    string engineType_PLC;
                    string orderForm_PLC;
                    string engineID_PLC;
                    // The station's current PLC type data supplies the serial and type for the
                    // online record.
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID_PLC, out engineType_PLC, out engineID_PLC, out partpallet, out orderForm_PLC);
                    //非维修正常上线
                    if (Db.UpLoadOpNameInsert(engineID_PLC, engineTypeID_PLC, engineType_PLC, opName))
                    {
                        // The quality mask returned here becomes the work-start record below, so the
                        // online-data save must come first.
                        int qualityMask = MisDataSaveDateMesRead.Funtion.MesRead(opName, tagValue.ToString(), ee.TagID.ToString());
                        
                        //插入这个工序物料号给自动入库
                        bizFacade.BaseDataSystemMES.Material_Insert(opName,tagValue);
                        bizFacade.BaseDataSystemMES.WorkStartInsert(opName,qualityMask);

                        // Both bits are written true only after all the database work has
                        // succeeded, with ConfirmOkGo set before MesReadOver.
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, true); //通知DB506.6 = 1 完活

                        MesServerWork.MIS_BASE.Write_MesReadOver(opName, true);

                        SendMessage.SendActuallyCount(opName, tagValue);
                    }
                    else
                    {
                        SendMessage.AsyncSendMessage_Notice(opName, "保存上线数据失败！");
                    }
                }
                else
                {
                    // The five bits are cleared in this order: MesReadOver, ConfirmOkGo, FixAllow,
                    // FalseGO and MaterialVerifyOver.
                    MesServerWork.MIS_BASE.Write_MesReadOver(opName, false);
                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                    MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
                    MesServerWork.MIS_BASE.Write_FalseGO(opName, false);
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(opName, false);
                }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other workers, this one logs failures with the exception message.
                MisDataFunDll.MisDataFun.LogRecording_OP("Function1051", "ERROR", "MesRead", ex.Message);
            }
        }

        private void MesReadOver(object e)
        {
            try
            {

            }
            catch (Exception)
            {
            }
        }

        #region 网页委托

        /// <summary>
        /// Runs one page command. TagValue must be "command|info", and info may hold several values
        /// joined by '&amp;'. Commands that take one value return early when there are more. The
        /// station's cached engine ID and its partner are looked up first, and a station with no
        /// partner entry ignores every command.
        /// </summary>
        private void WebSubmit(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs ee = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string opName = ee.OpName;
                string msg = Convert.ToString(ee.TagValue);
                string OpNameRepair = "";
                string engineID = "";
                string[] parts = msg.Split(new char[] { '|' });
                // Exactly one '|' is needed. For example, "Reset|1" passes, while "Reset" or
                // "a|b|c" returns silently.
                if (parts.Length != 2)
                    return;
              
                string Command = parts[0];
                string info = parts[1];
                // infoCount is at least 1, because Split always returns at least one element;
                // "1&2" gives 2.
                string[] arrInfo = info.Split(new char[] { '&' });
                int infoCount = arrInfo.Length;
                    // The engine ID comes from the cache that SaveMobyMessage fills. If the
                    // station is absent it stays empty, and the NG delete and insert calls receive
                    // that empty value.
                    if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                    {
                        MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                    }
                    if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(opName))
                    {
                        engineID = MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID[opName].ToString();
                    }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    OpNameRepair = MesServerWork.MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                // Every command needs a partner entry, even one that only touches opName.
                if (OpNameRepair == "")
                {
                    return;
                }

                // A fresh args object carries only the payload as TagValue, so queued workers such
                // as Barcode see info without the command.
                DeviceDriver_BasicData.CustomeEvetnArgs eAsync = new DeviceDriver_BasicData.CustomeEvetnArgs();
                eAsync.OpName = opName;

                eAsync.TagValue = info;

               
                
                    switch (Command)
                    {
                        case "Barcode":
                            if (infoCount > 1)
                            {
                                return;
                            }
                            // The scan is queued rather than run inline, so it is handled on
                            // another pool thread after this method returns.
                            fun_Barcode(eAsync);
                            break;

                        case "ConfirmOkGo":
                            // Clears any NG record for the cached engine ID, sets ConfirmOkGo and
                            // clears FalseGO. FalseGO and NgGO set the opposite pair, and NgGO
                            // inserts an NG record instead of deleting it.
                            bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(opName, engineID);

                            MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, true);

                            MesServerWork.MIS_BASE.Write_FalseGO(opName, false);
                            break;

                        case "FalseGO":

                            bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(opName, engineID);
                            MesServerWork.MIS_BASE.Write_FalseGO(opName, true);
                            MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                            break;

                        case "NgGO":
                            bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Insert(opName, engineID, "", "");
                            MesServerWork.MIS_BASE.Write_FalseGO(opName, true);
                            MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                            break;

                        case "OnLineState":
                            try
                            {
                                if (infoCount > 1)
                                {
                                    return;
                                }
                                // Values above 2 are ignored. A non-numeric value throws into the
                                // inner catch, which still reaches break.
                                int OnLineState = Convert.ToInt32(info);
                                if (OnLineState <= 2)
                                {
                                    // The database gets the raw info string, while the tag gets
                                    // the parsed number.
                                    bizFacade.BaseDataSystemMES.IsOnLine_Update(opName, info);
                                    MesServerWork.MIS_BASE.Write_OnLineState(opName, Convert.ToInt32(info));
                                }
                            }
                            catch
                            { }
                            break;
                        case "Reset":
                            // Reset and SetMoby run the same method.
                            SetMoby(opName);
                            break;

                        case "FixAllow":
                            break;

                        case "IsAutoGetEngineID":
                            if (infoCount > 1)
                            {
                                return;
                            }
                           
                            // A non-numeric info throws and ends WebSubmit through the outer
                            // catch.
                            MesServerWork.MIS_BASE.Write_IsAutoGetEngineID(opName, Convert.ToInt32(info));
                            break;

                        case "PartPalletGoOver":
                            // Both writes go to the partner station, not to opName.
                            MesServerWork.MIS_BASE.Write_RepairUpline_MES(OpNameRepair, true);
                            MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpNameRepair, true);
                            break;
                        case "SetMoby":
                            SetMoby(opName);
                            break;
                        case "RepairUplineMES": //返修线体缓存工件上线
                            MesServerWork.MIS_BASE.Write_RepairUpline_MES(opName, true);
                            break;
                        case "CancelRepair":
                            break;
                        case "PartPalletCode":
                            break;
                        case "WritePartPalletCode":
                            if (infoCount > 1)
                            {
                                return;
                            }
                            MesServerWork.MIS_BASE.Write_PalletCode(opName, Convert.ToInt32(info));
                            break;
                        case "Normal":
                            MesServerWork.MIS_BASE.Write_Normal(opName, 1);
                            MesServerWork.MIS_BASE.Write_UnNormal(opName, 0);
                            break;
                        case "UnNormal":
                            MesServerWork.MIS_BASE.Write_Normal(opName, 0);
                            MesServerWork.MIS_BASE.Write_UnNormal(opName, 1);
                            break;
                        case "ResetDevice":
                            // A one-second pulse: the reset bit is held true, then cleared, and
                            // this pool thread blocks while it waits.
                            MesServerWork.MIS_BASE.Write_ResetDevice(opName, true);
                            Thread.Sleep(1000);
                            MesServerWork.MIS_BASE.Write_ResetDevice(opName, false);
                            break;
                        case "IsNeedRepaire":
                            // A value of 1 sets pallet info 3, marks the pallet update and replays
                            // the type-over flow. A value of 0 only marks material verification
                            // done, and other values do nothing.
                            if (Convert.ToInt32(info) == 1)
                            {
                                MesServerWork.MIS_BASE.Write_PalletInfo(opName, 3);
                                MesServerWork.MIS_BASE.Write_UpdatePalletOK(opName, true);

                                IsNeedRepaire_OK(opName);
                            }
                            else if (Convert.ToInt32(info) == 0)
                            {
                               MesServerWork.MIS_BASE.Write_MaterialVerifyOver(opName, true); //给PLC发送扫描工装完成
                            }
                            break;
                        case "ForceMatch":
                            if (Convert.ToInt32(info) == 1)
                            {
                                ForceMatch(opName);
                            }
                            break;

                        case "PalletGO":
                            if (Convert.ToInt32(info) == 1)
                            {
                                // This write goes to the partner station.
                                MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpNameRepair, true);
                            }
                            break;
                        case "ContinueMatch":
                            // 首先修改数据库的匹配记录 更改开启状态为开 复检校验状态记录==1--继续匹配
                            bizFacade.BaseDataSystemMES.QualityVerifyStatus_Hash_Write(opName, true);
                            //读取正在上线工件的机型数据，准备走匹配流程
                            fun_EngineTypeGetOverPLC(eAsync);

                            break;
                        case "IniSingalToWeb":
                            InitializeSignalToWeb(opName);//state数据初始化
                            break;
                    }
                
            }
            catch (Exception)
            {
                //服务器出问题，无法操作数据库
            }
        }

        /// <summary>
        /// Clears the station's MES MOBY data, runs the process call, sends the same message as the
        /// type-over flow and pulses the reset bit for one second. Any error is swallowed.
        /// </summary>
        private void SetMoby(string OpName)
        {
            try
            {
               
                MesServerWork.MIS_BASE.Write_ClearMesMoby(OpName);
                bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);
                SendMessageFun.SendMessage("5123", "1111", OpName);
                MesServerWork.MIS_BASE.Write_ResetDevice(OpName, true);
                Thread.Sleep(1000);
                MesServerWork.MIS_BASE.Write_ResetDevice(OpName, false);
            }
            catch
            { }
        }

        /// <summary>
        /// Replays the station's current state to a page. Most bits are sent only when set, so
        /// cleared bits produce no message.
        /// </summary>
        private void InitializeSignalToWeb(string Opname)//state数据初始化
        {
            bool WorkStart_Subline;
            bool EngineTypeGetOverPLC;
            bool FixAllow;
            bool MaterialVerifyOver;
            int MatchCompleted = 0;
            int Match = 0;

            int SubQualityMask = 0;
            MesServerWork.MIS_BASE.Read_WorkStart(Opname, out WorkStart_Subline);
            if (WorkStart_Subline)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(WorkStart_Subline)), Opname);
                sendmessage(Opname, Convert.ToInt32(WorkStart_Subline), "WorkStart_Subline");
            }
            // Unlike the others, this signal is sent even when the bit is 0. It carries the MES
            // type-received flag and is resent with the PLC's handover below when that is set.
            MesServerWork.MIS_BASE.Read_EngineTypeGetOver_MES(Opname, out bool EngineTypeGetOverMES);
            sendmessage(Opname, Convert.ToInt32(EngineTypeGetOverMES), "EngineTypeGetOverMES_Subline");

            MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(Opname, out EngineTypeGetOverPLC);
            if (EngineTypeGetOverPLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(EngineTypeGetOverPLC)), Opname);
                sendmessage(Opname, Convert.ToInt32(EngineTypeGetOverPLC), "EngineTypeGetOverMES_Subline");
            }

            MesServerWork.MIS_BASE.Read_FixAllow(Opname, out FixAllow);
            if (FixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(FixAllow)), Opname);
            }

            MesServerWork.MIS_BASE.Read_MaterialVerifyOver(Opname, out MaterialVerifyOver);
            if (MaterialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(MaterialVerifyOver)), Opname);
            }

            // When both values are 1, three success messages go out. When the match completed with
            // 0, one failure message goes out. When it did not complete, nothing is sent.
            MesServerWork.MIS_BASE.Read_MatchingCompleted(Opname, out MatchCompleted);
            MesServerWork.MIS_BASE.Read_Match(Opname, out Match);
            if (MatchCompleted == 1 && Match == 1)
            {
                SendMessageFun.SendInfomation("MatchingCompleted", "1", Opname);
                SendMessageFun.SendInfomation("Match", "1", Opname);
                SendMessageFun.SendInfomation("MatchSuccess", "1", Opname);
            }
            else if (MatchCompleted == 1 && Match == 0)
            {
                SendMessageFun.SendInfomation("MatchSuccess", "0", Opname);
            }
            // Stations without a partner stop here and never receive SubQualityMask or
            // ShowMobySubLine.
            if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }
            string OpNameRepair = "";
            if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(Opname))
            {
                OpNameRepair = MesServerWork.MIS_BASE.hashtable_OpNameRepair[Opname].ToString();
            }
            if (OpNameRepair == "")
            {
                return;
            }
            // This is the value EngineTypeGetOver_PLC_Work sends as QualityMask, here sent under
            // the name SubQualityMask.
            MesServerWork.MIS_BASE.Read_PalletInfo(Opname, out SubQualityMask);
            sendmessage(Opname, SubQualityMask, "SubQualityMask");
            SendMessageFun.SendInfomation("ShowMobySubLine", OpNameRepair, Opname);
        }

        /// <summary>
        /// Builds "MES|command|station|value" and hands it to AsyncSendMessage. For example,
        /// ("OP20", 1, "Match") gives "MES|Match|OP20|1".
        /// </summary>
        private void sendmessage(string OpName,int tagValue,string Command)
        {
            string strMes = "MES|" + Command + "|" + OpName + "|" + tagValue.ToString();
            SendMessageFun.AsyncSendMessage(strMes);
        }

        /// <summary>
        /// 上线线体2/3 收到timer发来的 上线数据
        /// </summary>
        /// <param name="e"></param>
        private void WorkStart(object e)
        {

            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs ee = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string opName = ee.OpName;
                int tagValue = Convert.ToInt32(ee.TagValue);
                // A value of 1 runs the first-station process call, stores the entry time and
                // start flag, and refreshes four page views. A value of 0 stores only the leave
                // time, and other values do nothing.
                if (tagValue == 1)
                {
                    bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver_BQ_FirstOP(opName);

                    // DateTime.Now.ToString() uses the server's local time and its current culture
                    // format.
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.WorkStartIn, DateTime.Now.ToString());
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.WorkStart, tagValue.ToString());


                    SendMessage.ShowMoby_FirstOpName(opName);
                    SendMessage.PicShow_FirstOpName(opName);
                    SendMessage.ProcessList_FirstOpName(opName);
                    SendMessage.MaterialList_FirstOpName(opName);

                }
                else if (tagValue == 0)
                {
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(opName, MobyTagType.WorkStartOut, DateTime.Now.ToString());
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
