/*
 * Runs the station-side checks and data loads that decide whether work on a product may go ahead
 * at the station named by OpName. Each method reads or writes station tags through
 * MesServerWork.MIS_BASE, or calls stored procedures through DataLinkMesWork.DataAccess. When a
 * check fails, most methods send an error notice through MesServerFunctions.SendMessageFun and log
 * through MisDataFun.LogRecording_OP before returning. ScanPalletCode returns a three-way code and
 * the others return a bool, so the caller decides whether to stop. EngineTypeVerifyOnLine compares
 * the PLC values with MES-side values that the caller passes in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Net.Sockets;
using DeviceMES.PLC;

namespace MisDataFunDll
{
    public class MisDataBaseFun
    {
        /// <summary>
        /// 扫拖码比对
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="BarCode"></param>
        /// <param name="EngineID"></param>
        /// <returns>1=跳过,2:不符合或PLC未传递机型，的停止，3为继续</returns>
        public static int ScanPalletCode(string OpName,string BarCode,string EngineID)
        {
            // The whole check runs only when the station has the special operation "到站扫托盘码"
            // configured; otherwise control falls through to return 1 (skip).
            if(MisDataFun.GetSpecialOpExist(OpName,"到站扫托盘码"))
            {
                string BarCodeExist = "0";
                // The out argument replaces the "0" default, and a tag value of "1" skips the
                // comparison so the method returns 1.
                MesServerWork.MIS_BASE.Read_TagValueByTagTypeID((int)tagType.BarCodeReturn, OpName, out BarCodeExist);
                if(BarCodeExist !="1")
                {
                    bool engineTypeGetOver;
                    // The PLC must have finished handing over the engine type before a scan can be
                    // compared; if it has not, the method returns 2 without writing any tags.
                    MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(OpName, out engineTypeGetOver);
                    if(!engineTypeGetOver)
                    {
                        string str = "无法扫码，PLC未传递机型!";

                        MisDataFun.LogRecording_OP(OpName, "ERROR", "Barcode", str);
                        MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, str, "条码扫描");

                        return 2;
                    }

                   // By default EngineID is compared with the part code looked up from the scanned
                   // barcode.
                   string productCode = MisDataFun.GetPartCodeByBarCodde(OpName, BarCode);
                    //托盘条码校验不车架号
                    if (MisDataFun.GetSpecialOpExist(OpName, "校验托盘码不拉PACK码"))
                    {
                        // Stations configured with "校验托盘码不拉PACK码" compare the raw barcode instead,
                        // and the lookup result is discarded.
                        productCode = BarCode;
                    }
                    // This is an exact, case-sensitive string match: EngineID "A100" against
                    // product code "A100" returns 3, while "a100" returns 2.
                    if(EngineID == productCode)
                    {
                       MesServerWork.MIS_BASE.Write_MachineTime_ReadOver(OpName, true);

                       string str = "【" + OpName + "】托盘信息与扫码信息比对成功！";
                     
                        MisDataFun.LogRecording_OP(OpName, "INFO", "barcode", str);
                        MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice(OpName, str, "misServer");

                        return 3;
                    }
                    else
                    {
                        // On a mismatch the read-over tag is written false and KanbanErr is set
                        // true, and only then is the notice sent and 2 returned.
                        MesServerWork.MIS_BASE.Write_MachineTime_ReadOver(OpName, false);
                       MesServerWork.MIS_BASE.Write_TagValueByTagTypeID((int)tagType.KanbanErr, OpName, true);

                        string str = "【" + OpName + "】托盘信息与扫码信息比对失败，扫码信息：" + BarCode;

                        MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, str, "条码扫描");
                        MisDataFun.LogRecording_OP(OpName, "ERROR", "barcode", str);
                        return 2;
                    }
                }

            }

            // Reached when the special operation is not configured or the barcode tag already
            // reads "1".
            return 1;
        }

        /// <summary>
        /// 禁止工作校验
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="EngineID"></param>
        /// <returns></returns>
        public static bool NotAllowWorkVerify(string OpName,string EngineID)
        {
            bool notAllowWork;
            // MisDataFun decides whether this engine is barred from working at this station, and
            // the answer comes back through the out flag.
            MisDataFun.Get_NotAllowWork(EngineID, OpName, out notAllowWork);
            if (notAllowWork)
            {
                string err = "前序不合格 不进行工作：" + EngineID;
                MisDataFun.LogRecording_OP(OpName, "INFO", "MOM", err);
                MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, err, "返修放行");
                // Besides the notice, the station's NotAllowWork tag and the OpNotOkOnline error
                // type are written, and false tells the caller to stop.
                MesServerWork.MIS_BASE.Write_NotAllowWork(OpName, true);
                MesServerWork.MIS_BASE.Write_MesErrorType(OpName, OpError.OpNotOkOnline.ToInt32());

                return false;
            }
            return true;
        }

        /// <summary>
        /// PLC机型传递验证
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="EngineID"></param>
        /// <param name="EngineTypeID"></param>
        /// <returns></returns>
        public static bool EngineTypeVerify(string OpName, string EngineID, int EngineTypeID)
        {
            // Either condition alone fails the check; for example, EngineTypeID 0 with EngineID
            // "E1" still fails and writes the RGV_IdIsNull error type.
            if (EngineTypeID == 0 || EngineID == "")
            {
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID((int)tagType.KanbanErr, OpName, true);
                string str = "【" + OpName + "】PLC机型写入为空，EngineTypeID：" + EngineTypeID.ToString() + "，EngineID：" + EngineID;
                MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, str, "传递机型");
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", str);
                MesServerWork.MIS_BASE.Write_MesErrorType(OpName, OpError.RGV_IdIsNull.ToInt32());
                return false;
            }
            return true;
        }

        /// <summary>
        /// PLC机型传递验证
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="EngineID"></param>
        /// <param name="EngineTypeID"></param>
        /// <returns></returns>
        public static bool EngineTypeVerifyOnLine(string OpName, string EngineID, int EngineTypeID,string EngineID_MES,int EngineTypeID_MES)
        {
            // This is the same empty check as EngineTypeVerify, and it runs first, so an empty PLC
            // value reports RGV_IdIsNull even when it also differs from the MES values.
            if (EngineTypeID == 0 || EngineID == "")
            {
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID((int)tagType.KanbanErr, OpName, true);
                string str = "【" + OpName + "】PLC机型写入为空，EngineTypeID：" + EngineTypeID.ToString() + "，EngineID：" + EngineID;
                MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, str, "传递机型");
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", str);
                MesServerWork.MIS_BASE.Write_MesErrorType(OpName, OpError.RGV_IdIsNull.ToInt32());
                return false;
            }
            else if (EngineTypeID != EngineTypeID_MES|| EngineID != EngineID_MES)
            {
                // Both the type ID and the engine ID must equal their MES counterparts; PLC 5/"E1"
                // against MES 5/"E2" fails here and writes lineReadEngineTypeIdDisNo.
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID((int)tagType.KanbanErr, OpName, true);
                string str = "【" + OpName + "】PLC机型与MES机型不一致，EngineTypeID：" + EngineTypeID.ToString() + "，EngineID：" + EngineID+
                    "，EngineTypeID_MES："+EngineTypeID_MES.ToString()+"，EngineID_MES："+EngineID_MES;
                MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, str, "传递机型");
                MisDataFun.LogRecording_OP(OpName, "ERROR", "EngineTypeGetOver", str);
                MesServerWork.MIS_BASE.Write_MesErrorType(OpName, OpError.lineReadEngineTypeIdDisNo.ToInt32());

                return false;
            }
            return true;

        }

        /// <summary>
        /// Asks a stored procedure for the execution state of the named interface for this product
        /// and station, and returns true for any result other than 2.
        /// </summary>
        public static bool CheckMesApiIsOk(string OpName, string EngineID, string apiName)
        {
            string strSql = "MOM_接口_Moby_执行状态_查询";
            SqlParameter[] sqlParameter = new SqlParameter[] {
                new SqlParameter("@产品编号", EngineID),
                new SqlParameter("@工位号", OpName),
                new SqlParameter("@接口名称",apiName)
            };

            DataTable dt;
            DataLinkMesWork.DataAccess.ExecuteStoredProcedure(strSql, ref sqlParameter, out dt);
            if (dt.Rows.Count > 0)
            {
                //变量的结果
                int result = Convert.ToInt32(dt.Rows[0]["result"]);
                // Only a result of 2 blocks; 0, 1 or any other number passes, so result 1 returns
                // true.
                if (result != 2)
                    return true;
                string err = "产品" + EngineID + "未成功入站 请成功入站后再操作";
                MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, err, "扫码校验");
                MisDataFun.LogRecording_OP(OpName, "WARNING", "MOM", err);
                return false;
            }
            // An empty result set returns false without any notice or log, unlike the result-2
            // case.
            return false;
        }

        /// <summary>
        /// 返回发动机号 产品类型码 产品型号
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="BarCode"></param>
        public static bool WriteEngineDataByEngineID(string OpName, string BarCode)
        {
            // Looks up the product behind a barcode at this station and, when it is found, writes
            // the engine ID, type ID, model name and order number to the station's MES-side tags.
            string strSql = "生产计划_派工订单_执行列表_获取产品信息";
            SqlParameter[] sqlParameter = new SqlParameter[] {
                new SqlParameter("@工位号", OpName),
                new SqlParameter("@BarCode", BarCode)
            };

            DataTable dt;
            DataLinkMesWork.DataAccess.ExecuteStoredProcedure(strSql, ref sqlParameter, out dt);
            // If the procedure returns several rows, only the first is used.
            if (dt.Rows.Count > 0)
            {
                //变量的结果
                string EngineID = dt.Rows[0]["发动机号"].ToString();
                // The type-code column is converted to int for Write_EngineTypeID_MES; the other
                // three columns are written as text.
                int EngineTypeID = Convert.ToInt32(dt.Rows[0]["机型代码"]);
                string EngineName = dt.Rows[0]["产品型号"].ToString();
                string OrderForm = dt.Rows[0]["订单号"].ToString();
                MesServerWork.MIS_BASE.Write_EngineTypeID_MES(OpName, EngineTypeID);
                MesServerWork.MIS_BASE.Write_EngineID_MES(OpName,EngineID);
                MesServerWork.MIS_BASE.Write_EngineType_MES(OpName, EngineName);
                MesServerWork.MIS_BASE.Write_OrderForm_MES(OpName, OrderForm);

                // Both completion flags are written after the four values in the same call.
                MesServerWork.MIS_BASE.Write_MachineTime_ReadOver(OpName, true);
                MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(OpName, true);
                return true;
            }

            // With no matching row, no tags are written and the caller gets false, along with a
            // notice and a warning log.
            string err = "无 " + BarCode + " 对应产品 请确认产品编码是否正确";
            MesServerFunctions.SendMessageFun.AsyncSendMessage_Notice_Error(OpName, err, "扫码校验");
            MisDataFun.LogRecording_OP(OpName, "WARNING", "MOM", err);
            return false;
        }
    }
}
