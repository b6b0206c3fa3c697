/*
 * Wraps SQL Server access through ADO.NET SqlClient in static methods. Each method opens its own
 * connection, runs one text command, stored procedure or bulk copy, and closes the connection
 * again, so no connection or transaction outlives a call. Row data is read with
 * SqlDataAdapter.Fill into a DataTable or DataSet, and single values are read with ExecuteScalar.
 * Whole tables are written either by marking every row Added and calling the adapter's Update, or
 * with SqlBulkCopy. Exceptions raised while running are caught and turned into a false or null
 * result, and the exception text reaches the caller only through overloads that have an
 * error-message out parameter. The only shared state is ConnectionString_MES, which is used by
 * every method that takes no connection string argument.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace DataLinkMesWork1
{
    /// <summary>
    /// The class holds no instance state. ConnectionString_MES is read from the appSettings key of
    /// the same name when the type is initialised. Because the field is public and writable,
    /// assigning it later redirects every overload that doesn't take a connection string.
    /// </summary>
    public class DataAccess
    {
        //設定數據庫連接串（實際上，為了安全一般都是存放在Web.Config中的）
        //當然，如果要更安全的話，你可以將該字串作加密處理
        public static string ConnectionString_MES = ConfigurationManager.AppSettings["ConnectionString_MES"];

        /// <summary>
        /// 執行一條不返回結果的SqlCommand
        /// </summary>
        /// <param name="sql">傳入的SQL Server的命令</param>
        public static bool ExecuteNonQuery(string sql, string connectionString, out string errorMessage)
        {
            // flag turns true only after the command has run without throwing, so false covers a
            // failure to open the connection as well as a failure of the SQL itself.
            bool flag = false;
            errorMessage = "";
            //using  語法
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    //聲明 一個要執行的 sql命令
                    using (SqlCommand SC = new SqlCommand(sql, SqlConn))
                    {
                        // Open sits inside the try, so a bad connection string or an unreachable
                        // server also ends as false, with its text in errorMessage, rather than as
                        // an exception.
                        SqlConn.Open();//打開數據庫
                        // The affected-row count is dropped, so an UPDATE or DELETE that matches
                        // no rows still returns true.
                        SC.ExecuteNonQuery();//執行命令
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    // ex.ToString() keeps the exception type, message and stack trace, so the text
                    // usually spans several lines.
                    errorMessage = ex.ToString();
                }
                finally
                {
                    // The using block disposes the connection as well, so this close only releases
                    // it a little earlier. It is checked against State, so a connection that never
                    // opened is left alone.
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
            }//使用結束
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteDataset(string sql, string connectionString, out DataSet ds, out string errorMessage)
        {
            errorMessage = "";
            bool flag=false;
            errorMessage = "";
            // ds is created before anything can fail, so the caller always receives a DataSet
            // object, never null, even when the method returns false.
            ds = new System.Data.DataSet();
            try
            {

                errorMessage = "";
                ds = new System.Data.DataSet();
                using (SqlConnection SqlConn = new SqlConnection(connectionString))
                {
                    try
                    {
                        SqlConn.Open();//打開數據庫
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            dataAdapter.SelectCommand = new SqlCommand(sql, SqlConn);
                            // Fill adds one DataTable per result set that the SQL batch returns,
                            // named Table, Table1 and so on in order.
                            dataAdapter.Fill(ds);//將結果填充到數據集DataSet中
                        }
                        flag = true;
                    }
                    catch (System.Exception ex)
                    {
                        errorMessage = ex.ToString();
                    }
                    finally
                    {
                        if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                        {
                            SqlConn.Close();
                        }
                    }
                }
                // Both return paths give flag, which stays false unless Fill finished without
                // throwing.
                return flag;
            }
            catch (System.Exception)
            {
                return flag;

            }
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref System.Data.SqlClient.SqlParameter[] sqlParameters)
        {
            // The text errorMessage collected here is not passed out, so callers of this overload
            // see only true or false.
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";

            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlCommand sc = new SqlCommand(procedureName, SqlConn))
                    {
                       
                        // A CommandTimeout of 0 means no time limit, so a blocked procedure holds
                        // the calling thread until the server or the connection ends it.
                        sc.CommandTimeout = 0;
                        // With StoredProcedure, procedureName is taken as a procedure name and the
                        // parameters are sent by name, so each SqlParameter.ParameterName must
                        // match a parameter of the procedure.
                        sc.CommandType = CommandType.StoredProcedure;
                        // A null array runs the procedure with no arguments. A null element inside
                        // the array makes Add throw, and the method then returns false.
                        if (sqlParameters != null)
                        {
                            for (int i = 0; i < sqlParameters.Length; i++)
                            {
                                sc.Parameters.Add(sqlParameters[i]);
                            }
                        }
                        // Output, InputOutput and ReturnValue parameters in sqlParameters hold
                        // their results after this call, because the same objects sit in the
                        // command's collection.
                        sc.ExecuteNonQuery();//執行命令
                        
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                    if (SqlConn.State == System.Data.ConnectionState.Open) SqlConn.Close();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
                
            }

            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref System.Data.SqlClient.SqlParameter[] sqlParameters, out DataTable dt)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            // dt starts as a new empty table, so on failure the caller gets an empty table rather
            // than null.
            dt = new DataTable();
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())//指的是一個「橋」，用于連接DataSet 和 SQL Server
                        //SqlDataAdapter 是SqlDataReader 的一個封裝（Wrap）類，它是數據集（DataSet）和數據源之間的橋梁
                        //SqlDataAdapter 不但能實現SqlDataReader 的所有功能，而且它比基于連接（connection-based）的數據訪問更有效，
                        //同時能對數據庫中的數據進行增、刪、改等處理
                    {

                        // The adapter's SelectCommand runs the procedure. Fill is then the only
                        // call that executes it.
                        dataAdapter.SelectCommand = new SqlCommand(procedureName, SqlConn);
                        dataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                        dataAdapter.SelectCommand.CommandTimeout = 0;//命令执行时间：0
                        //SqlDataAdapter 對象另有三個屬性：DeleteCommand、InsertCommand 和UpdateCommand，分別指定執行Update()後用于刪除、插入和更新的命令
                        if (sqlParameters != null)
                        {
                            for (int i = 0; i < sqlParameters.Length; i++)
                            {
                                dataAdapter.SelectCommand.Parameters.Add(sqlParameters[i]);
                            }
                        }
                        // Filling a DataTable keeps only the first result set of the procedure;
                        // any later SELECT results are not stored. Output parameter values are set
                        // once Fill has closed its reader.
                        dataAdapter.Fill(dt);//將來自SelectCommand的結果讀到數據表
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }

            }
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref System.Data.SqlClient.SqlParameter[] sqlParameters, out DataSet ds)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            // ds is never null on return; on failure it is the empty DataSet created here.
            ds = new DataSet();

            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {

                        dataAdapter.SelectCommand = new SqlCommand(procedureName, SqlConn);
                        dataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                        dataAdapter.SelectCommand.CommandTimeout = 0;//命令执行时间：0
                        if (sqlParameters != null)
                        {
                            for (int i = 0; i < sqlParameters.Length; i++)
                            {
                                dataAdapter.SelectCommand.Parameters.Add(sqlParameters[i]);
                            }
                        }
                        // Unlike the DataTable overload, every result set of the procedure becomes
                        // its own table in ds, in order.
                        dataAdapter.Fill(ds);
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }

            }
            return flag;
        }

        /// <summary>
        /// 執行一條不返回結果的SqlCommand
        /// </summary>
        /// <param name="sql">傳入的SQL Server的命令</param>
        public static bool ExecuteStoredProcedure(string procedureName, ref System.Data.SqlClient.SqlParameter[] sqlParameters, out string errorMessage)
        {
            // This overload behaves like the two-argument non-query overload, but it hands the
            // exception text back through errorMessage.
            string connectionString = ConnectionString_MES;
            bool flag = false;
            errorMessage = "";
            //using  語法
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();
                    using (SqlCommand sc = new SqlCommand(procedureName, SqlConn))
                    {
                        sc.CommandTimeout = 0;
                        sc.CommandType = CommandType.StoredProcedure;
                        if (sqlParameters != null)
                        {
                            for (int i = 0; i < sqlParameters.Length; i++)
                            {
                                sc.Parameters.Add(sqlParameters[i]);
                            }
                        }
                        sc.ExecuteNonQuery();//執行命令
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    // Closing here and again in finally is harmless, because the second close runs
                    // only if State is still Open.
                    errorMessage = ex.ToString();
                    if (SqlConn.State == System.Data.ConnectionState.Open) SqlConn.Close();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
            }//使用結束
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref System.Data.SqlClient.SqlParameter[] sqlParameters, out DataTable dt, out string errorMessage)
        {
            string connectionString = ConnectionString_MES;
            bool flag = false;
            errorMessage = "";
            // dt is never null on return, and the exception text is returned alongside the false
            // result.
            dt = new DataTable();
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {

                        dataAdapter.SelectCommand = new SqlCommand(procedureName, SqlConn);
                        dataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                        dataAdapter.SelectCommand.CommandTimeout = 0;//命令执行时间：0
                        if (sqlParameters != null)
                        {
                            for (int i = 0; i < sqlParameters.Length; i++)
                            {
                                dataAdapter.SelectCommand.Parameters.Add(sqlParameters[i]);
                            }
                        }
                        // Only the first result set reaches dt.
                        dataAdapter.Fill(dt);
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }

            }
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref System.Data.SqlClient.SqlParameter[] sqlParameters, out DataSet ds, out string errorMessage)
        {
            string connectionString = ConnectionString_MES;
            bool flag = false;
            errorMessage = "";
            // ds is never null on return, and the exception text is returned alongside the false
            // result.
            ds = new DataSet();
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {

                        dataAdapter.SelectCommand = new SqlCommand(procedureName, SqlConn);
                        dataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                        dataAdapter.SelectCommand.CommandTimeout = 0;//命令执行时间：0
                        if (sqlParameters != null)
                        {
                            for (int i = 0; i < sqlParameters.Length; i++)
                            {
                                dataAdapter.SelectCommand.Parameters.Add(sqlParameters[i]);
                            }
                        }
                        // Each result set becomes a separate table in ds.
                        dataAdapter.Fill(ds);
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }

            }
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteDataset(string sql, out DataSet ds)
        {
            string errorMessage;
            string connectionString = ConnectionString_MES;
            bool flag = false;
            errorMessage = "";
            // ds is created before the connection opens, so even a failed call leaves the caller
            // holding a DataSet object.
            ds = new DataSet();
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {
                        // No CommandTimeout is set here, so the SqlCommand default of 30 seconds
                        // applies, unlike the procedure overloads, which wait without limit.
                        dataAdapter.SelectCommand = new SqlCommand(sql, SqlConn);
                        dataAdapter.Fill(ds);//將結  填允到數據集DataSet中
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteDataTable(string sql, out DataTable dt)
        {
            string errorMessage;
            string connectionString = ConnectionString_MES;
            bool flag = false;
            errorMessage = "";
            // dt is created before the connection opens, so even a failed call leaves the caller
            // holding a table object.
            dt = new DataTable();
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        dataAdapter.SelectCommand = new SqlCommand(sql, SqlConn);
                        // Filling a DataTable keeps only the first result set of sql, under the
                        // default 30-second command timeout.
                        dataAdapter.Fill(dt);//將結  填允到數據集DataSet中
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }

            }
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static DataTable ExecuteSQL(string sql, ref System.Data.SqlClient.SqlParameter[] sqlParameters)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            DataTable dt = new DataTable();
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    // This adapter constructor builds its SelectCommand as CommandType.Text from
                    // sql, so the parameters are matched to @names written inside the SQL text.
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(sql, SqlConn))
                    {
                        // A null array runs sql as it is. A parameter named in the text but
                        // missing from the array makes Fill throw, and the method returns null.
                        if (sqlParameters != null)
                        {
                            for (int i = 0; i < sqlParameters.Length; i++)
                            {
                                dataAdapter.SelectCommand.Parameters.Add(sqlParameters[i]);
                            }
                        }
                        // An empty table returned here means the query succeeded and matched no
                        // rows.
                        dataAdapter.Fill(dt);
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }

            }
            // A failed query gives null, so it is not taken for a query that matched nothing.
            return flag ? dt : null;
        }

        /// <summary>
        /// 執行一條不返回結果的SqlCommand
        /// </summary>
        /// <param name="sql">傳入的SQL Server的命令</param>
        public static bool ExecuteSQL(string sql)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            //using  語法
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    //聲明 一個要執行的 sql命令
                    using (SqlCommand sc = new SqlCommand(sql, SqlConn))
                    {
                        // Opening after the command is built still keeps a connection failure
                        // inside the try.
                        SqlConn.Open();//打開數據庫
                        // The affected-row count is dropped, so true means only that the statement
                        // ran without an exception.
                        sc.ExecuteNonQuery();//執行命令
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
            }//使用結束
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref System.Data.SqlClient.SqlParameter[] sqlParameters, DataTable dt)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {

                        // Only InsertCommand is set. That is enough because every row is turned
                        // into an Added row below, and Update uses the update and delete commands
                        // only for rows in those states.
                        dataAdapter.InsertCommand = new SqlCommand(procedureName, SqlConn);
                        dataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
                        // sqlParameters is not null-checked here; a null array throws on Length,
                        // and the method returns false. No CommandTimeout is set, so each
                        // procedure call has the default 30 seconds.
                        for (int i = 0; i < sqlParameters.Length; i++)
                        {
                            dataAdapter.InsertCommand.Parameters.Add(sqlParameters[i]);
                        }
                        // Returning here still runs the finally block and closes the connection,
                        // and the result is false.
                        if (dt == null)
                        {
                            return false;
                        }
                        // AcceptChanges puts every row in the Unchanged state and removes rows
                        // marked Deleted. SetAdded works only on Unchanged rows, so this order is
                        // required. For example, three rows in the Added, Modified and Unchanged
                        // states all become Added, and Update then calls the procedure three
                        // times.
                        dt.AcceptChanges();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            dt.Rows[i].SetAdded();
                        }
                        // Update runs InsertCommand once per row, and a parameter whose
                        // SourceColumn names a column takes that row's value. No transaction wraps
                        // the calls, so a failure on a later row leaves earlier rows already
                        // inserted. Rows that were sent successfully are accepted and left
                        // Unchanged in the caller's table.
                        dataAdapter.Update(dt);
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }

            }
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteStoredProcedure(string procedureName, out DataTable dt)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            // dt is never null on return. The procedure runs with no parameters and the default
            // 30-second timeout.
            dt = new DataTable();
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {

                        dataAdapter.SelectCommand = new SqlCommand(procedureName, SqlConn);
                        dataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                        // Only the first result set of the procedure is kept.
                        dataAdapter.Fill(dt);
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }


            }
            return flag;
        }

        /// <summary>
        /// 返回一個DataSet
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool ExecuteSQL(string sql, ref System.Data.SqlClient.SqlParameter[] sqlParameters, DataTable dt)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    SqlConn.Open();//打開數據庫
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                    {
                        // This is the same row-by-row insert as the procedure overload, but sql
                        // runs as command text, so it must refer to the parameters by their
                        // @names.
                        dataAdapter.InsertCommand = new SqlCommand(sql, SqlConn);
                        for (int i = 0; i < sqlParameters.Length; i++)
                        {
                            // The IsNullable change is made on the caller's own SqlParameter
                            // objects, so it stays set after the call.
                            sqlParameters[i].IsNullable = true;
                            dataAdapter.InsertCommand.Parameters.Add(sqlParameters[i]);
                        }
                        // A null table gives false after the parameters have been attached. The
                        // finally block still closes the connection.
                        if (dt == null) return false;
                        // AcceptChanges then SetAdded turns every row into an insert, whatever its
                        // earlier state, and drops rows that were marked Deleted.
                        dt.AcceptChanges();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            dt.Rows[i].SetAdded();
                        }
                        // One INSERT runs per row, each taking values through the parameters'
                        // SourceColumn mappings.
                        dataAdapter.Update(dt);
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 執行一條不返回結果的SqlCommand
        /// </summary>
        /// <param name="sql">傳入的SQL Server的命令</param>
        public static bool ExecuteNonQuery_newID(string sql, out long newID)
        {
            // SCOPE_IDENTITY() returns the identity value made by the statement itself, not one
            // made by a trigger on another table. If the statement inserts nothing, it yields
            // NULL, the conversion throws and the method returns false.
            sql += ";select SCOPE_IDENTITY()";
            string connectionString = ConnectionString_MES;
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    //聲明 一個要執行的 sql命令
                    using (SqlCommand sc = new SqlCommand(sql, SqlConn))
                    {
                        SqlConn.Open();//打開數據庫
                        // ExecuteScalar reads the first column of the first row of the first
                        // result set, so if sql itself returns rows, that value is returned
                        // instead of the identity. SCOPE_IDENTITY comes back as a decimal, which
                        // Convert.ToInt64 narrows, so 1234 becomes 1234L.
                        newID = Convert.ToInt64(sc.ExecuteScalar());//返回該插入行的主鍵（ID）
                    }
                    return true;
                }
                catch (System.Exception ex)
                {
                    // newID is 0 on every failure, so callers should check the return value rather
                    // than the id.
                    newID = 0;
                    return false;
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
            }//使用結束
        }

        public static bool ExecuteOutNum(string sql, out int count)
        {
            string connectionString = ConnectionString_MES;
            string errorMessage;
            bool flag = false;
            errorMessage = "";
            //using  語法
            using (SqlConnection SqlConn = new SqlConnection(connectionString))
            {
                // count is set before the try, so it is assigned on every path and stays 0 when
                // the call fails.
                count = 0;
                try
                {
                    //聲明 一個要執行的 sql命令
                    using (SqlCommand sc = new SqlCommand(sql, SqlConn))
                    {
                        SqlConn.Open();//打開數據庫
                        // The scalar passes through ToString before it is parsed. A scalar of 5
                        // gives "5" and then 5. No rows gives null, and ToString throws. A NULL
                        // value gives an empty string, and parsing throws. Text such as "5.0" also
                        // throws. Each of these cases returns false.
                        count = Convert.ToInt32(sc.ExecuteScalar().ToString());//執行命令
                    }
                    flag = true;
                }
                catch (System.Exception ex)
                {
                    errorMessage = ex.ToString();
                }
                finally
                {
                    if (SqlConn.State == System.Data.ConnectionState.Open)//當連接處於打開狀態
                    {
                        SqlConn.Close();
                    }
                }
            }//使用結束
            return flag;
        }

        public static bool SqlbulkcopyInsert(DataTable dt, out string errMsg)
        {
            string connectionString = ConnectionString_MES;
            bool flag = false;
            errMsg = "";
            // SqlBulkCopy opens and closes its own connection from the connection string, so no
            // SqlConnection is handled here.
            try
            {
                //使用事務進行數據的備份
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionString,
                    SqlBulkCopyOptions.UseInternalTransaction))
                {
                    // The table name of dt is the destination, so the caller must set dt.TableName
                    // to the target table on the server.
                    bulkCopy.DestinationTableName = dt.TableName;
                    for (int i = 0; i < dt.Columns.Count; i++)  //dt數據性盤點表結構

                    {
                        string columnName = dt.Columns[i].ColumnName;
                        // Each column maps to a destination column with the same name, so every
                        // source name must exist on the server table. Destination columns that are
                        // not mapped receive their defaults or NULL.
                        bulkCopy.ColumnMappings.Add(columnName, columnName);
                    }

                    // With UseInternalTransaction and the default BatchSize of 0, all rows go in
                    // one batch inside one transaction, so a failure inserts none of them.
                    bulkCopy.WriteToServer(dt);//寫入數據庫
                }
                flag = true;
            }
            catch (System.Exception ex)  //抓取數據問題
            {
                // Only ex.Message is kept, prefixed with the table name in 【】 brackets, which
                // gives, for example, 【T1】 followed by the message.
                errMsg = "【" + dt.TableName + "】" + ex.Message;
            }
            return flag;
        }
    }


}
