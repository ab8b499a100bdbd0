// Stand-in for Lucene.Net 2.x (not served): the names that LuceneDotNet.cs calls, and only those,
// handing the real work on to Lucene.Net 4.8.0-beta00017 (alias L48).
extern alias L48;

using System;
using System.IO;
using System.Linq;
using L48::Lucene.Net.Util;

namespace Lucene.Net.Store
{
    public class Directory
    {
        internal L48::Lucene.Net.Store.Directory inner;
    }

    public class FSDirectory : Directory
    {
        /// <summary>create 只以 false 被调用：打开已有文件夹</summary>
        public static Directory GetDirectory(string path, bool create)
        {
            // The create argument is ignored, so an existing index in the folder is kept even when
            // true is passed, whereas Lucene.Net 2.x FSDirectory.GetDirectory erases the folder's
            // existing contents when create is true.
            return new FSDirectory { inner = L48::Lucene.Net.Store.FSDirectory.Open(path) };
        }
    }
}

namespace Lucene.Net.Analysis
{
    public class Analyzer
    {
        internal L48::Lucene.Net.Analysis.Analyzer inner;

        public TokenStream TokenStream(string fieldName, TextReader reader)
        {
            return new TokenStream { inner = inner.GetTokenStream(fieldName, reader) };
        }
    }

    public sealed class TokenStream
    {
        internal L48::Lucene.Net.Analysis.TokenStream inner;
    }
}

namespace Lucene.Net.Analysis.Cn
{
    public class ChineseAnalyzer : Analysis.Analyzer
    {
        public ChineseAnalyzer()
        {
            inner = new L48::Lucene.Net.Analysis.Cn.ChineseAnalyzer();
        }
    }
}

namespace Lucene.Net.Documents
{
    public class Document
    {
        internal L48::Lucene.Net.Documents.Document inner = new L48::Lucene.Net.Documents.Document();

        public void Add(Field field)
        {
            inner.Add(field.inner);
        }

        public string Get(string name)
        {
            return inner.Get(name);
        }
    }

    public class Field
    {
        /// <summary>4.8 压缩全部存储字段，COMPRESS 即存储</summary>
        public enum Store { YES, NO, COMPRESS }
        public enum Index { TOKENIZED, UN_TOKENIZED, NO, NO_NORMS }

        internal L48::Lucene.Net.Documents.Field inner;

        public Field(string name, string value, Store store, Index index)
        {
            L48::Lucene.Net.Documents.FieldType type = new L48::Lucene.Net.Documents.FieldType
            {
                IsStored = store != Store.NO,
                IsIndexed = index != Index.NO,
                IsTokenized = index == Index.TOKENIZED,
                OmitNorms = index == Index.NO_NORMS
            };
            inner = new L48::Lucene.Net.Documents.Field(name, value, type);
        }
    }
}

namespace Lucene.Net.Index
{
    using Lucene.Net.Analysis;
    using Lucene.Net.Documents;
    using Writer = L48::Lucene.Net.Index.IndexWriter;

    public class Term
    {
        internal L48::Lucene.Net.Index.Term inner;

        public Term(string fld, string text)
        {
            inner = new L48::Lucene.Net.Index.Term(fld, text);
        }
    }

    /// <summary>2.x 的读取器可删除文档：第一次删除时取得写锁（4.8 的 IndexWriter），Close 时提交</summary>
    public class IndexReader
    {
        internal L48::Lucene.Net.Index.IndexReader inner;
        private L48::Lucene.Net.Store.Directory directory;
        private Writer writer;

        public static bool IndexExists(string path)
        {
            return L48::Lucene.Net.Index.DirectoryReader.IndexExists(L48::Lucene.Net.Store.FSDirectory.Open(path));
        }

        public static IndexReader Open(string path)
        {
            return Open(Store.FSDirectory.GetDirectory(path, false));
        }

        public static IndexReader Open(Store.Directory directory)
        {
            return new IndexReader { directory = directory.inner, inner = L48::Lucene.Net.Index.DirectoryReader.Open(directory.inner) };
        }

        public int MaxDoc()
        {
            return inner.MaxDoc;
        }

        public void DeleteDocument(int docNum)
        {
            Writer().TryDeleteDocument(inner, docNum);
        }

        public int DeleteDocuments(Term term)
        {
            int count = new L48::Lucene.Net.Search.IndexSearcher(inner).Search(new L48::Lucene.Net.Search.TermQuery(term.inner), 1).TotalHits;
            Writer().DeleteDocuments(term.inner);
            return count;
        }

        public void Close()
        {
            writer?.Dispose();
            inner.Dispose();
        }

        private Writer Writer()
        {
            if (writer == null)
            {
                writer = new Writer(directory, new L48::Lucene.Net.Index.IndexWriterConfig(LuceneVersion.LUCENE_48, null) { OpenMode = L48::Lucene.Net.Index.OpenMode.APPEND });
                inner.Dispose();
                inner = L48::Lucene.Net.Index.DirectoryReader.Open(writer, true); // 文档编号与所打开的提交点相同
            }
            return writer;
        }
    }

    public class MultiReader : IndexReader
    {
        public MultiReader(IndexReader[] subReaders)
        {
            inner = new L48::Lucene.Net.Index.MultiReader(subReaders.Select(r => r.inner).ToArray());
        }
    }

    public class IndexWriter
    {
        internal Writer inner;

        public IndexWriter(string path, Analyzer a, bool create)
        {
            L48::Lucene.Net.Index.IndexWriterConfig config = new L48::Lucene.Net.Index.IndexWriterConfig(LuceneVersion.LUCENE_48, a.inner);
            config.OpenMode = create ? L48::Lucene.Net.Index.OpenMode.CREATE : L48::Lucene.Net.Index.OpenMode.APPEND;
            inner = new Writer(L48::Lucene.Net.Store.FSDirectory.Open(path), config);
            if (create)
            {
                inner.Commit(); // 2.x 新建时即写出空索引
            }
        }

        public void SetUseCompoundFile(bool value)
        {
            inner.Config.UseCompoundFile = value;
        }

        public void SetMaxBufferedDocs(int maxBufferedDocs)
        {
            inner.Config.MaxBufferedDocs = maxBufferedDocs;
        }

        // 4.8 无字段长度上限，默认合并策略亦无这两项：不做任何事
        public void SetMaxFieldLength(int maxFieldLength) { }
        public void SetMergeFactor(int mergeFactor) { }
        public void SetMaxMergeDocs(int maxMergeDocs) { }

        public void AddDocument(Document doc)
        {
            inner.AddDocument(doc.inner);
        }

        public void Optimize()
        {
            inner.ForceMerge(1);
        }

        public void Close()
        {
            inner.Dispose();
        }
    }

    public class IndexModifier : IndexWriter
    {
        public IndexModifier(string path, Analyzer analyzer, bool create) : base(path, analyzer, create) { }

        public void DeleteDocuments(Term term)
        {
            inner.DeleteDocuments(term.inner);
        }
    }
}

namespace Lucene.Net.Search
{
    using Lucene.Net.Documents;
    using Lucene.Net.Index;

    public class Query
    {
        internal L48::Lucene.Net.Search.Query inner;
    }

    public class SortField
    {
        public const int STRING = 3;

        internal L48::Lucene.Net.Search.SortField inner;

        /// <summary>type 只有 STRING</summary>
        public SortField(string field, int type, bool reverse)
        {
            // The type argument is ignored and every field sorts as a string here, whereas
            // Lucene.Net 2.x sorts by the type given, so INT or FLOAT would compare parsed numbers
            // rather than text.
            inner = new L48::Lucene.Net.Search.SortField(field, L48::Lucene.Net.Search.SortFieldType.STRING, reverse);
        }
    }

    public class Sort
    {
        internal L48::Lucene.Net.Search.Sort inner;

        public Sort(SortField field)
        {
            inner = new L48::Lucene.Net.Search.Sort(field.inner);
        }
    }

    public class Searcher
    {
        internal L48::Lucene.Net.Search.IndexSearcher inner;
        internal IndexReader reader; // 由路径打开的读取器归搜索器所有，同 2.x

        public Hits Search(Query query, Sort sort)
        {
            return new Hits(inner, inner.Search(query.inner, Math.Max(1, inner.IndexReader.MaxDoc), sort.inner).ScoreDocs);
        }

        public void Close()
        {
            reader?.Close();
        }
    }

    public class IndexSearcher : Searcher
    {
        public IndexSearcher(string path)
        {
            reader = IndexReader.Open(path);
            inner = new L48::Lucene.Net.Search.IndexSearcher(reader.inner);
        }

        public IndexSearcher(IndexReader r)
        {
            inner = new L48::Lucene.Net.Search.IndexSearcher(r.inner);
        }
    }

    public class Hits
    {
        private readonly L48::Lucene.Net.Search.IndexSearcher searcher;
        private readonly L48::Lucene.Net.Search.ScoreDoc[] scoreDocs;

        internal Hits(L48::Lucene.Net.Search.IndexSearcher searcher, L48::Lucene.Net.Search.ScoreDoc[] scoreDocs)
        {
            this.searcher = searcher;
            this.scoreDocs = scoreDocs;
        }

        public int Length()
        {
            return scoreDocs.Length;
        }

        public Document Doc(int n)
        {
            return new Document { inner = searcher.Doc(scoreDocs[n].Doc) };
        }
    }
}

namespace Lucene.Net.QueryParsers
{
    using Lucene.Net.Analysis;
    using Lucene.Net.Search;

    public class QueryParser
    {
        internal L48::Lucene.Net.QueryParsers.Classic.QueryParser inner;

        public Query Parse(string query)
        {
            return new Query { inner = inner.Parse(query) };
        }
    }

    public class MultiFieldQueryParser : QueryParser
    {
        public MultiFieldQueryParser(string[] fields, Analyzer analyzer)
        {
            // 分析器切成多个词的关键词作短语查询，同 2.x
            inner = new L48::Lucene.Net.QueryParsers.Classic.MultiFieldQueryParser(LuceneVersion.LUCENE_48, fields, analyzer.inner) { AutoGeneratePhraseQueries = true };
        }
    }
}

namespace Lucene.Net.Highlight
{
    using Lucene.Net.Analysis;
    using Lucene.Net.Search;
    using Highlight = L48::Lucene.Net.Search.Highlight;

    public class SimpleHTMLFormatter
    {
        internal Highlight.SimpleHTMLFormatter inner;

        public SimpleHTMLFormatter(string preTag, string postTag)
        {
            inner = new Highlight.SimpleHTMLFormatter(preTag, postTag);
        }
    }

    public class QueryScorer
    {
        internal Highlight.QueryScorer inner;

        public QueryScorer(Query query)
        {
            inner = new Highlight.QueryScorer(query.inner);
        }
    }

    public class SimpleFragmenter
    {
        internal Highlight.SimpleFragmenter inner;

        public SimpleFragmenter(int fragmentSize)
        {
            inner = new Highlight.SimpleFragmenter(fragmentSize);
        }
    }

    public class Highlighter
    {
        private readonly Highlight.Highlighter inner;

        public Highlighter(SimpleHTMLFormatter formatter, QueryScorer fragmentScorer)
        {
            inner = new Highlight.Highlighter(formatter.inner, fragmentScorer.inner);
        }

        public void SetTextFragmenter(SimpleFragmenter fragmenter)
        {
            inner.TextFragmenter = fragmenter.inner;
        }

        public string GetBestFragments(TokenStream tokenStream, string text, int maxNumFragments, string separator)
        {
            return inner.GetBestFragments(tokenStream.inner, text, maxNumFragments, separator);
        }
    }
}
