/*
 * Receives one pipe-separated message per call, takes its third element as the station name and
 * routes it by its first element: "BarCode" carries a scanned code, "WEB" carries a browser
 * command, and "PLC" carries a JSON event whose tag type code picks the handler. Each handler is
 * queued on the thread pool, so FunWork returns at once and the workers run in no fixed order. The
 * workers read and write controller signals through MIS_BASE, store records through
 * BaseDataSystemMES and push "MES|Command|Station|Value" messages to the clients. Barcode,
 * EngineTypeGetOver_PLC and MesRead share the static lock1, while the other workers run unlocked.
 */
using DeviceDriver_BasicData;
using MesServerWork;
using Newtonsoft.Json;
using System;
using System.Threading;
using bizFacade;

namespace MesServerFunctions
{
    // The host calls MesServerFunctions.FunctionMES.FunWork(string).
    public class FunctionMES
    {
        //通用数据传输通道: "type|from|station|value", routed as 002's FunWork routes it
        public void FunWork(string recData)
        {
            // FunWork has no try block, so a message with fewer than three elements throws to the
            // caller when index 2 is read, and a BarCode, WEB or PLC message needs a fourth
            // element.
            System.Collections.Generic.List<string> cmdElements = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
            DeviceDriver_BasicData.CustomeEvetnArgs e = new DeviceDriver_BasicData.CustomeEvetnArgs();
            // For PLC messages this station name is discarded, because e is replaced by the
            // deserialized object and its OpName comes from the JSON.
            e.OpName = cmdElements[2];
            // Any other message type matches no case and is dropped without a reply.
            switch (cmdElements[0])
            {
                case "BarCode":
                    e.TagValue = cmdElements[3];
                    this.fun_Barcode(e);
                    break;
                case "WEB":
                    // WebSubmit splits this on '|' and needs exactly two parts, so a value that
                    // itself contains '|' makes the command be ignored.
                    e.TagValue = cmdElements[1] + "|" + cmdElements[3];
                    this.fun_WebSubmit(e);
                    break;
                case "PLC":
                    e = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceDriver_BasicData.CustomeEvetnArgs>(cmdElements[3]);
                    // The handlers parse TagValue with Convert.ToInt32: booleans become "1"/"0".
                    e.TagValue = e.TagValue.ToString().ToLower() == "true" ? "1" : e.TagValue.ToString().ToLower() == "false" ? "0" : e.TagValue.ToString();
                    // Tag type codes other than these six fall through, and the event is dropped.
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
        /// <summary>
        /// Monitor locks are reentrant, so code running under lock1 could take it again on the same
        /// thread without blocking. IsNeedRepaire_OK reaches EngineTypeGetOver_PLC_Work from
        /// WebSubmit without taking it.
        /// </summary>
        static object lock1 = new object();
        #region 线程函数
        /// <summary>
        /// Runs after the engine type is known for a station: it refreshes the process, list and
        /// picture screens, pushes the pallet quality and repair status, and then branches between
        /// the rework prompt and the normal fixing check. It is reached from EngineTypeGetOver_PLC
        /// under lock1 and from IsNeedRepaire_OK without it.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            int IsCanWork;
            int RepairStatusPLC = 0;
            int QualityMask = 1;   // 品质判定，1=OK,2=NG

            // A type ID of zero or below is treated as "no type sent": the station gets a notice
            // and nothing is processed or written.
            if (EngineTypeID <= 0)
            {
                AsyncSendMessage_Notice(OpName, "PLC传递机型为空");
                return;
            }

            bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOverBQ(OpName);
            //工序列表执行客户端
            Sendmessage("123", "111", OpName);
            // QualityMask and RepairStatusPLC are overwritten by the out parameters, so their
            // initial values are never pushed.
            MIS_BASE.Read_PalletInfo(OpName, out QualityMask);
            MIS_BASE.Read_RepairStatus_PLC(OpName, out RepairStatusPLC);
            SendInfomation("QualityMask", Convert.ToString(QualityMask), OpName);
            SendInfomation("RepairPartStatusPLC", Convert.ToString(RepairStatusPLC), OpName);
            if (QualityMask == 2)   // 补焊确认提示
            {
                // With mask 2 the material check is marked finished, and NgGO=1 tells the web side
                // to ask the operator. The operator's answer returns through WebSubmit as NgGO,
                // ConfirmOkGo or FalseGO.
                MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                SendInfomation("NgGO", "1", OpName);
            }
            else    // 正常工作流程
            {
                bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out IsCanWork);
                // IsCanWork == 1 from the work check allows fixing; any other value keeps the
                // station waiting for a material scan.
                if (IsCanWork == 1)
                {
                    MIS_BASE.Write_FixAllow(OpName, true);
                }
                else
                {
                    AsyncSendMessage_Notice(OpName, "请扫描物料！");
                }
            }

        }

        /// <summary>
        /// 保存MES推送的机型信息
        /// </summary>
        private void SaveMobyMessage(string OpName, int engineTypeID, string engineType, string engineID, string orderForm)
        {
            // The tables are created lazily, and only the EngineTypeID table is tested for null.
            if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
            {
                MIS_BASE.InitHashtable_MesServerCode();
            }
            // Only stations that are already keys are updated, so an unknown OpName leaves all
            // four tables unchanged.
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
        /// Used when the operator confirms rework. It reloads the station's stored record and runs
        /// the engine type flow again with those values.
        /// </summary>
        private void IsNeedRepaire_OK(string OpName)
        {
            string OrderForm = "";
            Int32 EngineTypeID;
            string EngineType = "";
            string EngineID = "";
            string PartPallet_Code = "";
            int IsRepairBarcode;
            string RepairBarcode = "";

            // This reads back the values that EngineTypeGetOver_PLC stored with
            // OpName_MIS_MOBY_Insert, including the pallet code it saved as a string.
            bizFacade.BaseDataSystemMES.OpName_MIS_Moby_Select(OpName, out OrderForm, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code, out IsRepairBarcode, out RepairBarcode);
            // PartPallet_Code must be an integer string, otherwise Convert throws and the repair
            // confirmation stops here.
            EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, Convert.ToInt32(PartPallet_Code), OrderForm);
        }

        #endregion

        #region 发送工序列表
        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            // Each character of MessageNums selects a message kind and the character at the same
            // index of Value is its payload, so Value must be at least as long as MessageNums;
            // "24" with "11" sends MaterialList=1 and OrderFormList=1.
            for (int i = 0; i < MessageNums.Length; i++)
            {
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }
        /// <summary>
        /// Maps one selector character to one client message. '4' discards the send result and
        /// returns an empty string. '8' and any unknown character send nothing and also return an
        /// empty string.
        /// </summary>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            String messageA;
            string MesRet = "";
            switch (Num)
            {
                case '1'://工序列表
                    messageA = "MES|ProcessList|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);
                    break;
                case '2'://用料核对
                    messageA = "MES|MaterialList|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);
                    break;
                case '3':
                    messageA = "MES|PicShow|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);
                    break;
                case '4':
                    messageA = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(messageA);
                    break;
                case '5':
                    messageA = "MES|ShowMoby|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);
                    break;
                case '6':
                    messageA = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);
                    break;
                case '7':
                    messageA = "MES|WorkStart|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);

                    break;
                case '8':
                    break;
                case '9':
                    messageA = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);
                    break;
                case 'a':
                    messageA = "MES|FixAllow|" + OpName + "|" + Value;
                    MesRet = AsyncSendMessage(messageA);
                    break;
            }
            return MesRet;
        }


        /// <summary>
        /// Generic push used for single values; for example ("QualityMask", "2", "OP10") sends
        /// "MES|QualityMask|OP10|2" and returns whatever MIS_BASE.asyncSendMessage returns.
        /// </summary>
        private string SendInfomation(string Command, string Value, string OpName)
        {

            String messageA = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(messageA);
        }

        /// <summary>
        /// Any nonzero tag value does nothing. Failures in the count query or the send are caught
        /// and dropped without logging.
        /// </summary>
        private void SendActuallyCount(string OpName, int tagValue)
        {
            int opNameCount;
            int opNameCountTime;
            if (tagValue == 0)
            {
                try
                {
                    // Counts are sent only for tag value 0; the message body joins the count
                    // and the takt as "count&takt", for example 12 at 95 s gives "12&95".
                    bizFacade.BaseDataSystemMES.OpNameCount_New(OpName, out opNameCount, out opNameCountTime);
                    string messageA = "MES|ActuallyCount|" + OpName + "|" + opNameCount.ToString() + "&" + opNameCountTime.ToString();
                    AsyncSendMessage(messageA);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// 向Web端发送提示信息
        /// </summary>
        private void AsyncSendMessage_Notice(string opname, string notice)
        {
            // The notice text is stored through Web_Notice_Insert, and the pushed message carries
            // only the flag 1, for example "MES|Notice|OP10|1". The text itself is not part of the
            // message.
            bizFacade.BaseDataSystemMES.Web_Notice_Insert(opname, notice);
            string messageA = "MES|Notice|" + opname + "|1";
            MIS_BASE.asyncSendMessage(messageA);
        }

        #endregion

        #region 异步发送
        private void aa()
        {


        }

        //扫码相关
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            // Each fun_ method queues its worker and returns without waiting, so two events for
            // the same station may run in either order unless the worker takes lock1.
            ThreadPool.QueueUserWorkItem(Barcode, e);
        }

        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            // The worker acts only when the tag value is 1.
            ThreadPool.QueueUserWorkItem(EngineTypeGetOver_PLC, e);

        }

        public void fun_ConfirmOkGo(CustomeEvetnArgs e)
        {
            // The confirm and mistaken-press workers below are not locked and can run beside a
            // scan or a MesRead.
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


        /// <summary>
        /// WEB messages arrive here as "command|data", built by FunWork from the second and fourth
        /// elements.
        /// </summary>
        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(WebSubmit, e);
        }
        #endregion




        #region 异步推消息
        /// <summary>
        /// Every push in this class except the notice flag goes through this wrapper. Some pushes
        /// in the workers use the SendMessage class instead.
        /// </summary>
        private string AsyncSendMessage(string Message)
        {
            return MIS_BASE.asyncSendMessage(Message);
        }

        private void asyncSendMessageToMark(string Message)
        {
            string message = Message;
        }
        private void asyncSendMessageLED(string OpName)
        {
            string message = "MIS|" + OpName + "|0|1";
        }

        #endregion

        #region 线程
        /// <summary>
        /// 条码判断
        /// </summary>
        /// <param name="e"></param>
        public void Barcode(object e)
        {
             // lock1 is static (the host makes a new instance for every message), so
             // Barcode, engine type and save runs take their turn.
            lock (lock1)
            {
                try
                {
                    CustomeEvetnArgs args = (CustomeEvetnArgs)e;
                    string OpName = args.OpName;
                    string Code = Convert.ToString(args.TagValue);
                    int IsCanWork;
                    bool CodeValidT = false;
                    bool PLCEngineTypeOK;
                    // The engine type flag is read before the material update, so a type signal
                    // that arrives after this read is not seen by this scan.
                    MIS_BASE.Read_EngineGetOver_PLC(OpName, out PLCEngineTypeOK);
                    // CodeValidT is set by the update call. An invalid code only sends a notice,
                    // and the return still releases lock1.
                    bizFacade.BaseDataSystemMES.PartMaterial_DM_Update(OpName, Code, out CodeValidT);//更新物料
                    if (!CodeValidT)
                    {
                        AsyncSendMessage_Notice(OpName, "条码无效,请确认");
                        return;
                    }
                    //用料列表执行客户端
                    SendInfomation("MaterialList", "1", OpName);
                    bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out IsCanWork);

                    // By this point CodeValidT is always true, since the false case has already
                    // returned, so the branch depends only on PLCEngineTypeOK. The
                    // non-short-circuit & evaluates both sides either way.
                    if (PLCEngineTypeOK & CodeValidT)
                    {
                        if (IsCanWork == 1)
                        {
                            // On success the material and order lists are refreshed
                            // (MaterialList=1, OrderFormList=1) before the fixing permission is
                            // written.
                            Sendmessage("24", "11", OpName);
                            MIS_BASE.Write_FixAllow(OpName, true);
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
                    // Only the exception message is logged, with the fixed source tag
                    // "Function1051" and the step name.
                    MisDataFunDll.MisDataFun.LogRecording_OP("Function1051", "ERROR", "Barcode", ex.Message);
                }
            }
        }

        /// <summary>
        /// Acts only on tag value 1: it stores the material result 1, refreshes the material and
        /// order lists and marks the material check finished. Any other value, or a TagValue that
        /// is not an integer, is ignored without logging.
        /// </summary>
        private void ConfirmOkGo(object e)
        {
            try
            {
                CustomeEvetnArgs args = (CustomeEvetnArgs)e;
                string OpName = args.OpName;
                int tagValue = Convert.ToInt32(args.TagValue);
                if (tagValue == 1)
                {
                    bizFacade.BaseDataSystemMES.Material_Insert(OpName, 1);
                    Sendmessage("24", "11", OpName);
                    MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void EngineTypeGetOver_PLC(object e)
        {
             // The same static lock as in Barcode, so two engine type signals for the same
             // station, or a scan, do not run at the same time.
            lock (lock1)
            {
                try
                {

                    CustomeEvetnArgs args = (CustomeEvetnArgs)e;
                    string OpName = args.OpName;
                    int tagValue = Convert.ToInt32(args.TagValue);
                    if (tagValue == 1)
                    {
                        Int32 EngineTypeID;
                        Int32 PartPallet_Code;
                        string EngineType;
                        string EngineID;
                        string OrderForm;
                        // The engine type ID, type name, engine ID, pallet code and order form are
                        // all read from the controller for this station.
                        MIS_BASE.GetEngineTypeFromPLC(OpName, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code, out OrderForm);
                        // When the new engine type needs different materials, the rows are sent as
                        // JSON. Newtonsoft writes a DataTable as an array of row objects, giving
                        // "MES|MaterialList_Dif_Resources|OP10|[{...}]".
                        System.Data.DataTable dt = bizFacade.BaseDataSystemMES.EngineTypeChange(OpName, EngineType);
                        if (dt.Rows.Count > 0)
                        {
                            string dtJsonStr = JsonConvert.SerializeObject(dt);
                            string customerInfoJsonStr = "MES|MaterialList_Dif_Resources|" + OpName + "|" + dtJsonStr;
                            SendMessage.AsyncSendMessage(customerInfoJsonStr);
                        }

                        // The five values are stored as strings, keyed by station and tag type.
                        // IsNeedRepaire_OK later reads them back and converts the pallet code to
                        // an integer again.
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineTypeID, EngineTypeID.ToString());
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineType, EngineType);
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.EngineID, EngineID);
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.OrderForm, OrderForm);
                        bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.PartPallet_Code, PartPallet_Code.ToString());
                        SendMessage.ShowMoby(OpName);
                        // This runs while lock1 is still held, so a scan for any station waits
                        // until the whole engine type flow has finished.
                        EngineTypeGetOver_PLC_Work(OpName, EngineTypeID, EngineType, EngineID, PartPallet_Code, OrderForm);
                    }
                }
                catch (Exception ex)
                {
                    MisDataFunDll.MisDataFun.LogRecording_OP("Function1051", "ERROR", "EngineTypeGetOver_PLC", ex.Message);
                }
            }
        }


        /// <summary>
        /// Same path as ConfirmOkGo, except that the material is stored through the NG insert with
        /// result 2.
        /// </summary>
        private void FalseGO(object e)//误点确认
        {
            try
            {
                CustomeEvetnArgs args = (CustomeEvetnArgs)e;
                string OpName = args.OpName;
                int tagValue = Convert.ToInt32(args.TagValue);

                if (tagValue == 1)
                {
                    bizFacade.BaseDataSystemMES.Material_Insert_NG(OpName, 2);
                    Sendmessage("24", "11", OpName);
                    MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void MesRead(object e)
        {
            // Takes lock1, so a read result cannot interleave with a scan or an engine type
            // change.
            lock (lock1)
            {
                try
                {

                    CustomeEvetnArgs args = (CustomeEvetnArgs)e;
                    string OpName = args.OpName;
                    int tagValue = Convert.ToInt32(args.TagValue);
                    if (tagValue == 1)
                    {
                        // The quality mask read here is used both as the material and the work
                        // start result and in the "1&<mask>" quality push.
                        int qualityMask = MisDataSaveDateMesRead.Funtion.MesRead(OpName, tagValue.ToString(),args.TagID.ToString());
                        bizFacade.BaseDataSystemMES.Material_Insert(OpName, qualityMask);
                        bizFacade.BaseDataSystemMES.WorkStartInsert(OpName, qualityMask);
                        SendInfomation("ShowTimelyQuality", "1&" + qualityMask.ToString(), OpName);
                        // After a successful read, MesReadOver is raised and the fixing, confirm,
                        // fix-over and material-check signals are all cleared for the next cycle.
                        MIS_BASE.Write_MesReadOver(OpName, true);
                        MIS_BASE.Write_FixAllow(OpName, false);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        MIS_BASE.Write_FixOver(OpName, false);
                        MIS_BASE.Write_MaterialVerifyOver(OpName, false);
                        // The count is sent through the SendMessage class, not through this
                        // class's SendActuallyCount.
                        SendMessage.SendActuallyCount(OpName, tagValue);
                    }
                    else
                    {
                        // Any tag value other than 1 clears all five signals, MesReadOver
                        // included.
                        MIS_BASE.Write_MesReadOver(OpName, false);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        MIS_BASE.Write_FixAllow(OpName, false);
                        MIS_BASE.Write_FixOver(OpName, false);
                        MIS_BASE.Write_MaterialVerifyOver(OpName, false);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        private void MesReadOver(object e)
        {


        }

        private void WebSubmit(object e)
        {
            try
            {

                CustomeEvetnArgs args = (CustomeEvetnArgs)e;
                string OpName = args.OpName;
                string tagValue = Convert.ToString(args.TagValue);


                // The payload must be "command|data". The data is then split on '&' only to count
                // its values, and several commands reject more than one value.
                string[] parts = tagValue.Split('|');
                if (parts.Length != 2) return;
                string command = parts[0];
                string data = parts[1];

                string[] values = data.Split('&');
                int valueCount = values.Length;

                string EngineID = "";
                // EngineID comes from the per-station table and stays empty when the station has
                // no entry. The NG record calls below then use that empty ID.
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }
                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                {
                    EngineID = MIS_BASE.hashtable_EngineGetOver_EngineID[OpName].ToString();
                }


                CustomeEvetnArgs arg = new CustomeEvetnArgs();
                arg.OpName = OpName;
                arg.TagValue = data;
                switch (command)
                {
                    // A barcode from the web is queued again through fun_Barcode, so it runs on
                    // another pool thread under lock1, the same as a scanned code.
                    case "Barcode":
                        if (valueCount > 1) return;
                        fun_Barcode(arg);

                        break;

                    case "ConfirmOkGo":
                        // ConfirmOkGo and FalseGO are written as a pair so that only one of them
                        // is raised. Both commands also remove the station's NG record.
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, EngineID);
                        MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        break;

                    case "FalseGO":
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, EngineID);
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    case "NgGO":
                        // NgGO stores an NG record and raises FalseGO, not a separate NG signal.
                        bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Insert(OpName,EngineID,"","");
                        MIS_BASE.Write_FalseGO(OpName, true);
                        MIS_BASE.Write_ConfirmOkGo(OpName, false);
                        break;
                    case "OnLineState":
                        try
                        {
                            if (valueCount > 1) return;
                            // Values above 2 are ignored, negative values pass, and a non-integer
                            // is swallowed by the inner catch.
                            int onLineState = Convert.ToInt32(data);
                            if (onLineState > 2) break;
                            bizFacade.BaseDataSystemMES.IsOnLine_Update(OpName, data);
                            MIS_BASE.Write_OnLineState(OpName, Convert.ToInt32(data));
                        }
                        catch
                        {
                        }
                        break;
                    case "Reset":
                        SetMoby(OpName);

                        break;
                    case "FixAllow":
                        // Writing false before true makes the signal change state even when it was
                        // already true.
                        MIS_BASE.Write_FixAllow(OpName, false);
                        MIS_BASE.Write_FixAllow(OpName, true);
                        break;
                    case "IsAutoGetEngineID":
                        if (valueCount > 1) return;
                        MIS_BASE.Write_IsAutoGetEngineID(OpName, Convert.ToInt32(data));
                        break;

                    case "PartPalletGoOver":
                        int Value_PartPallet;
                        // The value just read is written back as 1 when it is 1, and as 0 for any
                        // other value.
                        MIS_BASE.Read_PartPalletGoOver(OpName, out Value_PartPallet);
                        if (Value_PartPallet == 1)
                        {
                            MIS_BASE.Write_PartPalletGoOver(OpName, 1);
                        }
                        else
                        {
                            MIS_BASE.Write_PartPalletGoOver(OpName, 0);
                        }
                        break;

                    case "SetMoby":

                        SetMoby(OpName);
                        break;
                    case "RepairUplineMES":
                        MIS_BASE.Write_RepairUpline_MES(OpName, true);
                        break;
                    case "CancelRepair":
                        break;
                    case "PartPalletCode":

                        break;
                    case "WritePartPalletCode":
                        if (valueCount > 1) return;
                        // A non-integer pallet code throws, and the outer catch drops the command
                        // without a reply.
                        MIS_BASE.Write_PalletCode(OpName, Convert.ToInt32(data));
                        break;

                    case "Normal":
                        // Normal and UnNormal are always written as a complementary pair, 1 and 0.
                        MIS_BASE.Write_Normal(OpName, 1);
                        MIS_BASE.Write_UnNormal(OpName, 0);
                        break;
                    case "UnNormal":
                        MIS_BASE.Write_Normal(OpName, 0);
                        MIS_BASE.Write_UnNormal(OpName, 1);
                        break;
                    case "ResetDevice":
                        // The reset is a one-second pulse, and it blocks this pool thread while it
                        // waits.
                        MIS_BASE.Write_ResetDevice(OpName, true);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(OpName, false);
                        break;
                    case "IsNeedRepaire":
                        // The value 1 sets the pallet quality state to 3 and reruns the engine
                        // type flow. The value 0 only confirms the pallet and finishes the
                        // material check. Other integers do nothing, and non-integers reach the
                        // outer catch.
                        if (Convert.ToInt32(data) == 1)
                        {
                            MIS_BASE.Write_PalletInfo(OpName, 3); // 补焊确认质量状态
                            MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            IsNeedRepaire_OK(OpName);
                        }
                        else if (Convert.ToInt32(data) == 0)
                        {
                            MIS_BASE.Write_UpdatePalletOK(OpName, true);
                            MIS_BASE.Write_MaterialVerifyOver(OpName, true);
                        }
                        else
                        {

                        }



                        break;
                    case "ContinueMatch":
                        bizFacade.BaseDataSystemMES.QualityVerifyStatus_Hash_Write(OpName, true);
                        break;
                    case "IniSingalToWeb":
                        InitializeSignalToWeb(OpName);
                        break;
                    case "Reset_Engine":
                        SetMoby(OpName);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shared by Reset, SetMoby and Reset_Engine. It clears the station's stored data, reloads
        /// the screens and pulses the device reset for one second. Any exception is swallowed.
        /// </summary>
        private void SetMoby(string OpName)
        {
            try
            {
                MIS_BASE.Write_ClearMesMoby(OpName);
                bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);
                // "5123" with "1111" pushes ShowMoby, ProcessList, MaterialList and PicShow,
                // each with value 1, in that order, so the screens reload after the controller
                // data was cleared.
                Sendmessage("5123", "1111", OpName);
                MIS_BASE.Write_ResetDevice(OpName, true);
                System.Threading.Thread.Sleep(1000);
                MIS_BASE.Write_ResetDevice(OpName, false);
            }
            catch
            {

            }
        }

        private void InitializeSignalToWeb(string Opname)
        {
            bool Value_Start;
            // Read errors are not caught here, so they reach WebSubmit's catch and stop the
            // remaining pushes.
            MIS_BASE.Read_WorkStart(Opname, out Value_Start);
            bool Value_FixAllow;
            MIS_BASE.Read_FixAllow(Opname, out Value_FixAllow);
            bool Value_EngineTypeOK;
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out Value_EngineTypeOK);
            bool Value_MaterialOver;
            MIS_BASE.Read_MaterialVerifyOver(Opname, out Value_MaterialOver);
            // Only signals that are true are pushed, each as "1" because Convert.ToInt32(true) is
            // 1. A false signal sends nothing, so the web page keeps whatever state it already has
            // for it.
            if (Value_Start)
            {
                SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(Value_Start)), Opname);
            }
            if (Value_EngineTypeOK)
            {
                SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(Value_EngineTypeOK)), Opname);
                // A known engine type also reloads ShowMoby, ProcessList, MaterialList and
                // PicShow, as SetMoby does.
                Sendmessage("5123", "1111", Opname);
            }
            if (Value_FixAllow)
            {
                SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(Value_FixAllow)), Opname);
            }
            if (Value_MaterialOver)
            {
                SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(Value_MaterialOver)), Opname);
            }
        }

        private void WorkStart(object e)
        {
            try
            {
                CustomeEvetnArgs args = (CustomeEvetnArgs)e;
                string OpName = args.OpName;
                int tagValue = Convert.ToInt32(args.TagValue);
                // A positive tag value records the start-in time and zero or below records the
                // start-out time. DateTime.Now.ToString() formats the time with the current
                // culture.
                if (tagValue > 0)
                {
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.WorkStartIn, DateTime.Now.ToString());
                }
                else
                {
                    bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, bizFacade.MobyTagType.WorkStartOut, DateTime.Now.ToString());
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
