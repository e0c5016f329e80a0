/*
 * Adapts a writable Stream as a byte sink. Each Add writes one byte straight to the stream, with
 * no buffering of its own.
 */
using System;
using System.IO;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.IO
{
    class SingleInStream : NonElement, ISequenceSetter<byte>, ISyncCollection
    {
        readonly Stream _stream;

        [NonSerialized]
        object _sync_root;

        internal SingleInStream(Stream stream)
        {
            Checker.ArgumentNotNull(stream, 1);
            // Only writable streams are accepted, since Add is the only operation that touches the
            // stream.
            Checker.ArgumentTrue(stream.CanWrite, 1);

            _stream = stream;
        }

        public void Add(byte item)
        {
            _stream.WriteByte(item);
        }

        public virtual bool IsSynchronized { get { return false; } }

        public Object SyncRoot
        {
            get
            {
                // The sync object is created lazily under a lock on this instance, so concurrent
                // first calls still share one object. It is not serialized.
                lock (this)
                {
                    if (_sync_root == null)
                    {
                        _sync_root = new Object();
                    }

                    return _sync_root;
                }
            }
        }

        public override string ToString()
        {
            var str = "In" + _stream.ToString();
            return str;
        }
    }
}
