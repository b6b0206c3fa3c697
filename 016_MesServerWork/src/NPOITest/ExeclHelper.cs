using System.Data;
using System.Globalization;
using System.IO;
using NPOI.SS.UserModel;

namespace NPOITest
{
    /// <summary>
    /// Reads a worksheet (.xls or .xlsx) into a DataTable of strings.
    /// </summary>
    public class ExeclHelper
    {
        /// <summary>
        /// The sheet named sheetName, or the first sheet when there is none of that name. With
        /// isFirstRowColumn the first row gives the column names (a blank or repeated name becomes
        /// ColumnN); otherwise the columns are Column1… and every row is data. Each cell is the text
        /// Excel shows (formulas evaluated); blank rows are skipped.
        /// </summary>
        public static DataTable ExcelToDataTable(string fileName, string sheetName, bool isFirstRowColumn)
        {
            DataTable data = new DataTable();
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                IWorkbook workbook = WorkbookFactory.Create(fs);
                ISheet sheet = (string.IsNullOrEmpty(sheetName) ? null : workbook.GetSheet(sheetName)) ?? workbook.GetSheetAt(0);
                IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
                DataFormatter formatter = new DataFormatter(CultureInfo.InvariantCulture);

                int firstRow = sheet.FirstRowNum;
                int columnCount = 0;
                for (int i = firstRow; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row != null && row.LastCellNum > columnCount) columnCount = row.LastCellNum;
                }
                IRow header = isFirstRowColumn ? sheet.GetRow(firstRow) : null;
                for (int c = 0; c < columnCount; c++)
                {
                    string name = header == null ? "" : CellText(header.GetCell(c), formatter, evaluator).Trim();
                    if (name == "" || data.Columns.Contains(name)) name = "Column" + (c + 1);
                    data.Columns.Add(name, typeof(string));
                }

                for (int i = isFirstRowColumn ? firstRow + 1 : firstRow; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null) continue;
                    DataRow dataRow = data.NewRow();
                    bool blank = true;
                    for (int c = 0; c < columnCount; c++)
                    {
                        string text = CellText(row.GetCell(c), formatter, evaluator);
                        dataRow[c] = text;
                        if (text.Trim() != "") blank = false;
                    }
                    if (!blank) data.Rows.Add(dataRow);
                }
            }
            return data;
        }

        private static string CellText(ICell cell, DataFormatter formatter, IFormulaEvaluator evaluator)
        {
            return cell == null ? "" : formatter.FormatCellValue(cell, evaluator);
        }
    }
}
