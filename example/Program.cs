// 示例：为一个 DataTable 与 docs 文件夹建立索引，再从两个索引中查找命令行给出的关键词
using System;
using System.Data;
using System.IO;
using DalroBex;

// With no command-line argument the keyword falls back to 搜索, which appears in the content of both
// rows added below.
string keyword = args.Length > 0 ? args[0] : "搜索";
string root = Path.Combine(Path.GetTempPath(), "DalroBex.Example");
string[] fields = { "id", "title", "content" };
string[] stores = { "yes", "yes", "yes" };
// stores and indexes line up by position with fields, so id is the only field marked un_tokenized.
string[] indexes = { "un_tokenized", "tokenized", "tokenized" };

LuceneDotNet lucene = new LuceneDotNet(Path.Combine(root, "table"), Path.Combine(root, "files"));

DataTable table = new DataTable();
foreach (string field in fields)
{
    // Columns are named after fields, in the same order, so the rows added below fill id, title
    // and content.
    table.Columns.Add(field);
}
table.Rows.Add("row-1", "Lucene.Net", "全文搜索引擎 for .NET");
table.Rows.Add("row-2", "DalroBex", "搜索数据表的行与文件夹中的文件");

lucene.CreateIndex(table, fields, stores, indexes);
lucene.CreateIndexFolder2(Path.Combine(AppContext.BaseDirectory, "docs"), fields, stores, indexes, "title", "content", "id");

foreach (DataRow row in lucene.SearchMultiIndex(keyword, new[] { "title", "content" }, fields, new[] { "content" }, "id").Rows)
{
    Console.WriteLine(row["id"] + " | " + row["title"] + " | " + row["content"]);
}
