/*
 * Takes station events from the host, either as pipe-delimited strings or as ready-built event
 * args, and hands each one to a handler that runs on the thread pool. A string is split into type,
 * from, station and value. BarCode and WEB strings go straight to the barcode and web-submit
 * handlers, while PLC strings carry JSON that is turned into event args and routed by tag type
 * code. The handlers read and write PLC flags per station through MesServerWork.MIS_BASE, save
 * records through bizFacade.BaseDataSystemMES, and push status to the web console through
 * SendMessageFun and SendMessage. The handlers share the static sub-line match counter and the
 * MIS_BASE hashtables, which InitHashtable_MesServerCode fills on demand; one hashtable maps a
 * sub-line station to its main-line station and others cache engine data per station.
 */
using System;
using System.Threading;
using System.Data;
using DtWebApi;
using Newtonsoft.Json;

namespace MesServerFunctions
{
    // The host calls MesServerFunctions.FunctionMES.FunWork(string).
    public class FunctionMES
    {
        //通用数据传输通道: "type|from|station|value", routed as 002's FunWork routes it
        public void FunWork(string recData)
        {
            // The switch reads elements 0, 2 and 3 (and element 1 for WEB), so the list must hold
            // at least four entries. A shorter list throws ArgumentOutOfRangeException here, and
            // this method has no catch.
            System.Collections.Generic.List<string> cmdElements = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
            DeviceDriver_BasicData.CustomeEvetnArgs e = new DeviceDriver_BasicData.CustomeEvetnArgs();
            // OpName is set before the switch, but the PLC case replaces e entirely, so for PLC
            // messages the station comes from the JSON payload instead.
            e.OpName = cmdElements[2];
            switch (cmdElements[0])
            {
                case "BarCode":
                    e.TagValue = cmdElements[3];
                    this.fun_Barcode(e);
                    break;
                case "WEB":
                    // The from field carries the web command, and WebSubmit later splits this on
                    // '|'. For example, from "ForceMatch" and value "1" give TagValue
                    // "ForceMatch|1", with the station in OpName.
                    e.TagValue = cmdElements[1] + "|" + cmdElements[3];
                    this.fun_WebSubmit(e);
                    break;
                case "PLC":
                    // The JSON supplies station, tag type code and value together. That is why the
                    // second FunWork overload can route on TagTypeCodeID without anything else
                    // from the string.
                    e = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceDriver_BasicData.CustomeEvetnArgs>(cmdElements[3]);
                    // The handlers parse TagValue with Convert.ToInt32: booleans become "1"/"0".
                    e.TagValue = e.TagValue.ToString().ToLower() == "true" ? "1" : e.TagValue.ToString().ToLower() == "false" ? "0" : e.TagValue.ToString();
                    // Hands the deserialized args to the overload below, which picks the handler
                    // by tag type code.
                    this.FunWork(e);
                    break;
            }
        }
        private object funWorkLock = new object();
        public void FunWork(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            funWorkLock = new object();
            lock (funWorkLock)
            {
                // The code is compared as text, so numeric IDs match by their decimal form, such
                // as 19 becoming "19". A code that is not listed falls through and nothing
                // happens. The "Barcode" and "WebSubmit" cases let a JSON payload reach the same
                // handlers as the BarCode and WEB strings.
                switch (e.TagTypeCodeID.ToString())
                {
                    case "2"://上线态允许线程
                        fun_WorkStart(e);
                        break;
                    case "19"://物料信息读取允许线程
                        fun_MesRead(e);
                        break;
                    case "20"://物料信息读取完线程
                        fun_MesReadOver(e);
                        break;
                    case "44"://PLC完成变速器序列号线程
                        fun_EngineTypeGetOverPLC(e);
                        break;
                    case "51"://确认放行线程
                        fun_ConfirmOkGo(e);
                        break;
                    case "8"://强制放行线程
                        fun_FalseGo(e);
                        break;
                    case "Barcode":
                        fun_Barcode(e);
                        break;
                    case "WebSubmit":
                        fun_WebSubmit(e);
                        break;
                }
            }
        }
        /// <summary>
        /// Static, so the value is shared by every instance and every station. Match grants
        /// fix-allow on a sub-line station once this many parts have matched.
        /// </summary>
        public static int SubLineLoadPartCount = 2;
        /// <summary>
        /// Running match count used by Match. It is reloaded from the database for the station on
        /// each match, so this field is only a working copy shared by all stations.
        /// </summary>
        public static int SubLineLoadPartCountMatch = 0;
        /// <summary>
        /// Each fun_ method queues its handler on the thread pool and returns at once. FunWork
        /// therefore never waits for the PLC or database work, and two events for one station can
        /// run at the same time.
        /// </summary>
        public void fun_Barcode(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(Barcode, e);
        }
        public void fun_EngineTypeGetOverPLC(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(EngineTypeGetOver_PLC, e);
        }
        public void fun_ConfirmOkGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(ConfirmOkGo, e);
        }
        public void fun_FalseGo(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(FalseGO, e);
        }
        public void fun_MesReadOver(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesReadOver, e);
        }
        public void fun_MesRead(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesRead, e);
        }
        public void fun_WorkStart(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(WorkStart, e);
        }
        public void fun_WebSubmit(DeviceDriver_BasicData.CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(WebSubmit, e);
        }
        /// <summary>
        /// Returns whatever value Match last left in the shared static counter, whichever station
        /// that was for.
        /// </summary>
        public int fun_SubLineLoadPartCountMatch() { return SubLineLoadPartCountMatch; }
        #region WorkFun
        private void asyncSendMessageToMark(string Message)
        {
            string OpName = Message;
        }
        private void asyncSendMessageLED(string OpName)
        {
            string messageTip = "MIS" + "|" + OpName + "|" + "0" + "|" + "1";
        }
        /// <summary>
        /// Gets the process step done for a station and then decides whether it may work. A missing
        /// model ends with a notice. Otherwise the engine-type-over process runs, and the can-work
        /// judgement either grants fix-allow or asks for more material scans.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            int isCanWork = 0;
            int SubLineLoadPartCountMatch = 0;
            int level = 1;
            // A model ID of zero or less is taken to mean the PLC passed no model. Nothing is
            // processed and only a notice goes to the station.
            if (EngineTypeID <= 0)
            {
                SendMessageFun.AsyncSendMessage_Notice(OpName, "PLC传递机型为空");
                return;
            }
            bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOverBQ(OpName);
            SendMessageFun.SendMessage("123", "111", OpName);
            // The judgement comes back as an out int, and only the value 1 counts as allowed. Any
            // other value, including 0, ends with the scan-material prompt.
            bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out isCanWork);
            if (isCanWork == 1)
            {
                MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
            }
            else
            {
                SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描物料！");
            }
        }
        /// <summary>
        /// 保存窄带标签信息
        /// </summary>
        /// <param name="OpName">工序号</param>
        /// <param name="engineTypeID">发动机型号ID</param>
        /// <param name="engineType">发动机型号</param>
        /// <param name="engineID">发动机号</param>
        /// <param name="orderForm">大宗订单号</param>
        private void SaveMobyMessage(string OpName, int engineTypeID, string engineType, string engineID, string orderForm)
        {
            // Only the EngineTypeID table is null-checked. The three other tables are taken to be
            // built by the same init call.
            if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }
            // Each of the four tables is updated only where the station is already a key. A
            // station missing from a table is skipped silently, and no new key is added.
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
        /// 预装配判断
        /// </summary>
        /// <param name="OpName">工序号</param>
        private void IsNeedRepaire_OK(string OpName)
        {
            int palletID;
            int engineTypeID;
            string engineType = "";
            string engineID = "";
            string palletCode = "";
            string orderForm = "";
            string otherInfo = "";
            // The pallet code is read as a string; an empty or non-numeric code counts as 0 (the
            // table's default), so the model check still runs.
            bizFacade.BaseDataSystemMES.OpName_MIS_Moby_Select(OpName, out orderForm, out engineTypeID, out engineType, out engineID, out palletCode, out palletID, out otherInfo);
            // TryParse leaves palletNo at 0 on failure. For example, "" or "A1" both become 0,
            // while "12" becomes 12.
            int.TryParse(palletCode, out int palletNo);
            // Reuses the same model check as the PLC path, so a repaired part goes through the
            // engine-type-over process and the can-work judgement like a new one.
            EngineTypeGetOver_PLC_Work(OpName, engineTypeID, engineType, engineID, palletNo, orderForm);
        }
        /// <summary>
        /// 子线匹配码块电子标签与工件电子标签
        /// 1.匹配成功，记录主线与子线数据，写入匹配结果与匹配完成，装载数量达到后允许作业
        /// 2.匹配失败，写入匹配失败与匹配完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="engineID"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        /// <param name="PartPallet_Code"></param>
        private void Match(string opName, string engineID, int engineTypeID, string engineType, int PartPallet_Code)
        {
            try
            {
                bool isReadOver;
                int mainEngineTypeID;
                int palletID;
                int level = 1;
                string mainEngineTypeName;
                string mainEngineID;
                string orderForm;
                string mainOpName = "";

                // The sub-line station is mapped to its main-line station through
                // hashtable_OpNameRepair. A station with no mapping returns with no PLC writes and
                // no message.
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    mainOpName = MesServerWork.MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                if (mainOpName == "")
                {
                    return;
                }
                // The main station must already have finished its PLC read. A pallet info level of
                // 2 on the main station also stops matching before any write.
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(mainOpName, out isReadOver);
                if (!isReadOver)
                    return;
                MesServerWork.MIS_BASE.Read_PalletInfo(mainOpName, out level);
                if (level == 2)
                    return;
                // Only the main station's model ID is compared with the sub-line part's. The main
                // engine ID is kept for the pairing record.
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(mainOpName, out mainEngineTypeID, out mainEngineTypeName, out mainEngineID, out palletID, out orderForm);
                if (mainEngineTypeID == engineTypeID)
                {

                    // Reads the per-station count from the database, adds one and stores it back.
                    // The count survives between calls and is not taken from the shared static
                    // field's old value.
                    bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Select(opName, out SubLineLoadPartCountMatch);
                    SubLineLoadPartCountMatch++;
                    bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Update(opName, SubLineLoadPartCountMatch);
                    // Records the sub-line engine against the main-line engine ID before the PLC
                    // flags are written.
                    bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(engineID, engineTypeID, engineType, mainEngineID);
                    MesServerWork.MIS_BASE.Write_Match(opName, true);
                    // Matching-completed is written true on both success and failure. Match
                    // carries the result, and InitializeSignalToWeb later reads the two together.
                    MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                    // With SubLineLoadPartCount = 2, the first match reads 0 and stores 1, with no
                    // fix-allow. The second reads 1, reaches 2, writes fix-allow, then resets and
                    // stores 0 for the next pair.
                    if (SubLineLoadPartCountMatch == SubLineLoadPartCount)
                    {
                        MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                        SubLineLoadPartCountMatch = 0;
                        bizFacade.BaseDataSystemMES.SubLineLoadPartCountMatch_Update(opName, SubLineLoadPartCountMatch);
                    }
                    SendMessageFun.SendInfomation("MatchSuccess", "1", opName);
                    sendmessage(opName, 1, "Match");
                }
                else
                {
                    MesServerWork.MIS_BASE.Write_Match(opName, false);
                    MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                    // On a model mismatch the count is left unchanged and fix-allow is not
                    // written, so a later successful match continues from the stored count.
                    SendMessageFun.AsyncSendMessage_Notice(opName, "匹配失败，工件型号不匹配！");
                    SendMessageFun.SendInfomation("MatchSuccess", "0", opName);
                    sendmessage(opName, 0, "Match");
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 子线强制放行，指令OpName,数据提取通过工序隔离方式
        /// </summary>
        /// <param name="opName">子线工序</param>
        private void ForceMatch(string opName)
        {
            try
            {
                bool isReadOver = false;
                bool subIsReadOver = false;
                int mainEngineTypeID;
                int engineTypeID;
                string mainEngineTypeName;
                string engineType;
                string mainEngineID;
                string engineID;
                string orderForm;
                string mainOpName = "";
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName))
                {
                    mainOpName = MesServerWork.MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                }
                if (mainOpName == "")
                {
                    return;
                }
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(mainOpName, out isReadOver);
                if (!isReadOver)
                    return;
                // subIsReadOver holds the sub-line station's own flag. Both
                // stations must report read-over before forcing a match.
                MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(opName, out subIsReadOver);
                if (!subIsReadOver)
                    return;
                int palletID;
                // The second call overwrites palletID and orderForm. From the main station only
                // mainEngineID is used further.
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(mainOpName, out mainEngineTypeID, out mainEngineTypeName, out mainEngineID, out palletID, out orderForm);
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out palletID, out orderForm);
                // Unlike Match, the models are not compared and the load counter is not touched.
                // Fix-allow is granted straight after writing the match flags.
                bizFacade.BaseDataSystemMES.MailLineAndSubLineData_Insert(engineID, engineTypeID, engineType, mainEngineID);
                MesServerWork.MIS_BASE.Write_Match(opName, true);
                MesServerWork.MIS_BASE.Write_MatchingCompleted(opName, true);
                SendMessageFun.SendInfomation("MatchSuccess", "1", opName);
                MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                // The web console receives MatchingComplete first and then Match, both with value
                // 1.
                sendmessage(opName, 1, "MatchingComplete");
                sendmessage(opName, 1, "Match");

            }
            catch
            {
            }
        }
        /// <summary>
        /// 扫描条码：未获取MES机型时校验变速器序列号并写入MES机型信息，
        /// 否则验证物料条码
        /// </summary>
        /// <param name="e"></param>
        public void Barcode(object e)
        {
            DeviceDriver_BasicData.CustomeEvetnArgs barcodeEventArgs;
            string OpName;
            string BarCode;
            string engineID;
            bool isNewSerial = false;
            bool workStart;
            int EngineTypeID = 0;
            string EngineType = null;
            string orderForm = null;
            int MCOver = 0;
            int MxEngineGetOver = 0;
            int PTOpenairCase = 0;
            int PTOilPump = 0;
            int PTBypassValve = 0;
            int PTIAMParameter = 0;
            string PTOncoMachine = null;
            bool EngineTypeGetOverMES;
            try
            {
                barcodeEventArgs = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                OpName = Convert.ToString(barcodeEventArgs.OpName);
                BarCode = Convert.ToString(barcodeEventArgs.TagValue);
                isNewSerial = false;
                // Two PLC conditions must hold before any scan is used: the device is in place,
                // and online has been requested. The second read reuses the workStart variable.
                MesServerWork.MIS_BASE.Read_WorkStart(OpName, out workStart);
                if (!workStart)
                {
                    SendMessageFun.AsyncSendMessage_Notice(OpName, "请检查设备是否到位（DBX500.1=1）");
                    return;
                }
                MesServerWork.MIS_BASE.Read_UpdatePalletOK(OpName, out workStart);
                if (!workStart)
                {
                    SendMessageFun.AsyncSendMessage_Notice(OpName, "请检查设备是否申请上线（DBX500.3=1）");
                    return;
                }
                // The same scan means two different things. Until the MES model is known, it is a
                // serial number that sets the model. After that, it is a material barcode checked
                // against the part.
                MesServerWork.MIS_BASE.Read_EngineTypeGetOver_MES(OpName, out EngineTypeGetOverMES);
                if (EngineTypeGetOverMES == false)
                {
                    // At least two '*' characters are needed. For example, "A*B*C" splits into 3
                    // fields and is accepted, while "A*B" splits into 2 and is rejected with a
                    // format notice.
                    if (BarCode.Split('*').Length > 2)
                    {
                        engineID = BarCode;
                        // The database check returns true when the serial number has not been used
                        // before.
                        isNewSerial = bizFacade.BaseDataSystemMES.EngineTypeID_IsNotRepeatedNumber(BarCode);
                        if (isNewSerial == true)
                        {
                            // The scanned serial number is stored only once the duplicate check
                            // has passed; a duplicate is rejected below without being recorded.
                            bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineID_MES, engineID);
                            // The model, order form and the two further counters are filled by ref
                            // from the station's current upload data.
                            bizFacade.BaseDataSystemMES.GetEngineTypeUpLoadOpName(OpName, ref EngineTypeID, ref EngineType, ref orderForm, ref MCOver, ref MxEngineGetOver);
                            bizFacade.BaseDataSystemMES.UpLoadPTO(BarCode, ref PTOpenairCase, ref PTOilPump, ref PTBypassValve, ref PTIAMParameter, ref PTOncoMachine);
                            // These are the same five numbered tags that WorkStart clears to 0 and
                            // "" when a new part starts, so each part gets fresh values here.
                            MesServerWork.MIS_BASE.WritePLC(115, OpName, PTOpenairCase);
                            MesServerWork.MIS_BASE.WritePLC(118, OpName, PTOilPump);
                            MesServerWork.MIS_BASE.WritePLC(119, OpName, PTBypassValve);
                            MesServerWork.MIS_BASE.WritePLC(120, OpName, PTIAMParameter);
                            MesServerWork.MIS_BASE.WritePLC(121, OpName, PTOncoMachine);

                            string recipeAddress = "DB411.10";
                            byte[] recipeData = null;
                            // The default address is passed by ref, so PLCRcipeCurrent can replace
                            // both the address and the bytes before the write to the station.
                            bizFacade.BaseDataSystemMES.PLCRcipeCurrent(ref recipeData, ref recipeAddress);
                            object writeResult = ReadWritePLC.WritePLC_Bytes_Op(OpName, recipeAddress, recipeData);



                            // The MES model, serial number and order form are written to the PLC
                            // and then saved as tag records under the MES tag types.
                            MesServerWork.MIS_BASE.Write_EngineTypeID_MES(OpName, EngineTypeID);
                            MesServerWork.MIS_BASE.Write_EngineType_MES(OpName, EngineType);
                            MesServerWork.MIS_BASE.Write_EngineID_MES(OpName, engineID);
                            MesServerWork.MIS_BASE.Write_OrderForm_MES(OpName, orderForm);
                            bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineTypeID_MES, EngineTypeID.ToString());
                            bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineType_MES, EngineType);
                            bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineID_MES, engineID);
                            bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.OrderForm_MES, orderForm);
                            // Set last, so the next scan on this station takes the
                            // material-barcode branch only after all MES data has been written.
                            MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(OpName, true);
                        }
                        else
                        {
                            SendMessageFun.AsyncSendMessage_Notice(OpName, "变速器序列号 重号,请确认！");
                        }
                    }
                    else
                    {
                        SendMessageFun.AsyncSendMessage_Notice(OpName, "变速器序列号格式不正确,请确认！");
                    }
                }
                else
                {
                    bool readOver;
                    // Material scans are accepted only after the PLC has reported its read-over
                    // for this station.
                    MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(OpName, out readOver);
                    if (readOver)
                    {
                        bool DMUpdate;
                        // The barcode is checked and recorded in one call. A false result rejects
                        // the scan before the material list is refreshed.
                        bizFacade.BaseDataSystemMES.PartMaterial_DM_Update(OpName, BarCode, out DMUpdate);
                        if (!DMUpdate)
                        {
                            SendMessageFun.AsyncSendMessage_Notice(OpName, "条码无效,请确认");
                            return;
                        }
                        SendMessageFun.SendInfomation("MaterialList", "1", OpName);
                        int isCanWork;
                        // Each accepted material re-runs the can-work judgement. Fix-allow is
                        // written only when it returns 1, so scanning continues until the material
                        // list is complete.
                        bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out isCanWork);
                        if (DMUpdate)
                        {
                            if (isCanWork == 1)
                            {
                                SendMessageFun.SendMessage("24", "11", OpName);
                                MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                            }
                            else
                            {
                                SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描物料！");
                            }
                        }
                        else 
                        {
                            SendMessageFun.AsyncSendMessage_Notice(OpName, "PLC未传递机型");
                        }
                    }
                    else
                    {
                        SendMessage.AsyncSendMessage_Notice(OpName, "产品上线后，变速器序列号后，再验证物料！");
                    }
                }
            }
            catch (Exception expp)
            {
            }
        }
        /// <summary>
        /// Runs for tag type code 51. The value must convert to an int, and PLC booleans have
        /// already been mapped to "1" or "0". A non-numeric value throws FormatException, which is
        /// caught. Only 1 acts, marking material verification done and refreshing the order-form
        /// list.
        /// </summary>
        private void ConfirmOkGo(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eventArgs = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                if (tagValue == 1)
                {
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                    SendMessageFun.SendInfomation("OrderFormList", "1", OpName);
                }


            }
            catch (Exception ep)
            {

            }
        }
        /// <summary>
        /// PLC完成机型获取指令
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC(object e)
        {
            // Runs for tag type code 44. When the PLC reports a value of 1, it compares the model
            // the PLC read with the one MES wrote from the serial scan.
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eventArgs = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                if (tagValue == 1)
                {
                    bool ok = false;
                    // A set quality flag ends here with only an AskReset message to the web
                    // console. Nothing is compared or written.
                    MesServerWork.MIS_BASE.Read_QualityData_Read_CF(OpName, out ok);
                    if (ok)//自动复位
                    {
                        SendMessageFun.SendInfomation("AskReset", "1", OpName);
                        return;
                    }
                    int engineTypeID;
                    int palletID;
                    string engineType;
                    string engineID;
                    int EngineTypeID_MES;
                    string EngineType_MES;
                    string EngineID_MES;
                    string orderForm;
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeID, out engineType, out engineID, out palletID, out orderForm);
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC_MES(OpName, out EngineTypeID_MES, out EngineType_MES, out EngineID_MES, out orderForm);
                    SendMessage.ShowMoby(OpName);
                    // All three of model ID, serial number and model name must be equal on the PLC
                    // side and the MES side. The non-short-circuit & evaluates every comparison
                    // but gives the same result as &&.
                    if ((EngineTypeID_MES == engineTypeID & EngineID_MES == engineID) & EngineType_MES == engineType)
                    {
                        DataTable MaterialList = bizFacade.BaseDataSystemMES.EngineTypeChange(OpName, engineType);
                        // The material-difference list is sent only when the model change returns
                        // rows, as "MES|MaterialList_Dif_Resources|station|json" with the table
                        // serialized by Json.NET.
                        if (MaterialList.Rows.Count > 0)
                        {
                            string materialListJson = JsonConvert.SerializeObject(MaterialList);
                            string materialListMessage = "MES" + "|" + "MaterialList_Dif_Resources" + "|" + OpName + "|" + materialListJson;
                            SendMessage.AsyncSendMessage(materialListMessage);
                        }
                        // The PLC-side values are saved under the non-MES tag types, next to the
                        // MES ones saved during the serial scan, before fix-allow is granted.
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineTypeID, engineTypeID.ToString());
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineType, engineType);
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineID, engineID);
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.OrderForm, orderForm);
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.PartPallet_Code, palletID.ToString());
                        MesServerWork.MIS_BASE.Write_FixAllow(OpName, true);
                        return;
                    }
                    else
                    {
                        // On a mismatch only a notice is sent, and fix-allow stays as it was.
                        SendMessage.AsyncSendMessage_Notice(OpName, "码块RFID机型与MES机型不匹配！");
                        return;
                    }
                }
            }
            catch (Exception ep)
            {

            }
        }
        /// <summary>
        /// 强制放行
        /// </summary>
        /// <param name="e"></param>
        private void FalseGO(object e)
        {
            // Runs for tag type code 8 and has the same effect as ConfirmOkGo. A value of 1 marks
            // material verification done and refreshes the order-form list.
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eventArgs = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);

                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                if (tagValue == 1)
                {
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                    SendMessageFun.SendInfomation("OrderFormList", "1", OpName);

                }
            }
            catch (Exception ep)
            {
            }

        }
        /// <summary>
        /// Runs for tag type code 19. A value of 1 saves the part's online data. Any other integer
        /// value clears the station's read-over, confirm, fix-allow and material-verify flags.
        /// </summary>
        private void MesRead(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs eventArgs = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(eventArgs.OpName);
                int tagValue = Convert.ToInt32(eventArgs.TagValue);
                if (tagValue == 1)
                {
                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int palletID;
                    string orderForm;
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeID, out engineType, out engineID, out palletID, out orderForm);
                    // The upload record must be inserted first. If it fails, a notice is sent and
                    // none of the flags below are set.
                    if (Db.UpLoadOpNameInsert(engineID, engineTypeID, engineType, OpName))
                    {
                        // The returned mask is saved with the work-start record. Material_Insert
                        // receives the tag value, which is always 1 in this branch.
                        int qualityMask = MisDataSaveDateMesRead.Funtion.MesRead(OpName, tagValue.ToString(), eventArgs.TagID.ToString());
                        bizFacade.BaseDataSystemMES.Material_Insert(OpName, tagValue);
                        bizFacade.BaseDataSystemMES.WorkStartInsert(OpName, qualityMask);
                        // Confirm-OK and read-over are set only after the database records exist,
                        // so the PLC never sees read-over for a part without saved data.
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MesServerWork.MIS_BASE.Write_MesReadOver(OpName, true);
                        SendMessage.SendActuallyCount(OpName, tagValue);
                    }
                    else
                    {
                        SendMessage.AsyncSendMessage_Notice(OpName, "保存上线数据失败！");
                    }
                }
                else
                {
                    MesServerWork.MIS_BASE.Write_MesReadOver(OpName, false);

                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                    MesServerWork.MIS_BASE.Write_FixAllow(OpName, false);
                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                    MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, false);


                }
            }
            catch (Exception ep)
            {

            }

        }
        private void MesReadOver(object e)
        {
            try
            {
            }
            catch (Exception ep)
            {

            }
        }
        #endregion
        /// <summary>
        /// Handles console commands in the form "command|value" built by FunWork's WEB case. Most
        /// commands write PLC flags for the station; a few act on its main-line station.
        /// </summary>
        private void WebSubmit(object e)
        {
            try
            {
                DeviceDriver_BasicData.CustomeEvetnArgs webAPI = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                string OpName = Convert.ToString(webAPI.OpName);
                string TagValue = Convert.ToString(webAPI.TagValue);
                string MainOpName = "";
                string engineID = "";
                string[] fields = TagValue.Split('|');
                // Exactly two fields are required, so a value that itself contains '|' rejects the
                // whole command.
                if (fields.Length != 2)
                    return;
                string command = fields[0];
                string commandValue = fields[1];
                // A value may hold several '&'-separated parts. Single-value commands use
                // valueCount to reject input like "1&2".
                string[] values = commandValue.Split('&');
                int valueCount = values.Length;
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                // engineID stays "" when the station is not cached. The NG delete and insert below
                // then run with an empty engine ID.
                if (MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    engineID = MesServerWork.MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(OpName))
                {
                    MainOpName = MesServerWork.MIS_BASE.hashtable_OpNameRepair[OpName].ToString();
                }
                // Every command needs a sub-line to main-line mapping for the station, including
                // commands that only touch the station itself. Without one, nothing runs.
                if (MainOpName == "")
                {
                    return;
                }
                // The new args carry only the value part, so Barcode receives the bare scan text
                // without the command name.
                DeviceDriver_BasicData.CustomeEvetnArgs commandArgs = new DeviceDriver_BasicData.CustomeEvetnArgs();
                commandArgs.OpName = OpName;
                commandArgs.TagValue = commandValue;
                switch (command)
                {
                    case "Barcode":
                        if (valueCount > 1)
                            return;
                        fun_Barcode(commandArgs);
                        break;
                    case "ConfirmOkGo":
                        // ConfirmOkGo and FalseGO both clear the NG record and set their own flag
                        // while clearing the other. NgGO records NG but still sets false-go.
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, engineID);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, false);
                        break;
                    case "FalseGO":
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, engineID);
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    case "NgGO":
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Insert(OpName, engineID, "", "");
                        MesServerWork.MIS_BASE.Write_FalseGO(OpName, true);
                        MesServerWork.MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    case "OnLineState":
                        try
                        {
                            if (valueCount > 1)
                                return;
                            int onLine = Convert.ToInt32(commandValue);
                            // Only values of 2 or less are saved and written. For example, "3" is
                            // ignored, and a non-numeric value throws FormatException, which is
                            // caught just around this command.
                            if (onLine <= 2)
                            {
                                bizFacade.BaseDataSystemMES.IsOnLine_Update(OpName, commandValue);
                                MesServerWork.MIS_BASE.Write_OnLineState(OpName, Convert.ToInt32(commandValue));
                            }
                        }
                        catch
                        {
                        }
                        break;
                    case "Reset":
                        SetMoby(OpName);
                        break;
                    case "FixAllow":
                        break;
                    case "IsAutoGetEngineID":
                        if (valueCount > 1)
                            return;
                        MesServerWork.MIS_BASE.Write_IsAutoGetEngineID(OpName, Convert.ToInt32(commandValue));
                        break;
                    case "PartPalletGoOver":
                        // These two writes go to the main-line station, not the one that sent the
                        // command.
                        MesServerWork.MIS_BASE.Write_RepairUpline_MES(MainOpName, true);
                        MesServerWork.MIS_BASE.Write_MaterialVerifyOver(MainOpName, true);
                        break;
                    case "SetMoby":
                        SetMoby(OpName);
                        break;
                    case "RepairUplineMES":
                        MesServerWork.MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;
                    case "CancelRepair":
                        break;
                    case "PartPalletCode":
                        break;
                    case "WritePartPalletCode":
                        if (valueCount > 1)
                            return;
                        MesServerWork.MIS_BASE.Write_PalletCode(OpName, Convert.ToInt32(commandValue));
                        break;
                    case "Normal":
                        MesServerWork.MIS_BASE.Write_Normal(OpName, 1);
                        MesServerWork.MIS_BASE.Write_UnNormal(OpName, 0);
                        break;
                    case "UnNormal":
                        MesServerWork.MIS_BASE.Write_Normal(OpName, 0);
                        MesServerWork.MIS_BASE.Write_UnNormal(OpName, 1);
                        break;
                    case "ResetDevice":
                        MesServerWork.MIS_BASE.Write_ResetDevice(OpName, true);
                        // The reset is a one-second pulse, true then false. It blocks this pool
                        // thread for the whole second.
                        Thread.Sleep(1000);
                        MesServerWork.MIS_BASE.Write_ResetDevice(OpName, false);
                        break;
                    case "IsNeedRepaire":
                        // A value of 1 marks the pallet with info 3 and pallet-OK, then runs the
                        // model check through IsNeedRepaire_OK. A value of 0 only marks material
                        // verification done. A non-numeric value throws and is logged by the outer
                        // catch.
                        if (Convert.ToInt32(commandValue) == 1)
                        {
                            MesServerWork.MIS_BASE.Write_PalletInfo(OpName, 3);
                            MesServerWork.MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            IsNeedRepaire_OK(OpName);
                            return;
                        }
                        else if (Convert.ToInt32(commandValue) == 0)
                        {
                            MesServerWork.MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                        }
                        break;
                    case "ForceMatch":
                        if (Convert.ToInt32(commandValue) == 1)
                        {
                            ForceMatch(OpName);
                            return;
                        }
                        break;
                    case "PalletGO":
                        if (Convert.ToInt32(commandValue) == 1)
                        {
                            // Like PartPalletGoOver, this marks verification done on the main-line
                            // station.
                            MesServerWork.MIS_BASE.Write_MaterialVerifyOver(MainOpName, true);
                        }
                        break;
                    case "ContinueMatch":
                        bizFacade.BaseDataSystemMES.QualityVerifyStatus_Hash_Write(OpName, true);
                        // The quality flag is set before the model-read handler is queued; that
                        // handler does not read it, but asks for a reset when the PLC MesRead tag is set.
                        fun_EngineTypeGetOverPLC(commandArgs);
                        break;
                    case "IniSingalToWeb":
                        InitializeSignalToWeb(OpName);
                        break;
                }
            }
            catch (Exception ep)
            {
                // The failure is logged under the station from the original args, with the handler
                // name and exception message.
                MisDataFunDll.MisDataFun.LogRecording_OP(((DeviceDriver_BasicData.CustomeEvetnArgs)e).OpName, "ERROR", "WebSubmit", ep.Message);
            }
        }
        /// <summary>
        /// Used by both the Reset and SetMoby commands. It clears the MES tag data in the PLC, runs
        /// the engine-type-over process in the database, notifies the console, then pulses device
        /// reset for one second.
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
            {
            }
        }
        /// <summary>
        /// 刷新页面Web操作台信号
        /// </summary>
        /// <param name="Opname">MIS子站名称</param>
        private void InitializeSignalToWeb(string Opname)
        {
            // Replays the station's current PLC state to a refreshed web console. Most flags are
            // sent only when set, so a cleared flag produces no message.
            bool workStart;
            bool engineTypeGetOver_PLC;
            bool fixAllow;
            bool materialVerifyOver;
            int palletCode = 0;
            int matchingCompleted = 0;
            int match = 0;
            MesServerWork.MIS_BASE.Read_WorkStart(Opname, out workStart);
            if (workStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(workStart)), Opname);
                sendmessage(Opname, Convert.ToInt32(workStart), "WorkStart_Subline");
            }
            MesServerWork.MIS_BASE.Read_EngineTypeGetOver_MES(Opname, out bool engineTypeGetOver_MES);
            // The MES model flag is sent whether true or false, unlike the flags around it.
            sendmessage(Opname, Convert.ToInt32(engineTypeGetOver_MES), "EngineTypeGetOverMES_Subline");
            MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(Opname, out engineTypeGetOver_PLC);
            if (engineTypeGetOver_PLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(engineTypeGetOver_PLC)), Opname);
                sendmessage(Opname, Convert.ToInt32(engineTypeGetOver_PLC), "EngineTypeGetOverMES_Subline");
            }
            MesServerWork.MIS_BASE.Read_FixAllow(Opname, out fixAllow);
            if (fixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(fixAllow)), Opname);
            }
            MesServerWork.MIS_BASE.Read_MaterialVerifyOver(Opname, out materialVerifyOver);
            if (materialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(materialVerifyOver)), Opname);
            }
            MesServerWork.MIS_BASE.Read_MatchingCompleted(Opname, out matchingCompleted);
            MesServerWork.MIS_BASE.Read_Match(Opname, out match);
            // Completed with match 1 sends three success messages. Completed with match 0 sends
            // MatchSuccess 0. When matching is not completed, nothing is sent.
            if (matchingCompleted == 1 && match == 1)
            {
                SendMessageFun.SendInfomation("MatchingCompleted", "1", Opname);
                SendMessageFun.SendInfomation("Match", "1", Opname);
                SendMessageFun.SendInfomation("MatchSuccess", "1", Opname);
            }
            else if (matchingCompleted == 1 && match == 0)
            {
                SendMessageFun.SendInfomation("MatchSuccess", "0", Opname);
            }
            if (MesServerWork.MIS_BASE.hashtable_OpNameRepair == null)
            {
                MesServerWork.MIS_BASE.InitHashtable_MesServerCode();
            }
            string MainOpName = "";
            if (MesServerWork.MIS_BASE.hashtable_OpNameRepair.ContainsKey(Opname))
            {
                MainOpName = MesServerWork.MIS_BASE.hashtable_OpNameRepair[Opname].ToString();
            }
            // A station without a main-line mapping stops here, so the last two messages go only
            // to sub-line stations.
            if (MainOpName == "")
            {
                return;
            }
            // The pallet info value is read into palletCode and sent to the console as
            // SubQualityMask.
            MesServerWork.MIS_BASE.Read_PalletInfo(Opname,out palletCode);
            sendmessage(Opname, palletCode, "SubQualityMask");
            SendMessageFun.SendInfomation("ShowMobySubLine", MainOpName, Opname);
        }
        private void sendmessage(string OpName, int tagValue, string Command)
        {
            // For example, OpName "S1", tagValue 1 and Command "Match" give "MES|Match|S1|1".
            string mesPLCToMes = "MES" + "|" + Command + "|" + OpName + "|" + tagValue.ToString();
            SendMessageFun.AsyncSendMessage(mesPLCToMes);
        }
        /// <summary>
        /// Runs for tag type code 2. A value of 1 starts a part and 0 records that it left. Other
        /// integer values do nothing.
        /// </summary>
        private void WorkStart(object e)
        {
            DeviceDriver_BasicData.CustomeEvetnArgs eventArgs;
            string OpName;
            int tagValue;
            try
            {
                eventArgs = (DeviceDriver_BasicData.CustomeEvetnArgs)e;
                OpName = Convert.ToString(eventArgs.OpName);
                tagValue = Convert.ToInt32(eventArgs.TagValue);
                if (tagValue == 1)
                {
                    // Clears the same five numbered PLC tags that the serial-number scan later
                    // fills, so values from the previous part are never carried over.
                    MesServerWork.MIS_BASE.Write_TagTypeID(115, OpName, 0);
                    MesServerWork.MIS_BASE.Write_TagTypeID(118, OpName, 0);
                    MesServerWork.MIS_BASE.Write_TagTypeID(119, OpName, 0);
                    MesServerWork.MIS_BASE.Write_TagTypeID(120, OpName, 0);
                    MesServerWork.MIS_BASE.Write_TagTypeID(121,OpName, "");
                    bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver_BQ_FirstOP(OpName);
                    // The start time is saved with DateTime.Now in the current culture's text
                    // format, followed by the work-start state.
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.WorkStartIn, DateTime.Now.ToString());
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.WorkStart, tagValue.ToString());
                    SendMessage.ShowMoby_FirstOpName(OpName);
                    SendMessage.PicShow_FirstOpName(OpName);
                    SendMessage.ProcessList_FirstOpName(OpName);
                    SendMessage.MaterialList_FirstOpName(OpName);
                }
                else if (tagValue == 0)
                {
                    // Only the leave time is saved. Flags set for the part are not cleared here.
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.WorkStartOut, DateTime.Now.ToString());
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
