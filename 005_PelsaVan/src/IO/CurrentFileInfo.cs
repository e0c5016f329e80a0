/*
 * Remembers, per file kind, the paths last used for loading and for saving, in two dictionaries
 * keyed by the kind's name. The two-argument indexer picks the dictionary by the Save flag. The
 * one-argument indexer keeps an ordered list of load paths under the keys Name, Name1, Name2 and
 * so on. Both setters store and then call Export, while Reset only removes entries. Load paths are
 * returned only for files that exist; save paths are returned as stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;

namespace PelsaVan.IO
{
	[Serializable]
	internal sealed class CurrentFileInfo : StaticSerializableResource<CurrentFileInfo>
	{
		readonly	Dictionary<string, string>	LoadFilePath	= new Dictionary<string, string>();
		readonly	Dictionary<string, string>	SaveFilePath	= new Dictionary<string, string>();



		public		FileInfo											this[IFileKind kind, FileOpenOptions option]
		{
			get
			{
				return	(option & FileOpenOptions.Save) != 0	?	Get(SaveFilePath, kind, ToSavingFile)
															:	Get(LoadFilePath, kind, ToLoadingFile);
			}
			set
			{
				if((option & FileOpenOptions.Save) != 0)	Set(SaveFilePath, kind, value);
				else										Set(LoadFilePath, kind, value);
				
				Export();
			}
		}
		public		IEnumerable<FileInfo>								this[IFileKind kind]
		{
			get
			{
				return	LoadingFiles(kind);
			}
			set
			{
				LoadingFiles(kind, value);
				Export();
			}
		}



		public		void	Reset(IFileKind kind, FileOpenOptions option)
		{
			Dictionary<string, string>	dict	= (option & FileOpenOptions.Save) != 0 ? SaveFilePath : LoadFilePath;

			// Keys are tried in the order Name, Name1, Name2, and collection stops at the first
			// absent one, so with Csv, Csv1 and Csv3 stored, Csv3 is kept.
			string[]	keys	= TypeInference.Cash(0).Repeat(-1).Select((a, i) => i == 0 ? kind.Name : kind.Name + i).TakeWhile(key => dict.ContainsKey(key)).ToArray();
			foreach(var a in keys)
				dict.Remove(a);
		}
		



		static		FileInfo				ToLoadingFile(string path)
		{
			if(path == null)	return	null;

			FileInfo	file	= path.ToFile();
			return	(file == null || !file.Exists) ? null : file;
		}
		static		FileInfo				ToSavingFile(string path)
		{
			if(path == null)	return	null;

			FileInfo	file	= path.ToFile();
			return	file;
		}

		IEnumerable<FileInfo>	LoadingFiles(IFileKind kind)
		{
			if(kind == null || kind.Name == null)	return	Enumerable.Empty<FileInfo>();

			// Sorting by key length before the key keeps numeric order for the suffixes, so Csv2
			// comes before Csv10.
			var		files	= LoadFilePath
										.Where(pair => pair.Value != null && IsLoadingKey(pair.Key, kind))
										.SelectValues(ToLoadingFile)
										.Where(pair => pair.Value != null)
										.OrderBy(pair => pair.Key.Length)
										.ThenBy(pair => pair.Key)
										.SelectValue();

			return	files;
		}
		void					LoadingFiles(IFileKind kind, IEnumerable<FileInfo> files)
		{
			if(kind == null || kind.Name == null || files == null)	return;

			// Files that are null or missing are skipped before numbering, so the saved keys have
			// no gaps. Earlier numbered keys of the kind are removed first.
			var		paths	= files.Where(file => file != null && file.Exists).ZipKey((path, i) => i == 0 ? kind.Name : kind.Name + i);
			foreach(var key in LoadFilePath.Keys.Where(key => IsLoadingKey(key, kind)).ToArray())
				LoadFilePath.Remove(key);
			foreach(var path in paths)
				LoadFilePath[path.Key]	= path.Value.FullName;
		}


		static		bool					IsLoadingKey(string key, IFileKind kind)
		{
			// An empty suffix passes All, so the bare kind name counts as the first loading key.
			return	key != null && key.StartsWith(kind.Name) && key.Substring(kind.Name.Length).All(char.IsDigit);
		}

		static		FileInfo				Get(Dictionary<string, string> path, IFileKind kind, Func<string, FileInfo> selector)
		{
			if(kind != null && path.ContainsKey(kind.Name) && path[kind.Name] != null)
			{
				FileInfo	file	= selector(path[kind.Name]);
				if(file != null)	return	file;
			}
			return	null;
		}
		static		void					Set(Dictionary<string, string> path, IFileKind kind, FileInfo file)
		{
			// A null kind or file stores nothing, so assigning null does not clear an entry.
			if(kind != null && file != null)
				path[kind.Name]	= file.FullName;
		}
	}
}
