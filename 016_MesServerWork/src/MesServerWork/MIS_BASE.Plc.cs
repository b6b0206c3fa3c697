/*
 * Gives other parts one set of names for the per-station PLC signals, where each read or write
 * picks its signal by tag-type name (such as "MesRead" or "NotAllowWork") plus station name. The
 * static name maps and the HashtableList tables are filled from outside this code and then read
 * here and by the PLC layer. Each wrapper converts the raw string the read returns into the type
 * callers expect, or narrows the value it writes.
 */
using DeviceDriver_BasicData;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;

namespace MesServerWork
{
    /// <summary>
    /// The MIS_BASE members that other parts call: the shared table holder, the tag-type name maps
    /// 004 LoadTagTypeCodeID fills, and the PLC helpers in the pattern of the others (tag-type
    /// name per signal).
    /// </summary>
    public partial class MIS_BASE
    {
        /// <summary>
        /// Public static maps keyed by tag-type code as text; Program.OnTagChange looks up
        /// hashtable_TagTypeTagName[e.TagType.ToString()] to pick which MIS_BASE handler runs.
        /// </summary>
        public static NameValueCollection hashtable_TagTypeTagName;
        public static NameValueCollection hashtable_TagTypeChange;
        public static NameValueCollection hashtable_MesTagTypeChange;
        public static NameValueCollection hashtable_WebTagTypeChange;

        /// <summary>
        /// The per-station tables shared by the PLC layer and MIS_BASE (DtWebApi.OpcDemo), and the
        /// tag-type tables as last loaded (the *_Temp copies).
        /// </summary>
        public class HashtableList
        {
            /// <summary>
            /// The static *_Temp tables are shared by every HashtableList instance, while the
            /// fields below belong to each instance.
            /// </summary>
            public static Hashtable hashtable_TagTypeTagName_Temp = new Hashtable();
            public static NameValueCollection hashtable_TagTypeDataType_Temp = new NameValueCollection();
            public static NameValueCollection hashtable_TagType_Temp = new NameValueCollection();

            public Hashtable hashtable_EngineGetOver_EngineTypeID = new Hashtable();
            public Hashtable hashtable_EngineGetOver_EngineType = new Hashtable();
            public Hashtable hashtable_EngineGetOver_EngineID = new Hashtable();
            public Hashtable hashtable_EngineGetOver_OrderForm = new Hashtable();
            public Hashtable hashtableOpName_OpType = new Hashtable();
            public Hashtable hashtable_OpNameRepair = new Hashtable();
            public Hashtable hashtable_MesServerCode = new Hashtable();
            public Hashtable hashtable_MesDll = new Hashtable();
            public NameValueCollection hashtable_TagTypeDataType = new NameValueCollection();
            public NameValueCollection hashtable_TagType = new NameValueCollection();
            public Hashtable hashtable_workStepProperty = new Hashtable();
            public Hashtable hashtable_QualityMesRead = new Hashtable();
            public Hashtable hashtable_IsAllowWork = new Hashtable();
            public Hashtable hashtable_WorkGroupIndex = new Hashtable();
        }

        /// <summary>
        /// The station's tags with their current values, keyed by TagID.
        /// </summary>
        public static ConcurrentDictionary<string, CustomeEvetnArgs> ReadPLC_OpName(string opName)
        {
            // The dictionary comes from DtWebApi.ReadWritePLC as it stands, so callers see
            // whatever values that layer holds at the time of the call.
            return DtWebApi.ReadWritePLC.ReadPLC_OpName(opName);
        }

        public static string Read_TagValueByTagTypeID(int tagTypeID, string opName)
        {
            // Calls the overload with an out string and hands back its text, so callers need no
            // out variable.
            Read_TagValueByTagTypeID(tagTypeID, opName, out string tagValueStr);
            return tagValueStr;
        }

        public static void GetEngineTypeFromPLC(string opName, out int EngineTypeID, out string EngineType, out string EngineID, out int PartPallet_Code, out string OrderForm)
        {
            // Gets the four PLC engine values from the four-out overload, then reads the order
            // form from the "OrderFormPLC" tag type.
            GetEngineTypeFromPLC(opName, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code);
            Read_TagValueByTagTypeName("OrderFormPLC", opName, out OrderForm);
        }

        public static void GetEngineTypeFromPLC_MES(string opName, out int EngineTypeID, out string EngineType, out string EngineID, out string OrderForm)
        {
            // Reads the MES-side copies of the same values; the order form uses the tag-type name
            // "OrdeFormMES", the same name Write_OrderForm_MES writes.
            Read_EngineTypeID_MES(opName, out EngineTypeID);
            Read_EngineType_MES(opName, out EngineType);
            Read_EngineID_MES(opName, out EngineID);
            Read_TagValueByTagTypeName("OrdeFormMES", opName, out OrderForm);
        }

        public static void Read_FalseGo(string opName, ref bool tagValue)
        {
            string tagValueStr;
            Read_TagValueByTagTypeName("FalseGo", opName, out tagValueStr);
            // Any value above zero means true. A null string converts to 0 (false), and
            // non-numeric text makes Convert.ToInt32 throw a FormatException.
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_MesRead(string opName, ref bool tagValue)
        {
            string tagValueStr;
            Read_TagValueByTagTypeName("MesRead", opName, out tagValueStr);
            // Same conversion as Read_FalseGo: "1" gives true, while "0" and negative numbers give
            // false.
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Write_MesErrorType(string opName, int tagValue)
        {
            // The value is written as a short, so anything outside -32768..32767 throws an
            // OverflowException before any write happens. The OpError codes 1 to 3 fit.
            Write_TagValueByTagTypeName("MesErrorType", opName, Convert.ToInt16(tagValue));
        }

        public static void Write_MesWorkFinish(string opName, bool tagValue)
        {
            Write_TagValueByTagTypeName("MesWorkFinish", opName, tagValue);
        }

        public static void Write_NotAllowWork(string opName, bool tagValue)
        {
            Write_TagValueByTagTypeName("NotAllowWork", opName, tagValue);
        }

        public static void Write_OpNameIsOk(string opName, int tagValue)
        {
            // Narrowed to a short in the same way as Write_MesErrorType.
            Write_TagValueByTagTypeName("OpNameIsOk", opName, Convert.ToInt16(tagValue));
        }

        public static void Write_OrderForm_MES(string opName, string tagValue)
        {
            Write_TagValueByTagTypeName("OrdeFormMES", opName, tagValue);
        }
    }
}
