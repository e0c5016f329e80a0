/*
 * Keeps a per-thread stack of cleared StringBuilder objects. Take pops one or creates a new one,
 * and ReturnString turns the builder's content into a string and pushes the builder back, so a
 * builder must not be used or returned again after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelsaVan.Text
{
	/// <summary>
	/// 使い回す <see cref="StringBuilder"/> の置き場。<see cref="Take"/> で借りたものは <see cref="ReturnString(StringBuilder)"/> で
	/// 文字列にして返します。借りたまま入れ子で別のものを借りることもできます。
	/// </summary>
	public static class StaticStringBuilder
	{
		/// <summary>
		/// Builders that grew past this capacity are dropped instead of kept, so the pool holds no
		/// large buffers.
		/// </summary>
		private const int __max_keep_capacity = 4096;

		/// <summary>
		/// Each thread has its own stack, so no locking is needed; the field starts null on every
		/// thread and is created on first return.
		/// </summary>
		[ThreadStatic]
		private static Stack<StringBuilder> _pool;

		public static StringBuilder Take(int capacity = 16)
		{
			var pool = _pool;
			// An empty or missing pool just yields a new builder.
			if (pool == null || pool.Count == 0)
				return new StringBuilder(capacity);
			var builder = pool.Pop();
			builder.EnsureCapacity(capacity);
			return builder;
		}

		/// <summary>内容を文字列にして返し、空にした <paramref name="builder"/> を置き場に戻します。</summary>
		public static string ReturnString(this StringBuilder builder)
		{
			var result = builder.ToString();
			if (builder.Capacity <= __max_keep_capacity)
			{
				builder.Clear();
				(_pool = _pool ?? new Stack<StringBuilder>()).Push(builder);
			}
			return result;
		}

		/// <summary>書き込み先の <see cref="StringBuilder"/> を置き場に戻し、その内容を返します。</summary>
		public static string ReturnString(this StringWriter writer)
		{
			return ReturnString(writer.GetStringBuilder());
		}

		public static StringBuilder ToBuilder(this string text)
		{
			return Take(text?.Length ?? 16).Append(text);
		}

		public static StringWriter ToWriter(this StringBuilder builder)
		{
			return new StringWriter(builder);
		}
	}
}
