/*
 * Loads the tag and type tables into lookup maps and sends every PLC read and write through
 * PlcMemory by TagID. Load reads both tables under a lock and defines each tag on PlcMemory. It
 * fills three maps: station plus type code to TagID, type name to type code, and station plus
 * address to TagID. Lookups by type name or type code are first turned into a TagID, and they
 * throw KeyNotFoundException when no entry matches. OpcDemo builds one shared set of per-station
 * tables and picks a station's quality-group tags out of its full tag set.
 */
using DeviceDriver_BasicData;
using MesServerWork;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DtWebApi
{
    /// <summary>
    /// PLC tag access by TagID, by tag-type code + station, or by tag-type name + station. The
    /// tag table MES_基本变量_原始数据 and the type table MES_基本变量变量类型代码 are read once; every
    /// tag of the tag table is defined on the PLC link with its description.
    /// </summary>
    public class ReadWritePLC
    {
        /// <summary>
        /// Load holds this lock, so two rebuilds run one after the other instead of mixing their
        /// writes.
        /// </summary>
        static readonly object locker = new object();
        /// <summary>
        /// Key is OpName + "_" + type code; for example, station OP10 with code 54 gives "OP10_54".
        /// The value is the TagID.
        /// </summary>
        static Dictionary<string, string> tagIDByOpTypeCode;
        /// <summary>
        /// Maps a TagName from the type table to its 变量类型代码, held as a string.
        /// </summary>
        static Dictionary<string, string> typeCodeByName;
        /// <summary>
        /// Key is OpName + "_" + TagAdr; WritePLC_Bytes_Op uses it to find the tag for a byte
        /// block.
        /// </summary>
        static Dictionary<string, string> tagIDByOpAdr;

        /// <summary>
        /// (Re)reads the tag and type tables and defines the tags on the PLC link.
        /// </summary>
        public static void Load()
        {
            lock (locker)
            {
                DataTable tags = MisDataFunDll.MisDataFun.dt_Signal();
                DataTable types = MisDataFunDll.MisDataFun.dt_TagTypeDataType();
                // The maps are built in locals and only assigned to the static fields at the end,
                // so readers see either the old maps or complete new ones.
                var byOpType = new Dictionary<string, string>();
                var byName = new Dictionary<string, string>();
                var byOpAdr = new Dictionary<string, string>();
                var dataTypeByCode = new Dictionary<string, string>();
                foreach (DataRow row in types.Rows)
                {
                    // When two type rows share a TagName, the later row wins.
                    byName[row["TagName"].ToString()] = row["变量类型代码"].ToString();
                    dataTypeByCode[row["变量类型代码"].ToString()] = row["TagTypeDataType"].ToString();
                }
                foreach (DataRow row in tags.Rows)
                {
                    CustomeEvetnArgs tag = new CustomeEvetnArgs
                    {
                        TagID = row["TagID"].ToString(),
                        TagName = row["TagName"].ToString(),
                        OpName = row["工位号"].ToString(),
                        TagTypeCodeID = Convert.ToInt32(row["变量类型代码"]),
                        TagTypeID = Convert.ToInt32(row["TagTypeID"]),
                        TagOrderBy = Convert.ToInt32(row["列位置"]),
                        TagItemOrderBy = Convert.ToInt32(row["变量排序"]),
                        TagProperty = Convert.ToInt32(row["变量特点"]),
                        ShaftID = row["测量位置"].ToString(),
                        ItemName = row["测量项目"].ToString(),
                        Unit = row["测量单位"].ToString(),
                        TagValeNormal = row["理论值"].ToString(),
                        TagValueUp = row["上限值"].ToString(),
                        TagValueDown = row["下限值"].ToString(),
                        TagValue = "0"
                    };
                    // As the driver reports them: the type code, the TagID as key, and the value's
                    // variant type (11 boolean, 8 string, 2 integer).
                    tag.TagType = tag.TagTypeCodeID;
                    // Convert.ToInt32 throws on a non-numeric TagID; the exception leaves Load
                    // before the fields are reassigned, so the previous maps stay in place.
                    tag.TagKey = Convert.ToInt32(tag.TagID);
                    // When the code is missing from the type table, dataType stays null and the
                    // next line falls through to 2 (integer).
                    dataTypeByCode.TryGetValue(tag.TagTypeCodeID.ToString(), out string dataType);
                    tag.TagValueType = dataType == "Boolean" ? 11 : dataType == "String" ? 8 : 2;
                    PlcMemory.Define(tag);
                    string key = tag.OpName + "_" + tag.TagTypeCodeID;
                    // Only the first tag of each station and type code is kept. Later tags with
                    // the same code on that station are still defined on PlcMemory but can be
                    // reached only by their own TagID.
                    if (!byOpType.ContainsKey(key))
                    {
                        byOpType.Add(key, tag.TagID);
                    }
                    // Unlike the type-code map, this indexer overwrites, so the last tag with a
                    // given station and address wins.
                    byOpAdr[tag.OpName + "_" + row["TagAdr"]] = tag.TagID;
                }
                typeCodeByName = byName;
                tagIDByOpAdr = byOpAdr;
                // This map is assigned last because the accessors test it for null; the other two
                // maps are already set by the time it becomes non-null.
                tagIDByOpTypeCode = byOpType;
            }
        }

        /// <summary>
        /// The TagID of a station's tag of the given type code; KeyNotFoundException when the
        /// station has none.
        /// </summary>
        public static string TagID(string tagTypeID, string opName)
        {
            // Loads lazily on first use; after Load all three maps are non-null.
            if (tagIDByOpTypeCode == null)
            {
                Load();
            }
            // For example, TagID("54", "OP10") looks up "OP10_54".
            if (!tagIDByOpTypeCode.TryGetValue(opName + "_" + tagTypeID, out string tagID))
            {
                throw new KeyNotFoundException("工位 " + opName + " 没有变量类型 " + tagTypeID);
            }
            return tagID;
        }

        /// <summary>
        /// Checks its own map for null, so a name lookup can trigger Load even on the path that
        /// skips the other checks.
        /// </summary>
        static string TypeCode(string tagTypeName)
        {
            if (typeCodeByName == null)
            {
                Load();
            }
            if (!typeCodeByName.TryGetValue(tagTypeName, out string code))
            {
                throw new KeyNotFoundException("没有变量类型 " + tagTypeName);
            }
            return code;
        }

        /// <summary>
        /// Loads if needed so the tags exist on PlcMemory, then returns whatever value PlcMemory
        /// holds for that TagID.
        /// </summary>
        public static object ReadPLC(string tagID)
        {
            if (tagIDByOpTypeCode == null)
            {
                Load();
            }
            return PlcMemory.Read(tagID);
        }

        public static object ReadPLC(string tagTypeID, string opName)
        {
            return ReadPLC(TagID(tagTypeID, opName));
        }

        /// <summary>
        /// Resolves in two steps, name to code and then code plus station to TagID; either step can
        /// throw KeyNotFoundException.
        /// </summary>
        public static object Read_TagValueByTagTypeName(string tagTypeName, string opName)
        {
            return ReadPLC(TypeCode(tagTypeName), opName);
        }

        /// <summary>
        /// Bit tags hold 1/0 on the PLC, so a bool is written as 1 or 0.
        /// </summary>
        public static void Write_TagValueByTagID(string tagID, object tagValue)
        {
            if (tagIDByOpTypeCode == null)
            {
                Load();
            }
            // true becomes 1 and false becomes 0; any other value, strings included, is passed
            // through unchanged.
            PlcMemory.Write(tagID, tagValue is bool b ? (b ? 1 : 0) : tagValue);
        }

        public static void Write_TagValueByTagTypeID(string tagTypeID, string opName, object tagValue)
        {
            Write_TagValueByTagID(TagID(tagTypeID, opName), tagValue);
        }

        public static void Write_TagValueByTagTypeName(string tagTypeName, string opName, object tagValue)
        {
            Write_TagValueByTagTypeID(TypeCode(tagTypeName), opName, tagValue);
        }

        /// <summary>
        /// Writes a byte block (a recipe) to the station's tag at the given address (TagAdr);
        /// returns true when the station has such a tag.
        /// </summary>
        public static object WritePLC_Bytes_Op(string opName, string tagAdr, byte[] data)
        {
            if (tagIDByOpTypeCode == null)
            {
                Load();
            }
            // && short-circuits: when the station has no tag at that address, PlcMemory.Write is
            // not called and false is returned. Otherwise Write's result is returned, boxed as
            // object.
            return tagIDByOpAdr.TryGetValue(opName + "_" + tagAdr, out string tagID) && PlcMemory.Write(tagID, data);
        }

        /// <summary>
        /// The station's tags with their current values, keyed by TagID.
        /// </summary>
        public static ConcurrentDictionary<string, CustomeEvetnArgs> ReadPLC_OpName(string opName)
        {
            if (tagIDByOpTypeCode == null)
            {
                Load();
            }
            // A new dictionary is built on each call, so adding or removing keys does not change
            // PlcMemory's tag set. The entries are the objects PlcMemory.Tags returns.
            return new ConcurrentDictionary<string, CustomeEvetnArgs>(PlcMemory.Tags(opName).ToDictionary(t => t.TagID));
        }
    }

    /// <summary>
    /// The shared per-station tables and the station's quality group read.
    /// </summary>
    public class OpcDemo
    {
        static readonly object locker = new object();
        /// <summary>
        /// Built once and then handed to every caller; the lock covers both the null check and the
        /// build.
        /// </summary>
        static MIS_BASE.HashtableList hashtableList;

        /// <summary>
        /// One shared instance: the engine tables hold a key per monitored station.
        /// </summary>
        public static MIS_BASE.HashtableList GetHashtableList()
        {
            lock (locker)
            {
                if (hashtableList == null)
                {
                    MIS_BASE.HashtableList list = new MIS_BASE.HashtableList();
                    MisDataFunDll.MisDataFun.GetMesServerCodeAndMesDll(out list.hashtable_MesServerCode, out list.hashtable_MesDll);
                    foreach (DataRow row in MisDataFunDll.MisDataFun.BaseData_tagTable_OpName().Rows)
                    {
                        // Every station in the station table starts with no engine, group index 0
                        // and work not allowed; only the 工位上下线类型 value comes from the data.
                        string opName = row["工位号"].ToString();
                        list.hashtable_EngineGetOver_EngineTypeID[opName] = 0;
                        list.hashtable_EngineGetOver_EngineType[opName] = "";
                        list.hashtable_EngineGetOver_EngineID[opName] = "";
                        list.hashtable_EngineGetOver_OrderForm[opName] = "";
                        list.hashtableOpName_OpType[opName] = Convert.ToInt32(row["工位上下线类型"]);
                        list.hashtable_QualityMesRead[opName] = 0;
                        list.hashtable_WorkGroupIndex[opName] = 0;
                        list.hashtable_IsAllowWork[opName] = false;
                    }
                    foreach (DataRow row in MisDataFunDll.MisDataFun.GetworkStepPropertyFromMIS().Rows)
                    {
                        // Stores the raw cell object, not a string.
                        list.hashtable_workStepProperty[row["工位号"].ToString()] = row["工步属性"];
                    }
                    foreach (DataRow row in MisDataFunDll.MisDataFun.GetOpNameRepairFromMIS().Rows)
                    {
                        // Rows with a blank repair station are skipped, so this table holds only
                        // stations that have one.
                        if (row["返修工位号"].ToString() != "")
                        {
                            list.hashtable_OpNameRepair[row["工位号"].ToString()] = row["返修工位号"].ToString();
                        }
                    }
                    // These are references to HashtableList's static temp tables, not copies built
                    // here.
                    list.hashtable_TagType = MIS_BASE.HashtableList.hashtable_TagType_Temp;
                    list.hashtable_TagTypeDataType = MIS_BASE.HashtableList.hashtable_TagTypeDataType_Temp;
                    // Assigned only after every table is filled, so a failure while building
                    // leaves the field null and the next call tries again.
                    hashtableList = list;
                }
                return hashtableList;
            }
        }

        /// <summary>
        /// The station's quality group (the tags of MisDataFun.BaseData_tagTable_QualityData_Item_B5A:
        /// product, pallet and quality items) with their current values.
        /// </summary>
        public static List<TagIDTagFormat> ReadPLC_GroupData(string opName)
        {
            // Reading the station's tags also loads the tag maps if needed.
            ConcurrentDictionary<string, CustomeEvetnArgs> tags = ReadWritePLC.ReadPLC_OpName(opName);
            List<TagIDTagFormat> list = new List<TagIDTagFormat>();
            foreach (DataRow row in MisDataFunDll.MisDataFun.BaseData_tagTable_QualityData_Item_B5A().Rows)
            {
                // A row is kept only when it belongs to this station and its TagID is among the
                // station's tags; the list follows the row order of the quality table.
                if (row["工位号"].ToString() == opName && tags.TryGetValue(row["TagID"].ToString(), out CustomeEvetnArgs t))
                {
                    list.Add(new TagIDTagFormat
                    {
                        TagID = t.TagID,
                        TF = new TagFormat
                        {
                            TagID = t.TagID,
                            TagTypeID = t.TagTypeID,
                            TagQuality = t.TagQuality.ToString(),
                            TagTypeCodeID = t.TagTypeCodeID,
                            TagOrderBy = t.TagOrderBy.ToString(),
                            TagItemOrderBy = t.TagItemOrderBy.ToString(),
                            TagProperty = t.TagProperty,
                            TagValue = t.TagValue
                        }
                    });
                }
            }
            // The list is empty when no row matches.
            return list;
        }
    }
}

namespace MesServerWork
{
    /// <summary>
    /// A tag of a station's quality group with its value (DtWebApi.OpcDemo.ReadPLC_GroupData).
    /// </summary>
    public class TagFormat
    {
        /// <summary>
        /// The order and quality fields are strings, because ReadPLC_GroupData converts them with
        /// ToString.
        /// </summary>
        public string TagID;
        public int TagTypeID;
        public string TagQuality;
        public int TagTypeCodeID;
        public string TagOrderBy;
        public string TagItemOrderBy;
        public int TagProperty;
        public object TagValue;
    }

    /// <summary>
    /// TagID repeats TF.TagID; both are set from the same tag.
    /// </summary>
    public class TagIDTagFormat
    {
        public string TagID;
        public TagFormat TF;
    }
}
