// Part of the stand-ins in stubs/: the one NPOI 2.7.2 reader that the Aspose.Words, Aspose.Cells, Word and
// OLE DB stand-ins share. .docx, .xls and .xlsx; Word 97 .doc has no served reader, so it throws there.
using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XWPF.Extractor;
using NPOI.XWPF.UserModel;

namespace Stubs
{
    internal static class NpoiReader
    {
        /// <summary>.docx 的全部文本</summary>
        public static string WordText(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return new XWPFWordExtractor(new XWPFDocument(stream)).Text;
            }
        }

        /// <summary>.xls 或 .xlsx 工作簿</summary>
        public static IWorkbook Workbook(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return WorkbookFactory.Create(stream);
            }
        }

        /// <summary>最后一个有数据的列，空表为 -1</summary>
        public static int MaxColumn(ISheet sheet)
        {
            int max = -1;
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row != null && row.LastCellNum - 1 > max)
                {
                    max = row.LastCellNum - 1;
                }
            }
            return max;
        }

        /// <summary>各单元格按 Excel 显示的文本</summary>
        public static DataTable Table(ISheet sheet, int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            DataFormatter formatter = new DataFormatter();
            IFormulaEvaluator evaluator = sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator();
            DataTable table = new DataTable(sheet.SheetName);
            for (int c = 0; c < totalColumns; c++)
            {
                table.Columns.Add();
            }
            for (int r = firstRow; r < firstRow + totalRows; r++)
            {
                DataRow dr = table.NewRow();
                for (int c = 0; c < totalColumns; c++)
                {
                    dr[c] = formatter.FormatCellValue(sheet.GetRow(r)?.GetCell(firstColumn + c), evaluator);
                }
                table.Rows.Add(dr);
            }
            return table;
        }
    }
}
