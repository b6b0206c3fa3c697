/*
 * Builds an in-memory map of alarm tags at startup and turns alarm tag values into outgoing
 * messages plus database rows. GetAlarmInit has to run first. It fills two static Hashtables, both
 * keyed by TagID, from a stored-procedure result. Send_AlarmMsg then reads both tables to build
 * the message text and the insert arguments. Alarm_Insert_Init replays the current value of each
 * listed alarm tag through Send_AlarmMsg. Alarm_InitAlarm_Send collects a station's active alarms
 * into a table for the caller. The remaining methods wrap a stored-procedure insert and error
 * logging to the log file and the database.
 */
using DeviceDriver_BasicData;
using MesServerFunctions;
using MesServerWork;
using MisDataFunDll;
using MyLog4Net;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MisDataSaveDate
{
    /// <summary>
    /// Its lookup tables are static, so every caller shares them. Base_TagIdList maps a TagID to a
    /// message template. Base_ObjList maps the same TagID to the DataRow it came from, and
    /// GetAlarmInit adds to the two together.
    /// </summary>
    public class FuntionMesRead
    {
        //保存TagId
        public static Hashtable Base_TagIdList = new Hashtable();
        //保存报警所有数据
        public static Hashtable Base_ObjList = new Hashtable();

        /// <summary>
        /// MES系统开启获取报警报文基础信息
        /// </summary>
        public static void GetAlarmInit()
        {
            //清空一下
            Base_TagIdList.Clear();
            // Clearing both tables first lets GetAlarmInit run again without the Add calls below
            // throwing on TagIDs that are already present.
            Base_ObjList.Clear();

            DataTable dt;
            // An empty string is passed as the station parameter, so which rows come back depends
            // on how the stored procedure treats it.
            GetTagIdList("", out dt);

            //只需要获取TagID类型为：9
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string tagID = dt.Rows[i]["TagID"].ToString();
                // Only TagIDs whose first character is 9 are kept. A duplicate TagID among those
                // rows makes Hashtable.Add throw, which stops the load with both tables partly
                // filled.
                if (tagID[0].ToString() == "9")
                {
                    string opname = dt.Rows[i]["工位号"].ToString();
                    string measureproject = dt.Rows[i]["测量项目"].ToString();
                    string textname = dt.Rows[i]["测量位置"].ToString();
                    // The template keeps the literal @TagValue as a placeholder. For TagID 9001 at
                    // station OP10, with project A and position B, it reads
                    // MES|PlcAlarm|OP10|9001&@TagValue&A&B.
                    string TagData = "MES|PlcAlarm|" + opname + "|" + tagID + "&@TagValue&" + measureproject + "&" + textname;
                    Base_TagIdList.Add(tagID, TagData);
                    //整个对象存储
                    Base_ObjList.Add(tagID, dt.Rows[i]);
                }
            }
        }

        /// <summary>
        /// 发送报警需要发送的报文
        /// </summary>
        /// <param name="tagid"></param>
        /// <param name="tagValue"></param>
        public static void Send_AlarmMsg(string tagid, string tagValue)
        {
            //判断是否包含，包含才执行
            if (Base_TagIdList[tagid] != null)
            {
                // A TagID missing from Base_TagIdList fails the null check above and does nothing,
                // which is every tag if GetAlarmInit has not run. The one timestamp string is used
                // for both the message and the stored row.
                string alarmTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string Message = Base_TagIdList[tagid].ToString();
                // Replacing the placeholder and appending the time turns the template above, with
                // tagValue 1, into MES|PlcAlarm|OP10|9001&1&A&B& followed by the time in
                // yyyy-MM-dd HH:mm:ss form.
                string SendMessage = Message.Replace("@TagValue", tagValue) + "&" + alarmTime;
                //数据报文
                SendMessageFun.AsyncSendMessage(SendMessage); //往客户端发送消息

                //数据存储
                DataRow tagObj = (DataRow)Base_ObjList[tagid];
                // The message has already been sent when this runs, so a failing insert leaves a
                // sent message with no stored row; tagValue must be integer text or
                // Convert.ToInt32 throws.
                MisDataFun.Alarm_Insert2(Convert.ToInt32(tagObj["TagID"]), tagObj["工位号"].ToString(), tagObj["测量项目"].ToString(), Convert.ToInt32(tagValue), tagObj["测量位置"].ToString(), alarmTime);
            }
        }

        /// <summary>
        /// 获取全部的TagIdList
        /// </summary>
        /// <param name="dt"></param>
        public static void GetTagIdList(string opName, out DataTable dt)
        {
            // Runs the named stored procedure with the station as its only parameter and returns
            // its table through dt. GetAlarmInit reads the TagID, 工位号, 测量项目 and 测量位置 columns from
            // it by name.
            string cmdText = "MES_基本变量_原始数据_根据工位号查询";
            SqlParameter[] parameters =
            {
                new SqlParameter("@工位号",opName)
            };
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(cmdText, ref parameters, out dt);
        }

        /// <summary>
        /// Sends the current state of each tag listed by Alarm_Moby_Search through Send_AlarmMsg,
        /// which both sends a message and stores a row. Tags that GetAlarmInit did not load are
        /// dropped inside Send_AlarmMsg.
        /// </summary>
        public static void Alarm_Insert_Init(string Opname)
        {
            //获取初始状态
            DataTable dt;
            MisDataFun.Alarm_Moby_Search(out dt);

            // A null table means there is nothing to replay, so the method ends without sending.
            if (dt == null) return;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string tagid = dt.Rows[i]["TagId"].ToString();

                object Value = "";
                string value = "0";
                MIS_BASE.Read_TagValueByTagID(tagid, out Value);
                // A tag whose read gives back null is skipped entirely rather than sent as 0.
                if (Value != null)
                {
                    // Both 1 and true, in any letter case, become 1. Anything else, such as 0,
                    // False or 2, becomes 0. This keeps the Convert.ToInt32 call in Send_AlarmMsg
                    // from failing on the value.
                    switch (Value.ToString().ToLower())
                    {
                        case "1":
                        case "true":
                            value = "1";
                            break;
                        default:
                            value = "0";
                            break;
                    }

                    //发送数据
                    Send_AlarmMsg(tagid, value);
                }

            }
        }

        /// <summary>
        /// 报警初始化数据
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="ht"></param>
        public static void Alarm_InitAlarm_Send(string opName, out Hashtable ht)
        {
            // Reads the station's live PLC values, keyed by string, and orders them by key before
            // scanning.
            ConcurrentDictionary<string, CustomeEvetnArgs> dic = MIS_BASE.ReadPLC_OpName(opName);

            //排序
            Dictionary<string, CustomeEvetnArgs> dicNew =
                (
                    from x in dic
                    orderby x.Key
                    select x
                ).ToDictionary(k => k.Key, v => v.Value);

            //从数据变量队列进行数据存储
            ht = new Hashtable();
            foreach (KeyValuePair<string, CustomeEvetnArgs> dicitem in dicNew)
            {

                CustomeEvetnArgs data = dicitem.Value;
                string tagId = data.TagID.ToString();

                // Only TagIDs starting with 9 are considered, and of those only values that
                // normalize to 1 are added. So ht holds just the active alarms, keyed by the TagID
                // object itself with the value 1.
                if (tagId[0].ToString() == "9")
                {
                    string TagValue = data.TagValue.ToString();
                    if (data.TagValue == null) return;
                    switch (TagValue.ToLower())
                    {
                        case "1":
                        case "true":
                            TagValue = "1";
                            break;
                        default:
                            TagValue = "0";
                            break;
                    }
                    // Inactive alarms are left out, so an empty ht means no alarm on the station
                    // is currently active.
                    if (TagValue == "1")
                    {
                        ht.Add(data.TagID, TagValue);
                    }
                }

            }
        }



        /// <summary>
        /// 报警数据增加
        /// </summary>
        /// <param name="TagID"></param>
        /// <param name="opName"></param>
        /// <param name="TagValue"></param>
        public static bool Alarm_Insert(string TagID, string tagTypeID, string opName, int TagValue, DateTime alarmStartTime, DateTime alarmEndTime,
            int TimeDiff, string Text1, string Text2, string TagOrderBy)
        {
            // Passes every argument to the stored procedure as a parameter of the matching name
            // and returns its boolean result. No argument is checked here.
            string cmdText = "测量数据工位报警全部_增加数据";
            SqlParameter[] parameters =
            {
                new SqlParameter("@TagID",TagID),
                new SqlParameter("@TagTypeID",tagTypeID),
                new SqlParameter("@opName",opName),
                new SqlParameter("@TagValue",TagValue),
                new SqlParameter("@alarmStartTime",alarmStartTime),
                new SqlParameter("@alarmEndTime",alarmEndTime),
                new SqlParameter("@TimeDiff",TimeDiff),
                new SqlParameter("@Text1",Text1),
                new SqlParameter("@Text2",Text2),
                new SqlParameter("@TagOrderBy",TagOrderBy)
            };
            if (DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(cmdText, ref parameters))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 异常数据操作
        /// </summary>
        /// <param name="errorStep">异常操作类型</param>
        /// <param name="e">异常消息</param>
        /// <param name="err">异常</param>
        public static void Alarm_SaveFileLog4Error(string errorStep, object e,  string FunName, Exception err)
        {
            // All the work sits inside the try. A failure anywhere, such as a bad cast or a
            // database error, is logged by the catch and never reaches the caller.
            try
            {


                // The exception is logged before the station lookup and database work, so it is
                // recorded even if those later steps fail.
                MyLogHelper.Error(FunName + "异常：", string.Format("Message:{0}    InnerException: {1}", err.Message, err.InnerException));

                string errorOperate;
                // Maps the step code to a readable label. An unrecognized code such as Scan
                // becomes the unknown-type label followed by Scan.
                switch (errorStep)
                {
                    case "PartLoad":
                        errorOperate = "申请上线";
                        break;
                    case "EngineGetOver":
                        errorOperate = "传递机型";
                        break;

                    case "MesRead":
                        errorOperate = "允许保存";
                        break;

                    case "Barcode":
                        errorOperate = "扫码";
                        break;
                    default:
                        errorOperate = "未知类型" + errorStep;
                        break;
                }

                // e must be a CustomeEvetnArgs. Any other object throws here, which skips the
                // station details and both database records.
                CustomeEvetnArgs tagEvent = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(tagEvent.OpName);
                int engineTypeID;
                string engineModel, engineCode, orderNo;
                int palletNo;
                // Looks up the engine, order and pallet currently at this station so they can be
                // added to the log entries.
                MIS_BASE.GetEngineTypeFromPLC(opName, out engineTypeID, out engineModel, out engineCode, out palletNo, out orderNo);
                MyLogHelper.Error(FunName + errorOperate + "操作异常：", string.Format("工位号：{0}、总成号：{1}、机型：{2}、机型代码：{3}、订单号：{4}、托盘号：{5}", opName, engineCode, engineModel, engineTypeID, orderNo, palletNo));

                string recordInfo = string.Format("{0}{1}操作异常  Message:{2}    InnerException: {3}：工位号：{4}、总成号：{5}、机型：{6}、机型代码：{7}、订单号：{8}、托盘号：{9}",
                    FunName,
                    errorOperate,   // 错误类型
                    err.Message,
                    err.InnerException,
                    opName,
                    engineCode,   // 产品号
                    engineModel,        // 机型
                    engineTypeID,        // 机型代码
                    orderNo,        // 订单号
                    palletNo);      // 托盘号
                MisDataFun.LogRecording_OP(opName, "ERROR", "Manage", recordInfo);

                // Quotes in the station and the message are doubled before they are spliced into
                // the statement. An exception text such as can't is therefore stored as can't and
                // does not end the string literal.
                string txtStr = "INSERT INTO 合力_系统日志 ([工位号],[日志类型],[日志文本])  VALUES('" + opName.Replace("'", "''") + "', 'system', '" + recordInfo.Replace("'", "''") + "')";
                DataTable dt = new DataTable();
                DataLinkMesWork1.DataAccess.ExecuteDataTable(txtStr, out dt);
            }
            catch (Exception ex)
            {
                // Only this secondary failure is logged here. The original exception was already
                // written by the first log call, if that call completed.
                MyLogHelper.Error(FunName + "保存错误日志失败：", string.Format("Message:{0}", ex));
            }

        }

        /// <summary>
        /// 获取MES系统运行时的数据日志
        /// </summary>
        /// <param name="FunName"></param>
        /// <param name="err"></param>
        public static void Alarm_SystemError(string FunName, Exception err)
        {
            // Writes only to the log file, without the station lookup or the database records that
            // Alarm_SaveFileLog4Error adds.
            MyLogHelper.Error("系统" + FunName + "方法异常：", string.Format("Message:{0}   InnerException:{1}", err.Message, err.InnerException));
        }
    }
}
