/*
 * Turns one station's live PLC tag readings into quality records. MesRead, MesRead_Cell and
 * GetRealTimeQualityData each read the station's tags afresh and pass them to ReadPLC_OpName_Qd,
 * which regroups them into a Hashtable keyed by TagID. GetQualityDataTable then flattens that
 * Hashtable into a DataTable with a fixed schema. The result is either saved through MisDataFun
 * (one index row plus detail rows, per product or per cell) or filtered and returned as JSON. The
 * save path finds the engine ID and the total quality mask by TagTypeCodeID, and
 * MisDataFun.GetSpecialOpExist flags decide which extra station records are written.
 */
using DeviceDriver_BasicData;
using MisDataFunDll;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MisDataSaveDateMesRead
{
    /// <summary>
    /// Has no fields; every method works only on its arguments and the services it calls.
    /// </summary>
    public class Funtion
    {
        /// <summary>
        /// MES原始数据保存数据库
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        /// <param name="tagid"></param>
        public static int MesRead(string opName, string tagValue, string tagid, bool isCheck=false)
        {
          // Convert.ToInt32 runs outside any try, so a tagValue that is not integer text throws to
          // the caller before any tag is read, and a null tagValue becomes 0. The int returned is
          // SaveQualityData's quality mask.
          return   SaveQualityData(opName, Convert.ToInt32(tagValue), tagid, isCheck);
        }

        /// <summary>
        /// 电芯需要保存多个位置 根据ENGineID_LIST 循环保存 
        /// 先读取原始数据 只发送时候
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        /// <param name="tagid"></param>
        public static void MesRead_Cell(string[] engineIDList, string opName, string tagValue, string tagid, int qualityMask)
        {
            int newPKValue;
            // These keep their initial values (0 and empty) and are passed unchanged into every
            // index row this method writes.
            int qualityMaskPLC = 0;
            string tagIDPLC = "";
            string tagValeNormal = "";
            try
            {
                // 获取实时质量数据
                ConcurrentDictionary<string, CustomeEvetnArgs> tagValues =
                    MesServerWork.MIS_BASE.ReadPLC_OpName(opName);
                // 转换为以TagID为索引的Hashtable
                Hashtable valueList = ReadPLC_OpName_Qd(tagValues);
                // 转换为标准DataTable
                DataTable dt;
                GetQualityDataTable(valueList, out dt);
                DataView dv = new DataView(dt);
                // TagID is a string column, so this is a text sort; it fixes the row order of each
                // cell's detail table.
                dv.Sort = "TagID DESC";
                DataTable newTable = dv.ToTable();
                // One index row and one detail set are written per entry of engineIDList, in array
                // order. An exception in any step is caught outside the loop, so the cells after
                // it are not saved.
                for (int i = 0; i < engineIDList.Length; i++)
                {
                    string engineID = engineIDList[i];
                    // Cell i matches a 测量位置 that ends in "$" plus its 1-based index (so "$1" does
                    // not match "$10"), or one that holds "$ALL". A cell that no row matches gets an
                    // empty detail table, and the remaining cells are still saved.
                    DataTable newTable_row = new DataView(newTable,
                        string.Format("测量位置 like '*${0}' or 测量位置 like '*$ALL*'",i+1), "", DataViewRowState.CurrentRows).ToTable();           //根据测量 字段筛选
                    // The newPKValue returned by this index insert is the key that the detail
                    // insert and the status insert below attach to.
                    MisDataFun.BaseData_tagTable_QualityData_B5A_IndexInsert_cell(
                        engineID, tagid, tagValeNormal, qualityMaskPLC, opName, qualityMask, tagIDPLC, out newPKValue);
                    MisDataFun.BaseData_tagTable_QualityData_B5A_Insert_cell(
                         newPKValue, qualityMaskPLC, engineID, opName, newTable_row,false);
                    // On stations with this flag, a status row under the fixed code 72200001
                    // stores the cell's own ID as its value.
                    if (MisDataFun.GetSpecialOpExist(opName, "存质量电芯条码工位"))
                        MisDataFun.BaseData_tagTable_QualityData_B5A_Insert_OP170Status(newPKValue, qualityMaskPLC, engineID, "72200001",
                                                                             engineID, qualityMask, opName);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and the method returns nothing, so the caller is not
                // told which cells were saved.
                MisDataFun.LogRecording_OP(opName, "ERROR", "MesRead_Cell", ex.Message);
            }
        }
        /// <summary>
        /// 获取实时质量数据
        /// </summary>
        /// <param name="opName"></param>
        /// <returns></returns>
        public static string GetRealTimeQualityData(string opName)
        {
            string Datastr = "";
            // dt_r is created outside the try so it is still serialized after an error; if the
            // error comes before its columns are added, the JSON is an empty array.
            DataTable dt_r = new DataTable();
            try
            {
                ConcurrentDictionary<string, CustomeEvetnArgs> tagValues =
                    MesServerWork.MIS_BASE.ReadPLC_OpName(opName);
                // 转换为以TagID为索引的Hashtable
                Hashtable valueList = ReadPLC_OpName_Qd(tagValues);
                // 转换为标准DataTable
                DataTable dt;
                GetQualityDataTable(valueList, out dt);
                // A group with no row (变量排序 1 or 2) gives an empty table, so the other group is
                // still shown.
                DataTable dt1 = new DataView(dt, "变量排序 = 1", "", DataViewRowState.CurrentRows).ToTable();
                // 列位置 is an int column, so this sort is numeric: 10 comes before 9.
                dt1.DefaultView.Sort = "列位置 DESC";
                dt1 = dt1.DefaultView.ToTable();
                DataTable dt2 = new DataView(dt, "变量排序 = 2", "", DataViewRowState.CurrentRows).ToTable();
                dt2.DefaultView.Sort = "列位置 DESC";
                dt2 = dt2.DefaultView.ToTable();
                // Every output column is text; 测量项目2 is never filled, so each row carries it as
                // null.
                dt_r.Columns.Add("列位置", Type.GetType("System.String"));
                dt_r.Columns.Add("测量项目1", Type.GetType("System.String"));
                dt_r.Columns.Add("测量项目2", Type.GetType("System.String"));
                dt_r.Columns.Add("合格标志", Type.GetType("System.String"));
                dt_r.Columns.Add("名称", Type.GetType("System.String"));
                // Group 1 rows are added first, then group 2 rows, each in descending 列位置 order.
                // For example, 46 passes the filter, while 45 and 45.0 do not.
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    // Only values above 45 are returned. Decimal text such as "12.05" is read as a
                    // number; text that is no number, such as "1|0|", is not shown.
                    if(double.TryParse(dt1.Rows[i]["TagValue"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value > 45)
                    {
                        DataRow newrow = dt_r.NewRow();
                        newrow["列位置"] = dt1.Rows[i]["列位置"].ToString();
                        newrow["测量项目1"] = dt1.Rows[i]["TagValue"].ToString();
                        // 合格标志 is "1" for every returned row, whatever IsGoodBad holds.
                        newrow["合格标志"] = "1";
                        newrow["名称"] = dt1.Rows[i]["测量项目"].ToString();
                        dt_r.Rows.Add(newrow);
                    }
                }
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    if (double.TryParse(dt2.Rows[i]["TagValue"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value > 45)
                    {
                        DataRow newrow = dt_r.NewRow();
                        newrow["列位置"] = dt2.Rows[i]["列位置"].ToString();
                        newrow["测量项目1"] = dt2.Rows[i]["TagValue"].ToString();
                        newrow["合格标志"] = "1";
                        newrow["名称"] = dt2.Rows[i]["测量项目"].ToString();
                        dt_r.Rows.Add(newrow);
                    }
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "GetRealTimeQualityData", ex.Message);
            }
            // Json.NET writes a DataTable as an array of row objects keyed by column name, e.g.
            // [{"列位置":"3","测量项目1":"50.2",...}].
            Datastr = Newtonsoft.Json.JsonConvert.SerializeObject(dt_r); 
            return Datastr;
        }

        #region 私有方法
        /// <summary>
        /// 实时质量数据获取方法
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        /// <param name="tagID"></param>
        private static int SaveQualityData(string opName, int tagValue, string tagID, bool isCheck=false)
        {
            // This is the key of the index row; the detail rows and status rows attach to it.
            int newPKValue;
            int qualityMaskPLC = 0;
            int engineTypeID = 0;
            // Stays empty and is passed unchanged into the index row.
            string tagIDPLC = "";
            string engineType = "";
            string orderForm = "";
            try
            {
                // 获取实时质量数据
                ConcurrentDictionary<string, CustomeEvetnArgs> tagValues =
                    MesServerWork.MIS_BASE.ReadPLC_OpName(opName);
                // 转换为以TagID为索引的Hashtable
                Hashtable valueList = ReadPLC_OpName_Qd(tagValues);
                // 转换为标准DataTable
                DataTable dt;
                GetQualityDataTable(valueList, out dt);
                // GetValueByTagTypeCodeID returns "-3" when no tag has the requested code, so a
                // missing tag gives -3 here instead of an exception.
                engineTypeID = Convert.ToInt32(GetValueByTagTypeCodeID(tagValues, Convert.ToInt32(EnumTagTypeCodeID.EngineTypeID)));
                // The engine ID is the tag's value as text. When no EngineID tag exists it becomes
                // the string "-3", and that string is then used as the product key.
                string engineID = GetValueByTagTypeCodeID(tagValues, Convert.ToInt32(EnumTagTypeCodeID.EngineID)).ToString();

                // engineTypeID is an out argument here, so the value read from the tags just above
                // is always overwritten by Moby_Select_PDC.
                MisDataFun.Moby_Select_PDC(engineID, out orderForm, out engineType, out engineTypeID);
               
                // Detail rows are filtered only on OP170, and only while the tag with TagTypeID 62
                // reads "1". The product named FirstpartVisionData keeps rows whose 测量项目 ends in
                // _首件, and any other product keeps the rest.
                if (MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(62, opName) == "1"&& opName == "OP170")
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        DataRow[] dataRows;

                        if (engineID == "FirstpartVisionData")
                        {
                            dataRows = dt.Select("测量项目 LIKE '*_首件'");
                        }
                        else 
                        {
                            dataRows = dt.Select("测量项目 NOT LIKE '*_首件'");
                        }
                            
                        
                        // CopyToDataTable throws on an empty set, so when nothing matches, dt
                        // stays unfiltered and all rows are saved.
                        if (dataRows.Length != 0)
                        {
                            dt = dataRows.CopyToDataTable();
                        }
                    }
                }
                // This mask is the method's return value. It stays 0 if anything earlier throws,
                // and the catch logs the error and returns it.
                qualityMaskPLC = Convert.ToInt32(GetValueByTagTypeCodeID(tagValues, Convert.ToInt32(EnumTagTypeCodeID.QualityMask)));

                // A mask other than 1 is only logged; saving continues and the product is still
                // recorded.
                if (qualityMaskPLC != 1) MisDataFun.LogRecording_OP(opName, "ERROR", "MIS", engineID + "工位总合格标志不合格 产品不合格放行!");

                // engineType and engineTypeID passed here come from Moby_Select_PDC, not from the
                // tags.
                MisDataFun.BaseData_tagTable_QualityData_B5A_IndexInsert(
                     engineID, tagID, engineType, engineTypeID, opName, qualityMaskPLC, tagIDPLC, out newPKValue);

                // Details and all station-specific records are written only when the index insert
                // returned a key above 0; otherwise only the mask is returned.
                if (newPKValue > 0)
                {
                    // 存储明细数据
                    MisDataFun.BaseData_tagTable_QualityData_B5A_Insert_table(
                            newPKValue, engineTypeID, engineID, opName, dt, isCheck);
                    //它到需要处理的状态
                    if (MisDataFun.GetSpecialOpExist(opName, "焊接工位"))
                    {
                        // On welding stations, each tag of code 106 is saved as its own status
                        // row, in key order, using the tag's ID as the code and its value as text.
                        var hjValues = 
                            tagValues.Where(x=>Convert.ToInt32(x.Value.TagTypeCodeID)==106)
                            .OrderBy(x=>x.Key).ToDictionary(k=>k.Key,v=>v.Value);
                        foreach (var item in hjValues)
                        {
                            MisDataFun.BaseData_tagTable_QualityData_B5A_Insert_OP170Status(newPKValue, engineTypeID,
                          engineID, item.Value.TagID.ToString(), item.Value.TagValue.ToString(),
                          qualityMaskPLC, opName);
                        }
                    }
                    if (MisDataFun.GetSpecialOpExist(opName, "电芯堆叠工位"))
                    {
                        MisDataFun.SaveOP100_CellCode(opName, engineID);
                    }

                    if (MisDataFun.GetSpecialOpExist(opName, "手动OKNG放行"))
                    {
                        // The manual OK/NG record is "1" only for a mask of exactly 1; masks such
                        // as 0, 2 or -3 give "0".
                        string okngResult = "0";
                        if (qualityMaskPLC == 1)
                            okngResult = "1";
                        MisDataFun.BaseData_tagTable_QualityData_B5A_Insert_OP170Status(newPKValue, engineTypeID,
                          engineID, "72210001", okngResult,
                          qualityMaskPLC, opName);
                    }

                    if(MisDataFun.GetSpecialOpExist(opName, "电芯清洗时间管控工位"))
                    {
                        int cleanoutTime;
                        // A failed cleaning-time check sets the mask to 2. That value is stored in
                        // the status row and also returned to the caller, replacing the PLC mask.
                        bool cleanoutResult = MisDataFun.CheckCleanoutTime(opName, engineID, out cleanoutTime);
                        if (!cleanoutResult)
                            qualityMaskPLC = 2;
                        MisDataFun.BaseData_tagTable_QualityData_B5A_Insert_OP170Status(newPKValue, engineTypeID,
                         engineID, "72300031", cleanoutTime.ToString(), qualityMaskPLC, opName);
                    }
                    //涂胶免看时间卡控
                    if ((engineTypeID == 1 && engineTypeID == 1) || !(opName == "OP120" || opName == "OP140" || opName == "OP160"))
                    {
                       
                        // This block runs when engineTypeID is 1 or the station is not OP120,
                        // OP140 or OP160. For example, OP140 with engineTypeID 2 skips both
                        // checks, while OP140 with engineTypeID 1 and OP100 with any type run
                        // them. The two flags differ only in the last argument, 1 or 2.
                        if (MisDataFun.GetSpecialOpExist(opName, "涂胶时间差校验"))
                        {
                            MisDataFun.CheckTJTimeAndSave(opName, engineID, "", 1, 1);
                        }

                        if (MisDataFun.GetSpecialOpExist(opName, "涂胶时间差校验2"))
                        {
                            MisDataFun.CheckTJTimeAndSave(opName, engineID, "", 1, 2);
                        }
                       
                    }
                }


            }
            catch (Exception ex)
            {
                // Only the message is logged. The returned mask is whatever was set before the
                // failure, which is 0 if the mask tag had not yet been read.
                MisDataFun.LogRecording_OP(opName, "ERROR", "SaveQualityData", ex.Message);
            }
            return qualityMaskPLC;
        }

        /// <summary>
        /// 将实时数据值转换到DataTable
        /// </summary>
        /// <param name="valueList"></param>
        /// <param name="dt"></param>
        public static void GetQualityDataTable(Hashtable valueList, out DataTable dt)
        {
            // The out table always has the schema from BuildDataTables_WWW, so an empty valueList
            // gives an empty table, not null.
            dt = BuildDataTables_WWW();
            string ShaftID;
            string ItemName;
            string Unit;
            string TagValueUp;
            string TagValueDown;
            string TagValeNormal;
            // A Hashtable has no defined order, so rows come out in no fixed order; the callers
            // sort or filter afterwards.
            foreach (DictionaryEntry kvp in valueList)
            {
                // Any exception while filling a row drops only that entry. Examples are a value
                // that does not fit the int columns, or an 8203 value that is not a bool array.
                try
                {
                    CustomeEvetnArgs tagValue = (CustomeEvetnArgs)kvp.Value;
                    ShaftID = "";
                    ItemName = "";
                    Unit = "";
                    TagValueUp = "";
                    TagValueDown = "";
                    TagValeNormal = "";
                    // Each descriptive field is read in its own try, so a null field becomes an
                    // empty string and the row is kept.
                    try
                    {
                        ShaftID = tagValue.ShaftID.ToString();
                    }
                    catch { }
                    try
                    {
                        ItemName = tagValue.ItemName.ToString();
                    }
                    catch { }
                    try
                    {
                        Unit = tagValue.Unit.ToString();
                    }
                    catch { }
                    try
                    {
                        TagValueUp = tagValue.TagValueUp.ToString();
                    }
                    catch { }
                    try
                    {
                        TagValueDown = tagValue.TagValueDown.ToString();
                    }
                    catch { }
                    try
                    {
                        TagValeNormal = tagValue.TagValeNormal.ToString();
                    }
                    catch { }
                    DataRow dr = dt.NewRow();
                    dr["TagID"] = tagValue.TagID;
                    dr["测量位置"] = ShaftID;
                    dr["测量项目"] = ItemName;
                    dr["测量单位"] = Unit;
                    dr["上限值"] = TagValueUp;
                    dr["下限值"] = TagValueDown;
                    dr["理论值"] = TagValeNormal;
                    dr["工位号"] = tagValue.OpName;
                    // 列位置 and 变量排序 drive the sorting and the split into groups 1 and 2 in
                    // GetRealTimeQualityData.
                    dr["列位置"] = tagValue.TagItemOrderBy;
                    dr["变量排序"] = tagValue.TagOrderBy;
                    dr["IsGoodBad"] = tagValue.IsGoodBad;
                    switch (tagValue.TagTypeID)
                    {
                        case 8203:
                            // Type 8203 is a bool array stored as text such as "1|0|1|". The 8209
                            // row (a date array, nothing read from it) is never added to the table.
                            dr["TagValue"] = GetQualityData_GoodBad_String((bool[])tagValue.TagValue);
                            dt.Rows.Add(dr);
                            break;
                        case 8209: //日期数组
                            dr["TagValue"] = "";
                            break;
                        case 8210: //数值型但PLC要拆成四个字节传输
                            // Example: a two-word value {12, 5} is stored as "12.05".
                            dr["TagValue"] = GetNoNormalReal(tagValue.TagValue);
                            dt.Rows.Add(dr);
                            break;
                        default:
                            dr["TagValue"] = Convert.ToString(tagValue.TagValue);
                            dt.Rows.Add(dr);
                            break;
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// 质量数据 集合中获取压装力的数据
        /// </summary>
        /// <param name="opTagList"></param>
        /// <param name="TagTypeCodeID"></param>
        /// <returns></returns>
        private static object GetValueByTagTypeCodeID(ConcurrentDictionary<string, CustomeEvetnArgs> opTagList, int TagTypeCodeID)
        {
            try
            {
                // Returns the value of the first tag with the given code, in the dictionary's
                // enumeration order. When no tag has that code, indexing the empty list throws and
                // the method returns the string "-3".
                KeyValuePair<string, CustomeEvetnArgs> _TagTypeCodeID =
                   opTagList.Where(x => Convert.ToInt32(x.Value.TagTypeCodeID) == TagTypeCodeID).ToList()[0];
                return _TagTypeCodeID.Value.TagValue;
            }
            catch (Exception ex)
            { return "-3"; }
        }

        /// <summary>
        /// 将ConcurrentDictionary 转换为hashtable
        /// </summary>
        /// <param name="tagValues"></param>
        /// <returns></returns>
        public static Hashtable ReadPLC_OpName_Qd(ConcurrentDictionary<string, CustomeEvetnArgs> tagValues)
        {
            Hashtable Hs = new Hashtable();
            try
            {
                // After sorting by key, tags of code 105 form groups of four consecutive entries:
                // offset 0 is the pass flag, 1 the measured value, 2 the upper limit and 3 the
                // lower limit. TagValeNormal is also taken from offset 1.
                Dictionary<string, CustomeEvetnArgs> softTagIDs =
                    tagValues.Where(x => Convert.ToInt32(x.Value.TagTypeCodeID) == 105)
                    .OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
           
                int stepOfTagGroup = 4;
                // Integer division drops a partial group: 10 tags give 2 groups, and the last 2
                // tags are ignored.
                for (int i = 0; i < softTagIDs.Count / stepOfTagGroup; i++)
                {
                    int isGoodBad = Convert.ToInt32(softTagIDs.ElementAt(i * stepOfTagGroup).Value.TagValue);
                    string tagValeNormal = softTagIDs.ElementAt(i * stepOfTagGroup + 1).Value.TagValue.ToString();
                    string TagValueDown = softTagIDs.ElementAt(i * stepOfTagGroup + 3).Value.TagValue.ToString();
                    string TagValueUp = softTagIDs.ElementAt(i * stepOfTagGroup + 2).Value.TagValue.ToString();
                    //实际测量值
                    CustomeEvetnArgs tagValue1 = softTagIDs.ElementAt(i * stepOfTagGroup + 1).Value;
                    // A new object is built, so the flag and limits set below go on the copy and
                    // the tags in tagValues keep their own fields. TagValue itself is still the
                    // same object.
                    CustomeEvetnArgs custom1 = GetQualityDataType(tagValue1);
                    custom1.IsGoodBad = isGoodBad;
                    custom1.TagValeNormal = tagValeNormal;
                    custom1.TagValueDown = TagValueDown;
                    custom1.TagValueUp = TagValueUp;
                    // Hashtable.Add throws when the TagID is already present. The catch then ends
                    // this block, so the later groups are lost, but the code-2005 block below
                    // still runs.
                    Hs.Add(custom1.TagID, custom1);
                }
            }
            catch (Exception ex)
            {
                SystemFramework.ApplicationLog.WriteLog(ex, "ReadPLC_OpName_Qd1");
            }
            try
            {
                // Code-2005 tags are added as they are, with no copy and no limits set, so their
                // limit fields keep whatever the source tags hold.
                Dictionary<string, CustomeEvetnArgs> softTagIDs =
                   tagValues.Where(x => Convert.ToInt32(x.Value.TagTypeCodeID) == 2005)
                   .OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
                //实际测量值
                foreach (var tagValue1 in softTagIDs)
                {
                    CustomeEvetnArgs custom1 = tagValue1.Value;
                    Hs.Add(custom1.TagID, custom1);
                }
            }
            catch (Exception ex)
            {
                SystemFramework.ApplicationLog.WriteLog(ex, "ReadPLC_OpName_Qd2");
            }
            // Errors are logged, not thrown, so the result can hold only part of the tags if
            // either block failed.
            return Hs;
        }
        //自码值读取
        public static Hashtable ReadPLC_OpName_Qd_OP170(ConcurrentDictionary<string, CustomeEvetnArgs> tagValues)
        {
            // Takes every code-105 tag, not groups, and stores the original objects keyed by
            // TagID. There is no try, so a duplicate TagID throws to the caller.
            Dictionary<string, CustomeEvetnArgs> tagIDs =
                     tagValues.Where(x => Convert.ToInt32(x.Value.TagTypeCodeID) == 105)
                     .OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
            Hashtable Hs = new Hashtable();
            for (int i = 0; i < tagIDs.Count; i++)
            {
                CustomeEvetnArgs tagValue1 = tagIDs.ElementAt(i).Value;
                Hs.Add(tagValue1.TagID, tagValue1);
            }
            return Hs;
        }
            /// <summary>
            /// 将ConcurrentDictionary 转换为hashtable
            /// </summary>
            /// <param name="tagValues"></param>
            /// <returns></returns>
            public static Hashtable ReadPLC_OpName_Qd_2025_07_15_GARMEZA_BAK(ConcurrentDictionary<string, CustomeEvetnArgs> tagValues)
        {
            // Reads code-105 tags in groups of eight: offset 0 is the pass flag, 1 the measured
            // value, 2 its content, 3 the normal value, 4 the upper limit and 5 the lower limit.
            // Offsets 6 and 7 are not read.
            Dictionary<string, CustomeEvetnArgs> tagIDs =
                    tagValues.Where(x => Convert.ToInt32(x.Value.TagTypeCodeID) == 105)
                    .OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
            const int stepOfTagGroup = 8;
            int isGoodBad = 0;
            string tagValeNormal = "";
            string TagValueDown = "";
            string TagValueUp = "";
            Hashtable Hs = new Hashtable();
            //实际测量值
            for (int i = 0; i < tagIDs.Count / 8; i++)
            {
                isGoodBad = Convert.ToInt32(tagIDs.ElementAt(i * stepOfTagGroup).Value.TagValue);
                tagValeNormal = tagIDs.ElementAt(i * stepOfTagGroup + 3).Value.TagValue.ToString();
                TagValueUp = tagIDs.ElementAt(i * stepOfTagGroup + 4).Value.TagValue.ToString();
                TagValueDown = tagIDs.ElementAt(i * stepOfTagGroup + 5).Value.TagValue.ToString();
                //实际测量值
                CustomeEvetnArgs tagValue1 = tagIDs.ElementAt(i * stepOfTagGroup + 1).Value;
                CustomeEvetnArgs custom1 = GetQualityDataType(tagValue1);
                custom1.IsGoodBad = isGoodBad;
                custom1.TagValeNormal = tagValeNormal;
                custom1.TagValueDown = TagValueDown;
                custom1.TagValueUp = TagValueUp;
                Hs.Add(custom1.TagID, custom1);

                //实际内容
                CustomeEvetnArgs tagValue2 = tagIDs.ElementAt(i * stepOfTagGroup + 2).Value;
                // The content entry gets the same flag and limits as the measured value, so each
                // group adds two entries; for example, 17 tags give 2 groups and 4 entries.
                CustomeEvetnArgs custom2 = GetQualityDataType(tagValue2);
                custom2.IsGoodBad = isGoodBad;
                custom2.TagValeNormal = tagValeNormal;
                custom2.TagValueDown = TagValueDown;
                custom2.TagValueUp = TagValueUp;
                Hs.Add(custom2.TagID, custom2);
            }

            return Hs;
        }

        /// <summary>
        /// 定义数据类型
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static CustomeEvetnArgs GetQualityDataType(CustomeEvetnArgs source)
        {
            // A fresh object, so the flag and limit fields set on it later stay off the source
            // tag.
            CustomeEvetnArgs customeEvetnArgs = new CustomeEvetnArgs();
            customeEvetnArgs.TagID = source.TagID.ToString();
            // Convert.ToInt32 throws for a TagTypeID that is not numeric text, while the three
            // TryParse fields below fall back to 0.
            customeEvetnArgs.TagTypeID = Convert.ToInt32(source.TagTypeID);
            customeEvetnArgs.OpName = source.OpName.ToString();
            int TagQuality;
            int.TryParse(source.TagQuality.ToString(), out TagQuality);
            customeEvetnArgs.TagQuality = TagQuality;
            // The source's TagTypeCodeID is stored in TagValueType; the copy's TagTypeCodeID is
            // not set here.
            customeEvetnArgs.TagValueType = Convert.ToInt32(source.TagTypeCodeID);
            int TagOrderBy;
            int.TryParse(source.TagOrderBy.ToString(), out TagOrderBy);
            customeEvetnArgs.TagOrderBy = TagOrderBy;
            int tagItemOrderBy;
            int.TryParse(source.TagItemOrderBy.ToString(), out tagItemOrderBy);
            customeEvetnArgs.TagItemOrderBy = tagItemOrderBy;
            customeEvetnArgs.TagProperty = Convert.ToInt32(source.TagProperty);
            // TagValue is assigned by reference, so an array value stays shared with the source.
            customeEvetnArgs.TagValue = source.TagValue;
            customeEvetnArgs.ShaftID = source.ShaftID;
            customeEvetnArgs.ItemName = source.ItemName;
            customeEvetnArgs.Unit = source.Unit;
            return customeEvetnArgs;
        }

        /// <summary>
        /// 创建质量数据表
        /// </summary>
        /// <returns></returns>
        public static DataTable BuildDataTables_WWW()
        {
            // Every table this class builds from tags has these columns. 列位置 and 变量排序 are int, so
            // they sort and compare as numbers, while TagID is text.
            DataTable dt = new DataTable();
            dt.Columns.Add("TagID", typeof(string));
            dt.Columns.Add("TagValue", typeof(string));
            dt.Columns.Add("IsGoodBad", typeof(int));     // 数据是否合格
            dt.Columns.Add("测量位置", typeof(string));
            dt.Columns.Add("测量项目", typeof(string));
            dt.Columns.Add("工位号", typeof(string));
            dt.Columns.Add("理论值", typeof(string));
            dt.Columns.Add("上限值", typeof(string));
            dt.Columns.Add("下限值", typeof(string));
            dt.Columns.Add("测量单位", typeof(string));
            dt.Columns.Add("列位置", typeof(int));
            dt.Columns.Add("变量排序", typeof(int));
            return dt;
        }

        /// <summary>
        /// 异常浮点数进行处理
        /// </summary>
        /// <param name="vDataValue"></param>
        /// <returns></returns>
        public static string GetNoNormalReal(Object vDataValue)
        {
            try
            {
                string VData1, VData2, RealData;
                int VDataLong = ((Array)vDataValue).Length;
                RealData = "";
                // Only a two-element array is decoded: element 0 is the whole part and element 1
                // the fraction, padded to two digits. Example: {12, 5} gives "12.05" and {3, 123}
                // gives "3.123".
                if (VDataLong == 2)
                {
                    VData1 = Convert.ToUInt16(((Array)vDataValue).GetValue(0)).ToString();
                    VData2 = Convert.ToUInt16(((Array)vDataValue).GetValue(1)).ToString("00");
                    RealData = VData1 + "." + VData2;
                    return RealData;
                }
                else
                {
                    // Any other length gives "0.0"; so does a value that is not an array, or an
                    // element that does not fit UInt16, through the catch.
                    return "0.0";
                }
            }
            catch
            {
                return "0.0";
            }
        }

        /// <summary>
        /// bool数组中第一个存储为 Bool类型 合格与否
        /// </summary>
        /// <param name="QualityData_GoodBad"></param>
        /// <returns></returns>
        public static string GetQualityData_GoodBad_String(bool[] QualityData_GoodBad)
        {
            // Each flag becomes 1 or 0 followed by "|": {true, false, true} gives "1|0|1|", and a
            // null or empty array gives an empty string.
            string Qualitygbstring = "";
            if (QualityData_GoodBad != null)
            {
                for (int i = 0; i < QualityData_GoodBad.Length; i++)
                {
                    Qualitygbstring = Qualitygbstring + Convert.ToInt32(QualityData_GoodBad[i]).ToString() + "|";
                }
            }
            return Qualitygbstring;
        }

        #endregion 私有方法
    }
}
