/*
 * Wraps station-level stored procedures. Each method builds SqlParameters, starting with the
 * station number, and runs them through DataAccess.ExecuteStoredProcedure. The completion call
 * also sends an assembly number, an order and a quality flag. Each method then returns either the
 * resulting table or a bool for success. The two order-matching methods read only the first row of
 * the result and fill their out values from named columns. If the call fails or returns no rows,
 * the outputs keep their defaults, with isCheckOk left at 2.
 */
using DataLinkMesWork1;
using System;
using System.Data;
using System.Data.SqlClient;

namespace MesServerFunctions
{
    public class Db
    {
        /// <summary>
        /// Every out value gets a default first, so callers always receive defined values. Only
        /// opName is sent to the procedure. The returned DataTable lets callers look at every row,
        /// but only row 0 feeds the outputs.
        /// </summary>
        public static DataTable GetEngineType_Order(string opName, string Program_No, out int EngineTypeID, out string EngineType, out string EngineID,
               out string OrderForm, out int isCheckOk, out int planCount, out int haveUploadCount, out int remainingQuantity, out string msg)
        {
            DataTable dt = new DataTable();
            // Callers see 2 whenever the procedure fails or yields no rows. Otherwise it is
            // replaced by the row's match column.
            isCheckOk = 2;
            EngineTypeID = 0;
            EngineType = "";
            EngineID = "";
            OrderForm = "";
            planCount = 0;
            haveUploadCount = 0;
            remainingQuantity = 0;
            msg = "";
            string ProcName = "平芝_生产上线_判断机型订单是否匹配_分线";
            SqlParameter[] parameter1 = new SqlParameter[]
                        {
                new SqlParameter("@工位号",opName)
                        };
            // If the call reports failure, dt holds whatever ExecuteStoredProcedure assigned to
            // its out argument, and every default above stays in place.
            if (DataAccess.ExecuteStoredProcedure(ProcName, ref parameter1, out dt))
            {
                if (dt.Rows.Count > 0)
                {
                    // Convert.ToInt32 throws on a DBNull or non-numeric cell, and a missing column
                    // throws on lookup. A bad first row therefore raises an exception instead of
                    // returning the defaults.
                    EngineTypeID = Convert.ToInt32(dt.Rows[0]["机型代码"]);
                    EngineType = dt.Rows[0]["机型"].ToString();
                    EngineID = dt.Rows[0]["变速箱总成号"].ToString();
                    OrderForm = dt.Rows[0]["订单号"].ToString();
                    isCheckOk = Convert.ToInt32(dt.Rows[0]["是否匹配"]);
                    planCount = Convert.ToInt32(dt.Rows[0]["计划上料数量"]);
                    haveUploadCount = Convert.ToInt32(dt.Rows[0]["已上料数量"]);
                    remainingQuantity = Convert.ToInt32(dt.Rows[0]["待上料数量"]);
                    msg = (dt.Rows[0]["msg"].ToString());
                    return dt;
                }
                else
                {
                    return dt;
                }

            }
            return dt;
        }
        /// <summary>
        /// 计算分装线上线数
        /// </summary>
        /// <param name="EngineID"></param>
        /// <param name="opName"></param>
        /// <param name="OrderForm"></param>
        /// <param name="qualityMask"></param>
        /// <returns></returns>
        public static bool SubLine_WorkFinish(string EngineID, string opName, string OrderForm, int qualityMask)
        {
            DataTable dt = new DataTable();
            string ProcName = "合力_分装线上线完成_扣数";
            SqlParameter[] parameter1 = new SqlParameter[]
                        {
                new SqlParameter("@差速器总成号",EngineID),
                new SqlParameter("@工位号",opName),
                new SqlParameter("@订单号",OrderForm),
                new SqlParameter("@合格标志",qualityMask)
                        };
            // Only the procedure's success flag reaches the caller. The result table in dt is not
            // read.
            if (DataAccess.ExecuteStoredProcedure(ProcName, ref parameter1, out dt))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Stores the station's pending-upline count. It returns true exactly when
        /// ExecuteStoredProcedure reports success, and the result table is ignored.
        /// </summary>
        public static bool UpdateWait_NUM_PLC(string opName, int Wait_NUM)
        {
            DataTable dt = new DataTable();
            string ProcName = "合力_分装线PLC_更新待上线数量";
            SqlParameter[] parameter1 = new SqlParameter[]
                        {
                new SqlParameter("@工位号",opName),
                new SqlParameter("@待上线数量",Wait_NUM)
                        };
            if (DataAccess.ExecuteStoredProcedure(ProcName, ref parameter1, out dt))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Unlike GetEngineType_Order, this returns a bool and fills the outputs only when the
        /// first row's match column reads exactly "1" as a string. Any other match value returns
        /// false, as do no rows or a failed call, and leaves every output at its default, including
        /// isCheckOk = 2.
        /// </summary>
        public static bool GethandType_Order(string opName, out int EngineTypeID, out string EngineType, out string EngineID,
               out string OrderForm, out int isCheckOk, out int planCount, out int haveUploadCount, out int remainingQuantity)
        {
            DataTable dt = new DataTable();
            isCheckOk = 2;
            EngineTypeID = 0;
            EngineType = "";
            EngineID = "";
            OrderForm = "";
            planCount = 0;
            haveUploadCount = 0;
            remainingQuantity = 0;
            string ProcName = "合力_生产上线_分线_判断机型订单是否匹配";
            SqlParameter[] parameter1 = new SqlParameter[]
                        {
                new SqlParameter("@工位号",opName)
                        };
            if (DataAccess.ExecuteStoredProcedure(ProcName, ref parameter1, out dt))
            {
                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows[0]["是否匹配"].ToString() == "1")
                    {
                        EngineTypeID = Convert.ToInt32(dt.Rows[0]["机型代码"]);
                        EngineType = dt.Rows[0]["机型"].ToString();
                        EngineID = dt.Rows[0]["变速箱总成号"].ToString();
                        OrderForm = dt.Rows[0]["订单号"].ToString();
                        // This is always 1 here, because the branch is reached only when the match
                        // column is "1".
                        isCheckOk = Convert.ToInt32(dt.Rows[0]["是否匹配"]);
                        planCount = Convert.ToInt32(dt.Rows[0]["计划上料数量"]);
                        haveUploadCount = Convert.ToInt32(dt.Rows[0]["已上料数量"]);
                        remainingQuantity = Convert.ToInt32(dt.Rows[0]["待上料数量"]);
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    return false;
                }

            }
            return false;
        }
    }
}
