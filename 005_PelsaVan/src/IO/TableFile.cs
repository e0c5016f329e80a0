/*
 * Collects table text in memory and writes it out as whole files. The constructor builds a
 * TableWriter whose output goes into a string buffer. Each SaveInfo writes the buffered text to a
 * file in the chosen directory with a backup option, prints the file's information to the console,
 * and empties the buffer, so the next file starts with only the text written after that save. The
 * file extension follows the writer's format when that format is an XsvFormat, and is "txt"
 * otherwise.
 */
using System;
using System.IO;
using System.Text;
using PelsaVan.ComponentModel;
using PelsaVan.Text;

namespace PelsaVan.IO
{
    /// <summary>上書きするファイル書き込みの調整を行うクラス</summary>
    public class TableFile : ComponentModel.PelsaVanCore.NonElement, IDisposable
    {
        //------------------------------
        StringBuilder _sb_info;
        StringWriter _info_writer;

        readonly TableWriter _table_writer;

        DirectoryInfo _dir;
        readonly string _ext = "txt";
        readonly Encoding _encoding = TextEncorders.Default;

        //------------------------------
        //[Initialize]
        public TableFile( TextWriterOptions options  =   TextWriterOptions.JoinedOther
                                                      |  TextWriterOptions.Xsv
                                                      |  TextWriterOptions.FormatedNumber
                                                      |  TextWriterOptions.FormatedNumberExp
                                                      |  TextWriterOptions.ExpandTable,
                           Encoding encoding = null )
        {
            //[Args. check]
            {
                // When none of the three layout flags is set, Xsv is added so the writer always
                // has a layout. Passing only FormatedNumber, for example, becomes FormatedNumber |
                // Xsv.
                if ( 0 == (options & TextWriterOptions.Xsv)
                    && 0 == (options & TextWriterOptions.XsvSeparatorSpace)
                    && 0 == (options & TextWriterOptions.ValueCatcher) )
                    options |= TextWriterOptions.Xsv;
            }
            //[field setting]
            {
                // The table writer writes into this builder through the string writer, so the
                // builder holds everything written since the last save.
                this._sb_info = new StringBuilder(134217728);
                this._info_writer = new StringWriter( this._sb_info );
                // The Console flag is always added to the caller's options, and the info writer is
                // passed as the writer's output target.
                this._table_writer =
                    TextWriters.TableWriter(
                            options | TextWriterOptions.Console,
                            -1, null, null, null, null, null, null,
                            this._info_writer ) ;
                // Files go to the desktop until Directory is set.
                this._dir = Files.DeskTop;
                this._encoding = encoding ?? this._encoding;
                if ( this._table_writer.GetFormat() is XsvFormat )
                {
                    this._ext = ((XsvFormat)this._table_writer.GetFormat()).FileExtension ;
                }
            }
        }
        public TableWriter TableWriter { get { return this._table_writer; } }
        /// <summary>table file を保存するディレクトリ</summary>
        public DirectoryInfo Directory
        {
            get { return this._dir; }
            set
            {
                // Assigning null keeps the current directory.
                this._dir = value ?? this._dir;
            }
        }
        /// <summary>指定された name をファイル名に設定した TextWriter を使って書き込む</summary>
        public virtual void Save( string name )
        {
            Checker.ArgumentNotNull( name );

            this.SaveInfo( name );
        }
        /// <summary>指定された name をファイル名に設定した info 書き込む</summary>
        public void SaveInfo( string name )
        {
            Checker.ArgumentNotNull( name );
            Checker.ArgumentTrue( name.Length > 0 );

            // Example: the name "result" with the default extension targets result.txt inside
            // Directory.
            this.SaveInfo(this._dir.GetRelativeFile(name + "." + this._ext));
        }

        public void SaveInfo( System.IO.FileInfo file )
        {
            Files
                .Text( this._encoding )
                .Base
                .Save( file,
                        this._sb_info.ToString(),
                        FileOpenOptions.Backup ) ;

            Console.WriteLine( file.ToInformation() ) ;

            // If the save throws, this line is not reached and the text stays buffered for another
            // attempt.
            this._sb_info.Clear();
        }
        //------------------------------
        //[Object methods]
        public override string ToString()
        {
            return string.Concat( this._ext, " file on ", this._dir.Name );
        }
        void IDisposable.Dispose()
        {
            // Only the string writer is disposed here.
            this._info_writer.Dispose();
        }
    }
}
