using PelsaVan; using PelsaVan.Collections; using PelsaVan.Runtime.Serialization; using PelsaVan.Data; using PelsaVan.ComponentModel; using System; using System.Drawing; using PelsaVan.Collections.Generic; using PelsaVan.Text; using PelsaVan.Numerics; using System.IO; using System.Collections.Generic; using System.Linq; using System.Text; using System.Reflection; using System.Windows.Forms; using PelsaVan.Windows.Forms; using PelsaVan.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
	public static class FileSystemExtensions
	{
		#region File Read/Write Methods

		/// <summary>
		/// Opens the stream to write text into the file.
		/// </summary>
		/// <param name="file"></param>
		/// <returns>The opened StreamWriter object.</returns>
		public static StreamWriter ToTextWriter(this FileInfo file, Encoding encoding = null, FileOpenOptions option = FileOpenOptions.Backup)
		{
			Checker.NotNull(file, 1);
			try {
				// ToWritingStream returns Stream.Null on failure, not null, so this writer is
				// usually non-null even when nothing can be written.
				return file.ToWritingStream(option).Cash().IfNotNull(new_stream =>
					new StreamWriter(new_stream, encoding ?? TextEncorders.Default),
					(StreamWriter)null);

			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
				return null;
			}
		}

		/// <summary>
		/// Opens the stream to read text in the file.
		/// </summary>
		/// <param name="file"></param>
		/// <returns>The opened StreamReader object.</returns>
		public static StreamReader ToTextReader(this FileInfo file, Encoding encoding = null)
		{
			Checker.NotNull(file, 1);
			try {
				// The encoding is passed through as given, with no default substituted here unlike
				// ToTextWriter.
				return file.ToReadingStream().Cash().IfNotNull(new_stream =>
					new StreamReader(new_stream, encoding),
					(StreamReader)null);
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
				return null;
			}
		}

		/// <summary>
		/// Opens the stream to write data into the file.
		/// </summary>
		/// <param name="file"></param>
		/// <returns>The opened Stream object.</returns>
        public static Stream ToWritingStream(this FileInfo file, FileOpenOptions option)
		{
			Checker.ArgumentNotNull(file, 1);

			// Processing FileOption
            option &= ~FileOpenOptions.Save;                                // Removing Save Option
			// Create truncates an existing file; Add (Append) takes precedence over New
			// (CreateNew), which throws inside the try below if the file exists and yields
			// Stream.Null.
			var file_mode = FileMode.Create;
			if ((option & FileOpenOptions.Add) != 0)
				file_mode = FileMode.Append;
			else if ((option & FileOpenOptions.New) != 0)
				file_mode = FileMode.CreateNew;

			if ((option & FileOpenOptions.Backup) != 0) {
				try {
					// Removing Duplicate File
					file.RemoveFileByBackup();
				} catch (Exception exception) {
					// Inform Exception
					Checker.Inform(exception, Consoles.ErrorInternal);
					// When the backup fails and no rename is requested, Stream.Null is returned so
					// the existing file is never overwritten; with ChangeName the write goes on to
					// a fresh name instead.
					if ((option & FileOpenOptions.ChangeName) == 0)
						return Stream.Null;
				}
			}

			if ((option & FileOpenOptions.ChangeName) != 0) {
				// Changing File
				var output_file = file;
				// Each pass tries the next numbered name built from the original file, so "a.txt"
				// becomes "a-0.txt", then "a-1.txt", until a name that does not exist is found;
				// the loop ends only when such a name turns up.
				for (int i = 0; output_file.Exists; i++) {
					output_file = file.ChangeName((name, ext) => name + "-" + i + ext);
				}
				file = output_file;
			}

			try {
				file.Directory.CreateDirectory();
				// Failures here return Stream.Null rather than null, so callers get a stream that
				// silently discards writes.
				return new FileStream(file.FullName, file_mode, System.IO.FileAccess.Write);
			} catch (Exception exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
				return Stream.Null;
			}
		}

		/// <summary>
		/// Opens the stream to read data in the file.
		/// </summary>
		/// <param name="file"></param>
		/// <returns>The opened Stream object.</returns>
		public static Stream ToReadingStream(this FileInfo file)
		{
			if (file == null)
				throw new ArgumentNullException();

			try {
				return new FileStream(file.FullName, FileMode.Open, System.IO.FileAccess.Read);
			} catch (Exception exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
				return Stream.Null;
			}
		}

		/// <summary>
		/// Removes the file that as same name as <param name="file"></param> by changing file name into "~+original_name".
		/// </summary>
		/// <param name="file"></param>
		public static void RemoveFileByBackup(this FileInfo file)
		{
			Checker.NotNull(file, 1);

			file.Refresh();
			if (!file.Exists)
				return;

			// The backup name prefixes "~" to the whole name, so "data.csv" becomes "~data.csv" in
			// the same directory.
			var temp_file = file.ChangeName("~" + file.Name, FileExtensionOptions.Ignore);
			// Any older backup is itself moved aside first, one "~" deeper ("~~data.csv"), so the
			// move below never collides; each save adds one more level to the chain.
			temp_file.RemoveFileByBackup();	// Remove Backup
			file.MoveTo(temp_file);
		}

		/// <summary>
		/// Moves the specified file to a new location, providing the option to specify a new file name.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="dest"></param>
		public static void MoveTo(this FileInfo file, FileInfo dest)
		{
			Checker.NotNull(file, 1);
			Checker.ArgumentNotNull(dest, 1);
			System.IO.File.Move(file.FullName, dest.FullName);
		}

		/// <summary>
		/// Copies an existing file, specifying whether to overwrite an existing file.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="dest"></param>
		/// <param name="overwrite"></param>
		public static void CopyTo(this FileInfo file, FileInfo dest, bool overwrite = false)
		{
			Checker.NotNull(file, 1);
			Checker.ArgumentNotNull(dest, 1);
			System.IO.File.Copy(file.FullName, dest.FullName, overwrite);
		}

		/// <summary>
		/// Enumerates all lines of files.
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static IEnumerable<string> ReadLines(this FileInfo file, Encoding encoding = null)
		{
			return ReadLinesCore(file.FullName, encoding ?? TextEncorders.Default);
		}

		// To enumerate lines of file, you have to use esclusive function.
		private static IEnumerable<string> ReadLinesCore(string filePath, Encoding encoding)
		{
			// File.ReadLines is called outside the foreach so only the open can be caught; yield
			// return is not allowed inside a try with a catch, so errors while reading lines
			// propagate to the caller.
			IEnumerable<string> lines = null;
			try {
				lines = System.IO.File.ReadLines(filePath, encoding);
			} catch (IOException exception) {
				Checker.Inform(exception, Console.Error);
				yield break;
			}
			foreach (var line in lines) {
				yield return line;
			}
		}

		/// <summary>
		/// Enumeths each next position of index of line in file.
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static IEnumerable<long> ReadLineIndexes(this StreamReader reader)
		{
			Checker.NotNull(reader, 1);
			Checker.ArgumentNotNull(reader.BaseStream, 1);
			Checker.ArgumentTrue(reader.BaseStream.CanSeek, 1);
			while (true) {
				// Yields the position before each line is read, including a final position at end
				// of stream. The StreamReader buffers ahead, so this is the stream's position,
				// which can run ahead of the line just returned.
				yield return reader.BaseStream.Position;
				try {
					if (reader.ReadLine() == null)
						yield break;
				} catch (IOException exception) {
					// After an IOException the loop keeps going without advancing past the fault,
					// so a persistent error repeats indefinitely.
					Checker.Inform(exception, Consoles.ErrorInternal);
				}
			}
		}

		#endregion

		#region System File Kind Methods

		/// <summary>Indicates whether two object instances are equal.</summary>
		/// <param name="objA">The first object to compare.</param>
		/// <param name="objB">The second object to compare.</param>
		/// <returns>true if objA and objB are equal or both are null; otherwise, false.</returns>
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		/// <summary>Determines whether two object instances are the same instance.</summary>
		/// <param name="objA">The first object to compare.</param>
		/// <param name="objB">The second object to compare.</param>
		/// <returns>true if objA and objB both refer to the same object instance or both are null; otherwise false.</returns>
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		/// <summary>
		/// Gets the last accessed <see cref="FileInfo"/> object by <paramref name="kind"/>.
		/// </summary>
		/// <param name="kind"></param>
		/// <returns></returns>
		public static FileInfo GetLastAccessFile(this IFileKind kind, FileOpenOptions option = FileOpenOptions.Select)
		{
			Checker.NotNull(kind, 1);
			var ret = StaticSerializableResource<CurrentFileInfo>.Data[kind, option];
			return ret;
		}

		/// <summary>
		/// Gets the all last accessed <see cref="FileInfo"/> object by <paramref name="kind"/>.
		/// </summary>
		/// <param name="kind"></param>
		/// <returns></returns>
		public static FileInfo[] GetLastAccessFiles(this IFileKind kind)
		{
			Checker.NotNull(kind, 1);
			var ret = StaticSerializableResource<CurrentFileInfo>.Data[kind].ToArray();
			if (ret.Length == 0)
				return null;
			return ret;
		}

		/// <summary>
		/// Resets the last accessed <see cref="FileInfo"/> object by <paramref name="kind"/>.
		/// </summary>
		/// <param name="kind"></param>
		public static void ResetLastAccess(this IFileKind kind, FileOpenOptions option = FileOpenOptions.Select)
		{
			Checker.NotNull(kind, 1);
			StaticSerializableResource<CurrentFileInfo>.Data.Reset(kind, option);
		}

		#region Directory, File Browser Methods

		/// <summary>
		/// Opens dialog to select <see cref="DirectoryInfo"/> that the files that is associated with <paramref name="kinds"/> should be saved. 
		/// </summary>
		/// <param name="initialDir"></param>
		/// <param name="title"></param>
		/// <param name="fileInfoFormat"></param>
		/// <param name="foldersOrDrives"></param>
		/// <returns></returns>
		public static DirectoryInfo GetFolder(
			this DirectoryInfo initialDir, string title = null, params Environment.SpecialFolder[] roots)
		{
			Checker.ArgumentNotNull(roots, 1);

			// The native folder dialog is used only on an STA thread and when at most one root is
			// given, since FolderBrowserDialog accepts a single RootFolder; otherwise the form
			// browser is shown.
			var useCOM = ModuleInfo.IsSTAThread && roots.Length < 2;
			
			// Using API File Browser
			if (useCOM) {
				var dialog = new FolderBrowserDialog();

				if (roots.Length == 1)
					dialog.RootFolder = roots[0];

				// Setting Title
				if (title != null)
					dialog.Description = title;

				// Setting Initial Directory
				if (initialDir != null && initialDir.Exists)
					dialog.SelectedPath = initialDir.FullName;

				// An exception from the native dialog is swallowed and control falls through to
				// the form browser.
				try {
					// Show Dialog
					return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath.ToDirectory() : null;
				} catch (Exception) {
				}
			}

			// Using Form File Browser
			var select = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.FolderBrowser(
				roots.Select(Files.GetFolder).Concat(Files.Drives)), initialDir, null, null, title);
			return select;
		}

		private static void SettingDialog(this FileDialog dialog, IList<IFileKind> kinds, DirectoryInfo dir, string title)
		{
			Checker.NotNull(dialog, 1);
			Checker.ArgumentNotNull(kinds, 1);

			// Setting Common Dialog Option
			dialog.AddExtension = true;
			dialog.DereferenceLinks = true;
			dialog.ShowHelp = false;

			// Setting DefaultExt
			var first = kinds.FirstOrDefault((IFileKind)null);
			// The first kind sets DefaultExt; an empty list leaves it empty.
			dialog.DefaultExt = first == null ? "" : first.DefaultExtension;

			// Multi-dot extensions support (ex: archive.tar.gz
			dialog.SupportMultiDottedExtensions = kinds.Any(f => f != null && f.DefaultExtension.Contains('.'));

			// Filter String
			dialog.Filter = kinds.FileKindString();

			// Setting Initial Directory
			if (dir != null && dir.Exists)
				dialog.InitialDirectory = dir.FullNameValid();

			// Setting Title
			if (title != null)
				dialog.Title = title;
		}

		private static DirectoryInfo DefaultFolder(this FileSystemInfo defaultInfo, FileOpenOptions option, IEnumerable<IFileKind> kinds)
		{
			// ファイル構造がディレクトリだけ指定されていればそのまま返す
			var dir = defaultInfo as DirectoryInfo;
			if (dir != null)
				return dir;

			// "file"が指定されているか，もしくは"kind"から探索可能な場合"file"として代入
			var file = defaultInfo as FileInfo;
			var fileKind = kinds.FirstOrDefault();
			if (fileKind != null)
				file = file ?? fileKind.GetLastAccessFile(option);

			if (file != null)
				return file.Directory;
			return null;
		}

		private static FileInfo DefaultFile(this FileSystemInfo defaultInfo, FileOpenOptions option, IEnumerable<IFileKind> kinds)
		{
			var file = defaultInfo as FileInfo;
			var fileKind = kinds.FirstOrDefault();
			if (fileKind != null)
				file = file ?? fileKind.GetLastAccessFile(option);

			// Only when New is fully set is a file named "new" proposed inside a given directory.
			if ((option & FileOpenOptions.New) == FileOpenOptions.New) {
				file = file ?? defaultInfo.Cash().IfIs((DirectoryInfo dir) => dir.GetRelativeFile("new"), null);
			}

			return file;
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> object associated with <paramref name="kind"/>.
		/// </summary>
		/// <param name="kind"></param>
		/// <param name="option"></param>
		/// <param name="initialInfo"></param>
		/// <param name="title"></param>
		/// <param name="informError"></param>
		/// <returns></returns>
		public static FileInfo GetFile(
			this IFileKind kind, FileOpenOptions option = FileOpenOptions.SelectLastAccess, FileSystemInfo initialInfo = null, string title = null)
		{
			Checker.NotNull(kind, 1);

			FileInfo result;
			// If Selecting last accessed file
			if ((option & FileOpenOptions.SelectLastAccess) == FileOpenOptions.SelectLastAccess) {
				// Access to Current File Info to return last accessed file
				result = kind.GetLastAccessFile(option);
			} else result = null;

			// Wraps the single kind as a one-item sequence so the generic overload does the dialog
			// and stores the choice.
			return result ?? kind.Cash().Repeat(1).GetFile(option, initialInfo, title, kind).Value;
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> object associated with <paramref name="kinds"/>.
		/// </summary>
		/// <param name="kinds"></param>
		/// <param name="option"></param>
		/// <param name="initialInfo"></param>
		/// <param name="title"></param>
		/// <param name="informError"></param>
		/// <returns>Selected Kind and file. If <paramref name="option"/> is invalid, then return <strong>default</strong>.</returns>
		public static KeyValuePair<TKind, FileInfo> GetFile<TKind>(
			this IEnumerable<TKind> kinds, FileOpenOptions option = FileOpenOptions.SelectLastAccess,
			FileSystemInfo initialInfo = null, string title = null, TKind initialFilter = null)
			where TKind : class, IFileKind
		{
			var fileKinds = kinds.AsEnumerable<IFileKind>().ToIOList(TensorTypes.All).GetBaseAsList();
			if (fileKinds.Count == 0)
				return default(KeyValuePair<TKind, FileInfo>);

			FileInfo result = null;
			// Using API Dialog
			if (ModuleInfo.IsSTAThread) {
				FileDialog dialog;

				// "Save"か，それ以外により処理を分岐
				if ((option & FileOpenOptions.Save) != 0) {
					// Remove Save Option
					option &= ~FileOpenOptions.Save;

					dialog = new SaveFileDialog() {
						OverwritePrompt = (option & FileOpenOptions.Override) == 0,
						CreatePrompt = (option & FileOpenOptions.New) == 0,
					};
					dialog.CheckFileExists = false;
					dialog.CheckPathExists = false;

					option |= FileOpenOptions.Save;
				} else {
					dialog = new OpenFileDialog() {
						Multiselect = false,
						ShowReadOnly = false,
					};
					dialog.CheckFileExists = true;
					dialog.CheckPathExists = true;
				}

				dialog.SettingDialog(fileKinds, initialInfo.DefaultFolder(option, kinds), title);

				// Setting Filter For Initial Filter Index
				if (initialFilter != null)
					dialog.FilterIndex = fileKinds.IndexOf(initialFilter, (f1, f2) => f1.Name == f2.Name) + 1;	// [original]FilterIndex from 1 to N

				// Setting Default File Name By Initial File
				dialog.FileName = initialInfo.DefaultFile(option, kinds).Cash().IfNotNull(f => f.Name, "");

				try {
					// Show Dialog
					if (dialog.ShowDialog() == DialogResult.OK) {
						// Cast back to original type. And call this method to framework compatible.
						initialFilter = (TKind)fileKinds[dialog.FilterIndex - 1];
						result = dialog.FileName.ToFile();
					} else return default(KeyValuePair<TKind, FileInfo>);
				} catch (Exception) {
				}
			}

			// Using Form Operator
			if (result == null) {
				var select = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.FileBrowser(initialFilter, kinds),
					initialInfo.DefaultFile(option, kinds).Cash().WithKey<IFileKind>(initialFilter),
					default(KeyValuePair<IFileKind, FileInfo>), null, title);

				initialFilter = (TKind)select.Key;
				result = select.Value;
			}

			// Save Selected File Info As Database
			if (result != null)
				StaticSerializableResource<CurrentFileInfo>.Data[initialFilter, option] = result;

			return result.Cash().WithKey(initialFilter);
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> objects associated with <paramref name="kind"/>.
		/// </summary>
		/// <param name="kind"></param>
		/// <param name="initialInfo"></param>
		/// <param name="title"></param>
		/// <param name="option"></param>
		/// <param name="informError"></param>
		/// <returns></returns>
		public static FileInfo[] GetFiles(
			this IFileKind kind, FileSystemInfo initialInfo = null, string title = null,
			FileOpenOptions option = FileOpenOptions.SelectLastAccess)
		{
			Checker.NotNull(kind, 1);

			FileInfo[] result;
			// If Selecting last accessed files
			if ((option & FileOpenOptions.SelectLastAccess) == FileOpenOptions.SelectLastAccess) {
				// Access to Current File Info to return last accessed files
				result = kind.GetLastAccessFiles();
			} else result = null;

			return result ?? kind.Cash().Repeat(1).GetFiles(initialInfo, title, option, kind).Value;
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> object associated with <paramref name="kinds"/>.
		/// </summary>
		/// <param name="kinds"></param>
		/// <param name="option"></param>
		/// <param name="initialInfo"></param>
		/// <param name="title"></param>
		/// <param name="informError"></param>
		/// <returns>Selected Kind and files. If <paramref name="option"/> is invalid, then return <strong>default</strong>.</returns>
		public static KeyValuePair<TKind, FileInfo[]> GetFiles<TKind>(
			this IEnumerable<TKind> kinds, FileSystemInfo initialInfo = null, string title = null,
			FileOpenOptions option = FileOpenOptions.Select, TKind initialFilter = null)
			where TKind : class, IFileKind
		{
			// Starts empty so that an empty result, from an exception or a selection filtered down
			// to nothing, falls back to the form browser.
			var result = new FileInfo[0];
			var fileKinds = kinds.AsEnumerable<IFileKind>().ToIOList(TensorTypes.All).GetBaseAsList();
			if (fileKinds.Count == 0)
				return new KeyValuePair<TKind, FileInfo[]>(null, new FileInfo[0]);

			// Using API Dialog
			if (ModuleInfo.IsSTAThread) {
				var dialog = new OpenFileDialog();

				dialog.Multiselect = true;
				dialog.ShowReadOnly = false;

				dialog.SettingDialog(fileKinds, initialInfo.DefaultFolder(option, kinds), title);

				dialog.CheckFileExists = true;
				dialog.CheckPathExists = true;

				if (initialFilter != null)
					dialog.FilterIndex = fileKinds.IndexOf(initialFilter, (f1, f2) => f1.Name == f2.Name) + 1;
				dialog.FileName = initialInfo.DefaultFile(option, kinds).Cash().IfNotNull(f => f.Name, "");

				try {
					if (dialog.ShowDialog() == DialogResult.OK) {
						initialFilter = (TKind)fileKinds[dialog.FilterIndex - 1];
						// Paths that ToFile cannot normalise become null and are dropped.
						result = dialog.FileNames.Select(path => path.ToFile()).Where(f => f != null).ToArray();
					} else return result.Cash().WithKey(initialFilter);
				} catch (Exception) {
				}
			}

			// Using Form Operator
			if (result.Length == 0) {
				var select = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.FilesBrowser(initialFilter, kinds),
					Enumerable.Empty<FileInfo>().Cash().WithKey<IFileKind>(initialFilter),
					default(KeyValuePair<IFileKind, IEnumerable<FileInfo>>), null, title);
				initialFilter = (TKind)select.Key;
				// When the form returns no files, ToEmpty turns the null value into an empty
				// sequence.
				result = (select.Value ?? select.Value.ToEmpty()).ToArray();
			}

			// Only non-empty selections overwrite the stored last files for the kind.
			if (result.Length > 0)
				StaticSerializableResource<CurrentFileInfo>.Data[initialFilter] = result;

			return result.Cash().WithKey(initialFilter);
		}

		#endregion

		#region [File Save or Load Methods]

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> object to save associated with <paramref name="fileIO"/> and do save.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="recordSet"></param>
		/// <returns>Saved file. If invalid, then return null.</returns>
		public static FileInfo Save<T>(this IFileIO<T> fileIO, T data,
			FileSystemInfo initialInfo = null, FileOpenOptions option = FileOpenOptions.Backup)
		{
			try {
				// Save is added only for the dialog; the plain option goes to the writer, so
				// backup and rename rules still apply.
				var file = fileIO.GetFile(option | FileOpenOptions.Save, initialInfo, "Select Save File");
				if (file != null) {
					fileIO.Save(file, data, option);
					return file;
				}
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}
			return null;
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> object to save associated with <paramref name="kinds"/> and do save.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="recordSet"></param>
		/// <returns>Selected Kind and saved file. If invalid, then return default.</returns>
		public static FileInfo Save<T>(this IEnumerable<IFileKind> kinds, T data,
			FileSystemInfo initialInfo = null, FileOpenOptions option = FileOpenOptions.Backup)
		{
			try {
				// Kinds that are not IFileIO<T> become null entries in the list given to the
				// picker.
				var file = kinds.Select(kind => kind as IFileIO<T>).GetFile(
					FileOpenOptions.Save | option, initialInfo, "Select Save File", (IFileIO<T>)null);
				if (file.Value != null) {
					file.Key.Save(file.Value, data, option);
					return file.Value;
				}
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}
			return null;
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> object to save associated with <paramref name="tableIO"/> and do save.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		public static FileInfo SaveTable(this ITextValueIO textValueIO, IEnumerable<IEnumerable<string>> records,
			FileSystemInfo fileInfo = null, FileOpenOptions option = FileOpenOptions.Backup)
		{
			// Rows already typed as string arrays are passed through; other rows are converted
			// lazily.
			var data = (records as IEnumerable<string[]>) ?? records.Select(line => line.ToArrayCast<string>());
			var file = fileInfo as FileInfo;
			if (file != null) {
				((IFileIO<IEnumerable<string[]>>)textValueIO).Save(file, data, option);
				return file;
			}
			return Save((IFileIO<IEnumerable<string[]>>)textValueIO, data, fileInfo, option);
		}

		#endregion

		#region [File Load Methods]

		/// <summary>
		/// Do something as <paramref name="fileIO"/> associated with files.
		/// </summary>
		/// <param name="kind"></param>
		/// <param name="doSomething"></param>
		/// <returns></returns>
		public static IEnumerable<T> LoadFiles<T>(this IFileIO<T> fileIO, FileSystemInfo initialInfo = null,
			FileOpenOptions option = FileOpenOptions.SelectLastAccess) where T : class
		{
			var result = fileIO.GetFiles(initialInfo, "Select Load Files", option).Where(IsNotNullAndExists).
				Select(file => Load<T>(fileIO, default(T), file, FileOpenOptions.SelectLastAccess)).Where(ret => ret != null).ToArray();
			return result;
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> objects to load associated with <paramref name="tableIO"/>
		/// and do load.
		/// </summary>
		/// <param name="tableIO"></param>
		/// <param name="selectedInfo"></param>
		/// <param name="option"></param>
		/// <returns></returns>
		public static IEnumerable<string[]> Load(
			this ITextValueIO textValueIO, FileSystemInfo selectedInfo = null,
			FileOpenOptions option = FileOpenOptions.SelectLastAccess)
		{
			var file = selectedInfo as FileInfo;
			// An existing file is loaded directly; otherwise a picker opens, with the given
			// directory used as the starting place.
			return IsNotNullAndExists(file) ? textValueIO.Load(file, Enumerable.Empty<string[]>()) :
				Load(textValueIO, Enumerable.Empty<string[]>(), selectedInfo, option);
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> objects to load associated with <paramref name="textIO"/>
		/// and do load.
		/// </summary>
		/// <param name="textIO"></param>
		/// <param name="selectedInfo"></param>
		/// <param name="option"></param>
		/// <returns></returns>
		public static IEnumerable<string> Load(
			this ITextIO textIO, FileSystemInfo selectedInfo = null,
			FileOpenOptions option = FileOpenOptions.SelectLastAccess)
		{
			var file = selectedInfo as FileInfo;
			return IsNotNullAndExists(file) ? textIO.Load(file, Enumerable.Empty<string>()) :
				Load(textIO, Enumerable.Empty<string>(), selectedInfo, option);
		}

		/// <summary>
		/// Opens dialog to select the <see cref="FileInfo"/> object to load associated with <paramref name="tableIO"/>
		/// and do load.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="selected"></param>
		/// <param name="option"></param>
		/// <returns></returns>
		public static T Load<T>(this IFileIO<T> fileIO, T defaultValue = default(T), FileSystemInfo selectedInfo = null,
			FileOpenOptions option = FileOpenOptions.SelectLastAccess)
		{
			try {
				// ファイルオブジェクトへコンバート
				var file = selectedInfo as FileInfo;

				// 無効ならマネージャからセレクトを実行
				if (!IsNotNullAndExists(file))
					file = fileIO.GetFile(option, selectedInfo, "Select Load File");

				// Load結果のレコードかDefaultを返す
				if (IsNotNullAndExists(file))
					return fileIO.Load(file, defaultValue);
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}

			// Cancels, missing files and IOExceptions all come back as defaultValue.
			return defaultValue;
		}

		private static bool IsNotNullAndExists(this FileSystemInfo info)
		{
			var ret = info != null && info.Exists;
			return ret;
		}

		#endregion

		#region FileExtensionOptions Methods

		/// <summary>
		/// Returns the extension level of <paramref name="option"/>.
		/// </summary>
		/// <param name="option"></param>
		/// <returns></returns>
		public static int Level(this FileExtensionOptions option)
		{
			// The low two bits hold the extension level 0–3, e.g. a value of 6 gives level 2.
			var level = (int)option & 3;
			return level;
		}

		/// <summary>
		/// Combines <paramref name="option"/> with the extension level <paramref name="level"/>.
		/// </summary>
		/// <param name="option"></param>
		/// <param name="level"></param>
		/// <returns></returns>
		public static FileExtensionOptions ChangeLevel(this FileExtensionOptions option, FileExtensionOptions level)
		{
			// The level bits of option are replaced by level; the deal bits are kept.
			var result = option & ~FileExtensionOptions.CheckCount | level;
			return result;
		}

		/// <summary>
		/// Combines <paramref name="option"/> with the extension level <paramref name="level"/>.
		/// </summary>
		/// <param name="option"></param>
		/// <param name="level"></param>
		/// <returns></returns>
		public static FileExtensionOptions ChangeLevel(this FileExtensionOptions option, int level)
		{
			var result = option.ChangeLevel((FileExtensionOptions)level);
			return result;
		}

		/// <summary>
		/// Combines <paramref name="option"/> with the extension dealing <paramref name="deal"/>.
		/// </summary>
		/// <param name="option"></param>
		/// <param name="deal"></param>
		/// <returns></returns>
		public static FileExtensionOptions ChangeDeal(this FileExtensionOptions option, FileExtensionOptions deal)
		{
			// The deal bits of option are replaced by deal; the level bits are kept.
			var result = option & ~FileExtensionOptions.CheckDeal | deal;
			return result;
		}

		/// <summary>
		/// Returns the extension dealing of <paramref name="option"/>.
		/// </summary>
		/// <param name="option"></param>
		/// <returns></returns>
		public static FileExtensionOptions Deal(this FileExtensionOptions option)
		{
			var result = option & FileExtensionOptions.Change;
			return result;
		}

		#endregion

		#endregion

		#region Path Resolve Methods

		#region File System Path Processing Methods

		/// <summary>
		/// Changes file system path to valid path.
		/// </summary>
		/// <param name="fileSystemPath"></param>
		/// <param name="any"></param>
		/// <param name="toFullPath"></param>
		/// <returns></returns>
		private static string ToFileSystemValidPath(this string fileSystemPath, bool any = false, bool toFullPath = false)
		{
			// Setting "*" if fileSystemInfo is not correct.
			fileSystemPath = fileSystemPath.ToFileSystemValidChars(any, true, true);

			// Get RootPathString With Remove FullRootPathString
			var rootPath = ToFileSystemRootPath(ref fileSystemPath, any, toFullPath);
			
			// Get FileName With Do By Removing FileName
			// ここまでFileNameが必要
			var fileName = fileSystemPath.ToFileSystemName();

			// Get DirectoryPathString With Do By Removing FileName
			fileSystemPath = fileSystemPath.ToFileSystemParentPath();

			// Getting Directories Sekuence
			fileSystemPath = fileSystemPath.Split((IList<string>)Chars.FilePathDirectorySeparators, StringSplitAdditionalOptions.None).Select(dir => {
				// Empty path segments, such as those from doubled separators, become "*" when any
				// is set, otherwise null.
				if (dir.Length == 0)
					return any ? "*" : null;
				return dir;
				}).ToSingleString("\\");

			// Joining FullPath
			if (fileSystemPath.Length > 0)
				return rootPath + fileSystemPath + "\\" + fileName;
			return rootPath + fileName;
		}

		/// <summary>
		/// Changes FullRootPath string from FileSystemInfo to valid string.
		/// </summary>
		/// <param name="fileSystemPath"></param>
		/// <returns></returns>
		private static string ToFileSystemRootPath(ref string fileSystemPath,
			bool any = false, bool strict = false /* to root path exists */)
		{
			var rootPath = "";

			// *:\\ or C:\\ or UserFKAG\\ ...etc
			var separator = fileSystemPath.LastRangeOf(":");
			if (separator.IsValid == false) {
				// for \\user-data\xxx.xx
				if (fileSystemPath.StartsWith(@"\\") || fileSystemPath.StartsWith("//"))
					return fileSystemPath.Substring(0, 2);
				// for /home/xxx.xx (the root of this machine, as "/./" so that the separator a
				// directory gets after it does not make "//", a UNC path)
				if (fileSystemPath.StartsWith("/")) return "/./";
				// A path with no colon and no leading UNC "\\" or "/" is rejected, so bare
				// relative names throw here and ToFile/ToDirectory return null.
				throw new IOException();
			} else {
				// If DriveName is missing
				if (separator.Start <= 0) {
					// ドライブ指定がない場合，anyフラグが立っていればあいまいフラグ「*:\」に変換
					if (any)
						rootPath = "*:\\";

				// DriveName is Found
				} else {
					// Only the single character before the last colon is taken as the drive
					// letter.
					var root = fileSystemPath[separator.Start - 1] + ":";
					// Valid "hoge:" or "*:" for ambigous driver
					if (root.StartsWith("*")) {
						rootPath = root + "\\";
					} else {
						foreach (var drive in Files.Drives) {
							// Matches a real drive case-insensitively; an unknown letter leaves
							// rootPath empty, which throws under strict unless any is set.
							if (drive.Root.FullName.StartsWith(root, true, null)) {
								rootPath = drive.Root.FullName;
								break;
							}
						}
					}
				}

				// Remove `root` From FileSystemPath
				fileSystemPath = fileSystemPath.Substring(separator.Next);
				fileSystemPath = fileSystemPath.TrimStart(__dir_separator_chars_array);

				if (strict && rootPath.Length == 0) {
					if (any)
						rootPath = "*:\\";
					else throw new IOException();
				}
				return rootPath;
			}
		}

		/// <summary>
		/// Returns the parent path string of <paramref name="fileSystemPath"/>.
		/// </summary>
		/// <param name="fileSystemPath"></param>
		/// <returns></returns>
		private static string ToFileSystemParentPath(this string fileSystemPath)
		{
			fileSystemPath = fileSystemPath.TrimEnd(__dir_separator_chars_array);
			var next = fileSystemPath.LastRangeOf((IList<string>)Chars.FilePathDirectorySeparators).Next;
			// Next is the index just past the last separator, so the kept parent path ends with
			// that separator; no separator at all gives "".
			if (next > 0)
				return fileSystemPath.Substring(0, next);
			return "";
		}

		/// <summary>
		/// Returns the last name of <paramref name="fileSystemPath"/>.
		/// </summary>
		/// <param name="fileSystemPath"></param>
		/// <returns></returns>
		private static string ToFileSystemName(this string fileSystemPath)
		{
			fileSystemPath = fileSystemPath.TrimEnd(__dir_separator_chars_array);
			var separator = fileSystemPath.LastRangeOf((IList<string>)Chars.FilePathDirectorySeparators);
			if (separator.IsValid)
				fileSystemPath = fileSystemPath.Substring(separator.Next);
			return fileSystemPath;
		}

		/// <summary>
		/// Returns the extension of <paramref name="fileName"/> by the level of <paramref name="option"/>.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="option"></param>
		/// <returns></returns>
		private static string ToFileSystemExtension(this string fileName, FileExtensionOptions option = FileExtensionOptions.Single)
		{
			var level = option.Level();
			if (level <= 0)
				return "";

			var parts = fileName.Split(__ext_separator_chars_array, StringSplitOptions.None);
			// A name with no separator has no extension.
			if (parts.Length <= 1)
				return "";

			// Entries before the last level parts are cleared. For "a.b.c.d" at level 2 this keeps
			// "c" and "d".
			for (int i = parts.Length - level - 1; i >= 0; i--)
				parts[i] = null;

			var result = parts.ToSingleString(".");
			return result;
		}

		/// <summary>
		/// Returns <paramref name="fileName"/> without the extension by the level of <paramref name="option"/>.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="option"></param>
		/// <returns></returns>
		private static string ToFileSystemWithoutExtension(this string fileName, FileExtensionOptions option)
		{
			var level = option.Level();
			if (level <= 0)
				return fileName;

			var parts = fileName.Split(__ext_separator_chars_array, StringSplitOptions.None);
			if (parts.Length <= 0)
				return fileName;

			// Clears the last level parts; a level above the part count overruns the array and
			// throws.
			for (int i = 1; i <= level; i++)
				parts[parts.Length - i] = null;

			var result = parts.ToSingleString(".");
			return result;
		}

		#endregion

		#region Directory and File Processing Methods

		/// <summary>
		/// Changes FilePath string to valid string.
		/// </summary>
		/// <param name="fileSystemPath"></param>
		/// <param name="any"></param>
		/// <param name="drive"></param>
		/// <param name="dir"></param>
		/// <returns></returns>
		public static string ToFileSystemValidChars(this string fileSystemPath, bool any = false, bool drive = false, bool dir = true)
		{
			var output = Chars.ToFileSystemValidChars(fileSystemPath, any, drive, dir, "");
			return output;
		}

		/// <summary>
		/// Converts FullName to <see cref="DirectoryInfo"/>.
		/// </summary>
		/// <param name="fullPath"></param>
		/// <returns></returns>
		public static DirectoryInfo ToDirectory(this string fullPath)
		{
			Checker.ArgumentTrue(fullPath.Length > 0, 1);

			// Fixing to valid path and make instance and return it
			try {
				var ret = new DirectoryInfo(ToFileSystemValidPath(fullPath, toFullPath: true));
				ret.Refresh();
				return ret;
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			} catch (ArgumentException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			} catch (System.Security.SecurityException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}
			return null;
		}

		/// <summary>
		/// Converts FullName to <see cref="FileInfo"/>.
		/// </summary>
		/// <param name="fullPath"></param>
		/// <returns></returns>
		public static FileInfo ToFile(this string fullPath)
		{
			Checker.ArgumentTrue(fullPath.Length > 0, 1);

			// Fixing to valid path and trim `DirectorySeparators' and make instance and return it
			try {
				var path = ToFileSystemValidPath(fullPath, toFullPath: true).TrimEnd(__dir_separator_chars_array);
				var ret = new FileInfo(path);
				ret.Refresh();
				return ret;
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			} catch (ArgumentException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			} catch (System.Security.SecurityException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}
			return null;
		}

		/// <summary>
		/// Opend directory recursively if directory is not existed.
		/// </summary>
		/// <param name="dirInfo"></param>
		public static void CreateDirectory(this DirectoryInfo dirInfo)
		{
			Directory.CreateDirectory(dirInfo.FullName);
		}

		/// <summary>
		/// Confirms `attribute' of the directory is system, hidden or temporary.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <returns></returns>
		public static bool IsSystemDirectiry(this DirectoryInfo dirInfo)
		{
			return (dirInfo.Attributes & FileAttributes.System) == FileAttributes.System ||
				   (dirInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden ||
				   (dirInfo.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary;
		}

		/// <summary>
		/// 正規化後の絶対パスをディレクトリ表現の形で出力する．
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <returns></returns>
		public static string FullNameValid(this DirectoryInfo dirInfo)
		{
			var fullName = dirInfo.FullName;
			if (!fullName.EndsWith("\\"))
				fullName += "\\";
			return fullName;
		}

		/// <summary>
		/// Converts <paramref name="fileSystemInfo"/> to human readable string.
		/// </summary>
		/// <param name="fileSystemInfo"></param>
		/// <param name="pathLength"></param>
		/// <returns></returns>
		public static string ToInformation(this FileSystemInfo fileSystemInfo, int pathLength = -1)
		{
			string ret = "     ";
			if (fileSystemInfo is FileInfo) {
				ret = "FILE ";
			} else if (fileSystemInfo is DirectoryInfo) {
				ret = "DIR  ";
			}

			if (fileSystemInfo.Exists) {
				var create = fileSystemInfo.CreationTime;
				var write = fileSystemInfo.LastWriteTime;
				// A copied file can have a write time earlier than its creation time, so the later
				// of the two is shown.
				if (write < create)
					write = create;

				ret += write.ToString("yyyy/MM/dd HH:mm:ss ");
			} else {
				ret += "  -  NOT EXIST  -   ";
			}

			var path = fileSystemInfo.FullName;
			// Paths longer than the space left are shortened to the first three characters, "...",
			// and the tail. With pathLength 40 and a 25-character prefix, 15 remain and the tail
			// is length - 9. The default -1 disables shortening.
			if (path.Length > pathLength - ret.Length && pathLength >= 6)
				path = path.Substring(0, 3) + "..." + path.Substring(path.Length - (pathLength - ret.Length) + 6);

			return ret + path;
		}

		/// <summary>
		/// Convert <see cref="FileSystemInfo"/> to path as ID and return it.
		/// </summary>
		/// <param name="fileSystemInfo"></param>
		/// <returns></returns>
		public static string FullNameID(this FileSystemInfo fileSystemInfo)
		{
			// Both slash kinds collapse to "/" and case is lowered, so "C:\\A\\b" and "c:/a/b"
			// give the same ID.
			var result = fileSystemInfo.FullName.ReplaceByRegexWithoutTags(@"[\\/]+", "/").ToLower();
			return result;
		}

		/// <summary>
		/// Converts <paramref name="a"/> and <paramref name="b"/>, and confirm that it is same.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool PathEquals(this FileSystemInfo a, FileSystemInfo b)
		{
			if (a == null || b == null)
				return a == null && b == null;
			var result = a.FullNameID() == b.FullNameID();
			return result;
		}

		/// <summary>
		/// Returns the valid directory object specified by the relative <paramref name="relativePath"/>.
		/// where the relative directory has from exists.
		/// </summary>
		/// <param name="inline"></param>
		/// <param name="relativePath"></param>
		/// <returns></returns>
		public static DirectoryInfo GetRelativeDirectory(this DirectoryInfo dirInfo, string relativePath)
		{
			var dir = dirInfo.GetRelativeDirectories(relativePath).FirstOrDefault(dirInfo);
			return dir;
		}

		/// <summary>
		/// Returns the first file of file objects specified by the relative <paramref name="relativePath"/>
		/// that indicates the existing file.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="relativePath"></param>
		/// <returns></returns>
		public static FileInfo GetRelativeFile(this DirectoryInfo dirInfo, string relativePath)
		{
			var file = dirInfo.GetRelativeFiles(relativePath).FirstOrDefault((FileInfo)null);
			return file;
		}

		/// <summary>
		/// Get relative path to <paramref name="target"/> from <paramref name="dirInfo"/>.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static string GetRelativePath(this DirectoryInfo dirInfo, FileInfo target)
		{
			Checker.ArgumentNotNull(target, 1);
			// A file in the folder itself has no folder part, so it gets no "/" before its name.
			var path = dirInfo.GetRelativePath(target.Directory);
			var result = path.Length == 0 ? target.Name : path + "/" + target.Name;
			return result;
		}

		/// <summary>
		/// Get relative path to <paramref name="target"/> from <paramref name="dirInfo"/>.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static string GetRelativePath(this DirectoryInfo dirInfo, DirectoryInfo target)
		{
			Checker.NotNull(dirInfo, 1);
			Checker.ArgumentNotNull(target, 1);

			// Get target parents
			var target_parents = target.Cash().For(d => d != null, d => d.Parent).Reverse();

			// Resolve same parent
			var source_parent = dirInfo.Cash().For(d => d != null, d => d.Parent).Indexed()
				.Reverse().ZipKey(target_parents).TakeWhile(pair => pair.Key.PathEquals(pair.Value.Element)).LastOrDefault().Value;

			// Return FullPath if source parent is not found
			var result = target.FullNameID();
			if (source_parent.Element == null)
				return result;

			// Ignore parent path if found
			var parent = source_parent.Element.FullNameID();
			if (!result.StartsWith(parent))
				return result;
			result = result.Substring(parent.Length);
			if (result.StartsWith("/"))
				result = result.Substring("/".Length);

			// Apply relpath header
			result = TypeInference.Cash("../").Repeat(source_parent.Index).ToSingleString() + result;
			return result;
		}

		/// <summary>
		/// Returns the all existed directory objects specified by the relative <paramref name="relativePath"/>.
		/// </summary>
		/// <param name="inline"></param>
		/// <param name="relativePath"></param>
		/// <returns></returns>
		public static IEnumerable<DirectoryInfo> GetRelativeDirectories(this DirectoryInfo dirInfo, string relativePath)
		{
			Checker.ArgumentNotNull(relativePath, 1);
			var relpath = relativePath.Split(__dir_separator_chars_array, StringSplitOptions.RemoveEmptyEntries);
			if (relpath.Length == 0)
				return Enumerable.Empty<DirectoryInfo>();

			// try to return directory if "relativeDir" is already fullpath.
			var dir = relativePath.ToDirectory();
			// An absolute path resolves by itself, and the base directory is ignored.
			if (dir != null)
				return dir.Cash().Repeat(1);
			var result = dirInfo.Directorys(relpath);
			return result;
		}

		// Returns the existed directory objects specified by the relative "relativePath".
		private static IEnumerable<DirectoryInfo> Directorys(this DirectoryInfo dirInfo, IList<string> relation, int checkStartIndex = 0)
		{
			DirectoryInfo result = dirInfo;
			for (int i = checkStartIndex; i < relation.Count; i++) {
				if (relation[i] == ".") {
					continue;

				} else if (relation[i] == "..") {
					if (result == null)
						break;
					result = result.Parent;
					continue;

				} else if (result == null) {
					// A segment starting with "*" with no current directory fans out across every
					// drive.
					if (relation[i].StartsWith("*")) {
						foreach (var drive in Files.Drives)
							foreach (var retDrive in Directorys(drive, relation, i + 1))
								yield return retDrive;
					} else result = relation[i].ToDirectory();
					if (result == null)
						yield break;
					continue;

				} else if (result.Exists) {
					// If next relative diretory is exist, it's equal.
					var matched = false;
					// Wildcard segments are matched against existing children, and each match is
					// searched recursively; any result ends the walk.
					foreach (var childDir in result.EnumerateDirectories(
						relation[i].ToFileSystemValidChars(any: true, drive: false, dir: true))) {
						foreach (var retDrive in Directorys(childDir, relation, i + 1)) {
							yield return retDrive;
							matched = true;
						}
					}
					if (matched)
						yield break;
				}

				// If next relative diretory is not existed, it's not equal.
				result = (result.FullName + "\\" + relation[i]).ToDirectory();
				if (result == null)
					yield break;
			}

			if (result != null)
				yield return result;
		}

		/// <summary>
		/// Returns the all existed file objects specified by the relative <paramref name="relativePath"/>.
		/// The file's name is specified by relative also.
		/// </summary>
		/// <param name="inline"></param>
		/// <param name="relativePath"></param>
		/// <returns></returns>
		public static IEnumerable<FileInfo> GetRelativeFiles(this DirectoryInfo dirInfo, string relativePath = "*")
		{
			if (relativePath == null || relativePath.Length == 0)
				relativePath = "*";
			var relativeDir = relativePath.ToFileSystemParentPath();
			var relativeFile = relativePath.ToFileSystemName();

			var enabled = false;
			foreach (var dir in dirInfo.GetRelativeDirectories(relativeDir)) {
				// if directory is not exists, not enumerate any.
				if (!dir.Exists)
					continue;

				FileInfo[] files = null;
				try {
					files = dir.EnumerateFiles(relativeFile).ToArray();
				} catch (DirectoryNotFoundException exception) {
					Checker.Inform(exception, Consoles.ErrorInternal);
				} catch (System.Security.SecurityException exception) {
					Checker.Inform(exception, Consoles.ErrorInternal);
				}

				if (files == null)
					continue;

				foreach (var file in files) {
					yield return file;
					enabled = true;
				}
			}

			// if enabled then end.
			if (enabled)
				yield break;

			// if not found any, return dir.../<file path>.
			var targetDir = dirInfo.GetRelativeDirectories(relativeDir).Where(dir => dir.Exists).FirstOrDefault();
			if (targetDir == null)
				targetDir = dirInfo.GetRelativeDirectories(relativeDir).FirstOrDefault(dirInfo);

			var targetFile = (targetDir.FullName + "\\" + relativeFile).ToFile();
			if (targetFile != null)
				yield return targetFile;

		}

		/// <summary>
		/// Returns the file objects specified by file and selected file kind from files in the directory.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="kind"></param>
		/// <returns></returns>
		public static IEnumerable<KeyValuePair<T, FileInfo>> GetFiles<T>(this DirectoryInfo dirInfo, IEnumerable<T> files)
			where T : IFileKind
		{
			Checker.NotNull(dirInfo, 1);
			Checker.ArgumentNotNull(files, 1);

			var result = from kind in files
						 from _file in dirInfo.GetFiles(kind).ZipKey(_ => kind)
						 select _file;

			return result;
		}

		/// <summary>
		/// Returns the file objects specified by file and selected file kind from files in the directory.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="kind"></param>
		/// <returns></returns>
		public static IEnumerable<FileInfo> GetFiles(this DirectoryInfo dirInfo, IFileKind kind)
		{
			Checker.NotNull(dirInfo, 1);
			Checker.ArgumentNotNull(kind, 1);

			try {
				var result = dirInfo.GetFiles(kind.DefaultExtension.ToAnyFile());
				return result;
			} catch (Exception exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}

			return Enumerable.Empty<FileInfo>();
		}

		/// <summary>
		/// Return parent directories that includes parent of itself. This might be equal with reverse-sequence of <see cref="DirectoryInfo.Parent"/>.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <returns></returns>
		public static IEnumerable<DirectoryInfo> GetParentDirectories(this DirectoryInfo dirInfo)
		{
			while (dirInfo != null) {
				yield return dirInfo;
				dirInfo = dirInfo.Parent;
			}
		}

		/// <summary>
		/// Change name of <paramref name="dirInfo"/> by <paramref name="newName"/>.
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="newName"></param>
		/// <returns></returns>
		public static DirectoryInfo ChangeName(this DirectoryInfo dirInfo, string newName)
		{
			Checker.NotNull(dirInfo, 1);
			Checker.ArgumentNotNull(newName, 1);

			// Get directory name with invalid characters checking
			var fileName = ToFileSystemValidChars(ToFileSystemName(newName), true, false, true);

			// 変更先にディレクトリがあるか確認し，存在するディレクトリを返す
			foreach (var result in dirInfo.Parent.EnumerateDirectories(fileName)) {
				return result;
			}
			fileName = fileName.Replace("*", "");
			return (dirInfo.Parent.FullName + "\\" + fileName).ToDirectory() ?? dirInfo;
		}

		/// <summary>
		/// Change name of <paramref name="fileInfo"/> by <paramref name="newName"/>.
		/// </summary>
		/// <param name="fileInfo"></param>
		/// <param name="newName"></param>
		/// <returns></returns>
		public static FileInfo ChangeName(this FileInfo fileInfo, string newName,
			FileExtensionOptions option = FileExtensionOptions.Ignore)
		{
			Checker.NotNull(fileInfo, 1);
			Checker.ArgumentNotNull(newName, 1);

			// Get extension
			var ext = "." + fileInfo.Extension(option);
			// Get file name with invalid characters checking
			var fileName = ToFileSystemValidChars(ToFileSystemName(newName), true, false, true);
			switch (option.Deal()) {
			case FileExtensionOptions.Add:
				// 指定された拡張子を追加する
				if (fileName.EndsWith(ext)) {
					ext = "";
				}
				break;

			case FileExtensionOptions.AddIfNone:
				// 拡張子がなければ拡張子を追加する
				if (fileName.ToFileSystemExtension(option).Length > 0) {
					ext = "";
				}
				break;

			case FileExtensionOptions.Change:
				// Keeps only the extension-length tail of the new name and drops a leading dot.
				fileName = fileName.Substring(fileName.Length - fileName.ToFileSystemExtension(option).Length);
				fileName = fileName.EndsWith(".") ? fileName.Substring(1) : fileName;
				break;

			default:
				ext = "";
				break;
			}
			fileName += ext;
			// 変更先にファイルがあるか確認
			if (fileInfo.Directory.Exists) {
				// An existing match is reused, so ChangeName can return a file that already
				// exists; the numbered loop in ToWritingStream relies on Exists for that.
				foreach (var result in fileInfo.Directory.EnumerateFiles(fileName)) {
					return result;
				}
			}
			fileName = fileName.Replace("*", "");
			return (fileInfo.DirectoryName + "\\" + fileName).ToFile() ?? fileInfo;
		}

		/// <summary>
		/// Change name of <paramref name="fileInfo"/> by <paramref name="fromNameAndExt"/>.
		/// </summary>
		/// <param name="fileInfo"></param>
		/// <param name="newName"></param>
		/// <returns></returns>
		public static FileInfo ChangeName(this FileInfo fileInfo, Func<string, string, string> fromNameAndExt,
			FileExtensionOptions option = FileExtensionOptions.Single)
		{
			// The new name is built from the base name and extension at the given level, and only
			// the level bits are passed on, so the deal part falls to default and no extension is
			// added.
			return fileInfo.ChangeName(fromNameAndExt.Invoke(fileInfo.NameWithoutExtension(option), fileInfo.Extension(option)), option & FileExtensionOptions.Triple);
		}

		/// <summary>
		/// Returns the file extension.
		/// </summary>
		/// <param name="fileInfo"></param>
		/// <returns></returns>
		public static string Extension(this FileInfo fileInfo, FileExtensionOptions option = FileExtensionOptions.Single)
		{
			Checker.NotNull(fileInfo, 1);
			// Only the exact Single value uses FileInfo.Extension, which includes its dot; other
			// levels go through ToFileSystemExtension.
			if (option == FileExtensionOptions.Single)
				return fileInfo.Extension;
			return fileInfo.Name.ToFileSystemExtension(option);
		}

		/// <summary>
		/// Returns the file name without extension.
		/// </summary>
		/// <param name="fileInfo"></param>
		/// <returns></returns>
		public static string NameWithoutExtension(this FileInfo fileInfo, FileExtensionOptions option = FileExtensionOptions.Single)
		{
			return fileInfo.Name.ToFileSystemWithoutExtension(option);
		}

		/// <summary>
		/// Convert extension options to SystemFileName for SaveFileDialog/OpenFileDialog.
		/// </summary>
		/// <param name="files"></param>
		/// <returns></returns>
		public static string FileKindString(this IEnumerable<IFileKind> files)
		{
			var result = files.Select(kind => kind.FileKindString()).ToSingleString("|");
			return result;
		}

		/// <summary>
		/// Convert <see cref="IFileKind"/> to SystemFileName for FileDialog object.
		/// </summary>
		/// <param name="files"></param>
		/// <returns></returns>
		public static string FileKindString(this IFileKind kind)
		{
			var result = kind.Name.Replace(Chars.FileKindInvalidChars, ' ')
				+ "|" + kind.Extensions.Where().Select(s => s.Replace(Chars.FileKindInvalidChars, ' ').ToAnyFile()).ToSingleString(";");

			return result;
		}

		/// <summary>
		/// Converts <paramref name="extension"/> to the string for searching pattern.
		/// </summary>
		/// <param name="extension"></param>
		/// <returns></returns>
		private static string ToAnyFile(this string extension)
		{
			// An empty extension matches every file ("*"); "txt" gives "*.txt".
			var result = extension.Length == 0 ? "*" : "*." + extension;
			return result;
		}

		/// <summary>
		/// Returns last argument that is associated with <paramref name="argumentHeadder"/>.
		/// </summary>
		/// <param name="commandSet"></param>
		/// <param name="argumentHeadder"></param>
		/// <returns></returns>
		public static string ArgumentModification(this TextCommandSet commandSet,
			string argumentText, string argumentHeadder = null)
		{
			return commandSet.ArgumentModifications(argumentText).FirstOrDefault();
		}

		/// <summary>
		/// Returns next arguments that is associated with <paramref name="argumentHeadder"/>.
		/// </summary>
		/// <param name="commandSet"></param>
		/// <param name="argumentHeadder"></param>
		/// <returns></returns>
		public static IEnumerable<string> ArgumentModifications(this TextCommandSet commandSet,
			string argumentText, string argumentHeadder = null)
		{
			Checker.ArgumentNotNull(argumentText, 1);
			bool is_first = true;
			// Starts at the first exact match of argumentText; that match is skipped and what
			// follows is returned until the next header.
			foreach (var current_arg in commandSet.Arguments.SkipWhile(arg => arg != argumentText)) {
				// Sikp first
				if (is_first) {
					is_first = false;
					continue;
				}

				// Exit if reach the new arg
				if (argumentHeadder != null && current_arg.StartsWith(argumentHeadder))
					yield break;

				yield return current_arg;
			}
		}

		/// <summary>
		/// Returnes arguments that is excepted argumentHeadders.
		/// </summary>
		/// <param name="commandSet"></param>
		/// <param name="argumentHeadder"></param>
		/// <returns></returns>
		public static IEnumerable<string> SimpleModifications(this TextCommandSet commandSet, string argumentHeadder)
		{
			Checker.ArgumentNotNull(argumentHeadder, 1);
			bool skip_one = false;
			foreach (var arg in commandSet.Arguments) {
				// Drops each header argument together with the one value that follows it.
				if (arg.StartsWith(argumentHeadder)) {
					skip_one = true;

				} else if (skip_one) {
					skip_one = false;

				} else
					yield return arg;
			}
		}

		#endregion

		#region Misc. IO Resources

		/// <summary>
		/// Executes file as process.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="options"></param>
		public static void ProcessStart(this FileInfo fileName, string options = "")
		{
			try {
				System.Diagnostics.Process.Start(fileName.FullName, options);
			} catch (Exception exception) {
				Checker.Inform(exception, (TextWriter)null);
			}
		}

		#endregion

		#region Binder Methods

		/// <summary>
		/// Creates binder from <paramref name="io"/>.
		/// </summary>
		/// <param name="io"></param>
		/// <param name="loaded"></param>
		/// <param name="canLoad"></param>
		/// <param name="saveable"></param>
		/// <param name="canSave"></param>
		/// <returns></returns>
		public static IOBinder Bind<T>(this IFileIO<T> io, Predicate<T> loadSetter, Func<T> saveGetter = null, Predicate canLoad = null, Predicate canSave = null)
		{
			var binder = new IOBinder<T>(io, loadSetter, saveGetter, canLoad, canSave);
			return binder;
		}

		/// <summary>
		/// Gets result of dialog of saving file from <paramref name="kind"/> associated with <paramref name="binders"/>.
		/// </summary>
		/// <param name="binders"></param>
		/// <param name="option"></param>
		/// <param name="initialInfo"></param>
		/// <param name="title"></param>
		/// <returns></returns>
		public static KeyValuePair<IOBinder, FileInfo> Save(this IEnumerable<IOBinder> binders,
			FileOpenOptions option = FileOpenOptions.Backup, FileSystemInfo initialInfo = null, string title = null)
		{
			try {
				var kind_and_file = binders.GetFile(FileOpenOptions.Save | option, initialInfo, title);
				if (kind_and_file.Value != null) {
					kind_and_file.Key.SaveData(kind_and_file.Value, option);
					return kind_and_file;
				}
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}
			return default(KeyValuePair<IOBinder, FileInfo>);
		}

		/// <summary>
		/// Gets result of dialog of loading file from <paramref name="kind"/> that associated with <paramref name="binders"/>.
		/// </summary>
		/// <param name="binders"></param>
		/// <param name="kind"></param>
		/// <param name="option"></param>
		/// <param name="initialInfo"></param>
		/// <param name="title"></param>
		/// <returns></returns>
		public static KeyValuePair<IOBinder, FileInfo> Load(this IEnumerable<IOBinder> binders,
			FileSystemInfo initialInfo = null, string title = null)
		{
			try {
				var kind_and_file = binders.GetFile(FileOpenOptions.Select, initialInfo, title);
				if (kind_and_file.Value != null) {
					kind_and_file.Key.LoadAndSet(kind_and_file.Value);
					return kind_and_file;
				}
			} catch (IOException exception) {
				Checker.Inform(exception, Consoles.ErrorInternal);
			}
			return default(KeyValuePair<IOBinder, FileInfo>);
		}

		#endregion

		#region Converters

		/// <summary>
		/// Converts all instance of <typeparamref name="T"/> to <see cref="TextTable{T}"/>.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="data"></param>
		/// <param name="header"></param>
		/// <returns></returns>
		public static TextTable<T> ToTextTable<T>(this IEnumerable<T> data, ColumnHeaderFormat format)
		{
			Checker.ArgumentNotNull(data, 1);
			var table = new TextTable<T>(format, data);
			return table;
		}

		/// <summary>
		/// Converts <paramref name="table"/> to <see cref="RecordSet"/>.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="data"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static RecordSet ToRecordSet(this IEnumerable<string[]> table, ColumnHeaderFormat format = null,
			double checkTypeValidRatio = double.NaN, IEnumerable<Type> typeOther = null)
		{
			var table2 = new RecordSet(table, format, checkTypeValidRatio, typeOther);
			return table2;
		}

		/// <summary>
		/// Links all <paramref name="tables"/> data to one <see cref="RecordSet"/>.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static RecordSet ToRecordSet(this IEnumerable<IEnumerable<string[]>> tables, ColumnHeaderFormat format = null,
			double checkTypeValidRatio = double.NaN, IEnumerable<Type> typeOther = null)
		{
			var table = new RecordSet(tables, format, checkTypeValidRatio, typeOther);
			return table;
		}

		/// <summary>
		/// Loads all files using <paramref name="tableIO"/> and converts <paramref name="files">, and links data to one<see cref="RecordSet"/>.
		/// </summary>
		/// <param name="tableIO"></param>
		/// <param name="files"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static RecordSet LoadRecords(this ITextValueIO tableIO, IEnumerable<FileInfo> files,
			ColumnHeaderFormat format = null, double checkTypeValidRatio = double.NaN, IEnumerable<Type> typeOther = null, bool checkHeaders = false)
		{
			Checker.NotNull(tableIO, 1);
			Checker.NotNull(files, 1);

			var result = files.Select(file => ((IFileIO<IEnumerable<string[]>>)tableIO).Load(file, null)).Where();

			// The first file is recorded as MainFile even when it failed to load.
			return result.Any() ? result.ToRecordSet(format, checkTypeValidRatio, typeOther).CheckHeaders(checkHeaders, files.FirstOrDefault()) : null;
		}

		/// <summary>
		/// Loads <paramref name="file">, and converts <paramref name="file">, and returns <see cref="RecordSet"/>.
		/// </summary>
		/// <param name="tableIO"></param>
		/// <param name="files"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static RecordSet LoadRecords(this ITextValueIO tableIO, FileInfo file = null,
			ColumnHeaderFormat format = null, double checkTypeValidRatio = double.NaN, IEnumerable<Type> typeOther = null, bool checkHeaders = false,
			FileOpenOptions option = FileOpenOptions.SelectLastAccess)
		{
			Checker.NotNull(tableIO, 1);

			if (!IsNotNullAndExists(file)) {
				var files = tableIO.GetFiles(file, "Select Load Files", option);
				return tableIO.LoadRecords(files, format, checkTypeValidRatio, typeOther, checkHeaders);
			} else {
				var record = ((IFileIO<IEnumerable<string[]>>)tableIO).Load(file, null);
				return (record != null) ? record.ToRecordSet(format, checkTypeValidRatio, typeOther).CheckHeaders(checkHeaders, file) : null;
			}
		}

		private static RecordSet CheckHeaders(this RecordSet records, bool checkHeaders, FileInfo mainFile)
		{
			if (checkHeaders) {
				// With checkHeaders set, the format and headers are printed and loading waits for
				// Enter on the console.
				Consoles.TableWriter.WriteNextTableItems(records.Format.ToString()).WriteNextLine().WriteTable(records.Headers.ToStrings());
				Console.Write(" >");
				Console.ReadLine();
			}

			records.MainFile = mainFile;
			return records;
		}

		/// <summary>
		/// Loads all files using <paramref name="tableIO"/> and converts <paramref name="files">, and returns <see cref="DataTable"/>.
		/// </summary>
		/// <param name="tableIO"></param>
		/// <param name="files"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static Data.DataTable LoadTable(this ITextValueIO tableIO, IEnumerable<FileInfo> files,
			ColumnHeaderFormat format = null, Data.DataTable table = null, double checkTypeValidRatio = double.NaN, IEnumerable<Type> typeOther = null, bool checkHeaders = false)
		{
			var records = tableIO.LoadRecords(files, format, checkTypeValidRatio, typeOther, checkHeaders);
			return (records != null) ? records.ToDataTable(table) : null;
		}

		/// <summary>
		/// Loads <paramref name="file">, and converts <paramref name="file">, and returns <see cref="DataTable"/>.
		/// </summary>
		/// <param name="tableIO"></param>
		/// <param name="files"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static Data.DataTable LoadTable(this ITextValueIO tableIO, FileInfo file = null,
			ColumnHeaderFormat format = null, Data.DataTable table = null, double checkTypeValidRatio = double.NaN, IEnumerable<Type> typeOther = null, bool checkHeaders = false,
			FileOpenOptions option = FileOpenOptions.SelectLastAccess)
		{
			var records = tableIO.LoadRecords(file, format, checkTypeValidRatio, typeOther, checkHeaders, option);
			return (records != null) ? records.ToDataTable(table) : null;
		}

		#endregion

		#region ITextIO Converters

		public static TextTableArrangedCollection ToTextTable(this System.Collections.IEnumerable items)
		{
			Checker.ArgumentNotNull(items, 1);
			var result = new TextTableArrangedCollection();
			int i = 0;
			foreach (var item in items) {
				// Items fill column 0, one per row in enumeration order.
				result[i++, 0] = item;
			}
			return result;
		}

		public static TextTableArrangedCollection ToTextTable<TOuterKey, TInnerKey, TValue>(this CrossDictionary<TOuterKey, TInnerKey, TValue> crossMatrix)
		{
			Checker.ArgumentNotNull(crossMatrix, 1);

			var outerKeys = crossMatrix.GetOuterKeys();
			var innerKeys = crossMatrix.GetInnerKeys();
			var result = new TextTableArrangedCollection();
			for (int j = 0; j < innerKeys.Length; j++)
				result[-1, j] = innerKeys[j];
			for (int i = 0; i < outerKeys.Length; i++) {
				result[i, -1] = outerKeys[i];
			
				for (int j = 0; j < innerKeys.Length; j++)
					result[i, j] = crossMatrix[outerKeys[i], innerKeys[j]];
			}

			return result;
		}
		#endregion
		#endregion
		#region Separator Arrays

		private static readonly string[] __dir_separators_array = Chars.FilePathDirectorySeparators.ToArray();
		internal static readonly char[] __ext_separator_chars_array = (new char[] { '.' }).Array();
		private static readonly char[] __dir_separator_chars_array = Chars.FilePathDirectorySeparatorChars.ToArray();
		#endregion
	}
}
