/*
 * Runs LuceneDotNet end to end inside a temporary folder that is new for each test: a test builds
 * rows or files, indexes them, then searches and checks the ids that come back. The constructor
 * creates the folder and points the two LuceneDotNet indexes at its table and files subfolders.
 * Dispose deletes the whole tree, and xUnit makes a new instance for every test, so each test
 * starts with no index. Rows packs id, title and content triples into a DataTable, and Ids reads
 * the id column back in result order, which is how the tests check sort order.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DalroBex;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Xunit;

public class LuceneDotNetTests : IDisposable
{
    /// <summary>
    /// Fields, Stores and Indexes are parallel: entry i of each describes field i. The id field is
    /// stored but not tokenized, so it is matched as one whole term when rows are deleted by key;
    /// title and content are tokenized.
    /// </summary>
    private static readonly string[] Fields = { "id", "title", "content" };
    private static readonly string[] Stores = { "yes", "yes", "yes" };
    private static readonly string[] Indexes = { "un_tokenized", "tokenized", "tokenized" };

    /// <summary>
    /// The Guid in "N" form is 32 hex digits with no dashes, so test runs never share a folder.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "DalroBex.Tests", Guid.NewGuid().ToString("N"));
    private readonly LuceneDotNet lucene;

    public LuceneDotNetTests()
    {
        Directory.CreateDirectory(root);
        lucene = new LuceneDotNet(Path.Combine(root, "table"), Path.Combine(root, "files"));
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    // id, title, content for each row
    private static DataTable Rows(params string[] values)
    {
        DataTable table = new DataTable();
        foreach (string field in Fields)
        {
            table.Columns.Add(field);
        }
        for (int i = 0; i < values.Length; i += 3)
        {
            table.Rows.Add(values[i], values[i + 1], values[i + 2]);
        }
        return table;
    }

    /// <summary>
    /// Searches title and content, returns all three fields, highlights content and sorts by id.
    /// The tests show a descending string order, so ids 9, 2 and 10 come back as "9", "2", "10".
    /// </summary>
    private DataTable Search(string keyword)
    {
        return lucene.SearchIndex(keyword, new[] { "title", "content" }, Fields, new[] { "content" }, "id");
    }

    private DataTable SearchBoth(string keyword)
    {
        return lucene.SearchMultiIndex(keyword, new[] { "title", "content" }, Fields, new[] { "content" }, "id");
    }

    private static string[] Ids(DataTable table)
    {
        return table.Rows.Cast<DataRow>().Select(r => r["id"].ToString()).ToArray();
    }

    /// <summary>
    /// The full path returned is also the id that the file index stores, which is why the folder
    /// tests compare Ids against these paths.
    /// </summary>
    private string File(string name, string text)
    {
        string path = Path.Combine(root, "docs", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Indexes the docs folder synchronously, with the file name as title, the text as content and
    /// the path as id. The tests show it returns 1 on success and -2 when a file there cannot be
    /// opened.
    /// </summary>
    private int IndexFolder()
    {
        return lucene.CreateIndexFolder2(Path.Combine(root, "docs"), Fields, Stores, Indexes, "title", "content", "id");
    }

    // files below root that this process holds open
    private string[] OpenFiles()
    {
        return new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Select(f => f.LinkTarget).Where(t => t != null && t.StartsWith(root)).ToArray();
    }

    /// <summary>
    /// Row 0 holds "alpha" and the number 42, and row 1 holds only "bravo". The parser test expects
    /// exactly " alpha 42 bravo " from this sheet.
    /// </summary>
    private static void Save(IWorkbook workbook, string path)
    {
        ISheet sheet = workbook.CreateSheet("data");
        sheet.CreateRow(0).CreateCell(0).SetCellValue("alpha");
        sheet.GetRow(0).CreateCell(1).SetCellValue(42);
        sheet.CreateRow(1).CreateCell(0).SetCellValue("bravo");
        using (FileStream stream = System.IO.File.Create(path))
        {
            workbook.Write(stream);
        }
    }

    private static void SaveDocx(string path, string text)
    {
        XWPFDocument doc = new XWPFDocument();
        doc.CreateParagraph().CreateRun().SetText(text);
        using (FileStream stream = System.IO.File.Create(path))
        {
            doc.Write(stream);
        }
    }

    [Fact]
    public void CreateIndex_SecondRunLeavesEachRowOnce()
    {
        DataTable table = Rows("1", "苹果", "红色的水果", "2", "香蕉", "黄色的水果");

        // Indexing the same two rows again must replace them, not add copies, so the search finds
        // "2", "1" rather than four hits.
        Assert.Equal(1, lucene.CreateIndex(table, Fields, Stores, Indexes));
        DataTable noContent = Rows("3", "梨", "水果");
        noContent.Columns.Remove("content");
        // A table without the content column is rejected with -2, and row 3 never reaches the
        // index.
        Assert.Equal(-2, lucene.CreateIndex(noContent, Fields, Stores, Indexes));
        Assert.Equal(1, lucene.CreateIndex(table, Fields, Stores, Indexes));

        Assert.Equal(new[] { "2", "1" }, Ids(Search("水果")));
    }

    [Fact]
    public void CreateIndex_StoresAndIndexesEachFieldAsItsTypesSay()
    {
        // Title is stored (compress) but not indexed, and content is indexed under the unknown
        // type "other" but not stored. Finding "水果" inside "红色的水果" shows that "other" was
        // tokenized; the empty title search shows that "no" was not indexed.
        lucene.CreateIndex(Rows("1", "苹果", "红色的水果"), Fields, new[] { "yes", "compress", "no" }, new[] { "un_tokenized", "no", "other" });

        DataTable found = lucene.SearchIndex("水果", new[] { "content" }, new[] { "id", "title" }, new string[0], "id");
        Assert.Equal("苹果", Assert.Single(found.Rows.Cast<DataRow>())["title"]);
        Assert.Empty(lucene.SearchIndex("苹果", new[] { "title" }, new[] { "id" }, new string[0], "id").Rows);
    }

    [Fact]
    public void SearchIndex_HighlightsStripsTagsShortensAndSortsDescending()
    {
        // Row 8 holds "索搜", the same two characters reversed. Because the analyzer splits text
        // into single characters and the query parser turns them into a phrase, row 8 must not
        // match.
        lucene.CreateIndex(Rows("2", "一", "<b>全文搜索</b>引擎", "10", "二", "搜索" + new string('长', 300), "9", "三", "搜索", "8", "四", "索搜"), Fields, Stores, Indexes);

        DataTable found = Search("搜索");
        // No index file may stay open after the search returns.
        Assert.Empty(OpenFiles());

        Assert.Equal(new[] { "9", "2", "10" }, Ids(found));
        // The <b> tags are stripped before highlighting, and each character gets its own span
        // because every character is a separate token.
        Assert.Equal("全文<span style='color:red;'>搜</span><span style='color:red;'>索</span>引擎", found.Rows[1]["content"]);
        // Row 10's content is 302 characters long, so it is cut down to one fragment that starts
        // at the match and ends with "...".
        string shortened = found.Rows[2]["content"].ToString();
        Assert.StartsWith("<span style='color:red;'>搜</span>", shortened);
        Assert.EndsWith("...", shortened);
        Assert.True(shortened.Length < 300);
    }

    [Fact]
    public void SearchIndex_EmptyOrUnparsableKeywordOrNoIndexGivesEmptyTable()
    {
        // Before any index exists, the result is empty but still has the requested columns.
        Assert.Empty(Search("水果").Rows);
        Assert.Equal(Fields, Search("水果").Columns.Cast<DataColumn>().Select(c => c.ColumnName));

        lucene.CreateIndex(Rows("1", "苹果", "水果"), Fields, Stores, Indexes);
        // An empty keyword and the unparsable "title:(" both give an empty table instead of
        // throwing.
        Assert.Empty(Search("").Rows);
        Assert.Empty(Search("title:(").Rows);
    }

    [Fact]
    public void DelIndex_AndAllDelIndex_RemoveTheRows()
    {
        lucene.CreateIndex(Rows("1", "a", "水果", "2", "b", "水果", "3", "c", "水果"), Fields, Stores, Indexes);

        lucene.DelIndex("id", "1");
        Assert.Equal(new[] { "3", "2" }, Ids(Search("水果")));

        // Only the id column of these rows matters: every id listed is deleted, and true is
        // returned.
        Assert.True(lucene.AllDelIndex(Rows("2", "", "", "3", "", ""), "id"));
        Assert.Empty(Search("水果").Rows);
    }

    [Fact]
    public void UpdateIndex_ReplacesEachRowsDocument()
    {
        lucene.CreateIndex(Rows("1", "a", "水果 苹果", "2", "b", "水果 香蕉"), Fields, Stores, Indexes);
        DataTable noContent = Rows("1", "a", "水果 西瓜");
        noContent.Columns.Remove("content");
        // A table without the content column makes UpdateIndex return false.
        Assert.False(lucene.UpdateIndex(noContent, Fields, Stores, Indexes, "id"));

        Assert.True(lucene.UpdateIndex(Rows("1", "a", "水果 西瓜"), Fields, Stores, Indexes, "id"));

        Assert.Empty(Search("苹果").Rows);
        Assert.Equal(new[] { "1" }, Ids(Search("西瓜")));
        Assert.Equal(new[] { "2", "1" }, Ids(Search("水果")));
    }

    [Fact]
    public void CreateIndexFolder2_IndexesEveryKindOfFileOnce()
    {
        string txt = File("a.txt", "xray text");
        string htm = File("sub/b.htm", "<p>yankee page</p>");
        string docx = Path.Combine(root, "docs", "sub", "c.docx");
        SaveDocx(docx, "charlie word");
        string xlsx = Path.Combine(root, "docs", "d.xlsx");
        Save(new XSSFWorkbook(), xlsx);
        File("e.pdf", "echo");

        // The FileShare.None lock makes a.txt unreadable during this call, so the run reports -2.
        // The two later runs return 1 and must still leave each file indexed only once.
        using (System.IO.File.Open(txt, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.Equal(-2, IndexFolder());
        }
        Assert.Equal(1, IndexFolder());
        Assert.Equal(1, IndexFolder());

        Assert.Equal(new[] { txt }, Ids(SearchBoth("xray")));
        Assert.Equal(new[] { htm }, Ids(SearchBoth("yankee")));
        Assert.Equal(new[] { docx }, Ids(SearchBoth("charlie")));
        Assert.Equal(new[] { xlsx }, Ids(SearchBoth("bravo")));
        // The htm file's title is its bare file name, without the folder.
        Assert.Equal("b.htm", SearchBoth("yankee").Rows[0]["title"]);
        // The .pdf file has no reader, so its text is never indexed.
        Assert.Empty(SearchBoth("echo").Rows);
    }

    [Fact]
    public void CreateIndexFolder_IndexesInTheBackground()
    {
        File("a.txt", "alpha");
        File("sub/b.txt", "bravo");

        // Returns 1 at once and indexes in the background. The loop polls every 100 ms for up to
        // 30 s until both files can be found, since "alpha bravo" matches either term.
        Assert.Equal(1, lucene.CreateIndexFolder(Path.Combine(root, "docs"), Fields, Stores, Indexes, "title", "content", "id"));

        Stopwatch watch = Stopwatch.StartNew();
        while (SearchBoth("alpha bravo").Rows.Count < 2 && watch.Elapsed < TimeSpan.FromSeconds(30))
        {
            Thread.Sleep(100);
        }
        Assert.Equal(2, SearchBoth("alpha bravo").Rows.Count);
        // Once the background run is done, a second call on the same folder gives -1 rather than
        // 1.
        Assert.Equal(-1, lucene.CreateIndexFolder(Path.Combine(root, "docs"), Fields, Stores, Indexes, "title", "content", "id"));
    }

    [Fact]
    public void DelIndexFile_RemovesTheFilesDocument()
    {
        string a = File("a.txt", "alpha");
        File("b.txt", "alpha");
        IndexFolder();

        // The file is deleted by its full path, which is its id.
        lucene.DelIndexFile(new FileInfo(a), "id");

        Assert.Equal(new[] { Path.Combine(root, "docs", "b.txt") }, Ids(SearchBoth("alpha")));
    }

    [Fact]
    public void UpdateIndexFile_ReadsASupportedFileAgain()
    {
        string a = File("a.txt", "alpha");
        IndexFolder();
        System.IO.File.WriteAllText(a, "zulu");

        Assert.True(lucene.UpdateIndexFile(new FileInfo(a), Fields, Stores, Indexes, "id", "title", "content", "id"));
        Assert.Empty(SearchBoth("alpha").Rows);
        Assert.Equal(new[] { a }, Ids(SearchBoth("zulu")));

        // An unsupported .pdf file gives false.
        Assert.False(lucene.UpdateIndexFile(new FileInfo(File("b.pdf", "zulu")), Fields, Stores, Indexes, "id", "title", "content", "id"));
    }

    [Fact]
    public void SearchMultiIndex_FindsRowsAndFilesFromEitherIndex()
    {
        Assert.Empty(SearchBoth("alpha").Rows);

        string a = File("a.txt", "alpha");
        IndexFolder();
        Assert.Equal(new[] { a }, Ids(SearchBoth("alpha")));

        lucene.CreateIndex(Rows("row", "alpha", "table"), Fields, Stores, Indexes);
        // "row" sorts before the temp path because ids sort in descending string order, and 'r'
        // comes after '/'.
        Assert.Equal(new[] { "row", a }, Ids(SearchBoth("alpha")));
        Assert.Empty(OpenFiles());
    }

    [Fact]
    public void Parsers_ReadWordAndExcelFiles()
    {
        string xlsx = Path.Combine(root, "a.xlsx");
        string xls = Path.Combine(root, "a.xls");
        string docx = Path.Combine(root, "a.docx");
        Save(new XSSFWorkbook(), xlsx);
        Save(new HSSFWorkbook(), xls);
        SaveDocx(docx, "charlie delta");
        string bad = File("bad.xlsx", "not a workbook");

        foreach (string path in new[] { xlsx, xls })
        {
            // Both Excel parsers join the cell texts with spaces, including a leading and a
            // trailing space, and show the number 42 as "42".
            Assert.Equal(" alpha 42 bravo ", lucene.excelParseAspose(path));
            Assert.Equal(" alpha 42 bravo ", lucene.excelParse(path));
        }
        Assert.Equal("charlie delta", lucene.wordParseAspose(docx).Trim());
        Assert.Equal("charlie delta", lucene.wordParse(docx).Trim());
        // A file that is not a workbook gives an empty string rather than an exception.
        Assert.Equal("", lucene.excelParseAspose(bad));
        Assert.Equal("", lucene.excelParse(bad));
    }

    [Fact]
    public void DeleteFolder_RemovesTheTree()
    {
        File("sub/deep/a.txt", "alpha");

        lucene.DeleteFolder(Path.Combine(root, "docs"));
        // The second call runs on a folder that no longer exists and must not throw.
        lucene.DeleteFolder(Path.Combine(root, "docs"));

        Assert.False(Directory.Exists(Path.Combine(root, "docs")));
    }
}
