/*
 * Exposes a readable Stream as a read-once byte sequence. Enumeration, ToArray and GetRemoved all
 * consume bytes from the stream's current position, so they share one read cursor. A second
 * enumeration continues where the first stopped instead of starting over. Count and Dim report the
 * stream's whole Length instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Numerics;

namespace PelsaVan.IO
{
    class SingleOutStream : NonElement, ISequenceCollection<byte>, IByteConvertible
    {
        readonly Stream _stream;

        /// <summary>
        /// Stream.Null reads as empty, so this instance enumerates nothing and has a Count of 0.
        /// </summary>
        public SingleOutStream() : this(Stream.Null)
        {
        }

        internal SingleOutStream(Stream stream)
        {
            Checker.ArgumentNotNull(stream, 1);
            Checker.ArgumentTrue(stream.CanRead, 1);

            _stream = stream;
        }

        public byte GetRemoved()
        {
            int value = _stream.ReadByte();
            
            // ReadByte returns -1 at the end of the stream. This maps it to 0, the same value as a
            // stored zero byte.
            if (value < 0)
            {
                return 0;
            }

            byte re = (byte)(value & 0xFF);
            return re;
        }


        public IEnumerator<byte> GetEnumerator()
        {
            int byte_data = _stream.ReadByte();
            while (byte_data >= 0)
            {
                yield return (byte)(byte_data & 0xFF);
                byte_data = _stream.ReadByte();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public byte[] ToArray()
        {
            // Collects only the bytes not yet read, from the current position to the end.
            byte[] re = Enumerable.ToArray<byte>(this);
            return re;
        }

        public int Count
        {
            // Uses Length, which streams that cannot seek do not support.
            get { return (int)_stream.Length; }
        }
        public bool IsReadOnly { get { return true; } }
        public bool IsFixedSize { get { return true; } }
        public bool IsSynchronized { get { return false; } }
        public Object SyncRoot { get { return this; } }

        public TensorTypes Type
        {
            get { return default(TensorTypes); }
        }

        public int Dim
        {
            get { return Count; }
        }

        void IByteConvertible.SaveData(ISequenceSetter<byte> dataContainer)
        {
            return;
        }

        void IByteConvertible.LoadData(ISequenceCollection<byte> dataContainer)
        {
            return;
        }

        public override string ToString()
        {
            var str = "Out" + _stream.ToString();
            return str;
        }
    }
}
