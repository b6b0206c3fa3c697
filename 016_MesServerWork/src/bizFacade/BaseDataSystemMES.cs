using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using MesServerWork;
using MisDataFunDll;

namespace bizFacade
{
    /// <summary>
    /// 工位MOBY记录的单项 (OpName_MIS_MOBY_Insert 的三参数形式): 名称原样作为 @项目 传给存储过程。
    /// </summary>
    public enum MobyTagType
    {
        EngineTypeID,
        EngineType,
        EngineID,
        OrderForm,
        PartPallet_Code,
        EngineTypeID_MES,
        EngineType_MES,
        EngineID_MES,
        OrderForm_MES,
        WorkStartIn,
        WorkStart,
        WorkStartOut
    }

    /// <summary>
    /// The station data layer under the name MIS_BASE and the plug-ins use. MisDataFun is the one
    /// implementation, so its static methods answer here too; this class holds only what
    /// MisDataFun lacks or has in another form.
    /// </summary>
    public class BaseDataSystemMES : MisDataFun
    {
        #region MOBY 工位当前工件

        /// <summary>
        /// The same record as MisDataFun.OpName_MIS_MOBY_Insert, with the order number second.
        /// </summary>
        public static bool OpName_MIS_MOBY_Insert(string opName, string orderForm, int engineTypeID, string engineType, string engineID, int palletCode, int repairCode, int Is_repairBarcode, string repairBarcode)
        {
            return MisDataFun.OpName_MIS_MOBY_Insert(opName, engineTypeID, engineType, engineID, palletCode, orderForm, repairCode, Is_repairBarcode, repairBarcode);
        }

        /// <summary>
        /// Sets one item of the station's MOBY record; the procedure picks the column by @项目.
        /// </summary>
        public static bool OpName_MIS_MOBY_Insert(string opName, MobyTagType tagType, string value)
        {
            string queryStoreName = "测量数据工位_监控系统_MOBY_单项_修改";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@项目", tagType.ToString()),
                new SqlParameter("@值", value ?? ""),
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        /// <summary>
        /// MisDataFun.Moby_Select without its last value; the repair flag and barcode come back as
        /// Moby_Select gives them.
        /// </summary>
        public static void OpName_MIS_Moby_Select(string opName, out string OrderForm, out int EngineTypeID, out string EngineType, out string EngineID, out string PartPallet_Code, out int IsrepairBarcode, out string repairBarcode)
        {
            string engineTypeString;
            MisDataFun.Moby_Select(opName, out OrderForm, out EngineTypeID, out EngineType, out EngineID, out PartPallet_Code, out IsrepairBarcode, out repairBarcode, out engineTypeString);
        }

        /// <summary>
        /// The order of a workpiece and its disassembly data (订单号, 拆解标志, 拆解返修条码).
        /// </summary>
        public static bool GetEngineID_Select(string opName, string engineID, out DataTable dt)
        {
            string queryStoreName = "生产计划_派工订单_发动机号_查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@发动机号", engineID),
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
        }

        #endregion

        #region 物料

        /// <summary>
        /// Stores a scanned material barcode against the station's part list; isOk is true when the
        /// barcode belongs to a material of the list.
        /// </summary>
        public static bool PartMaterial_DM_Update(string opName, string barCode, out bool isOk)
        {
            isOk = false;
            string queryStoreName = "电子看板_装配零件_临时表_修改_零件条码_扫码";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@条码", barCode ?? ""),
                new SqlParameter("@是否有效", SqlDbType.Int),
                };
            param[2].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                isOk = param[2].Value != DBNull.Value && Convert.ToInt32(param[2].Value) == 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Carries the station's batch materials over to the workpiece that just arrived.
        /// </summary>
        public static bool MaterialPush_EngineIDStatus_Insert(string opName)
        {
            return Execute("电子看板_装配零件_临时表_物料推送_增加", opName);
        }

        /// <summary>
        /// 北汽: builds the station's part list for the new type (the sibling of
        /// MesServer_Process_EngineTypeOver).
        /// </summary>
        public static bool MesServer_Process_EngineTypeOverBQ(string opName)
        {
            return Execute("电子看板_装配零件_临时表_增加_北汽", opName);
        }

        /// <summary>
        /// 北汽, first station: a new workpiece came online before its type is known.
        /// </summary>
        public static bool MesServer_Process_EngineTypeOver_BQ_FirstOP(string opName)
        {
            return Execute("电子看板_装配零件_临时表_增加_北汽_首工位", opName);
        }

        /// <summary>
        /// The materials that differ between the station's present list and the given type.
        /// </summary>
        public static DataTable EngineTypeChange(string opName, string engineType)
        {
            string queryStoreName = "电子看板_装配零件_机型切换_差异物料_查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@发动机型号", engineType ?? ""),
                };
            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            return dt;
        }

        #endregion

        #region 主线与子线匹配

        public static bool MailLineAndSubLineData_Insert(string engineID, int engineTypeID, string engineType, string mainEngineID)
        {
            string queryStoreName = "测量数据_主线子线_匹配关系_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@子线发动机号", engineID ?? ""),
                new SqlParameter("@产品型号代码", engineTypeID),
                new SqlParameter("@发动机型号", engineType ?? ""),
                new SqlParameter("@主线发动机号", mainEngineID ?? ""),
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static bool SubLineLoadPartCountMatch_Select(string opName, out int matchCount)
        {
            matchCount = 0;
            string queryStoreName = "测量数据工位_子线匹配数量_查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@匹配数量", SqlDbType.Int),
                };
            param[1].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                matchCount = param[1].Value == DBNull.Value ? 0 : Convert.ToInt32(param[1].Value);
                return true;
            }
            return false;
        }

        public static bool SubLineLoadPartCountMatch_Update(string opName, int matchCount)
        {
            string queryStoreName = "测量数据工位_子线匹配数量_修改";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@匹配数量", SqlDbType.Int) { Value = matchCount },
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        #endregion

        #region 变速器序列号上线 (北汽)

        /// <summary>
        /// True for a serial not yet on the line: the procedure 014 Db.GetEngineType reads answers
        /// IsRepeatedNumber 0.
        /// </summary>
        public static bool EngineTypeID_IsNotRepeatedNumber(string partSn)
        {
            string queryStoreName = "北汽福田变速器序列号总线上线_获得机型信息";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@变速器序列号", partSn ?? ""),
                };
            DataTable dt;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt) && dt.Rows.Count > 0)
            {
                return Convert.ToInt32(dt.Rows[0]["IsRepeatedNumber"]) == 0;
            }
            return false;
        }

        /// <summary>
        /// The order now planned at the line-entry station. The values are kept as passed when no
        /// order is found.
        /// </summary>
        public static bool GetEngineTypeUpLoadOpName(string opName, ref int engineTypeID, ref string engineType, ref string orderForm, ref int completeCount, ref int planCount)
        {
            string queryStoreName = "生产计划_派工订单_上线工位_当前订单_查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                };
            DataTable dt;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt) && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                engineTypeID = Convert.ToInt32(row["机型代码"]);
                engineType = row["机型"].ToString();
                orderForm = row["订单号"].ToString();
                completeCount = Convert.ToInt32(row["完成数量"]);
                planCount = Convert.ToInt32(row["计划数量"]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The power take-off options of a gearbox serial; kept as passed when there is no row.
        /// </summary>
        public static bool UpLoadPTO(string partSn, ref int PTOpenairCase, ref int PTOilPump, ref int PTBypassValve, ref int PTIAMParameter, ref string PTOncoMachine)
        {
            string queryStoreName = "北汽福田变速器序列号_取力器配置_查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@变速器序列号", partSn ?? ""),
                };
            DataTable dt;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt) && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                PTOpenairCase = Convert.ToInt32(row["PTOpenairCase"]);
                PTOilPump = Convert.ToInt32(row["PTOilPump"]);
                PTBypassValve = Convert.ToInt32(row["PTBypassValve"]);
                PTIAMParameter = Convert.ToInt32(row["PTIAMParameter"]);
                PTOncoMachine = row["PTOncoMachine"].ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The current PLC recipe block and its address; both are kept as passed when there is none.
        /// </summary>
        public static bool PLCRcipeCurrent(ref byte[] recipeData, ref string tagAdr)
        {
            DataTable dt;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure("PLC_配方_当前配方_查询", out dt) && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                if (row["配方数据"] is byte[] data)
                {
                    recipeData = data;
                }
                string adr = row["配方地址"].ToString();
                if (adr != "")
                {
                    tagAdr = adr;
                }
                return true;
            }
            return false;
        }

        #endregion

        #region 工位状态

        public static bool BaseData_tagTable_Engine_IsNG_Insert(string opName, string engineID, string ngItem, string remark)
        {
            string queryStoreName = "测量数据发动机不合格_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@发动机号", engineID ?? ""),
                new SqlParameter("@不合格项目", ngItem ?? ""),
                new SqlParameter("@备注", remark ?? ""),
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static bool BaseData_tagTable_Engine_IsNG_Delete(string opName, string engineID)
        {
            string queryStoreName = "测量数据发动机不合格_删除";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@发动机号", engineID ?? ""),
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        /// <summary>
        /// The station's line state as the terminal set it (0, 1 or 2).
        /// </summary>
        public static bool IsOnLine_Update(string opName, string onLineState)
        {
            string queryStoreName = "测量数据工位_监控系统_线态_修改";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@线态", onLineState ?? ""),
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        /// <summary>
        /// Per-station flag "continue matching after the quality check" (web command ContinueMatch),
        /// kept in memory only.
        /// </summary>
        public static Hashtable hashtable_QualityVerifyStatus = Hashtable.Synchronized(new Hashtable());

        public static void QualityVerifyStatus_Hash_Write(string opName, bool status)
        {
            hashtable_QualityVerifyStatus[opName] = status;
        }

        #endregion

        #region 质量数据

        public static DataTable BuildDataTables_WWW()
        {
            return MisDataSaveDateMesRead.Funtion.BuildDataTables_WWW();
        }

        /// <summary>
        /// MisDataFun's index insert with the MesRead TagID as a number.
        /// </summary>
        public static bool BaseData_tagTable_QualityData_B5A_IndexInsert(string EngineID, int tagID, string EngineType, int EngineTypeID, string opName, int isGoodBad, string PartPalletCode, out int Id_tagCF)
        {
            return MisDataFun.BaseData_tagTable_QualityData_B5A_IndexInsert(EngineID ?? "", tagID.ToString(), EngineType ?? "", EngineTypeID, opName, isGoodBad, PartPalletCode ?? "", out Id_tagCF);
        }

        /// <summary>
        /// Turns one station's quality values (TagID → QualityDataType) into detail rows of dt.
        /// The tags of type EngineTypeID, EngineID, EngineType, PartPalletCode, OrderNo/OrderFormPLC
        /// and QualityMask give the product fields instead of rows; what they leave empty is taken
        /// from the station's MOBY record. Each row takes 测量位置/测量项目/测量单位 and the limits
        /// from the tag's row in basicDataTagValue, and the limits from basicDataTagValueUpDown when
        /// it has a row for the tag (and the product's 发动机机型代码, if it has that column).
        /// qualityMark is the PLC QualityMask when present, else 2 when an item is judged 2, else 1.
        /// Counts: rows, items judged 1 (good), judged 2 (bad), not judged, values skipped.
        /// </summary>
        public static void GetQualityDataTable_B5A(Hashtable valueList, string opName, DataTable basicDataTagValue, DataTable basicDataTagValueUpDown,
            ref DataTable dt, ref int qualityMark, ref int engineTypeID, ref string engineID, ref string engineType, ref string partPalletCode,
            ref string orderForm, ref string engineTypeKey, Hashtable hashtable_EngineTypeID,
            ref int rowCount, ref int goodCount, ref int badCount, ref int noneCount, ref int skipCount)
        {
            if (dt == null)
            {
                dt = BuildDataTables_WWW();
            }
            int qualityMaskPLC = 0;
            List<QualityDataType> items = new List<QualityDataType>();
            foreach (DictionaryEntry entry in valueList ?? new Hashtable())
            {
                if (!(entry.Value is QualityDataType))
                {
                    skipCount++;
                    continue;
                }
                QualityDataType q = (QualityDataType)entry.Value;
                string text = ValueText(q.tagValue);
                switch ((EnumTagTypeCodeID)q.tagValueType)
                {
                    case EnumTagTypeCodeID.EngineTypeID:
                        int.TryParse(text, out engineTypeID);
                        break;
                    case EnumTagTypeCodeID.EngineID:
                        engineID = text;
                        break;
                    case EnumTagTypeCodeID.EngineType:
                        engineType = text;
                        break;
                    case EnumTagTypeCodeID.PartPalletCode:
                        partPalletCode = text;
                        break;
                    case EnumTagTypeCodeID.OrderNo:
                    case EnumTagTypeCodeID.OrderFormPLC:
                        orderForm = text;
                        break;
                    case EnumTagTypeCodeID.QualityMask:
                        int.TryParse(text, out qualityMaskPLC);
                        break;
                    default:
                        items.Add(q);
                        break;
                }
            }

            if (string.IsNullOrEmpty(engineID) || engineTypeID <= 0)
            {
                string mOrderForm, mEngineType, mEngineID, mPallet, mRepairBarcode, mTypeString;
                int mEngineTypeID, mRepair;
                MisDataFun.Moby_Select(opName, out mOrderForm, out mEngineTypeID, out mEngineType, out mEngineID, out mPallet, out mRepair, out mRepairBarcode, out mTypeString);
                if (string.IsNullOrEmpty(engineID)) engineID = mEngineID;
                if (engineTypeID <= 0) engineTypeID = mEngineTypeID;
                if (string.IsNullOrEmpty(engineType)) engineType = mEngineType;
                if (string.IsNullOrEmpty(partPalletCode)) partPalletCode = mPallet;
                if (string.IsNullOrEmpty(orderForm)) orderForm = mOrderForm;
            }
            if (hashtable_EngineTypeID != null && hashtable_EngineTypeID.ContainsKey(engineTypeID))
            {
                engineTypeKey = Convert.ToString(hashtable_EngineTypeID[engineTypeID]);
            }

            foreach (QualityDataType q in items.OrderBy(x => x.tagOrderBy).ThenBy(x => x.tagItemOrderBy).ThenBy(x => x.tagID))
            {
                try
                {
                    DataRow basic = FindTagRow(basicDataTagValue, q.tagID, -1);
                    DataRow upDown = FindTagRow(basicDataTagValueUpDown, q.tagID, engineTypeID);
                    DataRow dr = dt.NewRow();
                    dr["TagID"] = q.tagID;
                    dr["TagValue"] = ValueText(q.tagValue);
                    dr["IsGoodBad"] = q.isGoodBad;
                    dr["工位号"] = opName;
                    dr["测量位置"] = Cell(basic, "测量位置");
                    dr["测量项目"] = Cell(basic, "测量项目");
                    dr["测量单位"] = Cell(basic, "测量单位");
                    foreach (string column in new[] { "理论值", "上限值", "下限值" })
                    {
                        string limit = Cell(upDown, column);
                        dr[column] = limit != "" ? limit : Cell(basic, column);
                    }
                    dr["列位置"] = q.tagOrderBy;
                    dr["变量排序"] = q.tagItemOrderBy;
                    dt.Rows.Add(dr);
                    rowCount++;
                    if (q.isGoodBad == 1) goodCount++;
                    else if (q.isGoodBad == 2) badCount++;
                    else noneCount++;
                }
                catch (Exception)
                {
                    skipCount++;
                }
            }
            qualityMark = qualityMaskPLC > 0 ? qualityMaskPLC : (badCount > 0 ? 2 : 1);
        }

        /// <summary>
        /// A tag value as stored: arrays as "a|b|c|", booleans as 1/0.
        /// </summary>
        private static string ValueText(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            if (value is string s) return s;
            if (value is bool b) return b ? "1" : "0";
            if (value is Array array)
            {
                string text = "";
                foreach (object item in array)
                {
                    text += ValueText(item) + "|";
                }
                return text;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static DataRow FindTagRow(DataTable table, string tagID, int engineTypeID)
        {
            if (table == null || !table.Columns.Contains("TagID")) return null;
            bool byType = engineTypeID >= 0 && table.Columns.Contains("发动机机型代码");
            foreach (DataRow row in table.Rows)
            {
                if (row["TagID"].ToString() == tagID
                    && (!byType || row["发动机机型代码"].ToString() == engineTypeID.ToString()))
                {
                    return row;
                }
            }
            return null;
        }

        private static string Cell(DataRow row, string column)
        {
            return row != null && row.Table.Columns.Contains(column) ? row[column].ToString() : "";
        }

        #endregion

        /// <summary>
        /// Runs a procedure whose only parameter is @工位号.
        /// </summary>
        private static bool Execute(string queryStoreName, string opName)
        {
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }
    }
}
