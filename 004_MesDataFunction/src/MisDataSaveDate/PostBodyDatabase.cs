/*
 * Declares plain data holders made only of auto-properties, with no methods or logic. Most of the
 * types repeat the same routing fields: site, user, operation, operationRevision and resource,
 * often with an sfc or activity. They differ in what they add, such as quantities, inventory
 * lists, collected values, assembly items or label lookups. Nested lists build the larger shapes:
 * an inventory holds name and value pairs, and an assembly holds items that each hold attribute
 * and value pairs. Most property names are lower camel case, while LabelContent and LabelField use
 * Pascal case.
 */
using MyLog4Net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MisDataSaveDate
{
    /// <summary>
    /// sfcQty is text like every other scalar here, so a quantity of 5 is held as the string 5. The
    /// process mode is the separate type ModeProcessSfc.
    /// </summary>
    public class MiReleaseSfcWithActivityParams
    {
        public string site { get; set; }
        public string resource { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string sfcQty { get; set; }
        public string activity { get; set; }
        public string user { get; set; }
        public ModeProcessSfc modeProcessSFC { get; set; }

    }

    //入线条码
    public class MiCheckInventoryAttributes
    {
        public string site { get; set; }
        public string sfc { get; set; }
        public string resource { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string user { get; set; }
        public string activityId { get; set; }

        public ModeCheckInventory modeCheckInventory { get; set; }
        /// <summary>
        /// requiredQuantity is text. inventoryArray has no initializer, so it stays null unless the
        /// caller assigns a list.
        /// </summary>
        public string requiredQuantity { get; set; }

        public List<string> inventoryArray { get; set; }
    }

    /// <summary>
    /// Carries a single inventory and a single component per object as plain strings.
    /// modeCheckOperation is also just text, unlike the mode types used by the other classes.
    /// </summary>
    public class MiCheckBOMInventory
    {
        public string site { get; set; }
        public string user { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string activity { get; set; }
        public string resource { get; set; }
        public string sfc { get; set; }
        public string modeCheckOperation { get; set; }
        public string inventory { get; set; }
        public string component { get; set; }
    }

    /// <summary>
    /// 扫描DC数据
    /// </summary>
    public class CellCustomDCCheck
    {
        public string site { get; set; }
        public string dcSequence { get; set; }
        public string user { get; set; }
        public string Multispec { get; set; }
        public string operation { get; set; }
        public string resource { get; set; }
        /// <summary>
        /// inventoryList starts null. Each Inventory in it holds its own inventoryDatalist of name
        /// and value pairs, which also starts null.
        /// </summary>
        public List<Inventory> inventoryList { get; set; }
    }
    public class Inventory
    {
        public string inventoryId { get; set; }

        public List<InventoryData> inventoryDatalist { get; set; }

        public string marking { get; set; }
    }
    public class InventoryData
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// sfcArray is a single string, not a list. SfcComplete declares the same fields with the same
    /// string type.
    /// </summary>
    public class SfcStart
    {
        public string site { get; set; }
        public string user { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string resource { get; set; }
        public string sfcArray { get; set; }
    }
    /// <summary>
    /// masterDataArray is also a single string rather than a list, and it sits beside one sfc and
    /// one activity.
    /// </summary>
    public class MiFindCustomAndSfcData
    {
        public string site { get; set; }
        public string user { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string resource { get; set; }
        public string masterDataArray { get; set; }
        public ModeProcessSfc modeProcessSfc { get; set; }
        public string sfc { get; set; }
        public string activity { get; set; }
    }

    public class MiCheckSFCStatusEx
    {
        public string site { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string sfc { get; set; }
    }
    /// <summary>
    /// DataCollectForSfcEx and DataCollectForMoudleTest declare identical properties, so one can be
    /// filled from the other field by field. parametricDataArray starts null in both types.
    /// </summary>
    public class DataCollectForSfcEx
    {
        public string site { get; set; }
        public string sfc { get; set; }
        public string dcGroup { get; set; }
        public string dcGroupRevision { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string resource { get; set; }
        public string user { get; set; }
        public string activityId { get; set; }
        public ModeProcessSfc modeProcessSfc { get; set; }
        public List<ParametricData> parametricDataArray { get; set; }

    }


    public class SfcComplete
    {
        public string site { get; set; }
        public string sfcArray { get; set; }
        public string user { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string resource { get; set; }
    }


    public class DataCollectForMoudleTest
    {
        public string site { get; set; }
        public string sfc { get; set; }
        public string dcGroup { get; set; }
        public string dcGroupRevision { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string resource { get; set; }
        public string user { get; set; }
        public string activityId { get; set; }
        public ModeProcessSfc modeProcessSfc { get; set; }
        public List<ParametricData> parametricDataArray { get; set; }
    }
    /// <summary>
    /// value and dataType are both strings. A reading such as 12.5 is held as the text 12.5, with
    /// its type named separately in dataType.
    /// </summary>
    public class ParametricData
    {
        public string name { get; set; }
        public string value { get; set; }

        public string dataType { get; set; }
    }/// <summary>
     /// 装配部件数据
     /// </summary>
    public class MiAssmebleAndCollectDataForSfc
    {
        public string site { get; set; }
        public string sfc { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string resource { get; set; }
        public string user { get; set; }
        public string activityId { get; set; }
        public ModeProcessSfc modeProcessSFC { get; set; }
        /// <summary>
        /// Unlike the list properties of the other types, this list starts empty, so items can be
        /// added without creating it first.
        /// </summary>
        public List<InventoryItem> inventoryArray { get; set; } = new List<InventoryItem>(); // inventoryArray (Array of Object

        public string partialAssembly { get; set; }
    }

    /// <summary>
    /// qty is text. assemblyDataFields starts empty, so attributes can be appended directly.
    /// </summary>
    public class InventoryItem
    {
        public string inventory { get; set; }  // inventoryArray.inventory (String
        public string qty { get; set; }        // inventoryArray.qty (String
        public List<AssemblyDataField> assemblyDataFields { get; set; } = new List<AssemblyDataField>(); // inventoryArray.assemblyDataFields (Array of Object
    }

    public class AssemblyDataField
    {
        public string attribute { get; set; }  // assemblyDataFields.attribute (String
        public string value { get; set; }      // assemblyDataFields.value (String
    }



    /// <summary>
    /// 获取包装相关信息
    /// </summary>
    public class GetAllLabelContents
    {
        public string site { get; set; }
        /// <summary>
        /// sfcList is one string, not a collection.
        /// </summary>
        public string sfcList { get; set; }
        public string item { get; set; }
        public string languageCode { get; set; }
        public string Y { get; set; }
        public string activity { get; set; }
    }

    /// <summary>
    /// Uses Pascal case names, unlike the request types. LabelFields starts empty, so a result with
    /// no fields can still be enumerated without a null check.
    /// </summary>
    public class LabelContent // 定义返回结果类
    {
        public string Code { get; set; } // 返回码
        public string Message { get; set; } // 返回消息
        public string TemplateVersion { get; set; } // 版本号
        public string Sfc { get; set; } // 测试的SFC号
        public string SysPn { get; set; } // 条码号
        public List<LabelField> LabelFields { get; set; } = new List<LabelField>(); // 标签字段列表
    }

    public class LabelField // 标签字段类
    {
        public string Field { get; set; } // 标签字段名称
        public string Value { get; set; } // 值
        /// <summary>
        /// Formula is stored as text next to Value, and nothing in this type evaluates it.
        /// </summary>
        public string Formula { get; set; } // 计算公式
    }



    /// <summary>
    /// 资源数据收集,适合于发动机返修
    /// </summary>

    public class DataCollectForResourceInspect
    {
        /// <summary>
        /// Unlike the SFC-based collection types, this one has no sfc field. dcMode, executeMode
        /// and dcSequence are all text, and parametricDataArray starts null.
        /// </summary>
        public string site { get; set; }
        public string user { get; set; }
        public string dcMode { get; set; }
        public string executeMode { get; set; }
        public string resource { get; set; }
        public string operation { get; set; }
        public string operationRevision { get; set; }
        public string dcGroup { get; set; }
        public string dcGroupRevision { get; set; }
        public string dcSequence { get; set; }

        public List<ParametricData> parametricDataArray { get; set; }

    }




    //个人头部文件
    public class AuthHeader
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }


    /// <summary>
    /// 条码传值
    /// </summary>
    public class GetSfcStatusAndOperationParams
    {
        /// <summary>
        /// Carries only the site and a barcode.
        /// </summary>
        public string site { get; set; }
        public string barcode { get; set; }
    }


}
