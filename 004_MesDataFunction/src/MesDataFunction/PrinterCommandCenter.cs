/*
 * Builds a label from the default print template and the label fields returned by the web service,
 * then records the label and requests printing over MQTT. Template text comes from Print_Sql and
 * field values from CallWebService. The three field values and the code go to PrintTo.PrintByMqtt.
 */
using System;

namespace MesDataFunction
{
    public class PrinterCommandCenter
    {
        /// <summary>
        /// Fills TEXT1..TEXT3 into the default template, but sends over MQTT only when all three
        /// are non-empty. Returns false on missing fields, otherwise whether the print was sent.
        /// </summary>
        public static bool PrintToPrinter(string opName, string code)
        {
            bool ret = false;
            string templateStr;
            // The success flag is ignored. With no default template, templateStr stays empty and
            // the replacements below act on an empty string.
            Print_Sql.Select_Print_Template_Def(out templateStr);

            string returnCode;
            string info;
            MisDataSaveDate.LabelContent labelContent;
            MisDataSaveDate.CallWebService.Call_getAllLabelContents(opName, code, out returnCode, out info, out labelContent);
            var labelFields = labelContent.LabelFields;
            string zplStr = Template_Make_Zpl(templateStr, code);
            string leftTop = "";
            string rightTop = "";
            string leftBottom = "";
            // If a field name repeats, the captured value takes the last occurrence, while the
            // template keeps the first, because the placeholder is gone after one Replace.
            for (int i = 0; i < labelFields.Count; i++)
            {
                if (labelFields[i].Field == "TEXT1")
                {
                    zplStr = zplStr.Replace("@LeftTop", labelFields[i].Value);
                    leftTop = labelFields[i].Value;
                }
                if (labelFields[i].Field == "TEXT2")
                {
                    zplStr = zplStr.Replace("@RightTop", labelFields[i].Value);
                    rightTop = labelFields[i].Value;


                }
                if (labelFields[i].Field == "TEXT3")
                {
                    zplStr = zplStr.Replace("@LeftBottom", labelFields[i].Value);
                    leftBottom = labelFields[i].Value;
                }
            }

            if (leftTop != "" && rightTop != "" && leftBottom != "")
            {
                // The record is written before publishing, so it exists even when PrintByMqtt
                // returns false.
                MisDataFunDll.MisDataFun.OpPrintBarCodeRecord_Add(opName, code, leftTop, rightTop, leftBottom);
                ret = PrintTo.PrintByMqtt(opName, leftTop, rightTop, leftBottom, code);
            }
            else
            {
                return false;
            }

            return ret;
        }

        public static string Template_Make_Zpl(string templateStr, string TowCode)
        {
            // Replaces every "@TowCode" occurrence; a template without it is returned unchanged.
            return templateStr.Replace("@TowCode", TowCode);
        }




    }
}
