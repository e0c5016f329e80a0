using System;
using System.Reflection;
using PelsaVan.Reflection;

namespace PelsaVan.Data
{
    /// <summary>
    /// One member of a class that <see cref="DataHeadSetCore.WriteClassCode(ClrCodeBuilder, Type, bool)"/> writes:
    /// the value type and the names of its property, backing field, constructor argument and
    /// exception field.
    /// </summary>
    public sealed class ClassMember
    {
        /// <summary>
        /// A name in the written source, with the type it stands for.
        /// </summary>
        public sealed class Identifier
        {
            internal Identifier(string name, Type type)
            {
                Name = name;
                Type = type;
            }

            public string Name { get; }
            public Type Type { get; }
        }

        /// <summary>
        /// A constructor argument that exists only as a name and a type.
        /// </summary>
        private sealed class CodeArgument : ParameterInfo
        {
            public CodeArgument(string name, Type type)
            {
                NameImpl = name;
                ClassImpl = type;
            }
        }

        private ClassMember(Type valueType, Identifier field, Identifier property, ParameterInfo argument, Identifier exceptionField, object initialValue)
        {
            ValueType = valueType;
            Field = field;
            Property = property;
            Argument = argument;
            ExceptionField = exceptionField;
            InitialValue = initialValue;
        }

        public Type ValueType { get; }
        public Identifier Field { get; }
        public Identifier Property { get; }
        public ParameterInfo Argument { get; }
        public Identifier ExceptionField { get; }
        public object InitialValue { get; }

        /// <summary>
        /// Makes a member named <paramref name="name"/>. A missing field takes the name
        /// <see cref="CodeBuilderCore.ToFieldName"/> gives, a missing property and argument take
        /// <paramref name="name"/>, and a missing exception field is the backing field.
        /// </summary>
        public static ClassMember Create(Type valueType, FieldInfo field, PropertyInfo property, ParameterInfo argument, string name, FieldInfo exceptionField, object initialValue)
        {
            Checker.ArgumentNotNull(valueType, 1);
            Checker.ArgumentNotNull(name, 1);

            var backing = field != null ? new Identifier(field.Name, field.FieldType) : new Identifier(CodeBuilderCore.ToFieldName(name), valueType);
            var result = new ClassMember(valueType,
                backing,
                property != null ? new Identifier(property.Name, property.PropertyType) : new Identifier(name, valueType),
                argument ?? new CodeArgument(name, valueType),
                exceptionField != null ? new Identifier(exceptionField.Name, exceptionField.FieldType) : backing,
                initialValue);
            return result;
        }

        /// <summary>
        /// Makes a member whose exception field is named <paramref name="exceptionField"/>.
        /// </summary>
        public static ClassMember Create(Type valueType, FieldInfo field, PropertyInfo property, ParameterInfo argument, string name, string exceptionField, object initialValue)
        {
            var result = Create(valueType, field, property, argument, name, (FieldInfo)null, initialValue);
            if (exceptionField == null) return result;

            return new ClassMember(result.ValueType, result.Field, result.Property, result.Argument, new Identifier(exceptionField, valueType), initialValue);
        }
    }
}
