/*
 * Records which header key name sits on each of up to 16 header lines above a text table's data
 * records, and the line where records begin. The constructors stack a fixed set of keys directly
 * above the first record. SetLineIndexes instead guesses the lines from sample text, using a chain
 * of searches that share a set of lines already claimed. Every name write goes through
 * SetHeaderSwaping, so each name ends up in at most one slot. MakeColumnHeaders turns header lines
 * into per-column dictionaries keyed by those names, and MakeOutputHeaders rebuilds header lines
 * from column heads for writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Xml;
using PelsaVan.Text;
using PelsaVan.IO;
using System.Runtime.InteropServices;
using PelsaVan.ComponentModel;
using System.Text.RegularExpressions;
using PelsaVan.Collections.Generic;
namespace PelsaVan.IO {
    /// <summary>
    /// Serialization is custom: only the header names, the first-record line and the label line are
    /// stored.
    /// </summary>
    [Serializable]
    public class ColumnHeaderFormat : PelsaVan.ComponentModel.PelsaVanCore.NonElement,System.Runtime.Serialization.ISerializable {
        /// <summary>
        /// There are 16 slots, numbered 0 to 15, and 15 also serves as a bit mask. Indexer reads
        /// and FirstRecordLine therefore wrap instead of throwing; for example, 17 &amp; 15 gives
        /// 1.
        /// </summary>
        const int __header_max = 15;
        const int __header_count = 16;
        const String __label_line = "Label";
        const String __first_record = "FirstRecord";
        const String __comparer = "EqualityComparer";
        const String __header_name = "Headers";
        /// <summary>
        /// Slot i holds the key name for header line i, and an empty string means the line is
        /// unnamed.
        /// </summary>
        readonly String[] _header_name;
        int _first_record;
        int _label_line;
        public static implicit operator ColumnHeaderFormat(Int32 value)=> new ColumnHeaderFormat(value);
        /// <summary>
        /// Labels on line 0 and records from line 1.
        /// </summary>
        public static ColumnHeaderFormat ColumnAt0 => new ColumnHeaderFormat(1);
        /// <summary>
        /// No header lines; columns are named A, B, C, ... as in a spreadsheet.
        /// </summary>
        public static ColumnHeaderFormat ExcelColumn => new ColumnHeaderFormat(-1);
        /// <summary>
        /// Every header line above the records: label, value type, exception text, exception,
        /// unit, converter and both convert modes.
        /// </summary>
        public static ColumnHeaderFormat Box => new ColumnHeaderFormat(8);
        public static PelsaVan.Data.DataHeadKeys Keys {
            get => PelsaVan.Data.DataHead.Keys;
        }
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            // These key strings must match the ones the deserializing constructor reads back.
            info.AddValue(__header_name, _header_name);
            info.AddValue(__first_record, _first_record);
            info.AddValue(__label_line, _label_line);
        }
        /// <summary>
        /// The starting state has the first-record line at 0, no label line (-1) and all 16 names
        /// empty.
        /// </summary>
        ColumnHeaderFormat() {
            _first_record = 0;
            _label_line = -1;
            _header_name = TypeInference.Cash("").Repeat(__header_count).ToArray();
        }
        ColumnHeaderFormat(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): this() {
            SerializableFunction.Get(info, __first_record, out _first_record);
            SerializableFunction.Get(info, __label_line, out _label_line);
            var headers = SerializableFunction.Get<string[]>(info, __header_name);
            // A missing array leaves every slot empty, and at most 16 stored names are copied.
            if (headers != null)
                for (var i = 0; (i < _header_name.Length) && (i < headers.Length); ++i)
                    SetHeaderSwaping(headers[i], i);
            // Both values are re-applied through the setters so the first-record line is masked
            // and Label ends up in exactly one slot. If the stored names contained Label,
            // _label_line was already moved to that slot by the loop above.
            FirstRecordLine = _first_record;
            LabelLine = _label_line;//重複チェック
        }
        /// <summary>
        /// A negative argument keeps the empty default state. Otherwise the counter is decremented
        /// once per key, so each key lands one line higher than the one before. With 8, records
        /// start at 8, Label is at 7, ValueType at 6, and so on down to TextConvertMode at 0.
        /// </summary>
        public ColumnHeaderFormat(Int32 firstRecord = 0): this() {
            if (firstRecord < 0)
                return;
            FirstRecordLine = firstRecord;
            LabelLine = --firstRecord;
            this[--firstRecord] = PelsaVan.Data.DataHead.Keys.ValueType;
            this[--firstRecord] = PelsaVan.Data.DataHead.Keys.ExceptionText;
            this[--firstRecord] = PelsaVan.Data.DataHead.Keys.Exception;
            this[--firstRecord] = PelsaVan.Data.DataHead.Keys.Unit;
            this[--firstRecord] = PelsaVan.Data.DataHead.Keys.Converter;
            this[--firstRecord] = PelsaVan.Data.DataHead.Keys.ValueConvertMode;
            this[--firstRecord] = PelsaVan.Data.DataHead.Keys.TextConvertMode;//詳細
        }
        /// <summary>
        /// Guesses each header line's role from the leading lines of a table. It overwrites the
        /// first-record line, the label line and five named slots.
        /// </summary>
        public void SetLineIndexes(IEnumerable<String[]> tableHeaderCandicates) {
            Checker.ArgumentNotNull(tableHeaderCandicates, 1);
            var lines = tableHeaderCandicates.Take(__header_count).ToArray();
            // An empty sequence makes this Max throw InvalidOperationException.
            var column_count = lines.Max(line => line.Length);
            // Seeding with -1 gives SearchStartLine a defined Max and stops a -1 ("not found")
            // result from counting as a real line. Each search adds its result, so no line is
            // claimed twice.
            var checked_lines = new HashSet<int> { -1 };
            // The order matters. The start line is searched only after the label line, and every
            // search after it looks only above the start line and skips lines already taken.
            var label_line = SearchLabelLine(lines, checked_lines);
            var start_line = SearchStartLine(lines, checked_lines);
            var type_line = SearchTypeLine(lines, start_line, checked_lines);
            var unit_line = SearchUnitLine(lines, start_line, checked_lines);
            var exception_line = SearchExceptionLine(lines, start_line, checked_lines);
            // Calling the same search a second time returns the next-fewest-character line,
            // because the first pick is now in the checked set.
            var comment_line = SearchExceptionLine(lines, start_line, checked_lines);
            var convert_line = SearchConvertLine(lines, start_line, checked_lines);
            FirstRecordLine = start_line;
            LabelLine = label_line;
            // A search that found nothing yields -1, which is out of range, so that key is cleared
            // from whatever slot held it.
            this[type_line] = PelsaVan.Data.DataHead.Keys.ValueType;
            this[exception_line] = PelsaVan.Data.DataHead.Keys.ExceptionText;
            this[comment_line] = PelsaVan.Data.DataHead.Keys.Exception;
            this[unit_line] = PelsaVan.Data.DataHead.Keys.Unit;
            this[convert_line] = PelsaVan.Data.DataHead.Keys.Converter;
            var int_no = 1;
            var float_no = 1;
            // Unnamed lines above the records whose cells are all numbers get numbered names, e.g.
            // the first all-integer line gets IntegerValue + 1.
            for (var i = 0; i < start_line; ++i) {
                if (this[i].Length == 0) {
                    // The hex pattern also accepts plain digit strings, so integer lines are
                    // tested before real-number lines.
                    if (lines[i].Select(item => item.Trim()).All(item => item.JustMatchTo(@"(\+|\-|)(0x|)[0-9a-fA-F]+")))
                        this[i] = PelsaVan.Data.DataHead.Keys.IntegerValue + int_no++;
                    else if (lines[i].Select(item => item.Trim()).All(item => item.JustMatchTo(@"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)")))
                        this[i] = PelsaVan.Data.DataHead.Keys.RealValue + float_no++;
                }
            }
        }
        /// <summary>
        /// Takes the unchecked lines with the most distinct cell texts and breaks ties by the
        /// longest total text. Of lines still tied, the last one wins. The result is -1 when every
        /// line is already checked.
        /// </summary>
        static Int32 SearchLabelLine(String[][] headers, HashSet<Int32> checkedLine) {
            var max = headers.Select(@record => @record.AggregateGroup(TypeInference.ReturnAs<String>, () => 0, (a, l, k) => a + 1, null))
                      .Indexed()
                      .Where(index => !checkedLine.Contains(index.Index))
                      .MaxBy(index => index.Element.Count)
                      .SelectIndex()
                      .MaxBy(index => headers[index].Select(item => item.Length).Sum())
                      .LastOrDefault(-1);
            checkedLine.Add(max);
            return max;
        }
        static Int32 SearchStartLine(String[][] headers, HashSet<Int32> checkedLine) {
            var max = checkedLine.Max();
            var scans = from count in (from @record in headers select @record.SelectMany()).Select(chars => chars.AggregateGroup(TypeInference.ReturnAs<Char>, () => 0, (a, l, k) => a + 1, null)).Indexed()
                        where count.Index > max
                        select count;
            // Each line is paired with the following line. Because the sequence is reversed,
            // LastOrDefault picks the earliest qualifying line.
            var line = scans.ZipOffset(new[] { 0, 1 })
                        .Reverse()
                        .Where(offset => 
                            (   (offset[0].Element.Count > 4) 
                             && PelsaVan.ComponentModel.OperationInfoDouble.Info.MayEquals(offset[0].Element.Count, offset[1].Element.Count, 10.0 / offset[1].Element.SelectValue().Sum())) 
                         || (offset[0].Element.Keys.All(c =>  (char.IsDigit(c) || ('a' <= c && c <= 'f' ) ||  ('A' <= c && c <= 'F') || c == '-' || c == '+' || c == '.' || c == ',' ))))
                        .Select(offset => offset[0].Index)
                        .LastOrDefault(headers.Length - 1);
            checkedLine.Add(line);
            return line;
        }
        /// <summary>
        /// Among unclaimed lines above the records, keeps those with the most cells that
        /// ToSpecialType recognizes. It then scores them by non-empty cells that are special types
        /// or capitalized names ToType resolves, and picks the first top scorer with a score above
        /// zero.
        /// </summary>
        static Int32 SearchTypeLine(String[][] headers, Int32 startLine, HashSet<Int32> checkedLine) {
            var type_line = headers.Indexed()
                            .TakeWhile(index => index.Index < startLine)
                            .Where(index => !checkedLine.Contains(index.Index))
                            .Select(index => index.ToKeyValue())
                            .MaxBy(index => index.Value.Select(item => item.Trim()).Where(item => PelsaVan.Data.DataHead.ToSpecialType(item) != null).Count())
                            .SelectValues(@record => @record.Select(item => item.Trim())
                                                            .Where(item => item.Length > 0)
                                                            .Where(item => PelsaVan.Data.DataHead.ToSpecialType(item) != null || ('A' <= item[0] && item[0] <= 'Z' && PelsaVan.Data.DataHead.ToType(item) != null))
                                                            .Count())
                            .Where(index => index.Value > 0)
                            .MaxBy(index => index.Value)
                            .Select(index => index.Key)
                            .FirstOrDefault(-1);
            checkedLine.Add(type_line);
            return type_line;
        }
        static Int32 SearchUnitLine(String[][] headers, Int32 startLine, HashSet<Int32> checkedLine) {
            // The first match of this character class in a cell is treated as a possible unit.
            var patterns = StringExtensions.Regex("[kmsecgKMSECGHz\\/]+", RegexOptions.Compiled);
            var unit_line = headers.Indexed()
                            .TakeWhile(index => index.Index < startLine)
                            .Where(index => !checkedLine.Contains(index.Index))
                            .Select(index => index.ToKeyValue())
                            .SelectValues(@record => @record.Select(item => TypeInference.Cash(patterns.Match(item)).WithValue(item)).Where(pair => pair.Key.Success || pair.Value.Length == 0).Select(pair => (pair.Value.Length == 0) ? 1 : (pair.Key.Length >= pair.Value.Length - 2 ? 2 : 0)).Sum())
                            .Where(index => index.Value > headers[index.Key].Length)
                            .MaxBy(index => index.Value)
                            .Select(index => index.Key)
                            .FirstOrDefault(-1);
            checkedLine.Add(unit_line);
            return unit_line;
        }
        static Int32 SearchExceptionLine(String[][] headers, Int32 startLine, HashSet<Int32> checkedLine) {
            var exception_line = headers.Indexed()
                                 .TakeWhile(index => index.Index < startLine)
                                 .Where(index => !checkedLine.Contains(index.Index))
                                 .Select(index => index.ToKeyValue())
                                 .Where(@record => @record.Value.Select(item => item.Trim()).All(item => !item.JustMatchTo(@"(\+|\-|)(0x|)[0-9a-fA-F]+") && !item.JustMatchTo(@"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)")))
                                 .SelectValues(@record => @record.SelectMany().Count())
                                 .MinBy(index => index.Value)
                                 .Select(index => index.Key)
                                 .FirstOrDefault(-1);
            checkedLine.Add(exception_line);
            return exception_line;
        }
        /// <summary>
        /// Picks the unclaimed line above the records that has the most cells containing "=&gt;",
        /// or -1 when no line has any.
        /// </summary>
        static Int32 SearchConvertLine(String[][] headers, Int32 startLine, HashSet<Int32> checkedLine) {
            var convert_line = headers.Indexed()
                               .TakeWhile(index => index.Index < startLine)
                               .Where(index => !checkedLine.Contains(index.Index))
                               .Select(index => index.ToKeyValue())
                               .SelectValues(@record => @record.Count(item => item.Contains("=>")))
                               .Where(index => index.Value > 0)
                               .MaxBy(index => index.Value)
                               .Select(index => index.Key)
                               .FirstOrDefault(-1);
            checkedLine.Add(convert_line);
            return convert_line;
        }
        /// <summary>
        /// Each header name is kept in at most one slot. Setting a name clears it everywhere else,
        /// and the slot's previous name moves to the lowest slot that held the new name. An index
        /// outside 0..15 only clears the name, and null or empty there does nothing.
        /// </summary>
        void SetHeaderSwaping(String name, Int32 index) {
            var range = Enumerable.Range(0, _header_name.Length);
            if (!range.Contains(index)) {
                if (name == null || name.Length == 0)
                    return;
                foreach (var i in range)
                    _header_name[i] = (_header_name[i] == name) ? "" : _header_name[i];
            } else {
                if (name == null || name.Length == 0) {
                    _header_name[index] = "";
                    return;
                }
                var before = _header_name[index];
                var none = -1;
                // Walking down from the top, the last slot cleared is the lowest one that held the
                // new name, so that slot takes the old name.
                foreach (var i in range.Where(i => _header_name[i] == name).Reverse()) {
                    _header_name[i] = "";//他部分の先頭
                    none = i;
                }
                if (none >= 0) {
                    _header_name[none] = before;//入れ替え
                    // When the displaced name is Label, the label line follows it to its new slot.
                    if (before == PelsaVan.Data.DataHead.Keys.Label)
                        _label_line = none;
                }
                _header_name[index] = name;//現在の位置のみ編集
                if (name == PelsaVan.Data.DataHead.Keys.Label)
                    _label_line = index;
            }
        }
        public String this[Int32 headerIndex] {
            // Out-of-range reads wrap instead of throwing: index -1 reads slot 15 and index 16
            // reads slot 0.
            get => _header_name[headerIndex & __header_max] ?? ""; 
            set => SetHeaderSwaping(value, headerIndex);
        }
        public Int32 LabelLine {
            get => _label_line;
            set => SetHeaderSwaping( PelsaVan.Data.DataHead.Keys.Label, value);
        }
        public Int32 FirstRecordLine {
            get => _first_record;
            // Masked into 0 to 15, so 16 becomes 0, which makes MakeColumnHeaders detect the lines
            // again.
            set => _first_record = value & __header_max;
        }
        /// <summary>
        /// Label is answered from LabelLine. Any other key returns the first slot holding exactly
        /// that name, or -1.
        /// </summary>
        public Int32 IndexOf(String key) {
            Checker.ArgumentNotNull(key, 1);
            return (key == PelsaVan.Data.DataHead.Keys.Label) ? LabelLine : (from head in _header_name.Indexed()
                    where head.Element == key
                    select head.Index)
                  .FirstOrDefault(-1);
        }
        /// <summary>
        /// Builds column heads from the header lines. A ratio from 0 to 1 additionally retypes each
        /// column from how its record cells parse.
        /// </summary>
        public PelsaVan.Data.DataHeadSet MakeColumnHeaders(IEnumerable<String[]> columns, Double checkTypeValidRatio = double.NaN, IEnumerable<System.Type> typeOther = null, Int32 enumMax = -1, System.Type enumOwnerType = null) {
            // A first-record line of 0 triggers detection. The sequence is then enumerated again
            // by Take and Skip, so it must yield the same lines each time.
            if (FirstRecordLine == 0)
                SetLineIndexes(columns);
            var headers = MakeColumnInfos(columns.Take(FirstRecordLine).ToArray()).ToArray().AsEnumerable();
            // NaN or a ratio outside 0 to 1 skips the record scan and keeps the header-declared
            // types.
            if (!double.IsNaN(checkTypeValidRatio) && 0.0 <= checkTypeValidRatio && checkTypeValidRatio <= 1.0) {
                var checkers = headers.Select(_ => new ColumnsParsableChecker(typeOther, enumMax)).ToArray();
                foreach (var record in columns.Skip(FirstRecordLine))
                    checkers.ZipKey(record).Eval(pair => pair.Value.Check(pair.Key));
                headers = headers.Zip(checkers, (info, checker) => checker.ChangeType(info, checkTypeValidRatio, enumOwnerType));
            }
            return new PelsaVan.Data.DataHeadSet(headers);
        }
        /// <summary>
        /// Unlike the first overload, every given line is treated as a header line, and no records
        /// are checked.
        /// </summary>
        public PelsaVan.Data.DataHeadSet MakeColumnHeaders(System.String[][] headers) {
            if (FirstRecordLine == 0)
                SetLineIndexes(headers);
            var headInfos = MakeColumnInfos(headers);
            var heads = new Data.DataHeadSet(headInfos);
            return heads;
        }
        /// <summary>
        /// Pads every line to the widest one with empty cells, then transposes lines into columns.
        /// Each column becomes a dictionary from slot name to cell text, which DataHead.FromHeaders
        /// turns into a head together with its column index.
        /// </summary>
        IEnumerable<PelsaVan.Data.IDataHead> MakeColumnInfos(System.String[][] headers) {
            Checker.ArgumentNotNull(headers, 2);
            Checker.ArgumentTrue(headers.All(line => line != null), 2);
            var max_column = headers.Max(line => line.Length);
            var headInfos = (from line in headers
                             select line.Concat(TypeInference.Cash("").Repeat(max_column - line.Length))).Zip()
                            .Select(column => (from head in column.Indexed()
                                               select TypeInference.Cash(this[head.Index]).WithValue(head.Element)).ToDictionary(null))
                            .Select((dict, index) => PelsaVan.Data.DataHead.FromHeaders(dict, index));
            return headInfos;
        }
        /// <summary>
        /// Produces one header record per header line, looked up in the table by that line's slot
        /// name.
        /// </summary>
        public IEnumerable<PelsaVan.Data.DataHeaderRecord> MakeOutputHeaders(PelsaVan.Data.DataTable data) {
            Checker.ArgumentNotNull(data, 1);
            return from i in Enumerable.Range(0, FirstRecordLine)
                   select data.Headers.GetHeader(this[i]);
        }
        /// <summary>
        /// Rebuilds each header line as a row of per-head values for that line's name, using empty
        /// text where a head has no value.
        /// </summary>
        public IEnumerable<String[]> MakeOutputHeaders(IEnumerable<PelsaVan.Data.IDataHead> headers)
            => from i in Enumerable.Range(0, FirstRecordLine)
               select (from head in headers.Where()
                       select PelsaVan.Data.DataSetExtensions.GetHeaderValue(head, this[i]) ?? "").ToArray();
        /// <summary>
        /// Gives "FirstRecord:n" followed by the quoted slot names of the header lines, with the
        /// label line marked by "@". Nothing is added after the count when there are no header
        /// lines.
        /// </summary>
        public override String ToString()
            => "FirstRecord:" + FirstRecordLine + ((FirstRecordLine <= 0) ? "" : " {" + Enumerable.Range(0, FirstRecordLine).Select(index => ((index == LabelLine) ? "@" : "") + "\"" + this[index] + "\"").ToSingleString(", ") + "}");
    }
}
