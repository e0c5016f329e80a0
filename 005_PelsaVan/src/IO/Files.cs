/*
 * Provides static factories for file kinds and for text, separated-value, table, DataSet, image,
 * XML and binary readers and writers, together with helpers that locate drives, program files and
 * application folders. Several factories replace a null or empty name or extension list by calling
 * themselves again with a default value, so the constructor sees filled-in arguments. The folder
 * properties are built from Environment special folders and Application paths, and InitializerFile
 * and UsingTextFile build on the Initializer and UsingData directories. GetDropFiles shows a small
 * modal window and returns whatever files are dropped on it.
 */
using System;

using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

using PelsaVan;
using PelsaVan.Text;
using PelsaVan.IO;
using PelsaVan.Xml;

using PelsaVan.Data;
using PelsaVan.Collections;
using System.Windows.Forms;
using PelsaVan.Windows.Forms;

using PelsaVan.Drawing;

namespace PelsaVan.IO
{
    /// <summary>
    /// 간단 하게 사용 가능한 파일 입출력을 제공합니다.
    /// </summary>
    public static class Files
    {
        #region Kind
        /// <summary>
        /// 파일의 종류에 대한 정보를 포함하는 클래스입니다.
        /// </summary>
        /// <returns></returns>
        public static IFileKind Any()
        {
            // The single "*" extension is kept by FileKind's filtering, and FileKind reports an
            // empty DefaultExtension when its first extension is "*".
            return new FileKind("Any Kinds Of File", "*");
        }
        /// <summary>
        /// 파일의 종류에 대한 정보를 포함하는 클래스입니다.
        /// </summary>
        /// <returns></returns>
        public static IFileKind Kind(string name, params string[] extensions)
        {
            Checker.ArgumentNotNull(name);
            // A null array here is only possible when null is passed explicitly; the recursive
            // Kind(name) call then receives an empty params array, so it builds a FileKind with no
            // extensions and an empty DefaultExtension.
            return extensions == null ? Kind(name) : new FileKind(name, extensions);
        }
        #endregion
        #region Text
        /// <summary>
        /// 파일을 문자열으로 읽고 쓰기 위한 인스턴스입니다.
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="extension"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ITextIO Text(Encoding encoding = null, string extension = null, string name = null)
        {
            // A null encoding falls back to TextEncorders.Default, which is the same default used
            // by Xsv and Table.
            encoding = encoding ?? TextEncorders.Default;
            // The cast to TextIO gives both branches of the conditional a common type. A
            // TextExtensionIO is built only when an extension is given.
            var result = extension == null ? new TextIO(encoding, name) : new TextExtensionIO(encoding, extension, name) as TextIO;
            return result;
        }
        #endregion
        #region XsvIO
        /// <summary>
        /// csv을 문자열 형태로 읽고 쓰기 위한 인스턴스입니다.
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="option"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ITextValueIO Csv(Encoding encoding = null, XsvOptions option = XsvOptions.Catcher, object name = null)
        {
            // Flags are checked in order and later matches overwrite earlier ones, so MultiLine wins
            // over Catcher when both are set.
            var format = XsvFormat.Csv;
            if (option.HasFlag(XsvOptions.Catcher)) format = XsvFormat.CsvExtended;
            if (option.HasFlag(XsvOptions.MultiLine)) format = XsvFormat.CsvMultiLine;
            // Xsv adds the optional name to the chosen format's file type name.
            var result = Xsv(format, encoding, name);
            return result;
        }
        /// <summary>
        /// ssv을 문자열 형태로 읽고 쓰기 위한 인스턴스입니다.
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="option"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ITextValueIO Ssv(Encoding encoding = null, XsvOptions option = XsvOptions.Catcher, object name = null)
        {
            var format = XsvFormat.Ssv;
            // ExtensionIsTxt selects the text-file family of formats. Inside each branch, Catcher
            // is tested after MultiLine and so takes precedence; Catcher plus MultiLine gives
            // SsvExtended, or SsvTextExtended with ExtensionIsTxt. This is the reverse of Csv's
            // order. With neither flag set, the format stays Ssv or SsvText.
            if (option.HasFlag(XsvOptions.ExtensionIsTxt))
            {
                format = XsvFormat.SsvText;
                if (option.HasFlag(XsvOptions.MultiLine)) format = XsvFormat.SsvTextMultiLine;
                if (option.HasFlag(XsvOptions.Catcher)) format = XsvFormat.SsvTextExtended;
            }
            else
            {
                if (option.HasFlag(XsvOptions.MultiLine)) format = XsvFormat.SsvMultiLine;
                if (option.HasFlag(XsvOptions.Catcher)) format = XsvFormat.SsvExtended;
            }
            var result = Xsv(format, encoding, name);
            return result;
        }
        /// <summary>
        /// tsv을 문자열 형태로 읽고 쓰기 위한 인스턴스입니다.
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="option"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ITextValueIO Tsv(Encoding encoding = null, XsvOptions option = XsvOptions.Catcher, object name = null)
        {
            var format = XsvFormat.Tsv;
            // Only ExtensionIsTxt affects the TSV format; Catcher and MultiLine are accepted but
            // ignored here.
            if (option.HasFlag(XsvOptions.ExtensionIsTxt))
                format = XsvFormat.TsvText;
            var result = Xsv(format, encoding, name);
            return result;
        }
        /// <summary>
        /// xsv을 문자열 형태로 읽고 쓰기 위한 인스턴스입니다.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="encoding"></param>
        /// <param name="nameIndex"></param>
        /// <returns></returns>
        public static ITextValueIO Xsv(XsvFormat format, Encoding encoding = null, object nameIndex = null)
        {
            // A string name is placed in front of the type name, and any other object is appended
            // in parentheses. For example, "Sales" gives "Sales " plus FileTypeName, while 2 gives
            // FileTypeName plus " (2)". The check uses the exact runtime type.
            if (nameIndex != null)
            {
                string name = format.FileTypeName;
                if (nameIndex.GetType() == typeof(string))
                    name = nameIndex + " " + name;
                else
                    name = name + " (" + nameIndex + ")";
                // The renamed format returned by ChangeName replaces the local one and is what the
                // XsvIO is built from.
                format = format.ChangeName(name);
            }
            return new XsvIO(format, encoding ?? TextEncorders.Default);
        }
        #endregion
        #region TableIO
        public static ITextValueIO Table(MatrixFormat format, Encoding encoding = null, string extension = "", string name = null)
        {
            // A null extension is turned into "", so TableIO always receives a string.
            return new TableIO(format, encoding ?? TextEncorders.Default, extension ?? "", name);
        }
        #endregion
        /// <summary>
        /// TextValue가 강제되는 파일 입출력 인스턴스의 목록을 구합니다.
        /// </summary>
        /// <returns></returns>
        public static ITextValueIO[] TextValueIO(Encoding encoding = null, object name = null)
        {
            // The list holds seven readers and writers in a fixed order: three CSV variants, one
            // TSV, two SSV and one table. Every one of them shares the same encoding and name.
            ITextValueIO[] csvio = new[]
            {
                Csv(encoding, XsvOptions.Catcher, name),
                Csv(encoding, XsvOptions.MultiLine, name),
                Csv(encoding, XsvOptions.Simple, name),
                
                Tsv(encoding, XsvOptions.Catcher, name),
                
                Ssv(encoding, XsvOptions.Catcher, name),
                Ssv(encoding, XsvOptions.Simple, name),
                
                Table(new MatrixFormat(12, null, 
                                                    TextAlignment.Middle, 
                                                    "", 
                                                    Environment.NewLine), 
                      encoding, 
                      "", 
                      name.Cash().IfNotNull(n => n.ToString(), null)),
            }.Array();
            return csvio;
        }
        /// <summary>
        /// DataSet을 읽고 쓰는 입출력 클래스입니다.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="defaultKind"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        public static IFileIO<T> DataSetScheme<T>(IFileKind defaultKind, params Type[] types) where T : DataSet, new()
        {
            Checker.ArgumentNotNull(defaultKind);
            // The kind's name and extensions are copied into the DataSetIO, and the extra types
            // are passed through unchanged.
            return new DataSetIO<T>(defaultKind.Name, defaultKind.Extensions.ToArray(), types);
        }
        #region ImageIO
        public static IEnumerable<IFileIO<Image>> ImagesIO()
        {
            // One single-format image IO is created for each GDI+ encoder installed, named from
            // its FormatDescription. The general ImageIO from Image() is added through ConcatItem.
            // ToArray queries the encoders once, when the method is called.
            var formats = ImageCodecInfo.GetImageEncoders()
                                       .Select(info => new ImageIOSingleKind(info.FormatDescription + " File", new ImageFormat(info.FormatID)))
                                       .ConcatItem(Image()).ToArray();
            return formats;
        }
        public static IFileIO<Image> Image(ImageFormat format = null)
        {
            if (format == null)
                return new ImageIO();
            // ToExtension yields "" for a format it does not list, so the length test sends
            // unknown formats to the general ImageIO.
            var ext = ImageIO.ToExtension(format).FirstOrDefault("");
            if (ext.Length > 0){
                // The kind is named after the format's first listed extension, so Png gives "PNG
                // Image File" and Jpeg gives "JPEG Image File".
                ImageIOSingleKind result = new ImageIOSingleKind(ext.ToUpper() + " Image File", format);
                return result;
            }
            else
                return Image();
        }

        public static IFileIO<MetaImageBuilder> MetaImage()
        {
            return new MetaImageIO();
        }
        #endregion
        #region XmlIO
        /// <summary>
        /// 기본 Xml를 읽고 쓰는 <see cref="IFileIO{T}"/>입니다.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="types"></param>
        /// <param name="extensions"></param>
        /// <returns></returns>
        public static IFileIO<T> SerialXml<T>(string name = "Serialized Object Xml File", Type[] types = null, params string[] extensions)
        {
            // An empty or null name is replaced first, then an empty extension list is replaced
            // with "xml". At most two recursive calls happen before the constructor is reached.
            if (name == null || name.Length == 0)
                return SerialXml<T>("Serialized Object Xml File", types, extensions);
            if (extensions == null || extensions.Length == 0)
                return SerialXml<T>(name, types, "xml");
            return new XmlIO<T>(name, extensions, types);
        }
        /// <summary>
        /// 기본 Byte를 읽고 쓰는 <see cref="IFileIO{T}"/>입니다.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="extensions"></param>
        /// <returns></returns>
        public static IFileIO<byte[]> Binary(string name = "Binary File", params string[] extensions)
        {
            // The same two-step default applies here, with "dat" as the fallback extension.
            if (name == null || name.Length == 0)
                return Binary("Binary File", extensions);
            if (extensions == null || extensions.Length == 0)
                return Binary(name, "dat");
            return new ByteDataIO(name, extensions);
        }
        /// <summary>
        /// 기본 Xml를 읽고 쓰는 <see cref="IFileIO{T}"/>입니다.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="extensions"></param>
        /// <returns></returns>
        public static IFileIO<XmlChain> Xml(string name = "Xml File", params string[] extensions)
        {
            // The same two-step default applies here, with "xml" as the fallback extension.
            if (name == null || name.Length == 0)
                return Xml("Xml File", extensions);
            if (extensions == null || extensions.Length == 0)
                return Xml(name, "xml");
            return new XmlIO(name, extensions);
        }
        #endregion
        /// <summary>
        /// This hides the inherited static object.Equals from IntelliSense and forwards to it
        /// unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        /// <summary>
        /// This hides the inherited static object.ReferenceEquals from IntelliSense and forwards to
        /// it unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }
        #region AppDirectory
        /// <summary>
        /// The iterator runs lazily, so each drive is probed only when enumeration reaches it.
        /// </summary>
        public static IEnumerable<DirectoryInfo> Drives
        {
            get
            {
                foreach(var dirName in Directory.GetLogicalDrives())
                {
                    DirectoryInfo dir = null;
                    // The discarded EnumerateDirectories call works only as an access probe. A
                    // drive is skipped whenever building, refreshing or probing its root throws
                    // any exception.
                    try
                    {
                        dir = new DirectoryInfo(dirName);
                        dir.Refresh();
                        dir.EnumerateDirectories();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (dir != null)
                        yield return dir;
                }
            }
        }
        /// <summary>
        /// 프로그램 경로가 포함된 파일을 구합니다.
        /// </summary>
        /// <param name="inProgramDirPath"></param>
        /// <returns></returns>
        public static FileInfo ProgramFile(string inProgramDirPath)
        {
            // ProgramFiles is searched before ProgramFilesX86. Empty folder paths and paths that
            // do not convert to a directory are dropped.
            var programs = new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 };
            var targets = programs.Select(v => Environment.GetFolderPath(v)).Where(path => path.Length > 0).Select(path => path.ToDirectory()).Where(dir => dir != null)
                                  .SelectMany(dir => dir.GetRelativeFiles(inProgramDirPath));
            // The first match is returned, or null when neither folder yields a file.
            return targets.FirstOrDefault();
        }
        public static FileInfo InitializerFile(string subName = null)
        {
            // With product name "App", a null or empty subName gives Initializer\App.inf, and
            // "log" gives Initializer\App.log.inf.
            if (subName == null || subName.Length == 0)
                return Initializer.GetRelativeFile(Application.ProductName + ".inf");
            return Initializer.GetRelativeFile(Application.ProductName + "." + subName + ".inf");
        }
        public static FileInfo UsingTextFile(string name = null)
        {
            name = name ?? Application.ProductName;
            // A name without any dot gets ".txt" appended, so "notes" becomes "notes.txt" while
            // "notes.csv" is kept. The file is looked up in UsingData.
            if (!name.Contains("."))
                name = name + ".txt";
            return UsingData.GetRelativeFile(name);
        }
        #endregion
        #region AppFile
        public static FileInfo ExeFile
        {
            get
            {
                return Application.ExecutablePath.ToFile();
            }
        }
        #endregion
        #region Folder(DirectoryInfo)
        /// <summary>
        /// 지정된 특수한 폴더를 구합니다.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static DirectoryInfo GetFolder(Environment.SpecialFolder folder)
        {
            var path = Environment.GetFolderPath(folder);
            // An empty path means the special folder is not available, so the result is null.
            // DeskTop, Documents and Pictures can therefore be null.
            if (path.Length == 0)
                return null;
            // If the path cannot be turned into a directory, UsingData is used instead.
            return path.ToDirectory() ?? UsingData;
        }
        public static DirectoryInfo DeskTop
        {
            get
            {
                var directory = GetFolder(Environment.SpecialFolder.Desktop);
                return directory;
            }
        }
        public static DirectoryInfo Documents
        {
            get
            {
                var directory = GetFolder(Environment.SpecialFolder.Personal);
                return directory;
            }
        }

        public static DirectoryInfo Pictures
        {
            get
            {
                var directory = GetFolder(Environment.SpecialFolder.MyPictures);
                return directory;
            }
        }

        public static DirectoryInfo StartUp
        {
            get
            {
                return Application.StartupPath.ToDirectory();
            }
        }
        public static DirectoryInfo Initializer
        {
            get
            {
                // The path is joined with a literal backslash, giving a folder named Initializer
                // under the startup path.
                var initializer = (Application.StartupPath + "\\" + "Initializer").ToDirectory();
                return initializer;
            }
        }
        public static DirectoryInfo ApplicationData
        {
            get
            {
                return Application.UserAppDataPath.ToDirectory();
            }
        }
        public static DirectoryInfo ApplicationDataLocal
        {
            get
            {
                return Application.LocalUserAppDataPath.ToDirectory();
            }
        }
        public static DirectoryInfo ApplicationDataCommon
        {
            get
            {
                return Application.CommonAppDataPath.ToDirectory();
            }
        }
        /// <summary>
        /// 이 프로그램의 지정 문서지정 폴더입니다.
        /// </summary>
        public static DirectoryInfo UsingData
        {
            get
            {
                // The base folder falls back from Desktop to Personal to the user application data
                // path. The data folder is the product name plus "DATA"; for example, "App" gives
                // ...\AppDATA.
                var usingData = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (usingData.Length == 0)
                    usingData = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (usingData.Length == 0)
                    usingData = Application.UserAppDataPath;
                var directory = (usingData + "\\" + Application.ProductName + "DATA").ToDirectory();
                return directory;
            }
        }
        /// <summary>
        /// 지정된 특수한 폴더를 구합니다.
        /// </summary>
        /// <param name="initialDir"></param>
        /// <param name="title"></param>
        /// <param name="roots"></param>
        /// <returns></returns>
        public static DirectoryInfo GetFolder(DirectoryInfo initialDir = null, string title = null, params Environment.SpecialFolder[] roots)
        {
            return FileSystemExtensions.GetFolder(initialDir, title, roots);
        }
        #endregion
        #region ShowDialog
        /// <summary>
        /// 창에 끌어다 놓은 파일들을 구합니다.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static FileInfo[] GetDropFiles(string message = "Drop Files", string title = "Drop Files")
        {
            // Null text is turned into empty strings, so the form and label always get a string.
            message = message ?? "";
            title = title ?? "";
            DialogFormCore form = new DialogFormCore
            {
                Text = title,
                TopMost = true,
                Width = 200, Height = 100, ControlBox = true
            };
            Label label = new Label
            {
                Text = message,
                AutoSize = false,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Dock = System.Windows.Forms.DockStyle.Fill
            };
            form.Controls.Add(label);
            FileInfo[] result = null;
            DragDropFiles drag = new DragDropFiles();
            // The label fills the form, so a drop anywhere inside the window reaches the drag-drop
            // handler.
            drag.SetDragDrop(label);
            // The handler must be attached before ShowDialog, because that call blocks. Closing
            // the form inside the handler ends ShowDialog, and the captured result then holds the
            // dropped files.
            drag.DragDroped += files =>
            {
                result = files;
                form.Close();
            };
            form.Load += (_, __) =>
            {
                // Load runs before the form is first shown. The window is placed a quarter of the
                // primary screen's working width and height from its top-left corner.
                form.Left = Screen.PrimaryScreen.WorkingArea.Width / 4;
                form.Top = Screen.PrimaryScreen.WorkingArea.Height / 4;
            };
            form.ShowDialog();
            // The result stays null if the window is closed without a drop.
            return result;
        }
        #endregion
    }
}
