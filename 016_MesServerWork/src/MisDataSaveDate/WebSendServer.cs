/*
 * Carries out the Web API routes that reach the MOM, the share folder and the alarm and label
 * functions. Each public method passes its route body to Answer as a lambda. Answer logs the
 * request, runs the lambda and turns any exception into a "500" answer whose Message is the
 * exception text. Then it logs the serialized answer against the request log's AID. The Field
 * helper lets a lambda stop on a missing or empty parameter just by throwing.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using DataLinkMesWork1;
using MisDataFunDll;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MisDataSaveDate
{
    /// <summary>
    /// The WebSendController routes: one method per route. Each answers a msgResHeader as
    /// Analysis_MOM_Msg does (Code "200", or "500" with the reason in Message) and logs the request
    /// and its response in 接口_IOT接口交互日志.
    /// </summary>
    public static class WebSendServer
    {
        /// <summary>
        /// 【IPC==>MIS】批量匹配方式失败重做: redoes the product's MOM call at the station whose last
        /// recorded result (MOM_接口列表_MOBY_获取接口状态) is not a success.
        /// Body: {"MsgId", "OpCode", "ProductionCode", "ApiName", "QualityMark"}.
        /// </summary>
        public static string ApiFailRetry(string url, JObject jobj)
        {
            return Answer(url, jobj, (j, msg) =>
            {
                // Field throws before any MOM call when OpCode, ProductionCode or ApiName is
                // missing, so the answer is "500" with "参数…为空！".
                string opCode = Field(j, "OpCode");
                string sfc = Field(j, "ProductionCode");
                string apiName = Field(j, "ApiName");
                // QualityMark is optional and defaults to 1. It is used only by the
                // dataCollectForSfcEx and sfcComplete calls.
                int qualityMark = j["QualityMark"] == null ? 1 : (int)j["QualityMark"];

                string initCode, initTime;
                MisDataFun.GetApiStatus_EngineID(apiName, opCode, sfc, out initCode, out initTime);
                // "99999" from GetApiStatus_EngineID is treated as "never called" at this station,
                // which is an error.
                if (initCode == "99999")
                {
                    throw new Exception(sfc + "在" + opCode + "无" + apiName + "接口调用记录！");
                }
                // "0" is a success already recorded, so the route answers Code "200" with an
                // explanatory Message and calls nothing.
                if (initCode == "0")
                {
                    msg.Message = sfc + "的" + apiName + "接口已于" + initTime + "调用成功，无需重做";
                    return;
                }

                string code, message;
                switch (apiName)
                {
                    case "sfcStart":
                        CallWebService.Call_sfcStart(opCode, sfc, out code, out message);
                        break;
                    case "miFindCustomAndSfcData":
                        CallWebService.Call_miFindCustomAndSfcData(opCode, sfc, out code, out message);
                        break;
                    case "dataCollectForSfcEx":
                        // The group parameters are set first and then read back into dt, so dt
                        // holds what was just stored for this station and product.
                        MisDataFun.SetPartQualityGroupParams(opCode, sfc);
                        DataTable dt;
                        MisDataFun.GetPartQualityGroupParams(opCode, sfc, out dt);
                        CallWebService.Call_dataCollectForSfcEx(opCode, sfc, dt, qualityMark, out code, out message);
                        break;
                    case "sfcComplete":
                        CallWebService.Call_sfcComplete(opCode, sfc, qualityMark, out code, out message);
                        break;
                    default:
                        throw new Exception("接口" + apiName + "不支持重做！");
                }
                // Any MOM code other than "0" becomes "500" with the MOM's message. The stored
                // status is not changed by this code.
                if (code != "0")
                {
                    throw new Exception(apiName + "重做失败：" + message);
                }
            });
        }

        /// <summary>
        /// 【MIS==>MIS】首件NG上传: the first-article items go to the MOM (dataCollectForResourceInspect).
        /// Body: {"MsgId", "OpCode", "ProductGroup", "CheckData":[{"CheckCode", "CheckValue", "DataType"}]}.
        /// </summary>
        public static string FirstProductUpLoad(string url, JObject jobj)
        {
            return Answer(url, jobj, (j, msg) =>
            {
                string opCode = Field(j, "OpCode");
                JArray items = j["CheckData"] as JArray;
                // A missing CheckData, a non-array CheckData or an empty array all stop the route
                // before a table is built.
                if (items == null || items.Count == 0)
                {
                    throw new Exception("参数CheckData为空！");
                }
                // ProductGroup defaults to 1 and fills the 产品代码 column of every row.
                int productGroup = j["ProductGroup"] == null ? 1 : (int)j["ProductGroup"];

                DataTable dt = new DataTable();
                dt.Columns.Add("产品代码", typeof(int));
                dt.Columns.Add("检测项目代码", typeof(string));
                dt.Columns.Add("测量值", typeof(string));
                dt.Columns.Add("dataType", typeof(string));
                foreach (JObject item in items)
                {
                    // A missing CheckCode or CheckValue in any item throws at that item, so
                    // nothing is sent for the whole batch. DataType defaults to "NUMBER".
                    dt.Rows.Add(productGroup, Field(item, "CheckCode"), Field(item, "CheckValue"), (string)item["DataType"] ?? "NUMBER");
                }

                string code, message;
                CallWebService.Call_dataCollectForResourceInspect(opCode, dt, out code, out message);
                if (code != "0")
                {
                    throw new Exception(message);
                }
            });
        }

        /// <summary>
        /// 【MIS==>MAF】图片上传共享: stores the image in the share folder (setting ImageShareFolder).
        /// Body: {"MsgId", "FileName", "ImageData" (base64)}. Data: the stored file's path.
        /// </summary>
        public static string UploadImageToShare(string url, JObject jobj)
        {
            return Answer(url, jobj, (j, msg) =>
            {
                string fileName = Field(j, "FileName");
                // Text that is not valid base64 makes FromBase64String throw a FormatException,
                // which becomes a "500" answer.
                byte[] image = Convert.FromBase64String(Field(j, "ImageData"));
                string folder = ConfigurationManager.AppSettings["ImageShareFolder"];
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(folder);
                // Path.GetFileName keeps only the last part, so "a\\b\\pic.jpg" is stored as
                // folder\\pic.jpg. WriteAllBytes replaces a file of the same name.
                string path = Path.Combine(folder, Path.GetFileName(fileName));
                File.WriteAllBytes(path, image);
                msg.Data = path;
            });
        }

        /// <summary>
        /// 【MIS==>MOM】读取SFC状态和工序. Body: {"MsgId", "ProductionCode"}.
        /// Data: {"StatusBO", "Operation", "ProductStatus", "OpCode"}.
        /// </summary>
        public static string GetSfcStatusAndOperation(string url, JObject jobj)
        {
            return Answer(url, jobj, (j, msg) =>
            {
                string sfc = Field(j, "ProductionCode");
                string statusBO, operation, productStatus, opStation, code, message;
                CallWebService.Call_getSfcStatusAndOperation(sfc, out statusBO, out operation, out productStatus, out opStation, out code, out message);
                if (code != "0")
                {
                    throw new Exception(message);
                }
                // Data is a string, so this JSON text is escaped inside the outer answer and the
                // client has to parse it a second time.
                msg.Data = JsonConvert.SerializeObject(new { StatusBO = statusBO, Operation = operation, ProductStatus = productStatus, OpCode = opStation });
            });
        }

        /// <summary>
        /// 【MIS==>MOM】触发设备报警功能: the station's alarm tag is sent to its terminal and stored, as
        /// a PLC alarm is (FuntionMesRead.Send_AlarmMsg). Body: {"MsgId", "TagID", "TagValue"}.
        /// </summary>
        public static string TriggerDeviceAlarm(string url, JObject jobj)
        {
            return Answer(url, jobj, (j, msg) =>
            {
                string tagID = Field(j, "TagID");
                string tagValue = Field(j, "TagValue");
                // A TagID not found in Base_TagIdList is refused before any alarm is sent.
                if (FuntionMesRead.Base_TagIdList[tagID] == null)
                {
                    throw new Exception("报警点" + tagID + "不存在！");
                }
                FuntionMesRead.Send_AlarmMsg(tagID, tagValue);
            });
        }

        /// <summary>
        /// 【MAF==>MIS】上传客户端的tag: the product's customer label field (MisDataFun.GetMesClientTagValue).
        /// Body: {"MsgId", "OpCode", "ProductionCode", "EngineTypeID"}. Data: the value.
        /// </summary>
        public static string GetClientTagValue(string url, JObject jobj)
        {
            return Answer(url, jobj, (j, msg) =>
            {
                string opCode = Field(j, "OpCode");
                string sfc = Field(j, "ProductionCode");
                // A non-numeric EngineTypeID makes Convert.ToInt32 throw, which gives a "500"
                // answer.
                int engineTypeID = Convert.ToInt32(Field(j, "EngineTypeID"));
                string value = MisDataFun.GetMesClientTagValue(opCode, sfc, engineTypeID);
                // An empty label value is treated as a failure rather than returned as empty Data.
                if (value == "")
                {
                    throw new Exception(sfc + "获取客户标签码失败！");
                }
                msg.Data = value;
            });
        }

        /// <summary>
        /// A field the route needs: missing or "" throws "参数X为空！".
        /// </summary>
        static string Field(JObject j, string name)
        {
            // A missing key and an empty value are treated the same way; the token's text is used,
            // so numbers are accepted as fields.
            string value = j[name] == null ? "" : j[name].ToString();
            if (value == "")
            {
                throw new Exception("参数" + name + "为空！");
            }
            return value;
        }

        /// <summary>
        /// Logs the request, runs the route's work and logs its answer.
        /// </summary>
        static string Answer(string url, JObject jobj, Action<JObject, msgResHeader> work)
        {
            // Defaults to success. A route changes only what it needs, either Data or Message, or
            // throws to report a failure.
            msgResHeader msg = new msgResHeader();
            msg.MsgId = "";
            msg.Message = "";
            msg.Code = "200";
            msg.Data = "";
            string exMsg = "";
            int curAid = -1;
            if (jobj == null)
            {
                // A null body is answered at once, so neither the request nor the response is
                // logged.
                msg.Code = "500";
                msg.Message = "参数格式不正确！";
                return JsonConvert.SerializeObject(msg);
            }
            try
            {
                SqlParameter[] requestParameters = new SqlParameter[]
                {
                    new SqlParameter("@接口地址", url),
                    new SqlParameter("@接口类型", 2),
                    new SqlParameter("@请求内容", jobj.ToString()),
                    new SqlParameter("@请求时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                };
                DataTable dt;
                // The request is logged before MsgId is read, so if logging throws, work is not
                // run and the answer's MsgId stays "".
                DataAccess.ExecuteStoredProcedure("接口_IOT接口交互日志_请求记录", ref requestParameters, out dt, out exMsg);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // curAid stays -1 when the log procedure returns no row, and the response is
                    // then logged with AID -1.
                    curAid = Convert.ToInt32(dt.Rows[0]["AID"].ToString());
                }
                msg.MsgId = (string)jobj["MsgId"] ?? "";
                // The lambda may fill msg.Data or msg.Message. Any exception it throws lands in
                // the catch below with the Code set to "500".
                work(jobj, msg);
            }
            catch (Exception ex)
            {
                msg.Code = "500";
                msg.Message = ex.Message;
                MisDataFun.LogRecording_OP("All", "ERROR", "MIS", ex.Message);
            }

            string returnData = JsonConvert.SerializeObject(msg);
            SqlParameter[] sqlParameters = new SqlParameter[]
            {
                new SqlParameter("@AID", curAid),
                new SqlParameter("@响应时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")),
                new SqlParameter("@响应内容", returnData)
            };
            // The response is logged whether the route succeeded or failed, using the AID taken
            // from the request log.
            DataAccess.ExecuteStoredProcedure("接口_IOT接口交互日志_响应记录", ref sqlParameters, out exMsg);
            return returnData;
        }
    }
}
