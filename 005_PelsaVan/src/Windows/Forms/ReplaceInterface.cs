/*
 * Holds a set of display texts, each in a public string field, with a read-only property per field
 * that returns the field, or a built-in text when the field is null. The base class keeps one
 * shared instance: its static constructor imports an Xml file named after the type, falls back to
 * a new instance, and Export writes the instance back. On deserialization, any field the file
 * leaves null takes its value from the instance already loaded, so a re-import keeps earlier texts
 * that the file lacks.
 */
using PelsaVan.Runtime.Serialization;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// Passing its own type as T gives the base's static Data, Import and Export one
	/// ReplaceInterface instance to work on, and the implicit public parameterless constructor
	/// meets the new() constraint.
	/// </summary>
	public class ReplaceInterface : StaticSerializableResource<ReplaceInterface>
	{
		/// <summary>
		/// These fields must stay public because the base fills missing ones by reflection through
		/// GetType().GetFields(), which sees only public fields; a null field means the text is not
		/// set.
		/// </summary>
		public string textRegex;
		public string textMatchTag;
		public string textCaseChange;
		public string textTextTag;
		public string textNumberTag;

		public string textKeepLine;
		public string textCalculateNumber;
		public string textPatternNextLine;
		public string textPatternNumber;
		public string textCheckCase;
		public string textEachLine;
		public string textLinesPattern;
		public string textAsWord;
		public string textMultiLine;
		public string textIgnoreWhite;
		public string textUseRegex;
		public string textSingleLine;
		public string textBackword;
		public string textToRegex;

		public string textPatternAnyChar;
		public string textPatternSpaces;
		public string textPatternLineHead;
		public string textPatternLineTail;
		public string textPatternWord;
		public string textPatternNum;
		public string textPatternInt;
		public string textPatternHtmlTag;
		public string textPatternGroup;

		public string textImport;
		public string textExport;

		public string textActionCut;
		public string textActionCopy;
		public string textActionPaste;

		public string textReplaceAll;
		public string textReplaceNext;
		public string textReplaceFirst;
		public string textSearchNext;
		public string textSearchFirst;
		public string textCancel;

		/// <summary>
		/// Only null falls back to the default, because ?? keeps an empty string, so an empty entry
		/// in the file shows no text rather than the default.
		/// </summary>
		public string Regex { get { return textRegex ?? @"\t / \r / \n"; } }
		public string MatchTag { get { return textMatchTag ?? @"MATCH: \1"; } }
		public string CaseChange { get { return textCaseChange ?? @"CHANGE: \2U / \3L"; } }
		public string TextTag { get { return textTextTag ?? @"SPECIAL: \#4"; } }
		public string NumberTag { get { return textNumberTag ?? @"NUMBER: \@@ / \@5"; } }

		public string KeepLine { get { return textKeepLine ?? @"KEEP LINE"; } }
		public string CalculateNumber { get { return textCalculateNumber ?? @"CALCULATE NUMBER"; } }
		public string PatternNextLine { get { return textPatternNextLine ?? @"NEXT LINE"; } }
		public string PatternNumber { get { return textPatternNumber ?? @"NUMBER"; } }
		public string CheckCase { get { return textCheckCase ?? @"A a"; } }
		public string EachLine { get { return textEachLine ?? @"EACH LINE"; } }
		public string LinesPattern { get { return textLinesPattern ?? @"MULTI LINE PATTERN"; } }
		public string AsWord { get { return textAsWord ?? @"WORD TO WORD"; } }
		public string MultiLine { get { return textMultiLine ?? @"^ $"; } }
		/// <summary>
		/// This is not a verbatim string, so the default holds a real carriage return and line feed
		/// and spans two lines.
		/// </summary>
		public string IgnoreWhite { get { return textIgnoreWhite ?? "IGNORE\r\n<┘&& #COMMENT"; } }
		public string UseRegex { get { return textUseRegex ?? @"REGEX"; } }
		public string SingleLine { get { return textSingleLine ?? @"・"; } }
		/// <summary>
		/// Backward reads the field textBackword, so an entry in the file must use the field's
		/// spelling to set this text.
		/// </summary>
		public string Backward { get { return textBackword ?? @"BACKWARD"; } }
		public string ToRegex { get { return textToRegex ?? @"TO REGEX"; } }

		public string PatternAnyChar { get { return textPatternAnyChar ?? @"ANY CHARACTOR"; } }
		public string PatternSpaces { get { return textPatternSpaces ?? @"SPACES"; } }
		public string PatternLineHead { get { return textPatternLineHead ?? @"LINE HEAD"; } }
		public string PatternLineTail { get { return textPatternLineTail ?? @"LINE TAIL"; } }
		public string PatternWord { get { return textPatternWord ?? @"WORD"; } }
		public string PatternNum { get { return textPatternNum ?? @"NUMBER"; } }
		public string PatternInt { get { return textPatternInt ?? @"INTEGER"; } }
		public string PatternHtmlTag { get { return textPatternHtmlTag ?? @"HTML TAG"; } }
		public string PatternGroup { get { return textPatternGroup ?? @"GROUP"; } }

		/// <summary>
		/// These two properties read textImport and textExport, which lack the Action prefix that
		/// the property names carry.
		/// </summary>
		public string ActionImport { get { return textImport ?? @"IMPORT"; } }
		public string ActionExport { get { return textExport ?? @"EXPORT"; } }

		public string ActionCut { get { return textActionCut ?? @"CUT"; } }
		public string ActionCopy { get { return textActionCopy ?? @"COPY"; } }
		public string ActionPaste { get { return textActionPaste ?? @"PASTE"; } }

		public string ReplaceAll { get { return textReplaceAll ?? @"ReplaceAll"; } }
		public string ReplaceNext { get { return textReplaceNext ?? @"ReplaceNext"; } }
		public string ReplaceFirst { get { return textReplaceFirst ?? @"ReplaceFirst"; } }
		public string SearchNext { get { return textSearchNext ?? @"SearchNext"; } }
		public string SearchFirst { get { return textSearchFirst ?? @"SearchFirst"; } }
		public string Cancel { get { return textCancel ?? @"Cancel"; } }
	}
}
