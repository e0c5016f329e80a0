using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan
{
	/// <summary>Character sets shared by the text and file helpers.</summary>
	public static class Chars
	{
		private static readonly char[] __file_system_invalid_chars = "\"<>|:*?\\/".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

		/// <summary>The separators of directories in a path, as strings (an <see cref="IList{T}"/>).</summary>
		public static IEnumerable<string> FilePathDirectorySeparators { get; } = Array.AsReadOnly(new[] { "\\", "/" });

		public static IEnumerable<char> FilePathDirectorySeparatorChars { get; } = Array.AsReadOnly(new[] { '\\', '/' });

		/// <summary>The line breaks, the longest first.</summary>
		public static IList<string> LineSeparators { get; } = Array.AsReadOnly(new[] { "\r\n", "\n", "\r" });

		/// <summary>The characters that enclose a value holding separators or line breaks.</summary>
		public static string ValueCatchers => "\"";

		/// <summary>The characters that cannot stand in the name or an extension of a file kind of a file dialog filter.</summary>
		public static IEnumerable<char> FileKindInvalidChars { get; } = Array.AsReadOnly(new[] { '|', ';' });

		/// <summary>
		/// Replaces with <paramref name="replacement"/> each character that Windows does not allow in a path; <paramref name="any"/>
		/// keeps the wild cards "*" and "?", <paramref name="drive"/> keeps ":", and <paramref name="dir"/> keeps the directory separators.
		/// </summary>
		public static string ToFileSystemValidChars(string fileSystemPath, bool any, bool drive, bool dir, string replacement)
		{
			var builder = new System.Text.StringBuilder(fileSystemPath.Length);
			foreach (var c in fileSystemPath)
			{
				var valid = !__file_system_invalid_chars.Contains(c)
					|| (any && (c == '*' || c == '?'))
					|| (drive && c == ':')
					|| (dir && (c == '\\' || c == '/'));
				if (valid) builder.Append(c); else builder.Append(replacement);
			}
			return builder.ToString();
		}
	}
}
