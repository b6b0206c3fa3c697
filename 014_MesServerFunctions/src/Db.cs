/*
 * Wraps two stored-procedure calls that work on a gearbox serial number. One looks up the machine
 * type for a serial. The other records a serial with its type and station. Both go through
 * DataAccess.ExecuteStoredProcedure and report success as a bool.
 */
using System;
using System.Data;
using DataLinkMesWork;
using System.Data.SqlClient;

namespace MesServerFunctions
{
    public class Db
    {
        /// <summary>
        /// Returns true only when the procedure succeeds and gives at least one row. The outs are
        /// then filled from the first row, and EngineID echoes partSn. On failure or an empty table
        /// the outs keep their defaults, with IsRepeatedNumber left at 2.
        /// </summary>
        public static bool GetEngineType(string partSn, out int EngineTypeID, out string EngineType, out string EngineID,out int IsRepeatedNumber)
        {
            DataTable dtTemp = new DataTable();
            EngineTypeID = 0;
            EngineType = "";
            EngineID = "";
            IsRepeatedNumber=2;
            string spName = "北汽福田变速器序列号总线上线_获得机型信息";
            SqlParameter[] parms = new SqlParameter[]
                    {
                        new SqlParameter("@变速器序列号",partSn)
                    };
            bool flag = false;
            flag = DataAccess.ExecuteStoredProcedure(spName, ref parms,out dtTemp);
            if (flag)
            {
                if (dtTemp.Rows.Count >0)
                {
                    IsRepeatedNumber = Convert.ToInt32(dtTemp.Rows[0]["IsRepeatedNumber"]);
                    EngineTypeID = Convert.ToInt32(dtTemp.Rows[0]["EngineTypeID"]);
                    EngineType =dtTemp.Rows[0]["EngineType"].ToString();
                    EngineID = partSn;
                    return true;
                }
            }
            return false;
        }

        public static bool UpLoadOpNameInsert(string partSn, int EngineTypeID, string EngineType, string OpName)
        {
            string spName = "北汽福田变速器序列号总线上线_增加";
            SqlParameter[] parms = new SqlParameter[]
                    {
                        new SqlParameter("@变速器序列号",partSn),
                        new SqlParameter("@基本型号代码",EngineTypeID),
                        new SqlParameter("@基本型号",EngineType),
                        new SqlParameter("@工位号",OpName),
                    };
            return DataAccess.ExecuteStoredProcedure(spName, ref parms);
        }

        
        
    }
}
