using System.Data;

namespace DataLinkMesWork
{
    /// <summary>
    /// The data-access layer under the name most parts use; 004's DataLinkMesWork1.DataAccess is the
    /// one implementation, so its static members answer here too.
    /// </summary>
    public class DataAccess : DataLinkMesWork1.DataAccess
    {
    }

    /// <summary>
    /// Queries against a connection string the caller passes (004 Print_Sql).
    /// </summary>
    public class SQLCommon : DataLinkMesWork1.DataAccess
    {
        /// <summary>
        /// The first result table of sql; an empty table and false when the query fails.
        /// </summary>
        public static bool ExecuteDataTable(string sql, string connectionString, out DataTable dt, out string errorMessage)
        {
            bool flag = ExecuteDataset(sql, connectionString, out DataSet ds, out errorMessage);
            dt = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            return flag;
        }
    }
}
