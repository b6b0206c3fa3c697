namespace MisDataFunction
{
    using DataLinkMesWork;
    using DeviceDriver_BasicData;
    using MesServerWork;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Routes controller tag events to the station handlers and keeps per-station flags that gate
    /// when a record may be saved.
    /// </summary>
    public class Function : MIS_BASE
    {
        /// <summary>
        /// Any value other than "1" clears tag type 15, so an empty or unexpected heartbeat value
        /// also writes false.
        /// </summary>
        private static void Heartbeat(string opName, string tagValue)
        {
            if (tagValue == "1")
            {
                MIS_BASE.Write_TagTypeID(15, opName, true);
            }
            else
            {
                MIS_BASE.Write_TagTypeID(15, opName, false);
            }
        }

        /// <summary>
        /// Builds a fresh table keyed by TagID for one station. The lock means concurrent reads of
        /// the group data build their tables one at a time.
        /// </summary>
        public static Hashtable ReadPLC_Sync_DataList_MesRead(string opName)
        {
            Hashtable hashtable;
            lock (lockerReadPLC_Sync_DataList_MesRead1)
            {
                hashtable = new Hashtable();
                List<TagIDTagFormat> list = DtWebApi.OpcDemo.ReadPLC_GroupData(opName);
                foreach (TagIDTagFormat format in list)
                {
                    // Hashtable.Add throws on a repeated key, so the group data must not hold the
                    // same TagID twice.
                    int key = Convert.ToInt32(format.TagID);
                    TagFormat tF = format.TF;
                    // Each entry starts with isGoodBad 0xc0. GetQualityData_GoodBad_Values
                    // overwrites it only for tag properties 2 and 6.
                    QualityDataType type = new QualityDataType
                    {
                        tagID = tF.TagID,
                        tagTypeID = tF.TagTypeID,
                        opName = opName,
                        isGoodBad = 0xc0
                    };
                    // A quality or order value that does not parse is stored as 0 rather than
                    // failing the read.
                    int result = 0;
                    int.TryParse(tF.TagQuality, out result);
                    type.tagQuality = result;
                    type.tagValueType = tF.TagTypeCodeID;
                    int orderBy = 0;
                    int.TryParse(tF.TagOrderBy, out orderBy);
                    type.tagOrderBy = orderBy;
                    int itemOrderBy = 0;
                    int.TryParse(tF.TagItemOrderBy, out itemOrderBy);
                    type.tagItemOrderBy = itemOrderBy;
                    type.tagProperty = tF.TagProperty;
                    type.tagValue = tF.TagValue;
                    hashtable.Add(key, type);
                }
            }
            return hashtable;
        }

        /// <summary>
        /// A value of "0" only clears tag type 20. Any other value must convert to an int, or the
        /// conversion throws.
        /// </summary>
        private static void MesRead(string opName, string tagValue, int tagid)
        {
            if (tagValue == "0")
            {
                MIS_BASE.Write_TagTypeID(20, opName, false);
            }
            else
            {
                SaveQualityData(opName, Convert.ToInt32(tagValue), tagid);
            }
        }

        /// <summary>
        /// Tag type 20 is written true on both the success and the exception path, so the
        /// controller sees completion even when saving fails.
        /// </summary>
        private static void SaveQualityData(string opName, int tagValue, int tagID)
        {
            try
            {
                int indexID;
                int qualityMark = 0;
                int productID = 0;
                string productNo = "";
                string payLoad = "";
                string outText1 = "";
                string outText2 = "";
                string mainProductNo = "";
                DataTable baseDataTable = bizFacade.BaseDataSystemMES.BuildDataTables_WWW();
                Hashtable hashtable = ReadPLC_Sync_DataList_MesRead(opName);
                hashtable = GetQualityData_GoodBad_Values(hashtable);
                int outCount1 = 0;
                int outCount2 = 0;
                int outCount3 = 0;
                int outCount4 = 0;
                int outCount5 = 0;
                bizFacade.BaseDataSystemMES.GetQualityDataTable_B5A(hashtable, opName, BasicDataTagValue, BasicDataTagValueUpDown, ref baseDataTable, ref qualityMark, ref productID, ref productNo, ref payLoad, ref mainProductNo, ref outText1, ref outText2, hashtable_EngineTypeID, ref outCount1, ref outCount2, ref outCount3, ref outCount4, ref outCount5);
                // The index and detail rows are written only when the station's save-data setting
                // is nonzero. The flag write after this runs either way.
                if (Convert.ToInt32(MIS_BASE.hashtable_tagTable_OpName_SaveData[opName]) != 0)
                {
                    DateTime now = DateTime.Now;
                    // The index insert returns the id that links the detail rows inserted next, so
                    // the two calls must stay in this order.
                    bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_B5A_IndexInsert(productNo, tagID, payLoad, productID, opName, qualityMark, mainProductNo, out indexID);
                    bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_B5A_Insert(indexID, productID, productNo, opName, baseDataTable);
                }
                MIS_BASE.Write_TagTypeID(20, opName, true);
            }
            catch (Exception)
            {
                MIS_BASE.Write_TagTypeID(20, opName, true);
            }
        }

        /// <summary>
        /// This runs the same read and evaluation as SaveQualityData but writes only the index row.
        /// Tag type 20 is written here only when an exception occurs.
        /// </summary>
        public static void SaveQualityData_Mes(string opName, int tagID)
        {
            try
            {
                int id;
                int qualityMark = 0;
                int productID = 0;
                string productNo = "";
                string payLoad = "";
                string outText1 = "";
                string outText2 = "";
                string mainProductNo = "";
                DataTable baseDataTable = bizFacade.BaseDataSystemMES.BuildDataTables_WWW();
                Hashtable hashtable = ReadPLC_Sync_DataList_MesRead(opName);
                hashtable = GetQualityData_GoodBad_Values(hashtable);
                int outCount1 = 0;
                int outCount2 = 0;
                int outCount3 = 0;
                int outCount4 = 0;
                int outCount5 = 0;
                bizFacade.BaseDataSystemMES.GetQualityDataTable_B5A(hashtable, opName, BasicDataTagValue, BasicDataTagValueUpDown, ref baseDataTable, ref qualityMark, ref productID, ref productNo, ref payLoad, ref mainProductNo, ref outText1, ref outText2, hashtable_EngineTypeID, ref outCount1, ref outCount2, ref outCount3, ref outCount4, ref outCount5);
                if (Convert.ToInt32(MIS_BASE.hashtable_tagTable_OpName_SaveData[opName]) != 0)
                {
                    DateTime now = DateTime.Now;
                    bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_B5A_IndexInsert(productNo, tagID, payLoad, productID, opName, qualityMark, mainProductNo, out id);
                }
            }
            catch (Exception)
            {
                MIS_BASE.Write_TagTypeID(20, opName, true);
            }
        }

        /// <summary>
        /// Returns a copy where properties 2 and 6 get isGoodBad from a judgement array, and
        /// boolean tags (type 11) become "0" or "1". On any exception it returns the input
        /// unchanged.
        /// </summary>
        public static Hashtable GetQualityData_GoodBad_Values(Hashtable valuList)
        {
            try
            {
                // Entries are modified and re-stored in the clone, so the caller's table keeps its
                // keys untouched.
                Hashtable hashtable = (Hashtable) valuList.Clone();
                // With 0x80 slots, tagOrderBy must be 1 to 128. An entry outside that range
                // throws, and the outer catch then returns the unmodified input.
                int[] goodBadArray = new int[0x80];
                foreach (DictionaryEntry entry in valuList)
                {
                    int key = Convert.ToInt32(entry.Key);
                    QualityDataType type = (QualityDataType) entry.Value;
                    if (type.tagProperty == 1)
                    {
                        if (type.tagTypeID == 0x200b)
                        {
                            // A tag of type 0x200b supplies the whole judgement array at once. Its
                            // value must be an int[], and the loop stops there, so entries
                            // enumerated later are not added.
                            goodBadArray = (int[]) type.tagValue;
                            break;
                        }
                        goodBadArray[type.tagOrderBy - 1] = Convert.ToInt32(type.tagValue);
                    }
                    else if (type.tagProperty == 8)
                    {
                        if (type.tagTypeID == 0x200b)
                        {
                            goodBadArray = (int[]) type.tagValue;
                            break;
                        }
                        goodBadArray[type.tagOrderBy - 1] = Convert.ToInt32(type.tagValue);
                    }
                    else if (type.tagProperty == 7)
                    {
                        goodBadArray[type.tagOrderBy - 1] = Convert.ToInt32(type.tagValue);
                    }
                }
                foreach (DictionaryEntry itemEntry in valuList)
                {
                    int itemKey = Convert.ToInt32(itemEntry.Key);
                    QualityDataType itemType = (QualityDataType) itemEntry.Value;
                    if (itemType.tagTypeID == 11)
                    {
                        // Only the exact text "False" maps to "0". Any other value, including an
                        // empty one, maps to "1".
                        if (itemType.tagValue.ToString() == "False")
                        {
                            itemType.tagValue = "0";
                        }
                        else
                        {
                            itemType.tagValue = "1";
                        }
                        hashtable[itemKey] = itemType;
                    }
                    if ((itemType.tagProperty == 2) || (itemType.tagProperty == 6))
                    {
                        // The inner catch skips one item whose order index falls outside the
                        // judgement array and leaves its isGoodBad unchanged, so the remaining
                        // items are still processed.
                        try
                        {
                            if (goodBadArray != null)
                            {
                                itemType.isGoodBad = Convert.ToInt32(goodBadArray[itemType.tagOrderBy - 1]);
                                hashtable[itemKey] = itemType;
                            }
                            else
                            {
                                itemType.isGoodBad = 0;
                                hashtable[itemKey] = itemType;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return hashtable;
            }
            catch
            {
                return valuList;
            }
        }

        public static void IsEngTypeGetOver_Write(string OpName, bool value)
        {
            if (EngTypeGetOver.ContainsKey(OpName))
            {
                EngTypeGetOver[OpName] = value;
            }
            else
            {
                EngTypeGetOver.Add(OpName, value);
            }
        }

        /// <summary>
        /// A station with no entry counts as ready (true), so the first save after startup is not
        /// blocked.
        /// </summary>
        public static bool IsEngTypeGetOver_Read(string OpName)
        {
            if (EngTypeGetOver.ContainsKey(OpName))
            {
                return Convert.ToBoolean(EngTypeGetOver[OpName]);
            }
            return true;
        }

        public static void EngineData_Hash_Write(string OpName, object value)
        {
            if (EngineData_Hash.ContainsKey(OpName))
            {
                EngineData_Hash[OpName] = value;
            }
            else
            {
                EngineData_Hash.Add(OpName, value);
            }
        }

        /// <summary>
        /// Returns null for a station whose engine data was never read. Casting that to EngineData
        /// in SaveProductLeaveData_AutoWorkStation throws, and that method's catch ends the save.
        /// </summary>
        public static object EngineData_Hash_Read(string OpName)
        {
            if (EngineData_Hash.ContainsKey(OpName))
            {
                return EngineData_Hash[OpName];
            }
            return null;
        }

        private DataTable ChangeQualificationMark(DataTable dt)
        {
            DataTable table = dt.Copy();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string str = dt.Rows[i]["变量排序"].ToString();
                if (str == "0")
                {
                }
            }
            return table;
        }

        /// <summary>
        /// This entry point takes an object so it can serve as a callback. Every exception is
        /// swallowed, so a failing handler never stops the caller.
        /// </summary>
        public static void MIS_Funtion(object e)
        {
            try
            {
                int tagType;
                string opName;
                int tagKey;
                CustomeEvetnArgs args = (CustomeEvetnArgs) e;
                if (args.TagValue == null)
                {
                    return;
                }
                tagType = Convert.ToInt32(args.TagType);
                opName = args.OpName.ToString();
                tagKey = Convert.ToInt32(args.TagKey);
                int valueType = Convert.ToInt32(args.TagValueType);
                string tagValue;
                // For value type 11 the value is converted to int first, so a boolean arrives as
                // "1" or "0" instead of "True" or "False".
                if (valueType == 11)
                {
                    tagValue = Convert.ToInt32(args.TagValue).ToString();
                }
                else
                {
                    tagValue = args.TagValue.ToString();
                }
                switch (tagType)
                {
                    case 2:
                        WorkStart(opName, tagValue);
                        return;

                    case 8:
                        // Tag types 8 and 0x33 save a result only for stations flagged "1" in the
                        // computer table: 8 as FAIL (mark 2) and 0x33 as PASS (mark 1).
                        if (hashtableOpName_IsHaveComputer[opName].ToString() == "1")
                        {
                            SaveProductLeaveData(opName, 2);
                        }
                        return;

                    case 14:
                        Heartbeat(opName, tagValue);
                        return;

                    case 0x13:
                        MesRead(opName, tagValue, tagKey);
                        return;

                    case 0x33:
                        if (hashtableOpName_IsHaveComputer[opName].ToString() == "1")
                        {
                            SaveProductLeaveData(opName, 1);
                        }
                        return;

                    // Engine id and pallet are read from tags "10" and "80" when this tag reads
                    // "1". The ready flag is set just after they are stored, so the next leave
                    // save for the station can go ahead with this product's data.
                    case 0x2c:
                        if (tagValue == "1")
                        {
                            EngineData data = new EngineData(DtWebApi.ReadWritePLC.ReadPLC("10", opName).ToString(), Convert.ToInt32(DtWebApi.ReadWritePLC.ReadPLC("80", opName)));
                            EngineData_Hash_Write(opName, data);
                            IsEngTypeGetOver_Write(opName, true);
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// "0" ends a cycle: it clears the listed flags, saves an automatic-station result, and
        /// marks the station stopped. Any other value records the arrival time and marks the
        /// station started.
        /// </summary>
        private static void WorkStart(string opName, string tagValue)
        {
            try
            {
                if (tagValue == "0")
                {
                    MIS_BASE.Write_TagTypeID(5, opName, false);
                    MIS_BASE.Write_TagTypeID(0x42, opName, false);
                    MIS_BASE.Write_TagTypeID(0x33, opName, false);
                    MIS_BASE.Write_TagTypeID(8, opName, false);
                    MIS_BASE.Write_TagTypeID(7, opName, false);
                    MIS_BASE.Write_TagTypeID(20, opName, false);
                    string str = hashtableOpName_IsHaveComputer[opName].ToString();
                    if (Convert.ToInt32(str) == 0)
                    {
                        // Stations flagged 0 save here, taking pass/fail from tag "21". Other
                        // stations save through tag types 8 and 0x33 instead.
                        if (IsEngTypeGetOver_Read(opName))
                        {
                            SaveProductLeaveData_AutoWorkStation(opName, Convert.ToInt32(DtWebApi.ReadWritePLC.ReadPLC("21", opName)));
                        }
                    }
                    // The station is marked stopped only after the save, because the save writes a
                    // record only while this value is still 1.
                    m_WorkStart_OpName[opName] = 0;
                    SendActuallyCount(opName, 0);
                }
                else
                {
                    m_WorkStart_OpName_Time[opName] = DateTime.Now;
                    m_WorkStart_OpName[opName] = 1;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The ready flag is cleared before the insert, so a repeated leave signal saves nothing
        /// until tag type 0x2c reads "1" again.
        /// </summary>
        private static void SaveProductLeaveData(string opName, int QualityMark)
        {
            try
            {
                if (!IsEngTypeGetOver_Read(opName))
                {
                    return;
                }
                IsEngTypeGetOver_Write(opName, false);
                int productID = 0;
                string productNo = "";
                string result;
                // Any mark other than 1 is stored as FAIL.
                if (QualityMark == 1)
                {
                    result = "PASS";
                }
                else
                {
                    result = "FAIL";
                }
                int opType = Convert.ToInt32(hashtableOpName_OpType[opName]);
                // Throws if the station never started, since the stored time would be missing. The
                // catch then leaves the ready flag already cleared.
                DateTime time = (DateTime) m_WorkStart_OpName_Time[opName];
                DateTime now = DateTime.Now;
                // Seconds on station, rounded. For example, a start at 10:00:00 and a leave at
                // 10:01:30.4 gives 90.
                int target = Convert.ToInt32(now.Subtract(time).TotalSeconds);
                productNo = hashtableOpName_LineType[opName].ToString();
                if (Convert.ToInt32(m_WorkStart_OpName[opName]) == 1)
                {
                    WorkStartInsert(opName, time, now, target, Convert.ToInt32(hashtableOpName_TargetTime[opName]), productNo, result, opType);
                }
                SendActuallyCount(opName, 0);
            }
            catch (Exception ex)
            {
                MisDataFunDll.MisDataFun.LogRecording_OP(opName, "ERROR", "SaveProductLeaveData", ex.Message);
            }
        }

        private static void SaveProductLeaveData_AutoWorkStation(string opName, int QualityMark)
        {
            try
            {
                if (!IsEngTypeGetOver_Read(opName))
                {
                    return;
                }
                IsEngTypeGetOver_Write(opName, false);
                int productID = 0;
                string productNo = "";
                string result;
                if (QualityMark == 1)
                {
                    result = "PASS";
                }
                else
                {
                    result = "FAIL";
                }
                int opType = Convert.ToInt32(hashtableOpName_OpType[opName]);
                DateTime time = (DateTime) m_WorkStart_OpName_Time[opName];
                DateTime now = DateTime.Now;
                int target = Convert.ToInt32(now.Subtract(time).TotalSeconds);
                productNo = hashtableOpName_LineType[opName].ToString();
                if (Convert.ToInt32(m_WorkStart_OpName[opName]) == 1)
                {
                    EngineData data = (EngineData) EngineData_Hash_Read(opName);
                    WorkStartInsert_AutoWorkStation(opName, data.EngineID, data.Pallet, time, now, target, Convert.ToInt32(hashtableOpName_TargetTime[opName]), productNo, result, opType);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The stored procedure receives the arguments by the Chinese parameter names, in the order
        /// listed.
        /// </summary>
        public static void WorkStartInsert(string opName, DateTime arrivedTime, DateTime leavedTime, int TimeDiff, int Target, string lineType, string isPass, int OpNameUpDownType)
        {
            string sproc = "测量数据发动机在线状态_增加数据";
            SqlParameter[] parameterValues = new SqlParameter[] { new SqlParameter("@工位号", opName), new SqlParameter("@到达时间", arrivedTime), new SqlParameter("@离开时间", leavedTime), new SqlParameter("@在线时间", TimeDiff), new SqlParameter("@目标时间", Target), new SqlParameter("@线体类型", lineType), new SqlParameter("@是否合格", isPass), new SqlParameter("@工位上下线类型", OpNameUpDownType) };
            DataAccess.ExecuteStoredProcedure(sproc, ref parameterValues);
        }

        public static void WorkStartInsert_AutoWorkStation(string opName, string EngineID, int Pallet, DateTime arrivedTime, DateTime leavedTime, int TimeDiff, int Target, string lineType, string isPass, int OpNameUpDownType)
        {
            string sproc = "测量数据发动机在线状态_增加数据_自动工位";
            SqlParameter[] parameterValues = new SqlParameter[] { new SqlParameter("@工位号", opName), new SqlParameter("@发动机号", EngineID), new SqlParameter("@托盘编号", Pallet), new SqlParameter("@到达时间", arrivedTime), new SqlParameter("@离开时间", leavedTime), new SqlParameter("@在线时间", TimeDiff), new SqlParameter("@目标时间", Target), new SqlParameter("@线体类型", lineType), new SqlParameter("@是否合格", isPass), new SqlParameter("@工位上下线类型", OpNameUpDownType) };
            DataAccess.ExecuteStoredProcedure(sproc, ref parameterValues);
        }

        /// <summary>
        /// Only a tagValue of 0 sends anything. The message has the form
        /// "MES|ActuallyCount|&lt;station&gt;|&lt;first&gt;&amp;&lt;second&gt;", for example
        /// "MES|ActuallyCount|OP10|12&amp;3".
        /// </summary>
        private static void SendActuallyCount(string OpName, int tagValue)
        {
            if (tagValue == 0)
            {
                try
                {
                    int firstCount = 0;
                    int secondCount = 0;
                    bizFacade.BaseDataSystemMES.OpNameCount_New(OpName, out firstCount, out secondCount);
                    string message = "MES|ActuallyCount|" + OpName + "|" + firstCount + "&" + secondCount;
                    asyncSendMessage(message);
                }
                catch (Exception)
                {
                }
            }
        }
        private static object lockerReadPLC_Sync_DataList_MesRead1 = new object();
        /// <summary>
        /// These station tables are plain Hashtables with no lock of their own.
        /// </summary>
        private static Hashtable EngTypeGetOver = new Hashtable();
        private static Hashtable EngineData_Hash = new Hashtable();
    }

    /// <summary>
    /// The engine id and pallet number read at tag type 0x2c and kept per station until the
    /// automatic-station save uses them.
    /// </summary>
    internal struct EngineData
    {
        public string EngineID;
        public int Pallet;

        public EngineData(string engineID, int pallet)
        {
            EngineID = engineID;
            Pallet = pallet;
        }
    }

}
