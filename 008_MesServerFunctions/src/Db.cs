/*
 * Runs three stored procedures through DataLinkMesWork1.DataAccess.ExecuteStoredProcedure and
 * turns their results into out values and a success flag for the station logic. The two check
 * methods read only the first row of the returned table. They return true only when the call
 * succeeds and yields at least one row. Otherwise the out values keep their preset defaults. The
 * method that records the OPA90-to-OP50 pass reads no table and returns only the call's own
 * result.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MesServerFunctions
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public class Db
    {

        /// <summary>
        /// OP50\OPA90开工互锁判定
        /// </summary>
        /// <returns></returns>
        public static bool OP50_OPA90_MatchResult(
            int EngineTypeID,
            int EngineTypeID_QiaoKe,
            string EngineID,
            string OrderForm,
            out int MatchResult,
            out string MatchResultStr
            )
        {
            bool Flag = false;
            DataTable dt = new DataTable();
            string sql = "合力_OPA90是否允许工作_判断";
            // MatchResult and MatchResultStr get these values before the call, so a failed call or
            // an empty result still leaves the out values set while the method returns false.
            MatchResult = 3;
            MatchResultStr = "默认是报警 程序出错";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@轮毂机型",EngineTypeID),
                new SqlParameter("@轮毂总成号",EngineID),
                new SqlParameter("@桥壳_机型",EngineTypeID_QiaoKe),
                new SqlParameter("@订单号",OrderForm),
            };
            // The parameter array is passed by ref because the data-access signature requires it,
            // and dt is replaced by the table the call produces.
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(sql, ref parameters, out dt))
            {
                if (dt.Rows.Count > 0)
                {
                    // Only row 0 is used, and any further rows are ignored; Convert.ToInt32 throws
                    // if the column holds DBNull.
                    MatchResult = Convert.ToInt32(dt.Rows[0]["最终结果"]);
                    MatchResultStr = dt.Rows[0]["最终结果说明"].ToString();
                    Flag = true;
                }
            }
            return Flag;
        }

        /// <summary>
        /// 桥壳-轮毂 OP50 过站
        /// </summary>
        /// <param name="partSn_Main">桥壳</param>
        /// <param name="partSn_Sub">轮毂</param>
        /// <returns></returns>
        public static bool OPA90_TO_OP50_WorkFinish(string partSn_Main, string partSn_Sub)
        {
            string sql = "合力_转线_OPA90_TO_OP050";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@轮毂总成号",partSn_Sub),
                new SqlParameter("@桥壳总成号",partSn_Main),
            };
            // The procedure's success is returned directly; it produces no result table, so there
            // is nothing to read back.
            return (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(sql, ref parameters));
        }


        /// <summary>
        /// OP50是否允许工作判定
        /// </summary>
        /// <param name="MainLineAllowWork"></param>
        public static bool OPA90_TO_OP50_CheckTwoFinish(out int MainLineAllowWork)
        {
            bool Flag = false;
            // MainLineAllowWork stays 2 whenever the call fails or returns no rows, and Flag tells
            // the caller which case it got.
            MainLineAllowWork = 2;
            DataTable dt = new DataTable();

            string sql = "合力_OP050是否允许工作_判断";
            // The array is empty because this procedure takes no inputs, but it must still exist
            // to be passed by ref.
            SqlParameter[] parameters = new SqlParameter[]
            {
            };
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(sql, ref parameters, out dt))
            {
                if (dt.Rows.Count > 0)
                {
                    MainLineAllowWork = Convert.ToInt32(dt.Rows[0]["是否允许工作"]);
                    Flag = true;
                }
            }
            return Flag;
        }

    }
}
