/*
 * Turns one station's current production data into text for a web client. Most methods first call
 * MisDataFun.Moby_Select with the station name to get the product the station holds. They then
 * pass its engineTypeID, its engineType or its engineID to a second MisDataFun query. The results
 * come back as an '&'-joined field string, a Base64 image, or a Json.NET serialisation of a
 * DataTable. Each method wraps its work in one try, so any exception along the way gives whatever
 * text had been built so far, which is usually the starting empty string.
 */
using System;
using MisDataFunDll;
using DataLinkMesWork1;
using System.Data;
using Newtonsoft.Json;

namespace MesWebFun_base
{
    /// <summary>
    /// Static wrappers that return station data as text for the web layer. Every method returns an
    /// empty string on failure or on no rows; MobySelect and MaterialList log a failure for the
    /// station.
    /// </summary>
    public class MesWebFun_base
    {
        //-----------------------------------------LanBusFun--------------------------------------------------
        public static string MobySelect(string OpName)
        {
            string strReturn = "";
            try
            {
                string orderForm;
                int engineTypeID;
                string engineType;
                string engineID;
                string palletCode;
                int isRepairBarcode;
                string repairBarcode;
                string engineTypeString;

                // All nine out values must be declared even though callers use only a few. The
                // product lookup is repeated in each method rather than shared.
                MisDataFun.Moby_Select(OpName, out orderForm, out engineTypeID, out engineType, out engineID, out palletCode, out isRepairBarcode, out repairBarcode, out engineTypeString);

                // Fields are joined with '&' in a fixed order, and the caller splits on it by
                // position. engineTypeString is not included. A value that itself holds '&' shifts
                // every later field. For example, order "A", type code 2, type "T1", product "M",
                // pallet "", repair flag 0, repair code "0" gives "A&2&T1&M&&0&0".
                strReturn = orderForm + "&" + engineTypeID.ToString() + "&" + engineType + "&" + engineID + "&" + palletCode + "&" + isRepairBarcode.ToString() + "&" + repairBarcode; //工艺路径
            }
            catch (Exception ex)
            {
                // ex.Message is recorded under the station name with the level "ERROR" and the
                // method name "MobySelect".
                MisDataFun.LogRecording_OP(OpName, "ERROR", "MobySelect", ex.Message);
            }
            return strReturn;
        }
        public static string PictureShow(string OpName)
        {
            string strReturn = "";
            try
            {
                string orderForm;
                int engineTypeID;
                string engineType;
                string engineID;
                string palletCode;
                int isRepairBarcode;
                string repairBarcode;
                string engineTypeString;

                // Only engineTypeID from this lookup is used. It selects which image
                // GetImageFile returns.
                MisDataFun.Moby_Select(OpName, out orderForm, out engineTypeID, out engineType, out engineID, out palletCode, out isRepairBarcode, out repairBarcode, out engineTypeString);

                byte[] image = null;
                MisDataFun.GetImageFile(OpName, engineTypeID, out image);
                if(image == null)
                {
                    return strReturn;
                }
                else
                {
                    // The image bytes go out as one Base64 string, about four characters per three
                    // bytes, so 300 bytes become 400 characters.
                    strReturn = Convert.ToBase64String(image);
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }
        /// <summary>
        /// The material list depends on both the product type code and the type, so Moby_Select
        /// must run first.
        /// </summary>
        public static string MaterialList(string OpName)
        {
            string strReturn = "";
            try
            {
                string orderForm;
                int engineTypeID;
                string engineType;
                string engineID;
                string palletCode;
                int isRepairBarcode;
                string repairBarcode;
                string engineTypeString;

                MisDataFun.Moby_Select(OpName, out orderForm, out engineTypeID, out engineType, out engineID, out palletCode, out isRepairBarcode, out repairBarcode, out engineTypeString);
                
                DataTable dt;
                // A false result is only logged. dt is still checked below, so what is returned
                // depends on what the query left in dt.
                if (!MisDataFun.PartMaterialVerify_Select(OpName, engineTypeID, engineType, out dt))
                    MisDataFun.LogRecording_OP(OpName, "ERROR", "MaterialList", "电子看板_装配零件_临时表_查询 失败");

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Json.NET writes a DataTable as a JSON array with one object per row,
                        // keyed by column name, for example [{"A":1},{"A":2}].
                        strReturn = JsonConvert.SerializeObject(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                MisDataFun.LogRecording_OP(OpName, "ERROR", "MaterialList", ex.Message);
            }
            return strReturn;
        }
        /// <summary>
        /// Returns the process list for the station's current product type code as a JSON array of
        /// rows, or an empty string.
        /// </summary>
        public static string ProcessList(string OpName)
        {
            string strReturn = "";
            try
            {
                string orderForm;
                int engineTypeID;
                string engineType;
                string engineID;
                string palletCode;
                int isRepairBarcode;
                string repairBarcode;
                string engineTypeString;

                MisDataFun.Moby_Select(OpName, out orderForm, out engineTypeID, out engineType, out engineID, out palletCode, out isRepairBarcode, out repairBarcode, out engineTypeString);


                DataTable dt;
                // The return value of Process_Select is ignored. Only a non-null table with rows
                // produces output.
                MisDataFun.Process_Select(OpName, engineTypeID, out dt);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        strReturn = JsonConvert.SerializeObject(dt);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }

        /// <summary>
        /// Returns the shaft-position rows for the station's product type code as JSON, or an empty
        /// string.
        /// </summary>
        public static string ShaftPosition_Select(string OpName)
        {
            string strReturn = "";
            try
            {
                string orderForm;
                int engineTypeID;
                string engineType;
                string engineID;
                string palletCode;
                int isRepairBarcode;
                string repairBarcode;
                string engineTypeString;

                MisDataFun.Moby_Select(OpName, out orderForm, out engineTypeID, out engineType, out engineID, out palletCode, out isRepairBarcode, out repairBarcode, out engineTypeString);

                DataTable dt;
                // Only engineTypeID from the product lookup is passed on, so two products of the
                // same type code get the same rows.
                MisDataFun.ShaftPositionSelect(OpName, engineTypeID, out dt);

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        strReturn = JsonConvert.SerializeObject(dt);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }

        /// <summary>
        /// Here the quality query is keyed by the product's engineID, not by its type code.
        /// </summary>
        public static string Quality_Select(string OpName)
        {
            string strReturn = "";
            try
            {
                string orderForm;
                int engineTypeID;
                string engineType;
                string engineID;
                string palletCode;
                int isRepairBarcode;
                string repairBarcode;
                string engineTypeString;

                MisDataFun.Moby_Select(OpName, out orderForm, out engineTypeID, out engineType, out engineID, out palletCode, out isRepairBarcode, out repairBarcode, out engineTypeString);
                
                DataTable dt;
                // engineID is passed as returned by Moby_Select. The query's result is judged only
                // by whether dt has rows.
                MisDataFun.QualitySelect(OpName, engineID, out dt);

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        strReturn = JsonConvert.SerializeObject(dt);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }
        //检查当前工单是否已完成：待完成：1，    已完成：0
        private string OrderFormList_OrderComplete(string opName)
        {
            // The reply is built by string concatenation, with every number written as a JSON
            // string, for example {"isCompleted":"1","num_plan":"10","num_complete":"3"}. Any
            // exception leaves the empty string.
            string strReturn = "";
            try
            {
                int isCompleted;
                int n_plan;
                int n_complete;
                MisDataFun.Select_OrderFormList_OrderComplete(opName, out isCompleted, out n_plan, out n_complete);
                strReturn = "{\"isCompleted\":\"" + isCompleted.ToString() + "\",\"num_plan\":\"" + n_plan.ToString() + "\",\"num_complete\":\"" + n_complete.ToString() + "\"}";

            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }
        public static string OrderFormList(string opName)
        {
            string strReturn = "";
            try
            {
                DataTable ds = null;
                // Each order row gets four cells rewritten before the table is serialised: the
                // status mark, the over-plan code, the selection flag and the selection
                // permission.
                MisDataFun.OrderFormList_Select(opName, out ds);
                if (ds != null)
                {
                    if (ds.Rows.Count> 0)
                    {
                        int num_plan;
                        int num_complete;
                        int overPlan;
                        int selectFlag;
                        int selectAuthority;
                        string sts;
                        for (int i = 0; i < ds.Rows.Count; i++)
                        {
                            num_plan = 0;
                            num_complete = 0;
                            overPlan = 0;
                            selectFlag = 0;
                            selectAuthority = 0;
                            sts = "";
                            // An empty cell, including a database NULL whose ToString is empty,
                            // keeps the default 0. Any other text that Convert.ToInt32 cannot read
                            // throws, and the method returns the empty string.
                            if (ds.Rows[i]["计划数量"].ToString() != "")
                            {
                                num_plan = Convert.ToInt32(ds.Rows[i]["计划数量"]);
                            }
                            if (ds.Rows[i]["完成数量"].ToString() != "")
                            {
                                num_complete = Convert.ToInt32(ds.Rows[i]["完成数量"]);
                            }
                            if (ds.Rows[i]["选择标志"].ToString() != "")
                            {
                                selectFlag = Convert.ToInt32(ds.Rows[i]["选择标志"]);
                            }
                            if (ds.Rows[i]["订单选择权限"].ToString() != "")
                            {
                                selectAuthority = Convert.ToInt32(ds.Rows[i]["订单选择权限"]);
                            }
                            // Only a selection flag of exactly 1 puts the √ mark in 状态. Every
                            // other value leaves that cell empty.
                            if (selectFlag == 1)
                            {
                                sts = "√";
                            }
                            // overPlan 0 means under plan, 1 means done, 2 means over plan. For
                            // example, plan 10 with 10 done gives 1, and with 12 done gives 2.
                            // Both 0 planned and 0 done also give 1.
                            if (num_complete == num_plan)
                            {
                                overPlan = 1;
                            }
                            if (num_complete > num_plan)
                            {
                                overPlan = 2;
                            }

                            // Writing back requires the table to already hold the 状态 and 是否超标
                            // columns with types that accept these values. Otherwise the
                            // assignment throws and the method returns the empty string.
                            ds.Rows[i]["状态"] = sts;
                            ds.Rows[i]["是否超标"] = overPlan;
                            ds.Rows[i]["选择标志"] = selectFlag;
                            ds.Rows[i]["订单选择权限"] = selectAuthority;
                        }
                    }
                }
                // Serialisation runs even when ds is null or has no rows. A null table gives the
                // text null and an empty one gives [], so this method never returns the empty
                // string for a query that ran.
                strReturn = JsonConvert.SerializeObject(ds);

            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }
        public static string ShowWindowNotice(string opname)
        {
            string strReturn = "";
            try
            {
                DataTable ds = null;
                // The notice rows are queried by station name alone, with no product lookup first.
                MisDataFun.ShowWindowNotice(opname, out ds);
                if (ds != null)
                {
                    if (ds.Rows.Count > 0)
                    {
                        strReturn = JsonConvert.SerializeObject(ds);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }
        public static string ShowLEDNotice(string opname)
        {
            string strReturn = "";
            try
            {
                DataTable ds = null;
                // Only a table with at least one row is serialised; otherwise the empty string is
                // returned.
                MisDataFun.ShowLEDNotice(opname, out ds);
                if (ds != null)
                {
                    if (ds.Rows.Count > 0)
                    {
                        strReturn = JsonConvert.SerializeObject(ds);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }

        public static string MaterialCheckPosition(string OpName)
        {
            string strReturn = "";
            try
            {

                DataTable dt;
                // Positions are queried by station name alone, so no Moby_Select call is needed
                // here.
                MisDataFun.MaterialCheckSelect(OpName, out dt);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        strReturn = JsonConvert.SerializeObject(dt);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }
    }
}
