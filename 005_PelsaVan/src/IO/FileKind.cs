using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    /// <summary>
    /// IFileKind의 대한 기본 규정입니다.
    /// </summary>
    [Serializable]
    class FileKind
        : PelsaVanCore.NonElement, IFileKind
    {
        /// <summary>
        /// 확장자 하나로 구성된 새로운 인스턴스를 초기화합니다. 
        /// </summary>
        /// <param name="name">파일 종류의 이름입니다.</param>
        /// <param name="extension">파일의 확장자입니다.</param>
        public FileKind(string name, string extension)
            : this(name, extension.Cash().Repeat(1))
        {
        }
        /// <summary>
        /// 파일 종류의 이름과 여러개의 확장자, 필터링 할때 여러개의 필터를 가진 새로운 인스턴스를 초기화합니다. 
        /// extensions는 필수적으로 하나의 확장자가 필요합니다.
        /// </summary>
        /// <param name="name">파일 종류의 이름입니다.</param>
        /// <param name="extensions">파일의 확장자들입니다.</param>
        public FileKind(string name, IEnumerable<string> extensions)
        {
            // Both arguments must be non-null; a null entry inside extensions is allowed and is
            // filtered out below.
            Checker.ArgumentNotNull(name);
            Checker.ArgumentNotNull(extensions);
            var separator_chars = FileSystemExtensions.__ext_separator_chars_array;
            _name = name;
            // Each extension is reduced to valid file-system characters, leading separator
            // characters are trimmed and runs of "*" collapse to one, so ".**" becomes "*";
            // empties and duplicates are dropped while first-seen order is kept.
            _extensions
              = extensions.Select(ext => ext == null ? null : ext.ToFileSystemValidChars(any: true).TrimStart(separator_chars).ReplaceByRegexWithoutTags(@"\*+", "*"))
                          .Where(ext => ext != null && ext.Length > 0)
                          .Distinct()
                          .ToArray()
                          .ToReadOnlyCollection();
        }
        readonly string _name;
        public string Name
        {
            get { return _name; }
        }
        /// <summary>
        /// The wildcard "*" is not a real extension, so a wildcard-first kind reports "" as its
        /// default, as does a kind with no extensions.
        /// </summary>
        public string DefaultExtension
        {
            get
            {
                return _extensions.Count <= 0
                    ? ""
                    : _extensions[0] == "*"
                    ? ""
                    : _extensions[0];
            }
        }
        readonly ReadOnlyCollection<string> _extensions;
        public IEnumerable<string> Extensions
        {
            get
            {
                return _extensions;
            }
        }
        public override string ToString()
        {
            return this.FileKindString();
        }
    }
}
