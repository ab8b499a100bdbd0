/*
 * Builds, updates, deletes and searches Lucene full-text indexes kept in two directories:
 * indexDirectory holds documents made from DataTable rows, and indexDirectory2 holds documents
 * made from files found by walking a folder tree. Every document is built by GetDocument, which
 * maps per-field store and index option strings onto Lucene field settings. File text comes from
 * the text, Word and Excel readers near the end of the class. Each call opens its own writer,
 * reader or modifier on a directory and must close it to release the index lock, which is why the
 * failure paths close whatever they opened. Searches parse a keyword over several fields, sort by
 * one field, strip HTML and highlight matches into a DataTable of strings; the multi-index search
 * reads both directories as one.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Cn;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.QueryParsers;
using Lucene.Net.Highlight;
using Lucene.Net.Store;

using Aspose.Cells;

using Directory = System.IO.Directory;

namespace DalroBex
{
    /// <summary>
    ///  Lucene.Net 操作函数
    /// </summary>
    public class LuceneDotNet
    {
        /// <summary>
        /// Path of the data index that CreateIndex, DelIndex, UpdateIndex and seacher work on, and
        /// that seacherMulti also reads.
        /// </summary>
        public string indexDirectory = "";
        /// <summary>
        /// Path of the file index that the folder indexing methods, DelIndexFile and
        /// UpdateIndexFile work on, and that seacherMulti also reads.
        /// </summary>
        public string indexDirectory2 = "";

        /// <summary>
        /// Only stores the two paths; whether an index exists there is checked again on each call.
        /// </summary>
        public LuceneDotNet(string paraIndexDirectory, string paraIndexDirectory2)
        {
            indexDirectory = paraIndexDirectory;
            indexDirectory2 = paraIndexDirectory2;
        }
        /// <summary>
        /// 创建索引
        /// </summary>
        public int CreateIndex(DataTable dTable, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType)
        {
            // One value buffer is reused for every row; each row overwrites every slot, so no
            // value carries over from the previous row.
            string[] FieldValue = new string[FieldName.Length];
            IndexWriter writer = null;
            try
            {
                // 建立一个索引写入器。
                //构造器参数包含索引所存储的文件夹、分析器以及是否新建索引。
                // 参数create：true为新建索引（覆盖目录），false为在已有索引上追加
                bool create = !IndexReader.IndexExists(indexDirectory);
                // When an index already exists, every stored document is marked deleted before the
                // writer appends, so afterwards the index holds only this table's rows. Any
                // failure here is swallowed, and the writer is still opened.
                if (!create)
                {
                    #region 删除重复的Index
                    /*在已有索引上追加时，先删除全部已有文档*/
                    try
                    {
                        // The false argument opens the existing directory without erasing its
                        // files.
                        Lucene.Net.Store.Directory directory = FSDirectory.GetDirectory(indexDirectory, false);
                        IndexReader reader = IndexReader.Open(directory);

                        // Walks every document number from 0 to MaxDoc minus one and deletes each
                        // one.
                        for (int i = 0; i < reader.MaxDoc(); i++)
                        {
                            reader.DeleteDocument(i);
                        }

                        // Closing the reader commits the deletions and frees the index lock before
                        // the writer below tries to take it.
                        reader.Close();
                    }
                    catch
                    {
                    }

                    #endregion
                }

                // With create true a new index is started in the directory; with false the writer
                // appends to the existing one. ChineseAnalyzer decides how tokenized fields are
                // split into terms.
                writer = new IndexWriter(indexDirectory, new ChineseAnalyzer(), create);
                writer.SetUseCompoundFile(true);                   // to increase speed
                // Int32.MaxValue stops the writer from cutting off terms in long field values, so
                // whole file or row text is indexed.
                writer.SetMaxFieldLength(Int32.MaxValue);          // to fit all the data to the dir
                // A merge factor of 1000 makes segment merges rare during the bulk load; Optimize
                // at the end merges everything into one segment.
                writer.SetMergeFactor(1000);
                writer.SetMaxMergeDocs(Int32.MaxValue);
                // Up to 1000 documents are held in memory before a segment is flushed to disk.
                writer.SetMaxBufferedDocs(1000);                   // to increase indexing speed

                #region 操作数据关联索引

                // Each row becomes one document. Every name in FieldName must be a column of the
                // table, or the indexer throws and the method returns -2.
                foreach (DataRow dr in dTable.Rows)
                {
                    for (int i = 0; i < FieldName.Length; i++)
                    {
                        // A DBNull cell turns into an empty string here, so GetDocument never
                        // receives null from this loop.
                        FieldValue[i] = dr[FieldName[i]].ToString();
                    }

                    Document doc = GetDocument(FieldName, FieldValue, FieldStoreType, FieldIndexType);

                    writer.AddDocument(doc);

                }
                #endregion

                // optimize and close the writer
                writer.Optimize();          //将缓冲区数据写入文件
                writer.Close();            //关闭写操作

                // Return codes: 1 when all rows were written and the writer closed, -2 on any
                // exception.
                return 1;
            }
            catch (Exception)
            {
                // Closing the writer on failure releases the index lock, so later calls can open
                // the index again.
                if (writer != null)
                    writer.Close();        //关闭写操作，释放索引锁
                return -2;
            }
        }
        /// <summary>
        /// 生成Document
        /// </summary>
        public Document GetDocument(string[] FieldName, string[] FieldValue, string[] FieldStoreType, string[] FieldIndexType)
        {
            Document doc = new Document();
            // The number of fields added is the shortest of the four arrays. Example: 5 names, 5
            // values, 4 store types and 3 index types give 3 fields; the extra names are ignored.
            int LengthTemp = FieldName.Length;
            if (LengthTemp > FieldValue.Length)
            {
                LengthTemp = FieldValue.Length;
            }
            if (LengthTemp > FieldStoreType.Length)
            {
                LengthTemp = FieldStoreType.Length;
            }
            if (LengthTemp > FieldIndexType.Length)
            {
                LengthTemp = FieldIndexType.Length;
            }

            Field.Store StoreTemp;
            Field.Index IndexTemp;

            for (int i = 0; i < LengthTemp; ++i)
            {
                // Store options are matched without regard to case, and any unknown text falls
                // back to YES. A null entry throws when it is lowered.
                switch (FieldStoreType[i].ToLower())
                {
                    case "yes":
                        StoreTemp = Field.Store.YES;
                        break;
                    case "no":
                        StoreTemp = Field.Store.NO;
                        break;
                    case "compress":
                        StoreTemp = Field.Store.COMPRESS;
                        break;
                    default:
                        StoreTemp = Field.Store.YES;
                        break;
                }

                // Index options are matched the same way, and unknown text falls back to
                // TOKENIZED. UN_TOKENIZED keeps the whole value as one term, which is what exact
                // term deletes and string sorting need.
                switch (FieldIndexType[i].ToLower())
                {
                    case "tokenized":
                        IndexTemp = Field.Index.TOKENIZED;
                        break;
                    case "un_tokenized":
                        IndexTemp = Field.Index.UN_TOKENIZED;
                        break;
                    case "no":
                        IndexTemp = Field.Index.NO;
                        break;
                    case "no_norms":
                        IndexTemp = Field.Index.NO_NORMS;
                        break;
                    default:
                        IndexTemp = Field.Index.TOKENIZED;
                        break;
                }

                doc.Add(new Field(FieldName[i], FieldValue[i], StoreTemp, IndexTemp));
            }

            return doc;
        }

        /// <summary>
        /// 删除索引
        /// </summary>
        public void DelIndex(string FieldName, string FieldValue)
        {
            try
            {
                // If no index exists at this path, opening the reader throws and the empty catch
                // turns the call into a no-op.
                Lucene.Net.Store.Directory directory = FSDirectory.GetDirectory(indexDirectory, false);
                IndexReader reader = IndexReader.Open(directory);

                // A Term matches only an exact indexed term, so the whole value is found only when
                // the field was indexed as one term, for example as UN_TOKENIZED.
                Term term = new Term(FieldName, FieldValue);
                reader.DeleteDocuments(term);
                // Closing the reader commits the deletions and releases the index lock.
                reader.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Deletes, one row at a time, the documents whose field equals that row's value; each
        /// DelIndex call opens and closes its own reader. Because DelIndex swallows its own errors,
        /// false comes back only when reading the table fails, such as a missing column.
        /// </summary>
        public bool AllDelIndex(DataTable dt, string FieldName)
        {
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DelIndex(FieldName, dt.Rows[i][FieldName].ToString());
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 更新索引
        /// </summary>
        public bool UpdateIndex(DataTable dTable, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FieldNameDel)
        {
            string[] FieldValue = new string[FieldName.Length];
            IndexModifier im = null;
            try
            {
                // The false argument opens an existing index; when none exists the constructor
                // throws and the method returns false.
                im = new IndexModifier(indexDirectory, new ChineseAnalyzer(), false);

                foreach (DataRow dr in dTable.Rows)
                {
                    for (int i = 0; i < FieldName.Length; i++)
                    {
                        FieldValue[i] = dr[FieldName[i]].ToString();

                        // When the column matches FieldNameDel, ignoring case, the old documents
                        // holding this row's value are deleted before the new document is added,
                        // so the net effect is a replace. The Term uses FieldNameDel as given.
                        if (FieldName[i].ToLower() == FieldNameDel.ToLower())
                        {
                            im.DeleteDocuments(new Term(FieldNameDel, dr[FieldName[i]].ToString()));
                        }
                    }

                    Document doc = GetDocument(FieldName, FieldValue, FieldStoreType, FieldIndexType);
                    // Every row is added, even when no column matched FieldNameDel and nothing was
                    // deleted for it.
                    im.AddDocument(doc);
                }

                // Optimize merges the segments, and Close writes the changes and releases the
                // lock.
                im.Optimize();
                im.Close();

                return true;
            }
            catch (Exception)
            {
                if (im != null)
                    im.Close();            //关闭写操作，释放索引锁
                return false;
            }
        }

        /// <summary>
        /// 搜索索引
        /// </summary>
        public DataTable SearchIndex(string keyword, string[] SearchFieldName, string[] FieldName, string[] HighLighterFieldName, string SortFieldName)
        {
            // Columns are added by name only, so every column holds strings, in the same order as
            // FieldName.
            DataTable dt = new DataTable();
            int i = 0;
            for (; i < FieldName.Length; ++i)
            {
                dt.Columns.Add(FieldName[i]);
            }

            Query query;
            Searcher searcher;
            // seacher hands back the hits together with the parsed query, which the highlighter
            // needs, and the open searcher, which must stay open while the hits are read.
            Hits hits = seacher(keyword, SearchFieldName, SortFieldName, out query, out searcher);

            // Hits is null when no index exists, the keyword fails to parse or the search throws;
            // in that case an empty table with only the columns is returned.
            if (hits != null)			                   //判断检索是否返回的结果为空，null则代表无结果
            {
                // Matched terms in highlighted fields are wrapped in a red span.
                SimpleHTMLFormatter simpleHTMLFormatter = new SimpleHTMLFormatter("<span style='color:red;'>", "</span>");
                Highlighter highlighter = new Highlighter(simpleHTMLFormatter, new QueryScorer(query));
                // Fragments are about 100 characters long, which sets the length of the summary.
                highlighter.SetTextFragmenter(new SimpleFragmenter(100)); 　　//设置每次返回的字符数.就可以控制摘要的输出

                bool blnHighLighterFieldName = false;

                // Every hit is read, with no paging, in the order given by the sort field.
                for (i = 0; i < hits.Length(); ++i)						//显示返回的结果
                {
                    Document doc = hits.Doc(i);

                    DataRow dr = dt.NewRow();

                    for (int j = 0; j < FieldName.Length; ++j)
                    {
                        int k = 0;
                        blnHighLighterFieldName = false;
                        // Looks up, ignoring case, whether this output field is one of the fields
                        // to highlight.
                        for (k = 0; k < HighLighterFieldName.Length; ++k)
                        {
                            if (FieldName[j].ToLower() == HighLighterFieldName[k].ToLower())
                            {
                                blnHighLighterFieldName = true;
                                break;
                            }
                        }

                        if (blnHighLighterFieldName)
                        {
                            // Each name in FieldName must be a stored field of every hit, because
                            // the value from doc.Get is used directly. Tags are stripped first, so
                            // the highlighter works on the same plain text it returns.
                            string resultHtml = parseHtml(doc.Get(FieldName[j]).ToString());

                            TokenStream tokenStream = new ChineseAnalyzer().TokenStream(FieldName[j], new StringReader(resultHtml)); //用ChineseAnalyzer进行中文切分
                            // At most one best fragment is taken; the separator would only join
                            // several fragments.
                            String Content = highlighter.GetBestFragments(tokenStream, resultHtml, 1, "...");				//把tokenstream把结果文本分析后的结果交给lighter，它又交给fragmenter依据命中情况进行输出

                            // When the field holds no query term, for example because the hit
                            // matched another search field, the first 200 characters are used
                            // instead. Example: a 350-character text gives its first 200
                            // characters, and the next check appends "...".
                            if (string.IsNullOrEmpty(Content))
                                if (resultHtml.Length > 200)
                                    Content = resultHtml.Substring(0, 200);
                                else
                                    Content = resultHtml;

                            // "..." is added whenever the shown text is shorter than the whole
                            // field, so a 100-character fragment of a 350-character text ends with
                            // it.
                            if (Content.Length < resultHtml.Length)
                                Content += "...";

                            dr[j] = Content;
                        }
                        else
                        {
                            // Fields that are not highlighted get their full stored text with tags
                            // removed.
                            dr[j] = parseHtml(doc.Get(FieldName[j]).ToString());
                        }

                    }

                    dt.Rows.Add(dr);
                    // AcceptChanges marks the new row as unchanged rather than added.
                    dr.AcceptChanges();// 别忘记，否则不会显示，这个DataTable与直接写到网页上不同。
                }
            }

            // The searcher is closed only after all hits have been read; Hits loads its documents
            // from the searcher as they are asked for.
            if (searcher != null)
                searcher.Close();          //关闭搜索器

            return dt;
        }
        /// <summary>
        /// 索引查询
        /// </summary>
        /// <param name="keyword">查询关键词</param>
        /// <param name="query">返回Query</param>
        /// <param name="searcher">返回Searcher，读完Hits后关闭</param>
        /// <returns>返回Hits</returns>
        public Hits seacher(string keyword, string[] SearchFieldName, string SortFieldName, out Query query, out Searcher searcher)
        {
            Hits hits = null;
            searcher = null;

            try
            {
                // Without an index both the hits and the searcher stay null.
                if (IndexReader.IndexExists(indexDirectory))
                {
                    searcher = new IndexSearcher(indexDirectory);

                    // Terms in the keyword that name no field are searched in every field of
                    // SearchFieldName. The keyword uses Lucene query syntax, and a parse error is
                    // caught below and gives null hits.
                    QueryParser queryParser = new MultiFieldQueryParser(SearchFieldName, new ChineseAnalyzer());

                    // Results are ordered by SortFieldName as a string, descending, not by
                    // relevance. A string sort reads the field's indexed terms, so the field needs
                    // one term per document.
                    Sort sort = new Sort(new SortField(SortFieldName, SortField.STRING, true));// 排序

                    query = queryParser.Parse(keyword);

                    hits = searcher.Search(query, sort);
                }
                else
                {
                    // The out query must be assigned on every path, so the no-index and failure
                    // paths set it to null.
                    query = null;
                }
            }
            catch (Exception)
            {
                // If the exception came after the searcher was opened, the searcher is still
                // returned, and the caller closes it.
                query = null;
            }

            return hits;
        }

        /// <summary>
        /// 建立文件夹索引
        /// </summary>
        public int CreateIndexFolder(string SearchDirectory, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FileNameFieldName, string FileContentFieldName, string FileNameForID)
        {
            try
            {
                // 建立一个索引写入器。
                //构造器参数包含索引所存储的文件夹、分析器以及是否新建索引。
                // 参数create：true为新建索引（覆盖目录），false为在已有索引上追加
                bool create = !IndexReader.IndexExists(indexDirectory2);
                //根据传入的参数建立一个新的索引  用于插入
                if (create)
                {
                    // The writer uses the same bulk settings as CreateIndex.
                    IndexWriter writer = new IndexWriter(indexDirectory2, new ChineseAnalyzer(), create);
                    writer.SetUseCompoundFile(true);                   // to increase speed
                    writer.SetMaxFieldLength(Int32.MaxValue);          // to fit all the data to the dir
                    writer.SetMergeFactor(1000);
                    writer.SetMaxMergeDocs(Int32.MaxValue);
                    writer.SetMaxBufferedDocs(1000);                   // to increase indexing speed

                    #region 工作线程之创建要索引的文件夹索引
                    // The delegate wraps IndexSearchDirectory so that it can be called inside the
                    // task.
                    AsyncIndexDirectoryCaller iadc = new AsyncIndexDirectoryCaller(this.IndexSearchDirectory);
                    // The writer goes in as the task's state object, and the lambda casts it back.
                    // When the task ends, ContinueWith passes the finished task, whose AsyncState
                    // is that writer, to searchCallback, which optimizes and closes it. From here
                    // the task owns the writer.
                    System.Threading.Tasks.Task.Factory.StartNew(w => iadc((IndexWriter)w, new FileInfo(SearchDirectory), FieldName, FieldStoreType, FieldIndexType, FileNameFieldName, FileContentFieldName, FileNameForID), writer).ContinueWith(this.searchCallback);
                    #endregion

                    // 1 means the background walk has started, not that it has finished; -2 means
                    // the writer could not be opened.
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception)
            {
                return -2;
            }
        }

        /// <summary>
        /// 索引查找某目录下所有满足指定后缀的文件
        /// </summary>
        /// <param name="writer">索引</param>
        /// <param name="file">文件类型</param>
        /// <param name="FieldName">索引字段</param>
        /// <param name="FieldStoreType">索引存储状态</param>
        /// <param name="FieldIndexType">分析存储状态</param>
        /// <param name="FileNameFieldName">文件名</param>
        /// <param name="FileContentFieldName">文件内容</param>
        /// <param name="FileNameForID">文件索引编码（是文件全路径）</param>
        public void IndexSearchDirectory(IndexWriter writer, FileInfo file, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FileNameFieldName, string FileContentFieldName, string FileNameForID)
        {
            #region 递归扫描文件夹,为文档建立索引

            // FileInfo serves only as a path holder. If the path is a directory, every entry in
            // it, whether file or subdirectory, is visited through recursion.
            if (Directory.Exists(file.FullName))
            {
                string[] files = Directory.GetFileSystemEntries(file.FullName);
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        IndexSearchDirectory(writer, new FileInfo(files[i]), FieldName, FieldStoreType, FieldIndexType, FileNameFieldName, FileContentFieldName, FileNameForID);
                    }
                }
            }
            else
            {
                // Only files whose extension, ignoring case, is one of the listed text, web page,
                // Word or Excel types are indexed; everything else is skipped.
                if (file.Extension.ToLower() == ".txt" || file.Extension.ToLower() == ".htm" || file.Extension.ToLower() == ".html" || file.Extension.ToLower() == ".doc" || file.Extension.ToLower() == ".docx" || file.Extension.ToLower() == ".xls" || file.Extension.ToLower() == ".xlsx")
                {
                    IndexFile(file, writer, FieldName, FieldStoreType, FieldIndexType, FileNameFieldName, FileContentFieldName, FileNameForID);
                }
            }

            #endregion
        }

        /// <summary>
        /// 建立单目录文件夹索引
        /// </summary>
        public int CreateIndexFolder2(string SearchDirectory, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FileNameFieldName, string FileContentFieldName, string FileNameForID)
        {
            IndexWriter writer = null;

            try
            {
                // 建立一个索引写入器。
                //构造器参数包含索引所存储的文件夹、分析器以及是否新建索引。
                // 参数create：true为新建索引（覆盖目录），false为在已有索引上追加
                bool create = !IndexReader.IndexExists(indexDirectory2);
                // Same wipe-then-append step as in CreateIndex, but on the file index, so a
                // rebuild leaves only the files found in this walk.
                if (!create)
                {
                    #region 删除重复的Index
                    /*在已有索引上追加时，先删除全部已有文档*/
                    try
                    {
                        Lucene.Net.Store.Directory directory = FSDirectory.GetDirectory(indexDirectory2, false);
                        IndexReader reader = IndexReader.Open(directory);

                        for (int i = 0; i < reader.MaxDoc(); i++)
                        {
                            reader.DeleteDocument(i);
                        }

                        reader.Close();
                    }
                    catch
                    {
                    }

                    #endregion
                }

                writer = new IndexWriter(indexDirectory2, new ChineseAnalyzer(), create);
                writer.SetUseCompoundFile(true);                   // to increase speed
                writer.SetMaxFieldLength(Int32.MaxValue);          // to fit all the data to the dir
                writer.SetMergeFactor(1000);
                writer.SetMaxMergeDocs(Int32.MaxValue);
                writer.SetMaxBufferedDocs(1000);                   // to increase indexing speed

                #region 建立文件夹索引

                // Unlike CreateIndexFolder, the walk runs on the calling thread, and the writer is
                // closed only after it returns.
                IndexSearchDirectory2(writer, new FileInfo(SearchDirectory), FieldName, FieldStoreType, FieldIndexType, FileNameFieldName, FileContentFieldName, FileNameForID);

                #endregion

                // optimize and close the writer
                writer.Optimize();          //将缓冲区数据写入文件
                writer.Close();            //关闭写操作

                // 1 after the whole tree has been indexed and the writer closed, -2 on any
                // exception.
                return 1;
            }
            catch (Exception)
            {
                if (writer != null)
                    writer.Close();        //关闭写操作，释放索引锁
                return -2;
            }
        }

        /// <summary>
        /// 索引查找某目录下所有文件
        /// </summary>
        /// <param name="writer">索引</param>
        /// <param name="file">文件类型</param>
        /// <param name="FieldName">索引字段</param>
        /// <param name="FieldStoreType">索引存储状态</param>
        /// <param name="FieldIndexType">分析存储状态</param>
        /// <param name="FileNameFieldName">文件名</param>
        /// <param name="FileContentFieldName">文件内容</param>
        /// <param name="FileNameForID">文件索引编码（是文件全路径）</param>
        public void IndexSearchDirectory2(IndexWriter writer, FileInfo file, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FileNameFieldName, string FileContentFieldName, string FileNameForID)
        {
            #region 递归扫描文件夹,为文档建立索引

            // Same recursive walk and extension filter as IndexSearchDirectory.
            if (Directory.Exists(file.FullName))
            {
                string[] files = Directory.GetFileSystemEntries(file.FullName);
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        IndexSearchDirectory2(writer, new FileInfo(files[i]), FieldName, FieldStoreType, FieldIndexType, FileNameFieldName, FileContentFieldName, FileNameForID);
                    }
                }
            }
            else
            {
                if (file.Extension.ToLower() == ".txt" || file.Extension.ToLower() == ".htm" || file.Extension.ToLower() == ".html" || file.Extension.ToLower() == ".doc" || file.Extension.ToLower() == ".docx" || file.Extension.ToLower() == ".xls" || file.Extension.ToLower() == ".xlsx")
                {
                    IndexFile(file, writer, FieldName, FieldStoreType, FieldIndexType, FileNameFieldName, FileContentFieldName, FileNameForID);
                }
            }

            #endregion

        }

        /// <summary>
        /// 解析文件生成索引
        /// </summary>
        private void IndexFile(FileInfo file, IndexWriter writer, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FileNameFieldName, string FileContentFieldName, string FileNameForID)
        {
            string[] FieldValue = new string[FieldName.Length];
            // Only FileNotFoundException is swallowed, so a file that vanished mid-walk is
            // skipped. Any other exception goes back up the recursion: it faults the task in
            // CreateIndexFolder and gives -2 in CreateIndexFolder2.
            try
            {
                string FileName = file.Name;  //获取文件名
                string FileContent = "";

                // The extension selects the parser; content stays empty for any other extension.
                if (file.Extension.ToLower() == ".txt" || file.Extension.ToLower() == ".htm" || file.Extension.ToLower() == ".html")
                {
                    FileContent = txtParse(file.FullName); //调用Txt文本读取函数
                }
                else if (file.Extension.ToLower() == ".doc" || file.Extension.ToLower() == ".docx")
                {
                    // wordParseAspose returns an empty string when loading fails, so the file is
                    // still indexed by its name and path.
                    FileContent = wordParseAspose(file.FullName);
                }
                else if (file.Extension.ToLower() == ".xls" || file.Extension.ToLower() == ".xlsx")
                {
                    FileContent = excelParseAspose(file.FullName);
                }

                // Fields are matched to the three role names ignoring case, and a field that
                // matches none gets an empty string. If one field name equals several roles, the
                // file name wins, then the content.
                for (int i = 0; i < FieldName.Length; i++)
                {
                    if (FieldName[i].ToLower() == FileNameFieldName.ToLower())
                    {
                        FieldValue[i] = FileName;
                    }
                    else if (FieldName[i].ToLower() == FileContentFieldName.ToLower())
                    {
                        FieldValue[i] = FileContent;
                    }
                    else if (FieldName[i].ToLower() == FileNameForID.ToLower())
                    {
                        // The full path serves as the document ID that DelIndexFile and
                        // UpdateIndexFile later delete by.
                        FieldValue[i] = file.FullName;
                    }
                    else
                    {
                        FieldValue[i] = "";
                    }
                }

                Document doc = GetDocument(FieldName, FieldValue, FieldStoreType, FieldIndexType);
                writer.AddDocument(doc);
            }
            catch (FileNotFoundException)
            {
            }
        }

        //回调函数
        private void searchCallback(IAsyncResult ar)
        {
            // AsyncState is the writer handed to StartNew in CreateIndexFolder.
            IndexWriter writer = (IndexWriter)ar.AsyncState;

            // ContinueWith without options runs this after the task completes or faults, so the
            // writer is optimized and closed in both cases.
            writer.Optimize();          //将缓冲区数据写入文件
            writer.Close();            //关闭写操作
        }

        /// <summary>
        /// 删除索引(索引库中对应某文件的索引)
        /// </summary>
        public void DelIndexFile(FileInfo file, string FieldName)
        {
            try
            {
                // If no file index exists, opening the reader throws, and the empty catch turns
                // the call into a no-op.
                Lucene.Net.Store.Directory directory = FSDirectory.GetDirectory(indexDirectory2, false);
                IndexReader reader = IndexReader.Open(directory);

                // The term value is the file's full path. It matches only when FieldName is the
                // field that IndexFile filled with the full path.
                Term term = new Term(FieldName, file.FullName);
                reader.DeleteDocuments(term);
                reader.Close();
            }
            catch
            {

            }
        }
        /// <summary>
        /// 更新索引(更新索引库中对应文件的索引)
        /// </summary>
        public bool UpdateIndexFile(FileInfo file, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FieldNameDel, string FileNameFieldName, string FileContentFieldName, string FileNameForID)
        {
            string[] FieldValue = new string[FieldName.Length];
            IndexReader reader = null;
            IndexModifier im = null;
            try
            {
                // Only the supported extensions are updated; any other file returns false and the
                // index is untouched.
                if (file.Extension.ToLower() == ".txt" || file.Extension.ToLower() == ".htm" || file.Extension.ToLower() == ".html" || file.Extension.ToLower() == ".doc" || file.Extension.ToLower() == ".docx" || file.Extension.ToLower() == ".xls" || file.Extension.ToLower() == ".xlsx")
                {
                    string FileName = file.Name;  //获取文件名
                    string FileContent = "";

                    if (file.Extension.ToLower() == ".txt" || file.Extension.ToLower() == ".htm" || file.Extension.ToLower() == ".html")
                    {
                        FileContent = txtParse(file.FullName); //调用Txt文本读取函数
                    }
                    else if (file.Extension.ToLower() == ".doc" || file.Extension.ToLower() == ".docx")
                    {
                        FileContent = wordParseAspose(file.FullName);
                    }
                    else if (file.Extension.ToLower() == ".xls" || file.Extension.ToLower() == ".xlsx")
                    {
                        FileContent = excelParseAspose(file.FullName);
                    }

                    for (int i = 0; i < FieldName.Length; i++)
                    {
                        if (FieldName[i].ToLower() == FileNameFieldName.ToLower())
                        {
                            FieldValue[i] = FileName;
                        }
                        else if (FieldName[i].ToLower() == FileContentFieldName.ToLower())
                        {
                            FieldValue[i] = FileContent;
                        }
                        else if (FieldName[i].ToLower() == FileNameForID.ToLower())
                        {
                            FieldValue[i] = file.FullName;
                        }
                        else
                        {
                            FieldValue[i] = "";
                        }
                    }

                    //=============================先删================================

                    Lucene.Net.Store.Directory directory = FSDirectory.GetDirectory(indexDirectory2, false);
                    // The old document is deleted before the new one is inserted. The reader is
                    // closed to commit the delete and release the lock before the IndexModifier
                    // below opens the same index.
                    reader = IndexReader.Open(directory);

                    Term term = new Term(FieldNameDel, file.FullName);
                    reader.DeleteDocuments(term);
                    reader.Close();

                    //=============================再插================================

                    //增加索引  
                    im = new IndexModifier(indexDirectory2, new ChineseAnalyzer(), false);
                    Document doc = GetDocument(FieldName, FieldValue, FieldStoreType, FieldIndexType);
                    im.AddDocument(doc);

                    // Optimize merges the segments, and Close writes the insert and releases the
                    // lock.
                    im.Optimize();
                    im.Close();

                    return true;
                }

                // false here means the extension was not one that can be indexed.
                return false;
            }
            catch (Exception)
            {
                // Both handles are closed on failure so the index lock is not left held.
                if (reader != null)
                    reader.Close();
                if (im != null)
                    im.Close();            //关闭读写操作，释放索引锁
                return false;
            }
        }

        /// <summary>
        /// 搜索索引(从多个索引库查找 同时查找数据索引和文件索引)
        /// </summary>
        public DataTable SearchMultiIndex(string keyword, string[] SearchFieldName, string[] FieldName, string[] HighLighterFieldName, string SortFieldName)
        {
            DataTable dt = new DataTable();
            int i = 0;
            for (; i < FieldName.Length; ++i)
            {
                dt.Columns.Add(FieldName[i]);
            }

            Query query;
            MultiReader multiReader;
            // The hits come from one reader spanning both indexes. Each output field must be
            // stored in both the data documents and the file documents, because the same field
            // list is read from every hit.
            Hits hits = seacherMulti(keyword, SearchFieldName, SortFieldName, out query, out multiReader);

            if (hits != null)			                   //判断检索是否返回的结果为空，null则代表无结果
            {
                SimpleHTMLFormatter simpleHTMLFormatter = new SimpleHTMLFormatter("<span style='color:red;'>", "</span>");
                Highlighter highlighter = new Highlighter(simpleHTMLFormatter, new QueryScorer(query));
                highlighter.SetTextFragmenter(new SimpleFragmenter(100)); 　　//设置每次返回的字符数.就可以控制摘要的输出

                bool blnHighLighterFieldName = false;

                for (i = 0; i < hits.Length(); ++i)						//显示返回的结果
                {
                    Document doc = hits.Doc(i);

                    DataRow dr = dt.NewRow();

                    for (int j = 0; j < FieldName.Length; ++j)
                    {
                        int k = 0;
                        blnHighLighterFieldName = false;
                        for (k = 0; k < HighLighterFieldName.Length; ++k)
                        {
                            if (FieldName[j].ToLower() == HighLighterFieldName[k].ToLower())
                            {
                                blnHighLighterFieldName = true;
                                break;
                            }
                        }

                        if (blnHighLighterFieldName)
                        {
                            string resultHtml = parseHtml(doc.Get(FieldName[j]).ToString());

                            TokenStream tokenStream = new ChineseAnalyzer().TokenStream(FieldName[j], new StringReader(resultHtml)); //用ChineseAnalyzer进行中文切分
                            String Content = highlighter.GetBestFragments(tokenStream, resultHtml, 1, "...");				//把tokenstream把结果文本分析后的结果交给lighter，它又交给fragmenter依据命中情况进行输出

                            if (string.IsNullOrEmpty(Content))
                                if (resultHtml.Length > 200)
                                    Content = resultHtml.Substring(0, 200);
                                else
                                    Content = resultHtml;

                            if (Content.Length < resultHtml.Length)
                                Content += "...";

                            dr[j] = Content;
                        }
                        else
                        {
                            dr[j] = parseHtml(doc.Get(FieldName[j]).ToString());
                        }

                    }

                    dt.Rows.Add(dr);
                    dr.AcceptChanges();// 别忘记，否则不会显示，这个DataTable与直接写到网页上不同。
                }
            }

            // The reader is closed only after all hits have been turned into rows.
            if (multiReader != null)
                multiReader.Close();       //关闭索引读取器

            return dt;
        }

        /// <summary>
        /// 索引查询(从多个索引库查找 同时查找数据索引和文件索引)
        /// </summary>
        /// <param name="keyword">查询关键词</param>
        /// <param name="query">返回Query</param>
        /// <param name="multiReader">返回MultiReader，读完Hits后关闭</param>
        /// <returns>返回Hits</returns>
        public Hits seacherMulti(string keyword, string[] SearchFieldName, string SortFieldName, out Query query, out MultiReader multiReader)
        {
            Hits hits = null;
            multiReader = null;

            try
            {
                // Tracks whether at least one index exists; when neither does, nothing is searched
                // and hits stay null.
                bool indexCreated = true;
                IndexReader[] readers;
                // Only indexes that exist are opened. Example: when only indexDirectory2 exists,
                // the search runs over that single reader.
                if (IndexReader.IndexExists(indexDirectory))
                {
                    if (IndexReader.IndexExists(indexDirectory2))
                    {
                        readers = new IndexReader[2] { IndexReader.Open(indexDirectory), IndexReader.Open(indexDirectory2) };
                    }
                    else
                    {
                        readers = new IndexReader[1] { IndexReader.Open(indexDirectory) };
                    }
                }
                else
                {
                    if (IndexReader.IndexExists(indexDirectory2))
                    {
                        readers = new IndexReader[1] { IndexReader.Open(indexDirectory2) };
                    }
                    else
                    {
                        indexCreated = false;
                        readers = new IndexReader[1];
                    }
                }

                if (indexCreated)
                {
                    // MultiReader presents the opened readers as one index, so one search and one
                    // sort cover both.
                    multiReader = new MultiReader(readers);
                    // Only the MultiReader is handed back, and the caller closes it.
                    Searcher searcher = new IndexSearcher(multiReader);

                    QueryParser queryParser = new MultiFieldQueryParser(SearchFieldName, new ChineseAnalyzer());

                    Sort sort = new Sort(new SortField(SortFieldName, SortField.STRING, true));// 排序

                    // A parse failure is caught below, and query and hits come back null.
                    query = queryParser.Parse(keyword);

                    hits = searcher.Search(query, sort);
                }
                else
                {
                    query = null;
                }
            }
            catch (Exception)
            {
                query = null;
            }

            return hits;
        }

        //剥离HTML标签
        private string parseHtml(string html)
        {
            // Removes every run from "<" to the next ">". Example: "<b>a</b>&nbsp;b" becomes "a b"
            // once the next steps run.
            string strippedHtml = System.Text.RegularExpressions.Regex.Replace(html, @"<[^>]*>", "");
            strippedHtml = System.Text.RegularExpressions.Regex.Replace(strippedHtml, @"<.*?>", "");
            // &nbsp; is the only entity decoded; other entities stay as they are.
            return strippedHtml.Replace("&nbsp;", " ");
        }

        #region 各种文件(TXT\WORD\EXCEL)读取函数
        /// <summary>
        /// 读取文本文档方法1
        /// </summary>
        public string txtParse(string paraFilePath)
        {
            string strContent = "";
            // Encoding.Default is the system code page, so text without a byte order mark is
            // decoded with it, while files with a byte order mark are decoded according to that
            // mark.
            StreamReader txt = new StreamReader(paraFilePath, Encoding.Default);
            strContent = txt.ReadToEnd();
            txt.Close();
            return strContent;
        }

        /// <summary>
        /// 读取Word文档读取方法1----需要Microsoft.Office.Interop.Word
        /// </summary>
        public string wordParse(string paraFilePath)
        {
            // Missing.Value fills the optional automation arguments that are not set.
            object missing = Missing.Value;
            object paraFileNewPath = paraFilePath;
            object readOnly = false;
            object isVisible = true;
            Microsoft.Office.Interop.Word._Application application;
            Microsoft.Office.Interop.Word._Document doc;

            // Starts an application instance through the Office interop library, which must be
            // installed for this method to run.
            application = new Microsoft.Office.Interop.Word.ApplicationClass();
            doc = new Microsoft.Office.Interop.Word.DocumentClass();

            // 打开方式
            doc = application.Documents.Open(
                ref paraFileNewPath,
                ref missing,
                ref readOnly,
                ref missing,
                ref missing,
                ref missing,
                ref missing,
                ref missing,
                ref missing,
                ref missing,
                ref missing,
                ref isVisible,
                ref missing,
                ref missing,
                ref missing,
                ref missing);

            doc.Activate();

            // The application window is hidden while the text is read.
            application.Visible = false;

            // Content.Text returns the whole body text of the document as one string.
            string strContent = doc.Content.Text;

            // 关闭文件，促使Word释放该资源
            doc.Close(ref missing, ref missing, ref missing);

            // Quit ends the application instance started above.
            application.Quit(ref missing, ref missing, ref missing);

            return strContent;
        }

        /// <summary>
        /// 读取Word文档读取方法----需要Aspose.Words.dll
        /// </summary>
        public string wordParseAspose(string paraFilePath)
        {
            string strContent = "";

            try
            {
                // Loads the file with Aspose.Words and takes its whole text.
                Aspose.Words.Document doc = new Aspose.Words.Document(paraFilePath);
                strContent = doc.GetText();
            }
            catch
            {
                // Any load failure gives empty content rather than an exception.
                strContent = "";
            }

            return strContent;
        }

        /// <summary>
        /// 读取Excel文档方法1
        /// </summary>
        public string excelParse(string paraFilePath)
        {
            OleDbConnection myConnection = new OleDbConnection();
            string strCon = "";
            string strContent = "";

            // The extension picks the OLE DB provider: .XLSX uses the ACE 12 provider and every
            // other extension uses Jet 4.0.
            string ExtensionName = System.IO.Path.GetExtension(paraFilePath).ToUpper();
            if (ExtensionName != ".XLSX")
            {
                // HDR=NO reads the first row as data rather than as column names, and IMEX=1 reads
                // columns of mixed type as text.
                strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + paraFilePath + ";Extended Properties='Excel 8.0;HDR=NO;IMEX=1';";
            }
            else
            {
                strCon = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + paraFilePath + ";Extended Properties='Excel 12.0;HDR=NO;IMEX=1';";
            }

            myConnection.ConnectionString = strCon;

            try
            {
                // If the connection cannot be opened, for example because the provider is missing,
                // an empty string is returned.
                myConnection.Open();
            }
            catch
            {
                return strContent;
            }

            string strSheet = "";

            // The schema table lists one row per sheet or named range, and its third column holds
            // the name used in the query below.
            DataTable DTT = myConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
            for (int i = 0; i < DTT.Rows.Count; i++)
            {
                strSheet = DTT.Rows[i][2].ToString().Trim();
                string strQuery = "select * from [" + strSheet + "]";
                // The adapter opens its own connection from the same connection string.
                OleDbDataAdapter da = new OleDbDataAdapter(strQuery, strCon);
                DataSet ds = new DataSet();

                da.Fill(ds);

                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                {
                    for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                    {
                        // Every cell is appended after a space. Example: a sheet with rows "a","b"
                        // and "c","d" adds " a b c d".
                        strContent = strContent + " " + ds.Tables[0].Rows[j][k].ToString();
                    }
                }
            }

            myConnection.Close();

            return strContent;
        }

        /// <summary>
        /// 读取Excel文档读取方法3----需要Aspose.Cells.dll
        /// </summary>
        public string excelParseAspose(string paraFilePath)
        {
            string strContent = ""; //我们要存储 Excel 的文本数据的字符串对象

            //加载 Excel 文件到对象中
            Workbook workbook = null;
            try
            {
                // Both branches construct the workbook the same way; a failure in either reaches
                // the outer catch and returns an empty string.
                string ExtensionName = System.IO.Path.GetExtension(paraFilePath).ToUpper();
                if (ExtensionName != ".XLSX")
                {
                    try
                    {
                        workbook = new Workbook(paraFilePath);
                    }
                    catch (Exception ex)
                    {
                        // The load error is wrapped with a message and rethrown, and the outer
                        // catch turns it into an empty string.
                        throw new Exception("文件读取出错", ex);
                    }
                }
                else
                {
                    workbook = new Workbook(paraFilePath);
                }
            }
            catch (Exception)
            {
                return strContent;
            }

            // 遍历每一个工作表
            for (int i = 0; i < workbook.Worksheets.Count; i++)
            {
                Worksheet worksheet = workbook.Worksheets[i];
                // MaxDataRow and MaxDataColumn are zero-based indexes of the last used cells, so
                // adding 1 gives counts. Example: data up to row 9 and column 3 exports 10 rows
                // and 4 columns starting at A1, with false meaning the first row is not used as
                // column names.
                Cells cells = worksheet.Cells;

                // 导出到数据集
                DataTable table = cells.ExportDataTableAsString(0, 0, cells.MaxDataRow + 1, cells.MaxDataColumn + 1, false);

                // 导出所有行的数据
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        // Cells are joined in the same space-prefixed form as excelParse.
                        strContent = strContent + " " + table.Rows[r][c].ToString();
                    }
                }
            }

            return strContent;
        }

        #endregion

        /// <summary>
        /// 递归形式删除文件夹（子文件也一起删）
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteFolder(string dir)
        {
            // A path that does not exist is ignored.
            if (Directory.Exists(dir)) //如果存在这个文件夹删除之
            {
                // Files are deleted directly, and subfolders are emptied and removed by recursion.
                foreach (string d in Directory.GetFileSystemEntries(dir))
                {
                    if (File.Exists(d))
                        File.Delete(d); //直接删除其中的文件                        
                    else
                        DeleteFolder(d); //递归删除子文件夹 
                }

                // The recursive flag also removes anything still left in the folder.
                Directory.Delete(dir, true); //删除已空文件夹  
            }
        }

        /// <summary>
        /// The signature matches IndexSearchDirectory, so that method can be called through this
        /// delegate inside the background task.
        /// </summary>
        private delegate void AsyncIndexDirectoryCaller(IndexWriter writer, FileInfo file, string[] FieldName, string[] FieldStoreType, string[] FieldIndexType, string FileNameFieldName, string FileContentFieldName, string FileNameForID);
    }
}
