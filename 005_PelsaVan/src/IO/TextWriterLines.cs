/*
 * Base class for TextWriters that deliver whole lines to one target. Characters are buffered until
 * WriteLine, which hands the buffer to OutputLine and then clears it. Subclasses decide where a
 * line goes.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Text;

using PelsaVan.IO;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.IO
{
    [Serializable]
    abstract class TextWriterLines : TextWriter
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [NonSerialized]
        readonly StringBuilder _builder = new StringBuilder();

        protected TextWriterLines()
        {

        }

        /// <summary>
        /// A character is only buffered here. Nothing reaches the target until a WriteLine call.
        /// </summary>
        public sealed override void Write(char value)
        {
            _builder.Append(value);
        }

        public sealed override void WriteLine()
        {
            OutputLine(_builder.ToString());
            _builder.Clear();
        }

        public sealed override void WriteLine(string value)
        {
            // The string argument is not appended to the buffer. The buffered text goes as main
            // and value as sub: Write("a") then WriteLine("b") gives main "a" and sub "b".
            OutputLine(_builder.ToString(), value);
            _builder.Clear();
        }

        protected abstract void OutputLine(string main, string sub = null);

        public override Encoding Encoding
        {
            // Reports whatever TextEncorders.Default is at the time of the call.
            get { return TextEncorders.Default; }
        }
    }
}
