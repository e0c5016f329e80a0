/*
 * Holds a list of command tokens read from the command line or from .inf initializer files. The
 * indexer and the properties built on it return "" instead of throwing when no token exists.
 * FromArguments tokenizes the command line, expands a leading .inf argument into that file's
 * tokens, and then always appends the tokens of the application's initializer file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PelsaVan.IO;
using PelsaVan.Text;

namespace PelsaVan.IO
{
    /// <summary>
    ///  문자열 배열를 감싸서 이전의 기능을 예외 없이 가능하고 더욱 단순하게 해주는 구조체입니다.
    /// </summary>
    [Serializable]
    public struct TextCommandSet : IEnumerable<string>
    {
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        private readonly IList<string> _commands;

        internal TextCommandSet(IEnumerable<string> commands)
        {
            // A null sequence, or one that is left with no non-empty strings after filtering, is
            // stored as null, which makes IsValid false.
            if (commands == null)
                _commands = null;
            else
            {
                _commands = commands
                                .Where(item => item != null && item.Length > 0)
                                .ToArray();
                if (_commands.Count == 0)
                    _commands = null;
            }
        }

        public string this[int index]
        {
            get
            {
                // Negative or out-of-range indexes, and an empty set, give "", so MainCommand and
                // FirstArgument never throw.
                if (_commands == null || _commands.Count <= index || index < 0)
                    return "";
                else
                    return _commands[index];
            }
        }
        public string MainCommand
        {
            get
            {
                return this[0];
            }
        }
        public string FirstArgument
        {
            get
            {
                return this[1];
            }
        }
        public bool IsValid
        {
            get
            {
                return _commands != null;
            }
        }
        public int ArgumentsCount
        {
            get
            {
                // The count includes every stored token, the main command among them.
                if (_commands != null)
                    return _commands.Count;
                else
                    return 0;
            }
        }
        public IEnumerable<string> Arguments
        {
            get
            {
                return this.Skip(1);
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return (_commands ?? _commands.ToEmpty()).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        public override string ToString()
        {
            return NumberFormatOptions.ToStringValid(IsValid, _commands);
        }
        public static TextCommandSet FromArguments(string commandsText = null, XsvFormat? format = null, string subName = null, Encoding encoding = null)
        {
            XsvFormat validFormat = format ?? XsvFormat.SsvMultiLine;
            // The query is lazy and is enumerated again by Count and by each later use. Tokens
            // come from splitting into lines, parsing each line as separated values and dropping
            // empty results.
            var commands = (commandsText ?? Environment.CommandLine)
                                .SplitToLines()
                                .ToSeparatedValues(validFormat)
                                .SelectMany()
                                .Where(arg => arg != null && arg.Length > 0);
            if (commands.Count() >= 2)
            {
                // The second token is resolved relative to the executable's folder. The extension
                // check is case-sensitive, so only a lowercase ".inf" matches.
                var file = Files.ExeFile.Directory.GetRelativeFile(commands.Skip(1).First());
                if (file.Exists && file.Extension == ".inf")
                    commands = FromFile(file, validFormat, encoding).Concat(commands.Skip(2)).ConcatInFirst(file.FullName);
            }
            // The initializer file's tokens are appended in every case; a missing file contributes
            // nothing.
            commands = commands.Concat(FromFile(Files.InitializerFile(subName), validFormat, encoding));
            return new TextCommandSet(commands);
        }
        public static TextCommandSet FromFile(FileInfo file, XsvFormat? format = null, string subName = null, Encoding encoding = null)
        {
            // A null file falls back to the initializer file for subName, read with the
            // SsvMultiLine format by default.
            FileInfo initFile = file ?? Files.InitializerFile(subName);
            return new TextCommandSet(FromFile(initFile, format ?? XsvFormat.SsvMultiLine, encoding));
        }
        private static IEnumerable<string> FromFile(FileInfo file, XsvFormat validFormat, Encoding encoding)
        {
            // Where a line contains "//", it is cut at that point before being parsed, so trailing
            // notes are dropped. A file that does not exist yields no tokens.
            return file.Exists ?
                     Files.Text(encoding).Load(file, FileOpenOptions.SelectLastAccess)
                         .Select(line => line.IfExists("//", range => line.Substring(0, range.Start)))
                         .ToSeparatedValues(validFormat)
                         .SelectMany()
                    : Enumerable.Empty<string>();
        }
    }
}
