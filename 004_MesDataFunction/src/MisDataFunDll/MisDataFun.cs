/*
 * Wraps the line server's database work in static methods. Each method builds a SqlParameter array
 * or a SQL text, runs a stored procedure or query and maps the first result row or the output
 * parameters onto out values. Those out values get defaults before the call. The interface-setup
 * region goes through DataLinkMesWork.DataAccess and the rest through DataLinkMesWork1.DataAccess.
 * Several checks also log through LogRecording_OP, push station notices through
 * MesServerFunctions.SendMessageFun, or call web services in MisDataSaveDate.CallWebService.
 * Commands are routed to stations through static hashtables: GetMesServerCodeAndMesDll fills the
 * per-station DLL names, and TransferInfToMES splits a pipe-delimited command, loads and caches
 * the target assembly, and calls it by reflection.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace MisDataFunDll
{
    /// <summary>
    /// Every member is static. Shared state is the set of hashtables and the lock object at the end
    /// of the class, and every caller in the process sees the same instances.
    /// </summary>
    public class MisDataFun
    {
        #region API使用基本函数
        //增加接口返回表
        public static void GetApiAuth(string apiName, out string Username, out string Password
            , out int ApiTimeout, out string ApiUrl, out string code, out string message)
        {
            DataTable apiDt = new DataTable();
            // Every out value is set before the query, so a missing row or an exception still
            // leaves the caller with usable values: empty credentials and URL, a 50000 timeout,
            // and code "99998" with the preset message.
            Username = "";
            Password = "";
            ApiTimeout = 50000;
            ApiUrl = "";

            code = "99998";
            message = "MOM_基础数据_接口列表_获取基本参数_出错";
            try
            {
                string queryStoreName = "MOM_基础数据_接口列表_获取基本参数";
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@接口名称", apiName),
                };
                // Only the first row is read. Code becomes "0" and the message empty only when the
                // call succeeds and returns at least one row. A NULL or non-numeric timeout makes
                // Convert.ToInt32 throw before the other columns are read, and the catch then
                // reports it.
                if (DataLinkMesWork.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out apiDt))
                {
                    if (apiDt.Rows.Count > 0)
                    {
                        ApiTimeout = Convert.ToInt32(apiDt.Rows[0]["超时时间"]);
                        Username = apiDt.Rows[0]["授权账号"].ToString();
                        Password = apiDt.Rows[0]["授权密码"].ToString();
                        ApiUrl = apiDt.Rows[0]["访问地址"].ToString();
                        code = "0";
                        message = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // Code keeps "99998" here; only the message changes, to the exception text.
                message = ex.Message;
            }
        }

        //获取静态参数MES名称，如okCode
        public static void GetApiParams(string apiName, string opName, out string code, out string message, out DataTable dt)
        {
            // On success the caller gets the procedure's whole table. Code "0" only signals that
            // the table has rows, so an empty result keeps "99998" with the preset message.
            dt = new DataTable();
            code = "99998";
            message = "获取基本参数出错！";
            try
            {
                string queryStoreName = "MOM_基础数据_接口参数_获取基本参数";
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@接口名称", apiName),
                };
                if (DataLinkMesWork.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt))
                {
                    if (dt.Rows.Count > 0)
                    {
                        code = "0";
                        message = "";
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
        }

        /// <summary>
        /// Looks up a station's operation and resource pair. Unlike the two methods above, the
        /// catch changes nothing. An exception, a failed call and an empty result all leave code
        /// "99997" with the same preset message.
        /// </summary>
        public static void GetApiParams_operation(string opName, out string operation, out string resource, out string code, out string message)
        {
            DataTable apiDt = new DataTable();
            operation = "";
            resource = "";
            code = "99997";
            message = "获取工位operation与resource失败！";
            try
            {
                //获取WorkCenter信息
                string queryStoreName = "MOM_基础数据_接口参数_获取基本参数_工位代码";
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                };
                if (DataLinkMesWork.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out apiDt))
                {
                    if (apiDt.Rows.Count > 0)
                    {
                        operation = apiDt.Rows[0]["operation"].ToString();
                        resource = apiDt.Rows[0]["resource"].ToString();
                        code = "0";
                        message = "";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first row's 接口状态 value as text, and "0" when the call fails, returns no rows
        /// or throws. The table is also passed out for callers that need other columns of the same
        /// result.
        /// </summary>
        public static void GetApiEnable(string apiName, string opName,string sfc, out string enable, out DataTable dt)
        {
            enable = "0";
            dt = new DataTable();
            try
            {
                string queryStoreName = "MOM_基础数据_接口列表_获取接口状态";

                SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@接口名称", apiName),
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@EngineID", sfc)
                    };
                if (DataLinkMesWork.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt))
                {
                    if (dt.Rows.Count > 0)
                    {
                        enable = dt.Rows[0]["接口状态"].ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both outs are overwritten only from an existing first row. Every exception is swallowed,
        /// so "99999" covers a failed call, an empty result and an error alike.
        /// </summary>
        public static void GetApiStatus_EngineID(string apiName, string opName, string sfc, out string initCode,out string initTime)
        {
            initCode = "99999";
            initTime = "";
            try
            {
                string queryStoreName = "MOM_接口列表_MOBY_获取接口状态";

                SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@接口名称", apiName),
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@工件编号", sfc)
                    };
                DataTable dt;
                if (DataLinkMesWork.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt))
                {
                    if (dt.Rows.Count > 0)
                    {
                        initCode = dt.Rows[0]["initCode"].ToString();
                        initTime = dt.Rows[0]["initTime"].ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Writes one request-and-response record for an interface call. The procedure's result and
        /// any exception are discarded, so a failed write does not reach the caller.
        /// </summary>
        public static void RecordApiContent(string apiName, string opName,string sfc,string requestTime,string requestContent,string responseTime,
            string totalTime, string code,string message)
        {
            try
            {
                string queryStoreName = "MOM_接口_Moby_更新";

                // Times, durations and the return code all go in as strings exactly as the caller
                // formatted them.
                SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@接口名称", apiName),
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@发动机号", sfc),
                        new SqlParameter("@请求时间", requestTime),
                        new SqlParameter("@请求内容", requestContent),
                        new SqlParameter("@返回时间", responseTime),
                        new SqlParameter("@返回代码", code),
                        new SqlParameter("@返回内容", message),
                        new SqlParameter("@累积用时", totalTime)
                    };

                DataTable dt;
                DataLinkMesWork.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param,out dt);
            }
            catch (Exception)
            {
            }
        }

        #endregion



        #region 数据查询、表格

        /// <summary>
        /// 基础数据  故障码使用
        /// </summary>
        /// <returns></returns>
        public static DataTable BaseData_tagTable_TagName()
        {
            DataTable dt = null;
            // distinct works over the pair, so one TagName can appear once per type code.
            // GetBaseData_tagTable_TagName below folds these rows into two lookup tables.
            string queryString = "SELECT distinct[TagName],[变量类型代码] FROM[MES_基本变量_原始数据] ";


            // The success flag from ExecuteDataTable is ignored. The caller gets whatever dt
            // holds, which is why GetBaseData_tagTable_TagName checks it for null.
            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }



        public static DataTable GetMesServerCodeFromMIS()
        {
            // Its rows must carry the 工位号, MesServerCode and MesDll columns, which
            // GetMesServerCodeAndMesDll reads. The procedure runs as a text batch through exec
            // rather than as a parameterised procedure call.
            DataTable dt;
            string queryString = "exec MES_计划BOM_工位与名称_查询应用程序";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;

        }

        public static DataTable dt_Signal()
        {
            // Returns every column and every row of the raw tag table, with none of the enabled or
            // monitoring filters that the BaseData_tagTable queries apply.
            DataTable dt;
            string queryString = "SELECT *  FROM [MES_基本变量_原始数据]";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static DataTable dt_Device()
        {
            // Unfiltered read of the device-type mapping table.
            DataTable dt;
            string queryString = "SELECT  * FROM [MES_基本变量设备类型对应表]";

            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }


        public static DataTable dt_TagTypeDataType()
        {
            DataTable dt;
            // The bracketed name after [信号点名称] has no comma before it, so T-SQL treats it as an
            // alias and that column comes back named 变量类型名称. TOP (1000) has no ORDER BY, so which
            // rows are kept beyond 1000 is not fixed.
            string queryString = "SELECT TOP (1000) [序号],[变量类型],[TagTypeDataType],[TagName],[变量类型代码],[TagTypeChange],[MesTagTypeChange],[WebTagTypeChange],[信号点名称][变量类型名称] FROM [MES_基本变量变量类型代码]";

            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static DataTable GetCheckOpName()
        {
            DataTable dt = new DataTable();
            string queryStoreName = "MES_计划BOM_工位与名称_查询";
            // A null parameter array is passed, so the procedure runs with no arguments.
            SqlParameter[] param = null;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            return dt;
        }


        public static DataTable GetworkStepPropertyFromMIS()
        {
            DataTable dt;
            // Only monitored stations (是否监控=1) are returned. distinct keeps one row per
            // station-and-property pair, so a station with two different properties appears twice.
            string queryString = "SELECT distinct 工位号,工步属性 FROM [MES_计划BOM_工位与名称] where 是否监控=1";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;

        }



        public static DataTable GetOpNameRepairFromMIS()
        {
            DataTable dt;
            // Same filter as above, pairing each monitored station with its repair station.
            string queryString = "SELECT distinct 工位号,返修工位号 FROM [MES_计划BOM_工位与名称] where 是否监控=1";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }


        /// <summary>
        /// 基础数据  故障位置表  
        /// </summary>
        /// <returns></returns>
        public static DataTable BaseData_tagTable_QualityData_OpName_Name()
        {
            DataTable dt;
            // The concatenation only produces the literal '1'. The filter keeps stations whose
            // monitoring code is that text and sorts them by station number.
            string queryString = "SELECT distinct [工位号],[工位名称]  FROM [MES_计划BOM_工位与名称]   where (监控属性代码 = '" + "1" + "') ORDER BY 工位号 ";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        /// <summary>
        /// 基础数据  MIS - 获取信号点
        /// </summary>
        /// <returns></returns>
        public static DataTable BaseData_tagTable_OpName()
        {
            DataTable dt;
            // Adds one more condition to the list above: the 是否通过监控系统保存数据 column must be filled
            // in.
            string queryString = "SELECT *  FROM [MES_计划BOM_工位与名称]   where (监控属性代码 = '" + "1" + "') and [是否通过监控系统保存数据] is not null ORDER BY 工位号 ";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }



        public static DataTable BaseData_tagTable_OpcServerMES(int mesCode, string opName)
        {
            DataTable dt;
            // TagValue comes back as a constant 0 for every row. mesCode is an int and goes in
            // unquoted, while opName is escaped through SqlText because it sits inside quotes.
            string queryString = "SELECT TagID,0 as TagValue,TagName,工位号,数据来源,TagTypeID,TagLong,列位置,测量位置,变量类型代码,测量项目,TagAdr,TagAdrDemo,变量特点,变量排序    FROM MES_基本变量_原始数据  where 变量类型代码 = " + mesCode.ToString() + "  and 是否启用 = 1 and 工位号='" + SqlText(opName) + "' and (监控属性代码 = '" + "1" + "')";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static DataTable BaseData_tagTable_OpcServerMES(int mesCode)
        {
            DataTable dt;
            // Same column list and filters as the overload above, for every station instead of
            // one.
            string queryString = "SELECT TagID,0 as TagValue,TagName,工位号,数据来源,TagTypeID,TagLong,列位置,测量位置,变量类型代码,测量项目,TagAdr,TagAdrDemo,变量特点,变量排序    FROM MES_基本变量_原始数据  where 变量类型代码 = " + mesCode.ToString() + "  and 是否启用 = 1 and (监控属性代码 = '" + "1" + "')";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static DataTable BaseData_tagTable_All()
        {
            DataTable dt = null;
            // Keeps type codes 19 through 27 inclusive plus 101, 102, 105 and 1000–1004. For
            // example, a code-23 tag is included and a code-28 tag is not. Only enabled tags with
            // monitoring code '1' are kept, ordered by TagID.
            string queryString = "SELECT  TagID,0 as TagValue,TagName,工位号,数据来源,TagTypeID,TagLong,列位置,测量位置,变量类型代码,测量项目,TagAdr,TagAdrDemo,变量特点,变量排序   "
                + "FROM [MES_基本变量_原始数据]  where "
                + "((变量类型代码 >= 19 and 变量类型代码 <= 27) "
                + " or (变量类型代码 = 101)"
                + " or (变量类型代码 = 102)"
                + " or (变量类型代码 = 105)"
                + " or (变量类型代码 = 1000)"
                + " or (变量类型代码 = 1001)"
                + " or (变量类型代码 = 1002)"
                + " or (变量类型代码 = 1003)"
                + " or (变量类型代码 = 1004)"
                + ") "
                + " and (是否启用 = 1) "
                + " and (监控属性代码 = '" + "1" + "') ORDER BY TagID ";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }


        public static DataTable BaseData_tagTable_All_B5A()
        {
            DataTable dt = null;
            // Narrower set than the method above: only codes 101 and 102, with the same enabled
            // and monitoring filters and order.
            string queryString = "SELECT  TagID,0 as TagValue,TagName,工位号,数据来源,TagTypeID,TagLong,列位置,测量位置,变量类型代码,测量项目,TagAdr,TagAdrDemo,变量特点,变量排序   "
                + "FROM [MES_基本变量_原始数据]  where "
                + "((变量类型代码 = 101) "
                + "or (变量类型代码 = 102) "
                + ") "
                + " and (是否启用 = 1) "
                + " and (监控属性代码 = '" + "1" + "') ORDER BY TagID ";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }



        /// <summary>
        /// 基础数据  OPC - 获取信号点
        /// </summary>
        /// <returns></returns>
        public static DataTable BaseData_tagTable_OpcServerMES_ALL_CF()
        {
            DataTable dt;
            // Takes every enabled, monitored tag except codes 101 to 105. A NULL 变量类型代码 fails
            // every <> test in SQL, so such rows are left out as well.
            string queryString = "SELECT TagID,0 as TagValue,TagName,工位号,数据来源,TagTypeID,TagLong,列位置,测量位置,变量类型代码,测量项目,TagAdr,TagAdrDemo,变量特点,变量排序    FROM MES_基本变量_原始数据  where 变量类型代码 <> 101"
                + " and 变量类型代码 <> 102"
                + " and 变量类型代码 <> 103"
                + " and 变量类型代码 <> 104 "
                + " and 变量类型代码 <> 105"
                + " and 是否启用 = 1 and (监控属性代码 = '" + "1" + "')";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }


        /// <summary>
        /// 基础数据  机型数据
        /// </summary>
        /// <returns></returns>
        public static DataTable BaseData_tagTable_QualityData_EngineTypeID()
        {
            DataTable dt;
            // All rows of the product-type code table, as ID and code pairs.
            string queryString = "SELECT  ID,发动机机型代码  FROM MES_计划BOM_发动机型号代码 ";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }



        /// <summary>
        /// 基础数据  预警数据
        /// </summary>
        /// <returns></returns>
        public static DataTable BaseData_tagTable_QualityData_GoodBad_MIS_OpName_B5A()
        {
            DataTable dt;
            // Returns each station once if it has at least one enabled, monitored tag with 变量特点 =
            // 8.
            string queryString = "SELECT  distinct 工位号  FROM MES_基本变量_原始数据  where 变量特点 = 8 and 是否启用 = 1  and (监控属性代码 = '" + "1" + "')";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static DataTable BaseData_tagTable_QualityData_GoodBad_MIS_OpName(string opName)
        {
            DataTable dt;
            // Filters on OpcServer_OPNAME = '1' and returns TagID, station and data source. The
            // two-argument overload below uses '2', narrows to one data source and returns TagID
            // only.
            string queryString = "SELECT  TagID,工位号,数据来源  FROM MES_基本变量_原始数据  where OpcServer_OPNAME = '1'  and 是否启用 = 1  and 工位号='" + SqlText(opName) + "' and (监控属性代码 = '" + "1" + "')";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static DataTable BaseData_tagTable_QualityData_GoodBad_MIS_OpName(string opName,string opNameFrom)
        {
            DataTable dt;
            // Both station and data source sit inside quotes and are escaped with SqlText.
            string queryString = "SELECT  TagID  FROM MES_基本变量_原始数据  where OpcServer_OPNAME = '2'  and 是否启用 = 1  and 工位号='" + SqlText(opName) + "' and 数据来源='"+ SqlText(opNameFrom) + "' and (监控属性代码 = '" + "1" + "')";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static void EngineType_Select(out DataTable dt)
        {
            // dt is cleared first and then replaced with whatever ExecuteDataTable hands back.
            dt = null;
            string queryStoreName = "exec MES_基本变量_机型代码_查询";
            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryStoreName, out dt);
        }


        #endregion

        #region 识别器逻辑

        public static List<String> GetCmdStringList(string cmd)
        {
            // Splits "type|from|to|content" on the first three pipes only. For example,
            // "A|OP10|OP20|x|y" gives A, OP10, OP20 and "x|y", so the content may itself contain
            // pipes.
            List<string> list = new List<string>();
            try
            {
                // 1、获取指令类型
                String cmdType;
                // With fewer than three pipes IndexOf returns -1 and Substring(0, -1) throws. The
                // empty catch then returns what was collected so far: "A|OP10" yields just ["A"],
                // and a null cmd yields an empty list.
                int index = cmd.IndexOf('|');
                cmdType = cmd.Substring(0, index);
                list.Add(cmdType);
                //去掉cmd已经验证的类型
                cmd = cmd.Substring(index + 1);


                // 2、获取指令来源
                String cmdFrom;
                index = cmd.IndexOf('|');
                cmdFrom = cmd.Substring(0, index);
                list.Add(cmdFrom);
                //去掉cmd已经验证的类型
                cmd = cmd.Substring(index + 1);

                // 3、获取指令目的
                String toOpname;
                index = cmd.IndexOf('|');
                toOpname = cmd.Substring(0, index);
                list.Add(toOpname);
                //去掉cmd已经验证的类型
                cmd = cmd.Substring(index + 1);

                String content;
                content = cmd;
                list.Add(content);
            }
            catch
            {

            }
            // A list shorter than four entries means the command was incomplete, so callers must
            // check Count before indexing.
            return list;

        }

        #endregion


        #region 公共函数

        public static void GetEngineType_EngineID(string opName, out string EngineID, out int isCheckOk, out string msg2)
        {
            // isCheckOk 2 with the preset message stands for "no running plan". When a row exists,
            // all three outs come from it, including the isCheckOk and msg2 chosen by the
            // procedure.
            EngineID = "";
            isCheckOk = 2;
            msg2 = "未获取到正在执行的生产计划！";
            string queryStoreName = "生产计划_派工订单_获取上线产品码";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
            };

            DataTable dt;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt))
            {
                if (dt.Rows.Count > 0)
                {
                    // The product code is read from the 变速箱总成号 column and returned through the out
                    // named EngineID.
                    EngineID = dt.Rows[0]["变速箱总成号"].ToString();
                    isCheckOk = Convert.ToInt32(dt.Rows[0]["isCheckOk"]);
                    msg2 = dt.Rows[0]["msg2"].ToString();

                }
            }
        }


        public static DataTable GetEngineType_Order(string opName, string EngineID, out int EngineTypeID, out string EngineType, out string OrderForm, out int isCheckOk, out string msg2)
        {
            // The table is the procedure's result either way, so callers can read more columns.
            // Only the presence of a row decides between isCheckOk 1 with an empty msg2 and
            // isCheckOk 2 with the no-plan message.
            DataTable dt = new DataTable();

            EngineTypeID = 0;
            EngineType = "";
            OrderForm = "";

            string queryStoreName = "生产计划_派工订单_上线信息查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@EngineID", EngineID),
            };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt))
            {



                if (dt.Rows.Count > 0)
                {


                    // Convert.ToInt32 throws on a NULL or non-numeric 机型代码, and this method has no
                    // catch.
                    EngineTypeID = Convert.ToInt32(dt.Rows[0]["机型代码"]);
                    EngineType = dt.Rows[0]["机型"].ToString();
                    OrderForm = dt.Rows[0]["订单号"].ToString();
                    isCheckOk = 1;
                    msg2 = "";
                    return dt;

                }
            }
            isCheckOk = 2;
            msg2 = "未获取到正在执行的生产计划！";
            return dt;
        }

        public static DataTable GetEngineType_PackOrder(string packCode, out int EngineTypeID, out string EngineType, out string OrderForm, out int isCheckOk, out string msg2)
        {
            // Same mapping as GetEngineType_Order, keyed by the pack code alone. A missing row
            // reports the pack-specific message instead of the no-plan one.
            DataTable dt = new DataTable();

            EngineTypeID = 0;
            EngineType = "";
            OrderForm = "";
            string queryStoreName = "生产计划_派工订单_Pack上线信息查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@Pack码", packCode),
            };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt))
            {
                if (dt.Rows.Count > 0)
                {
                    EngineTypeID = Convert.ToInt32(dt.Rows[0]["机型代码"]);
                    EngineType = dt.Rows[0]["机型"].ToString();
                    OrderForm = dt.Rows[0]["订单号"].ToString();
                    isCheckOk = 1;
                    msg2 = "";
                    return dt;
                }

            }
            isCheckOk = 2;
            msg2 = "未获取到此条码Pack信息！";
            return dt;
        }

        public static bool OpName_MIS_MOBY_Insert_FirstOpName(string opName, int engineTypeID, int engineTypeID_MES, string engineType, string engineType_MES, string engineID, string engineID_MES, int palletCode, string orderForm, string orderForm_MES)
        {
            string queryStoreName = "测量数据工位_监控系统_MOBY_线首_增加";

            // Each product value is passed twice, plain and in its _MES form, so the line-start
            // record holds both. The method returns the data layer's success flag.
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@产品型号代码", engineTypeID),
                new SqlParameter("@产品型号代码_MES", engineTypeID_MES),
                new SqlParameter("@发动机型号", engineType),
                new SqlParameter("@发动机型号_MES", engineType_MES),
                new SqlParameter("@发动机号", engineID),
                new SqlParameter("@发动机号_MES", engineID_MES),
                new SqlParameter("@订单号", orderForm),
                new SqlParameter("@订单号_MES", orderForm_MES),
                new SqlParameter("@托盘号", palletCode),
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;

        }
        public static bool OpName_MIS_MOBY_Insert(string opName, int engineTypeID, string engineType, string engineID, int palletCode, string orderForm, int repairCode, int Is_repairBarcode, string repairBarcode)
        {
            // Writes the station's current unit record together with the repair flag, the
            // dismantle flag and the dismantle barcode.
            string queryStoreName = "测量数据工位_监控系统_MOBY_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@订单号", orderForm),
                new SqlParameter("@产品型号代码", engineTypeID),
                new SqlParameter("@发动机型号", engineType),
                new SqlParameter("@发动机号", engineID),
                new SqlParameter("@托盘号", palletCode),
                new SqlParameter("@返修标志", repairCode),
                new SqlParameter("@拆解标志", Is_repairBarcode),
                new SqlParameter("@拆解返修条码", repairBarcode),
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;

        }
        public static void MOBY_TrayStart_Update(string opName)
        {
            // Records pallet arrival for the station; the result is not checked.
            string queryStoreName = "测量数据工位_监控系统_MOBY_托盘到位";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName)
                };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static bool OpName_MIS_MOBY_FX_Insert(string opName, int engineTypeID, string engineType, string engineID, int palletCode, string orderForm)
        {
            // Repair-path variant of OpName_MIS_MOBY_Insert without the repair and dismantle
            // arguments.
            string queryStoreName = "测量数据工位_监控系统_返修_MOBY_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@产品型号代码", engineTypeID),
                new SqlParameter("@发动机型号", engineType),
                new SqlParameter("@发动机号", engineID),
                new SqlParameter("@托盘号", palletCode),
                new SqlParameter("@订单号", orderForm),
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;

        }

        public static bool OpName_MIS_MOBY_Insert_JZ(string opName, string engineID)
        {
            // Records only station and product number through the 静置 station procedure.
            string queryStoreName = "测量数据工位_监控系统_MOBY_静置工位_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@发动机号", engineID)
                
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;
        }

        public static void BarCodeIsSecondVerification(string opName, out bool isSecondVerification)
        {
            // Becomes true only when the first row's 是否验证 column reads exactly "1" as text. Any
            // other value, and no row at all, leaves it false.
            isSecondVerification = false;
            DataTable dt = new DataTable();
            string queryStoreName = "测量数据工位_监控系统_是否二次验证_查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
            };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            if (dt.Rows.Count > 0)
            {
                string result = dt.Rows[0]["是否验证"].ToString();
                if (result == "1")
                {
                    isSecondVerification = true;
                }
            }

        }

        public static bool LogRecording_OP(string OpName, string type, string msgType, string content)
        {
            // Besides writing the log row, an ERROR of kind MOM also raises station error type
            // 1000. The exception is content containing one of the three listed phrases: those
            // messages are logged without raising the error type. For MOM errors, content must not
            // be null, because IndexOf is called on it.
            if(type== "ERROR")
            {
                if (msgType== "MOM" && content.IndexOf("调用首件数据上传接口失败")==-1
                    && content.IndexOf("却意外调用") == -1 && content.IndexOf("接口质量判定不合格") == -1)
                    MesServerWork.MIS_BASE.Write_MesErrorType(OpName, 1000);
            }
            string queryStoreName = "日志_工位操作_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", OpName),
                new SqlParameter("@消息类型", type),
                new SqlParameter("@操作类型", msgType),
                new SqlParameter("@内容", content),
                };

            // The error type above is raised before this write, so it happens even when the log
            // write itself fails.
            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }



        public static bool GetSpecialOpExist(string opName, string type)
        {
            // Checks in memory only, against the list registered under type in
            // MesDataFunction.PP.SpecialOpList. An unknown type returns false instead of throwing.
            if (MesDataFunction.PP.SpecialOpList.ContainsKey(type))
            {
                return MesDataFunction.PP.SpecialOpList[type].Contains(opName);
            }
            else
                return false;
        }

        public static int Moby_Select_OP200_DelayResult(string opName, string engineID)
        {
            DataTable dt = new DataTable();
            // Returns the first row's result column. A null table, no row, or any exception gives
            // 2.
            int result = 2;
            try
            {
                string queryStoreName = "MOM_接口_Moby_执行状态_OP200延时判断_查询";

                SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@产品编号", engineID),
                    };
                DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = Convert.ToInt32(dt.Rows[0]["result"]);
                }
            }
            catch
            {
                result = 2;
            }
            return result;
        }

        public static bool WorkPlan_TurnLine(string EngineID, string TurnEngineID, int type)
        {
            string queryStoreName = "生产计划_派工订单_转线标注";

            // Marks a workpiece with a line-transfer number. type is passed through unchanged, and
            // the success flag is returned.
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工件编号", EngineID),
                new SqlParameter("@标注编号", TurnEngineID),
                new SqlParameter("@type", type),

                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;
        }
        public static bool MesServer_ProcessList_EngineTypeOver(string opName)
        {
            // Calls the _增加 counterpart of the procedure that Process_Select queries, passing only
            // the station.
            string queryStoreName = "电子看板_工序内容_临时表_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;
        }

        public static bool MesServer_Process_EngineTypeOver(string opName)
        {
            // Calls the _增加 counterpart of the procedure that PartMaterialVerify_Select queries,
            // passing only the station.
            string queryStoreName = "电子看板_装配零件_临时表_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;
        }



        public static void Moby_Select(string opName, out string OrderForm, out int EngineTypeID, out string EngineType, out string EngineID, out string PartPallet_Code, out int IsrepairBarcode, out string repairBarcode, out string EngineTypeString)
        {
            DataTable dt = new DataTable();
            // IsrepairBarcode, repairBarcode and EngineTypeString are not read from the row; they
            // keep their defaults. On the normal path repairBarcode stays "0", while the catch
            // resets it to "".
            OrderForm = "";
            EngineTypeID = 0;
            EngineType = "";
            EngineID = "";
            PartPallet_Code = "0";
            IsrepairBarcode = 0;
            repairBarcode = "0";
            EngineTypeString = "";
            try
            {
                string queryStoreName = "测量数据工位_监控系统_MOBY_查询";

                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName)
                    };

                DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
                if (dt.Rows.Count > 0)
                {
                    // The product number comes from 变速器序列号 and the type name from 发动机型号. A NULL
                    // 机型代码 throws here, and the catch resets every out to its default.
                    OrderForm = dt.Rows[0]["订单号"].ToString();
                    EngineTypeID = Convert.ToInt32(dt.Rows[0]["机型代码"]);
                    EngineType   = dt.Rows[0]["发动机型号"].ToString();
                    EngineID     = dt.Rows[0]["变速器序列号"].ToString();
                    PartPallet_Code = dt.Rows[0]["托盘号"].ToString();
                }

            }
            catch
            {
                OrderForm = "";
                EngineTypeID = 0;
                EngineType = "";
                EngineID = "";
                PartPallet_Code = "0";
                IsrepairBarcode = 0;
                repairBarcode = "";
                EngineTypeString = "";
            }
            
        }

        public static void Process_Select(string opName, int engineTypeID, out DataTable dt)
        {
            // dt receives the procedure's table for the station and product-type code, or whatever
            // the data layer hands back on failure.
            dt = null;
            string queryStoreName = "电子看板_工序内容_临时表_查询";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@产品型号代码", engineTypeID),
                    };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param,out dt);

        }



        public static bool PartMaterialVerify_Select(string opName, int engineTypeID,string engineType,out DataTable dt)
        {
            dt = null;
            string queryStoreName = "电子看板_装配零件_临时表_查询";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    };

            // Returns the data layer's success flag together with the table; only the station
            // number goes to the procedure.
            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);

        }

        public static bool MesServer_Judge_IsCanWork(string opName, out int IsAllowWork)
        {
            IsAllowWork = 0;
            string queryStoreName = "电子看板_装配零件_临时表_判断_是否允许工作";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@是否允许工作", IsAllowWork),
                    };
            param[1].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                IsAllowWork = Convert.ToInt32(param[1].Value);
                return true;
            }
            return false;
        }

        public static string GetMesClientTagValue(string OpName,string EngineID,int EngineTypeID)
        {
            string fieldName = "";
            // Maps the product-type code to the label field to look for: 1 and 5 map to TEXT9, 2
            // and 3 to TEXT14, 4 to TEXT16. For example, type 3 searches for TEXT14, while type 6
            // skips the lookup and goes straight to the failure log.
            switch (EngineTypeID)
            {
                case 1:
                case 5:
                    fieldName = "TEXT9";
                    break;
                case 2:
                case 3:
                    fieldName = "TEXT14";
                    break;
                case 4:
                    fieldName = "TEXT16";
                    break;
                default:
                    fieldName = "";
                    break;
            }
            if (!string.IsNullOrEmpty(fieldName))
            {
                string code;
                string message;
                MisDataSaveDate.LabelContent lContent;
                // The web-service code and message are not checked. The loop walks
                // lContent.LabelFields and returns the first field whose name matches exactly,
                // after logging it as INFO.
                MisDataSaveDate.CallWebService.Call_getAllLabelContents(OpName, EngineID, out code,out message,out lContent);
                List<MisDataSaveDate.LabelField> labelFields = lContent.LabelFields;
                for (int j = 0; j < labelFields.Count; j++)
                {
                    if (labelFields[j].Field == fieldName)
                    {
                        LogRecording_OP(OpName, "INFO", "MOM", EngineID+" 获取" + fieldName + "的客户标签成功 内容：" + labelFields[j].Value);
                        return labelFields[j].Value;
                    }
                }
            }
            // Reached for an unmapped type and for a mapped type whose field is missing. The text
            // contains none of LogRecording_OP's three excepted phrases, so this ERROR also raises
            // error type 1000.
            LogRecording_OP(OpName, "ERROR", "MOM", EngineID + "获取客户标签码失败 无可用客户标签码！");
            return "";
        }
        public static DataTable GetMesModelPrintData(string OpName,string EngineID)
        {
            string queryStoreName = "工位_打码记录_产品打印记录_查询";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工件编号", EngineID),
            };
            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            // An empty result is logged as an ERROR of kind MOM, which also raises error type 1000
            // through LogRecording_OP. The empty table is still returned.
            if (dt.Rows.Count == 0)
            {
                LogRecording_OP(OpName, "ERROR", "MOM", EngineID + "获取模组码打印记录失败 无记录的模组码打印记录！");
            }
            return dt;
        }

        public static bool PartMaterial_DM_Update(int ID,int isClear,string opName,string batchCode,string materialsCode)
        {
            string queryStoreName = "电子看板_装配零件_临时表_修改_零件条码";

            // PartMaterial_DM_Check passes isClear 0 with the codes to record after a successful
            // check, and isClear 1 with empty codes after a failed one.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@ID", ID),
                    new SqlParameter("@是否清空", isClear),
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@批次号", batchCode),
                    new SqlParameter("@物料条码", materialsCode),
                    };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            return false;

        }

        public static void PartMaterial_DM_Check(string opName, string barCode, string EngineID_MES, out int isOk, out bool MesCheck, out bool isAllBatchCheck, out bool ShowBox, out string msg, out string MaterialsCode, out string batchCode, out int ID, out bool isBatch)
        {
            string queryStoreName = "电子看板_装配零件_临时表_校验_零件条码";

            // Expects the procedure to return at least one row. All the outs are read from that
            // first row before any branch, so the caller sees them whichever path runs.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@条码", barCode),
                    };

            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            DataRow row = dt.Rows[0];
            isOk = Convert.ToInt32(row["isOk"]);
            MesCheck = Convert.ToBoolean(row["MesCheck"]);
            isAllBatchCheck = Convert.ToBoolean(row["isAllBatchCheck"]);
            ShowBox = Convert.ToBoolean(row["showBox"]);
            msg = row["msg"].ToString();
            MaterialsCode = row["物料条码"].ToString();
            batchCode = row["批次号"].ToString();
            ID = Convert.ToInt32(row["ID"]);
            isBatch = Convert.ToBoolean(row["isBatch"]);

            // The flags are tested in priority order: MesCheck, then isAllBatchCheck, then
            // ShowBox. A row with isOk 1 and all three flags false does nothing further.
            if (isOk == 1)
            {
                if (MesCheck)
                {
                    string code;
                    string message;
                    // On code "0" the material row ID is filled with the batch and material codes,
                    // the station's material list is refreshed and the barcode box is closed (flag
                    // 0). Otherwise the error is shown, the row is cleared with isClear 1 and the
                    // box is closed.
                    MisDataSaveDate.CallWebService.Call_miAssmebleAndCollectDataForSfc(opName, EngineID_MES, MaterialsCode,batchCode, out code,out message);
                    if (code=="0")
                    {
                        PartMaterial_DM_Update(ID, 0, opName, batchCode,MaterialsCode);
                        MesServerFunctions.SendMessageFun.SendInfomation("MaterialList", "1", opName);
                        MesServerFunctions.SendMessageFun.AsyncSendMessage_Materials_BarCode_Box(opName, 0, "", "","");
                    }
                    else
                    {
                        MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(opName,message,"物料验证");
                        PartMaterial_DM_Update(ID, 1, opName,"","");
                        MesServerFunctions.SendMessageFun.AsyncSendMessage_Materials_BarCode_Box(opName,0,"","","");
                    }

                }
                else if (isAllBatchCheck)
                {
                    // Each batch-list entry is tried in turn. First the inventory check, then the
                    // assemble call, with barCode used as both the material and batch argument.
                    // The first entry passing both records barCode as its batch code and stops the
                    // loop.
                    DataTable dt1 = MaterialsCheck_Get_BatchList(opName);
                    bool isOk1 = false;
                    foreach (DataRow row1 in dt1.Rows)
                    {
                        string MaterialsCode1 = row1["物料号"].ToString();
                        int ID1 = Convert.ToInt32(row1["ID"]);
                        string code;
                        string message;
                        MisDataSaveDate.CallWebService.Call_miCheckBOMInventory(opName, EngineID_MES, barCode, MaterialsCode1, out code, out message);
                        if (code=="0")
                        {
                            string code1;
                            string message1;
                            MisDataSaveDate.CallWebService.Call_miAssmebleAndCollectDataForSfc(opName, EngineID_MES, barCode, barCode, out code1, out message1);
                            if (code1=="0")
                            {
                                PartMaterial_DM_Update(ID1, 0, opName, barCode,"");
                                MesServerFunctions.SendMessageFun.AsyncSendMessage_Materials_BarCode_Box(opName, 0, "","","");
                                MesServerFunctions.SendMessageFun.SendInfomation("MaterialList", "1", opName);
                                isOk1 = true;
                                break;
                            }
                        }
                    }
                    // Shown only when no entry passed both calls, including when the batch list is
                    // empty.
                    if (isOk1 == false)
                    {
                        MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(opName, "批次条码校验失败","物料验证");

                    }

                }
                else if (ShowBox)
                {
                    // Opens the barcode box (flag 1) with the material, batch and message from the
                    // procedure, so the operator can complete the entry.
                    MesServerFunctions.SendMessageFun.AsyncSendMessage_Materials_BarCode_Box(opName, 1, MaterialsCode, batchCode, msg);
                }
            }
            else
            {
                // isOk other than 1 means the scan was rejected. The procedure's message is logged
                // under Barcode, which does not raise error type 1000, and is also shown as an
                // error notice.
                LogRecording_OP(opName, "ERROR", "Barcode", msg);
                MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(opName, msg,"条码扫描");
            }
        }



        public static DataTable MaterialsCheck_Get_BatchList(string OpName)
        {
            // Returns rows carrying 物料号 and ID, which the batch branch of PartMaterial_DM_Check
            // iterates.
            string queryStoreName = "电子看板_装配零件_临时表_校验_获取批追列表";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", OpName),
                    };

            DataTable dt;

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            return dt;
        }

        public static int CheckTJTimeAndSave(string opName, string EngineID,string barCode,int isSave,int checkType=1)
        {
            string queryStoreName;
            DataTable dt = new DataTable();
            // Checks the time difference for the glue (涂胶) step; isSave and checkType (default 1)
            // go to the procedure unchanged.
            queryStoreName = "工位_涂胶时间差_校验";

            SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@工件编号", EngineID),
                        new SqlParameter("@物料码值", barCode),
                        new SqlParameter("@是否保存", isSave),
                        new SqlParameter("@checkTpye", checkType),
                    };
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Returns the first row's result. A result of 1 with a non-empty msg is logged as
                // INFO, any other result is logged as ERROR, and no row at all returns 0.
                int result = Convert.ToInt32(dt.Rows[0]["result"]);
                string msg = dt.Rows[0]["msg"].ToString();
                if (result == 1)//ok
                {
                    if (msg != "")
                        LogRecording_OP(opName, "INFO", "Barcode", msg);
                }
                else
                {
                    LogRecording_OP(opName, "ERROR", "Barcode", msg);
                }
                return result;
            }
            else
                return 0;

        }

        public static int CheckLineOutDataIsAllOk(string opName, string EngineID)
        {
            string queryStoreName;
            DataTable dt = new DataTable();
            queryStoreName = "测量数据合格_产品数据合格校验";

            SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@产品编号", EngineID)
                    };
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // No row returns 2. A result of 1 with a non-empty msg is still logged, at ERROR
                // level. Any other result is logged and also pushed to the station as an error
                // notice.
                int result = Convert.ToInt32(dt.Rows[0]["result"]);
                string msg = dt.Rows[0]["msg"].ToString();
                if (result == 1)//ok
                {
                    if (msg != "")
                        LogRecording_OP(opName, "ERROR", "Barcode", msg);
                }
                else
                {
                    LogRecording_OP(opName, "ERROR", "Barcode", msg);
                    MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(opName, msg, "装配物料 质量数据判断");
                }
                return result;
            }
            else
                return 2;

        }

        public static bool BaseData_tagTable_QualityData_B5A_IndexInsert(string EngineID, string tagID, string EngineType, int EngineTypeID, string opName, int isGoodBad, string PartPalletCode,out int Id_tagCF)
        {
            string queryStoreName = "测量数据合格索引_增加";
            // Id_tagCF is sent as 0 and switched to Output below. The index id the procedure
            // writes back is the value the B5A insert methods take as their first argument.
            Id_tagCF = 0;

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@EngineID", EngineID),
                    new SqlParameter("@TagID_CF", tagID),
                    new SqlParameter("@EngineType", EngineType),
                    new SqlParameter("@EngineTypeID", EngineTypeID),
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@托盘编号", PartPalletCode),
                    new SqlParameter("@合格标志", isGoodBad),
                    new SqlParameter("@Id_tagCF", Id_tagCF),
                };

            param[7].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                // The value goes through ToString before conversion, so a NULL output becomes ""
                // and Convert.ToInt32 then throws.
                Id_tagCF= Convert.ToInt32(param[7].Value.ToString());
                return true;
            }
            else
                return false;

        }



        public static bool BaseData_tagTable_QualityData_B5A_Insert_OP170Status(Int32 Id_tagCF, int engineTypeID, string engineID, string TagID, string TagValue, int IsGoodBad, string opName)
        {
            // Inserts one tag result for the 170 state under an existing index id.
            string queryStoreName = "测量数据合格_增加_170状态";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@Id_tagCF", Id_tagCF),
                    new SqlParameter("@EngineTypeID", engineTypeID),
                    new SqlParameter("@EngineID", engineID),
                    new SqlParameter("@TagID", TagID),
                    new SqlParameter("@TagValue", TagValue),
                    new SqlParameter("@IsGoodBad", IsGoodBad),
                    new SqlParameter("@工位号", opName),
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;

        }


        public static void SaveOP100_CellCode(string opName,string EngineID)
        {
            string queryStoreName = "测量数据合格_电芯堆叠电芯码记录";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@产品编号", EngineID),
            };
            DataTable dt; string ss;
            // Uses the data-layer overload with an extra string out; both the table and that
            // string are discarded.
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt, out ss);

        }

        public static bool CheckCleanoutTime(string opName, string EngineID,out int MaxUseTime)
        {
            // MaxUseTime stays -1 when no row comes back; otherwise it is set from maxTime before
            // the result is judged. A non-1 result logs and sends the procedure's message to the
            // station, and returns false.
            MaxUseTime = -1;
            string queryStoreName = "工位_电芯清洗时间_校验";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@产品编号", EngineID),
            };
            DataTable dt; string ss;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt,out ss);
            if (dt.Rows.Count > 0)
            {
                int result = Convert.ToInt32(dt.Rows[0]["result"]);
                string msg = dt.Rows[0]["msg"].ToString();
                MaxUseTime = Convert.ToInt32(dt.Rows[0]["maxTime"]);
                if (result == 1)//OK
                    return true;
                else
                {
                    LogRecording_OP(opName, "ERROR", "TimeCheck", msg);
                    MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice(opName, msg, "misServer");
                }
            }
            return false;
        }



        public static bool BaseData_tagTable_QualityData_B5A_Insert(Int32 Id_tagCF, int engineTypeID, string engineID, string opName, DataTable dt, bool IsCheck = false)
        {
            string queryStoreName = "测量数据合格_增加";
            // Parameters built with a size and a fourth argument name a source column in dt; the
            // others are fixed values from the arguments. dt is handed to the data layer with
            // these parameters.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@Id_tagCF", Id_tagCF),
                    new SqlParameter("@EngineTypeID", engineTypeID),
                    new SqlParameter("@EngineID", engineID),
                    new SqlParameter("@TagID", SqlDbType.Int, 4, "TagID"),
                    new SqlParameter("@TagValue", SqlDbType.NVarChar, 100, "TagValue"),
                    new SqlParameter("@IsGoodBad", SqlDbType.Int, 4, "IsGoodBad"),
                    new SqlParameter("@测量位置", SqlDbType.NVarChar, 50, "测量位置"),
                    new SqlParameter("@测量项目", SqlDbType.NVarChar, 50, "测量项目"),
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@理论值", SqlDbType.NVarChar, 50, "理论值"),
                    new SqlParameter("@上限值", SqlDbType.NVarChar, 50, "上限值"),
                    new SqlParameter("@下限值", SqlDbType.NVarChar, 50, "下限值"),
                    new SqlParameter("@测量单位", SqlDbType.NVarChar, 50, "测量单位"),
                    new SqlParameter("@列位置", SqlDbType.Int, 4, "列位置"),
                    new SqlParameter("@变量排序", SqlDbType.Int, 4, "变量排序"),
                };


            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, dt);
        }



        public static bool BaseData_tagTable_QualityData_B5A_Insert_table(Int32 Id_tagCF, int engineTypeID, string engineID, string opName, DataTable dt, bool IsCheck = false)
        {
            string queryStoreName = "测量数据合格";

            DataTable rDt;
            // The structure query returns no rows, only the table's columns. That gives an empty
            // table shaped exactly like the target, to which rows are added below.
            MisDataFun.Get_TableStructure(queryStoreName, out rDt);
            // The table name is set to the target table's name before the table is handed to the
            // bulk-copy helper.
            rDt.TableName = queryStoreName;
            foreach (DataRow row in dt.Rows)
            {
                DataRow newRow = rDt.NewRow();
                newRow["Id_tagCF"] = Id_tagCF;
                newRow["EngineTypeID"] = engineTypeID;
                newRow["EngineID"] = engineID;
                // Values are copied as strings, and the DataRow setter converts each one to its
                // column's type. A value that cannot be converted throws ArgumentException and
                // stops the whole batch before anything is written.
                newRow["TagID"] = row["TagID"].ToString();
                newRow["TagValue"] = row["TagValue"].ToString();
                newRow["IsGoodBad"] = row["IsGoodBad"].ToString();
                newRow["测量位置"] = row["测量位置"].ToString();
                newRow["测量项目"] = row["测量项目"].ToString();
                newRow["工位号"] = opName;
                newRow["理论值"] = row["理论值"].ToString();
                newRow["上限值"] = row["上限值"].ToString();
                newRow["下限值"] = row["下限值"].ToString();
                newRow["测量单位"] = row["测量单位"].ToString();
                newRow["列位置"] = row["列位置"].ToString();
                newRow["变量排序"] = row["变量排序"].ToString();
                // These four columns are filled with 0 for every row, since the source table has
                // no such columns.
                newRow["是否禁用"] = 0;
                newRow["工位类型"] = 0;
                newRow["接口输出"] = 0;
                newRow["是否备份"] = 0;
                rDt.Rows.Add(newRow);
            }
            string ss;
            return DataLinkMesWork1.DataAccess.SqlbulkcopyInsert(rDt, out ss);

        }

        public static bool Get_TableStructure(string tableName, out DataTable dt)
        {
            dt = null;
            // where 1=2 matches nothing, so the result has columns but no rows. tableName goes
            // into the SQL text unquoted.
            string queryStoreName = "select * from " + tableName + " where 1=2";
            return DataLinkMesWork1.DataAccess.ExecuteDataTable(queryStoreName, out dt);
        }
      
        public static bool BaseData_tagTable_QualityData_B5A_Insert(int engineTypeID, string engineType, string engineID, string tagValue, int isGoodBad, string opName, string partPallet, int tagID, int tagID_CF, string MaxValue, string MinValue, int step, int workType)
        {
            string queryStoreName = "测量数据合格_手动拧紧_增加";

            // Records one manual tightening step, with its limits, sequence number and tightening
            // type, as a single row.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@EngineTypeID", engineTypeID),
                    new SqlParameter("@EngineType", engineType),
                    new SqlParameter("@EngineID", engineID),
                    new SqlParameter("@TagValue", tagValue),
                    new SqlParameter("@合格标志", isGoodBad),
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@托盘编号", partPallet),
                    new SqlParameter("@TagID", tagID),
                    new SqlParameter("@TagID_CF", tagID_CF),
                    new SqlParameter("@上限值", MaxValue),
                    new SqlParameter("@下限值",MinValue),
                    new SqlParameter("@拧紧顺序号",step),
                    new SqlParameter("@拧紧类型", workType),
                };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;



        }

        public static bool BaseData_tagTable_QualityData_B5A_IndexInsert_cell(string EngineID, string tagID, string EngineType, int EngineTypeID, string opName, int isGoodBad, string PartPalletCode, out int Id_tagCF)
        {
            // Cell variant of BaseData_tagTable_QualityData_B5A_IndexInsert, with the same output
            // handling of Id_tagCF at index 7.
            string queryStoreName = "测量数据合格索引_增加_电芯";
            Id_tagCF = 0;

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@EngineID", EngineID),
                    new SqlParameter("@TagID_CF", tagID),
                    new SqlParameter("@EngineType", EngineType),
                    new SqlParameter("@EngineTypeID", EngineTypeID),
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@托盘编号", PartPalletCode),
                    new SqlParameter("@合格标志", isGoodBad),
                    new SqlParameter("@Id_tagCF", Id_tagCF),
                };

            param[7].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                Id_tagCF = Convert.ToInt32(param[7].Value.ToString());
                return true;
            }
            else
                return false;

        }

        public static bool BaseData_tagTable_QualityData_B5A_Insert_cell(Int32 Id_tagCF, int engineTypeID, string engineID, string opName, DataTable dt, bool IsCheck = false)
        {
            string queryStoreName = "测量数据合格_增加_电芯";
            // Cell variant of BaseData_tagTable_QualityData_B5A_Insert, with the same parameters
            // bound to dt's columns.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@Id_tagCF", Id_tagCF),
                    new SqlParameter("@EngineTypeID", engineTypeID),
                    new SqlParameter("@EngineID", engineID),
                    new SqlParameter("@TagID", SqlDbType.Int, 4, "TagID"),
                    new SqlParameter("@TagValue", SqlDbType.NVarChar, 100, "TagValue"),
                    new SqlParameter("@IsGoodBad", SqlDbType.Int, 4, "IsGoodBad"),
                    new SqlParameter("@测量位置", SqlDbType.NVarChar, 50, "测量位置"),
                    new SqlParameter("@测量项目", SqlDbType.NVarChar, 50, "测量项目"),
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@理论值", SqlDbType.NVarChar, 50, "理论值"),
                    new SqlParameter("@上限值", SqlDbType.NVarChar, 50, "上限值"),
                    new SqlParameter("@下限值", SqlDbType.NVarChar, 50, "下限值"),
                    new SqlParameter("@测量单位", SqlDbType.NVarChar, 50, "测量单位"),
                    new SqlParameter("@列位置", SqlDbType.Int, 4, "列位置"),
                    new SqlParameter("@变量排序", SqlDbType.Int, 4, "变量排序"),
                };


            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, dt);
        }

        public static bool Material_Insert(string opName, int m_ConfirmOkGo)
        {
            string queryStoreName = "MES_装配数据_零部件追溯_增加";

            // The release mode is passed through as an int. Material_Insert_NG below sends the
            // same arguments to the 不合格 variant.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@放行方式", m_ConfirmOkGo),
                    };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;
        }


        public static void WorkStartInsert_JZ(string opName, string engineID, int isOK)
        {
            string queryStoreName = "测量数据发动机在线状态_增加数据_JZ";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@发动机号", engineID),
                    new SqlParameter("@是否合格",isOK.ToString())
                };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static void WorkStartInsert_FX(string opName, string onlineOpName, string engineID, int isOK)
        {
            string queryStoreName = "测量数据发动机在线状态_增加数据_FX";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@上线工位号", onlineOpName),
                    new SqlParameter("@发动机号", engineID),
                    new SqlParameter("@是否合格",isOK.ToString())
                };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static void WorkStartInsert(string opName, int isOK)
        {
            string queryStoreName = "测量数据发动机在线状态_增加数据";

            // Station-only variant of the two methods above; the flag is again sent as text.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@是否合格",isOK.ToString())
                };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }




        public static void MOM_SaveQDataToUpload(string opName, string EngineID)
        {
            // Same procedure and arguments as SetPartQualityGroupParams; this one discards the
            // result, the other returns it.
            string queryStoreName = "MOM_数据收集组_实时表_增加";

            SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@工件编号", EngineID),
                    };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static void Moby_Select_PDC(string EngineID, out string OrderForm, out string EngineType, out int EngineTypeCode)
        {
            DataTable dt = new DataTable();
            // Looks up order, product type and type code by product number. A missing row, or a
            // type code that cannot be parsed, leaves "", "" and 0.
            OrderForm = "";
            EngineType = "";
            EngineTypeCode = 0;
            try
            {
                string queryStoreName = "测量数据工位_监控系统_MOBY_查询_PDC";

                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@发动机号", EngineID)
                    };

                DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
                if (dt.Rows.Count > 0)
                {
                    OrderForm = dt.Rows[0]["订单号"].ToString();
                    EngineType = dt.Rows[0]["产品型号"].ToString();
                    EngineTypeCode = Convert.ToInt32(dt.Rows[0]["机型代码"].ToString());
                }
            }
            catch
            {
                OrderForm = "";
                EngineType = "";
                EngineTypeCode = 0;
            }
        }

        public static void InitOpNameOuputCount(string opName, out int outputValue,out int nowOutputValue,out int opNameBeatValue,out int NowOpNameBeatValue,out int classNumber)
        {
            outputValue = 0;
            nowOutputValue = 0;
            opNameBeatValue = 0;
            NowOpNameBeatValue = 0;
            classNumber = 0;
            try
            {
                string queryStoreName = "Web页面显示_计划产量初始化查询";

                // The five output slots are ordered 工位产量, 工位节拍, 在线产量, 在线节拍, 班次代码. That order
                // differs from the method's out list, so param[2] feeds opNameBeatValue and
                // param[3] feeds nowOutputValue.
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@工位产量",SqlDbType.Int, 4, "工位产量"),
                    new SqlParameter("@工位节拍",SqlDbType.Int, 4, "工位节拍"),
                    new SqlParameter("@在线产量",SqlDbType.Int, 4, "在线产量"),
                    new SqlParameter("@在线节拍",SqlDbType.Int, 4, "在线节拍"),
                    new SqlParameter("@班次代码",SqlDbType.Int, 4, "班次代码")
                    };
                param[1].Direction = ParameterDirection.Output;
                param[2].Direction = ParameterDirection.Output;
                param[3].Direction = ParameterDirection.Output;
                param[4].Direction = ParameterDirection.Output;
                param[5].Direction = ParameterDirection.Output;
                DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
                // A SQL NULL output comes back as DBNull, which passes these null tests.
                // Convert.ToInt32 then throws, and the catch resets all five values to 0.
                if(param[1].Value!=null
                    && param[2].Value != null
                    && param[3].Value != null
                    && param[4].Value != null
                    && param[5].Value != null)
                {
                    outputValue =Convert.ToInt32(param[1].Value);
                    opNameBeatValue = Convert.ToInt32(param[2].Value);
                    nowOutputValue = Convert.ToInt32(param[3].Value);
                    NowOpNameBeatValue = Convert.ToInt32(param[4].Value);
                    classNumber = Convert.ToInt32(param[5].Value);
                }
                

            }
            catch
            {
                outputValue = 0;
                opNameBeatValue = 0;
                nowOutputValue = 0;
                NowOpNameBeatValue = 0;
                classNumber = 0;
            }
        }

        public static void GetImageFile(string opName, int engineTypeID, out Byte[] pic)
        {
            pic = null;
            // The procedure is called as text with the escaped station in quotes and the type code
            // unquoted.
            string queryStoreName = "exec 电子看板_工位名称与产品型号产品图片_查询 '" + SqlText(opName) + "'," + engineTypeID.ToString();
            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryStoreName, out dt);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // The 产品图片 column is cast straight to a byte array, so a NULL picture throws
                    // here; pic stays null only when there is no row.
                    pic = (Byte[])dt.Rows[0]["产品图片"];
                }
            }
        }



        /// <summary>
        /// 基础数据 - 拧紧测量 - 显示测量内容
        /// </summary>
        /// <returns></returns>
        public static bool ShaftPositionSelect(string opNum, int EngineTypeID, out DataTable dt)
        {
            string queryStoreName = "电子看板_工位机型_质量数据测量位置_临时表_查询";

            // Returns the tightening positions for a station and product type together with the
            // success flag.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opNum),
                    new SqlParameter("@产品型号代码", EngineTypeID),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
        }

        public static string GetPartCodeByBarCodde(string OpName,string XTCode)
        {
            string queryStoreName = "生产计划_派工订单_入站扫码验证";
            // Returns the product code matched to a housing (箱体) code at the station, or an empty
            // string when no row matches.
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@箱体码", XTCode),
                new SqlParameter("@工位号", OpName),
            };
            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["产品码"].ToString();
            }
            else
                return "";
        }


        public static bool QualitySelect(string opName, string engineID, out DataTable dt)
        {
            string queryStoreName = "测量数据合格_查询";

            // Returns quality results for one product at one station.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@发动机号", engineID)
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
        }

        public static void Select_OrderFormList_OrderComplete(string opName,out int isCompleted,out int num_plan,out int num_complete)
        {
            isCompleted = 0;num_plan = 0; num_complete = 0;
            try
            {
                string queryStoreName = "生产计划_派工订单_查询_工位执行_完工判断";

                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@ISCOMPLETE",SqlDbType.Int, 4, "ISCOMPLETE"),
                    new SqlParameter("@NUM_PLAN",SqlDbType.Int, 4, "NUM_PLAN"),
                    new SqlParameter("@NUM_COMPLETE",SqlDbType.Int, 4, "NUM_COMPLETE")
                    };
                // NULL outputs behave as in InitOpNameOuputCount. DBNull passes the null tests,
                // the conversion throws, and the catch resets all three values to 0.
                param[1].Direction = ParameterDirection.Output;
                param[2].Direction = ParameterDirection.Output;
                param[3].Direction = ParameterDirection.Output;
                DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
                if (param[1].Value != null
                    && param[2].Value != null
                    && param[3].Value != null
                    )
                {
                    isCompleted = Convert.ToInt32(param[1].Value);
                    num_plan = Convert.ToInt32(param[2].Value);
                    num_complete = Convert.ToInt32(param[3].Value);
                }
            }
            catch
            {
                isCompleted = 0; num_plan = 0; num_complete = 0;
            }
        }

        public static void OrderFormList_Select(string opName,out DataTable dt)
        {
            dt = null;
            // Runs as text with the escaped station in quotes; dt is whatever ExecuteDataTable
            // hands back.
            string queryStoreName = "exec 生产计划_派工订单_查询_工位执行 '" + SqlText(opName) + "'";

            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryStoreName, out dt);
        }

        public static bool ShowWindowNotice(string opname,out DataTable dt)
        {
            string queryStoreName = "MES界面显示_弹窗消息_查询";

            // Pop-up messages for the station; ShowLEDNotice below reads the scrolling messages
            // the same way.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opname),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param,out dt);
        }
        public static bool ShowLEDNotice(string opname,out DataTable dt)
        {
            string queryStoreName = "MES界面显示_消息滚动_查询";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opname),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param,out dt);
        }

        /// <summary>
        /// 基础数据 - 物料检测 - 显示测量内容
        /// </summary>
        /// <returns></returns>
        public static bool MaterialCheckSelect(string opName, out DataTable dt)
        {
            string queryStoreName = "电子看板_工位机型_物料检测测量位置_查询_物料检测";

            // Returns the material-inspection positions for a station together with the success
            // flag.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
        }

        public static bool Cell_CheckDataAdd(string opName, string EngineID, string operationTime, int isOK)
        {
            string queryStoreName = "测量数据合格_增加数据_电芯";

            // Records a cell (电芯) quality flag with the caller's operation time, passed as a
            // string.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@发动机号", EngineID),
                    new SqlParameter("@操作时间", operationTime),
                    new SqlParameter("@合格标志", isOK),
                    
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }
        public static bool Cell_PassStation(string opName, string EngineID, string operationTime, int passType, int isOK = 1)
        {
            string queryStoreName = "测量数据发动机在线状态_增加数据_电芯";

            // isOK defaults to 1, so callers that omit it record a pass. passType is forwarded
            // unchanged.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@发动机号", EngineID),
                    new SqlParameter("@操作时间", operationTime),
                    new SqlParameter("@合格标志", isOK),
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@过站类型", passType)
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static bool GetCellParamsForK(string Id_tagCF_DC_Str,out DataTable dt)
        {
            string queryStoreName = "MOM_质量数据_上传_电池K_查询";

            // The id list is forwarded as one string; its format is left to the procedure.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@Id_tagCF_DC_Str", Id_tagCF_DC_Str),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);

        }

        public static bool GetPartQualityGroupParams(string opName,string EngineID, out DataTable dt)
        {
            string queryStoreName = "MOM_质量数据_上传_查询";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@发动机号", EngineID),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);

        }

        public static bool SetPartQualityGroupParams(string opName, string EngineID)
        {
            string queryStoreName = "MOM_数据收集组_实时表_增加";

            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@工位号", opName),
                new SqlParameter("@工件编号", EngineID)};

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);

        }

        public static bool errorPortSave(string opName, string DeviceStatus, string MalfunctionCode = null, string MalfunctionName = null, string Malfunctionexplain = null, string Remark = null)
        {
            //调用存储过程

            string queryStoreName = "接口_工位运行状态_增加";

            // A null optional argument leaves that SqlParameter's Value null, which SqlClient
            // treats as "use the procedure's default" rather than as SQL NULL.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@状态代码", DeviceStatus),
                    new SqlParameter("@故障代码", MalfunctionCode),
                    new SqlParameter("@故障名称", MalfunctionName),
                    new SqlParameter("@故障说明",Malfunctionexplain ),
                    new SqlParameter("@备注",Remark ),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);

        }
        public static bool Web_Notice_Insert(string opName, string notice)
        {
            string queryStoreName = "MES界面显示_弹窗消息_增加";

            // Queues a pop-up message for the station, which ShowWindowNotice reads back.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@Notice", notice)
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);

        }
        public static void OpNameCount_New(string opName, out int opNameCount, out int opNameCountTime)
        {
            opNameCount = 0;
            opNameCountTime = 0;
            string queryStoreName = "基本数据_工作日历_班次产量查询_New";

            // Both outputs are BigInt and are narrowed with Convert.ToInt32. There is no catch, so
            // a value beyond Int32 range (OverflowException) or a NULL (InvalidCastException)
            // propagates to the caller.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@在线产量",SqlDbType.BigInt),
                    new SqlParameter("@在线节拍",SqlDbType.BigInt)
                };
            param[1].Direction = ParameterDirection.Output;
            param[2].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                opNameCount = Convert.ToInt32(param[1].Value);
                opNameCountTime = Convert.ToInt32(param[2].Value);
            }

        }

        public static void OpNameCount_BQ(string opName, out int opNameCount, out int opNameCountTime)
        {
            opNameCount = 0;
            opNameCountTime = 0;
            // Same handling as OpNameCount_New against the 北汽 variant of the shift-output
            // procedure.
            string queryStoreName = "基本数据_工作日历_班次产量查询_北汽";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@在线产量",SqlDbType.BigInt),
                    new SqlParameter("@在线节拍",SqlDbType.BigInt)
                };
            param[1].Direction = ParameterDirection.Output;
            param[2].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                opNameCount = Convert.ToInt32(param[1].Value);
                opNameCountTime = Convert.ToInt32(param[2].Value);
            }

        }

        public static bool MesServer_ShaftPosition_EngineTypeOver(string opName)
        {
            // Fills the tightening-position temp table for the station; the query, update and
            // retighten methods below work on that table.
            string queryStoreName = "电子看板_工位机型_质量数据测量位置_临时表_增加";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    };

            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static bool MesServer_ShaftPosition_Select_FinishResult(string opName, out int workGroupIndex, out string BoltCode, out bool sn_WorkingStepIsOver, out bool isHaveNg)
        {
            workGroupIndex = 0;
            BoltCode = "";
            sn_WorkingStepIsOver = true;
            isHaveNg = false;
            string queryStoreName = "电子看板_工位机型_质量数据测量位置_临时表_查询_完成情况";

            // Reads the next group number, the socket number as text, and two completion flags.
            // Convert.ToBoolean maps any non-zero int to true. When the call fails the defaults
            // report the step as finished with no NG.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@组号", SqlDbType.Int, 4),
                    new SqlParameter("@套筒号", SqlDbType.NVarChar, 50),
                    new SqlParameter("@是否全部完成", SqlDbType.Int, 4),
                    new SqlParameter("@是否存在不合格", SqlDbType.Int, 4)
                    };
            param[1].Direction = ParameterDirection.Output;
            param[2].Direction = ParameterDirection.Output;
            param[3].Direction = ParameterDirection.Output;
            param[4].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                workGroupIndex = Convert.ToInt32(param[1].Value);
                BoltCode = param[2].Value.ToString();
                sn_WorkingStepIsOver = Convert.ToBoolean(param[3].Value);
                isHaveNg = Convert.ToBoolean(param[4].Value);
                return true;
            }
            else
                return false;
        }

        public static bool MesServer_ShaftPosition_Update(string opName, int workGroupIndex, int IsOK, out bool IsFinish)
        {
            IsFinish = true;
            string queryStoreName = "电子看板_工位机型_质量数据测量位置_临时表_修改";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@组号", workGroupIndex),
                    new SqlParameter("@合格标志", IsOK),
                    new SqlParameter("@是否全部完成", SqlDbType.Int, 4)
                    };
            // IsFinish stays true when the call fails. On success it is read from the Output
            // parameter as a non-zero test.
            param[3].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                IsFinish = Convert.ToBoolean(param[3].Value);
                return true;
            }
            else
                return false;
        }

        public static bool MesServer_ShaftPosition_Select_FinishResult(string opName, out int ProcessCode, out int BoltCode, out int workStepProperty, out bool sn_WorkingStepIsOver, out bool isHaveNg)
        {
            BoltCode = 0;
            ProcessCode = 512;
            workStepProperty = 0;
            sn_WorkingStepIsOver = true;
            isHaveNg = false;
            string queryStoreName = "电子看板_工位机型_质量数据测量位置_临时表_查询_完成情况";

            // Same procedure as the overload above but with a different output set: tightening
            // sequence, socket as int, and step property. This form's ProcessCode defaults to 512
            // when the call fails.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@拧紧序号", SqlDbType.Int, 4),
                    new SqlParameter("@套筒号", SqlDbType.Int, 4),
                    new SqlParameter("@工步属性", SqlDbType.Int, 4),
                    new SqlParameter("@是否全部完成", SqlDbType.Int, 4),
                    new SqlParameter("@是否存在不合格", SqlDbType.Int, 4)
                    };
            param[1].Direction = ParameterDirection.Output;
            param[2].Direction = ParameterDirection.Output;
            param[3].Direction = ParameterDirection.Output;
            param[4].Direction = ParameterDirection.Output;
            param[5].Direction = ParameterDirection.Output;
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                ProcessCode = Convert.ToInt32(param[1].Value);
                BoltCode = Convert.ToInt32(param[2].Value);
                workStepProperty = Convert.ToInt32(param[3].Value);
                sn_WorkingStepIsOver = Convert.ToBoolean(param[4].Value);
                isHaveNg = Convert.ToBoolean(param[5].Value);
                return true;
            }
            else
                return false;
        }

        public static bool MesServer_ShaftPosition_FixAllow_Again(string opName, int ProcessCode)
        {
            string queryStoreName = "电子看板_工位机型_质量数据测量位置_临时表_修改_重新拧紧";

            // Re-opens one group for tightening again; ProcessCode is sent as the group number.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@组号", ProcessCode),
                    };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;
        }

        public static System.Data.DataTable BaseData_tagTable_QualityData_Item_B5A()
        {
            DataTable dt;
            // Keeps tags with a non-zero TagID, one of the thirteen listed type codes, and
            // enabled. Unlike most queries above, it does not filter on 监控属性代码.
            string queryString = "SELECT  TagID,0 as TagValue,TagName,工位号,数据来源,TagTypeID,TagLong,列位置,测量位置,变量类型代码,测量项目,TagAdr,TagAdrDemo,变量特点,变量排序   FROM [MES_基本变量_原始数据]  where (TagID <> 0 ) " + " and   ((变量类型代码 = 9) "
                + "  or (变量类型代码 = 10) "
                + "  or (变量类型代码 = 11) "
                + "  or (变量类型代码 = 80) "
                + "  or (变量类型代码 = 101) "
                + " or (变量类型代码 = 102) "
                + " or (变量类型代码 = 78) "
                + " or (变量类型代码 = 79) "
                + " or (变量类型代码 = 41) "
                + " or (变量类型代码 = 51) "
                + " or (变量类型代码 = 8) "
                + " or (变量类型代码 = 21) "
                + " or (变量类型代码 = 105))"
                + "  and (是否启用 = 1)";


            DataLinkMesWork1.DataAccess.ExecuteDataTable(queryString, out dt);
            return dt;
        }

        public static bool BaseData_tagTable_QualityData_B5A_SubTable_Delete(string engineID, string opName)
        {
            // Deletes the split-line index data for one product at one station and returns the
            // success flag.
            string queryStoreName = "测量数据合格索引_分线数据_删除";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@EngineID", engineID),
                    new SqlParameter("@工位号", opName),
                };


            return DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }


        public static bool Material_Insert_NG(string opName, int m_ConfirmOkGo)
        {
            // Variant of Material_Insert for the 不合格 procedure, with the same arguments.
            string queryStoreName = "MES_装配数据_零部件追溯_增加_不合格";

            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@放行方式", m_ConfirmOkGo),
                    };

            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param))
            {
                return true;
            }
            else
                return false;
        }


        public static System.Data.DataTable EngineIsTwoWork(string opName, string OrderForm, string EngineID)
        {
            DataTable dt = new DataTable();
            // Returns the table telling whether this product has already been worked at the
            // station for that order; the caller interprets the rows.
            string queryStoreName = "测量数据发动机在线状态_查询_是否已工作";
            SqlParameter[] param = new SqlParameter[] {
                                                       new SqlParameter("@工位号", opName),
                                                       new SqlParameter("@订单号", OrderForm),
                                                       new SqlParameter("@总成号", EngineID),
                };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            return dt;


        }


        public static System.Data.DataTable CheckAllFinish(string opName, string EngineID, int type)
        {
            string queryStoreName;
            DataTable dt = new DataTable();
            // Despite being a check, it calls the 修改 procedure, passing type unchanged, and
            // returns its table.
            queryStoreName = "测量数据工位_测试工位状态_修改";

            SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@发动机号", EngineID),
                        new SqlParameter("@type", type),
                    };
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            return dt;
        }

        public static void GetPackByXT(string opName, string EngineID, out string pack)
        {
            pack = "";
            string queryStoreName;
            DataTable dt = new DataTable();
            queryStoreName = "测量数据工位_静止工位获取PAC_通过箱体码";

            SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@箱体码", EngineID),
                    };
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            // pack is taken from the 发动机号 column of the first row and stays empty when there is no
            // row.
            if (dt != null && dt.Rows.Count > 0)
            {
                pack = dt.Rows[0]["发动机号"].ToString();
            }
        }

        public static void Get_NotAllowWork(string EngineID, string opName, out bool NotAllowWork)
        {
            DataTable dt = new DataTable();
            NotAllowWork = false;
            try
            {
                string queryStoreName = "工位状态监控MOBY_不允许工作_查询";



                SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@发动机号", EngineID),
                        new SqlParameter("@工位号", opName),
                        };

                DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
                if (dt.Rows.Count > 0)
                {
                    // Convert.ToBoolean on the column maps a non-zero number or "True" to true. A
                    // NULL or unparsable value throws, and the catch leaves NotAllowWork false.
                    NotAllowWork = Convert.ToBoolean(dt.Rows[0]["不允许工作"]);
                }
            }
            catch
            {
                NotAllowWork = false;
            }
        }
        public static void Alarm_Insert2(int TagID, string opName,string Text, int Status, string errType, string createTime)
        {
            string queryStoreName = "报警工位记录表_新增";
            // Writes one alarm row. createTime is passed as text, and the result is not checked.
            SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@TagId", TagID),
                        new SqlParameter("@工位号", opName),
                        new SqlParameter("@Text", Text), 
                        new SqlParameter("@状态", Status), 
                        new SqlParameter("@报警类型",errType),
                        new SqlParameter("@createTime",createTime)
                    };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }

        public static void OpPrintBarCodeRecord_Add(string OpName,string BarCode,
            string LeftTop,string RightTop,string LeftBottom

    )
        {
            string queryStoreName = "工位_打码记录_增加";
            // Records a printed code with three text fields named for label corners; the result is
            // not checked.
            SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@OpName", OpName),
                        new SqlParameter("@BarCode", BarCode),
                        new SqlParameter("@LeftTop", LeftTop),
                        new SqlParameter("@RightTop", RightTop),
                        new SqlParameter("@LeftBottom", LeftBottom),
                    };

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param);
        }
        public static void Alarm_Moby_Search(out DataTable dt)
        {
            string queryStoreName = "报警工位记录表_MOBY_查询";

            // An empty, non-null array is passed, so the procedure runs without arguments.
            SqlParameter[] param = new SqlParameter[] {};

            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
        }


        /// <summary>
        ///  基础数据 - 拧紧测量 - 是否重新拧紧
        /// </summary>
        /// <returns></returns>
        public static bool OP_Tight_isShowAgainWork(string opName)
        {
            string queryStoreName = "电子看板_工位机型_质量数据测量位置_临时表_查询_是否重新拧紧弹窗";
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    };
            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            if (dt.Rows.Count > 0)
            {
                // true only when isShowAgainWork is 1; no row returns false.
                return Convert.ToInt32(dt.Rows[0]["isShowAgainWork"]) == 1;
            }
            else
                return false;
        }

        public static void Save_FristWorkData(string opName, string EngineID)
        {
            string queryStoreName = "电子看板_质量数据_首件数据_moby_首件数据记录";
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@产品编号", EngineID),
                };


            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);

            // result 1 logs msg as INFO and 2 logs it as ERROR, both under MIS, so neither raises
            // error type 1000. Any other result logs nothing.
            if (dt.Rows.Count > 0)
            {
                int result = Convert.ToInt32(dt.Rows[0]["result"]);
                string msg = dt.Rows[0]["msg"].ToString();

                if (result == 1) LogRecording_OP(opName, "INFO", "MIS", msg);
                if (result == 2) LogRecording_OP(opName, "ERROR", "MIS", msg);
            }


        }

        public static string GetTempValue(string opName, string name)
        {
            string queryStoreName = "MES_持久化变量_读取";
            // Reads a persisted per-station value by name as text, or "" when it is missing.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@名称", name),
                    };

            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["值"].ToString();

            }
            else
                return "";


        }

        public static bool GetPartLoadIsAutoOnLineModel(string opName)
        {
            // Auto mode is on only when the stored value is exactly "1". A missing setting reads
            // as "" and so counts as off and logs the warning.
            string result = GetTempValue(opName, "自动申请条码");
            if (result == "1")
                return true;
            else
            {
                LogRecording_OP(opName, "WARNING", "MIS", "条码申请失败！当前非自动申请条码模式");

                return false;
            }
        }


        public static void TightenNoOkRecord(string opName, string engineID)
        {
            string queryStoreName = "测量数据合格_拧紧不合格放行记录_新增";

            // Records that a product was released despite a failed tightening; the returned table
            // is discarded.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("@工位号", opName),
                    new SqlParameter("@产品编号", engineID),
                };


            DataTable dt;
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(queryStoreName, ref param, out dt);
        }

        public static void GetBaseData_tagTable_TagName(out Hashtable hashtable_TagName, out Hashtable hashtable_TagTypeTagName)
        {
            // These out parameters share names with the static fields below and hide them inside
            // this method. The statics change only if a caller passes them as the out arguments.
            hashtable_TagName = new Hashtable();
            hashtable_TagTypeTagName = new Hashtable();

            String TagName, TagTypeCode;
            DataTable dt_BaseData_tagTable_TagName = BaseData_tagTable_TagName();
            if (dt_BaseData_tagTable_TagName != null)
            {
                for (int i = 0; i < dt_BaseData_tagTable_TagName.Rows.Count; i++)
                {
                    TagName = dt_BaseData_tagTable_TagName.Rows[i]["TagName"].ToString();
                    TagTypeCode = dt_BaseData_tagTable_TagName.Rows[i]["变量类型代码"].ToString();
                    // The first row wins in each table. For example, rows (T1, 21) and (T2, 21)
                    // give T1→21 and T2→21 in the name table, but only 21→T1 in the type table.
                    if (!hashtable_TagName.Contains(TagName))
                    {
                        hashtable_TagName.Add(TagName, TagTypeCode);
                    }


                    if (!hashtable_TagTypeTagName.Contains(TagTypeCode))
                    {
                        hashtable_TagTypeTagName.Add(TagTypeCode, TagName);
                    }
                }
            }
        }


        public static void GetMesServerCodeAndMesDll(out Hashtable hashtable_MesServerCode, out Hashtable hashtable_MesDll)
        {
            // Same pattern as above: hashtable_MesDll must hold the station-to-DLL map before
            // TransferInfToMES can route, so a caller fills it by passing the static field here.
            hashtable_MesServerCode = new Hashtable();
            hashtable_MesDll = new Hashtable();
            string opName, MesServerCode, MesDll;
            DataTable dt_MesServerCode = GetMesServerCodeFromMIS();
            if (dt_MesServerCode != null)
            {
                for (int i = 0; i < dt_MesServerCode.Rows.Count; i++)
                {
                    opName = dt_MesServerCode.Rows[i]["工位号"].ToString();
                    MesServerCode = dt_MesServerCode.Rows[i]["MesServerCode"].ToString();
                    MesDll = dt_MesServerCode.Rows[i]["MesDll"].ToString();
                    // The first row seen for a station sets both its DLL and its server code, and
                    // later rows for the same station are ignored.
                    if (!hashtable_MesDll.Contains(opName))
                    {
                        hashtable_MesDll.Add(opName, MesDll);
                    }
                    if (!hashtable_MesServerCode.Contains(opName))
                    {
                        hashtable_MesServerCode.Add(opName, MesServerCode);
                    }
                }
            }
        }


        /// <summary>
        /// 识别器指令传入MES
        /// </summary>
        /// <param name="text"></param>
        public static void TransferInfToMES(object text)
        {
            // Forwards a command of the form "type|from|to|content" to the plug-in DLL registered
            // for the target station. A station without a plug-in gets nothing here; an exception
            // on the way (a malformed command, a load error, a plug-in's own) is logged.
            try
            {
                //text格式：
                // 传递类型 | 传递来源 | 传递目的  |传递数据值 
                string cmd = text.ToString();
                // Only the destination picks the plug-in. The plug-in's FunWork receives the
                // original text unchanged, not the parsed parts.
                List<string> cmdList = GetCmdStringList(cmd);
                //传递类型
                String cmdType = cmdList[0];
                //传递来源
                String cmdFrom = cmdList[1];
                //传递目的
                String toOpname = cmdList[2];
                //传递数据值
                String content = cmdList[3];

                //获取目标工位dll路径
                String path = "";
                // A station missing from hashtable_MesDll ends the method here without logging.
                if (!MisDataFun.GetMesServerDllNameByOpName(out path, toOpname))
                {
                    return;
                }
                if (path == null) return;
                // An empty DLL name, for example a station row whose MesDll is blank, also ends
                // here without loading anything.
                if (path.Length < 1) return;

                //获取指定工位dll
                Assembly assembly = null;
                // Loaded assemblies are cached by name, so each DLL is loaded only once. The check,
                // the load and the add take the locker: a station's first tag changes and commands
                // arrive together, and under Mono loading one name on two threads at once crashed.
                lock (locker)
                {
                if (MisDataFun.Hashtable_assembly.ContainsKey(path))
                {
                    assembly = (Assembly)MisDataFun.Hashtable_assembly[path];
                }
                else
                {
                    // Assembly.Load takes an assembly name, not a file path, so MesDll values must
                    // be names the runtime can resolve. A failed resolve throws and is logged by
                    // the catch below.
                    assembly = Assembly.Load(path);//加载dll文件
                    if (assembly == null)//判断dll文件是否加载
                    {
                        return;//无法加载dll文件
                    }
                    MisDataFun.Hashtable_assembly.Add(path, assembly);

                }
                }

                //执行dll方法
                MesWork.General.Reflection.ReflectionMethod(assembly, "MesServerFunctions", "FunctionMES", "FunWork", new object[] { text });

            }
            catch (Exception ex)
            {
                SystemFramework.ApplicationLog.WriteLog(ex, "TransferInfToMES");
            }
        }


        private static bool GetMesServerDllNameByOpName(out string mesServerdllName, string opName)
        {
            try
            {
                // The Hashtable indexer returns null for a missing key, so ToString throws and the
                // catch turns that into an empty name and false.
                mesServerdllName = hashtable_MesDll[opName].ToString();
                return true;
            }
            catch
            {
                mesServerdllName = "";
                return false;
            }
        }

        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. A'1
            // becomes A''1. Null stays null, which string concatenation turns into an empty
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Guards the loads into Hashtable_assembly.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Caches loaded plug-in assemblies keyed by the DLL name from hashtable_MesDll, so each
        /// name is loaded once per process.
        /// </summary>
        public static Hashtable Hashtable_assembly = new Hashtable();

        /// <summary>
        /// Station number to MesServerCode, filled by passing it to GetMesServerCodeAndMesDll.
        /// </summary>
        public static Hashtable hashtable_MesServerCode = new Hashtable();
        /// <summary>
        /// Station number to plug-in assembly name, read by GetMesServerDllNameByOpName when
        /// TransferInfToMES routes a command.
        /// </summary>
        public static Hashtable hashtable_MesDll = new Hashtable();

        /// <summary>
        /// Type code to the first TagName seen for it, filled by passing it to
        /// GetBaseData_tagTable_TagName.
        /// </summary>
        public static Hashtable hashtable_TagTypeTagName = new Hashtable();
        /// <summary>
        /// TagName to the first type code seen for it, filled the same way.
        /// </summary>
        public static Hashtable hashtable_TagName = new Hashtable();
        #endregion

    }
}
