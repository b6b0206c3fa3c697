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
            Print_Sql.Select_Print_Template_Def(out templateStr);

            string returnCode;
            string info;
            MisDataSaveDate.LabelContent labelContent;
            MisDataSaveDate.CallWebService.Call_getAllLabelContents(opName, code, out returnCode, out info, out labelContent);
            var labelFields = labelContent.LabelFields;
            // @TowCode is replaced first, so a field value containing that marker is left as
            // literal text.
            string zplStr = Template_Make_Zpl(templateStr, code);
            string p1 = "";
            string p2 = "";
            string p3 = "";
            for (int i = 0; i < labelFields.Count; i++)
            {
                if (labelFields[i].Field == "TEXT1")
                {
                    zplStr = zplStr.Replace("@LeftTop", labelFields[i].Value);
                    p1 = labelFields[i].Value;
                }
                if (labelFields[i].Field == "TEXT2")
                {
                    zplStr = zplStr.Replace("@RightTop", labelFields[i].Value);
                    p2 = labelFields[i].Value;


                }
                if (labelFields[i].Field == "TEXT3")
                {
                    zplStr = zplStr.Replace("@LeftBottom", labelFields[i].Value);
                    p3 = labelFields[i].Value;
                }
            }

            // The record is stored before publishing, so a failed publish still leaves a print
            // record.
            if (p1 != "" && p2 != "" && p3 != "")
            {
                MisDataFunDll.MisDataFun.OpPrintBarCodeRecord_Add(opName, code, p1, p2, p3);
                ret = PrintTo.PrintByMqtt(opName, p1, p2, p3, code);
            }
            else
            {
                return false;
            }

            return ret;
        }

        public static string Template_Make_Zpl(string templateStr, string TowCode)
        {
            return templateStr.Replace("@TowCode", TowCode);
        }




    }
}
