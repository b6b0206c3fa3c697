/*
 * Exercises the static DataAccess helpers against the database: a stored procedure that returns
 * both an output parameter and a result set, a bulk copy read back row by row, and the failure
 * results of a missing procedure and a missing table. Each write uses a fresh engine id cut from a
 * GUID, so the read-back queries match only rows of the current run.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DataLinkMesWork1;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// DataAccess against the SQL Server stand-in in front of MariaDB.
    /// </summary>
    public class DataAccessTests
    {
        static SqlParameter[] IndexParameters(string engineID)
        {
            SqlParameter[] param =
            {
                new SqlParameter("@EngineID", engineID), new SqlParameter("@TagID_CF", "19"),
                new SqlParameter("@EngineType", "发动机A"), new SqlParameter("@EngineTypeID", 3),
                new SqlParameter("@工位号", "OP010"), new SqlParameter("@托盘编号", "P7"),
                new SqlParameter("@合格标志", 1), new SqlParameter("@Id_tagCF", 0)
            };
            param[7].Direction = ParameterDirection.Output;
            return param;
        }

        [Fact]
        public void ProcedureReturnsItsOutputParameterAndResultSet()
        {
            // "E" plus the first 10 hex digits of a GUID gives an 11-character id such as
            // "E3f2a9c01b7".
            string engineID = "E" + Guid.NewGuid().ToString("N").Substring(0, 10);
            SqlParameter[] param = IndexParameters(engineID);

            // The array goes by ref so the call can report the output value through it, and the
            // out table carries the procedure's result set.
            Assert.True(DataAccess.ExecuteStoredProcedure("测量数据合格索引_增加", ref param, out DataTable dt));

            int id = Convert.ToInt32(param[7].Value);
            Assert.True(id > 0);
            // The new id must agree between the output parameter and the first result row.
            Assert.Equal(id, Convert.ToInt32(dt.Rows[0]["Id_tagCF"]));
            // An inline query in T-SQL (brackets, TOP) reads the row back.
            Assert.True(DataAccess.ExecuteDataTable("SELECT TOP (1) [Id_tagCF], [EngineType], [合格标志] FROM [测量数据合格索引] WHERE [EngineID] = '" + engineID + "' ORDER BY [Id_tagCF] DESC", out DataTable back));
            Assert.Equal(id, Convert.ToInt32(back.Rows[0]["Id_tagCF"]));
            Assert.Equal("发动机A", back.Rows[0]["EngineType"]);
        }

        [Fact]
        public void BulkCopyWritesEveryRow()
        {
            string engineID = "B" + Guid.NewGuid().ToString("N").Substring(0, 10);
            DataTable dt = new DataTable("测量数据合格");
            dt.Columns.Add("Id_tagCF", typeof(int));
            dt.Columns.Add("EngineID", typeof(string));
            dt.Columns.Add("TagID", typeof(string));
            dt.Columns.Add("TagValue", typeof(string));
            dt.Columns.Add("IsGoodBad", typeof(int));
            dt.Columns.Add("测量项目", typeof(string));
            // Both rows share Id_tagCF 5 and the engine id. ORDER BY TagID on read-back then puts
            // 10502 at index 1.
            dt.Rows.Add(5, engineID, "10501", "80.01", 1, "直径");
            dt.Rows.Add(5, engineID, "10502", "80.09", 2, "直径");

            // The error text doubles as the assertion message when the copy fails.
            Assert.True(DataAccess.SqlbulkcopyInsert(dt, out string error), error);

            DataAccess.ExecuteDataTable("SELECT [TagID], [TagValue], [IsGoodBad], [测量项目] FROM [测量数据合格] WHERE [EngineID] = '" + engineID + "' ORDER BY [TagID]", out DataTable back);
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal("80.09", back.Rows[1]["TagValue"]);
            Assert.Equal(2, Convert.ToInt32(back.Rows[1]["IsGoodBad"]));
            Assert.Equal("直径", back.Rows[0]["测量项目"]);
        }

        [Fact]
        public void FailingProcedureReturnsFalseWithTheErrorText()
        {
            SqlParameter[] param = { new SqlParameter("@工位号", "OP010") };

            // The overload with an out string returns false along with the server's error, which
            // must name the procedure.
            Assert.False(DataAccess.ExecuteStoredProcedure("不存在的过程", ref param, out string error));
            Assert.Contains("不存在的过程", error);
        }

        [Fact]
        public void FailingQueryWithParametersGivesNoTable()
        {
            SqlParameter[] param = { new SqlParameter("@工位号", "OP010") };

            // A failed query with parameters yields null rather than an empty table.
            Assert.Null(DataAccess.ExecuteSQL("SELECT [TagID] FROM [不存在的表] WHERE [工位号] = @工位号", ref param));
        }
    }
}
