/*
 * Handles PLC tag-change events for production stations and turns them into MES actions:
 * MIS_Funtion reads the event's tag type and routes it to a heartbeat echo, work start or stop, a
 * quality-data read, or a save when a product leaves. For quality data,
 * ReadPLC_Sync_DataList_MesRead turns a station's tag group into QualityDataType entries keyed by
 * tag id. GetQualityData_GoodBad_Values then sets each measured value's good/bad mark, and the
 * business facade builds and inserts the rows. Two per-station hashtables in this class,
 * EngTypeGetOver and EngineData_Hash, are shared between the events. They work with MIS_BASE's
 * start flag and start time, so a leave save needs EngineTypeGetOverPLC "1" and WorkStart "1" to
 * come before it.
 */
namespace MisDataFunction
{
    using DataLinkMesWork;
    using DeviceDriver_BasicData;
    using MesServerWork;
    using MisDataFunDll;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Uses the station lookup tables, tag writers and facade inherited from MIS_BASE. All members
    /// are static, so each station's state is kept in hashtables keyed by station name.
    /// </summary>
    public class Function : MIS_BASE
    {
        /// <summary>
        /// Any value other than "1" clears HeartBeatMIS, so an empty or unexpected heartbeat value
        /// also writes false.
        /// </summary>
        private static void Heartbeat(string opName, string tagValue)
        {
            if (tagValue == "1")
            {
                MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.HeartBeatMIS, opName, true);
            }
            else
            {
                MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.HeartBeatMIS, opName, false);
            }
        }

        /// <summary>
        /// Builds one QualityDataType per tag in the station's PLC group, keyed by the tag id as an
        /// int. isGoodBad starts as 0xc0 and keeps that value unless GetQualityData_GoodBad_Values
        /// replaces it.
        /// </summary>
        public static Hashtable ReadPLC_Sync_DataList_MesRead(string opName)
        {
            Hashtable hashtable;
            // Both SaveQualityData variants call this, and the lock keeps their group reads from
            // running at the same time.
            lock (lockerReadPLC_Sync_DataList_MesRead)
            {
                hashtable = new Hashtable();
                List<TagIDTagFormat> list = DtWebApi.OpcDemo.ReadPLC_GroupData(opName);
                foreach (TagIDTagFormat tag in list)
                {
                    // A non-numeric tag id throws here. A repeated id throws at Add below. In
                    // either case the exception reaches the caller's catch.
                    int key = Convert.ToInt32(tag.TagID);
                    TagFormat tagFormat = tag.TF;
                    QualityDataType data = new QualityDataType
                    {
                        tagID = tagFormat.TagID,
                        tagTypeID = tagFormat.TagTypeID,
                        opName = opName,
                        isGoodBad = 0xc0
                    };
                    int quality = 0;
                    // TryParse leaves 0 when the text is not a number. A tagOrderBy of 0 later
                    // indexes slot -1 in GetQualityData_GoodBad_Values.
                    int.TryParse(tagFormat.TagQuality, out quality);
                    data.tagQuality = quality;
                    data.tagValueType = tagFormat.TagTypeCodeID;
                    int orderBy = 0;
                    int.TryParse(tagFormat.TagOrderBy, out orderBy);
                    data.tagOrderBy = orderBy;
                    int itemOrderBy = 0;
                    int.TryParse(tagFormat.TagItemOrderBy, out itemOrderBy);
                    data.tagItemOrderBy = itemOrderBy;
                    data.tagProperty = tagFormat.TagProperty;
                    data.tagValue = tagFormat.TagValue;
                    hashtable.Add(key, data);
                }
            }
            return hashtable;
        }

        /// <summary>
        /// A value of "0" only clears MesReadOver. Any other value must convert to an int, or the
        /// conversion throws.
        /// </summary>
        private static void MesRead(string opName, string tagValue, int tagid)
        {
            if (tagValue == "0")
            {
                MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.MesReadOver, opName, false);
            }
            else
            {
                // tagid is the event's TagKey, and SaveQualityData passes it on as the tag id of
                // the index row.
                SaveQualityData(opName, Convert.ToInt32(tagValue), tagid);
            }
        }

        /// <summary>
        /// MesReadOver is written true on both the success and the exception path, so the
        /// controller sees completion even when saving fails.
        /// </summary>
        private static void SaveQualityData(string opName, int tagValue, int tagID)
        {
            try
            {
                int indexID;
                int qualityMark = 0;
                int engineTypeID = 0;
                string engineID = "";
                string engineType = "";
                string orderForm = "";
                string engineTypeKey = "";
                string partPalletCode = "";
                // Starts as an empty table. GetQualityDataTable_B5A fills it through its ref
                // parameter, together with the mark, engine and pallet outputs.
                DataTable baseDataTable = bizFacade.BaseDataSystemMES.BuildDataTables_WWW();
                Hashtable hashtable = ReadPLC_Sync_DataList_MesRead(opName);
                // Runs after the raw read so that isGoodBad is set before the facade builds its
                // rows.
                hashtable = GetQualityData_GoodBad_Values(hashtable);
                int rowCount = 0;
                int goodCount = 0;
                int badCount = 0;
                int noneCount = 0;
                int skipCount = 0;
                bizFacade.BaseDataSystemMES.GetQualityDataTable_B5A(hashtable, opName, BasicDataTagValue, BasicDataTagValueUpDown, ref baseDataTable, ref qualityMark, ref engineTypeID, ref engineID, ref engineType, ref partPalletCode, ref orderForm, ref engineTypeKey, hashtable_EngineTypeID, ref rowCount, ref goodCount, ref badCount, ref noneCount, ref skipCount);
                // A station missing from the save table gives null, and Convert.ToInt32(null) is
                // 0, so nothing is inserted and only the completion flag is written.
                if (Convert.ToInt32(MIS_BASE.hashtable_tagTable_OpName_SaveData[opName]) != 0)
                {
                    // The index row is inserted first because its returned indexID links the
                    // detail rows inserted on the next line.
                    bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_B5A_IndexInsert(engineID, tagID, engineType, engineTypeID, opName, qualityMark, partPalletCode, out indexID);
                    bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_B5A_Insert(indexID, engineTypeID, engineID, opName, baseDataTable);
                }
                MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.MesReadOver, opName, true);
            }
            catch (Exception)
            {
                MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.MesReadOver, opName, true);
            }
        }

        /// <summary>
        /// This runs the same read and evaluation as SaveQualityData but writes only the index row.
        /// MesReadOver is written here only when an exception occurs.
        /// </summary>
        public static void SaveQualityData_Mes(string opName, int tagID)
        {
            try
            {
                int indexID;
                int qualityMark = 0;
                int engineTypeID = 0;
                string engineID = "";
                string engineType = "";
                string orderForm = "";
                string engineTypeKey = "";
                string partPalletCode = "";
                DataTable baseDataTable = bizFacade.BaseDataSystemMES.BuildDataTables_WWW();
                Hashtable hashtable = ReadPLC_Sync_DataList_MesRead(opName);
                hashtable = GetQualityData_GoodBad_Values(hashtable);
                int rowCount = 0;
                int goodCount = 0;
                int badCount = 0;
                int noneCount = 0;
                int skipCount = 0;
                bizFacade.BaseDataSystemMES.GetQualityDataTable_B5A(hashtable, opName, BasicDataTagValue, BasicDataTagValueUpDown, ref baseDataTable, ref qualityMark, ref engineTypeID, ref engineID, ref engineType, ref partPalletCode, ref orderForm, ref engineTypeKey, hashtable_EngineTypeID, ref rowCount, ref goodCount, ref badCount, ref noneCount, ref skipCount);
                // Uses the same save-enabled rule as SaveQualityData, where an absent station
                // counts as 0.
                if (Convert.ToInt32(MIS_BASE.hashtable_tagTable_OpName_SaveData[opName]) != 0)
                {
                    // Only the index row is written, and indexID is not used after this call.
                    bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_B5A_IndexInsert(engineID, tagID, engineType, engineTypeID, opName, qualityMark, partPalletCode, out indexID);
                }
            }
            catch (Exception)
            {
                MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.MesReadOver, opName, true);
            }
        }

        /// <summary>
        /// Works in two passes. The first collects good/bad values into an array indexed by
        /// tagOrderBy - 1 from tags with property 1, 8 or 7. The second normalises boolean tags and
        /// copies the matching slot into isGoodBad for tags with property 2 or 6. Changed entries
        /// are stored in the clone, and that clone is returned.
        /// </summary>
        public static Hashtable GetQualityData_GoodBad_Values(Hashtable valueList)
        {
            try
            {
                // The clone receives every write-back below, so valueList keeps its own entries.
                // The catch at the end returns valueList when the first pass throws.
                Hashtable hashtable = (Hashtable) valueList.Clone();
                // There are 128 slots. For example, a good/bad tag with tagOrderBy 5 fills slot 4,
                // and a measured value with tagOrderBy 5 reads it back.
                int[] goodBadArray = new int[0x80];
                foreach (DictionaryEntry entry in valueList)
                {
                    int key = Convert.ToInt32(entry.Key);
                    QualityDataType data = (QualityDataType) entry.Value;
                    if (data.tagProperty == 1)
                    {
                        if (data.tagTypeID == 0x200b)
                        {
                            // A 0x200b tag holds the whole array. It replaces any slots already
                            // filled, and break ends the pass. Because Hashtable enumeration order
                            // is not defined, which single values were written before this point
                            // can vary.
                            goodBadArray = (int[]) data.tagValue;
                            break;
                        }
                        goodBadArray[data.tagOrderBy - 1] = Convert.ToInt32(data.tagValue);
                    }
                    else if (data.tagProperty == 8)
                    {
                        if (data.tagTypeID == 0x200b)
                        {
                            goodBadArray = (int[]) data.tagValue;
                            break;
                        }
                        goodBadArray[data.tagOrderBy - 1] = Convert.ToInt32(data.tagValue);
                    }
                    else if (data.tagProperty == 7)
                    {
                        // Property 7 tags always give a single value and are never read as a whole
                        // array.
                        goodBadArray[data.tagOrderBy - 1] = Convert.ToInt32(data.tagValue);
                    }
                }
                foreach (DictionaryEntry itemEntry in valueList)
                {
                    int itemKey = Convert.ToInt32(itemEntry.Key);
                    QualityDataType itemData = (QualityDataType) itemEntry.Value;
                    if (itemData.tagTypeID == 11)
                    {
                        // Only the text "False" becomes "0". "True", numbers and any other text
                        // become "1".
                        if (itemData.tagValue.ToString() == "False")
                        {
                            itemData.tagValue = "0";
                        }
                        else
                        {
                            itemData.tagValue = "1";
                        }
                        hashtable[itemKey] = itemData;
                    }
                    if ((itemData.tagProperty == 2) || (itemData.tagProperty == 6))
                    {
                        try
                        {
                            // goodBadArray can only be null here when a 0x200b tag carried a null
                            // value. In that case every measured value is marked 0.
                            if (goodBadArray != null)
                            {
                                // A tagOrderBy outside the array, which includes 0 and values
                                // beyond a shorter replaced array, throws. The empty catch then
                                // leaves that entry with its earlier isGoodBad.
                                itemData.isGoodBad = Convert.ToInt32(goodBadArray[itemData.tagOrderBy - 1]);
                                hashtable[itemKey] = itemData;
                            }
                            else
                            {
                                itemData.isGoodBad = 0;
                                hashtable[itemKey] = itemData;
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
                return valueList;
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
        /// A station with no entry reads as ready. So the first leave save after start-up goes
        /// ahead even without an EngineTypeGetOverPLC "1".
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
        /// Returns null for a station with no stored data. Unboxing that null to EngineData in
        /// SaveProductLeaveData_AutoWorkStation throws, and no row is inserted.
        /// </summary>
        public static object EngineData_Hash_Read(string OpName)
        {
            if (EngineData_Hash.ContainsKey(OpName))
            {
                return EngineData_Hash[OpName];
            }
            return null;
        }

        /// <summary>
        /// Works on dt.Copy(), so the table passed in is never changed.
        /// </summary>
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
        /// e must be a CustomeEvetnArgs. Any cast failure, and any exception from a handler, is
        /// swallowed by the outer catch, so a failed event leaves no trace.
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
                tagType = args.TagType;
                opName = args.OpName.ToString();
                tagKey = args.TagKey;
                int valueType = args.TagValueType;
                string tagValue;
                // Type 11 values are converted with Convert.ToInt32, so true becomes "1" and false
                // becomes "0". The handlers compare against these strings.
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
                    case (int)EnumTagTypeCodeID.WorkStart:
                        WorkStart(opName, tagValue);
                        return;

                    case (int)EnumTagTypeCodeID.FalseGo:
                        // FalseGo and ConfirmOkGo save a result only for stations flagged "1" in the
                        // computer table: FalseGo as FAIL (mark 2) and ConfirmOkGo as PASS (mark 1).
                        if (hashtableOpName_IsHaveComputer[opName].ToString() == "1")
                        {
                            SaveProductLeaveData(opName, 2);
                        }
                        return;

                    case (int)EnumTagTypeCodeID.HeartBeatPLC:
                        Heartbeat(opName, tagValue);
                        return;

                    case (int)EnumTagTypeCodeID.MesRead:
                        MesRead(opName, tagValue, tagKey);
                        return;

                    case (int)EnumTagTypeCodeID.ConfirmOkGo:
                        if (hashtableOpName_IsHaveComputer[opName].ToString() == "1")
                        {
                            SaveProductLeaveData(opName, 1);
                        }
                        return;

                    // Engine id and pallet are read from tags "10" and "80" when this tag reads
                    // "1". The ready flag is set just after they are stored, so the next leave
                    // save for the station can go ahead with this product's data.
                    case (int)EnumTagTypeCodeID.EngineTypeGetOverPLC:
                        if (tagValue == "1")
                        {
                            // If the pallet value fails to convert, the throw happens before
                            // either write. The previous engine data and ready flag then stay as
                            // they were.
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
        /// A tagValue of "0" ends the work cycle. It clears six MES output tags, saves for stations
        /// flagged 0, resets the start flag and sends the count. Any other value starts a cycle by
        /// recording the time and setting the flag to 1.
        /// </summary>
        private static void WorkStart(string opName, string tagValue)
        {
            try
            {
                if (tagValue == "0")
                {
                    MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.EngineTypeGetOverMES, opName, false);
                    MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.FixAllow, opName, false);
                    MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.ConfirmOkGo, opName, false);
                    MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.FalseGo, opName, false);
                    MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.MaterialVerifyOver, opName, false);
                    MIS_BASE.Write_TagTypeID((int)EnumTagTypeCodeID.MesReadOver, opName, false);
                    // If the station has no computer-table entry, ToString throws here. The catch
                    // then skips the save, the flag reset and the count message.
                    string isHaveComputer = hashtableOpName_IsHaveComputer[opName].ToString();
                    if (Convert.ToInt32(isHaveComputer) == 0)
                    {
                        // Stations flagged 0 save here, taking pass/fail from tag "21". Other
                        // stations save through FalseGo and ConfirmOkGo instead.
                        if (IsEngTypeGetOver_Read(opName))
                        {
                            SaveProductLeaveData_AutoWorkStation(opName, Convert.ToInt32(DtWebApi.ReadWritePLC.ReadPLC("21", opName)));
                        }
                    }
                    // This reset has to follow the save above, because the save only inserts while
                    // the flag is still 1.
                    m_WorkStart_OpName[opName] = 0;
                    SendActuallyCount(opName, 0);
                }
                else
                {
                    // This time becomes the arrival time and the start of the online-seconds count
                    // in both leave saves.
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
        /// until EngineTypeGetOverPLC reads "1" again.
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
                string lineType = "";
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
                // If WorkStart never stored a time for the station, the unbox throws. The error is
                // logged, but the ready flag has already been cleared.
                DateTime time = (DateTime) m_WorkStart_OpName_Time[opName];
                DateTime now = DateTime.Now;
                // For example, a start at 10:00:00 and a leave at 10:01:30.4 give 90.4 seconds,
                // which stores 90. Convert.ToInt32 rounds halves to even, so 90.5 also gives 90.
                int timeDiff = Convert.ToInt32(now.Subtract(time).TotalSeconds);
                lineType = hashtableOpName_LineType[opName].ToString();
                // The row is inserted only while the station's cycle is still marked started. The
                // count message on the next line is sent either way.
                if (Convert.ToInt32(m_WorkStart_OpName[opName]) == 1)
                {
                    WorkStartInsert(opName, time, now, timeDiff, Convert.ToInt32(hashtableOpName_TargetTime[opName]), lineType, result, opType);
                }
                SendActuallyCount(opName, 0);
            }
            catch (Exception ex)
            {
                MisDataFunDll.MisDataFun.LogRecording_OP(opName, "ERROR", "SaveProductLeaveData", ex.Message);
            }
        }

        /// <summary>
        /// Follows the same checks and timing as SaveProductLeaveData, but adds the engine id and
        /// pallet stored at EngineTypeGetOverPLC. It sends no count, because WorkStart sends it
        /// after this returns.
        /// </summary>
        private static void SaveProductLeaveData_AutoWorkStation(string opName, int QualityMark)
        {
            try
            {
                if (!IsEngTypeGetOver_Read(opName))
                {
                    return;
                }
                IsEngTypeGetOver_Write(opName, false);
                string lineType = "";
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
                int timeDiff = Convert.ToInt32(now.Subtract(time).TotalSeconds);
                lineType = hashtableOpName_LineType[opName].ToString();
                // When no EngineData is stored for the station, the unbox on the next line throws.
                // The catch swallows it without logging.
                if (Convert.ToInt32(m_WorkStart_OpName[opName]) == 1)
                {
                    EngineData data = (EngineData) EngineData_Hash_Read(opName);
                    WorkStartInsert_AutoWorkStation(opName, data.EngineID, data.Pallet, time, now, timeDiff, Convert.ToInt32(hashtableOpName_TargetTime[opName]), lineType, result, opType);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the online-status stored procedure. TimeDiff is in seconds, isPass is "PASS" or
        /// "FAIL", and OpNameUpDownType comes from hashtableOpName_OpType. Database exceptions
        /// reach the caller's catch.
        /// </summary>
        public static void WorkStartInsert(string opName, DateTime arrivedTime, DateTime leavedTime, int TimeDiff, int Target, string lineType, string isPass, int OpNameUpDownType)
        {
            string sproc = "测量数据发动机在线状态_增加数据";
            SqlParameter[] parameterValues = new SqlParameter[] { new SqlParameter("@工位号", opName), new SqlParameter("@到达时间", arrivedTime), new SqlParameter("@离开时间", leavedTime), new SqlParameter("@在线时间", TimeDiff), new SqlParameter("@目标时间", Target), new SqlParameter("@线体类型", lineType), new SqlParameter("@是否合格", isPass), new SqlParameter("@工位上下线类型", OpNameUpDownType) };
            DataAccess.ExecuteStoredProcedure(sproc, ref parameterValues);
        }

        /// <summary>
        /// Same as WorkStartInsert, but it calls the automatic-station procedure and adds the
        /// engine id and pallet number as parameters.
        /// </summary>
        public static void WorkStartInsert_AutoWorkStation(string opName, string EngineID, int Pallet, DateTime arrivedTime, DateTime leavedTime, int TimeDiff, int Target, string lineType, string isPass, int OpNameUpDownType)
        {
            string sproc = "测量数据发动机在线状态_增加数据_自动工位";
            SqlParameter[] parameterValues = new SqlParameter[] { new SqlParameter("@工位号", opName), new SqlParameter("@发动机号", EngineID), new SqlParameter("@托盘编号", Pallet), new SqlParameter("@到达时间", arrivedTime), new SqlParameter("@离开时间", leavedTime), new SqlParameter("@在线时间", TimeDiff), new SqlParameter("@目标时间", Target), new SqlParameter("@线体类型", lineType), new SqlParameter("@是否合格", isPass), new SqlParameter("@工位上下线类型", OpNameUpDownType) };
            DataAccess.ExecuteStoredProcedure(sproc, ref parameterValues);
        }

        /// <summary>
        /// Only a tagValue of 0 sends anything. The message has the form
        /// "MES|ActuallyCount|&lt;station&gt;|&lt;count&gt;&amp;&lt;takt&gt;", for example
        /// "MES|ActuallyCount|OP10|12&amp;3".
        /// </summary>
        private static void SendActuallyCount(string OpName, int tagValue)
        {
            // Both callers in this class pass 0, so every call from them queries the counts and
            // sends a message.
            if (tagValue == 0)
            {
                try
                {
                    int actuallyCount = 0;
                    int taktTime = 0;
                    // Gets the station's actual count and takt time as out values. Failures here
                    // or in sending are swallowed.
                    bizFacade.BaseDataSystemMES.OpNameCount_New(OpName, out actuallyCount, out taktTime);
                    string message = "MES|ActuallyCount|" + OpName + "|" + actuallyCount + "&" + taktTime;
                    asyncSendMessage(message);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The lock object shared by all callers of ReadPLC_Sync_DataList_MesRead.
        /// </summary>
        private static object lockerReadPLC_Sync_DataList_MesRead = new object();
        /// <summary>
        /// Ready flag per station name. EngineTypeGetOverPLC "1" sets it true, and each leave save
        /// clears it before inserting.
        /// </summary>
        private static Hashtable EngTypeGetOver = new Hashtable();
        /// <summary>
        /// Stores the boxed EngineData for each station name. Each EngineTypeGetOverPLC "1"
        /// overwrites the station's entry.
        /// </summary>
        private static Hashtable EngineData_Hash = new Hashtable();
    }

    /// <summary>
    /// The engine id and pallet number read at EngineTypeGetOverPLC and kept per station until the
    /// automatic-station save uses them.
    /// </summary>
    internal struct EngineData
    {
        /// <summary>
        /// Read from PLC tag "10" and converted to a string.
        /// </summary>
        public string EngineID;
        /// <summary>
        /// Read from PLC tag "80" and converted to an int.
        /// </summary>
        public int Pallet;

        public EngineData(string engineID, int pallet)
        {
            EngineID = engineID;
            Pallet = pallet;
        }
    }

}
