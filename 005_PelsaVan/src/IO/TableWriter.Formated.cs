/*
 * Provides three TextWriter wrappers that change how values reach the output. TextWriterFormated
 * and TableWriterFormated format numbers and booleans with integer and real NumberFormat objects
 * and then write the resulting text. The table variant also forwards strings, chars, line breaks
 * and its format to the wrapped TableWriter. TableWriterSwitch splits one output between a plain
 * TextWriter for scalar values and a TableWriter for line breaks and tables, and keeps both
 * writers on the same newline string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.Text;
using PelsaVan.Reflection;

namespace PelsaVan.IO
{
    /// <summary>整形された数値を書き込むクラス</summary>
    [Serializable]
    internal class TextWriterFormated : TextWriterComposite<TextWriter>
    {
        //------------------------------
        readonly NumberFormat _int_format,
                              _real_format;
        //------------------------------
        public TextWriterFormated( TextWriter baseWriter,
                                   NumberFormat intFormat, NumberFormat realFormat = null )
            : base( baseWriter )
        {
            // At least one format is needed, and a missing one takes the other's value. Passing
            // only an integer format, for example, also formats doubles with it.
            Checker.ArgumentNotNull( intFormat ?? realFormat ) ;

            this._int_format = intFormat ?? realFormat;
            this._real_format = realFormat ?? intFormat;
        }
        //------------------------------
        //[TextWriter methods]
        public override void Write( bool value )
        {
            // Booleans use the integer format; decimal, double and float use the real format, and
            // every integer type uses the integer format.
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( decimal value )
        {
            base.Write( value.ToString( this._real_format ) );
        }
        public override void Write( double value )
        {
            base.Write( value.ToString( this._real_format ) );
        }
        public override void Write( float value )
        {
            base.Write( value.ToString( this._real_format ) );
        }
        public override void Write( int value )
        {
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( long value )
        {
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( uint value )
        {
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( ulong value )
        {
            base.Write( value.ToString( this._int_format ) );
        }

        /// <summary>
        /// Only the unsigned WriteLine overloads are overridden; other numeric WriteLine calls are
        /// left to the base class.
        /// </summary>
        public override void WriteLine( uint value )
        {
            base.WriteLine( value.ToString( this._int_format ) );
        }
        public override void WriteLine( ulong value )
        {
            base.WriteLine( value.ToString( this._int_format ) );
        }
    }
    /// <summary>表のフォーマットを備えたテキスト書き込みを補助するクラス</summary>
    [Serializable]
    internal class TableWriterFormated : TableWriter
    {
        //------------------------------
        readonly NumberFormat _int_format,
                              _real_format;
        /// <summary>
        /// The wrapped writer, which is also passed to the base constructor; strings, chars, line
        /// breaks and GetFormat go straight to it.
        /// </summary>
        readonly TableWriter _table_writer;
        //------------------------------
        //[Initialization]
        public TableWriterFormated( TableWriter baseWriter,
                                    NumberFormat intFormat, NumberFormat realFormat = null )
            : base( baseWriter )
        {
            Checker.ArgumentNotNull( intFormat ?? realFormat ) ;

            this._int_format = intFormat ?? realFormat;
            this._real_format = realFormat ?? intFormat;
            this._table_writer = baseWriter;
        }
        /// <summary>
        /// Reports the wrapped writer's format, so an XsvFormat set there stays visible through
        /// this wrapper.
        /// </summary>
        protected internal override sealed object GetFormat()
        {
            return this._table_writer.GetFormat();
        }
        //------------------------------
        //[Table writable methods]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Linq.Enumerable.Count``1(System.Collections.Generic.IEnumerable{``0})")]
        protected internal override sealed void WriteTableCoreImpl( IEnumerable items )
        {
            // Table writing is left to the base class unchanged; only scalar number output differs
            // here.
            base.WriteTableCoreImpl( items );
        }
        /// <summary>
        /// Strings, chars and line breaks bypass formatting and go straight to the wrapped writer.
        /// </summary>
        public override sealed void Write( string value ) { this._table_writer.Write( value ); }
        public override sealed void WriteLine() { this._table_writer.WriteLine(); }
        public override sealed void Write( char value ) { this._table_writer.Write( value ); }
        //------------------------------
        //[TextWriter methods]
        public override void Write( bool value )
        {
            // Formatted text is passed to the base class's string Write, not directly to the
            // wrapped writer.
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( decimal value )
        {
            base.Write( value.ToString( this._real_format ) );
        }
        public override void Write( double value )
        {
            base.Write( value.ToString( this._real_format ) );
        }
        public override void Write( float value )
        {
            base.Write( value.ToString( this._real_format ) );
        }
        public override void Write( int value )
        {
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( long value )
        {
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( uint value )
        {
            base.Write( value.ToString( this._int_format ) );
        }
        public override void Write( ulong value )
        {
            base.Write( value.ToString( this._int_format ) );
        }

        public override void WriteLine( uint value )
        {
            base.WriteLine( value.ToString( this._int_format ) );
        }
        public override void WriteLine( ulong value )
        {
            base.WriteLine( value.ToString( this._int_format ) );
        }
    }
    /// <summary>表のフォーマットを備えたテキスト書き込みを補助するクラス</summary>
    [Serializable]
    internal class TableWriterSwitch : TableWriter
    {
        //------------------------------
        readonly TextWriter _base_writer ;
        readonly TableWriter _table_writer ;
        //------------------------------
        //[Initialization]
        public TableWriterSwitch( TextWriter baseWriter, TableWriter tableWriter )
            : base( tableWriter )
        {
            // Both writers are required, and the plain writer must not itself be a TableWriter.
            Checker.ArgumentNotNull( baseWriter );
            Checker.ArgumentNotNull( tableWriter );
            Checker.ArgumentTrue( !(baseWriter is TableWriter ) );
            Checker.ReferenceEquals( baseWriter.GetBase(), tableWriter.GetBase() );

            this._base_writer = baseWriter ;
            this._table_writer = tableWriter ;
        }
        protected internal override sealed object GetFormat()
        {
            return this._table_writer.GetFormat();
        }

        //------------------------------
        //[TextWriter methods]
        public override void Write( bool value )
        {
            // Scalar values go unformatted to the plain writer, which applies its own conversion.
            this._base_writer.Write( value ) ;
        }
        public override void Write( decimal value )
        {
            this._base_writer.Write( value );
        }
        public override void Write( double value )
        {
            this._base_writer.Write( value );
        }
        public override void Write( float value )
        {
            this._base_writer.Write( value );
        }
        public override void Write( int value )
        {
            this._base_writer.Write( value );
        }
        public override void Write( long value )
        {
            this._base_writer.Write( value );
        }
        public override void Write( uint value )
        {
            this._base_writer.Write( value );
        }
        public override void Write( ulong value )
        {
            this._base_writer.Write( value );
        }

        public override void WriteLine( uint value )
        {
            this._base_writer.WriteLine( value );
        }
        public override void WriteLine( ulong value )
        {
            this._base_writer.WriteLine( value );
        }
        public override void Write( string value ) { this._base_writer.Write( value ); }
        public override void Write( char value ) { this._base_writer.Write( value ); }

        /// <summary>
        /// Reading returns the table writer's value; setting updates both writers so that lines
        /// from either side end the same way.
        /// </summary>
        public override string NewLine
        {
            get
            {
                return this._table_writer.NewLine ;
            }
            set
            {
                this._table_writer.NewLine = value;
                this._base_writer.NewLine = value;
            }
        }

        /// <summary>
        /// Closes the plain writer first, then the table writer.
        /// </summary>
        public override void Close()
        {
            this._base_writer.Close() ;
            this._table_writer.Close() ;
        }
        /// <summary>
        /// Line breaks go to the table writer, while strings and chars go to the plain writer.
        /// </summary>
        public override void WriteLine() { this._table_writer.WriteLine(); }
        public override void Write( object value )
        {
            // A value that TrySwitchWrite handles is not written again.
            if ( this.TrySwitchWrite(value) )
                return;
            var enumerable = value as IEnumerable;
            if ( enumerable == null )
                this._base_writer.Write(value);
            // A string sequence is written as a block: an optional name line from GetNameValue,
            // then one line per element. For example, {"a","b"} with no name gives two lines, a
            // and b.
            var namedElemens = value as IEnumerable<string> ;
            if ( namedElemens != null )
            {
                var name = GetNameValue( value ) ;
                if ( name != null )
                    this._base_writer.WriteLine( name );
                foreach ( var elem in namedElemens )
                {
                    this._base_writer.WriteLine( elem );
                }
            }
            else
            {
                // Other sequences are written as a table by the table writer.
                this._table_writer.WriteTableCoreImpl( enumerable );
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Linq.Enumerable.Count``1(System.Collections.Generic.IEnumerable{``0})")]
        protected internal override sealed void WriteTableCoreImpl( IEnumerable items )
        {
            // Tables written through this wrapper use the table writer's layout.
            this._table_writer.WriteTableCoreImpl( items ) ;
        }
    }
}
