namespace MesServerWork
{
    using System;
    using System.Collections;
    using System.Data;

    /// <summary>
    /// Loads static lookup tables at construction: the MesRead TagID per station and a display name
    /// per TagID.
    /// </summary>
    public class InitTagValueListData
    {
        public static Hashtable MesReadTagKey_Hash = new Hashtable();
        public static Hashtable ItemValue_Hash = new Hashtable();

        /// <summary>
        /// The lookup tables are static, so each new instance overwrites entries with the same keys
        /// instead of starting empty.
        /// </summary>
        public InitTagValueListData()
        {
            DataTable dataTable = this.ReadMesServerData();
            this.InitMesReadTagKey();
            this.initAllItemValue(dataTable);
        }

        /// <summary>
        /// Keeps one TagID per station. A station listed twice keeps the value from its last row.
        /// </summary>
        private void InitMesReadTagKey()
        {
            DataTable table = null;
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (MesReadTagKey_Hash.ContainsKey(table.Rows[i]["工位号"].ToString()))
                {
                    MesReadTagKey_Hash[table.Rows[i]["工位号"].ToString()] = table.Rows[i]["TagID"].ToString();
                }
                else
                {
                    MesReadTagKey_Hash.Add(table.Rows[i]["工位号"].ToString(), table.Rows[i]["TagID"].ToString());
                }
            }
        }

        /// <summary>
        /// The name is the measurement item, with the column position in brackets when it is
        /// nonzero. For example, item "Bore" at column 3 becomes "Bore(3)", and at column 0 stays
        /// "Bore".
        /// </summary>
        private void initAllItemValue(DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (ItemValue_Hash.ContainsKey(dt.Rows[i]["TagID"]))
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
                else if (Convert.ToInt32(dt.Rows[i]["列位置"]) != 0)
                {
                    ItemValue_Hash[dt.Rows[i]["TagID"]] = dt.Rows[i]["测量项目"].ToString() + "(" + dt.Rows[i]["列位置"].ToString() + ")";
                }
                else
                {
                    ItemValue_Hash[dt.Rows[i]["TagID"]] = dt.Rows[i]["测量项目"].ToString();
                }
            }
        }

        private DataTable ReadMesServerData()
        {
            return null;
        }
    }
}
