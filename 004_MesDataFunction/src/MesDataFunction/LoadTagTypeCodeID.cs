/*
 * Rebuilds the process-wide tag-type lookups held in static MIS_BASE fields from a table of rows,
 * read either from an Excel sheet or from a DataTable the caller already has. Both Load overloads
 * do the same work. They replace six NameValueCollections with empty ones, fill them row by row,
 * then copy three of them into the MIS_BASE.HashtableList snapshot fields. Each call discards
 * earlier contents rather than merging with them. The snapshots must be built after the row loop,
 * because they copy whatever the live collections hold at that moment.
 */
using MesServerWork;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;

namespace MesDataFunction
{
    public class LoadTagTypeCodeID
    {

        /// <summary>
        /// Reads the Chinese-named sheet from the workbook at path. Each row must have the
        /// TagTypeDataType, TagName, TagTypeChange, WebTagTypeChange and MesTagTypeChange columns
        /// and the Chinese-named code column, or the DataRow indexer throws.
        /// </summary>
        public static void Load(string path)
        {
            // New instances are assigned before any row is read. Code that reads these fields
            // during the load therefore sees partly filled collections, and an exception mid-load
            // leaves them partly filled.
            MIS_BASE.hashtable_TagType = new NameValueCollection();
            MIS_BASE.hashtable_TagTypeTagName = new NameValueCollection();
            MIS_BASE.hashtable_TagTypeChange = new NameValueCollection();
            MIS_BASE.hashtable_MesTagTypeChange = new NameValueCollection();
            MIS_BASE.hashtable_WebTagTypeChange = new NameValueCollection();
            MIS_BASE.hashtable_TagTypeDataType = new NameValueCollection();


            DataTable dt = NPOITest.ExeclHelper.ExcelToDataTable(path, "变量类型代码", true);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // ToString turns DBNull cells into empty strings, so a blank cell yields an empty
                // key or value rather than an exception.
                string TagTypeDataType = dt.Rows[i]["TagTypeDataType"].ToString();
                string TagName = dt.Rows[i]["TagName"].ToString();
                string TagTypeCode = dt.Rows[i]["变量类型代码"].ToString();
                string TagTypeChange = dt.Rows[i]["TagTypeChange"].ToString();
                string WebTagTypeChange = dt.Rows[i]["WebTagTypeChange"].ToString();
                string MesTagTypeChange = dt.Rows[i]["MesTagTypeChange"].ToString();

                // The Contains guard keeps the first row for a repeated key; without it
                // NameValueCollection.Add would append and later return comma-joined values.
                // Example: rows (TagName A, code 1) then (A, 2) leave TagType with A→1, while
                // TagTypeTagName gets both 1→A and 2→A.
                if (!MIS_BASE.hashtable_TagType.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_TagType.Add(TagName, TagTypeCode);

                // The reverse map is keyed by code on its own, so it can hold codes whose name was
                // already taken by an earlier row.
                if (!MIS_BASE.hashtable_TagTypeTagName.AllKeys.Contains(TagTypeCode))
                    MIS_BASE.hashtable_TagTypeTagName.Add(TagTypeCode, TagName);

                if (!MIS_BASE.hashtable_TagTypeChange.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_TagTypeChange.Add(TagName, TagTypeChange);

                if (!MIS_BASE.hashtable_MesTagTypeChange.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_MesTagTypeChange.Add(TagName, MesTagTypeChange);

                if (!MIS_BASE.hashtable_WebTagTypeChange.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_WebTagTypeChange.Add(TagName, WebTagTypeChange);

                if (!MIS_BASE.hashtable_TagTypeDataType.AllKeys.Contains(TagTypeCode))
                    MIS_BASE.hashtable_TagTypeDataType.Add(TagTypeCode, TagTypeDataType);
            }

            // The snapshots are separate collections: the reverse map goes into a Hashtable and
            // the other two into NameValueCollections, so later edits to the live maps do not
            // reach them.
            MIS_BASE.HashtableList.hashtable_TagTypeTagName_Temp = new Hashtable();
            foreach (string str in MIS_BASE.hashtable_TagTypeTagName.Keys)
            {
                // Keys are already unique because of the guards in the loop, so Hashtable.Add
                // meets no duplicate key here.
                MIS_BASE.HashtableList.hashtable_TagTypeTagName_Temp.Add(str, MIS_BASE.hashtable_TagTypeTagName[str]);
            }

            MIS_BASE.HashtableList.hashtable_TagTypeDataType_Temp = new NameValueCollection();
            foreach (string str in MIS_BASE.hashtable_TagTypeDataType.Keys)
            {
                MIS_BASE.HashtableList.hashtable_TagTypeDataType_Temp.Add(str, MIS_BASE.hashtable_TagTypeDataType[str]);
            }

            MIS_BASE.HashtableList.hashtable_TagType_Temp = new NameValueCollection();
            foreach (string str in MIS_BASE.hashtable_TagType.Keys)
            {
                MIS_BASE.HashtableList.hashtable_TagType_Temp.Add(str, MIS_BASE.hashtable_TagType[str]);
            }
        }

        /// <summary>
        /// Does the same rebuild as the path overload, for a DataTable with the same column names.
        /// An empty table leaves every lookup and snapshot empty.
        /// </summary>
        public static void Load(DataTable dt)
        {
            MIS_BASE.hashtable_TagType =new NameValueCollection();
            MIS_BASE.hashtable_TagTypeTagName = new NameValueCollection();
            MIS_BASE.hashtable_TagTypeChange = new NameValueCollection();
            MIS_BASE.hashtable_MesTagTypeChange = new NameValueCollection();
            MIS_BASE.hashtable_WebTagTypeChange = new NameValueCollection();
            MIS_BASE.hashtable_TagTypeDataType = new NameValueCollection();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string TagTypeDataType = dt.Rows[i]["TagTypeDataType"].ToString();
                string TagName = dt.Rows[i]["TagName"].ToString();
                string TagTypeCode = dt.Rows[i]["变量类型代码"].ToString();
                string TagTypeChange = dt.Rows[i]["TagTypeChange"].ToString();
                string WebTagTypeChange = dt.Rows[i]["WebTagTypeChange"].ToString();
                string MesTagTypeChange = dt.Rows[i]["MesTagTypeChange"].ToString();

                if (!MIS_BASE.hashtable_TagType.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_TagType.Add(TagName, TagTypeCode);
                if (!MIS_BASE.hashtable_TagTypeTagName.AllKeys.Contains(TagTypeCode))
                    MIS_BASE.hashtable_TagTypeTagName.Add(TagTypeCode, TagName);
                if (!MIS_BASE.hashtable_TagTypeChange.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_TagTypeChange.Add(TagName, TagTypeChange);
                if (!MIS_BASE.hashtable_MesTagTypeChange.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_MesTagTypeChange.Add(TagName, MesTagTypeChange);
                if (!MIS_BASE.hashtable_WebTagTypeChange.AllKeys.Contains(TagName))
                    MIS_BASE.hashtable_WebTagTypeChange.Add(TagName, WebTagTypeChange);
                if (!MIS_BASE.hashtable_TagTypeDataType.AllKeys.Contains(TagTypeCode))
                    MIS_BASE.hashtable_TagTypeDataType.Add(TagTypeCode, TagTypeDataType);
            }

            MIS_BASE.HashtableList.hashtable_TagTypeTagName_Temp = new Hashtable();
            foreach (string str in MIS_BASE.hashtable_TagTypeTagName.Keys)
            {
                MIS_BASE.HashtableList.hashtable_TagTypeTagName_Temp.Add(str, MIS_BASE.hashtable_TagTypeTagName[str]);
            }

            MIS_BASE.HashtableList.hashtable_TagTypeDataType_Temp = new NameValueCollection();
            foreach (string str in MIS_BASE.hashtable_TagTypeDataType.Keys)
            {
                MIS_BASE.HashtableList.hashtable_TagTypeDataType_Temp.Add(str, MIS_BASE.hashtable_TagTypeDataType[str]);
            }

            MIS_BASE.HashtableList.hashtable_TagType_Temp = new NameValueCollection();
            foreach (string str in MIS_BASE.hashtable_TagType.Keys)
            {
                MIS_BASE.HashtableList.hashtable_TagType_Temp.Add(str, MIS_BASE.hashtable_TagType[str]);
            }
        }

    }
}
