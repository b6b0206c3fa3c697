/*
 * Reads print templates from the OL_Repair_Print_Template table through SQLCommon.ExecuteDataTable
 * on PP.ConnectionString_MES. Each method returns that call's success flag and drops its error
 * message.
 */
using System;
using System.Data;

namespace MesDataFunction
{
    public class Print_Sql
    {
        public static bool Select_Print_Template(out DataTable dt_Print_Template)
        {
            bool ret = false;
            // Rows come oldest UpdateTime first; the template content column is not selected here.
            string str = $@"
SELECT [IDG],[TemplateName],[DefSelect],[UpdateTime] FROM [OL_Repair_Print_Template]
ORDER BY [UpdateTime]
";
            ret = DataLinkMesWork.SQLCommon.ExecuteDataTable(str, PP.ConnectionString_MES, out DataTable dt, out string errorMessage);
            dt_Print_Template = dt;
            return ret;
        }

        public static bool Select_Print_TemplateStr(string IDG, out string templateStr)
        {
            templateStr = "";
            bool ret = false;
            // Doubling single quotes keeps the id inside the SQL string literal, and a null id is
            // searched as an empty string.
            string safeIDG = (IDG ?? "").Replace("'", "''");
            string str = $@" DECLARE @IDG nvarchar(50) = '{safeIDG}'
SELECT [TemplateContent] FROM [OL_Repair_Print_Template]
WHERE [IDG] = @IDG
";
            ret = DataLinkMesWork.SQLCommon.ExecuteDataTable(str, PP.ConnectionString_MES, out DataTable dt, out string errorMessage);
            // With no matching row, templateStr stays empty while the return value still reports
            // the query's success.
            if (dt.Rows.Count > 0)
            {
                templateStr = dt.Rows[0]["TemplateContent"].ToString();
            }
            return ret;
        }

        public static bool Select_Print_Template_Def(out string templateStr)
        {
            templateStr = "";
            bool ret = false;
            // DefSelect is compared with the text 'True'. TOP 1 without ORDER BY returns an
            // unspecified row when several rows are marked default.
            string str = $@"
SELECT top 1 [TemplateContent] FROM [OL_Repair_Print_Template]
WHERE [DefSelect]= 'True'
";
            ret = DataLinkMesWork.SQLCommon.ExecuteDataTable(str, PP.ConnectionString_MES, out DataTable dt, out string errorMessage);
            if (dt.Rows.Count > 0)
            {
                templateStr = dt.Rows[0]["TemplateContent"].ToString();
            }
            return ret;
        }
    }
}
