/*
 * Handles the host's messages for production-line stations. FunWork splits each
 * "command|name|station|value" message and routes barcode scans, web-page actions and controller
 * tag changes to handlers, most of which run on thread-pool threads. The handlers carry a product
 * through a station in this order: a load request gets a serial number, the type handover checks
 * and records the product, material scans unlock work, tightening results are read group by group
 * from controller tags and saved, and the save signal uploads the results and releases the part.
 * Handlers share state through MIS_BASE hashtables keyed by station name and through controller
 * tags written with MIS_BASE. The barcode and type-handover handlers each take their own static
 * lock.
 */
using System;
using System.Collections;
using System.Data;
using MyLog4Net;
using System.Collections.Generic;
using System.Threading;
using DeviceDriver_BasicData;
using Newtonsoft.Json;
using MisDataFunDll;
using MesServerWork;
using MisDataSaveDate;
using MesDataFunction;

namespace MesServerFunctions
{
    /// <summary>
    /// State that must outlive one message is kept in static fields here or in the MIS_BASE
    /// hashtables, all keyed by station name, so handlers for the same station can run on different
    /// instances.
    /// </summary>
    public class FunctionMES
    {
        /// <summary>
        /// 线管定量下线数量
        /// </summary>
        public static int SubLineLoadPartCount = 2;

        /// <summary>
        /// 线管定量下线已装入数量
        /// </summary>
        public static int SubLineLoadPartCountMatch = 0;

        /// <summary>
        /// Static, as the host makes a new FunctionMES for every message: it serialises scans
        /// across all stations this plug-in serves.
        /// </summary>
        private static object lockBarcode = new object();
        /// <summary>
        /// Guards EngineTypeGetOver_PLC. It is a different object from lockBarcode, so a scan and a
        /// type handover do not wait for each other, even on the same station.
        /// </summary>
        private static object lockBarcodeEngineTypeGetOver = new object();
        /// <summary>
        /// 工作中锁
        /// </summary>
        private object lockFunWork;
        private void aa() { }

        #region 初始化不显示拧紧信号

        /// <summary>
        /// 初始化工步
        /// </summary>
        /// <param name="OpName"></param>
        private void InitWorkStep(string OpName, int engineTypeID, string engineType, string engineID)
        {
            // Any exception from NextWorkStep is discarded, so the scan and handover paths that
            // call this carry on whether or not a release was written.
            try
            {
                NextWorkStep(OpName, engineTypeID, engineType, engineID);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Releases the next tightening group for a station whose work-step property is 16 or 64.
        /// It asks the database for the lowest open group. If one remains, it shows the shaft view,
        /// guides the operator to the group and socket, and raises FixAllow. If all groups are done
        /// with no NG, it raises ConfirmOkGo and clears FalseGO. Any other property value writes
        /// nothing.
        /// </summary>
        private void NextWorkStep(string OpName, int engineTypeID, string engineType, string engineID)
        {
            // The default of 512 is used when the station has no entry in the property table. It
            // falls outside the 16/64 branch, so such a station gets no tightening release from
            // here.
            Int32 WorkStepProperty = 512;

            // The tables are created lazily on first use. The same null check and
            // InitHashtable_MesServerCode call is repeated before hashtable reads throughout this
            // file.
            if (MIS_BASE.hashtable_workStepProperty == null)
            {
                MIS_BASE.InitHashtable_MesServerCode();
            }

            // The property is stored as an object and converted here. For example, a stored "64"
            // becomes 64 and takes the tightening branch, while "512" skips it.
            if (MIS_BASE.hashtable_workStepProperty.ContainsKey(OpName))
            {
                WorkStepProperty = Convert.ToInt32(MIS_BASE.hashtable_workStepProperty[OpName]);
            }

            if (WorkStepProperty == 16 || WorkStepProperty == 64)
            {
                int BoltCode = 0;
                int ProcessCode = 512;
                bool isHaveNg = false;

                // ProcessCode, BoltCode and WorkStepProperty are all replaced by the database
                // values. The earlier defaults only matter if the query leaves them unset.
                bool ShaftWorkingStepIsWorked = GetShaftWorkingStepIsWorked_WorkGroup(OpName, engineTypeID, engineType, out ProcessCode, out BoltCode, out WorkStepProperty, out isHaveNg);
                if (!ShaftWorkingStepIsWorked)
                {
                    SendInfomation("ShaftPosition", "1", OpName);
                    // The FixAllowGuid payload is "group&socket". For example, group 3 with socket
                    // 2 sends "3&2".
                    SendInfomation("FixAllowGuid", Convert.ToString(ProcessCode) + "&" + Convert.ToString(BoltCode), OpName);
                    // The group and socket tags are written before FixAllow is raised. So when the
                    // allow tag changes, both already hold the values for this group.
                    MIS_BASE.Write_ProcessCode(OpName, ProcessCode);
                    MIS_BASE.Write_BoltCode(OpName, BoltCode);
                    MIS_BASE.Write_FixAllow(OpName, true);
                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES允许手动拧紧！位置：" + ProcessCode.ToString() + "，套筒：" + BoltCode.ToString());
                }
                else
                {
                    // When every group is done but at least one is NG, neither release tag is
                    // written here. The part then waits for a web action such as FixAllow_Ng,
                    // FalseGO or NgGO in WebSubmit.
                    if (!isHaveNg)
                    {
                        MIS_BASE.Write_ConfirmOkGo(OpName, true);
                        MIS_BASE.Write_FalseGO(OpName, false);
                        MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES所有拧紧任务完成！");
                    }
                }
            }
        }

        /// <summary>
        /// 判断工位的拧紧是否已经完成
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
            // The out values start at zero, and isFinish starts as true. The database query below
            // then overwrites all of them, so the result is whatever the query reports for this
            // station.
            ProcessCode = 0;
            BoltCode = 0;
            workStepProperty = 0;
            bool isFinish = true;
            isHaveNg = false;

            //从数据库中取出未拧紧的最小组序号
            MisDataFun.MesServer_ShaftPosition_Select_FinishResult(opName, out ProcessCode, out BoltCode, out workStepProperty, out isFinish, out isHaveNg);

            if (MIS_BASE.hashtable_WorkGroupIndex == null)
            {
                MIS_BASE.InitHashtable_MesServerCode();
            }

            // The open group is cached per station so that FixOK later knows which group's result
            // to read. Only stations already present as keys are updated; no new key is ever added
            // here.
            if (MIS_BASE.hashtable_WorkGroupIndex.ContainsKey(opName))
            {
                MIS_BASE.hashtable_WorkGroupIndex[opName] = ProcessCode;
            }

            // true means no open group is left. false means ProcessCode and BoltCode name the next
            // group to tighten.
            return isFinish;
        }

        #endregion

        /// <summary>
        /// 交互工作分发函数
        /// </summary>
        /// <param name="recData"></param>
        public void FunWork(string recData)
        {
            //TagID|TagTypeID|OpName|TagValue
            List<string> cmdList = MisDataFun.GetCmdStringList(recData);
            // recData must split into at least four fields. With fewer, the index throws out of
            // FunWork, because nothing here catches it. Field 0 chooses the route, and field 1 is
            // used only for WEB messages.
            string command = cmdList[0];
            string funName = cmdList[1];
            string opName = cmdList[2];
            string tagValue = cmdList[3];
            // A fresh event carries the station and value for the BarCode and WEB routes. The PLC
            // route replaces it with the deserialized event.
            DeviceDriver_BasicData.CustomeEvetnArgs tagEvent = new DeviceDriver_BasicData.CustomeEvetnArgs();
            switch (command)
            {
                // The raw scanned text becomes the event value. Barcode then takes the station
                // lock on a pool thread.
                case "BarCode":
                    tagEvent.OpName = opName;
                    tagEvent.TagValue = tagValue;
                    fun_Barcode(tagEvent);
                    break;
                case "WEB":
                    tagEvent.OpName = opName;
                    // The name and value are joined again with '|' so WebSubmit can split them
                    // into exactly two parts. For example, name "UnNormal" and value "1" become
                    // "UnNormal|1". A value that itself contains '|' gives more than two parts,
                    // and WebSubmit ignores it.
                    tagEvent.TagValue = funName + "|" + tagValue;
                    fun_WebSubmit(tagEvent);
                    break;
                case "PLC":
                    // For controller signals the fourth field is a JSON event. From here on, its
                    // own OpName and TagValue are used instead of the list fields, except in cases
                    // 48 and 61, which use opName from the list.
                    tagEvent = JsonConvert.DeserializeObject<DeviceDriver_BasicData.CustomeEvetnArgs>(tagValue);
                    String ID = tagEvent.TagID.ToString();
                    // Booleans in any case become "1" or "0", so the handlers can use
                    // Convert.ToInt32 or compare with "1". For example, "True" becomes "1". Other
                    // values keep their string form, such as 5 becoming "5". A null TagValue
                    // throws here.
                    switch (tagEvent.TagValue.ToString().ToLower())
                    {
                        case "false":
                            tagEvent.TagValue = "0";
                            break;
                        case "true":
                            tagEvent.TagValue = "1";
                            break;
                        default:
                            tagEvent.TagValue = tagEvent.TagValue.ToString();
                            break;
                    }

                    // Routes on the tag-type code as a string. Codes not listed are ignored.
                    switch (tagEvent.TagTypeCodeID.ToString())
                    {
                        case "2"://工作开始
                            fun_WorkStart(tagEvent);
                            break;
                        case "19"://开始保存数据
                            fun_MesRead(tagEvent);
                            break;
                        case "20"://数据保存完毕
                            fun_MesReadOver(tagEvent);
                            break;
                        case "43"://申请进站
                            PartLoad(tagEvent);
                            break;
                        case "44"://进站完成PLC
                            fun_EngineTypeGetOverPLC(tagEvent);
                            break;
                        case "51"://进站完成
                            fun_ConfirmOkGo(tagEvent);
                            break;
                        case "8"://强制放行
                            fun_FalseGo(tagEvent);
                            break;
                        case "14"://MIS心跳
                            fun_HeartBeatMIS(tagEvent);
                            break;
                        case "49"://握手信息
                            fun_Handshake(tagEvent);
                            break;
                        case "59":
                            fun_FixOK(tagEvent);
                            break;
                        case "67"://拧紧完成
                            fun_FixOver(tagEvent);
                            break;
                        case "48":
                            string palletSignal;
                            // This case does not use the event's value. It reads the current value
                            // of type 48 for the list station instead. Only "true" or "1" in any
                            // case sends writePallet, and type 70 is cleared either way.
                            MIS_BASE.Read_TagValueByTagTypeID(48, opName, out palletSignal);
                            if (palletSignal.ToLower() == "true" || palletSignal.ToLower() == "1")
                            {
                                SendMessageFun.SendInfomation("writePallet", "1", opName);
                            }
                            MIS_BASE.Write_TagValueByTagTypeID(70, opName, false);
                            break;
                        case "61":
                            // Cases 48 and 61 run on the caller's thread, unlike the queued
                            // handlers.
                            MIS_BASE.Write_MesErrorType(opName, 0);
                            break;
                        default:
                            break;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// PLC上料求信号处理方法
        /// </summary>
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            // Each fun_ method only queues its handler and returns at once. Handlers for the same
            // station may run concurrently and in any order, except where a handler takes a lock.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }

        /// <summary>
        /// PLC机型读取完毕信号
        /// </summary>
        /// <param name="e"></param>
        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            // A web ContinueMatch action also comes through here, with the web value standing in
            // for the controller's tag value.
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }

        /// <summary>
        /// 发动机整机确认放行/隔离完成信号处理
        /// </summary>
        public void fun_ConfirmOkGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ConfirmOkGo), e);
        }

        /// <summary>
        /// PLC工作完成确认放行/隔离信号处理
        /// </summary>
        public void fun_FalseGo(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FalseGO), e);
        }

        /// <summary>
        /// PLC数据保存完毕信号
        /// </summary>
        /// <param name="e"></param>
        public void fun_MesReadOver(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesReadOver), e);
        }

        public void fun_Handshake(CustomeEvetnArgs e)
        {
        }

        /// <summary>
        /// PLC拧紧完成信号保存质量数据
        /// </summary>
        /// <param name="e"></param>
        public void fun_FixOK(CustomeEvetnArgs e)
        {
            // Code 59 saves the current group's result and then raises FixOver. The FixOver signal
            // (code 67) decides what is released next.
            ThreadPool.QueueUserWorkItem(new WaitCallback(FixOK), e);
        }

        /// <summary>
        /// PLC拧紧完成信号
        /// </summary>
        /// <param name="e"></param>
        public void fun_FixOver(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(FixOver), e);
        }

        /// <summary>
        /// PLC保存数据信号：保存物料及质量数据，上传出站
        /// </summary>
        /// <param name="e"></param>
        public void fun_MesRead(CustomeEvetnArgs e)
        {
            // Code 19 triggers the final save and upload in MesRead, which ends by raising
            // MesReadOver and MesWorkFinish.
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesRead), e);
        }

        /// <summary>
        /// PLC工件到位信号
        /// </summary>
        /// <param name="e"></param>
        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            // Code 2 tells part arrival from departure. Departure resets the station's signals in
            // WorkStart.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }

        /// <summary>
        /// WEB请求操作
        /// </summary>
        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            // Web actions are queued like controller signals. Pulses such as ConfirmOkGo therefore
            // hold a pool thread for their one-second sleep.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }

        public int fun_SubLineLoadPartCountMatch()
        {
            // The counter is static, so every instance returns the same shared value.
            return SubLineLoadPartCountMatch;
        }

        /// <summary>
        /// 控制盘心跳对应回应
        /// </summary>
        /// <param name="e"></param>
        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            // The heartbeat value received is written back to type 15 for the station.
            ThreadPool.QueueUserWorkItem(new WaitCallback(HeartBeatMES), e);
        }

        /// <summary>
        /// PLC的心跳
        /// </summary>
        /// <param name="e"></param>
        public void fun_HeartBeatPLC(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(HeartBeatPLC), e);
        }

        /// <summary>
        /// This is the shared end of the handover paths. It runs the shaft-position handover for
        /// the station, then asks the database whether work may start. If it may, the first open
        /// group is released through InitWorkStep.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            MisDataFun.MesServer_ShaftPosition_EngineTypeOver(OpName);
            int isCanWork = 0;
            // 1 means all materials are already verified, so the first open bolt group is released at once.
            // Otherwise the operator is asked to scan.
            MisDataFun.MesServer_Judge_IsCanWork(OpName, out isCanWork);
            string notice = "拧紧信息转入临时表完成！";
            MisDataFun.LogRecording_OP(OpName, "INFO", "EngineTypeGetOver", notice);
            if (isCanWork == 1)
            {
                InitWorkStep(OpName, EngineTypeID, EngineType, EngineID);
            }
            else
            {
                // The operator is prompted on the station page. The release then happens in
                // Barcode, once a scan makes the same judge return 1.
                SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描物料！", "misServer");
            }
        }

        /// <summary>
        /// Caches the product data in four per-station hashtables. Only stations already present as
        /// keys are updated, so a station with no entry has nothing stored.
        /// </summary>
        private void SaveMobyMessage(string OpName, int engineTypeID, string engineType, string engineID, string orderForm)
        {
            if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
            {
                MIS_BASE.InitHashtable_MesServerCode();
            }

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
        /// The web twoWorkSkip action marks the station finished directly, without reading the type
        /// or checking anything.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work_Skip(string OpName)
        {
            MIS_BASE.Write_MesWorkFinish(OpName, true);
        }

        /// <summary>
        /// This is a web-triggered form of the type handover. It only checks that the controller
        /// gave a type ID above 0 and a non-empty engine ID, then records the product and continues
        /// with EngineTypeGetOver_PLC_Work. It does not run the type check, the not-allowed check
        /// or the entry service call that EngineTypeGetOver_PLC makes.
        /// </summary>
        private void EngineTypeGetOver_PLC_Work_two(string OpName)
        {
            MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "PLC传递机型！");
            // Type 34 is cleared first and set back to true only when the read fails, so after a
            // good read it stays false.
            MIS_BASE.Write_TagValueByTagTypeID(34, OpName, false);

            int engineTypeID;
            string engineType;
            string engineID;
            int palletCode;
            string orderForm;

            MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeID, out engineType, out engineID, out palletCode, out orderForm);

            // For example, a type ID of 0 or an engine ID of "" raises type 34 again, posts a
            // notice and stops, and no product record is written.
            if (engineTypeID <= 0 || engineID == "")
            {
                MIS_BASE.Write_TagValueByTagTypeID(34, OpName, true);
                string error = $"【{OpName}】PLC机型写入为空，EngineTypeID：{engineTypeID}，EngineID：{engineID}";
                SendMessage.AsyncSendMessage_Notice(OpName, error);
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", error);
            }
            else
            {
                // The PDC lookup replaces the controller's order form, type and type ID before
                // the product is recorded.
                MisDataFun.Moby_Select_PDC(engineID, out orderForm, out engineType, out engineTypeID);
                // The record uses the values from the PDC lookup, not the ones read from the
                // controller.
                MisDataFun.OpName_MIS_MOBY_Insert(OpName, engineTypeID, engineType, engineID, palletCode, orderForm, 0, 0, "");
                EngineTypeGetOver_PLC_Work(OpName, engineTypeID, engineType, engineID, palletCode, orderForm);
            }
        }

        private void IsNeedRepaire_OK(string OpName)
        {
        }

        private void Match(string opName, string engineID, int engineTypeID, string engineType, int PartPallet_Code)
        {
        }

        private void ForceMatch(string opName)
        {
        }

        /// <summary>
        /// 读取本组拧紧结果并保存，1合格，2不合格
        /// </summary>
        private int GetTagValue(string opName, int engineTypeID, string engineType, string engineID, int ProcessCode, int PartPallet_Code)
        {
            // Returns 1 (OK) or 2 (NG) for one group. It returns 2 when there is no working-step
            // table, when no row matches the group, or when the controller result is anything but
            // 1.
            int result = 2;
            DataTable workingStep = null;
            ShaftPosition.ShaftPosition_Select_WorkingStep(opName, engineTypeID, out workingStep);
            if (workingStep != null)
            {
                // Group 1, or any lower value, marks the start of a product's tightening here. The
                // sub-table delete for this product and station runs only then, and later groups
                // add to what is saved.
                if (ProcessCode <= 1)
                {
                    MisDataFun.BaseData_tagTable_QualityData_B5A_SubTable_Delete(engineID, opName);
                }

                for (int i = 0; i < workingStep.Rows.Count; i++)
                {
                    int groupNo = Convert.ToInt32(workingStep.Rows[i]["组号"]);
                    // Only rows of the current group are evaluated. The controller holds one result
                    // per group, so the first matching row reads and saves it once; with no
                    // matching row the result stays 2 (NG).
                    if (groupNo == ProcessCode)
                    {
                        int serialNo = Convert.ToInt32(workingStep.Rows[i]["序号"]);
                        int workOrder = Convert.ToInt32(workingStep.Rows[i]["工作顺序"]);
                        // GetTagValue_DCT returns 1, 2, or 0 when the result tags could not be
                        // found. Only 1 counts as OK, so both 0 and 2 become 2.
                        if (GetTagValue_DCT(opName, engineTypeID, engineType, engineID, ProcessCode, PartPallet_Code) == 1)
                        {
                            result = 1;
                        }
                        else
                        {
                            result = 2;
                        }
                        break;
                    }
                }
            }
            return result;
        }

        private int GetTagValue_DCT(string opName, int engineTypeID, string engineType, string engineID, int sn_ShaftStep, int PartPallet_Code)
        {
            // Starts at 1 and is overwritten by whichever group flag is not 1, with group 2
            // checked last. Flags (1,1) give 1, (2,1) give 2, and (0,2) give 2.
            int result = 1;
            Hashtable valueList;
            // Takes a snapshot of the station's quality tags, each a QualityDataType keyed in a
            // Hashtable.
            MIS_BASE.ReadPLC_Sync_ValueList(opName, out valueList);

            int tagID, tagID1, tagID2, isGoodBad1, isGoodBad2;
            string tagValue1, tagValue2, MaxValue1, MaxValue2, MinValue1, MinValue2;
            GetTagIDByTagOrder(valueList, sn_ShaftStep, out tagID, out tagID1, out tagID2, out tagValue1, out tagValue2, out isGoodBad1, out isGoodBad2, out MaxValue1, out MaxValue2, out MinValue1, out MinValue2);

            // 0 means either the result tag or the first group's value tag was not found. Nothing
            // is saved in that case.
            if (tagID == -1 || tagID1 == -1)
            {
                return 0;
            }

            // Both groups are saved even when the second has no tags. In that case its row carries
            // ID -1, an empty value and a flag of 1.
            GetPressData_Save(opName, engineTypeID, engineType, engineID, sn_ShaftStep, tagID, tagID1, tagID2, tagValue1, tagValue2, isGoodBad1, isGoodBad2, PartPallet_Code, MaxValue1, MaxValue2, MinValue1, MinValue2, sn_ShaftStep);

            if (isGoodBad1 != 1) result = isGoodBad1;
            if (isGoodBad2 != 1) result = isGoodBad2;
            // -1 is already mapped to 0 while the tags are read. This keeps 0 as the lowest result
            // for the callers.
            if (result == -1)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Scans every quality tag of the station for the current step. tagOrderBy picks the group
        /// (1 or 2), and tagItemOrderBy picks the item: 0 is the result flag, 1 the value, 2 the
        /// maximum and 3 the minimum. The result comes either from an array tag of type 8203,
        /// indexed by step, or from a scalar tag per group. Hashtable order is not fixed, so the
        /// array only stops scalar results that are read after it.
        /// </summary>
        private void GetTagIDByTagOrder(Hashtable valueList, int sn_ShaftStep, out int tagID, out int tagID1, out int tagID2, out string tagValue1, out string tagValue2, out int isGoodBad1, out int isGoodBad2, out string MaxValue1, out string MaxValue2, out string MinValue1, out string MinValue2)
        {
            // The placeholder is replaced by the tag's own array whenever a type 8203 tag is met.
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
            // valueText is set only for tag types other than 8203 and 8209. For those two, the
            // text from the previous entry stays in place.
            string valueText = "0";

            foreach (DictionaryEntry item in valueList)
            {
                try
                {
                    QualityDataType tag = (QualityDataType)item.Value;
                    int tagProperty = Convert.ToInt32(tag.tagProperty);
                    int currentTagID = Convert.ToInt32(tag.tagID);
                    int tagTypeID = Convert.ToInt32(tag.tagTypeID);
                    object tagValue = tag.tagValue;
                    int tagOrderBy = Convert.ToInt32(tag.tagOrderBy);
                    int tagItemOrderBy = Convert.ToInt32(tag.tagItemOrderBy);
                    // A null value is treated as 0, so the conversions below give "0" rather than
                    // throwing.
                    if (tagValue == null)
                    {
                        tagValue = 0;
                    }

                    switch (tagTypeID)
                    {
                        case 8209:
                            break;
                        // The array holds one result per step. For example, step 3 reads
                        // resultArray[2]. A step of 0, a step past the array's end, or a value
                        // that is not an int[] lands in the catch, which leaves tagID at -1 so the
                        // step reads as 0.
                        case 8203:
                            isArrayResult = true;
                            try
                            {
                                resultArray = (int[])tagValue;
                                tagID = currentTagID;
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
                            // Type 8210 values are two-word arrays that GetNoNormalReal turns into
                            // decimal text.
                            valueText = GetNoNormalReal(tagValue);
                            break;
                        default:
                            valueText = Convert.ToString(tagValue);
                            break;
                    }

                    if (tagOrderBy == 1)
                    {
                        switch (tagItemOrderBy)
                        {
                            // A scalar result only counts when no array result has been seen yet.
                            // -1 and unparseable text both become 0. For example, "1" gives 1,
                            // "-1" gives 0 and "abc" gives 0.
                            case 0:
                                if (!isArrayResult)
                                {
                                    tagID = currentTagID;
                                    try
                                    {
                                        isGoodBad1 = Convert.ToInt32(valueText);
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
                                // The value tag's ID becomes tagID1. GetTagValue_DCT needs it to
                                // be found, or the step is not saved.
                                tagID1 = currentTagID;
                                tagValue1 = valueText;
                                break;
                            case 2:
                                MaxValue1 = valueText;
                                break;
                            case 3:
                                MinValue1 = valueText;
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
                                    // The second group's result ID is offset by four per step. For
                                    // example, tag 100 at step 3 gives 112. It replaces any ID set
                                    // by the first group, whichever entry comes later.
                                    tagID = currentTagID + sn_ShaftStep * 4;
                                    try
                                    {
                                        isGoodBad2 = Convert.ToInt32(valueText);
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
                                // The second group's value is optional. If no entry has group 2
                                // and item 1, tagID2 stays -1.
                                tagID2 = currentTagID;
                                tagValue2 = valueText;
                                break;
                            case 2:
                                MaxValue2 = valueText;
                                break;
                            case 3:
                                MinValue2 = valueText;
                                break;
                        }
                    }
                }
                catch
                {
                    // A failing entry, such as a value that is not a QualityDataType or a
                    // non-numeric property, resets every output, including isGoodBad2, to its
                    // failure value. The loop still goes on, so later entries can set some outputs
                    // again.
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

        /// <summary>
        /// Writes one quality row per group, carrying its value, OK flag, limits, step and group
        /// number (1 or 2). Each row uses that group's value-tag ID in both ID positions.
        /// </summary>
        private void GetPressData_Save(string opName, int engineTypeID, string engineType, string engineID, int tagOrderBy, int tagID, int tagID1, int tagID2, string tagValue1, string tagValue2, int isGoodBad1, int isGoodBad2, int PartPallet_Code, string MaxValue1, string MaxValue2, string MinValue1, string MinValue2, int sn_ShaftStep)
        {
            MisDataFun.BaseData_tagTable_QualityData_B5A_Insert(engineTypeID, engineType, engineID, tagValue1, isGoodBad1, opName, PartPallet_Code.ToString(), tagID1, tagID1, MaxValue1, MinValue1, sn_ShaftStep, 1);
            MisDataFun.BaseData_tagTable_QualityData_B5A_Insert(engineTypeID, engineType, engineID, tagValue2, isGoodBad2, opName, PartPallet_Code.ToString(), tagID2, tagID2, MaxValue2, MinValue2, sn_ShaftStep, 2);
        }

        private static string GetNoNormalReal(object vDataValue)
        {
            try
            {
                // Joins two 16-bit words as "integer.decimal", with the second word padded to two
                // digits. For example, {12, 5} gives "12.05" and {3, 45} gives "3.45". A second
                // word of 100 or more gives three digits, so {3, 150} gives "3.150".
                Array values = (Array)vDataValue;
                // Anything that is not an array of exactly two elements, or an element outside 0
                // to 65535, gives "0.0".
                if (values.Length != 2) return "0.0";
                string integerPart = Convert.ToUInt16(values.GetValue(0)).ToString();
                string decimalPart = Convert.ToUInt16(values.GetValue(1)).ToString("00");
                return integerPart + "." + decimalPart;
            }
            catch
            {
                return "0.0";
            }
        }

        private void Sendmessage(string MessageNums, string Value, string OpName)
        {
            // The loop runs over MessageNums only. A Value shorter than MessageNums throws once it
            // runs past its end, and nothing here catches that.
            for (int i = 0; i < MessageNums.Length; i++)
            {
                // Each character of MessageNums picks a message, and the character at the same
                // position in Value is its payload, so Value must be at least as long as
                // MessageNums. For example, ("51", "10") sends ShowMoby with 1 and ProcessList
                // with 0.
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }

        /// <summary>
        /// Maps one character to a page command sent as "MES|command|station|value". '8' and
        /// unknown characters send nothing and return "". '4' sends its message but still returns
        /// "".
        /// </summary>
        private string Sendmessage(char Num, string Value, string OpName)
        {
            string message;
            string result = "";
            switch (Num)
            {
                case '1':
                    message = "MES|ProcessList|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
                case '2':
                    message = "MES|MaterialList|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
                case '3':
                    message = "MES|PicShow|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
                case '4':
                    message = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(message);
                    break;
                case '5':
                    message = "MES|ShowMoby|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
                case '6':
                    message = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
                case '7':
                    message = "MES|WorkStart|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
                case '8':
                    break;
                case '9':
                    message = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
                case 'a':
                    message = "MES|FixAllow|" + OpName + "|" + Value;
                    result = AsyncSendMessage(message);
                    break;
            }
            return result;
        }

        private string SendInfomation(string Command, string Value, string OpName)
        {
            // Field order is command, station, value. For example, ("FixAllowGuid", "3&2", "OP10")
            // sends "MES|FixAllowGuid|OP10|3&2".
            string message = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(message);
        }

        private void SendActuallyCount(string OpName, int tagValue)
        {
            // Only a tagValue of 0 sends anything, and then the count is always "0&0".
            if (tagValue == 0)
            {
                try
                {
                    int actuallyCount = 0;
                    int planCount = 0;
                    string message = "MES|ActuallyCount|" + OpName + "|" + actuallyCount.ToString() + "&" + planCount.ToString();
                    AsyncSendMessage(message);
                }
                catch (Exception)
                {
                }
            }
        }

        private string AsyncSendMessage(string Message)
        {
            // Returns the reply text from MIS_SendMessage. Most callers here ignore it.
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

        private void asyncSendMessageLED(string OpName)
        {
            string message = "MIS|" + OpName + "|0|1";
        }

        public void Barcode(object e)
        {
            // The scan runs entirely inside this static lock, so scans from all stations wait for
            // each other, including while the web services and database checks run.
            lock (lockBarcode)
            {
                #region 扫码内容

                try
                {
                    CustomeEvetnArgs tag = (CustomeEvetnArgs)e;
                    string opname = Convert.ToString(tag.OpName);
                    string barcode = Convert.ToString(tag.TagValue);
                    bool pass_OK;
                    // pass_OK is the controller's type-handover signal. Without it the scan is
                    // refused below.
                    MIS_BASE.Read_EngineGetOver_PLC(opname, out pass_OK);
                    int engineTypeID_Get = 0;
                    string engineType_Get = "";
                    string engineID_Get = "";
                    string orderForm_Get = "";
                    // This second set of product values is compared with the controller's set in
                    // EngineTypeVerifyOnLine. The material check also takes its engine ID from
                    // this set.
                    MIS_BASE.GetEngineTypeFromPLC_MES(opname, out engineTypeID_Get, out engineType_Get, out engineID_Get, out orderForm_Get);

                    int engineTypeID = 0;
                    string engineType = "";
                    string engineID = "";
                    int palletCode = 0;
                    string orderForm = "";

                    MIS_BASE.GetEngineTypeFromPLC(opname, out engineTypeID, out engineType, out engineID, out palletCode, out orderForm);
                    if (!pass_OK)
                    {
                        string notice = "无法扫码，PLC未传递机型!";
                        MisDataFun.LogRecording_OP(opname, "ERROR", "Barcode", notice);
                        SendMessageFun.AsyncSendMessage_Notice_Error(opname, notice, "条码扫描");
                        // Returning inside the lock still releases it, because lock exits in a
                        // finally block.
                        return;
                    }

                    // Each check that returns false ends the scan, and this method takes no
                    // further action.
                    if (!MisDataBaseFun.CheckMesApiIsOk(opname, engineID, "miFindCustomAndSfcData")) { return; }

                    if (!MisDataBaseFun.EngineTypeVerifyOnLine(opname, engineID, engineTypeID, engineID_Get, engineTypeID_Get)) { return; }

                    int checkIsOk = 0;
                    bool mesCheck = false;
                    bool isAllBatchCheck = false;
                    bool showBox = false;
                    string partScanErrorNotice = null;
                    string materialsCode = null;
                    string batchCode = null;
                    int materialRowID = 0;
                    bool isBatch = false;

                    // The material check records its outcome in the database. Whether work may
                    // start is read back below instead of from these out values.
                    MisDataFun.PartMaterial_DM_Check(opname, barcode, engineID_Get, out checkIsOk, out mesCheck, out isAllBatchCheck,
                       out showBox, out partScanErrorNotice, out materialsCode, out batchCode, out materialRowID, out isBatch);

                    int isCanWork = 0;
                    MisDataFun.MesServer_Judge_IsCanWork(opname, out isCanWork);
                    // 1 means every required material is now verified. Only then is the first
                    // tightening group released. Otherwise the operator is asked for the next
                    // scan.
                    if (isCanWork == 1)
                    {
                        SendMessageFun.SendMessage("2", "11", opname);

                        //打印类和码垛类需要贴条码
                        if (engineTypeID == 2 || engineTypeID == 3)
                            PrinterCommandCenter.PrintToPrinter(opname, engineID);

                        InitWorkStep(opname, engineTypeID, engineType, engineID);
                        MisDataFun.LogRecording_OP(opname, "INFO", "Barcode", "物料验证完成 允许工作！");
                    }
                    else
                    {
                        SendMessageFun.AsyncSendMessage_Notice(opname, "请扫描物料！", "misServer");
                    }
                }
                catch (Exception ex) { }

                #endregion
            }
        }

        private void ConfirmOkGo(object e)
        {
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);
                if (tagValue == 1)
                {
                }
            }
            catch (Exception ex) { }
        }

        private void EngineTypeGetOver_PLC(object e)
        {
            // Handovers run one at a time across all stations, and the entry service call below
            // happens while the lock is held.
            lock (lockBarcodeEngineTypeGetOver)
            {
                try
                {
                    CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                    string opName = Convert.ToString(tagEvent.OpName);
                    int tagValue = Convert.ToInt32(tagEvent.TagValue);
                    // 1 starts the handover. Any other number is treated as a cancel. Non-numeric
                    // text throws and is discarded by the catch.
                    if (tagValue == 1)
                    {
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC传递机型！");
                        // Type 34 is cleared before any check and is not written again on this
                        // path, whatever the outcome.
                        MIS_BASE.Write_TagValueByTagTypeID(34, opName, false);

                        int engineTypeID;
                        string engineType;
                        string engineID;
                        int palletCode;
                        string orderForm;

                        MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out palletCode, out orderForm);

                        int engineTypeID_Moby = 0;
                        // The lookup replaces orderForm and engineType, but the type check below
                        // still uses the type ID read from the controller.
                        MisDataFun.Moby_Select_PDC(engineID, out orderForm, out engineType, out engineTypeID_Moby);

                        // Either check returning false ends the handover without recording the
                        // product or releasing work.
                        if (!MisDataBaseFun.EngineTypeVerify(opName, engineID, engineTypeID))
                        {
                            return;
                        }

                        if (!MisDataBaseFun.NotAllowWorkVerify(opName, engineID))
                        {
                            return;
                        }

                        //进站
                        string ResultCode = null;
                        string ResultMessage = null;

                        // ResultCode "0" is the only success. Any other code, or null, only logs
                        // the failure.
                        CallWebService.Call_miFindCustomAndSfcData(opName, engineID, out ResultCode, out ResultMessage);
                        if (ResultCode == "0")
                        {
                            string logNotice = "进站成功：" + engineID;
                            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", logNotice);
                            // The product record and the tightening handover follow only a
                            // successful entry. The record uses the controller's type ID with the
                            // order form and type text from the lookup.
                            MisDataFun.OpName_MIS_MOBY_Insert(opName, engineTypeID, engineType, engineID, palletCode, orderForm, 0, 0, "");

                            EngineTypeGetOver_PLC_Work(opName, engineTypeID, engineType, engineID, palletCode, orderForm);
                        }
                        else
                        {
                            string logNotice = "进站失败：" + engineID + "，code：" + ResultCode + "，message：" + ResultMessage;
                            MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", logNotice);
                        }
                    }
                    else
                    {
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC传递机型取消！");
                        // On cancel, any tightening release is withdrawn and NotAllowWork is
                        // cleared for the next part.
                        MIS_BASE.Write_FixAllow(opName, false);
                        MIS_BASE.Write_NotAllowWork(opName, false);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        private void FalseGO(object e)
        {
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);
                if (tagValue == 1)
                {
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Runs after each tightening cycle. It reads the cached group, evaluates and saves its
        /// result from the controller tags, shows it on the page, updates the database and cache,
        /// and finally raises FixOver.
        /// </summary>
        private void FixOK(object e)
        {
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);

                int engineTypeID;
                string engineType;
                string engineID;
                int palletCode;

                MIS_BASE.GetEngineTypeFromDB(opName, out engineTypeID, out engineType, out engineID, out palletCode);

                // 0 only drops FixOver. Any other number, not just 1, is treated as a finished
                // cycle.
                if (tagValue == 0)
                {
                    MIS_BASE.Write_FixOver(opName, false);
                    return;
                }

                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC本次拧紧完成！");
                // FixAllow is dropped before evaluation, so no further tightening is allowed until
                // FixOver or a web action releases it again.
                MIS_BASE.Write_FixAllow(opName, false);

                if (MIS_BASE.hashtable_WorkGroupIndex == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }

                // With no cached entry, group 1 is assumed.
                int workGroupIndex = 1;
                if (MIS_BASE.hashtable_WorkGroupIndex.ContainsKey(opName))
                {
                    workGroupIndex = Convert.ToInt32(MIS_BASE.hashtable_WorkGroupIndex[opName]);
                }

                // For example, a controller flag of 0 for group 2 gives 2 here. The page is then
                // sent "2&2".
                int result_tighten = GetTagValue(opName, engineTypeID, engineType, engineID, workGroupIndex, palletCode);

                SendInfomation("ShowTimelyQuality_Tight", Convert.ToString(workGroupIndex) + "&" + Convert.ToString(result_tighten), opName);

                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC本次拧紧结果！" + result_tighten.ToString());
                bool result = true;
                // The step result is saved and cached before FixOver is raised, so the controller
                // sees completion only after the database holds the result and the FixOver handler
                // reads this step's result.
                MisDataFun.MesServer_ShaftPosition_Update(opName, workGroupIndex, result_tighten, out result);

                if (MIS_BASE.hashtable_QualityMesRead == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }

                if (MIS_BASE.hashtable_QualityMesRead.ContainsKey(opName))
                {
                    MIS_BASE.hashtable_QualityMesRead[opName] = result_tighten;
                }

                MIS_BASE.Write_FixOver(opName, true);
                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES保存本次拧紧数据完成！");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Decides what follows a saved tightening. Using the cached last result, it releases the
        /// next open group only when the last one was OK. If the last was NG, it waits for a web
        /// action. When all groups are done without NG, it raises ConfirmOkGo.
        /// </summary>
        private void FixOver(object e)
        {
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);
                if (tagValue == 1)
                {
                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int palletCode;
                    MIS_BASE.GetEngineTypeFromDB(opName, out engineTypeID, out engineType, out engineID, out palletCode);

                    // The default of 1 treats a station with no cached result as OK.
                    int qualityMaskStep = 1;
                    if (MIS_BASE.hashtable_QualityMesRead == null)
                    {
                        MIS_BASE.InitHashtable_MesServerCode();
                    }

                    if (MIS_BASE.hashtable_QualityMesRead.ContainsKey(opName))
                    {
                        qualityMaskStep = Convert.ToInt32(MIS_BASE.hashtable_QualityMesRead[opName]);
                    }

                    int ProcessCode = 0;
                    int BoltCode = 0;
                    int workStepProperty = 0;
                    bool isFinish = GetShaftWorkingStepIsWorked_WorkGroup(opName, engineTypeID, engineType, out ProcessCode, out BoltCode, out workStepProperty, out bool isHaveNg);

                    if (!isFinish)
                    {
                        // For example, a cached 2 with groups still open writes nothing. The web
                        // action FixAllow_Ng, which runs FixOK_Ng_Next, is what releases the next
                        // group in that case.
                        if (qualityMaskStep == 1)
                        {
                            SendInfomation("FixAllowGuid", Convert.ToString(ProcessCode) + "&" + Convert.ToString(BoltCode), opName);
                            MIS_BASE.Write_ProcessCode(opName, ProcessCode);
                            MIS_BASE.Write_BoltCode(opName, BoltCode);
                            MIS_BASE.Write_FixAllow(opName, true);
                            MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES允许手动拧紧！位置：" + ProcessCode.ToString() + "，套筒：" + BoltCode.ToString());
                        }
                    }
                    else
                    {
                        //没有拧紧NG，直接往后面走
                        if (!isHaveNg)
                        {
                            MIS_BASE.Write_ConfirmOkGo(opName, true);
                            MIS_BASE.Write_FalseGO(opName, false);

                            MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES所有拧紧任务完成！");
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// PLC工作第2步第一次允许拧紧，断电重启电批未拧紧时重新获取数据分配到未拧紧的通道的方法
        /// </summary>
        /// <param name="OpName"></param>
        private void WorkAgain(string OpName)
        {
            // Called by the web FixAllow action. It re-releases the group and socket the
            // controller still holds, updating the cache and the database before FixAllow goes up
            // again.
            try
            {
                // FixAllow is dropped first and raised again at the end, so the tag goes false
                // before it goes true. If either code read back is 0, it stays false.
                MIS_BASE.Write_FixAllow(OpName, false);

                int boltCode = 0;
                int ProcessCode = 0;

                MIS_BASE.Read_BoltCode(OpName, out boltCode);
                MIS_BASE.Read_ProcessCode(OpName, out ProcessCode);

                if (boltCode > 0 && ProcessCode > 0)
                {
                    // Unlike the other readers, this one does not create the hashtables first.
                    if (MIS_BASE.hashtable_WorkGroupIndex.ContainsKey(OpName))
                    {
                        MIS_BASE.hashtable_WorkGroupIndex[OpName] = ProcessCode;
                    }

                    MisDataFun.MesServer_ShaftPosition_FixAllow_Again(OpName, ProcessCode);
                    SendInfomation("FixAllowGuid", Convert.ToString(ProcessCode) + "&" + Convert.ToString(boltCode), OpName);

                    MIS_BASE.Write_FixAllow(OpName, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 拧紧NG重启后允许拧紧信号写回mes断继续拧紧
        /// </summary>
        /// <param name="OpName"></param>
        private void FixOK_Ng_Next(string OpName)
        {
            // Called by the web FixAllow_Ng action after an NG. It asks the database for the next
            // open group and releases it. If none is open, nothing is written.
            try
            {
                int engineTypeID;
                string engineType;
                string engineID;
                int palletCode;

                MIS_BASE.GetEngineTypeFromDB(OpName, out engineTypeID, out engineType, out engineID, out palletCode);

                int boltCode = 0;
                int ProcessCode = 0;
                int workStepProperty = 0;

                bool ShaftWorkingStepIsWorked = GetShaftWorkingStepIsWorked_WorkGroup(OpName, engineTypeID, engineType, out ProcessCode, out boltCode, out workStepProperty, out bool isHaveNg);

                if (!ShaftWorkingStepIsWorked)
                {
                    SendInfomation("FixAllowGuid", Convert.ToString(ProcessCode) + "&" + Convert.ToString(boltCode), OpName);
                    MIS_BASE.Write_ProcessCode(OpName, ProcessCode);
                    MIS_BASE.Write_BoltCode(OpName, boltCode);
                    MIS_BASE.Write_FixAllow(OpName, true);

                    MisDataFun.LogRecording_OP(OpName, "INFO", "MIS", "MES允许手动拧紧！位置：" + ProcessCode.ToString() + "，套筒：" + boltCode.ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        private void HeartBeatMES(object e)
        {
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);
                // Echoes the received heartbeat value into type 15.
                MIS_BASE.Write_TagValueByTagTypeID(15, opName, tagValue);
            }
            catch (Exception ex)
            {
            }
        }

        private void HeartBeatPLC(object e)
        {
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);
                // The value of type 14 must be numeric text. "True", for example, throws and is
                // discarded by the catch.
                int heart = Convert.ToInt32(MIS_BASE.Read_TagValueByTagTypeID(14, opName));
                string message = string.Concat("MES", '|', "HeartBeatPLC", '|', opName, '|', heart.ToString());
                SendMessage.AsyncSendMessage(message);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs the final save. On 1 it records material and work rows, uploads the quality data or
        /// a plain completion to the web service, writes the station result, then raises
        /// MesWorkFinish and MesReadOver. Any other value clears them and writes -99.
        /// </summary>
        private void MesRead(object e)
        {
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);

                if (tagValue == 1)
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MesRead", "PLC允许保存数据！");

                    // Type 21 supplies the station's quality result. It is used for the saved
                    // rows, the upload and the station result written back.
                    int qualityResult_Read = Convert.ToInt32(MIS_BASE.Read_TagValueByTagTypeID(21, opName));

                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int palletCode;
                    string orderForm;
                    MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineType, out engineID, out palletCode, out orderForm);

                    #region 保存数据
                    // The PDC lookup replaces the type values read from the controller before
                    // anything is saved.
                    MisDataFun.Moby_Select_PDC(engineID, out orderForm, out engineType, out engineTypeID);

                    MisDataFun.Material_Insert(opName, qualityResult_Read);

                    MisDataFun.WorkStartInsert(opName, qualityResult_Read);

                    DataTable qualityGroupParams = null;
                    string rt_code = null;
                    string rt_message = null;
                    MisDataFun.GetPartQualityGroupParams(opName, engineID, out qualityGroupParams);
                    // With quality parameters, the data-collect call uploads them together with
                    // completion. With none, only completion is sent. A null table throws here,
                    // and the catch ends the save with no flags written.
                    if (qualityGroupParams.Rows.Count > 0)
                    {
                        CallWebService.Call_dataCollectForSfcEx(opName, engineID, qualityGroupParams, qualityResult_Read, out rt_code, out rt_message);
                    }
                    else
                    {
                        CallWebService.Call_sfcComplete(opName, engineID, qualityResult_Read, out rt_code, out rt_message);
                    }

                    if (rt_code == "0")
                    {
                        // On success the controller gets the quality result read from type 21 as
                        // the station result.
                        MIS_BASE.Write_OpNameIsOk(opName, qualityResult_Read);
                    }
                    else if (rt_code == "13921")
                    {
                        // Code 13921 is not treated as a failure. The station result is written as
                        // 2 and the flow continues.
                        MIS_BASE.Write_OpNameIsOk(opName, 2);
                    }
                    else
                    {
                        string error = "出站失败：" + engineID + "，错误代码：" + rt_code + "，消息：" + rt_message;
                        MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", error);
                        // On any other code the method stops with MesWorkFinish and MesReadOver
                        // still down, so the part is not released.
                        return;
                    }

                    // An NG part at a station marked as a manual PC station stops before the
                    // finish flags. OpWorkFalseGoByWeb sets MesWorkFinish later, once FalseGo and
                    // MesRead are both true.
                    if (qualityResult_Read != 1 && MisDataFun.GetSpecialOpExist(opName, "人工PC工位"))
                    {
                        SendInfomation("showOpWorkFalseGoBox", "1", opName);
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", engineID + " 产品不合格 待人工确认后不合格放行！");
                        return;
                    }

                    // 最终保存完成
                    MIS_BASE.Write_MesWorkFinish(opName, true);

                    // MesWorkFinish is written before MesReadOver.
                    MIS_BASE.Write_MesReadOver(opName, true);
                    MisDataFun.LogRecording_OP(opName, "INFO", "MesRead", "MES保存数据完成！");

                    MisDataFun.LogRecording_OP(opName, "INFO", "MesRead", "MES工作完成！");

                    #endregion
                }
                else
                {
                    // The finish flags are cleared before the -99 station result is written.
                    MIS_BASE.Write_MesReadOver(opName, false);
                    MIS_BASE.Write_MesWorkFinish(opName, false);
                    MIS_BASE.Write_OpNameIsOk(opName, -99);
                    MisDataFun.LogRecording_OP(opName, "INFO", "MesRead", "PLC允许保存数据取消！");
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// PLC申请上线读取机型开始工作
        /// </summary>
        /// <param name="e"></param>
        private void PartLoad(object e)
        {
            // Handles a load request at the first station. It gets a new serial number from the
            // web service, looks up the pack order, records the product, refreshes the station
            // page, and writes the product tags for the controller. It then raises the MES-side
            // handover flag.
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int tagValue = Convert.ToInt32(tagEvent.TagValue);
                if (tagValue == 1)
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "申请上线！");
                    // Outside automatic online mode the request is only logged.
                    if (!MisDataFun.GetPartLoadIsAutoOnLineModel(opName))
                    {
                        return;
                    }

                    string barcode = null;
                    string rt_code = null;
                    string rt_message = null;
                    // The service hands out the next serial number. It becomes engineID and is
                    // written to the controller as the product ID.
                    CallWebService.Call_miReleaseSfcWithActivity(opName, out barcode, out rt_code, out rt_message);
                    string logNotice = $"申请条码完成：{barcode}，code：{rt_code}，message：{rt_message}";

                    MisDataFun.LogRecording_OP(opName, "INFO", "MOM", logNotice);
                    // A failed number request raises type 34 and shows the error on the page. The
                    // product tags and handover flag stay unchanged.
                    if (rt_code != "0")
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(34, opName, true);
                        string notice = $"【{opName}】{logNotice}";
                        SendMessage.AsyncSendMessage_Notice(opName, notice);
                        MisDataFun.LogRecording_OP(opName, "ERROR", "PackPartLoad", notice);
                    }
                    else
                    {
                        MIS_BASE.Write_TagValueByTagTypeID(34, opName, false);
                        string engineID = barcode;

                        int engineTypeID = 0;
                        string engineType = null;
                        string orderForm = null;
                        int isCheckOk = 0;
                        string checkMessage = null;
                        // The pack-order lookup supplies type ID, type and order form for the new
                        // serial number. Its check outputs are not examined here.
                        MisDataFun.GetEngineType_PackOrder(engineID, out engineTypeID, out engineType, out orderForm, out isCheckOk, out checkMessage);

                        int palletCode;
                        MIS_BASE.Read_PalletCode(opName, out palletCode);

                        // The same values are passed for both the line-side and the MES-side fields
                        // because this is the first station for the product.
                        MisDataFun.OpName_MIS_MOBY_Insert_FirstOpName(opName, engineTypeID, engineTypeID, engineType, engineType, engineID, engineID, palletCode, orderForm, orderForm);
                        // The process-list and process handovers run before the page is told to
                        // show the new product, process list and materials.
                        MisDataFun.MesServer_ProcessList_EngineTypeOver(opName);
                        MisDataFun.MesServer_Process_EngineTypeOver(opName);

                        SendMessage.ShowMoby_FirstOpName(opName);
                        SendMessage.ProcessList_FirstOpName(opName);
                        SendMessage.MaterialList_FirstOpName(opName);
                        string notice = "请扫描物料码！";
                        MisDataFun.LogRecording_OP(opName, "INFO", "PackPartLoad", notice);
                        SendMessageFun.AsyncSendMessage_Notice(opName, notice, "misServer");
                        MIS_BASE.Write_EngineTypeID_MES(opName, engineTypeID);
                        MIS_BASE.Write_EngineID_MES(opName, engineID);
                        MIS_BASE.Write_EngineType_MES(opName, engineType);
                        // The order number from the pack order goes into the order-form tag, and
                        // the serial number into the engine-ID tag.
                        MIS_BASE.Write_OrderForm_MES(opName, orderForm);

                        // The handover flag is written last, so all four product tags already hold
                        // the new values when it rises.
                        MIS_BASE.Write_EngineTypeGetOver_MES(opName, true);
                    }
                }
                else
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "申请上线取消！");
                    MIS_BASE.Write_EngineTypeGetOver_MES(opName, false);
                }
            }
            catch (Exception ex)
            {
                MyLog4Net.MyLogHelper.Error("PartLoad", ex.Message);
                // Errors are logged under a fixed source name instead of the station name.
                MisDataFun.LogRecording_OP("Function1051", "INFO", "PartLoad", ex.Message);
            }
        }

        private void MesReadOver(object e)
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Handles web-page actions. The value is "action|value", and the value itself may hold
        /// several parts joined by '&amp;'. Most actions write controller tags directly. A few
        /// re-enter the handlers above.
        /// </summary>
        private void WebSubmit(object e)
        {
            try
            {
                CustomeEvetnArgs tag = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tag.OpName);
                string signal = Convert.ToString(tag.TagValue);

                string engineId = "";

                string[] workContent_signal = signal.Split('|');
                // A value without '|', or with more than one, is dropped.
                if (workContent_signal.Length != 2) { return; }

                string workContent = workContent_signal[0];
                string tagValue = workContent_signal[1];
                string[] tagValueParts = tagValue.Split('&');
                int tagValuePartCount = tagValueParts.Length;

                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }

                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(opName))
                {
                    engineId = MIS_BASE.hashtable_EngineGetOver_EngineID[opName].ToString();
                }

                if (MIS_BASE.hashtable_OpNameRepair == null)
                {
                    MIS_BASE.InitHashtable_MesServerCode();
                }

                CustomeEvetnArgs tagEvent = new CustomeEvetnArgs();
                tagEvent.OpName = opName;
                tagEvent.TagValue = tagValue;

                switch (workContent)
                {
                    case "Barcode":
                        // A web scan must be a single part. For example, "A&B" is refused, while
                        // "A" goes through the same locked Barcode path as a hand scan.
                        if (tagValuePartCount > 1)
                        {
                            return;
                        }
                        fun_Barcode(tagEvent);
                        break;
                    case "ConfirmOkGo":
                        // ConfirmOkGo is pulsed for one second, with FalseGO cleared first.
                        // FalseGO and NgGO instead set FalseGO and leave it set.
                        MIS_BASE.Write_ConfirmOkGo(opName, true);
                        MIS_BASE.Write_FalseGO(opName, false);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_ConfirmOkGo(opName, false);
                        break;
                    case "FalseGO":
                        MIS_BASE.Write_FalseGO(opName, true);
                        MIS_BASE.Write_ConfirmOkGo(opName, false);
                        break;
                    case "NgGO":
                        MIS_BASE.Write_FalseGO(opName, true);
                        MIS_BASE.Write_ConfirmOkGo(opName, false);
                        break;
                    case "FixAllow":
                        WorkAgain(opName);
                        break;
                    case "FixAllow_Ng":
                        FixOK_Ng_Next(opName);
                        break;
                    case "RepairUplineMES":
                        MIS_BASE.Write_RepairUpline_MES(opName, true);
                        break;

                    //异常启用/正常恢复
                    case "Normal":
                        // Normal and UnNormal are written as an exclusive pair: one is 1 and the
                        // other 0.
                        MIS_BASE.Write_Normal(opName, 1);
                        MIS_BASE.Write_UnNormal(opName, 0);
                        break;
                    case "UnNormal":
                        MIS_BASE.Write_Normal(opName, 0);
                        MIS_BASE.Write_UnNormal(opName, 1);
                        break;

                    case "ResetDevice":
                        // ResetDevice is pulsed high for one second.
                        MIS_BASE.Write_ResetDevice(opName, true);
                        Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(opName, false);
                        break;
                    case "IsNeedRepaire":
                        // 1 marks the pallet for repair with pallet info 3. 0 lets the part go as
                        // finished. Other numbers do nothing, and non-numeric text throws into the
                        // catch.
                        if (Convert.ToInt32(tagValue) == 1)
                        {
                            MIS_BASE.Write_PalletInfo(opName, 3);
                            MIS_BASE.Write_UpdatePalletOK(opName, true);
                            IsNeedRepaire_OK(opName);
                        }
                        else if (Convert.ToInt32(tagValue) == 0)
                        {
                            //上线可放行 无需补焊
                            MIS_BASE.Write_MesWorkFinish(opName, true);
                        }

                        break;
                    case "PalletGO":
                        if (Convert.ToInt32(tagValue) == 1)
                        {
                            MIS_BASE.Write_MesWorkFinish(opName, true);
                        }
                        break;

                    case "ContinueMatch":
                        // The web value becomes the handover's tag value, so "1" repeats the
                        // handover and any other number cancels it.
                        fun_EngineTypeGetOverPLC(tagEvent);
                        break;
                    case "IniSingalToWeb":
                        InitializeSignalToWeb(opName);
                        break;
                    case "checkWorkOver":
                        break;
                    case "againPartLoad":
                        // The load request is repeated through type 35 only when a part is
                        // present. Otherwise the operator is told no part is detected.
                        MIS_BASE.Read_WorkStart(opName, out bool workStart);
                        if (workStart)
                        {
                            MIS_BASE.Write_TagValueByTagTypeID(35, opName, 1);

                            string noticeT = $"【{opName}】重新申请上线完成！";
                            SendMessage.AsyncSendMessage_Notice(opName, noticeT);
                        }
                        else
                        {
                            string notice = $"【{opName}】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opName, notice);
                        }

                        break;
                    case "skipWork":
                        MIS_BASE.Read_WorkStart(opName, out bool workStart1);
                        if (workStart1)
                        {
                            // With a part present, every handshake flag a normal cycle raises is
                            // set at once. These are handover, FixAllow, type 30, MesReadOver and
                            // MesWorkFinish. No check or upload is run.
                            MIS_BASE.Write_EngineTypeGetOver_MES(opName, true);
                            MIS_BASE.Write_FixAllow(opName, true);
                            MIS_BASE.Write_TagValueByTagTypeID(30, opName, 1);

                            MIS_BASE.Write_MesReadOver(opName, true);
                            MIS_BASE.Write_MesWorkFinish(opName, true);

                            string notice = $"【{opName}】跳过交互完成！";
                            SendMessage.AsyncSendMessage_Notice(opName, notice);
                        }
                        else
                        {
                            string notice = $"【{opName}】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opName, notice);
                        }

                        break;
                    case "twoWorkSkip":
                        EngineTypeGetOver_PLC_Work_Skip(opName);
                        break;
                    case "twoWork":
                        EngineTypeGetOver_PLC_Work_two(opName);
                        break;
                    case "OpWorkFalseGoByWeb":
                        bool falseGo = false;
                        bool mesRead = false;
                        MIS_BASE.Read_FalseGo(opName, ref falseGo);
                        MIS_BASE.Read_MesRead(opName, ref mesRead);

                        // Completes the wait that MesRead leaves for an NG part at a manual PC
                        // station. It acts only when both FalseGo and MesRead are true.
                        if (falseGo && mesRead)
                        {
                            MIS_BASE.Write_MesWorkFinish(opName, true);
                            MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "人工确认不合格放行成功！");
                        }
                        break;
                    case "UpLinModelQut":
                        // Type 27 is set true only for a value of 1. Any other number sets it
                        // false.
                        if (Convert.ToInt32(tagValue) == 1)
                        {
                            MIS_BASE.Write_TagValueByTagTypeID(27, opName, true);//允许进站信号
                        }
                        else
                        {
                            MIS_BASE.Write_TagValueByTagTypeID(27, opName, false);//允许进站信号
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
        /// 更新web端和矩阵端的状态值保持一致
        /// </summary>
        /// <param name="Opname"></param>
        private void InitializeSignalToWeb(string Opname)
        {
            // Resends the station's current state to a web page that asks for it. Each signal that
            // is currently up is sent. Tightening guidance is rebuilt from the database, and the
            // PLC status and alarms are sent at the end.
            int engineTypeID;
            string engineType;
            string engineID;
            int palletCode;

            MIS_BASE.GetEngineTypeFromDB(Opname, out engineTypeID, out engineType, out engineID, out palletCode);

            #region 以下是不需要写进基础标签的数据，每次请求到占用位宽比较大

            MIS_BASE.Read_FixAllow(Opname, out bool fixAllow);
            MIS_BASE.Read_FixOK(Opname, out bool fixOk);
            MIS_BASE.Read_FixOver(Opname, out bool fixOver);
            MIS_BASE.Read_WorkStart(Opname, out bool workStart);
            MIS_BASE.Read_PartLoad(Opname, out bool partLoad);
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out bool engineGetOver_PLC);
            MIS_BASE.Read_QualityData_Read_CF(Opname, out bool qualityData_Read_CF);

            MIS_BASE.Read_MesReadOver(Opname, out bool mesReadOver);
            MIS_BASE.Read_MaterialVerifyOver(Opname, out bool materialVerifyOver);
            MIS_BASE.Read_QualityMask(Opname, out int qualityMask);

            // FalseGo is read by reference, so it starts false and keeps that value if the read
            // sets nothing.
            bool falseGo = false;
            MIS_BASE.Read_FalseGo(Opname, ref falseGo);

            if (workStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(workStart)), Opname);
            }

            if (partLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(partLoad)), Opname);
            }

            if (engineGetOver_PLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(engineGetOver_PLC)), Opname);

                SendMessageFun.SendMessage("5123", "1111", Opname);

                // The next open group is looked up for display only. It drives the guidance sent
                // below.
                bool shaftWorkingStepIsWorked = GetShaftWorkingStepIsWorked_WorkGroup(Opname, engineTypeID, engineType, out int workStep, out int boltCode, out int workStepProperty, out _);
                if (fixAllow)
                {
                    // While FixAllow is up and groups remain, the open group is shown with result
                    // 0 and its socket guidance.
                    if (!shaftWorkingStepIsWorked)
                    {
                        SendMessageFun.SendInfomation("ShaftPosition", "1", Opname);
                        SendMessageFun.SendInfomation("ShowTimelyQuality_Tight", workStep.ToString() + "&" + 0, Opname);
                        SendMessageFun.SendInfomation("FixAllowGuid", Convert.ToString(workStep) + "&" + Convert.ToString(boltCode), Opname);
                    }
                }
                else
                {
                    // While FixAllow is down, the station may ask to show the group again.
                    // GetTagValue is called here for its reading and saving of the group's quality
                    // rows, and the page is sent a fixed result of 2 for that group.
                    if (MisDataFun.OP_Tight_isShowAgainWork(Opname))
                    {
                        SendMessageFun.SendInfomation("ShaftPosition", "1", Opname);

                        GetTagValue(Opname, engineTypeID, engineType, engineID, workStep, palletCode);
                        SendMessageFun.SendInfomation("ShowTimelyQuality_Tight", workStep.ToString() + "&" + 2, Opname);
                        SendMessageFun.SendInfomation("FixAllowGuid", Convert.ToString(workStep) + "&" + Convert.ToString(boltCode), Opname);
                    }
                }
            }

            if (fixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(fixAllow)), Opname);
            }

            if (qualityData_Read_CF)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(qualityData_Read_CF)), Opname);

                // The NG-release box is shown again only at manual PC stations while FalseGo is
                // up.
                if (falseGo && MisDataFun.GetSpecialOpExist(Opname, "人工PC工位")) SendInfomation("showOpWorkFalseGoBox", "1", Opname);
            }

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
                SendMessageFun.SendInfomation("QualityMask", Convert.ToString(Convert.ToInt32(qualityMask)), Opname);
            }

            #endregion

            // The PLC's communication state (type 63).
            string PlcStatus = MIS_BASE.Read_TagValueByTagTypeID(63, Opname);

            // Any text other than "true" or "1", in any case, reports the PLC as 0.
            if (PlcStatus.ToLower() != "true" && PlcStatus.ToLower() != "1")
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

            if (fixOk)
            {
                SendMessageFun.SendInfomation("FixOK", Convert.ToString(Convert.ToInt32(fixOk)), Opname);
            }

            if (fixOver)
            {
                SendMessageFun.SendInfomation("FixOver", Convert.ToString(Convert.ToInt32(fixOver)), Opname);
            }

            InitAlarm(Opname);
        }

        /// <summary>
        /// 发送当前工位告警消息
        /// </summary>
        /// <param name="Opname"></param>
        private void InitAlarm(string Opname)
        {
            // Sends each current alarm of the station as its key and message text.
            Hashtable alarms = null;
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, out alarms);

            foreach (DictionaryEntry item in alarms)
            {
                string alarmMsgKey = item.Key.ToString();
                string alarmMsgMsg = item.Value.ToString();
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(alarmMsgKey, alarmMsgMsg);
            }
        }

        /// <summary>
        /// PLC工件到位信号
        /// </summary>
        /// <param name="e"></param>
        private void WorkStart(object e)
        {
            // "1" means a part arrived: it is logged and the tray start is recorded. Any other
            // text means the part left, and the station's handshake and product tags are reset for
            // the next part. FunWork has already turned "true" and "false" into "1" and "0".
            try
            {
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                string tagValue = tagEvent.TagValue.ToString();
                if (tagValue == "1")
                {
                    string notice = "工件到位！";
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", notice);
                    MisDataFun.MOBY_TrayStart_Update(opName);
                }
                else
                {
                    string notice = "工件离开！";
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", notice);
                    // The reset clears, in order, the handover, finish and release flags. It then
                    // clears FixAllow along with the group and socket codes, then MesReadOver.
                    // After that it blanks the MES-side product tags and zeroes types 77, 88 and
                    // 67.
                    MIS_BASE.Write_EngineTypeGetOver_MES(opName, false);
                    MIS_BASE.Write_MesWorkFinish(opName, false);

                    MIS_BASE.Write_FalseGO(opName, false);
                    MIS_BASE.Write_ConfirmOkGo(opName, false);

                    MIS_BASE.Write_FixAllow(opName, false);
                    MIS_BASE.Write_ProcessCode(opName, 0);
                    MIS_BASE.Write_BoltCode(opName, 0);

                    MIS_BASE.Write_MesReadOver(opName, false);

                    MIS_BASE.Write_EngineTypeID_MES(opName, 0);
                    MIS_BASE.Write_EngineID_MES(opName, "");
                    MIS_BASE.Write_EngineType_MES(opName, "");
                    MIS_BASE.Write_OrderForm_MES(opName, "");

                    MIS_BASE.Write_TagValueByTagTypeID(77, opName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(88, opName, 0);
                    MIS_BASE.Write_TagValueByTagTypeID(67, opName, 0);

                    MIS_BASE.Write_NotAllowWork(opName, false);

                    // The material box on the station page is cleared with empty values, and the
                    // error type is reset last.
                    SendMessageFun.AsyncSendMessage_Materials_BarCode_Box(opName, 0, "", "", "");

                    MIS_BASE.Write_MesErrorType(opName, 0);
                }
            }
            catch (Exception e1)
            {
                MisDataFun.LogRecording_OP("Function1051", "INFO", "WorkStart", e1.Message);
            }
        }
    }
}
