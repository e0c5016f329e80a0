/*
 * Broadcasts each TextWriter call to a list of writers, one after another in list order. FromEnum
 * is the factory. It flattens writers that are already of this class into their members, drops
 * Null and duplicate writers, and skips the wrapper when fewer than two remain. The second part
 * repeats each Write, WriteLine, Flush, Close and Dispose on every member. The third passes the
 * remaining members straight through to TextWriter, so they act on this object and not on the
 * members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Text;

namespace PelsaVan.IO
{
    [Serializable]
    partial class TextWriterBaseJointed
        : TextWriter
    {
        /// <summary>
        /// Member writers in call order, set once in the constructor and read by every forwarding
        /// method.
        /// </summary>
        readonly IList<TextWriter> _writers;

        /// <param name="writers">Length > 0.</param>
        private TextWriterBaseJointed(TextWriter[] writers)
        {
            Checker.ArgumentNotNull(writers, "writers");
            Checker.ArgumentTrue(writers.Length > 0, "writers");

            // The filtered writers are copied into a new array, so later changes to the caller's
            // array do not reach the member list.
            _writers = writers.Where().ToArray();
        }

        /// <returns>If the number of non-duplicate and non-null TextWriter is 0, returns TextWriters.Null. If <see langword="null"/>, returns TextWriters.Null.</returns>
        internal static TextWriter FromEnum(IEnumerable<TextWriter> writers)
        {
            if (writers == null)
                return TextWriters.Null;

            // A jointed writer contributes its members instead of itself, so joining A with a
            // joint of B and C gives the three writers A, B and C rather than a nested joint.
            // TextWriters.Null is removed by reference and repeats by Distinct, so a writer listed
            // twice receives each call once.
            var arr = writers
                .SelectMany(writer => writer.Cash().IfIs<TextWriterBaseJointed, IEnumerable<TextWriter>>(writer_multi => writer_multi._writers, writer.Cash().Repeat(1)))
                .Select(TypeInference.GetBase<TextWriter>)
                .Where()
                .Where(writer => !ReferenceEquals(writer, TextWriters.Null))
                .Distinct()
                .ToArray();
            // Zero remaining writers give TextWriters.Null and a single one is returned unwrapped,
            // so a new joint is built only for two or more.
            if (arr.Length <= 0)
                return TextWriters.Null;
            if (arr.Length == 1)
                return arr[0];

            return new TextWriterBaseJointed(arr);
        }
    }

    partial class TextWriterBaseJointed
    {
        /// <summary>
        /// Every forwarding method loops over the members in order; an exception from one member
        /// ends the loop, so the members after it miss that call.
        /// </summary>
        public sealed override void Write(char value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(string value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void WriteLine()
        {
            foreach (var _writer in _writers)
                _writer.WriteLine();
        }
        public sealed override void Write(bool value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(decimal value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(double value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(float value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(int value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(long value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(object value)
        {
            foreach (var _writer in _writers)
                _writer.Write(value);
        }
        public sealed override void Write(char[] buffer)
        {
            foreach (var _writer in _writers)
                _writer.Write(buffer);
        }
        /// <summary>
        /// The same buffer, index and count are handed to every member unchanged.
        /// </summary>
        public sealed override void Write(char[] buffer, int index, int count)
        {
            foreach (var _writer in _writers)
                _writer.Write(buffer, index, count);
        }
        /// <summary>
        /// Formatting happens inside each member, which uses its own FormatProvider, so the same
        /// arguments may render differently on different members.
        /// </summary>
        public sealed override void Write(string format, object arg0)
        {
            foreach (var _writer in _writers)
                _writer.Write(format, arg0);
        }
        public sealed override void Write(string format, object arg0, object arg1)
        {
            foreach (var _writer in _writers)
                _writer.Write(format, arg0, arg1);
        }
        public sealed override void Write(string format, object arg0, object arg1, object arg2)
        {
            foreach (var _writer in _writers)
                _writer.Write(format, arg0, arg1, arg2);
        }
        public sealed override void Write(string format, params object[] arg)
        {
            foreach (var _writer in _writers)
                _writer.Write(format, arg);
        }
        public sealed override void WriteLine(bool value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(char value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(char[] buffer)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(buffer);
        }
        public sealed override void WriteLine(char[] buffer, int index, int count)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(buffer, index, count);
        }
        public sealed override void WriteLine(decimal value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(double value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(float value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(int value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(long value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(object value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        public sealed override void WriteLine(string format, object arg0)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(format, arg0);
        }
        public sealed override void WriteLine(string format, object arg0, object arg1)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(format, arg0, arg1);
        }
        public sealed override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(format, arg0, arg1, arg2);
        }
        public sealed override void WriteLine(string format, params object[] arg)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(format, arg);
        }
        public sealed override void WriteLine(string value)
        {
            foreach (var _writer in _writers)
                _writer.WriteLine(value);
        }
        /// <summary>
        /// Disposing the joint disposes each member before the base TextWriter, including any
        /// member still used elsewhere.
        /// </summary>
        protected sealed override void Dispose(bool disposing)
        {
            foreach (var _writer in _writers)
                _writer.Dispose();

            base.Dispose(disposing);
        }
        public sealed override void Close()
        {
            foreach (var _writer in _writers)
                _writer.Close();
        }
        public sealed override void Flush()
        {
            foreach (var _writer in _writers)
                _writer.Flush();
        }
    }

    partial class TextWriterBaseJointed
    {
        /// <summary>
        /// ToString, Equals and GetHashCode are the inherited ones, so two joints over the same
        /// writers are not equal and ToString does not list the members.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// NewLine changes only this object's setting; members keep their own, and forwarded
        /// WriteLine calls end lines with each member's NewLine.
        /// </summary>
        public override string NewLine
        {
            get
            {
                return base.NewLine;
            }
            set
            {
                base.NewLine = value;
            }
        }

        public override bool Equals(object obj)
        {
            var value = base.Equals(obj);
            return value;
        }

        /// <summary>
        /// Hides object's static Equals for calls through this type and just delegates to it;
        /// EditorBrowsable keeps it out of code completion.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// This is the joint's own provider; members format with theirs, whatever this returns.
        /// </summary>
        public override IFormatProvider FormatProvider
        {
            get
            {
                return base.FormatProvider;
            }
        }

        /// <summary>
        /// Remoting lifetime and ObjRef creation are left to MarshalByRefObject unchanged and apply
        /// to the joint, not to its members.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return base.InitializeLifetimeService();
        }
        public override ObjRef CreateObjRef(Type requestedType)
        {
            var value = base.CreateObjRef(requestedType);
            return value;
        }

        public override Encoding Encoding
        {
            get
            {
                // Reports TextEncorders.Default whatever encodings the member writers actually
                // use.
                return TextEncorders.Default;
            }
        }

        /// <summary>
        /// Same as the static Equals above: a hidden pass-through to object.ReferenceEquals.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }
    }

}
