/*
 * Base for writers that wrap another TextWriter. The wrapped writer is fixed at construction and
 * may not be null. It is exposed both as Core for TextWriter<TWriter> and as
 * IComposite<TextWriter>.Base. The second part adds two helpers for subclasses. GetNameValue reads
 * a label from an object by reflection, and TrySwitchWrite sends a boxed value to the matching
 * typed Write overload.
 */
using System;
using System.IO;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;

namespace PelsaVan.IO
{
    [Serializable]
    public abstract partial class TextWriterComposite<TWriter>
        : TextWriter<TWriter>
        , IComposite<TextWriter>
        where TWriter : TextWriter
    {
        readonly TWriter _base;

        protected TextWriterComposite(TWriter baseWriter)
        {
            Checker.ArgumentNotNull(baseWriter, "baseWriter");

            _base = baseWriter;
        }

        protected sealed override TWriter Core
        {
            get
            {
                return _base;
            }
        }

        #region IComposite<TextWriter>
        TextWriter IComposite<TextWriter>.Base
        {
            get
            {
                return _base;
            }
        }
        #endregion
    }

    partial class TextWriterComposite<TWriter>
    {
        protected static object GetNameValue(object obj)
        {
            Checker.ArgumentNotNull(obj, "obj");

            var name_list = TypeInference.Array(
                "Name",
                "Key"
                );

            var type = obj.GetType();
            // Collects public getters of properties named Name or Key, plus public methods with
            // those names. It keeps only instance members without parameters, dropping properties
            // whose GetGetMethod gives null. It then invokes one with the longest name, so Name (4
            // letters) wins over Key (3). It returns null when none exists, and an exception
            // thrown by the member comes back wrapped by MethodInfo.Invoke.
            var value = type
                .GetProperties()
                .Where(prop => name_list.Contains(prop.Name))
                .Select(prop => prop.GetGetMethod())
                .Concat(
                    type.GetMethods()
                    .Where(method => name_list.Contains(method.Name))
                )
                .Where(method => (method != null) && !method.IsStatic && (method.GetParameters().Length == 0))
                .MaxBy(method => method.Name.Length)
                .Select(method => method.Invoke(obj, null))
                .FirstOrDefault();

            return value;
        }
        /// <summary>
        /// Matching is on the exact runtime type, so an enum or any other type returns false and
        /// leaves the caller to write the value another way, as does null. A match calls the typed
        /// overload, so a subclass overriding Write(int) and the like sees the typed value.
        /// </summary>
        protected bool TrySwitchWrite(object value)
        {
            if (value == null)
                return false;

            var vt = value.GetType();
            if (vt == typeof(int))
                Write((int)value);
            else if (vt == typeof(int?))
                Write(((int?)value).Value);
            else if (vt == typeof(long))
                Write((long)value);
            else if (vt == typeof(long?))
                Write(((long?)value).Value);
            else if (vt == typeof(float))
                Write((float)value);
            else if (vt == typeof(float?))
                Write(((float?)value).Value);
            else if (vt == typeof(double))
                Write((double)value);
            else if (vt == typeof(double?))
                Write(((double?)value).Value);
            else if (vt == typeof(bool))
                Write((bool)value);
            else if (vt == typeof(bool?))
                Write(((bool?)value).Value);
            else if (vt == typeof(decimal))
                Write((decimal)value);
            else if (vt == typeof(decimal?))
                Write(((decimal?)value).Value);
            else if (vt == typeof(char))
                Write((char)value);
            else if (vt == typeof(char?))
                Write(((char?)value).Value);
            else if (vt == typeof(string))
                Write((string)value);
            else
                return false;
            return true;
        }
    }
}
