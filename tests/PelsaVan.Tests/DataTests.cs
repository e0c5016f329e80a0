/*
 * Checks the PelsaVan.Data layer: column heads with name, type and extra header pairs, named
 * values and vectors, head sets matched by name, letter, position or enum, type matching rules,
 * tables that stage a record in Setter before adding it, fixed-size tables, CSV export, schemes
 * that rebuild tables, relation columns that read another table through an index column, and class
 * source generated from heads. NamesTable builds the usual fixture, and Make reaches non-public
 * constructors by reflection. Each fact makes its own tables; the form opened by Show is what the
 * collection attribute keeps from running beside the forms tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using PelsaVan.Data;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Windows.Forms;
using Xunit;

namespace PelsaVan.Tests
{
	// Show opens a form, so these tests share the forms tests' collection and never run beside them.
	[Collection("Forms")]
	public class DataTests
	{
		/// <summary>
		/// LabelIndexes marks Column so that its values count as column positions; Plain lacks the
		/// mark and is matched by its text.
		/// </summary>
		[LabelIndexes]
		public enum Column { First, Second }

		public enum Plain { First, Second }

		private static KeyValuePair<string, string> Pair(string key, string value) => new KeyValuePair<string, string>(key, value);

		/// <summary>
		/// Builds a table with one string column n holding x and y. Setter holds one staged record
		/// that each AddToTable appends, and the values are then written through the column. A
		/// DataSet, when given, makes the table one of its members.
		/// </summary>
		private static DataTable NamesTable(string name = "T", DataSet dataSet = null)
		{
			var table = new DataTable(name, dataSet);
			var column = table.AddColumn<string>("n", "");
			table.Setter.AddToTable();
			table.Setter.AddToTable();
			column[0] = "x";
			column[1] = "y";
			return table;
		}

		[Fact]
		public void HeadsCompareHashAndDeduplicate()
		{
			// The name reads back under the LABEL key as well, an unknown key gives null, and
			// ToString shows the C# type keyword before the name.
			var price = "Price".ToDataHead(typeof(double), Pair("UNIT", "yen"));
			Assert.Equal("Price", price.Name);
			Assert.Equal(typeof(double), price.ValueType);
			Assert.Equal("yen", price.GetHeaderValue("UNIT"));
			Assert.Equal("Price", price.GetHeaderValue(DataHead.Keys.Label));
			Assert.Null(price.GetHeaderValue("NOTHING"));
			Assert.Equal("double Price", price.ToString());

			var same = "Price".ToDataHead(typeof(double));
			var other = "Price".ToDataHead(typeof(int));
			// Heads are equal when name and type agree; the UNIT pair on price doesn't count, so
			// it equals same and hashes alike but differs from the int head. ToDataHead on a
			// DataHead returns that object.
			Assert.True(price.Equals((IDataHead)same));
			Assert.False(price.Equals((IDataHead)other));
			Assert.Equal(price.GetHashCode(), same.GetHashCode());
			Assert.Same(price, ((IDataHead)price).ToDataHead());

			// Compare sorts null first and then by name; with equal names the double head comes
			// before the int head here.
			Assert.Equal(0, DataHead.Compare(null, null));
			Assert.True(DataHead.Compare(null, price) < 0);
			Assert.True(DataHead.Compare("a".ToDataHead(typeof(int)), "b".ToDataHead(typeof(int))) < 0);
			Assert.True(DataHead.Compare(price, other) < 0);

			// Distinct drops the null and the duplicate equal to price, leaving price and other.
			var set = DataHead.Distinct(new IDataHead[] { price, null, same, other });
			Assert.Equal(2, set.ColumnCount);
		}

		[Fact]
		public void HeadRejectsEmptyNameAndDropsReservedKeys()
		{
			// An empty name throws ArgumentException, and a null type throws as well.
			Assert.ThrowsAny<ArgumentException>(() => "".ToDataHead(typeof(int)));
			Assert.ThrowsAny<Exception>(() => "a".ToDataHead(null));

			// Pairs under the reserved LABEL and VALUE TYPE keys are dropped, and so is K with its
			// null value, so no other headers remain; VALUE TYPE still reads back as the int type.
			var head = "a".ToDataHead(typeof(int), Pair(DataHead.Keys.Label, "b"), Pair(DataHead.Keys.ValueType, "string"), Pair("K", null));
			Assert.Null(head.GetOtherHeaders());
			Assert.Equal(typeof(int), DataHead.ToType(head.GetHeaderValue(DataHead.Keys.ValueType)));
		}

		[Fact]
		public void TypeNamesBecomeTypes()
		{
			// ToType knows short type names in any case and full CLR names; ToSpecialType covers
			// names such as bigint only and gives null for a CLR name, and an unknown name gives
			// null from ToType.
			Assert.Equal(typeof(double), DataHead.ToType("real"));
			Assert.Equal(typeof(int), DataHead.ToType("INT"));
			Assert.Equal(typeof(DateTime), DataHead.ToType("date"));
			Assert.Equal(typeof(System.Numerics.BigInteger), DataHead.ToSpecialType("bigint"));
			Assert.Equal(typeof(Guid), DataHead.ToType("System.Guid"));
			Assert.Null(DataHead.ToSpecialType("System.Guid"));
			Assert.Null(DataHead.ToType("No.Such.Type"));
		}

		[Fact]
		public void HeadFromHeaderLines()
		{
			// Without a LABEL line the name comes from the position, 2 giving "C". A VALUE TYPE
			// naming no known type, or none at all, gives string.
			var head = DataHead.FromHeaders(new Dictionary<string, string> { { "VALUE TYPE", "int" }, { "UNIT", "m" } }, 2);
			Assert.Equal("C", head.Name);
			Assert.Equal(typeof(int), head.ValueType);
			Assert.Equal("m", head.GetHeaderValue("UNIT"));

			var named = DataHead.FromHeaders(new Dictionary<string, string> { { "LABEL", "len" }, { "VALUE TYPE", "No.Such.Type" } }, 0);
			Assert.Equal("len", named.Name);
			Assert.Equal(typeof(string), named.ValueType);
			Assert.Equal(typeof(string), DataHead.FromHeaders(new Dictionary<string, string>(), 0).ValueType);
		}

		[Fact]
		public void NamedScalarValues()
		{
			var alpha = "alpha".ToDataValue(0.5, Pair("UNIT", "s"));
			Assert.Equal(0.5, alpha.Value);
			Assert.Equal("alpha", alpha.Name);
			Assert.Equal(typeof(double), alpha.ValueType);
			// ToString joins the name and the value.
			Assert.Equal("alpha 0.5", alpha.ToString());

			// On a value, ToDataValue makes a new object that keeps the header pairs, while
			// ToDataValueCast returns the same object as it already is one.
			var copy = alpha.ToDataValue();
			Assert.NotSame(alpha, copy);
			Assert.Equal("s", copy.GetHeaderValue("UNIT"));
			Assert.Same(alpha, ((IDataValue<double>)alpha).ToDataValueCast());
			Assert.Equal(3, "beta".ToDataHead(typeof(int)).ToDataValue(3).Value);
		}

		[Fact]
		public void NamedVectorsCopyViewAndTransform()
		{
			var values = new[] { 1.0, 2.0 };
			// ToDataVector wraps the array without copying, so changing values[0] shows in x;
			// ToDataVector on the interface makes a copy, which keeps 1. ToString shows the name
			// and the length.
			var x = values.ToDataVector("x");
			Assert.Equal(2, x.Dim);
			Assert.Equal(2.0, x[1]);
			Assert.Equal("x[2]", x.ToString());
			Assert.Equal("x", x.Name);

			var copy = ((IDataVector<double>)x).ToDataVector();
			values[0] = 5;
			Assert.Equal(5.0, x[0]);
			Assert.Equal(1.0, copy[0]);
			// Given only a length, the vector holds three ints.
			Assert.Equal(3, "z".ToDataVector<int>(3).Dim);

			var table = NamesTable();
			// The vector over a column is a live view, so the "w" written to the column shows in
			// it.
			var view = table.Columns.GetColumn<string>("n").ToDataVector("v");
			table.Columns.GetColumn<string>("n")[1] = "w";
			Assert.Equal("w", view[1]);

			// The selector gets value and index: 5 × 2 + 0 = 10 and 2 × 2 + 1 = 5, and the
			// result's name contains the source's name.
			var doubled = x.SelectToDataVector((v, i) => v * 2 + i);
			Assert.Equal(new[] { 10.0, 5.0 }, doubled.ToArray());
			Assert.Contains("x", doubled.Name);
		}

		[Fact]
		public void HeaderSetsFindByNamePositionAndClosestName()
		{
			// A key can be a name, a column letter in either case ('B' is the second), an int
			// position or a marked enum, and a misspelt name such as "Alpah" goes to the closest
			// one. With a type given, a string head matches int only under AllowText; position 5
			// has no head, so MatchOf gives null.
			var set = new[] { "alpha".ToDataHead(typeof(int)), "beta".ToDataHead(typeof(string)) }.ToDataHeadSet();
			Assert.Equal(1, set.MatchIndexOf("beta"));
			Assert.Equal(1, set.MatchIndexOf('B'));
			Assert.Equal(1, set.MatchIndexOf('b'));
			Assert.Equal(0, set.MatchIndexOf(0));
			Assert.Equal(1, set.MatchIndexOf(Column.Second));
			Assert.Equal(typeof(string), set.MatchOf("beta").ValueType);
			Assert.Equal(0, set.MatchIndexOf("Alpah"));
			Assert.Equal(-1, set.MatchIndexOf("beta", typeof(int)));
			Assert.Equal(1, set.MatchIndexOf("beta", typeof(int), TypeMatchingOptions.AllowText));
			Assert.Null(set.MatchOf(5));
			Assert.Equal(0, set.IndexOf("ALPHA", StringComparer.OrdinalIgnoreCase));
		}

		[Fact]
		public void PositionsNeedMarkedEnumsAndSurvivingColumns()
		{
			var set = new[] { "First".ToDataHead(typeof(int)), "Second".ToDataHead(typeof(int)), "2".ToDataHead(typeof(int)) }.ToDataHeadSet();
			// Unmarked enums are matched by their text.
			Assert.Equal(0, set.MatchIndexOf(Plain.First));
			// A unique exact name beats the position.
			Assert.Equal(2, set.MatchIndexOf(2));
			// 'C' picks the third column by letter.
			Assert.Equal(2, set.MatchIndexOf('C'));
			// A null key throws ArgumentNullException and a blank name ArgumentException.
			Assert.Throws<ArgumentNullException>(() => set.MatchIndexOf(null));
			Assert.ThrowsAny<ArgumentException>(() => set.MatchIndexOf(" "));
		}

		[Fact]
		public void TypeMatchingRules()
		{
			// DownCastable accepts a first type assignable to the second, string to object;
			// UpCastable accepts the reverse; int to long is a conversion, not a cast, so it also
			// needs DownConvertable.
			Assert.True(DataSetExtensions.TypeMatch(typeof(int), typeof(int), TypeMatchingOptions.None));
			Assert.False(DataSetExtensions.TypeMatch(typeof(string), typeof(int), TypeMatchingOptions.None));
			Assert.True(DataSetExtensions.TypeMatch(typeof(string), typeof(int), TypeMatchingOptions.AllowText));
			Assert.True(DataSetExtensions.TypeMatch(typeof(string), typeof(object), TypeMatchingOptions.DownCastable));
			Assert.False(DataSetExtensions.TypeMatch(typeof(object), typeof(string), TypeMatchingOptions.DownCastable));
			Assert.True(DataSetExtensions.TypeMatch(typeof(object), typeof(string), TypeMatchingOptions.UpCastable));
			Assert.False(DataSetExtensions.TypeMatch(typeof(int), typeof(long), TypeMatchingOptions.DownCastable));
			Assert.True(DataSetExtensions.TypeMatch(typeof(int), typeof(long), TypeMatchingOptions.DownCastable | TypeMatchingOptions.DownConvertable));
		}

		[Fact]
		public void TablesStageCommitReadAndWrite()
		{
			var table = new DataTable("T");
			var name = table.AddColumn<string>("n", "");
			var count = table.AddColumn<int>("c", 7);
			// Values go first into the staged record, here as text; AddToTable commits it, and the
			// int column, never set, takes its default 7.
			table.Setter[0].ValueText = "staged";
			table.Setter.AddToTable();
			Assert.Equal(1, table.RecordCount);
			Assert.Equal("staged", name[0]);
			Assert.Equal(7, count[0]);
			Assert.True(((ICollection<string>)name).Contains("staged"));

			var record = table.GetRecord(0);
			// A record from GetRecord writes straight through: the text "12" is parsed into the
			// int column.
			record[1].ValueText = "12";
			Assert.Equal(12, count[0]);
			Assert.Equal("12", record[1].ValueText);
			// GetColumn returns the same column object by name, and null when the type asked for
			// isn't the column's.
			Assert.Same(name, table.Columns.GetColumn<string>("n"));
			Assert.Null(table.Columns.GetColumn<int>("n"));
			Assert.Equal(new[] { "n", "c" }, table.Columns.Cast.Select(c => c.Name));
			// A second column named n is refused.
			Assert.ThrowsAny<ArgumentException>(() => table.AddColumn<int>("n"));

			// The iterator visits the single record once, then MoveNext returns false.
			var iterator = table.GetRecordIterator();
			Assert.True(iterator.MoveNext());
			Assert.Equal("staged", iterator[0].ValueText);
			Assert.False(iterator.MoveNext());
		}

		[Fact]
		public void ColumnsAddedLaterAreAsLongAsTheTable()
		{
			// A column added once two records exist gets its default, 5, in each row.
			var note = NamesTable().AddColumn<int>("note", 5);
			Assert.Equal(new[] { 5, 5 }, note);
		}

		[Fact]
		public void HeaderRecordsEnumerate()
		{
			var table = NamesTable();
			// Headers yields one record per header key, among them LABEL and the value setter,
			// with a value for each column; LABEL's value for column 0 is "n".
			var names = table.Headers.Select(record => record.Name).ToArray();
			Assert.Contains(DataHead.Keys.Label, names);
			Assert.Contains(DataHead.Keys.ValueSetter, names);
			Assert.Equal("n", table.Headers.GetHeader(DataHead.Keys.Label)[0].ValueText);
		}

		[Fact]
		public void FixedSizeTablesRefuseNewRecords()
		{
			var table = NamesTable();
			// Once fixed, AddToTable throws InvalidOperationException, while cells of the existing
			// rows can still be written.
			table.IsSizeFixed = true;
			Assert.True(table.IsSizeFixed);
			Assert.ThrowsAny<InvalidOperationException>(() => table.Setter.AddToTable());
			// Columns stay fixed once fixed, so unfixing leaves the table fixed.
			table.IsSizeFixed = false;
			Assert.True(table.IsSizeFixed);
			table.Columns.GetColumn<string>("n")[0] = "z";
			Assert.Equal("z", table.GetRecord(0)[0].ValueText);
		}

		[Fact]
		public void IteratorCopiesRecordsOfOtherLength()
		{
			var source = NamesTable("S");
			var target = new DataTable("D");
			target.AddColumn<string>("n", "");
			target.AddColumn<string>("m", "");
			target.Setter.AddToTable();
			var iterator = target.GetRecordIterator();
			iterator.MoveNext();
			// The target record has columns n and m, the source record only n; SetCurrent copies
			// "y" into the shared first column and m stays "".
			iterator.SetCurrent(source.GetRecord(1));
			Assert.Equal("y", target.GetRecord(0)[0].ValueText);
			Assert.Equal("", target.GetRecord(0)[1].ValueText);
		}

		[Fact]
		public void ExceptionHeadersReachTheColumnConverter()
		{
			// The converter type isn't public, so it is looked up by name in the assembly and
			// built through a non-public constructor from an editable number format and
			// double.NaN.
			var type = typeof(DataTable).Assembly.GetType("PelsaVan.StringConverterFormatSerializable`1").MakeGenericType(typeof(double));
			var converter = (IValueConverter<string, double>)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null,
				new object[] { new PelsaVan.Text.NumberFormatEditable(OperationInfo<double>.Info.OutputFormat), double.NaN }, null);
			var table = new DataTable("T");
			// The exception schemes add header pairs that the column hands to the converter: text
			// it can't parse becomes -1, and NaN is written as "none".
			var column = table.AddColumn("d", 0.0, converter, DataTableCore.ExceptionScheme(-1.0), DataTableCore.ExceptionTextScheme<double>("none"));
			Assert.Equal(-1.0, converter.Convert("?"));
			Assert.Equal("none", converter.Convert(double.NaN));
			// Setting the column's exception value to -2 changes what the converter returns for
			// "?" from then on.
			column.GetException().Value = -2.0;
			Assert.Equal(-2.0, converter.Convert("?"));
		}

		[Fact]
		public void ColumnFromHeaderDescription()
		{
			var table = new DataTable("T");
			// Create picks DataColumn<int> from the head's type, keeps its UNIT pair and adds the
			// column to the table at position 0.
			var column = DataColumnCore.Create("c".ToDataHead(typeof(int), Pair("UNIT", "m")), table);
			Assert.IsType<DataColumn<int>>(column);
			Assert.Equal("c", column.Name);
			Assert.Equal("m", column.GetHeaderValue("UNIT"));
			Assert.Same(column, table.GetColumn(0));
		}

		[Fact]
		public void TablesExportAndSaveAsCsv()
		{
			var table = NamesTable();
			// ColumnHeaderFormat(1) gives one header line, the label, above the two values.
			var rows = table.ExportSaveValues(new ColumnHeaderFormat(1)).ToArray();
			Assert.Equal(new[] { "n" }, rows[0]);
			Assert.Equal(new[] { "x" }, rows[1]);
			Assert.Equal(new[] { "y" }, rows[2]);

			var file = new FileInfo(Path.Combine(Path.GetTempPath(), "DataTests" + Guid.NewGuid().ToString("N") + ".csv"));
			try
			{
				table.Save(new ColumnHeaderFormat(1), null, file);
				var lines = File.ReadAllLines(file.FullName);
				// Cells may be written in quotes, so quotes are trimmed before comparing.
				Assert.Equal(new[] { "n", "x", "y" }, lines.Select(line => line.Trim('"')));
			}
			finally { file.Delete(); }
		}

		[Fact]
		public void TablesExportTypeLinesAndStayUnchanged()
		{
			var table = NamesTable();
			// ColumnHeaderFormat(2) puts the type line above the label line.
			var rows = table.ExportSaveValues(new ColumnHeaderFormat(2)).ToArray();
			Assert.Equal(new[] { "System.String", "n", "x", "y" }, rows.Select(row => row.Single()));
			var file = new FileInfo(Path.Combine(Path.GetTempPath(), "DataTests" + Guid.NewGuid().ToString("N") + ".csv"));
			try
			{
				// Saved with no format given, the file has ten lines, and Headers.Dim is still 2
				// afterwards.
				table.Save(file: file);
				Assert.Equal(10, File.ReadAllLines(file.FullName).Length);
			}
			finally { file.Delete(); }
			Assert.Equal(2, table.Headers.Dim);
		}

		[Fact]
		public void TableStructureIsSavedAndRebuilt()
		{
			var table = NamesTable();
			table.AddColumn<int>("c", 3);
			// GetScheme keeps the table's name and columns with their types and defaults;
			// MakeTables builds a new table from it in another DataSet, where a new record gets
			// the int default 3.
			var scheme = table.GetScheme();
			var dataSet = new DataSet();
			dataSet.MakeTables(new[] { scheme });
			var rebuilt = (DataTable)dataSet.GetTable("T");
			Assert.Equal(2, rebuilt.ColumnCount);
			Assert.Equal(new[] { "n", "c" }, rebuilt.Columns.Cast.Select(c => c.Name));
			Assert.IsType<DataColumn<int>>(rebuilt.GetColumn(1));
			rebuilt.Setter.AddToTable();
			Assert.Equal(3, rebuilt.Columns.GetColumn<int>("c")[0]);

			// GetSerializingTypes lists, for int, the int column scheme, the string column scheme
			// and the table scheme.
			var types = DataTableCore.GetSerializingTypes(typeof(int)).ToArray();
			Assert.Contains(typeof(DataColumn<int>.Scheme), types);
			Assert.Contains(typeof(DataColumn<string>.Scheme), types);
			Assert.Contains(typeof(DataTable.Scheme), types);
		}

		[Fact]
		public void SchemesGoThroughDataContractSerializer()
		{
			var table = NamesTable();
			// The serializer gets these known types so it can write and read the column schemes
			// inside a table scheme.
			var serializer = new DataContractSerializer(typeof(DataTableCore.Scheme), DataTableCore.GetSerializingTypes(typeof(int)));
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, table.GetScheme());
				// Rewind so the scheme is read from the start of what was just written.
				stream.Position = 0;
				var scheme = (DataTableCore.Scheme)serializer.ReadObject(stream);
				var dataSet = new DataSet();
				dataSet.MakeTables(new[] { scheme });
				Assert.Equal("n", dataSet.GetTable("T").GetColumn(0).Name);
			}
		}

		[Fact]
		public void TableAsGridCollection()
		{
			var table = NamesTable();
			// The grid shows the table's one column and two records, indexed [column, row].
			var grid = table.ToGridCollection();
			Assert.Equal(1, grid.ValidColumnCount);
			Assert.Equal(2, grid.ValidRowCount);
			Assert.Equal("x", grid[0, 0]);
			Assert.Equal("y", grid[0, 1]);
			// Addable(false) follows the table, so fixing its size turns it off.
			Assert.True(grid.Addable(false));
			table.IsSizeFixed = true;
			Assert.False(grid.Addable(false));
		}

		[Fact]
		public void TableShowsInTheGridWindow()
		{
			var table = NamesTable();
			string[] cells = null;
			// Show returns only once its form closes, so a timer on the same thread looks every
			// 100 ms for the visible TabForm, reads two cells and closes the form, letting Show
			// return.
			var timer = new Timer { Interval = 100 };
			timer.Tick += (_, __) =>
			{
				var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "TabForm" && f.Visible);
				if (form == null) return;
				timer.Stop();
				try
				{
					var view = form.Controls().OfType<DataGridView>().Single();
					// The grid's first column holds the row labels; the table's column follows it.
					cells = new[] { view[1, 0].Value as string, view[1, 1].Value as string };
				}
				finally { form.Close(); }
			};
			timer.Start();
			table.Show();
			timer.Dispose();
			Assert.Equal(new[] { "x", "y" }, cells);
		}

		[Fact]
		public void ColumnsByNameThroughDynamic()
		{
			// Through dynamic, a column is reached as a member named after it.
			dynamic table = NamesTable();
			var column = (DataColumnCore)table.n;
			Assert.Equal("n", column.Name);
		}

		/// <summary>
		/// Calls a non-public instance constructor; an exception thrown inside it arrives wrapped
		/// in TargetInvocationException.
		/// </summary>
		private static T Make<T>(params object[] args) =>
			(T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null, args, null);

		[Fact]
		public void RelationColumnsReadAndWriteAnotherTable()
		{
			var dataSet = new DataSet();
			var names = NamesTable("Names", dataSet);
			// A third, empty record gives names rows 0 to 2.
			names.Setter.AddToTable();
			var orders = new DataTable("Orders", dataSet);
			var index = Make<DataRelationIndexColumn>(names, orders);
			var relation = Make<DataRelationColumn<string>>(index, names.Columns.GetColumn<string>("n"));
			orders.Setter.AddToTable();
			orders.Setter.AddToTable();
			// A new index cell holds -1 until it is set.
			Assert.Equal(-1, index[0]);
			index[0] = 1;
			index[1] = 0;
			// Order 0 points at name row 1 ("y") and order 1 at row 0 ("x"); the relation is the
			// orders table's second column.
			Assert.Equal("y", relation[0]);
			Assert.Equal("x", orders.GetRecord(1)[1].ValueText);
			// Writing through the relation changes the name row it points at and leaves the index
			// as 1, 0.
			relation[1] = "z";
			Assert.Equal("z", names.Columns.GetColumn<string>("n")[0]);
			Assert.Equal(new[] { 1, 0 }, index);
			// Row 2 is the last of the three name rows; 3 lies past the end and -2 is out of
			// range.
			Assert.True(index.IsValid(2, 0));
			Assert.False(index.IsValid(3, 0));
			Assert.False(index.IsValid(-2, 0));
		}

		[Fact]
		public void RelationColumnsMustReadTheRelatedTable()
		{
			var dataSet = new DataSet();
			var names = NamesTable("Names", dataSet);
			var other = NamesTable("Other", dataSet);
			var orders = new DataTable("Orders", dataSet);
			var index = Make<DataRelationIndexColumn>(names, orders);
			// The value column has to come from the index's related table; one from another table
			// is refused with an ArgumentException, arriving wrapped by reflection.
			var error = Assert.Throws<TargetInvocationException>(() => Make<DataRelationColumn<string>>(index, other.Columns.GetColumn<string>("n")));
			Assert.IsAssignableFrom<ArgumentException>(error.InnerException);
		}

		[Fact]
		public void RelationColumnsAreRebuiltOntoTheNamedColumn()
		{
			var dataSet = new DataSet();
			var names = new DataTable("Names", dataSet);
			names.AddColumn<string>("a", "");
			names.AddColumn<string>("n", "");
			var orders = new DataTable("Orders", dataSet);
			var index = Make<DataRelationIndexColumn>(names, orders);
			// n is Names' second column, so the rebuilt relation shows it follows the column by
			// name, not position 0.
			Make<DataRelationColumn<string>>(index, names.Columns.GetColumn<string>("n"));

			var rebuilt = new DataSet();
			// Both schemes go to MakeTables together, so the index column of Orders finds Names in
			// the new set.
			rebuilt.MakeTables(new[] { names.GetScheme(), orders.GetScheme() });
			var relation = (DataRelationColumn<string>)rebuilt.GetTable("Orders").GetColumn(1);
			Assert.Equal("n", relation.RelatedBaseColumn.Name);
			Assert.Same(rebuilt.GetTable("Names"), ((DataRelationIndexColumn)rebuilt.GetTable("Orders").GetColumn(0)).RelationTable);
		}

		[Fact]
		public void RecordClassSourceCompilesAndCompares()
		{
			var heads = new[] { "Name".ToDataHead(typeof(string)), "Count".ToDataHead(typeof(int)) }.ToDataHeadSet();
			var code = new StringWriter();
			// WriteClassCode writes a class Sample with one property per head; compiling the
			// source shows it builds and gives value equality, matching hash codes, a readable
			// ToString and == and != operators.
			heads.WriteClassCode(code, "Sample");
			var errors = new StringWriter();
			var assembly = new CSharpDLLCompiler("DataTestsSample", CompilerOptions.CommonStrong).Compile(errors, code.ToString());
			Assert.True(assembly != null, errors + code.ToString());

			var type = assembly.GetTypes().Single(t => t.Name == "Sample");
			var a = Activator.CreateInstance(type, "a", 1);
			Assert.Equal("a", type.GetProperty("Name").GetValue(a));
			Assert.Equal(1, type.GetProperty("Count").GetValue(a));
			Assert.True(a.Equals(Activator.CreateInstance(type, "a", 1)));
			Assert.False(a.Equals(Activator.CreateInstance(type, "a", 2)));
			Assert.Equal(a.GetHashCode(), Activator.CreateInstance(type, "a", 1).GetHashCode());
			Assert.Contains("Name = a", a.ToString());

			var equal = type.GetMethod("op_Equality");
			Assert.True((bool)equal.Invoke(null, new[] { a, Activator.CreateInstance(type, "a", 1) }));
			// The operators handle null: an object against null is unequal, while two nulls are
			// equal.
			Assert.False((bool)equal.Invoke(null, new[] { a, null }));
			Assert.True((bool)equal.Invoke(null, new object[] { null, null }));
			Assert.True((bool)type.GetMethod("op_Inequality").Invoke(null, new[] { null, a }));
		}

		[Fact]
		public void RecordModeClassesToObjects()
		{
			// Under ColumnHeaderFormat(1) the first array is the header line and the rest are
			// records.
			var records = new RecordSet(new[] { new[] { "Name", "unit price" }, new[] { "a", "1.5" }, new[] { "b", "2" } }, new ColumnHeaderFormat(1));
			var code = new StringWriter();
			// With the third argument true, the class holds a RecordSet.Record.
			records.Headers.WriteClassCode(code, "Row", true);
			Assert.Contains("class Row", code.ToString());
			Assert.Contains("RecordSet.Record Record", code.ToString());
			// The label "unit price" becomes the property UnitPrice.
			var rows = records.ToObjects("Priced").Cast<dynamic>().ToArray();
			// Values come back as the text they were given, "1.5" and "2", not as numbers.
			Assert.Equal(new[] { "a", "b" }, rows.Select(r => (string)r.Name));
			Assert.Equal(new[] { "1.5", "2" }, rows.Select(r => (string)r.UnitPrice));
		}

		[Fact]
		public void StandardKeysAndCodeWords()
		{
			Assert.Equal("LABEL", DataHead.Keys.Label);
			Assert.Equal(new KeyValuePair<string, string>("UNIT", "m"), DataHead.Keys.Unit("m"));
			Assert.Equal(new KeyValuePair<string, int>("EXCEPTION VALUE", -1), DataHead.Keys.Exception(-1));
			Assert.Equal("EXCEPTION TEXT", DataHead.Keys.ExceptionText("NaN").Key);
			Assert.Equal("VALUE CONVERTER", DataHead.Keys.Converter("c").Key);
			Assert.Equal("TEXT CONVERT MODE", DataHead.Keys.TextConvertMode("t").Key);
			Assert.Equal("VALUE CONVERT MODE", DataHead.Keys.ValueConvertMode("v").Key);

			// ToCodeWord gives "_" for empty text, puts an X before a leading digit, and turns
			// "unit price" into "UnitPrice".
			Assert.Equal("_", DataSetExtensions.ToCodeWord(""));
			Assert.StartsWith("X3", DataSetExtensions.ToCodeWord("3d"));
			Assert.Equal("UnitPrice", DataSetExtensions.ToCodeWord("unit price"));
		}
	}
}
