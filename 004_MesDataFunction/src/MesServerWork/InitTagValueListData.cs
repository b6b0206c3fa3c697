/*
 * Builds two static lookup tables from the MES base-variable data returned by one stored
 * procedure. The constructor queries the procedure, fills MesReadTagKey_Hash from rows whose type
 * code is 19, mapping station number to TagID, then fills ItemValue_Hash, mapping each TagID to
 * its measurement label. Both tables are static, so every instance writes into the same shared
 * maps, and nothing clears them between constructions.
 */
using System;
using System.Collections;
using System.Data;

namespace MesServerWork
{
    /// <summary>
    /// 初始化 从数据库中，读取的数据，与变量表里的数据
    /// （以后再MES数据处理之前，应该先初始化，对应关系之后再处理）
    /// </summary>
    public   class InitTagValueListData
    {
        public InitTagValueListData()
        {
           DataTable dt =ReadMesServerData();
            // InitMesReadTagKey runs the stored procedure a second time instead of reusing dt.
            InitMesReadTagKey();
            initAllItemValue(dt);
        }

        /// <summary>
        /// 从服务器上读取各个计算条件等信息
        /// </summary>
        private DataTable ReadMesServerData()
        {
            System.Data.SqlClient.SqlParameter[] param = { new System.Data.SqlClient.SqlParameter("@工位号", "") };
            DataLinkMesWork1.DataAccess.ExecuteStoredProcedure("MES_基本变量_原始数据_根据工位号查询", ref param, out DataTable dt);
            return dt;
        }
        
        /// <summary>
        /// 写入 MES寄存器中程序记录卡的初始地址
        /// </summary>
        public static Hashtable MesReadTagKey_Hash = new Hashtable();
        private void InitMesReadTagKey()
        {
            // Keeps only rows with type code 19; if a station number appears more than once, the
            // last such row's TagID wins.
            DataTable dt = new DataView(ReadMesServerData(), "变量类型代码 = 19", "", DataViewRowState.CurrentRows).ToTable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (MesReadTagKey_Hash.ContainsKey(dt.Rows[i]["工位号"].ToString()))
                    MesReadTagKey_Hash[dt.Rows[i]["工位号"].ToString()] = dt.Rows[i]["TagID"].ToString();
                else
                    MesReadTagKey_Hash.Add(dt.Rows[i]["工位号"].ToString(), dt.Rows[i]["TagID"].ToString());
            }
        }


        /// <summary>
        /// 测量项目的初始化 把原数据库、和  变量表里的数据对应起来 以后再集成到一起
        /// </summary>
        public static Hashtable ItemValue_Hash = new Hashtable();

        private void initAllItemValue(DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                    // Keys are the raw TagID cell objects, so lookups must use the column's own
                    // type; an int key will not match its string form.
                    if (ItemValue_Hash.ContainsKey(dt.Rows[i]["TagID"]))
                    {
                        // Either branch stores the label the same way: 测量项目 "A" with 列位置 3 gives
                        // "A(3)", and with 列位置 0 gives just "A". A DBNull 列位置 makes
                        // Convert.ToInt32 throw.
                        if (Convert.ToInt32(dt.Rows[i]["列位置"]) != 0)
                        {
                            ItemValue_Hash[dt.Rows[i]["TagID"]] = dt.Rows[i]["测量项目"].ToString() + "(" + dt.Rows[i]["列位置"].ToString() + ")";

                        }
                        else
                        {
                            ItemValue_Hash[dt.Rows[i]["TagID"]] = dt.Rows[i]["测量项目"].ToString();

                        }
                    }
                    else
                    {
                        if (Convert.ToInt32(dt.Rows[i]["列位置"]) != 0)
                        {
                            ItemValue_Hash[dt.Rows[i]["TagID"]] = dt.Rows[i]["测量项目"].ToString() + "(" + dt.Rows[i]["列位置"].ToString() + ")";
                        }
                        else
                        {
                            ItemValue_Hash[dt.Rows[i]["TagID"]] = dt.Rows[i]["测量项目"].ToString();
                        }
                    }
            }
        }
    }
}
