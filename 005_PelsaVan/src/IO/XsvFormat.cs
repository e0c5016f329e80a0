/*
 * Describes a delimited text format: the separator, an optional quote character, whether a quoted
 * value may span lines, and the line break placed inside such values. The struct is immutable, so
 * ChangeName builds a copy, and the static presets return a fresh value on each access.
 * SeparatedValues reads Separator, Catcher, IsCatchable, SupportsMultiLine and NewLine while
 * splitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.IO
{
	/// <summary>
	/// 区切り文字で値を並べるテキスト形式 (csv, tsv, ssv) の書式です。
	/// </summary>
	[Serializable]
	public struct XsvFormat
	{
		readonly string _file_type_name;
		readonly string _file_extension;
		readonly string _separator;
		readonly string _catcher;
		readonly bool _supports_multi_line;
		readonly string _new_line;

		/// <param name="fileTypeName">ファイルの種類の表示名</param>
		/// <param name="fileExtension">標準拡張子</param>
		/// <param name="separator">値の区切り文字</param>
		/// <param name="valueCatchers">値を囲む文字 (先頭の一文字を使います) <n/> null なら値を囲みません</param>
		/// <param name="supportsMultiLine">囲まれた値が複数行に渡ることを許す場合は true</param>
		/// <param name="newLine">値の中の改行文字</param>
		public XsvFormat(string fileTypeName, string fileExtension, string separator, IEnumerable<char> valueCatchers, bool supportsMultiLine, string newLine)
		{
			_file_type_name = fileTypeName;
			_file_extension = fileExtension;
			_separator = separator;
			// Only the first character is kept, as a one-character string; a null or empty
			// sequence leaves quoting off.
			_catcher = valueCatchers == null || !valueCatchers.Any() ? null : valueCatchers.First().ToString();
			_supports_multi_line = supportsMultiLine;
			_new_line = newLine;
		}

		public string FileTypeName => _file_type_name;
		public string FileExtension => _file_extension;
		public string Separator => _separator;
		public string Catcher => _catcher;
		/// <summary>
		/// Also false for the default struct, whose catcher is null.
		/// </summary>
		public bool IsCatchable => !string.IsNullOrEmpty(_catcher);
		public bool SupportsMultiLine => _supports_multi_line;
		public string NewLine => _new_line ?? Environment.NewLine;
		/// <summary>
		/// 区切り文字を持たない書式 (default 値) は無効です。
		/// </summary>
		public bool IsValid => !string.IsNullOrEmpty(_separator);

		/// <summary>
		/// The stored catcher string is passed back as a char sequence, so its first character is
		/// kept again and null stays null.
		/// </summary>
		public XsvFormat ChangeName(string fileTypeName) => new XsvFormat(fileTypeName, _file_extension, _separator, _catcher, _supports_multi_line, _new_line);
		public override string ToString() => _file_type_name;

		#region Presets
		/// <summary>
		/// The preset families differ only in quoting. Plain ones never quote, Extended ones quote
		/// with a double quote within one line, and MultiLine ones let a quoted value continue
		/// across lines. Every preset uses CRLF inside values.
		/// </summary>
		public static XsvFormat Csv => new XsvFormat("CSV File (Comma Separated Value)", "csv", ",", null, false, "\r\n");
		public static XsvFormat CsvExtended => new XsvFormat("CSV File (Extended)", "csv", ",", "\"", false, "\r\n");
		public static XsvFormat CsvMultiLine => new XsvFormat("CSV File (Multi Line Supported)", "csv", ",", "\"", true, "\r\n");
		public static XsvFormat Tsv => new XsvFormat("TSV File (Tab Separated Value)", "tsv", "\t", null, false, "\r\n");
		public static XsvFormat TsvText => new XsvFormat("TSV File (Tab Separated Value)", "txt", "\t", null, false, "\r\n");
		public static XsvFormat Ssv => new XsvFormat("SSV File (Space Separated Value)", "ssv", " ", null, false, "\r\n");
		public static XsvFormat SsvExtended => new XsvFormat("SSV File (Extended)", "ssv", " ", "\"", false, "\r\n");
		public static XsvFormat SsvMultiLine => new XsvFormat("SSV File (Multi Line Supported)", "ssv", " ", "\"", true, "\r\n");
		public static XsvFormat SsvText => new XsvFormat("SSV File (Space Separated Value)", "txt", " ", null, false, "\r\n");
		public static XsvFormat SsvTextExtended => new XsvFormat("SSV File (Extended)", "txt", " ", "\"", false, "\r\n");
		public static XsvFormat SsvTextMultiLine => new XsvFormat("SSV File (Multi Line Supported)", "txt", " ", "\"", true, "\r\n");
		#endregion Presets
	}
}
