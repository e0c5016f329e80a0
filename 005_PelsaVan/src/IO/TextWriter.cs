/*
 * Base for writers that forward to the writer returned by Core. Write(char), Write(string) and
 * WriteLine() call Core and then DEBUG-only hooks. The other Write overloads use
 * System.IO.TextWriter's defaults, which format the value and end in those overrides, and every
 * WriteLine overload is sealed to this.Write followed by this.WriteLine(). A subclass therefore
 * sees all output by overriding those three, as TextWriterOriginal does. Properties, Flush, Close,
 * equality and remoting calls also forward to Core.
 */
using System;
using System.Runtime.Remoting;
using System.Text;

namespace PelsaVan.IO
{
	[Serializable]
	public abstract class TextWriter<TWriter> : System.IO.TextWriter where TWriter : System.IO.TextWriter
	{
		#region Override

		/// <summary>
		/// Each member reads it once into a local, since every read of the getter runs derived
		/// code.
		/// </summary>
		protected abstract TWriter Core { get; }

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		public override void Write(char value)
		{
			var core = Core;
			core.Write(value);
			WritingChar();
		}
		public override void Write(string value)
		{
			var core = Core;
			core.Write(value);
			WritingString();
		}

		public override void WriteLine()
		{
			var core = Core;
			core.WriteLine();
			WritingString();
		}

		/// <summary>
		/// Sealed, so every subclass reports the chain name built by Consoles.ToWriterName.
		/// </summary>
		public sealed override string ToString()
		{
			return this.ToWriterName();
		}
		public override string NewLine
		{
			get
			{
				var core = Core;
				return core.NewLine;
			}
			set
			{
				var core = Core;
				core.NewLine = value;
			}
		}

		/// <summary>
		/// Disposes Core before the base writer, while Close only closes Core and skips base.Close.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			var core = Core;
			core.Dispose();
			base.Dispose(disposing);
		}
		public override void Close()
		{
			var core = Core;
			core.Close();
		}


		public sealed override Encoding Encoding
		{
			get
			{
				var core = Core;
				return core.Encoding;
			}
		}

		/* Flush
		 * このコンソールに込められたデータの出力
		 * Flush が実行されて初めて内容が反映される
		 * → Close の前に Flush を実行し、内容を表示させる
		 */
		public sealed override void Flush()
		{
			var core = Core;
			core.Flush();
		}

		/// <summary>
		/// Equality and hash come from Core, so a wrapper compares as its Core writer does;
		/// Equals(core) holds when core's Equals is reference equality.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			var core = Core;
			return core.Equals(obj);
		}
		public sealed override int GetHashCode()
		{
			var core = Core;
			return core.GetHashCode();
		}

		public sealed override IFormatProvider FormatProvider
		{
			get
			{
				var core = Core;
				return core.FormatProvider;
			}
		}

		public sealed override object InitializeLifetimeService()
		{
			var core = Core;
			return core.InitializeLifetimeService();
		}

		public sealed override ObjRef CreateObjRef(Type requestedType)
		{
			var core = Core;
			return core.CreateObjRef(requestedType);
		}
		#endregion

		/// <summary>
		/// These go through the base formatting, which turns the value into a string and calls
		/// this.Write(string).
		/// </summary>
		public override void Write(bool value)
		{
			base.Write(value);
		}

		public override void Write(decimal value)
		{
			base.Write(value);
		}

		public override void Write(double value)
		{
			base.Write(value);
		}

		public override void Write(float value)
		{
			base.Write(value);
		}

		public override void Write(int value)
		{
			base.Write(value);
		}

		public override void Write(long value)
		{
			base.Write(value);
		}

		public override void Write(object value)
		{
			base.Write(value);
		}

		/// <summary>
		/// The formatted string is built with Core's FormatProvider and passed to Write(string).
		/// </summary>
		public sealed override void Write(string format, object arg0)
		{
			base.Write(format, arg0);
		}

		public sealed override void Write(string format, object arg0, object arg1)
		{
			base.Write(format, arg0, arg1);
		}

		public sealed override void Write(string format, object arg0, object arg1, object arg2)
		{
			base.Write(format, arg0, arg1, arg2);
		}

		public sealed override void Write(string format, params object[] arg)
		{
			base.Write(format, arg);
		}

		// @WritingString メソッド
		[System.Diagnostics.Conditional("DEBUG")]
		protected void WritingString()
		{
		}

		/// <summary>
		/// The base implementation writes the array one char at a time through Write(char).
		/// </summary>
		public sealed override void Write(char[] buffer)
		{
			base.Write(buffer);
		}

		public sealed override void Write(char[] buffer, int index, int count)
		{
			base.Write(buffer, index, count);
		}

		/// <summary>
		/// Calls are removed by the compiler unless DEBUG is defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void WritingChar()
		{
		}

		/// <summary>
		/// The line end comes from Core's WriteLine, so Core's NewLine is used.
		/// </summary>
		public sealed override void WriteLine(bool value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(char value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(char[] buffer)
		{
			this.Write(buffer);
			this.WriteLine();
		}

		public sealed override void WriteLine(char[] buffer, int index, int count)
		{
			this.Write(buffer, index, count);
			this.WriteLine();
		}

		public sealed override void WriteLine(decimal value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(double value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(float value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(int value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(long value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(object value)
		{
			this.Write(value);
			this.WriteLine();
		}

		public sealed override void WriteLine(string format, object arg0)
		{
			this.Write(format, arg0);
			this.WriteLine();
		}

		public sealed override void WriteLine(string format, object arg0, object arg1)
		{
			this.Write(format, arg0, arg1);
			this.WriteLine();
		}

		public sealed override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			this.Write(format, arg0, arg1, arg2);
			this.WriteLine();
		}

		public sealed override void WriteLine(string format, params object[] arg)
		{
			this.Write(format, arg);
			this.WriteLine();
		}

		public sealed override void WriteLine(string value)
		{
			this.Write(value);
			this.WriteLine();
		}
	}
}
