/*
 * Wraps the stored procedures that add, query and delete rows in the electronic kanban's temporary
 * quality-data tables; each method builds its parameters and passes them to DataAccess from
 * DataLinkMesWork1. The insert methods differ in what they record: a product-level result per
 * station, the same result with a repair station, or a per-step measurement keyed either by tag ID
 * or, for a standby tightening station, by variable order. The working-step query is sent as a
 * literal exec string instead of named parameters, and the delete asks for one station, step
 * position and engine to be cleared.
 */
using DataLinkMesWork1;
using System;
using System.Data;
using System.Data.SqlClient;

namespace MisDataFunDll
{
    public class ShaftPosition
    {
        /// <summary>
        /// 带返修工位录入数据
        /// </summary>
        public static void ShaftPosition_Data_OpNameRepair_Insert(string engineID, string engineType,int engineTypeID,
            string opName, string opNameRepair,string orderForm,int isOK)
        {
            // Like the six-argument ShaftPosition_Data_Insert, but it calls a separate procedure
            // that also receives the repair station in @工位号返修工位.
            string strSql = "测量数据合格_电子看板_质量数据_临时表_增加_返修工位";
            SqlParameter[] sqlParameter = new SqlParameter[] {
                new SqlParameter("@EngineID",engineID),
                new SqlParameter("@EngineType",engineType),
                new SqlParameter("@EngineTypeID",engineTypeID),
                new SqlParameter("@工位号",opName),
                new SqlParameter("@工位号返修工位",opNameRepair),
                new SqlParameter("@订单号",orderForm),
                new SqlParameter("@合格标志",isOK)
            };
            // Nothing is returned, so the caller gets no result from this call.
            DataAccess.ExecuteStoredProcedure(strSql, ref sqlParameter);
        }

        /// <summary>
        /// 录入数据
        /// </summary>
        public static void ShaftPosition_Data_Insert(string engineID,string engineType,int engineTypeID,string opName,string orderForm,int isOK)
        {
            // This is a product-level record with no step or tag: just the engine, the order and
            // the pass flag isOK, passed as an int.
            string strSql = "测量数据合格_电子看板_质量数据_临时表_增加";
            SqlParameter[] sqlParameter = new SqlParameter[] {
                new SqlParameter("@EngineID",engineID),
                new SqlParameter("@EngineType",engineType),
                new SqlParameter("@EngineTypeID",engineTypeID),
                new SqlParameter("@工位号",opName),
                new SqlParameter("@订单号",orderForm),
                new SqlParameter("@合格标志",isOK)
            };
            DataAccess.ExecuteStoredProcedure(strSql, ref sqlParameter);
        }

        /// <summary>
        /// 备用拧紧工位，录入数据
        /// </summary>
        public static void ShaftPosition_Data_Insert_RepairOpName(string opName, int shaftStep, string engineID,string engineType,
        int engineTypeID,int orderBy,string tagValue, int isOK)
        {
            // Identifies the measurement by @变量排序 (orderBy) instead of a tag ID, which separates
            // it from the eight-argument ShaftPosition_Data_Insert overload.
            string strSql = "电子看板_质量数据_临时表_增加_备用拧紧工位";
            SqlParameter[] sqlParameter = new SqlParameter[] {
                new SqlParameter("@工位号",opName),
                new SqlParameter("@序号",shaftStep),
                new SqlParameter("@EngineID", engineID),
                new SqlParameter("@EngineType", engineType),
                new SqlParameter("@EngineTypeID",engineTypeID),
                new SqlParameter("@变量排序",orderBy),
                new SqlParameter("@测量值", tagValue),
                new SqlParameter("@合格标志", isOK)
            };
            DataAccess.ExecuteStoredProcedure(strSql, ref sqlParameter);
        }
        /// <summary>
        /// 录入数据
        /// </summary>
        public static void ShaftPosition_Data_Insert(string opName,  int shaftStep,string engineID, string engineType,
        int engineTypeID, int tagID,string tagValue, int isOK)
        {
            // Per-step measurement: shaftStep goes to @序号, the tag ID to @TagID, and the measured
            // value is sent as text in @测量值.
            string strSql = "电子看板_质量数据_临时表_增加";
            SqlParameter[] sqlParameter = new SqlParameter[] {
                new SqlParameter("@工位号",opName),
                new SqlParameter("@序号",shaftStep),
                new SqlParameter("@EngineID", engineID),
                new SqlParameter("@EngineType", engineType),
                new SqlParameter("@EngineTypeID",engineTypeID),
                new SqlParameter("@TagID",tagID),
                new SqlParameter("@测量值", tagValue),
                new SqlParameter("@合格标志", isOK)
            };
            DataAccess.ExecuteStoredProcedure(strSql, ref sqlParameter);
        }

        /// <summary>
        /// 查询质量数据工作顺序
        /// 备用拧紧工位存在时
        /// </summary>
        public static void ShaftPosition_Select_WorkingStep(string opName,int engineTypeID, out DataTable dt)
        {
            // dt is set to null first so it is assigned on every path; ExecuteDataTable then
            // supplies the table through its out argument.
            dt = null;
            // Single quotes in opName are doubled so the name stays inside the SQL literal, and a
            // null opName becomes empty; for example, "OP'10" with type 3 gives exec … 'OP''10',3.
            string strSql = "exec 电子看板_工位机型_质量数据测量位置_查询_工作顺序 '" + (opName ?? "").Replace("'", "''") + "'," + engineTypeID.ToString();
            DataAccess.ExecuteDataTable(strSql, out dt);
        }
        /// <summary>
        /// 质量数据删除，干切换工序时
        /// </summary>
        public static void ShaftPosition_Data_Delete(string opName,int shaftStep,string engineID)
        {
            // Here shaftStep is passed as @列位置, whereas the insert methods pass it as @序号.
            string strSql = "电子看板_质量数据_临时表_删除";
            SqlParameter[] sqlParameter = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@列位置", shaftStep),
                new SqlParameter("@EngineID", engineID)
            };
            DataAccess.ExecuteStoredProcedure(strSql, ref sqlParameter);
        }

    }
}
