/*
 * Checks value converters, comparers and the serializable wrappers for functions, types and
 * methods. Most of them are passed through RoundTrip to prove they still work after being written
 * with BinaryFormatter and read back. The file also checks export and import of a static resource
 * and the sizes of embedded images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using PelsaVan.Resources;
using PelsaVan.Runtime.Serialization;
using Xunit;

namespace PelsaVan.Tests
{
	public class ValuesTests
	{
		/// <summary>
		/// Serializes to memory, rewinds to position 0 so Deserialize reads from the start rather
		/// than from the end of the written data, and casts back to the requested type.
		/// </summary>
		private static T RoundTrip<T>(T value)
		{
			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, value);
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// A public static method, because FromStaticMethod rejects a lambda with
		/// ArgumentException.
		/// </summary>
		public static string Twice(string text) => text + text;

		[Fact]
		public void ConvertersConvertBothWaysChainedAndReversed()
		{
			// from1 converts int to string and from2 converts back. Convert is chosen by argument
			// type, so one object converts both ways, and after Switch it still does.
			var converter = ValueConverters.Converter<int, string>(from1: i => i.ToString(), from2: int.Parse);
			Assert.Equal("5", converter.Convert(5));
			Assert.Equal(7, converter.Convert("7"));
			Assert.Equal(7, converter.Switch().Convert("7"));
			Assert.Equal("8", converter.Switch().Convert(8));

			var toDouble = ValueConverters.Converter<string, double>(from1: text => double.Parse(text, CultureInfo.InvariantCulture), from2: d => d.ToString(CultureInfo.InvariantCulture));
			// Combine joins the two converters through their shared string side. 12 goes to "12"
			// and then to 12.0, and 2.0 goes back through "2" to 2.
			var chained = converter.Combine(toDouble);
			Assert.Equal(12.0, chained.Convert(12));
			Assert.Equal(2, chained.Convert(2.0));
			// The shared string side is found even when one converter is switched, so these chains
			// still link int and double.
			Assert.Equal(3.0, converter.Combine(toDouble.Switch()).Convert(3));
			Assert.Equal(4, converter.Switch().Combine(toDouble).Switch().Convert(4.0));

			// Giving only from1 throws, so both directions must be supplied.
			Assert.Throws<ArgumentNullException>(() => ValueConverters.Converter<int, string>(from1: i => i.ToString()));
		}

		[Fact]
		public void StringConvertersParseAndFormat()
		{
			// With only a parser given, int is still formatted to text.
			var parse = ValueConverters.StringConverter<int>(fromText: int.Parse);
			Assert.Equal(12, parse.Convert("12"));
			Assert.Equal("12", parse.Convert(12));
			// With only a formatter, parsing any text yields the default value Friday. Monday is
			// formatted by its first two letters, "Mo".
			var named = ValueConverters.StringConverter<DayOfWeek>(fromItem: day => day.ToString().Substring(0, 2), defaultValue: DayOfWeek.Friday);
			Assert.Equal(DayOfWeek.Friday, named.Convert("anything"));
			Assert.Equal("Mo", named.Convert(DayOfWeek.Monday));
		}

		[Fact]
		public void FormatConvertersOfSerializableTypesAreListedSerializable()
		{
			var converter = ValueConverters.StringConverter<int>();
			Assert.Contains(converter.GetType(), ValueConverters.SerializableTypes(typeof(string), typeof(int)));
		}

		[Fact]
		public void SerializableConvertersSurviveARoundTrip()
		{
			// Convert.ToString is a static method, so the converter survives serialization and
			// still converts both ways.
			var converter = RoundTrip(ValueConverters.Converter<string, int>(from1: int.Parse, from2: Convert.ToString));
			Assert.Equal(3, converter.Convert("3"));
			Assert.Equal("4", converter.Convert(4));
			Assert.Equal(5, RoundTrip(converter.Switch()).Convert("5"));
		}

		[Fact]
		public void ComparersFromDelegatesExpressionsAndCode()
		{
			var descending = ValueComparers.Comparer<int>(comparison: (a, b) => b.CompareTo(a));
			Assert.Equal(new[] { 3, 2, 1 }, new[] { 3, 1, 2 }.OrderBy(x => x, descending));

			// An expression comparer orders by length difference, so "b", "aa", "ccc".
			var byLength = ValueComparers.Comparer<string>(expression: (a, b) => a.Length - b.Length);
			Assert.Equal(new[] { "b", "aa", "ccc" }, new[] { "ccc", "b", "aa" }.OrderBy(x => x, byLength));

			// A comparer compiled from code text survives a round trip and still sorts descending.
			var fromCode = RoundTrip(ValueComparers.Comparer<int>(code: "(a, b) => b.CompareTo(a)"));
			Assert.Equal(new[] { 3, 2, 1 }, new[] { 1, 3, 2 }.OrderBy(x => x, fromCode));

			var equality = ValueComparers.EqualityComparer<string>(comparison: (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase));
			Assert.True(equality.Equals("A", "a"));
			// A null first comparer argument throws ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => ValueComparers.Comparer<int, int, int>(null, Comparer<int>.Default, selector1: x => x, selector2: x => x));
		}

		[Fact]
		public void DefaultComparersSurviveARoundTrip()
		{
			var comparer = RoundTrip(ValueComparers.Comparer<int>());
			Assert.True(comparer.Compare(1, 2) < 0);
			var equality = RoundTrip(ValueComparers.EqualityComparer<string>());
			Assert.True(equality.Equals("a", "a"));
			Assert.False(equality.Equals("a", "b"));
			Assert.True(ValueComparers.DefaultStringComparer.Compare("a", "b") < 0);
		}

		[Fact]
		public void CombinedProjectedAndTupleComparers()
		{
			var byLength = ValueComparers.Comparer<string>(comparison: (a, b) => a.Length.CompareTo(b.Length));
			// Combine compares by length first and falls back to ordinal order on ties, so "a"
			// comes before "b" and both before "aa".
			var combined = byLength.Combine(StringComparer.Ordinal);
			Assert.Equal(new[] { "a", "b", "aa" }, new[] { "aa", "b", "a" }.OrderBy(x => x, combined));

			// Select compares the projected values, so -3 and 3 are equal under Math.Abs.
			var byAbs = Comparer<int>.Default.Select<int, int>(selector: Math.Abs);
			Assert.Equal(0, byAbs.Compare(-3, 3));
			Assert.True(Comparer<int>.Default.ToEquality().Equals(2, 2));
			Assert.True(EqualityComparer<int>.Default.ToComparison().Compare(2, 2) == 0);
			Assert.True(((Comparison<int>)((a, b) => a.CompareTo(b))).CompareEquals(4, 4));

			var pairs = new[] { new KeyValuePair<int, string>(2, "a"), new KeyValuePair<int, string>(1, "b"), new KeyValuePair<int, string>(1, "a") };
			// WithValue sorts by key and then by value, giving 1a, 1b, 2a. WithKey on the string
			// comparer (next line) sorts by value first and then by key, giving 1a, 2a, 1b.
			Assert.Equal(new[] { "1a", "1b", "2a" }, pairs.OrderBy(p => p, Comparer<int>.Default.WithValue<int, string>(StringComparer.Ordinal)).Select(p => p.Key + p.Value));
			Assert.Equal(new[] { "1a", "2a", "1b" }, pairs.OrderBy(p => p, StringComparer.Ordinal.WithKey<int, string>(Comparer<int>.Default)).Select(p => p.Key + p.Value));

			var tuples = new[] { Tuple.Create(1, "b"), Tuple.Create(0, "z"), Tuple.Create(1, "a") };
			// With sorts tuples by Item1 and then by Item2: (0,z), (1,a), (1,b).
			Assert.Equal(new[] { "z", "a", "b" }, tuples.OrderBy(t => t, Comparer<int>.Default.With<int, string>(StringComparer.Ordinal)).Select(t => t.Item2));
			Assert.True(RoundTrip(ValueComparers.Comparer<int>().With<int, int>(ValueComparers.Comparer<int>())).Compare(Tuple.Create(1, 2), Tuple.Create(1, 3)) < 0);
		}

		[Fact]
		public void SerializableFunctionsAreInvokedAfterARoundTrip()
		{
			var parse = SerializableFunction.FromStaticMethod<Func<string, int>>(int.Parse);
			Assert.Equal(5, parse.Invoke("5"));
			Assert.Equal(6, RoundTrip(parse).Invoke("6"));
			Assert.Equal("xx", RoundTrip(SerializableFunction.FromStaticMethod<Func<string, string>>(Twice)).Invoke("x"));

			var twice = RoundTrip(SerializableFunction.FromExpression<Func<int, int>>(x => x * 2));
			Assert.Equal(8, twice.Invoke(4));
			Assert.Equal(9, RoundTrip(SerializableFunction.FromCode<Func<int, int>>("x => x + 1")).Invoke(8));

			// A lambda is not a static method, so FromStaticMethod throws ArgumentException. From
			// with no function throws ArgumentNullException.
			Assert.Throws<ArgumentException>(() => SerializableFunction.FromStaticMethod<Func<int, int>>(x => x));
			Assert.Throws<ArgumentNullException>(() => SerializableFunction.From<Func<int, int>>());
		}

		[Fact]
		public void SerializableTypesAndMethodsSurviveARoundTrip()
		{
			// Generic types such as List of a test class are restored to the same Type after a
			// round trip.
			Assert.Equal(typeof(ValuesTests), RoundTrip(new SerializableType(typeof(ValuesTests))).Type);
			Assert.Equal(typeof(List<ValuesTests>), RoundTrip(new SerializableType(typeof(List<ValuesTests>))).Type);
			var method = typeof(Math).GetMethod("Abs", new[] { typeof(double) });
			Assert.Equal(method, RoundTrip(new SerializableMethodInfo(method)).Method);
		}

		/// <summary>
		/// Serializable because Export and Import carry the shared Data instance through
		/// serialization.
		/// </summary>
		[Serializable]
		public sealed class CoreTestResource : StaticSerializableResource<CoreTestResource>
		{
			public string A;
		}

		[Fact]
		public void StaticResourceIsExportedAndImportedAgain()
		{
			// Export takes "saved", and Import then overwrites the later "changed", so the order
			// of these calls matters.
			CoreTestResource.Data.A = "saved";
			CoreTestResource.Export();
			CoreTestResource.Data.A = "changed";
			CoreTestResource.Import();
			Assert.Equal("saved", CoreTestResource.Data.A);
		}

		[Fact]
		public void EmbeddedImagesLoad()
		{
			// Each player image and the logo icon are 16 pixels wide.
			Assert.Equal(16, Logo.Icon.Width);
			Assert.NotNull(Logo.Image);
			foreach (var image in new[] { PlayerImages.Back, PlayerImages.FastForward, PlayerImages.FastReverse, PlayerImages.Next, PlayerImages.Pause, PlayerImages.Play, PlayerImages.Stop })
				Assert.Equal(16, image.Width);
		}
	}
}
