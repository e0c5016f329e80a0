/*
 * Turns rows of string arrays into typed records, and turns objects back into rows of strings.
 * RecordSet builds a RecordSelector of column headers from the leading lines of the first table
 * and wraps every later non-null row in a Record that points back to its owner. Records read
 * values through column selectors, which the owner caches by label, default and type. RecordSet
 * can also compile a class generated from the headers and map records to instances of it, or fill
 * a DataTable with one row per record. TextTableCore and its two subclasses go the other way: they
 * emit header lines made by the format plus one string row per source object, and can save that
 * output or expose it as a grid whose columns cannot be changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;
using PelsaVan.IO;
using System.IO;
using System.Reflection;

namespace PelsaVan.IO
{
    /// <summary>
    ///ストリームを保持区コレクションとそれから文字列配列を列挙する機能を保持するクラス。
    ///ストリームは内部実装として永続化してもしなくても良い
    /// </summary>
    public class RecordSet : PelsaVanCore.NonElement, IEnumerable<RecordSet.Record>, IEnumerable 
    {
        /// <summary>
        /// One row of a RecordSet, holding the constructor's string array by reference, with Dim
        /// equal to its length. Values are read by label through the owning set's cached selectors.
        /// </summary>
        public sealed class Record : Numerics.Vector<string>, IComposite<string[]>
        {
            private readonly string[] _array;
            private readonly RecordSet _owner;

            internal Record(string[] array, RecordSet owner) : base(Numerics.TensorTypes.Column)
            {
                _array = array;
                _owner = owner;
            }

            public RecordSet RecordSet { get { return _owner; } }
            public string[] Array { get { return _array; } }
            string[] IComposite<string[]>.Base { get { return _array; } }

            public sealed override int Dim { get { return _array.Length; } }
            /// <summary>
            /// An index below zero or at or past the array length gives null instead of throwing.
            /// For example, with a 3-element row and 5 headers, indices 3 and 4 read as null.
            /// </summary>
            protected sealed override string GetItemCore(int i)
            {
                //文字配列なので基底基底辺の配列にアクセスする。
                return i < 0 || _array.Length <= i ? null : _array[i];
            }

            /// <summary>
            /// ラベル名又はindexで値を取る
            /// </summary>
            /// <typeparam name="T">対象の値のタイプ</typeparam>
            /// <param name="label">取得する値に対するラベル</param>
            /// <param name="default">値が取得できないときに返すデフォルト値</param>
            /// <returns></returns>
            public T Get<T>(object label, T @default)
            {
                // When the owner yields no selector for the label, the default is returned and the
                // row is not read.
                var selector = RecordSet.GetCore(label, @default);
                if (selector == null) return @default;
                return selector.ToValue(_array);
            }
        }

        /// <summary>
        /// Cache key for GetCore made of the label, the default value and the requested type. Two
        /// Get calls with the same label but a different default or type get separate entries.
        /// </summary>
        private struct SelectorKey
        {
            readonly object _main_key;
            readonly object _sub_key;
            private readonly Type _type;

            public SelectorKey(object main, object sub, Type type)
            {
                _main_key = main;
                _sub_key = sub;
                _type = type;
            }

            public override bool Equals(object obj)
            {
                // Requires the exact struct type and unboxes it before comparing fields. A null
                // field equals only a null field.
                if (obj == null || obj.GetType() != typeof(SelectorKey))
                    return false;
                var key = (SelectorKey)obj;
                return
                    _type.Equals(key._type) &&
                    (_main_key == null ? key._main_key == null : _main_key.Equals(key._main_key)) &&
                    (_sub_key == null ? key._sub_key == null : _sub_key.Equals(key._sub_key));
            }

            public override int GetHashCode()
            {
                // The hash is built from the same three fields that Equals compares, so equal keys
                // always hash the same.
                return _type.GetHashCode() |
                    (_main_key == null ? 0 : _main_key.GetHashCode()) |
                    (_sub_key == null ? 0 : _sub_key.GetHashCode());
            }
        }

        /// <summary>
        /// Filled on demand by GetCore and never cleared here. An entry can hold a null selector
        /// when the headers found no match.
        /// </summary>
        private readonly IDictionary<SelectorKey, ColumnSelector> _selector_cash = new Dictionary<SelectorKey, ColumnSelector>();

        /// <summary>
        /// A deferred query over the source rows. Each enumeration runs it again and creates new
        /// Record objects, so the source must be re-readable if the set is enumerated more than
        /// once.
        /// </summary>
        private readonly IEnumerable<Record> _records;
        private readonly RecordSelector _headers;
        private readonly ColumnHeaderFormat _format;
        /// <summary>
        /// The column count at construction. ToDataTableSetter can later add headers, and
        /// InitialHeaders and AddRecord's default filter use this count to keep only the original
        /// columns.
        /// </summary>
        private readonly int _initial_column_count;

        /// <summary>
        /// 元になるファイル情報
        /// </summary>
        public FileInfo MainFile { get; set; }


        IEnumerator<Record> IEnumerable<Record>.GetEnumerator() { return _records.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _records.GetEnumerator(); }

        /// <summary>
        /// ヘッダーの一覧
        /// </summary>
        public RecordSelector Headers { get => _headers; }

        /// <summary>
        /// 最初から会ったヘッダーの一覧
        /// </summary>
        public IEnumerable<ColumnSelector> InitialHeaders { get => _headers.Take(InitialColumnCount); }

        public ColumnHeaderFormat Format { get => _format; }

        public int InitialColumnCount { get => _initial_column_count; }

        /// <summary>
        /// Returns a cached selector when one of the right generic type is stored. A stored null
        /// fails the cast, so an unmatched label is looked up in the headers again on every call
        /// and the result overwrites the entry.
        /// </summary>
        private ColumnSelector<T> GetCore<T>(object label, T @default)
        {
            var key = new SelectorKey(label, @default, typeof(T));
            ColumnSelector core;
            ColumnSelector<T> result;
            if (_selector_cash.TryGetValue(key, out core))
            {
                result = core as ColumnSelector<T>;
                if (result != null)
                    return result;
            }
            result = _headers.GetSelector<T>(label, @default, true);
            _selector_cash[key] = result;
            return result;
        }

        /// <summary>
        /// 記録直接生成用コンストラクタ
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="format"></param>
        /// <param name="records"></param>
        public RecordSet(RecordSelector headers, ColumnHeaderFormat format, IEnumerable<string[]> records)
        {
            Checker.ArgumentNotNull(headers);
            Checker.ArgumentNotNull(format);
            Checker.ArgumentNotNull(records);
            _headers = headers;
            _format = format;
            // Null rows are dropped silently. Each remaining row is wrapped with this set as
            // owner, so Record.Get can reach the cache.
            _records = records.Where(array => array != null).Select(array => new Record(array, this));
            // Captured after the headers are assigned, so it reflects the headers exactly as
            // passed in.
            _initial_column_count = _headers.ColumnCount;
        }

        /// <summary>
        /// The headers are made from the first table, and the records of every table follow its
        /// header lines.
        /// </summary>
        RecordSet(ColumnHeaderFormat format, IEnumerable<IEnumerable<string[]>> tables, double checkTypeValidRatio, IEnumerable<Type> typeOther)
            : this(
            new RecordSelector(format.MakeColumnHeaders(tables.First().ToArray(), checkTypeValidRatio, typeOther)),
            format,
            tables.SelectMany(table => table.Skip(format.FirstRecordLine)))
        { }

        /// <summary>
        /// A null format falls back to ColumnAt0. Headers come from the first table only, which is
        /// read once into an array for header inference and again for its records, skipping
        /// format.FirstRecordLine lines. An empty tables sequence makes First throw
        /// InvalidOperationException.
        /// </summary>
        public RecordSet(
            IEnumerable<IEnumerable<string[]>> tables,
            ColumnHeaderFormat format = null,
            double checkTypeValidRatio = double.NaN,
            IEnumerable<Type> typeOther = null)
            : this(
            format ?? ColumnHeaderFormat.ColumnAt0,
            tables,
            checkTypeValidRatio,
            typeOther)
        { }

        /// <summary>
        /// Wraps the single table as a one-element sequence of tables and delegates, so the same
        /// header and skip rules apply as for several tables.
        /// </summary>
        public RecordSet(
            IEnumerable<string[]> table,
            ColumnHeaderFormat format = null,
            double checkTypeValidRatio = double.NaN,
            IEnumerable<Type> typeOther = null)
            : this(
            TypeInference.Cash(table).Repeat(1),
            format,
            checkTypeValidRatio,
            typeOther)
        { }

        /// <summary>
        /// ヘッダー情報から動的に型を生成し、各レコードをその型のオブジェクトに変換する
        /// </summary>
        /// <param name="name"></param>
        /// <param name="compilerOptions"></param>
        /// <param name="outputCode"></param>
        /// <returns></returns>
        public IEnumerable<object> ToObjects(
            string name = "MyRecordClass",
            CompilerOptions compilerOptions = CompilerOptions.CommonStrong,
            FileInfo outputCode = null)
        {
            Checker.ArgumentNotNull(name);
            // The name is converted to Pascal form before the type is defined, so the generated
            // class name can differ from the argument.
            name = name.ToPascalPhrase(StringCompareOptions.ComplexComparisonWithHyphen);
            // マジック用の動的型
            var buildType = ModuleInfo.DefineType("PelsaVan", name, typeof(DynamicCandicate<>));
            // The builder taken here is turned back into the source text by ReturnString after the
            // headers have written the class code into it.
            var code = Text.StaticStringBuilder.ToWriter(Text.StaticStringBuilder.Take());
            Headers.WriteClassCode(code, buildType, true);
            var sourceCode = Text.StaticStringBuilder.ReturnString(code);
            CSharpDLLCompiler compiler = new CSharpDLLCompiler(buildType.Name + "Lib", compilerOptions);
            Assembly ass;
            // With an output file, the source is saved under the same name with a .cs extension,
            // and the compiler reads it from that file. Otherwise the source string is compiled
            // directly. Either way, compiler messages go to Consoles.Error.
            if (outputCode != null)
            {
                var file = outputCode.ChangeName((n, ext) => n + ".cs", FileExtensionOptions.Single);
                Files.Text(Encoding.UTF8).Base.Save(file, sourceCode, FileOpenOptions.Backup);
                ass = compiler.Compile(Consoles.Error, file);
            }
            else
                ass = compiler.Compile(Consoles.Error, sourceCode);

            // The selector is made on a copy of the headers, and the first type found in the
            // compiled assembly is used as the target.
            RecordSelector headCopy = new RecordSelector(Headers);
            Assembly lastAss = ass;

            var selector = headCopy.MakeSelector(lastAss.GetTypes().First(), null);
            // No selector means no mapping could be made, so an empty sequence is returned instead
            // of null.
            if (selector == null) return Enumerable.Empty<object>();
            // Deferred: records are read and converted only when the result is enumerated, and
            // again on each enumeration.
            var result =
                this.Select(r => selector.ToValueBase(r));
            return result;
        }



        /// <summary>
        /// When no table is given, a new one named DataTable is created. The setter is built once,
        /// then each record writes its column values and AddToTable commits them as a row.
        /// </summary>
        public DataTable ToDataTable(DataTable table = null)
        {
            table = table ?? new DataTable("DataTable");
            Action<Record> action = ToDataTableSetter(table);
            foreach (var record in this)
            {
                action(record);
                table.Setter.AddToTable();
            }
            return table;
        }
        private Action<Record> ToDataTableSetter(DataTable table)
        {
            // Pairs each header with an existing column of the same name and value type, compared
            // with CurrentCulture, or with a new column created from the header.
            var containTables = Headers.ZipValue(head =>
                table.Columns.GetColumn(head.Name, head.ValueType, StringComparer.CurrentCulture) ?? DataColumnCore.Create(head, table))
                .ToArray();

            // Columns already in the table but missing from the headers are added to this set's
            // Headers. This changes the headers for later calls, but InitialColumnCount still
            // excludes them.
            var newTables = table.Columns.Where(col => !((IEnumerable<IDataHead>)Headers).Contains(col))
                .Select(col => TypeInference.Cash(Headers.Add(col, null)).WithValue(col))
                .ToArray();


            // Keeps only pairs whose column can be cast down to DataColumnCore of the header's
            // value type. Other columns get no setter and stay unset for every row.
            var predicate = containTables.Concat(newTables).Where(p => p.Value.GetType().IsDownCastableTo(
                typeof(DataColumnCore<string>).ChangeGenerics(p.Key.ValueType), false
                ));
            // Calls SetColumnAction through reflection, closed over each header's value type,
            // because the types are known only at run time. The lambda only names the method and
            // is never run.
            var actions = predicate.Select(pair => ModuleInfo.InvokeStaticMethod<Action<Record>>(
                () => SetColumnAction<string>(null, null),
                pair.Key.ValueType,
                new object[] { pair.Key, pair.Value })).ToArray();
            // Runs every column setter in order for one record. The caller then adds the row.
            return record =>
            {
                foreach (var a in actions)
                    a(record);
            };
        }
        /// <summary>
        /// The column's setter adapter is fetched once. Each call reads the record's value through
        /// the selector and assigns it to the adapter.
        /// </summary>
        static Action<Record> SetColumnAction<T>(ColumnSelector<T> selector, DataColumnCore<T> column)
        {
            var adapter = column.GetSetter();
            return record => adapter.Value = selector.ToValue(record);
        }

        public override string ToString()
        { return this.ToTypeString(); }
    }


    /// <summary>
    /// Base for tables that produce string rows. Subclasses supply Headers and CoreText, and
    /// enumeration joins them with header lines formatted by Format.
    /// </summary>
    public abstract class TextTableCore : PelsaVanCore.NonElement, IEnumerable<string[]>
    {
        private ColumnHeaderFormat _format;

        public abstract IEnumerable<IDataHead> Headers { get; }
        public abstract IEnumerable<string[]> CoreText { get; }

        internal TextTableCore(ColumnHeaderFormat format)
        {
            Checker.ArgumentNotNull(format, 2);
            _format = format;
        }

        public virtual GridCollectionCore<string> ToGridCollection(bool expand = true)
        { return new GridCollection(this, expand); }


        public ColumnHeaderFormat Format
        {
            get => _format;
            set => _format = value;
        }


        /// <summary>
        /// Defaults to CSV output. When checkOutput is positive, that many lines, header lines
        /// included, are shown first. Any non-empty input cancels the save and returns the file
        /// argument, which may be null.
        /// </summary>
        public FileInfo Save(ITextValueIO io = null, FileInfo file = null, int checkOutput = 0)
        {
            io = io ?? Files.Csv();
            if (checkOutput > 0)
            {
                Console.WriteLine("Output Table " + (file?.Name ?? ""));
                Consoles.WriteTable(this.Take(checkOutput));
                Console.Write("Push ENTER only to continue >");
                if (Console.ReadLine().Length > 0) return file;
            }
            var option = FileOpenOptions.Backup;
            // Without a file, the io picks one. If it returns null, nothing is saved and null is
            // returned.
            file = file ?? io.GetFile(option);
            if (file != null)
                io.Save(file, this, option);
            return file;
        }

        /// <summary>
        /// Returns the same writer so calls can be chained.
        /// </summary>
        public TableWriter Save(TableWriter writer)
        {
            Checker.ArgumentNotNull(writer);
            writer.WriteTable(this);
            return writer;
        }





        public IEnumerator<string[]> GetEnumerator()
        {
            // Built again on each enumeration from the current Headers and CoreText, so columns
            // registered later appear in later output.
            var result = CoreText.ConcatInFirst(Format.MakeOutputHeaders(Headers).ToArrayCast()).GetEnumerator();
            return result;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }



        public sealed override string ToString()
        { return this.ToTypeString(); }


        /// <summary>
        /// Grid view that blocks every column-level add, insert and remove and passes row
        /// operations to the base. Column headers come from the table.
        /// </summary>
        private sealed class GridCollection : PelsaVan.Collections.Generic.GridCollection<string>
        {
            private TextTableCore _table;

            public GridCollection(TextTableCore table, bool expand) : base(table, true, expand)
            {
                Checker.ArgumentNotNull(table);
                _table = table;
            }

            public sealed override bool Addable(bool onColumn)
            {
                if (onColumn) return false;
                return base.Addable(onColumn);
            }
            public sealed override bool Insertable(bool onColumn)
            {
                if (onColumn) return false;
                return base.Insertable(onColumn);
            }
            public sealed override bool Removable(bool onColumn)
            {
                if (onColumn) return false;
                return base.Removable(onColumn);
            }
            public sealed override void Insert(int index, IEnumerable<string> newLine, bool onColumn)
            {
                if (onColumn) return;
                base.Insert(index, newLine, onColumn);
            }
            public sealed override void Remove(int index, bool onColumn)
            {
                if (onColumn) return;
                base.Remove(index, onColumn);
            }
            protected sealed override IDataHead Header(int index, bool ofColumn)
            {
                // Out-of-range column indices give null through ElementAtOrDefault.
                if (ofColumn)
                    return _table.Headers.ElementAtOrDefault(index);
                else return base.Header(index, ofColumn);
            }

        }
    }

    /// <summary>
    /// Table whose columns are pairs of a header and a function that turns a source object into a
    /// cell string. Columns appear in the order they were added.
    /// </summary>
    public sealed class TextTable<T> : TextTableCore
    {
        private readonly IEnumerable<T> _core;
        private readonly List<KeyValuePair<IDataHead, Func<T, string>>> _selectors =
            new List<KeyValuePair<IDataHead, Func<T, string>>>();

        internal TextTable(ColumnHeaderFormat format, IEnumerable<T> core) : base(format)
        {
            Checker.ArgumentNotNull(core, 2);
            _core = core;
        }

        public sealed override IEnumerable<IDataHead> Headers
        { get => _selectors.SelectKey(); }
        public sealed override IEnumerable<string[]> CoreText
        {
            get
            {
                // Deferred: each row calls every registered selector when the text is enumerated.
                var result = _core.Select(rec =>
                        _selectors.SelectValue().Select(selector => selector(rec))
                        .ToArray());
                return result;
            }
        }

        public IEnumerable<T> CoreData { get => _core; }


        /// <summary>
        /// 対象のオブジェクトをデータラベルでラムダ式として使えるようにして登録する。
        /// </summary>
        /// <typeparam name="TResult">値のタイプ</typeparam>
        /// <param name="label">値のラベル</param>
        /// <param name="selector">対象オブジェクト -> 値の関数</param>
        /// <param name="toString">ToStringの代わりに使う文字列化の関数</param>
        /// <param name="dataHeadKeysPairs">省略したDataHeadKeyを文字列対で補填する</param>
        /// <returns></returns>
        public TextTable<T> Add<TResult>(
            object label,
            Func<T, TResult> selector,
            Func<TResult, string> toString = null,
            params KeyValuePair<string, string>[] dataHeadKeysPairs)
        {
            Checker.ArgumentNotNull(label);
            var text = label.ToString();
            Checker.ArgumentTrue(text != null);
            Checker.ArgumentNotNull(selector);
            // Without a formatter, values are turned into text by the converter that
            // ValueConverters gives for TResult.
            toString = toString ?? ValueConverters.ToStringFunc<TResult>();
            return Add(text.ToDataHead(typeof(TResult), dataHeadKeysPairs)
                , record => toString(selector(record)));
        }
        /// <summary>
        /// 対象のオブジェクトをデータ式をラベルにしてラムダ式として使えるようにして登録する。
        /// </summary>
        /// <typeparam name="TResult">値のタイプ</typeparam>
        /// <param name="ex">値のラベルを兼ねた式ツリー</param>
        /// <param name="toString">ToStringの代わりに使う文字列化の関数</param>
        /// <param name="dataHeadKeysPairs">省略したDataHeadKeyを文字列対で補填する</param>
        /// <returns></returns>
        public TextTable<T> Add<TResult>(
            System.Linq.Expressions.Expression<Func<T, TResult>> ex,
            Func<TResult, string> toString = null,
            params KeyValuePair<string, string>[] dataHeadKeysPairs)
        {
            Checker.ArgumentNotNull(ex);
            // The label is the expression text with the parameter name removed. If the body
            // renders as x.Price, the label becomes Price.
            var name = ex.Body.ToFormulationText().Replace(ex.Parameters[0].Name + ".", "").Replace(ex.Parameters[0].Name, "");
            Func<T, TResult> del = ex.Compile();
            return Add<TResult>(name, del, toString, dataHeadKeysPairs);
        }

        /// <summary>
        /// ヘッダーと対象オブジェクトを文字列化する関数を登録する。
        /// </summary>
        /// <param name="header">値のヘッダー</param>
        /// <param name="selector">対象オブジェクト -> 文字列の関数</param>
        /// <returns></returns>
        public TextTable<T> Add(IDataHead header, Func<T, string> selector)
        {
            Checker.ArgumentNotNull(header);
            Checker.ArgumentNotNull(selector);
            // Appended with no duplicate check, so adding the same header twice gives two columns.
            _selectors.Add(selector.WithKey(header));
            return this;
        }

        /// <summary>
        /// オブジェクトの値から配列を作成するセレクタを登録する
        /// </summary>
        /// <param name="selector"></param>
        /// <returns></returns>
        public TextTable<T> AddRecord(RecordSet original, Func<T, RecordSet.Record> selector, Func<ColumnSelector, bool> predicate = null)
        {
            Checker.ArgumentNotNull(original);
            Checker.ArgumentNotNull(selector);
            // The default filter keeps columns whose Index is below the original column count.
            // With 5 initial columns, indices 0 to 4 are kept and headers added later are skipped.
            predicate = predicate ?? (cs => cs.Index < original.InitialColumnCount);
            foreach (ColumnSelector column in original.Headers.Where(predicate))
                Add(column, record => column.ExtractValuePlus(selector(record)));
            return this;
        }
    }
    /// <summary>
    /// Table whose whole row is written by one ColumnSelector. Its headers are that selector's
    /// RecordSelector.
    /// </summary>
    internal sealed class TextTableSelectors<T> : TextTableCore
    {
        private readonly IEnumerable<T> _core;
        private readonly ColumnSelector<T> _selector;

        internal TextTableSelectors(ColumnHeaderFormat format, IEnumerable<T> core, ColumnSelector<T> selector) : base(format)
        {
            Checker.ArgumentNotNull(core, 2);
            Checker.ArgumentNotNull(selector, 2);
            _core = core;
            _selector = selector;
        }

        public IEnumerable<T> CoreData { get => _core; }


        public sealed override IEnumerable<IDataHead> Headers
        { get => _selector.RecordSelector; }
        public sealed override IEnumerable<string[]> CoreText
        {
            get
            {
                var result = _core.Select(value =>
                {
                    // A new array sized to the header count is made for each value, and FromValue
                    // fills it, so rows share no storage.
                    var built = new string[_selector.RecordSelector.ColumnCount];
                    _selector.FromValue(value, built);
                    return built;
                });
                return result;
            }
        }
    }

}
