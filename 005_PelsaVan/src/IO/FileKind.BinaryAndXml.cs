/*
 * Provides four file kinds that save and load whole objects through a stream opened from a
 * FileInfo: raw byte arrays, IByteConvertible objects that write themselves, binary serialization,
 * and data-contract XML. Every Save opens the stream with the given FileOpenOptions and reports
 * its caught exception type through Checker.Inform instead of throwing it. Every Load falls back
 * to the caller's default value after such an exception. The two serializer-based kinds keep their
 * serializer out of the serialized state and recreate it in OnDeserialization, which their
 * constructors also call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;

namespace PelsaVan.IO
{
    /// <summary>ファイル種別のクラス</summary>
    [Serializable]
    internal class ByteDataIO : FileKind, IFileIO<byte[]>
    {
        //------------------------------
        //[Initialize]
        internal ByteDataIO( string name, string extension )
            : base( name, extension )
        { }
        internal ByteDataIO( string name, IList<string> extensions )
            : base( name, extensions )
        { }

        //------------------------------
        //[IO functions]
        public void Save( System.IO.FileInfo fileInfo, byte[] data, FileOpenOptions option = FileOpenOptions.Backup )
        {
            Checker.ArgumentNotNull( fileInfo );
            Checker.ArgumentNotNull( data );

            // Only IOException is caught; the using block disposes the stream either way.
            using ( var stream = fileInfo.ToWritingStream(option) )
            {
                try
                {
                    stream.Write( data, 0, data.Length );
                }
                catch ( IOException ex )
                {
                    Checker.Inform( ex );
                }
            }
        }
        public byte[] Load( System.IO.FileInfo fileInfo, byte[] defaultValue )
        {
            Checker.ArgumentNotNull( fileInfo );
            using ( var stream = fileInfo.ToReadingStream() )
            {
                try
                {
                    // The buffer is sized to the full stream length, so the file is read into one
                    // array.
                    var result = new byte[stream.Length];
                    stream.Read( result, 0, result.Length );
                    // A supplied default receives a copy of the loaded bytes, cut to its own
                    // length. With a 4-byte default and a 10-byte file, the first 4 bytes are
                    // copied into the default, while the full 10-byte array is what gets returned.
                    if ( defaultValue != null )
                    {
                        if ( defaultValue.Length >= result.Length )
                            result.CopyTo( defaultValue, 0 ) ;
                        else
                            result.Take( defaultValue.Length ).CopyTo( defaultValue, 0 ) ;
                    }
                    return result;
                }
                catch ( IOException ex )
                {
                    Checker.Inform( ex );
                }
            }
            // Reached only after a caught IOException.
            return defaultValue;
        }
    }
    /// <summary>ファイル種別のクラス</summary>
    [Serializable]
    internal sealed class ByteObjectIO<T> : ByteDataIO, IFileIO<T>
        where T : IByteConvertible, new()
    {
        //------------------------------
        //[Initialize]
        internal ByteObjectIO( string name, string extension )
            : base( name, extension )
        { }
        internal ByteObjectIO( string name, IList<string> extensions )
            : base( name, extensions )
        { }

        //------------------------------
        //[IO functions]
        public void Save( System.IO.FileInfo fileInfo, T data, FileOpenOptions option = FileOpenOptions.Backup )
        {
            Checker.ArgumentNotNull( fileInfo );

            using ( var stream = fileInfo.ToWritingStream(option) )
            {
                try
                {
                    // The object writes its own content to the stream through this wrapper.
                    var singleStream = new SingleInStream( stream );
                    data.SaveData( singleStream );
                }
                catch ( IOException ex )
                {
                    Checker.Inform( ex );
                }
            }
        }
        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2" )]
        public T Load( System.IO.FileInfo fileInfo, T defaultValue )
        {
            Checker.ArgumentNotNull( fileInfo );
            using ( var stream = fileInfo.ToReadingStream() )
            {
                try
                {
                    var singleStream = new SingleOutStream( stream );
                    // A given default is loaded in place and returned; only when it is null is a
                    // new instance created.
                    var result = defaultValue;
                    if ( result == null )
                        result = new T();
                    result.LoadData( singleStream );
                    return result;
                }
                catch ( IOException ex )
                {
                    Checker.Inform( ex );
                }
            }
            return defaultValue;
        }
    }
    /// <summary>ファイル種別のクラス</summary>
    [Serializable]
    internal sealed class BinarySerializerIO<T> : FileKind, IFileIO<T>, IDeserializationCallback
    {
        //------------------------------
        //[Initialize]
        internal BinarySerializerIO( string name, IList<string> extensions )
            : base( name, extensions )
        {
            // Calling the callback here creates the formatter for newly built instances.
            // Deserialized instances get it from the runtime callback instead, because the field
            // is not serialized.
            this.OnDeserialization( null ) ;
        }

        //------------------------------
        //[IO functions]
        [NonSerialized]
        private System.Runtime.Serialization.Formatters.Binary.BinaryFormatter _serializer ;
        public void OnDeserialization( object sender )
        {
            this._serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() ;
        }
        public void Save( System.IO.FileInfo fileInfo, T data, FileOpenOptions option = FileOpenOptions.Backup )
        {
            Checker.ArgumentNotNull( fileInfo );
            // Rejects a null value; for a value-type T this check always passes.
            Checker.ArgumentTrue( !(data == null) );

            using ( var stream = fileInfo.ToWritingStream(option) )
            {
                try
                {
                    this._serializer.Serialize( stream, data ) ;
                }
                catch ( SerializationException ex )
                {
                    Checker.Inform( ex );
                }
            }
        }
        public T Load( System.IO.FileInfo fileInfo, T defaultValue )
        {
            Checker.ArgumentNotNull( fileInfo );
            using ( var stream = fileInfo.ToReadingStream() )
            {
                try
                {
                    // Only SerializationException is caught; a failed cast still propagates to the
                    // caller.
                    return (T)this._serializer.Deserialize( stream );
                }
                catch ( SerializationException ex )
                {
                    Checker.Inform( ex );
                }
            }
            return defaultValue;
        }
    }
    /// <summary>ファイル種別のクラス</summary>
    [Serializable]
    internal sealed class XmlIO<T> : FileKind, IFileIO<T>, IDeserializationCallback
    {
        /// <summary>
        /// Known types for the data-contract serializer; when null, the serializer is built from
        /// typeof(T) alone.
        /// </summary>
        Type[] _types ;
        //------------------------------
        //[Initialize]
        internal XmlIO( string name, IList<string> extensions, Type[] types )
            : base( name, extensions )
        {
            this._types = types ;
            this.OnDeserialization( null ) ;
        }

        //------------------------------
        //[IO functions]
        [NonSerialized]
        private System.Runtime.Serialization.DataContractSerializer _serializer;
        /// <summary>
        /// Rebuilds the serializer from T and the known types. The constructor calls this, and so
        /// does the runtime after deserialization, because the serializer field is not serialized.
        /// </summary>
        public void OnDeserialization( object sender )
        {
            this._serializer =
                new System.Runtime.Serialization.DataContractSerializer
                        (   typeof (T),
                            this._types ?? typeof(T).Cash().Repeat(1) ) ;
        }
        [SuppressMessage( "Microsoft.Usage", "CA2202:Do not dispose objects multiple times" )]
        public void Save( System.IO.FileInfo fileInfo, T data, FileOpenOptions option = FileOpenOptions.Backup )
        {
            Checker.ArgumentNotNull( fileInfo );
            Checker.ArgumentTrue( !(data == null) );

            using ( var stream = fileInfo.ToWritingStream(option) )
            {
                try
                {
                    // Serialization errors and XML errors are both reported as internal errors
                    // instead of being thrown.
                    this._serializer.WriteObject( stream, data );
                }
                catch ( SerializationException ex )
                {
                    Checker.Inform( ex, Consoles.ErrorInternal );
                }
                catch ( XmlException ex )
                {
                    Checker.Inform( ex, Consoles.ErrorInternal );
                }
            }
        }
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public T Load( System.IO.FileInfo fileInfo, T defaultValue )
        {
            Checker.ArgumentNotNull( fileInfo );
            using ( var stream = fileInfo.ToReadingStream() )
            {
                try
                {
                    // Both serialization errors and malformed XML fall through to return the
                    // default.
                    return (T)this._serializer.ReadObject( stream );
                }
                catch ( SerializationException ex )
                {
                    Checker.Inform( ex, Consoles.ErrorInternal );
                }
                catch ( XmlException ex )
                {
                    Checker.Inform( ex, Consoles.ErrorInternal );
                }
            }
            return defaultValue;
        }
    }
}
