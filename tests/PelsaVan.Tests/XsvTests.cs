/*
 * Tests for table text formats and the file helpers built on them. Rows go through CSV, TSV and
 * fixed-width readers and writers, and through file IO objects from Files for text, binary, XML
 * serialization, images and data set schemes. Tables become records, data tables, dynamic objects
 * and sparse grids. Writers from TextWriters are checked for option flags, number formats, teeing
 * and exceptions. The rest covers byte encoding, encoding lookup, command lines, path and
 * extension helpers and backup files. Every test writes only to its own temporary directory, which
 * Dispose removes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.IO;
using PelsaVan.Numerics;
using PelsaVan.Text;
using Xunit;

namespace PelsaVan.Tests
{
    public class XsvTests : IDisposable
    {
        /// <summary>
        /// Writers end lines with Environment.NewLine, even when a format's own line break is "\n",
        /// so expected text is built with it.
        /// </summary>
        static readonly string NL = Environment.NewLine;
        /// <summary>
        /// xUnit creates one instance per test, so this folder belongs to a single test.
        /// </summary>
        readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "XsvTests-" + Guid.NewGuid().ToString("N")));

        public void Dispose() { _dir.Delete(true); }

        FileInfo NewFile(string name) => new FileInfo(Path.Combine(_dir.FullName, name));

        /// <summary>
        /// Plain cells with no separators, quotes or line breaks, so they round-trip in every
        /// format used below.
        /// </summary>
        static readonly string[][] Rows = { new[] { "a", "b" }, new[] { "1", "2" } };

        [Fact]
        public void RowsAreWrittenAsCsv()
        {
            var file = NewFile("rows.csv");
            // The Simple option writes bare fields, with each row ending in a newline, the last
            // one included.
            Files.Csv(Encoding.UTF8, XsvOptions.Simple).Save(file, Rows, FileOpenOptions.Save);
            Assert.Equal("a,b" + NL + "1,2" + NL, File.ReadAllText(file.FullName));
        }

        [Fact]
        public void CsvIsReadBackIntoRows()
        {
            var file = NewFile("rows.csv");
            var io = Files.Csv(Encoding.UTF8);
            io.Save(file, Rows, FileOpenOptions.Save);
            // Loading without options reads back the same cells row by row.
            Assert.Equal(Rows, io.Load(file, null).ToArray());
        }

        [Fact]
        public void FixedWidthTableIsWrittenAndRead()
        {
            // Each cell is padded to width 4 and right-aligned, with "|" between cells. So "ab"
            // becomes "  ab" and "c" becomes "   c".
            var format = new MatrixFormat(4, null, TextAlignment.Right, "|", "\n");
            var sw = new StringWriter();
            // Each Write call adds one cell. WriteLine ends the row.
            var table = TextWriters.Matrix(sw, format);
            table.Write("ab");
            table.Write("c");
            table.WriteLine();
            Assert.Equal("  ab|   c" + NL, sw.ToString());

            var file = NewFile("table.txt");
            var io = Files.Table(format, Encoding.UTF8, "txt");
            io.Save(file, Rows, FileOpenOptions.Save);
            // Reading the same fixed-width format trims the padding back to the original cells.
            Assert.Equal(Rows, io.Load(file, null).ToArray());
        }

        [Fact]
        public void TableWriterFramesATable()
        {
            var sw = new StringWriter();
            // WriteTable puts a blank line before and after the rows.
            TextWriters.Xsv(sw, XsvFormat.Csv).WriteTable(new[] { new[] { "a", "b" }, new[] { "c", "d" } });
            Assert.Equal(NL + "a,b" + NL + "c,d" + NL + NL, sw.ToString());
        }

        [Fact]
        public void WriterIsBuiltFromOptionFlags()
        {
            var sw = new StringWriter();
            // Flags pick the kind of writer: here CSV cells sent to baseWriter.
            var table = TextWriters.TableWriter(TextWriterOptions.JoinedOther | TextWriterOptions.Csv, baseWriter: sw);
            table.Write("x");
            table.Write("y");
            table.WriteLine();
            Assert.Equal("x,y" + NL, sw.ToString());

            var file = NewFile("log.txt");
            // The file is opened twice with Append and ends as "aa", so the second open adds to
            // the file instead of replacing it. Disposing each writer flushes its text.
            for (var i = 0; i < 2; i++)
                using (var writer = TextWriters.Writer(TextWriterOptions.File | TextWriterOptions.Append, outputFile: file))
                    writer.Write("a");
            Assert.Equal("aa", File.ReadAllText(file.FullName));
        }

        [Fact]
        public void UtilityWritersTeeAndThrow()
        {
            var a = new StringWriter();
            var b = new StringWriter();
            // BaseJointed copies every write to both writers.
            TextWriters.BaseJointed(a, b).Write("x");
            Assert.Equal("x", a.ToString());
            Assert.Equal("x", b.ToString());
            var error = new InvalidOperationException("e");
            // ErrorThrow rethrows the very exception instance it is given.
            Assert.Same(error, Assert.Throws<InvalidOperationException>(() => TextWriters.ErrorThrow.Write(error)));
        }

        [Fact]
        public void NumbersAreWrittenInTheGivenFormat()
        {
            var sw = new StringWriter();
            // An explicit realFormat decides how a double is written.
            TextWriters.Writer(TextWriterOptions.JoinedOther, realFormat: NumberFormats.DefaultDouble, baseWriter: sw).Write(1.5);
            Assert.Equal(NumberFormats.DefaultDouble.ToString(1.5), sw.ToString());
            // The number flag alone gives reals the real default and integers the integer one.
            var flagged = new StringWriter();
            // With only the number flag set, a double uses DefaultFloat and an int uses
            // DefaultInt, as the expected string spells out.
            var writer = TextWriters.Writer(TextWriterOptions.JoinedOther | TextWriterOptions.FormatedNumber, baseWriter: flagged);
            writer.Write(1.0 / 3);
            writer.Write(7);
            Assert.Equal(NumberFormats.DefaultFloat.ToString(1.0 / 3) + NumberFormats.DefaultInt.ToString(7L), flagged.ToString());
        }

        [Fact]
        public void TextFileAsLinesOrOneString()
        {
            var file = NewFile("text.txt");
            // Text IO saves lines each ending with a newline. Base loads the same file as one
            // string.
            var io = Files.Text(Encoding.UTF8);
            io.Save(file, new[] { "x", "y" }, FileOpenOptions.Save);
            Assert.Equal(new[] { "x", "y" }, io.Load(file, null).ToArray());
            Assert.Equal("x" + NL + "y" + NL, io.Base.Load(file, null));
        }

        public class Dto { public string Name { get; set; } public int Age { get; set; } }

        [Fact]
        public void BinaryAndSerializedFiles()
        {
            var bin = NewFile("data.dat");
            Files.Binary().Save(bin, new byte[] { 1, 2, 3 }, FileOpenOptions.Save);
            Assert.Equal(new byte[] { 1, 2, 3 }, Files.Binary().Load(bin, null));

            var xml = NewFile("dto.xml");
            // The object round-trips through an XML file with its property values intact.
            Files.SerialXml<Dto>().Save(xml, new Dto { Name = "Ann", Age = 30 }, FileOpenOptions.Save);
            var dto = Files.SerialXml<Dto>().Load(xml, null);
            Assert.Equal("Ann", dto.Name);
            Assert.Equal(30, dto.Age);
        }

        [Fact]
        public void ImageFileByExtension()
        {
            var file = NewFile("pic.png");
            // The image is saved as PNG. Files.Image() with no format still loads it, and ImagesIO
            // lists an IO for the "png" extension.
            Files.Image(ImageFormat.Png).Save(file, new Bitmap(2, 2), FileOpenOptions.Save);
            using (var image = Files.Image().Load(file, null))
                Assert.Equal(2, image.Width);
            Assert.Contains(Files.ImagesIO(), io => io.Extensions.Contains("png"));
        }

        [Fact]
        public void FileKindsAndDialogFilters()
        {
            // Leading dots are stripped from extensions, and the first extension becomes the
            // default.
            var kind = Files.Kind("Text File", "txt", ".log");
            Assert.Equal(new[] { "txt", "log" }, kind.Extensions.ToArray());
            Assert.Equal("txt", kind.DefaultExtension);
            // Produces a file dialog filter: the name, "|", then each extension as "*.ext" joined
            // by ";".
            Assert.Equal("Text File|*.txt;*.log", kind.FileKindString());
            Assert.Equal("", Files.Any().DefaultExtension);
        }

        // The store itself; files get into it through the dialogs.
        [Fact]
        public void LastFileOfAKindIsNoneBeforeAnyChoice()
        {
            var kind = Files.Kind("Never Chosen Kind", "never");
            // Clears any stored last file for this kind, so the result does not depend on earlier
            // runs.
            kind.ResetLastAccess();
            Assert.Null(kind.GetLastAccessFile());
        }

        /// <summary>
        /// One header row followed by two data rows with numeric ages.
        /// </summary>
        static readonly string[][] People = { new[] { "Name", "Age" }, new[] { "Ann", "30" }, new[] { "Bob", "41" } };

        [Fact]
        public void TableIsLoadedAsTypedRecords()
        {
            // The 1 marks one header row. Get converts the cell text to the requested type, for
            // example "30" to 30.
            var records = People.ToRecordSet(1);
            Assert.Equal(30, records.First().Get<int>("Age", 0));
            Assert.Equal("Bob", records.Last().Get<string>("Name", null));

            var file = NewFile("people.csv");
            var io = Files.Csv(Encoding.UTF8);
            io.Save(file, People, FileOpenOptions.Save);
            // Records loaded from a file remember that file as MainFile.
            var loaded = io.LoadRecords(file, 1);
            Assert.Equal(file.FullName, loaded.MainFile.FullName);
            Assert.Equal(new[] { 30, 41 }, loaded.Select(r => r.Get<int>("Age", 0)).ToArray());
        }

        [Fact]
        public void RecordsBecomeADataTableAndObjects()
        {
            var records = People.ToRecordSet(1, 1.0);
            // The header row is not counted: two records of two columns.
            var table = records.ToDataTable();
            Assert.Equal(2, table.RecordCount);
            Assert.Equal(2, table.ColumnCount);

            // Each record becomes a dynamic object whose members are named after the header cells.
            dynamic person = records.ToObjects("person record").First();
            Assert.Equal(30, (int)person.Age);
            Assert.Equal("Ann", (string)person.Name);
        }

        [Fact]
        public void HeaderLayoutAndColumnTypesAreInferred()
        {
            // Column types are inferred from the data below the header row: the ages give int, the
            // names give string.
            var heads = new ColumnHeaderFormat(1).MakeColumnHeaders(People, 0.9).ToArray();
            Assert.Equal(typeof(int), heads.Single(h => h.Name == "Age").ValueType);
            Assert.Equal(typeof(string), heads.Single(h => h.Name == "Name").ValueType);
        }

        [Fact]
        public void ColumnsAreMappedToTypedValues()
        {
            var selector = new RecordSelector();
            // Maps column 0 to an int value, so ToValue parses that cell of the row.
            var column = selector.Add<int>("n".ToDataHead(typeof(int)), 0);
            Assert.Equal(42, column.ToValue(new[] { "42" }));
        }

        [Fact]
        public void SparseCellsMakeATextTable()
        {
            // Cells can be set at any index. The extent is the highest index plus one: rows 0 to 1
            // and columns 0 to 2 give 2 by 3.
            var table = new TextTableArrangedCollection();
            table[0, 0] = 1;
            table[1, 2] = "x";
            Assert.Equal(2, table.RecordCount);
            Assert.Equal(3, table.ColumnCount);
            // CoreText fills unset cells so every row has the full column count.
            var text = table.CoreText.ToArray();
            Assert.Equal(2, text.Length);
            Assert.All(text, row => Assert.Equal(3, row.Length));
            Assert.Equal("x", text[1][2]);
            // A list in a cell spreads over the cells to its right, and the extent takes them in.
            var spread = new[] { new[] { 1, 2 }, new[] { 3, 4 } }.ToTextTable();
            Assert.Equal(2, spread.ColumnCount);
            Assert.Equal(new[] { "3", "4" }, spread.CoreText.Last());
        }

        /// <summary>
        /// A minimal first-in, first-out byte sequence. Set appends bytes through Add, and the Get
        /// helpers take them back through GetRemoved in the same order.
        /// </summary>
        sealed class ByteQueue : ISequenceSetter<byte>, ISequenceCollection<byte>
        {
            readonly Queue<byte> _bytes = new Queue<byte>();
            public void Add(byte item) => _bytes.Enqueue(item);
            public byte GetRemoved() => _bytes.Dequeue();
            public int Dim => _bytes.Count;
            public TensorTypes Type => default(TensorTypes);
            public bool IsSynchronized => false;
            public object SyncRoot => this;
            public IEnumerator<byte> GetEnumerator() => _bytes.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        [Fact]
        public void PrimitivesAndArraysAreEncodedAsBytes()
        {
            var bytes = new ByteQueue();
            // Values must be read back in the order they were set: first the int, then the double
            // array.
            bytes.Set(7);
            bytes.Set(new[] { 1.0, 2.5 });
            Assert.Equal(7, bytes.GetInt());
            Assert.Equal(new[] { 1.0, 2.5 }, bytes.GetArrayDouble());
        }

        [Fact]
        public void EncodingsAreFoundByTheirDisplayNames()
        {
            // Name() gives an encoding's display name, and GetEncoding finds the encoding again
            // from it. 65001, 932 and 51932 are the code pages of UTF-8, Shift_JIS and EUC-JP.
            Assert.Equal(65001, TextEncorders.GetEncoding(Encoding.UTF8.Name()).CodePage);
            Assert.Equal(932, TextEncorders.GetEncoding(Encoding.GetEncoding("shift_jis").Name()).CodePage);
            Assert.Equal(51932, TextEncorders.GetEncoding(Encoding.GetEncoding("euc-jp").Name()).CodePage);
        }

        [Fact]
        public void CommandLineIsSplitIntoArguments()
        {
            // Words split on spaces, except inside double quotes. The first word is the main
            // command.
            var commands = TextCommandSet.FromArguments("prog a \"b c\"");
            Assert.Equal("prog", commands.MainCommand);
            Assert.Equal(new[] { "a", "b c" }, commands.Arguments.ToArray());

            var inf = NewFile("args.inf");
            // Text after "//" on a line is dropped, and words from every line are joined into one
            // sequence.
            File.WriteAllLines(inf.FullName, new[] { "x y // comment", "z" });
            Assert.Equal(new[] { "x", "y", "z" }, TextCommandSet.FromFile(inf).ToArray());
        }

        [Fact]
        public void PathHelpers()
        {
            // ToFile accepts a path with "/" separators.
            var file = (_dir.FullName + "/sub/b.tar.gz").ToFile();
            Assert.Equal("b.tar.gz", file.Name);
            // The Double option treats the last two dot-separated parts as the extension.
            Assert.Equal("tar.gz", file.Extension(FileExtensionOptions.Double));
            Assert.Equal("b", file.NameWithoutExtension(FileExtensionOptions.Double));
            // The delegate gets the name and extension split by the option and returns the new
            // file name.
            Assert.Equal("c.tar.gz", file.ChangeName((name, ext) => "c." + ext, FileExtensionOptions.Double).Name);
            // The trailing separator is trimmed because a directory's FullName may end with one.
            Assert.Equal(Path.Combine(_dir.FullName, "sub"), _dir.GetRelativeDirectory("sub").FullName.TrimEnd('/'));
            Assert.Equal(file.FullName, _dir.GetRelativeFile("sub/b.tar.gz").FullName);

            // Save creates the file, and disposing the stream writes the byte out.
            using (var stream = NewFile("s.bin").ToWritingStream(FileOpenOptions.Save))
                stream.WriteByte(9);
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(NewFile("s.bin").FullName));
        }

        [Fact]
        public void ApplicationFolders()
        {
            Assert.Equal("Initializer", Files.Initializer.Name);
            // The Initializer folder is expected directly inside the StartUp folder.
            Assert.Equal(Files.StartUp.FullName.TrimEnd('/'), Files.Initializer.Parent.FullName.TrimEnd('/'));
        }

        [Fact]
        public void FileIOIsBoundToGetterAndSetter()
        {
            IEnumerable<string> got = null;
            // Bind pairs a file IO with a setter that receives loaded data and reports success,
            // and a getter that supplies data to save.
            var binder = Files.Text(Encoding.UTF8).Bind(value => { got = value; return true; }, () => new[] { "p", "q" });
            var file = NewFile("bound.txt");
            // SaveData writes whatever the getter returns. LoadAndSet reads the file and passes
            // the result to the setter, which returned true.
            binder.SaveData(file, FileOpenOptions.Save);
            Assert.True(binder.LoadAndSet(file));
            Assert.Equal(new[] { "p", "q" }, got.ToArray());
        }

        /// <summary>
        /// Derives from DynamicCandicate with its own type as the type argument.
        /// </summary>
        public class Person : DynamicCandicate<Person> { public int Age { get; set; } }

        [Fact]
        public void MembersAreReachedByApproximateName()
        {
            dynamic person = new Person();
            // Both "age" and "AGE" reach the Age property, so member names match regardless of
            // case.
            person.age = 3;
            Assert.Equal(3, ((Person)person).Age);
            Assert.Equal(3, (int)person.AGE);
        }

        [Fact]
        public void TableBufferedInMemoryIsSaved()
        {
            // Rows written through TableWriter are kept until Save writes them to the given
            // Directory.
            var tableFile = new TableFile(TextWriterOptions.JoinedOther | TextWriterOptions.Csv) { Directory = _dir };
            tableFile.TableWriter.WriteNextTableItems(new[] { new[] { "a", "b" } });
            // Save adds the format's extension, so "out" becomes out.csv.
            tableFile.Save("out");
            Assert.Contains("a,b", File.ReadAllText(Path.Combine(_dir.FullName, "out.csv")));
        }

        // Rules: quoting

        [Fact]
        public void QuotedFieldsKeepSeparatorsAndQuotes()
        {
            // A comma forces quoting. A quote inside the field, not at its start, is written as
            // is. A field starting with a quote is quoted, with each quote doubled. The empty
            // field leaves nothing after the last comma.
            var rows = new[] { new[] { "a,b", "x\"y", "\"q\"", "" } };
            var file = NewFile("quoted.csv");
            var io = Files.Csv(Encoding.UTF8);
            io.Save(file, rows, FileOpenOptions.Save);
            Assert.Equal("\"a,b\",x\"y,\"\"\"q\"\"\",", File.ReadAllLines(file.FullName).Single());
            Assert.Equal(rows, io.Load(file, null).ToArray());
        }

        [Fact]
        public void MultiLineValuesSpanLinesOnlyInMultiLineFormats()
        {
            var lines = new[] { "\"l1", "l2\",z" };
            // CsvMultiLine continues an open quote onto the next line, joining the lines with
            // "\r\n".
            Assert.Equal(new[] { new[] { "l1\r\nl2", "z" } }, lines.ToSeparatedValues(XsvFormat.CsvMultiLine).ToArray());
            // CsvExtended reads each line alone: the opening quote of "\"l1" is removed, and the
            // stray quote in "l2\"" is kept as text.
            Assert.Equal(new[] { new[] { "l1" }, new[] { "l2\"", "z" } }, lines.ToSeparatedValues(XsvFormat.CsvExtended).ToArray());
            // Plain Csv does not treat quotes specially, so the quote stays in the cell.
            Assert.Equal(new[] { new[] { "\"l1" } }, new[] { "\"l1" }.ToSeparatedValues(XsvFormat.Csv).ToArray());
        }

        [Fact]
        public void LineBreaksInValuesKeepTheRowWhole()
        {
            var rows = new[] { new[] { "l1\r\nl2", "k" } };
            var file = NewFile("lines.csv");
            var io = Files.Csv(Encoding.UTF8);
            io.Save(file, rows, FileOpenOptions.Save);
            // Default CSV writes each line break inside a value as two spaces, keeping the row on
            // one line.
            Assert.Equal(new[] { new[] { "l1  l2", "k" } }, io.Load(file, null).ToArray());
            // Catcher with MultiLine quotes the value and keeps its line break, so the row
            // round-trips exactly.
            io = Files.Csv(Encoding.UTF8, XsvOptions.Catcher | XsvOptions.MultiLine);
            io.Save(file, rows, FileOpenOptions.Save);
            Assert.Equal(rows, io.Load(file, null).ToArray());
        }

        [Fact]
        public void FormatsWithoutCatcherDropSeparatorsAndLineBreaks()
        {
            var sw = new StringWriter();
            var table = TextWriters.Xsv(sw, XsvFormat.Csv);
            table.Write("a,b");
            table.Write("c\nd");
            table.WriteLine();
            // Without the catcher option, a separator inside a value is removed ("a,b" becomes
            // "ab") and a line break becomes a space.
            Assert.Equal("ab,c d" + NL, sw.ToString());
        }

        [Fact]
        public void FormatPresetsAndChoices()
        {
            Assert.Equal("csv", XsvFormat.CsvExtended.FileExtension);
            Assert.Equal("txt", XsvFormat.SsvText.FileExtension);
            Assert.Equal("\t", XsvFormat.Tsv.Separator);
            Assert.False(default(XsvFormat).IsValid);
            // A name string is put in front of the type name. Catcher makes the type name that of
            // CsvExtended.
            Assert.Equal("Sales " + XsvFormat.CsvExtended.FileTypeName, Files.Csv(null, XsvOptions.Catcher, "Sales").Name);
            // An int is added after the type name in parentheses. Simple keeps plain Csv's type
            // name.
            Assert.Equal(XsvFormat.Csv.FileTypeName + " (2)", Files.Csv(null, XsvOptions.Simple, 2).Name);
            Assert.Equal("txt", Files.Tsv(null, XsvOptions.ExtensionIsTxt).DefaultExtension);

            // An explicit valid xsv format wins over a matrix format.
            var sw = new StringWriter();
            // Both formats are given. The valid xsv format decides the output, so no width padding
            // appears.
            var table = TextWriters.TableWriter(TextWriterOptions.JoinedOther, matrixFormat: new MatrixFormat(4, null, TextAlignment.Right, "", "\n"), xsvFormat: XsvFormat.Csv, baseWriter: sw);
            table.Write("x");
            table.Write("y");
            table.WriteLine();
            Assert.Equal("x,y" + NL, sw.ToString());
        }

        [Fact]
        public void FixedWidthRowsSpanTheirLineCount()
        {
            // Width 3, and as the expected rows show, each record spans two lines. Cells of the
            // second line are appended after "\n", and blank ones add nothing. So " a1 b1" and "
            // a2   " give "a1\na2" and "b1".
            var format = new MatrixFormat(3, new[] { 2 }, TextAlignment.Right, "", "\n");
            var lines = new[] { " a1 b1", " a2   ", "  x  y", "     " };
            Assert.Equal(new[] { new[] { "a1\na2", "b1" }, new[] { "x", "y" } }, lines.ToSeparatedValues(format).ToArray());
            // With width -1, cells are cut at the "  " separator instead of by width.
            var loose = new MatrixFormat(-1, null, TextAlignment.Right, "  ", "\n");
            Assert.Equal(new[] { new[] { "a", "b" } }, new[] { "a  b" }.ToSeparatedValues(loose).ToArray());
        }

        // Rules: files

        [Fact]
        public void SavingOverAFileKeepsABackup()
        {
            var io = Files.Csv(Encoding.UTF8);
            // Save without options over an existing file moves the old content to "~data.csv", and
            // the older backup moves on to "~~data.csv".
            io.Save(NewFile("data.csv"), new[] { new[] { "old" } });
            io.Save(NewFile("data.csv"), new[] { new[] { "new" } });
            io.Save(NewFile("data.csv"), new[] { new[] { "newer" } });
            Assert.Equal("newer", File.ReadAllText(NewFile("data.csv").FullName).Trim());
            Assert.Equal("new", File.ReadAllText(NewFile("~data.csv").FullName).Trim());
            Assert.Equal("old", File.ReadAllText(NewFile("~~data.csv").FullName).Trim());
        }

        [Fact]
        public void XmlSaveClosesTheFile()
        {
            var file = NewFile("chain.xml");
            var document = new System.Xml.XmlDocument();
            document.LoadXml("<a><b>1</b></a>");
            Files.Xml().Save(file, document, FileOpenOptions.Save);
            // Opening with FileShare.None throws if Save left the file open.
            using (File.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            Assert.Contains("<b>1</b>", File.ReadAllText(file.FullName));
        }

        [Fact]
        public void DataSetSchemeKeepsTheColumnTypes()
        {
            var dataSet = new DataSet();
            var table = new PelsaVan.Data.DataTable("T", dataSet);
            table.AddColumn<string>("Name", "");
            table.AddColumn<int>("Age", 0);
            table.AddColumn<float>("Score", 0f);
            var file = NewFile("scheme.xml");
            // int and float are passed along with the kind, and the column names must come back in
            // their original order after loading.
            var io = Files.DataSetScheme<DataSet>(Files.Kind("Scheme", "xml"), typeof(int), typeof(float));
            io.Save(file, dataSet, FileOpenOptions.Save);
            var loaded = io.Load(file, null).GetTable("T");
            Assert.Equal(new[] { "Name", "Age", "Score" }, Enumerable.Range(0, 3).Select(i => loaded.GetColumn(i).Name));
        }

        [Fact]
        public void AnyFileKindFiltersEveryFile()
        {
            // The filter for any kind matches every file with "*.*".
            Assert.Equal("Any Kinds Of File|*.*", Files.Any().FileKindString());
        }

        [Fact]
        public void DirectoryFromAPathHasNoTrailingSeparator()
        {
            var file = NewFile("sub/b.tar.gz");
            Directory.CreateDirectory(file.DirectoryName);
            File.WriteAllText(file.FullName, "");
            // ToDirectory takes a path without a trailing separator. PathEquals matches it with
            // the one from GetRelativeDirectory.
            var sub = (_dir.FullName + "/sub").ToDirectory();
            Assert.True(sub.PathEquals(_dir.GetRelativeDirectory("sub")));
            // The relative path of a file directly inside the directory is just its name.
            Assert.Equal("b.tar.gz", sub.GetRelativePath(file));
        }

        [Fact]
        public void ProgramFileSkipsEmptySpecialFolders()
        {
            // Gives null when no special folder holds a file of that name.
            Assert.Null(Files.ProgramFile("nothing-here.exe"));
        }

        [Fact]
        public void ExtensionOptionsChangeOnlyTheirOwnBits()
        {
            // ChangeLevel replaces only the level part of the options, and ChangeDeal only the
            // action part. Level() reads the level part.
            Assert.Equal(FileExtensionOptions.ChangeDouble, FileExtensionOptions.ChangeSingle.ChangeLevel(FileExtensionOptions.Double));
            Assert.Equal(FileExtensionOptions.AddTriple, FileExtensionOptions.ChangeTriple.ChangeDeal(FileExtensionOptions.Add));
            Assert.Equal(2, FileExtensionOptions.AddDoubleIfNone.Level());
            Assert.Equal("txt", NewFile("data.txt").Extension(FileExtensionOptions.AddSingle));
            // AddSingleIfNone adds the old extension only when the new name has none: "report"
            // becomes report.txt, while "report.csv" is kept.
            Assert.Equal("report.txt", NewFile("data.txt").ChangeName("report", FileExtensionOptions.AddSingleIfNone).Name);
            Assert.Equal("report.csv", NewFile("data.txt").ChangeName("report.csv", FileExtensionOptions.AddSingleIfNone).Name);
            Assert.Equal("b", NewFile("b.tar.gz").NameWithoutExtension(FileExtensionOptions.Double));
        }

        [Fact]
        public void LoadTableFillsTheGivenTable()
        {
            var file = NewFile("people.csv");
            var io = Files.Csv(Encoding.UTF8);
            io.Save(file, People, FileOpenOptions.Save);
            var table = new PelsaVan.Data.DataTable("Given");
            // LoadTable fills the table it is given and returns that same instance.
            Assert.Same(table, io.LoadTable(file, 1, table));
        }

        // Rules: sparse grid

        [Fact]
        public void SparseGridCountsRowsAndInsertsWhereAsked()
        {
            var table = new TextTableArrangedCollection();
            table[0, 0] = 1;
            table[1, 2] = "x";
            // Counts come from the highest set cell: 2 rows and 3 columns.
            var grid = table.ToGridCollection();
            Assert.Equal(2, grid.ValidRowCount);
            Assert.Equal(3, grid.ValidColumnCount);

            // -1 appends at the end. false adds the values as a new row (row 2), cell by cell from
            // column 0.
            grid.Insert(-1, new[] { "a", "b" }, false);
            Assert.Equal("a", table.Element(2, 0));
            Assert.Equal("b", table.Element(2, 1));
            // true adds the values as a new column instead: "c" lands at column 3, row 0.
            grid.Insert(-1, new[] { "c" }, true);
            Assert.Equal("c", table.Element(0, 3));
        }

        [Fact]
        public void CrossDictionaryBecomesALabelledTable()
        {
            var cross = new CrossDictionary<string, string, int>();
            cross["r1", "c1"] = 1;
            cross["r2", "c2"] = 4;
            // Row keys go into column -1 and column keys into row -1. A pair that was never set
            // reads as 0, the default int, as at (0, 1).
            var table = cross.ToTextTable();
            Assert.Equal("c2", table.Element(-1, 1));
            Assert.Equal("r2", table.Element(1, -1));
            Assert.Equal(4, table.Element(1, 1));
            Assert.Equal(0, table.Element(0, 1));
        }

        // Rules: writers

        [Fact]
        public void FormattedWriteLineOfUnsignedEndsTheLine()
        {
            var sw = new StringWriter();
            var writer = TextWriters.Writer(TextWriterOptions.JoinedOther, intFormat: NumberFormats.DefaultInt, baseWriter: sw);
            // WriteLine of uint and ulong writes the number in the int format, then ends the line.
            writer.WriteLine(7u);
            writer.WriteLine(8ul);
            Assert.Equal(NumberFormats.DefaultInt.ToString(7L) + NL + NumberFormats.DefaultInt.ToString(8ul) + NL, sw.ToString());
            var tw = new StringWriter();
            var table = TextWriters.TableWriter(TextWriterOptions.JoinedOther | TextWriterOptions.Csv, intFormat: NumberFormats.DefaultInt, baseWriter: tw);
            // On a table writer, WriteLine with a value also ends the row, so "x" starts a new
            // line.
            table.WriteLine(7u);
            table.Write("x");
            table.WriteLine();
            Assert.Equal(NumberFormats.DefaultInt.ToString(7L) + NL + "x" + NL, tw.ToString());
        }

        [Fact]
        public void ExceptionsAreWrittenAsTheOptionsAsk()
        {
            var sw = new StringWriter();
            // With ExceptionMessage set, writing an exception writes its Message followed by a
            // newline.
            var writer = TextWriters.Writer(TextWriterOptions.JoinedOther | TextWriterOptions.ExceptionMessage, baseWriter: sw);
            writer.Write(new InvalidOperationException("broken"));
            Assert.Equal("broken" + NL, sw.ToString());
        }
    }
}
