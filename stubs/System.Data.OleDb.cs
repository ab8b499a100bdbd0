// Stand-in for the Jet 4.0 / ACE 12.0 OLE DB provider (a Windows component): the System.Data.OleDb members
// excelParse calls, reading the workbook named by Data Source through NPOI (Stubs.NpoiReader), HDR=NO.
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using Stubs;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection
    {
        private IWorkbook workbook;

        public string ConnectionString { get; set; } = "";

        public void Open()
        {
            workbook = OpenWorkbook(ConnectionString);
        }

        /// <summary>只有 Tables：每个工作表一行，第三列 TABLE_NAME 为“表名$”</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            // Schema and restrictions are ignored here, so sheets are always listed, unlike the
            // real provider, which applies both.
            DataTable table = new DataTable("Tables");
            table.Columns.Add("TABLE_CATALOG");
            table.Columns.Add("TABLE_SCHEMA");
            table.Columns.Add("TABLE_NAME");
            table.Columns.Add("TABLE_TYPE");
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                table.Rows.Add(null, null, workbook.GetSheetName(i) + "$", "TABLE");
            }
            return table;
        }

        public void Close()
        {
            workbook = null;
        }

        internal static IWorkbook OpenWorkbook(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string provider = builder.TryGetValue("Provider", out object value) ? value.ToString() : "";
            if (!provider.StartsWith("Microsoft.Jet.OLEDB.", StringComparison.OrdinalIgnoreCase) && !provider.StartsWith("Microsoft.ACE.OLEDB.", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");
            }
            return NpoiReader.Workbook(builder["Data Source"].ToString());
        }
    }

    public class OleDbDataAdapter
    {
        private readonly string selectCommandText;
        private readonly string selectConnectionString;

        public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
        {
            this.selectCommandText = selectCommandText;
            this.selectConnectionString = selectConnectionString;
        }

        /// <summary>select * from [表名$]：整张表，每行都是数据</summary>
        public int Fill(DataSet dataSet)
        {
            // Only a bare select * from [sheet$] is understood here, and HDR in the connection
            // string is ignored, so the first row stays data; the real provider runs general SQL
            // and by default reads the first row as column names.
            Match match = Regex.Match(selectCommandText, @"^\s*select\s+\*\s+from\s+\[(.+)\$\]\s*$", RegexOptions.IgnoreCase);
            ISheet sheet = match.Success ? OleDbConnection.OpenWorkbook(selectConnectionString).GetSheet(match.Groups[1].Value) : null;
            if (sheet == null)
            {
                throw new InvalidOperationException("Syntax error or unknown table in query: " + selectCommandText);
            }
            DataTable table = NpoiReader.Table(sheet, 0, 0, sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 1, NpoiReader.MaxColumn(sheet) + 1);
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }
}
