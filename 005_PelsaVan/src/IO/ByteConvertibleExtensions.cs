/*
 * Writes primitive values, decimals, IByteConvertible objects and arrays of them into a byte
 * setter, and reads them back from a byte collection. Nothing in the stream marks a value's type,
 * so each reader must be called in the same order and shape as the writer that produced the bytes.
 * Numbers are written low byte first: a char takes 2 bytes, an int or float 4, and a long or
 * double 8. Nullable values and arrays start with a flag byte, 0xff when present and 0x00 when
 * null. Arrays then add a 4-byte length before their elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics;
using System.ComponentModel;

namespace PelsaVan.IO
{
    /// <summary>
    /// 为转字节类型提供扩展方法，使常用类型能作为参数传递给序列化器。
    /// </summary>
    [SuppressMessage("Style", "IDE0060:删除未使用的参数")]
    public static class ByteConvertibleExtensions
    {
        /// <summary>
        /// Forwards to object.Equals. The new modifier and the attribute keep this inherited static
        /// out of editor completion on the extension class.
        /// </summary>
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

        public static void Set(this ISequenceSetter<byte> container, byte value)
        {
            container.Add(value);
        }
        public static void Set(this ISequenceSetter<byte> container, bool value)
        {
            // Takes one byte. GetBoolean reads any non-zero byte back as true, not only 0xff.
            container.Set(value ? (byte)0xff : (byte)0x00);
        }
        public static void Set(this ISequenceSetter<byte> container, char value)
        {
            // BitConverter yields 2 bytes for a char, the same count GetChar takes back.
            container.AddRange(value.ToBytes());
        }

        public static void Set(this ISequenceSetter<byte> container, int value)
        {
            container.AddRange(value.ToBytes());
        }
        public static void Set(this ISequenceSetter<byte> container, long value)
        {
            // Takes 8 bytes, which GetLong reads back as two 4-byte ints.
            container.AddRange(value.ToBytes());
        }

        public static void Set(this ISequenceSetter<byte> container, double value)
        {
            container.AddRange(value.ToBytes());
        }
        /// <summary>
        /// Takes 4 bytes, which GetFloat reads back as a single int.
        /// </summary>
        public static void Set(this ISequenceSetter<byte> container, float value)
        {
            container.AddRange(value.ToBytes());
        }

        public static void Set(this ISequenceSetter<byte> container, decimal value)
        {
            // decimal.GetBits returns four ints, so this goes through the int[] overload: flag
            // 0xff, length 4, then 16 bytes, 21 bytes in all. GetDecimal reads this block back
            // through GetArrayInt.
            container.Set(decimal.GetBits(value));
        }

        public static void Set<T>(this ISequenceSetter<byte> container, T value) where T : class, IByteConvertible
        {
            // A null reference costs a single 0x00 byte and SaveData is skipped; Get<T> reads this
            // flag first.
            if (value == null)
            {
                container.Set(false);
                return;
            }
            container.Set(true);
            value.SaveData(container);

        }

        /// <summary>
        /// Uses the same flag-then-data layout as the class overload and pairs with GetStructNull.
        /// </summary>
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T? value) where T : struct, IByteConvertible
        {
            if (value == null)
            {
                container.Set(false);
                return;
            }
            container.Set(true);
            value.Value.SaveData(container);
        }

        /// <summary>
        /// Writes no flag, only the SaveData output, so it pairs only with GetStruct. Reading it
        /// with GetStructNull would take its first data byte as a flag and shift every later read.
        /// </summary>
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T value) where T : struct, IByteConvertible
        {
            value.SaveData(container);
        }

        public static void Set(this ISequenceSetter<byte> container, byte[] values)
        {
            // The method group Set resolves to the single-byte overload, so each element adds one
            // byte after the header.
            container.Set(values, Set);
        }
        public static void Set(this ISequenceSetter<byte> container, bool[] values)
        {
            container.Set(values, Set);
        }
        public static void Set(this ISequenceSetter<byte> container, char[] values)
        {
            container.Set(values, Set);
        }

        public static void Set(this ISequenceSetter<byte> container, int[] values)
        {
            container.Set(values, Set);
        }
        public static void Set(this ISequenceSetter<byte> container, long[] values)
        {
            container.Set(values, Set);
        }

        public static void Set(this ISequenceSetter<byte> container, double[] values)
        {
            container.Set(values, Set);
        }
        public static void Set(this ISequenceSetter<byte> container, float[] values)
        {
            container.Set(values, Set);
        }
        public static void Set(this ISequenceSetter<byte> container, decimal[] values)
        {
            container.Set(values, Set);
        }

        public static void Set<T>(this ISequenceSetter<byte> container, T[] values) where T : class, IByteConvertible
        {
            // Each element keeps its own null flag, so null entries inside the array survive the
            // round trip through GetArray<T>.
            container.Set(values, Set<T>);
        }
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T?[] values) where T : struct, IByteConvertible
        {
            container.Set(values, SetStruct<T>);
        }
        public static void SetStruct<T>(this ISequenceSetter<byte> container, T[] values) where T : struct, IByteConvertible
        {
            // Elements carry no flag here, matching GetArrayStruct.
            container.Set(values, SetStruct<T>);
        }
        /// <summary>
        /// Layout is a flag byte, then, for a non-null array, Length as a 4-byte int and each
        /// element through setter. Example: new int[] {7} gives ff, 01 00 00 00, 07 00 00 00, which
        /// is 9 bytes. An empty array gives 5 bytes and a null one just 00.
        /// </summary>
        public static void Set<T>(this ISequenceSetter<byte> container, T[] values, Action<ISequenceSetter<byte>, T> setter)
        {
            if (values == null)
            {
                container.Set(false);
                return;
            }
            container.Set(true);
            container.Set(values.Length);
            foreach (var v in values)
                setter(container, v);
        }

        /// <summary>
        /// Readers call GetRemoved once per byte, in the order the writers above emit them, so the
        /// sequence of Get calls must mirror the Set calls exactly.
        /// </summary>
        public static byte GetByte(this ISequenceCollection<byte> container)
        {
            return container.GetRemoved();
        }
        public static bool GetBoolean(this ISequenceCollection<byte> container)
        {
            var b = container.GetRemoved();
            return b != 0;
        }
        public static char GetChar(this ISequenceCollection<byte> container)
        {
            var a = container.GetRemoved();
            var b = container.GetRemoved();
            var ret = ExtendedInteger.ToChar(a, b);
            return ret;
        }

        public static int GetInt(this ISequenceCollection<byte> container)
        {
            var a = container.GetRemoved();
            var b = container.GetRemoved();
            var c = container.GetRemoved();
            var d = container.GetRemoved();
            var ret = ExtendedInteger.ToInt(a, b, c, d);
            return ret;
        }
        public static long GetLong(this ISequenceCollection<byte> container)
        {
            // Reads 8 bytes as two 4-byte ints, first then second, before ExtendedInteger combines
            // them.
            var a = container.GetInt();
            var b = container.GetInt();
            var ret = ExtendedInteger.ToLong(a, b);
            return ret;
        }

        public static float GetFloat(this ISequenceCollection<byte> container)
        {
            var a = container.GetInt();
            return ExtendedInteger.ToFloat(a);
        }
        public static double GetDouble(this ISequenceCollection<byte> container)
        {
            var a = container.GetInt();
            var b = container.GetInt();
            var ret = ExtendedInteger.ToDouble(a, b);
            return ret;
        }

        public static decimal GetDecimal(this ISequenceCollection<byte> container)
        {
            // Reads the flag, length and four ints that Set(decimal) writes through its int[]
            // overload.
            return ExtendedInteger.ToDecimal(container.GetArrayInt(), new decimal(0));
        }

        public static T Get<T>(this ISequenceCollection<byte> container) where T : class, IByteConvertible, new()
        {
            // The flag decides between null and a new T filled by LoadData. new() is required
            // because the instance is created before its data is read.
            var notNull = container.GetBoolean();
            if (!notNull)
                return null;
            var ret = new T();
            ret.LoadData(container);
            return ret;
        }
        public static T? GetStructNull<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            var notNull = container.GetBoolean();
            if (!notNull)
                return null;
            T ret = new T();
            ret.LoadData(container);
            return ret;
        }
        public static T GetStruct<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            // Reads no flag, so this pairs only with the plain SetStruct.
            var ret = new T();
            ret.LoadData(container);
            return ret;
        }

        private static T[] GetArray<T>(this ISequenceCollection<byte> container, Func<ISequenceCollection<byte>, T> getter)
        {
            var notNull = container.GetBoolean();
            if (!notNull)
                return null;
            // The mask keeps the low 28 bits, so the allocated size is always between 0 and
            // 268,435,455. A stored -1, for instance, becomes 268,435,455.
            var length = container.GetInt() & 268_435_455;
            var ret = new T[length];
            for (int i = 0; i < length; i++)
                ret[i] = getter(container);
            return ret;
        }
        public static byte[] GetArrayByte(this ISequenceCollection<byte> container)
        {
            var ret = container.GetArray(GetByte);
            return ret;
        }
        public static char[] GetArrayChar(this ISequenceCollection<byte> container)
        {
            var ret = container.GetArray(GetChar);
            return ret;
        }
        public static int[] GetArrayInt(this ISequenceCollection<byte> container)
        {
            var ret = container.GetArray(GetInt);
            return ret;
        }
        public static long[] GetArrayLong(this ISequenceCollection<byte> container)
        {
            var ret = container.GetArray(GetLong);
            return ret;
        }
        public static float[] GetArrayFloat(this ISequenceCollection<byte> container)
        {
            var ret = container.GetArray(GetFloat);
            return ret;
        }
        public static double[] GetArrayDouble(this ISequenceCollection<byte> container)
        {
            var ret = container.GetArray(GetDouble);
            return ret;
        }
        public static decimal[] GetArrayDecimal(this ISequenceCollection<byte> container)
        {
            var ret = container.GetArray(GetDecimal);
            return ret;
        }
        public static T[] GetArray<T>(this ISequenceCollection<byte> container) where T : class, IByteConvertible, new()
        {
            // Goes through Get<T>, so every element reads its own null flag, mirroring
            // Set<T>(T[]).
            var ret = container.GetArray(Get<T>);
            return ret;
        }
        public static T?[] GetArrayStructNull<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            var ret = container.GetArray(GetStructNull<T>);
            return ret;
        }
        public static T[] GetArrayStruct<T>(this ISequenceCollection<byte> container) where T : struct, IByteConvertible
        {
            var ret = container.GetArray(GetStruct<T>);
            return ret;
        }

        /// <summary>
        /// The bytes go from the lowest one up, the order in which the ExtendedInteger readers
        /// above take them back.
        /// </summary>
        static byte[] ToBytes(this char value) => LowFirst(BitConverter.GetBytes(value));
        static byte[] ToBytes(this int value) => LowFirst(BitConverter.GetBytes(value));
        static byte[] ToBytes(this long value) => LowFirst(BitConverter.GetBytes(value));
        static byte[] ToBytes(this double value) => LowFirst(BitConverter.GetBytes(value));
        static byte[] ToBytes(this float value) => LowFirst(BitConverter.GetBytes(value));
        /// <summary>
        /// BitConverter returns bytes in host order. Reversing them on big-endian hosts makes the
        /// output low byte first on every host; for example, int 1 always becomes 01 00 00 00.
        /// </summary>
        static byte[] LowFirst(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }
    }
}
