/*
 * Saves and loads a DataSet-derived type as XML by storing only the schemes of its tables. Save
 * turns each table into its scheme and hands the array to an XmlIO built with the serializing
 * types derived from the given type list. Load reads that array back and has the data set rebuild
 * its tables from it. Name and extensions come from the inner XmlIO.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Text;

namespace PelsaVan.IO
{
    /// <summary>FileKind の実装</summary>
    [Serializable]
    internal class DataSetIO<T> : ComponentModel.PelsaVanCore.NonElement, IFileIO<T>
        where T : DataSet, new()
    {
        //------------------------------
        //[ private]
        XmlIO<DataTableCore.Scheme[]> _scheme_io;

        //------------------------------
        //[Initializing]        
        internal DataSetIO( string name, IList<string> extensions, Type[] typeList )
        {
            Checker.ArgumentNotNull( name );
            Checker.ArgumentNotNull( extensions );
            Checker.ArgumentNotNull( typeList );
            this._scheme_io =
                new XmlIO<DataTableCore.Scheme[]>(
                        name, extensions,
                        DataTableCore.GetSerializingTypes( typeList ).ToArray() );
        }

        //------------------------------
        //[Functions]
        public void Save( System.IO.FileInfo fileInfo, T data, FileOpenOptions option = FileOpenOptions.Backup )
        {
            var scheme_list =
                data.GetTables()
                    .Select( t => t.GetScheme() )
                    .ToArray() ;
            this._scheme_io.Save( fileInfo, scheme_list, option );
        }

        public T Load( System.IO.FileInfo fileInfo, T defaultValue )
        {
            // A null default is replaced by a new instance, so Load returns a data set even when
            // none was passed in; the tables are built onto that instance, which is also the
            // return value.
            defaultValue = defaultValue ?? new T();
            defaultValue.MakeTables( this._scheme_io.Load( fileInfo, null ) ) ;
            return defaultValue;
        }

        public string Name { get { return this._scheme_io.Name; } }
        public string DefaultExtension { get { return this._scheme_io.DefaultExtension; } }
        public IEnumerable<string> Extensions { get { return this._scheme_io.Extensions; } }
        //------------------------------
        //[Object methods]
        public override string ToString()
        {
            return this.FileKindString();
        }
    }
}
