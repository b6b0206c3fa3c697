/*
 * Handles station-facing HTTP requests. It stores online measurement results, returns OK and NG
 * test counts for a product at a station, and forwards label print jobs to a printer over TCP.
 * Each handler builds a response header that starts at code "200". A thrown exception turns it
 * into code "500" with the exception text as the message, and the header is returned serialized as
 * JSON. All three handlers first write the request into an interface log through a stored
 * procedure, and only OnlineCheckData writes the response back against the log row id it got. In
 * the measurement and count steps, a non-empty exMsg from DataAccess.ExecuteStoredProcedure is
 * turned into an exception.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data.SqlClient;
using DataLinkMesWork1;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Web.Http;

namespace MisDataSaveDate
{
    /// <summary>
    /// MOM请求消息解析类
    /// </summary>
    public class Analysis_MOM_Msg
    {
        #region 消息响应头
        /// <summary>
        /// UUID
        /// </summary>
        /// <returns></returns>
        public static string UuidUtil()
        {
            // A fresh random GUID in its default hyphenated 36-character form.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public static long GetTimeStamp()
        {
            // Whole seconds from 1970-01-01 00:00 to the local clock time. Convert.ToInt64 rounds
            // the fractional part to the nearest integer, with midpoints going to even, so 100.5 s
            // gives 100 and 101.5 s gives 102.
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }
        #endregion

        #region 在线监测数据
        /// <summary>
        /// 在线监测数据
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string OnlineCheckData(string url, string str)
        {
            // The response starts as success. Any failure below overwrites Code and Message, and
            // MsgId is filled in from the request items as they pass validation.
            msgResHeader msg = new msgResHeader();
            msg.MsgId = "";
            msg.Message = "";
            msg.Code = "200";
            msg.Data = "";

            string exMsg = "";
            int curAid = -1;
            // An empty body returns 500 at once, before the request log is written, so no log row
            // exists for it.
            if (str.Length < 1)
            {
                msg.Code = "500";
                msg.Message = "参数格式不正确！";
                return JsonConvert.SerializeObject(msg);
            }
            try
            {
                #region 【数据库】接口交互日志记录

                // Logs the raw request. 接口类型 2 is passed in the same way by all three handlers in
                // this class.
                SqlParameter[] requestParameters = new SqlParameter[]
                {
                    new SqlParameter("@接口地址", url),
                    new SqlParameter("@接口类型", 2),
                    new SqlParameter("@请求内容", str),
                    new SqlParameter("@请求时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                };
                DataTable dt2 = null;
                DataAccess.ExecuteStoredProcedure("接口_IOT接口交互日志_请求记录", ref requestParameters, out dt2, out exMsg);
                // The log procedure's first row carries the AID that later ties the response to
                // this request. Without a row, curAid stays -1 and the response log is written
                // with AID -1.
                if (dt2.Rows.Count > 0)
                {
                    curAid = Convert.ToInt32(dt2.Rows[0]["AID"].ToString());
                }
                #endregion

                List<OnlineCheckData> listOnlineCheckData = null;

                // The body may be one object or an array of objects, and both become a list so the
                // loop treats them alike. Integers, strings, booleans and null are rejected with
                // an exception that becomes a 500 response.
                JToken jt = JToken.Parse(str);
                switch (jt.Type)
                {
                    case JTokenType.Object:
                        listOnlineCheckData = new List<OnlineCheckData>();
                        OnlineCheckData checkData = JsonConvert.DeserializeObject<OnlineCheckData>(str);
                        listOnlineCheckData.Add(checkData);
                        break;
                    case JTokenType.Array:
                        //eg:JArray[{"sn":"112233445566778999989999"},{"sn":"xx"}]
                        listOnlineCheckData = JsonConvert.DeserializeObject<List<OnlineCheckData>>(str);
                        break;
                    case JTokenType.Integer:
                    case JTokenType.String:
                    case JTokenType.Boolean:
                    case JTokenType.Null:
                        throw new Exception("参数格式错误！");
                    default:
                        break;
                }

                string opCode = "";
                Dictionary<string, int> Id_tagCF_DC = new Dictionary<string, int>();
                string productCode = "";
                string productCode_Array = "";
                int qualityMark = 1;
                // Items are handled in order, and each item's rows are written by its own
                // procedure calls before the next item is read. So an exception on the second item
                // leaves the first item's rows stored while the response reports 500.
                foreach (OnlineCheckData oneData in listOnlineCheckData)
                {
                    // Only empty strings are rejected here; the model sets these properties to ""
                    // when the JSON omits them.
                    if (oneData.MsgId == "")
                    {
                        throw new Exception("参数MsgId为空！");
                    }
                    // MsgId is overwritten per item, so the response echoes the MsgId of the last
                    // item that got this far.
                    msg.MsgId = oneData.MsgId;

                    if (oneData.OpCode == "")
                    {
                        throw new Exception("参数OpCode为空！");
                    }
                    if (oneData.ProductionCode == "")
                    {
                        throw new Exception("参数ProductionCode为空！");
                    }
                    // After the loop, opCode, qualityMark and productCode hold the last item's
                    // values, and the station action below runs once on those values.
                    opCode = oneData.OpCode;
                    qualityMark = oneData.QualityMark;
                    productCode = oneData.ProductionCode;
                    int Id_tagCF = 0;

                    #region 【数据库】测量数据合格索引表
                    // Creates the index row for this product and station. The procedure returns
                    // the new row's id through @Id_tagCF, whose direction is Output, so the 0 set
                    // here is not what is read back.
                    SqlParameter[] indexParameters = new SqlParameter[]
                    {
                        new SqlParameter("@EngineID", oneData.ProductionCode),
                        new SqlParameter("@工位号", opCode),
                        new SqlParameter("@操作者工号", oneData.CheckPerson),
                        new SqlParameter("@扫码时间", oneData.ScanTime),
                        new SqlParameter("@合格标志", oneData.QualityMark),
                        new SqlParameter("@Id_tagCF", Id_tagCF)
                        {
                            Direction = ParameterDirection.Output
                        }
                    };
                    DataAccess.ExecuteStoredProcedure("测量数据合格索引_增加_测试设备", ref indexParameters, out exMsg);
                    if (exMsg != "")
                    {
                        throw new Exception(exMsg);
                    }
                    //拿出自增索引值
                    Id_tagCF = Convert.ToInt32(indexParameters[5].Value.ToString());

                    // Maps product code to index id. A product code repeated in one request keeps
                    // the id of its later item.
                    Id_tagCF_DC[oneData.ProductionCode] = Id_tagCF;
                    // Builds a comma list of index ids; for example, ids 10 and 11 give "10,11,".
                    productCode_Array += string.Format("{0},", Id_tagCF);
                    #endregion

                    #region 【数据库】测量数据合格表
                    // Every measurement of the item is stored under the same index id. An empty
                    // CheckData list stores the index row only.
                    List<OnlineCheckData_CheckData> listCheckData = oneData.CheckData;
                    for (int i = 0; i < listCheckData.Count; i++)
                    {
                        OnlineCheckData_CheckData checkData = listCheckData[i];
                        SqlParameter[] dataParameters = new SqlParameter[]
                        {
                            new SqlParameter("@Id_tagCF", Id_tagCF),
                            new SqlParameter("@EngineID", oneData.ProductionCode),
                            new SqlParameter("@TagID", checkData.CheckCode),
                            new SqlParameter("@TagValue", checkData.CheckValue),
                            new SqlParameter("@IsGoodBad", checkData.QualityMark),
                            new SqlParameter("@工位号", opCode),
                            new SqlParameter("@理论值", checkData.StandardValue),
                            new SqlParameter("@上限值", checkData.MaxValue),
                            new SqlParameter("@下限值", checkData.MinValue),
                            new SqlParameter("@测量项目", checkData.CheckName),
                            new SqlParameter("@测量单位", checkData.Unit)
                        };
                        // The first failing measurement insert stops the whole request, and the
                        // earlier rows of this item stay written.
                        DataAccess.ExecuteStoredProcedure("测量数据合格_增加_测试设备", ref dataParameters, out exMsg);
                        if (exMsg != "")
                        {
                            throw new Exception(exMsg);
                        }
                    }
                    #endregion

                    // At OP040 each item is reported as passing the station right after its rows
                    // are stored, with mode 2 and the item's own quality mark.
                    if (opCode == "OP040")
                    {
                        MisDataFunDll.MisDataFun.Cell_PassStation(opCode, oneData.ProductionCode, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), 2, oneData.QualityMark);
                    }
                }
                bool engineGetOver = false;

                #region 过站动作

                {
                    // Reads the PLC flag for the last item's station. The OP040 branch and the
                    // final else use it, and OP540 goes on without it.
                    MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(opCode, out engineGetOver);

                    if (opCode == "OP040")
                    {
                        if (engineGetOver)
                        {
                            // Signals the PLC first that MES has read the data and then that its
                            // work is finished, only when the PLC flag read above was set.
                            MesServerWork.MIS_BASE.Write_MesReadOver(opCode, true);
                            MesServerWork.MIS_BASE.Write_MesWorkFinish(opCode, true);
                            MisDataFunDll.MisDataFun.LogRecording_OP(opCode, "INFO", "TestDevice", "MES保存数据完成！MES工作完成！");
                        }
                    }
                    else if (opCode == "OP540")
                    {
                        #region 数据库存储工位明细参数信息
                        // Stores the station's part quality group parameters for the product, then
                        // reads them back into dt. That table goes to
                        // CallWebService.Call_dataCollectForSfcEx with the first item's product
                        // code and the last item's quality mark.
                        MisDataFunDll.MisDataFun.SetPartQualityGroupParams(opCode, productCode);
                        DataTable dt;
                        MisDataFunDll.MisDataFun.GetPartQualityGroupParams(opCode, productCode, out dt);

                        #endregion

                        string code, message;
                        CallWebService.Call_dataCollectForSfcEx(opCode, listOnlineCheckData[0].ProductionCode,
                            dt, qualityMark, out code, out message);
                    }
                    else
                    {
                        // Other stations check completion only when the PLC flag is set. A null or
                        // empty result logs the default tip, and a result other than "1" logs the
                        // procedure's msg.
                        if (engineGetOver)
                        {
                            DataTable dt_CheckAllFinish = MisDataFunDll.MisDataFun.CheckAllFinish(opCode, listOnlineCheckData[0].ProductionCode, 2);
                            string tip = "查询PLC流程出错";
                            if (dt_CheckAllFinish != null && dt_CheckAllFinish.Rows.Count > 0)
                            {
                                string result = dt_CheckAllFinish.Rows[0]["result"].ToString();
                                tip = dt_CheckAllFinish.Rows[0]["msg"].ToString();
                                if (result != "1")
                                {
                                    MisDataFunDll.MisDataFun.LogRecording_OP(opCode, "INFO", "TestDevice", tip);
                                }
                            }
                            else
                            {
                                MisDataFunDll.MisDataFun.LogRecording_OP(opCode, "INFO", "TestDevice", tip);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception text becomes the response message and is also logged under "All".
                msg.Code = "500";
                msg.Message = ex.Message;//返回异常消息
                MisDataFunDll.MisDataFun.LogRecording_OP("All", "ERROR", "MIS", ex.Message);
            }

            // Reached whatever the outcome of the try block, so the response log below gets the
            // final JSON for both success and failure.
            string returnData = JsonConvert.SerializeObject(msg);//返回结果
            #region 【数据库】接口交互日志记录
            SqlParameter[] sqlParameters = new SqlParameter[]
            {
                new SqlParameter("@AID", curAid),
                new SqlParameter("@响应时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")),
                new SqlParameter("@响应内容", returnData)

            };
            // Pairs the response with the request log row through curAid; the exMsg from this call
            // is not checked.
            DataAccess.ExecuteStoredProcedure("接口_IOT接口交互日志_响应记录", ref sqlParameters, out exMsg);
            #endregion
            return returnData;
        }

        /// <summary>
        /// Adds one K-value measurement row per product in checkResult, with the product code as
        /// EngineID and the dictionary value as TagValue. Each row goes under the index id stored
        /// for that product in Id_tagCF_DC, and a procedure error throws with exMsg.
        /// </summary>
        public static void Add_K_To_Database(string OpName, Dictionary<string, int> Id_tagCF_DC, Dictionary<string, string> checkResult)//4工位K值
        {
            string exMsg = null;
            foreach (KeyValuePair<string, string> one in checkResult)
            {
                // The indexer throws KeyNotFoundException when the key is absent. So every key of
                // checkResult needs an entry from an earlier index insert, and products before the
                // missing one are already written.
                int Id_tagCF = Id_tagCF_DC[one.Key];
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@Id_tagCF", Id_tagCF),
                    new SqlParameter("@EngineID", one.Key),
                    new SqlParameter("@TagID", "OP040_M0001_004"),
                    new SqlParameter("@TagValue", one.Value),
                    new SqlParameter("@IsGoodBad", 1),
                    new SqlParameter("@工位号", OpName),
                    new SqlParameter("@理论值", SqlDbType.BigInt),
                    new SqlParameter("@上限值", SqlDbType.BigInt),
                    new SqlParameter("@下限值", SqlDbType.BigInt),
                    new SqlParameter("@测量项目", "K值"),
                    new SqlParameter("@测量单位", "")
                };
                DataAccess.ExecuteStoredProcedure("测量数据合格_增加_测试设备", ref parameters, out exMsg);
                if (exMsg != "")
                {
                    throw new Exception(exMsg);
                }
            }
        }
        #endregion

        #region 在线监测次数查询
        /// <summary>
        /// 在线监测次数查询
        /// </summary>
        /// <param name="jobj"></param>
        /// <returns></returns>
        public static string OnlineCheckDataCount(string url, [FromBody] JObject jobj)
        {
            // Both counts start at 0 and stay 0 when the query returns no row or fails.
            msgResHeaderCheckCount msg = new msgResHeaderCheckCount();
            msg.MsgId = "";
            msg.Message = "";
            msg.Code = "200";
            msg.Data = new checkCountData();
            msg.Data.CheckCountOk = 0;
            msg.Data.CheckCountNg = 0;
            string exMsg = "";

            // A null body is answered with 500 and recorded only in the log4net log, with no
            // database request log.
            if (jobj == null)
            {
                msg.Code = "500";
                msg.Message = "参数格式不正确！";
                string msgJsonError = JsonConvert.SerializeObject(msg);
                MyLog4Net.MyLogHelper.Info("接收查询检测次数_res", msgJsonError);
                return msgJsonError;
            }
            string str = jobj.ToString();
            try
            {
                #region 【数据库】接口交互日志记录
                SqlParameter[] requestParameters = new SqlParameter[]
                {
                      new SqlParameter("@接口地址", url),
                      new SqlParameter("@接口类型", 2),
                      new SqlParameter("@请求内容", str),
                      new SqlParameter("@请求时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                };
                DataTable dt = null;
                // The request is logged as in OnlineCheckData, but this handler writes no response
                // row to the database; the result goes to log4net instead.
                DataAccess.ExecuteStoredProcedure("接口_IOT接口交互日志_请求记录", ref requestParameters, out dt, out exMsg);
                #endregion

                OnlineCheckData oneData = JsonConvert.DeserializeObject<OnlineCheckData>(str);//String->class对象

                if (oneData.MsgId == "")
                {
                    throw new Exception("参数MsgId为空！");
                }
                msg.MsgId = oneData.MsgId;

                if (oneData.OpCode == "")
                {
                    throw new Exception("参数OpCode为空！");
                }
                if (oneData.ProductionCode == "")
                {
                    throw new Exception("参数ProductionCode为空！");
                }
                //getTestCount
                SqlParameter[] countParameters = new SqlParameter[]
                {
                    new SqlParameter("@EngineID", oneData.ProductionCode),
                    new SqlParameter("@工位号", oneData.OpCode)
                };
                DataTable dt_rtn = null;
                // Returns the product's test counts at the station; only the first row's "OK" and
                // "NG" columns are read.
                DataAccess.ExecuteStoredProcedure("ALDETOR_测量数据合格_查询测试次数_测试设备", ref countParameters, out dt_rtn, out exMsg);
                if (exMsg != "")
                {
                    throw new Exception(exMsg);
                }
                if (dt_rtn != null && dt_rtn.Rows.Count > 0)
                {
                    msg.Data.CheckCountOk = Convert.ToInt32(dt_rtn.Rows[0]["OK"]);
                    msg.Data.CheckCountNg = Convert.ToInt32(dt_rtn.Rows[0]["NG"]);
                }
            }
            catch (Exception ex)
            {
                // Unlike OnlineCheckData, failures here are not written through LogRecording_OP.
                msg.Code = "500";
                msg.Message = ex.Message;//返回异常消息
            }
            string returnData = JsonConvert.SerializeObject(msg);//返回结果
            MyLog4Net.MyLogHelper.Info("接收查询检测次数_res", returnData);
            return returnData;
        }
        #endregion

        #region 接收打印任务
        /// <summary>
        /// 接收打印任务
        /// </summary>
        /// <param name="jobj"></param>
        /// <returns></returns>
        public static string ReceivePrintTask(string url, [FromBody] JObject jobj)
        {
            msgResHeader msg = new msgResHeader();
            msg.MsgId = "";
            msg.Message = "";
            msg.Code = "200";
            msg.Data = "";
            string exMsg = "";
            if (jobj == null)
            {
                msg.Code = "500";
                msg.Message = "参数格式不正确！";
                string msgJsonError = JsonConvert.SerializeObject(msg);
                MyLog4Net.MyLogHelper.Info("接收打印任务_res", msgJsonError);
                return msgJsonError;
            }
            string str = jobj.ToString();
            try
            {
                #region 【数据库】接口交互日志记录
                SqlParameter[] requestParameters = new SqlParameter[]
                {
                      new SqlParameter("@接口地址", url),
                      new SqlParameter("@接口类型", 2),
                      new SqlParameter("@请求内容", str),
                      new SqlParameter("@请求时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                };
                DataTable dt2 = null;
                DataAccess.ExecuteStoredProcedure("接口_IOT接口交互日志_请求记录", ref requestParameters, out dt2, out exMsg);
                #endregion

                PrintTaskData printTask = JsonConvert.DeserializeObject<PrintTaskData>(str);//String->class对象
                if (printTask.printTemplete == "")
                {
                    throw new Exception("参数printTemplete为空！");
                }
                if (printTask.productCode == "")
                {
                    throw new Exception("参数productCode为空！");
                }
                if (printTask.printDate == "")
                {
                    throw new Exception("参数printDate为空！");
                }
                // Builds the printer command text; for example, template "A", product "B" and date
                // "C" give "MARK|A|B,C".
                string sendData = "MARK|" + printTask.printTemplete + "|" + printTask.productCode + "," + printTask.printDate;

                Socket client;
                //创建对象，ipV4，数据包，tcp
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    // PrintURL is split on ':' into host and port, so "host:1234" connects to host
                    // on port 1234. A connect error is rethrown with the 连接打印机失败 prefix.
                    client.Connect(MesDataFunction.PP.PrintURL.Split(':')[0], Convert.ToInt32(MesDataFunction.PP.PrintURL.Split(':')[1]));
                }
                catch (Exception e)
                {
                    throw new Exception("连接打印机失败:" + e.Message);
                }

                try
                {
                    // The exception raised here when not connected is caught by the catch below
                    // and wrapped again, so its message reads 发送打印数据失败:连接打印机失败.
                    if (client.Connected)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(sendData);
                        // Sends the UTF-8 bytes of the command in one Send call, and no reply is
                        // read.
                        client.Send(data, 0, data.Length, SocketFlags.None);
                    }
                    else
                    {
                        throw new Exception("连接打印机失败");
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("发送打印数据失败:" + e.Message);
                }
                finally
                {
                    // Cleanup errors are swallowed so they cannot replace the send result or an
                    // exception already being thrown.
                    try
                    {
                        if (client.Connected)
                        {
                            client.Shutdown(SocketShutdown.Both);
                        }
                        // Close(100) waits up to 100 seconds for unsent data before releasing the
                        // socket.
                        client.Close(100);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation, connect and send failures all end here as 500 with their messages.
                msg.Code = "500";
                msg.Message = ex.Message;//返回异常消息
            }
            string returnData = JsonConvert.SerializeObject(msg);//返回结果
            // This response goes only to log4net, not to the database interface log.
            MyLog4Net.MyLogHelper.Info("接收打印任务_res", returnData);
            return returnData;
        }
        #endregion
    }
}
