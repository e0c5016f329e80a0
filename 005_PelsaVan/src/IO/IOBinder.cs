/*
 * Binds a file kind to application data. The non-generic base exposes the file kind's name and
 * extensions by delegating to Base, and declares the load, save and capability members.
 * IOBinder<T> implements these over an IFileIO<T>: loading reads a T from the file and hands it to
 * a setter delegate, and saving asks a getter delegate for the value and writes it. Each direction
 * is available only when its delegate exists and its condition delegate returns true.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    /// <summary>ファイル種別のクラス</summary>
    public abstract class IOBinder : ComponentModel.PelsaVanCore.NonElement, IFileKind
    {
        public sealed override string ToString()
        {
            // Produces the wrapped file kind's text followed by "Binder".
            var result = this.Base.ToString() + "Binder" ;
            return result;
        }
        //------------------------------
        internal IOBinder() { }

        //[IFileKind interfaces]
        string IFileKind.Name { get { return this.Base.Name; } }
        string IFileKind.DefaultExtension { get { return this.Base.DefaultExtension; } }
        IEnumerable<string> IFileKind.Extensions { get { return this.Base.Extensions; } }
        //------------------------------
        //[New facilities]
        public abstract Type DataType { get; }
        public abstract bool SetData( object data );
       
        public abstract bool CanLoad { get; }
        public abstract bool CanSave { get; }

        public abstract bool LoadAndSet( System.IO.FileInfo file);

        public abstract void SaveData( System.IO.FileInfo file, FileOpenOptions option = FileOpenOptions.Backup);

        public abstract IFileKind Base { get ; }
    }
    internal class IOBinder<T> : IOBinder
    {
        //------------------------------
        private readonly IFileIO<T> _io;
        private readonly Predicate<T> _load_setter;
        private readonly Func<T> _save_getter;
        /// <summary>
        /// The default conditions allow both loading and saving; the constructor replaces each with
        /// the caller's condition when that is non-null.
        /// </summary>
        private readonly Predicate _can_load = new Predicate(() => { return true; } );
        private readonly Predicate _can_save = new Predicate(() => { return true; } );
        //------------------------------
        internal IOBinder
        (   IFileIO<T> io,
            Predicate<T> loadSetter,
            Func<T> saveGetter,
            Predicate canLoad,
            Predicate canSave )
        {
            Checker.ArgumentNotNull( io );
            this._io = io;
            // Either delegate may be null, which turns off that direction through CanLoad or
            // CanSave.
            this._load_setter = loadSetter;
            this._save_getter = saveGetter;
            this._can_load = canLoad ?? this._can_load;
            this._can_save = canSave ?? this._can_save;
        }

        //[IOBinder methods]
        public sealed override bool SetData( object data )
        {
            // Returns false for null or for a value of another type, without calling the setter;
            // otherwise it returns the setter's result.
            return
                data is T
                    ? this._load_setter( ( T )data )
                    : false ;
        }
        //------------------------------
        //[IOBinder properties methods]
        public sealed override Type DataType
        {
            get { return typeof(T); }
        }
        public sealed override IFileKind Base { get { return this._io; } }
        public sealed override bool CanSave
        {
            get { return this._save_getter != null && this._can_save() ; }
        }
        public sealed override bool CanLoad
        {
            get { return this._load_setter != null && this._can_load() ; }
        }

        public sealed override bool LoadAndSet( System.IO.FileInfo file )
        {
            Checker.ArgumentNotNull( file );
            Checker.StateTrue( this.CanLoad ) ;

            // The file kind gets default(T) as its fallback value, so whatever it returns on a
            // failed load is passed to the setter like any loaded value.
            return this._load_setter( this._io.Load( file, default(T) ) );
        }
        public sealed override void SaveData( System.IO.FileInfo file, FileOpenOptions option = FileOpenOptions.Backup )
        {
            Checker.ArgumentNotNull( file );
            // CanSave must be true, which also guarantees that the getter is non-null when it is
            // called.
            Checker.StateTrue( this.CanSave );

            this._io.Save( file, this._save_getter(), option ) ;
        }
    }
}
