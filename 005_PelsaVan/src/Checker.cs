using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PelsaVan
{
	/// <summary>
	/// Argument and state checks. The depth is the number of stack frames between the check and the
	/// method whose name the message carries (1 = the caller of the check).
	/// </summary>
	public static class Checker
	{
		private static string Where(int depth)
		{
			// Frame 0 is this method and frame 1 the check itself.
			var method = new StackFrame(depth + 1).GetMethod();
			return method == null ? "" : method.DeclaringType?.Name + "." + method.Name;
		}

		public static void ArgumentNotNull<T>(this T value, int depth = 1, string name = null)
		{
			if (value == null) throw new ArgumentNullException(name, Where(depth));
		}

		public static void ArgumentNotNull<T>(this T value, string name)
		{
			if (value == null) throw new ArgumentNullException(name, Where(1));
		}

		public static void ArgumentTrue(this bool condition, int depth = 1, string message = null)
		{
			if (!condition) throw new ArgumentException((message ?? "Invalid argument") + " in " + Where(depth) + ".");
		}

		public static void ArgumentTrue(this bool condition, string name)
		{
			if (!condition) throw new ArgumentException(Where(1), name);
		}

		public static void ArgumentInnerRange(int count, int index, int depth = 1)
		{
			if (index < 0 || count <= index) throw new ArgumentOutOfRangeException("index", index, "Out of 0.." + count + " in " + Where(depth) + ".");
		}

		public static void ArgumentInnerRange<T>(ICollection<T> collection, int index, int depth = 1)
		{
			ArgumentInnerRange(collection.Count, index, depth + 1);
		}

		public static void NotNull<T>(this T value, int depth = 1, string name = null)
		{
			if (value == null) throw new NullReferenceException((name ?? "value") + " is null in " + Where(depth) + ".");
		}

		public static T ShouldNotBeNull<T>(this T value, int depth = 1)
		{
			if (value == null) throw new InvalidOperationException("Null value in " + Where(depth) + ".");
			return value;
		}

		public static void StateTrue(bool condition, int depth = 1, string message = null)
		{
			if (!condition) throw new InvalidOperationException((message ?? "Invalid state") + " in " + Where(depth) + ".");
		}

		public static Exception NotSupported(int depth = 1, string message = null)
		{
			return new NotSupportedException((message ?? "Not supported") + " in " + Where(depth) + ".");
		}

		public static Exception NotSupported(string message)
		{
			return NotSupported(2, message);
		}

		/// <summary>
		/// Writes the exception to the writer (the error console when it is null) and goes on.
		/// </summary>
		public static void Inform(this Exception ex, TextWriter writer = null)
		{
			(writer ?? Console.Error).WriteLine(ex);
		}
	}
}
