/*
 * Reflection helpers for type relations, instance creation and runtime type building. Inherits
 * underlies IsDownCastableTo and the derived-type search in CreateInstance, which orders
 * candidates by InheritanceLevel. DefineConstructor finishes a TypeBuilder from
 * ModuleInfo.DefineType, and IsUnknown spots such types through the configuration ModuleInfo
 * stamps on its assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// 型とメンバーの情報に関する拡張メソッドを提供します。
    /// </summary>
    public static class Extensions
    {
        /// <summary>型名から型を探すときに調べるアセンブリの範囲。</summary>
        public static CompilerOptions StaticInitializatonSource { get { return CompilerOptions.ReferenceLoadedAssemblies | CompilerOptions.ReferenceThisLibrary; } }

        /// <summary>ジェネリック型の型引数を入れ替えた型を返します。</summary>
        /// <param name="generic">構築済み、またはオープンなジェネリック型。入れ子の型は宣言型の型引数から数えます。</param>
        /// <param name="typeArguments">新しい型引数。</param>
        public static Type ChangeGenerics(this Type generic, params Type[] typeArguments)
        {
            Checker.ArgumentNotNull(generic);
            Checker.ArgumentTrue(generic.IsGenericType);
            // Taking the definition first lets both closed and open types work: List<int> with
            // string gives List<string>. MakeGenericType throws if the argument count differs.
            var definition = generic.IsGenericTypeDefinition ? generic : generic.GetGenericTypeDefinition();
            return definition.MakeGenericType(typeArguments);
        }

        /// <summary>ジェネリック型のメソッドを、型引数を入れ替えた宣言型の同じメソッドにします。</summary>
        public static MethodInfo ChangeDeclaringGenerics(this MethodInfo method, params Type[] typeArguments)
        {
            Checker.ArgumentNotNull(method);
            // Resolving the same method handle against the newly constructed declaring type yields
            // its counterpart there, e.g. List<int>.Add becomes List<string>.Add.
            return (MethodInfo)MethodBase.GetMethodFromHandle(method.MethodHandle, method.DeclaringType.ChangeGenerics(typeArguments).TypeHandle);
        }

        /// <summary>型が指定の型に代入できるかどうかを返します。</summary>
        /// <param name="type">調べる型。</param>
        /// <param name="baseType">基底の型、インターフェース、または開いたジェネリック型。</param>
        public static bool Inherits(this Type type, Type baseType)
        {
            Checker.ArgumentNotNull(type);
            Checker.ArgumentNotNull(baseType);
            if (baseType.IsAssignableFrom(type)) return true;
            if (!baseType.IsGenericTypeDefinition) return false;
            // For an open definition, any base or interface constructed from it counts: List<int>
            // inherits IEnumerable<> through IEnumerable<int>, and inherits List<> through itself.
            return type.GetInheritTypes(t => t.IsGenericType && t.GetGenericTypeDefinition() == baseType).Any();
        }

        /// <summary>型自身、その基底の型およびインターフェースを、近い順に返します。</summary>
        /// <param name="type">型。</param>
        /// <param name="filter">返す型の条件。null ならすべて。</param>
        public static IEnumerable<Type> GetInheritTypes(this Type type, Func<Type, bool> filter = null)
        {
            Checker.ArgumentNotNull(type);
            var types = new List<Type>();
            // The type itself comes first, then each base class up to object. An interface has no
            // BaseType, so only the interface itself is added here.
            for (var t = type; t != null; t = t.BaseType) types.Add(t);
            types.AddRange(type.GetInterfaces());
            return filter == null ? types : types.Where(filter);
        }

        /// <summary>型が外部から参照できる (公開で、入れ子なら宣言型も公開) かどうかを返します。</summary>
        public static bool IsPublicAccessLevel(this Type type)
        {
            Checker.ArgumentNotNull(type);
            for (var t = type; t != null; t = t.DeclaringType)
            {
                if (!(t.IsPublic || t.IsNestedPublic)) return false;
            }
            // Type arguments are checked recursively, so List<X> over a non-public X is false,
            // while open generic parameters pass.
            return !type.IsGenericType || type.GetGenericArguments().All(arg => arg.IsGenericParameter || arg.IsPublicAccessLevel());
        }

        /// <summary>型の値が指定の型へ、キャストで (<paramref name="convertable"/> なら暗黙の数値変換でも) 移せるかどうかを返します。</summary>
        public static bool IsDownCastableTo(this Type type, Type target, bool convertable = false)
        {
            Checker.ArgumentNotNull(type);
            Checker.ArgumentNotNull(target);
            if (type.Inherits(target)) return true;
            if (!convertable) return false;
            // Nullable wrappers are looked through, so int? to long? compares Int32 with Int64.
            var from = Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type);
            var to = Type.GetTypeCode(Nullable.GetUnderlyingType(target) ?? target);
            // Only the numeric TypeCode range Char through Decimal is converted; enums and
            // everything else need a real inheritance relation.
            if (type.IsEnum || target.IsEnum || from < TypeCode.Char || to < TypeCode.Char || from > TypeCode.Decimal || to > TypeCode.Decimal) return false;
            // A char widens to UInt16 and every larger numeric code: ushort, int, uint, long,
            // ulong, float, double and decimal.
            if (from == TypeCode.Char) return to >= TypeCode.UInt16 && to != TypeCode.Int16;
            if (to == TypeCode.Char) return false;
            if (to == TypeCode.Single || to == TypeCode.Double) return true;
            if (to == TypeCode.Decimal) return from != TypeCode.Single && from != TypeCode.Double;
            if (from == TypeCode.Single || from == TypeCode.Double || from == TypeCode.Decimal) return false;
            // Counting from SByte, the integer codes run SByte, Byte, Int16, UInt16, Int32,
            // UInt32, Int64, UInt64. An even offset means signed, and half the offset is the size
            // rank, from 0 to 3.
            var fromSigned = ((int)from - (int)TypeCode.SByte) % 2 == 0;
            var toSigned = ((int)to - (int)TypeCode.SByte) % 2 == 0;
            var fromSize = ((int)from - (int)TypeCode.SByte) / 2;
            var toSize = ((int)to - (int)TypeCode.SByte) / 2;
            // Same signedness needs an equal or larger rank, and unsigned to signed needs a
            // strictly larger one. Byte (rank 0) to Int16 (rank 1) is true, UInt32 to Int32 (both
            // rank 2) is false, and signed to unsigned is always false.
            return fromSigned == toSigned ? fromSize <= toSize : !fromSigned && fromSize < toSize;
        }

        /// <summary>継承の深さを返します。object は 0、インターフェースは実装するインターフェースの数です。</summary>
        public static double InheritanceLevel(this Type type)
        {
            Checker.ArgumentNotNull(type);
            if (type.IsInterface) return type.GetInterfaces().Length;
            var level = 0;
            // Counts base classes: object gives 0, a class deriving from object gives 1, and a
            // struct gives 2 through ValueType.
            for (var t = type.BaseType; t != null; t = t.BaseType) level++;
            return level;
        }

        /// <summary>型のインスタンスを既定値のある引数のコンストラクターで作成します。</summary>
        /// <param name="type">型。抽象型やインターフェースなら、読み込み済みアセンブリから派生型を探します。</param>
        /// <param name="priority">複数の候補があるとき、値の大きい型を選ぶ順位。null なら継承の浅い型。</param>
        public static object CreateInstance(this Type type, Func<Type, double> priority = null)
        {
            Checker.ArgumentNotNull(type);
            if (type.IsValueType) return Activator.CreateInstance(type);
            // Abstract types and interfaces draw concrete, non-open derived types from this
            // library and the loaded non-dynamic assemblies. Assemblies that fail to load some
            // types still contribute the types that did load. A concrete type is its own only
            // candidate.
            var candidates = type.IsAbstract || type.IsInterface
                ? ModuleInfoExtensions.GetAssemblies(StaticInitializatonSource)
                    .SelectMany(asm => { try { return asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && t.Inherits(type))
                : new[] { type };
            // OrderBy is stable, so equally deep types keep the order they were found in. With a
            // priority, the highest value is tried first.
            var ordered = priority == null ? candidates.OrderBy(t => t.InheritanceLevel()) : candidates.OrderByDescending(priority);
            foreach (var candidate in ordered)
            {
                // Only public constructors whose parameters all have defaults qualify, fewest
                // parameters first. A parameterless constructor matches trivially.
                var ctor = candidate.GetConstructors().Where(c => c.GetParameters().All(p => p.HasDefault())).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                if (ctor != null) return ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray());
            }
            // Reached when no candidate has such a constructor, including an abstract type with no
            // concrete derived type.
            throw new MissingMethodException(type.ToTypeString(), ".ctor");
        }

        /// <summary>引数が既定値を持つかどうかを返します。</summary>
        public static bool HasDefault(this ParameterInfo parameter)
        {
            Checker.ArgumentNotNull(parameter);
            return parameter.IsOptional || parameter.HasDefaultValue;
        }

        /// <summary>プロパティが静的かどうかを返します。</summary>
        public static bool IsStatic(this PropertyInfo property)
        {
            Checker.ArgumentNotNull(property);
            // Non-public accessors count, and a write-only property is judged by its setter.
            var accessor = property.GetGetMethod(true) ?? property.GetSetMethod(true);
            return accessor != null && accessor.IsStatic;
        }

        /// <summary>アセンブリの構成 (<see cref="AssemblyConfigurationAttribute"/>) を返します。</summary>
        public static string GetProductConfiguration(this Assembly assembly)
        {
            Checker.ArgumentNotNull(assembly);
            var attribute = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyConfigurationAttribute));
            return attribute == null ? null : attribute.Configuration;
        }

        /// <summary>動的に定義中の型にコンストラクターを定義し、型の定義を完了します。</summary>
        /// <param name="type"><see cref="ModuleInfo.DefineType"/> で作成した型。</param>
        /// <param name="attributes">コンストラクターの属性。</param>
        /// <param name="parameters">引数。型と名前を写します。</param>
        /// <returns>完成した型のコンストラクター。</returns>
        public static ConstructorInfo DefineConstructor(this Type type, MethodAttributes attributes, params ParameterInfo[] parameters)
        {
            Checker.ArgumentNotNull(type);
            var builder = type as TypeBuilder;
            // Only a TypeBuilder, as made by ModuleInfo.DefineType, can be completed here.
            Checker.ArgumentTrue(builder != null);
            var types = parameters.Select(p => p.ParameterType).ToArray();
            var ctor = builder.DefineConstructor(attributes, CallingConventions.Standard, types);
            for (var i = 0; i < parameters.Length; i++)
            {
                ctor.DefineParameter(i + 1, ParameterAttributes.None, parameters[i].Name);
            }
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var parent = builder.BaseType ?? typeof(object);
            // When the parent is a generic closed over the builder itself, as DefineType makes
            // from a one-parameter definition, its constructor cannot be queried directly. The
            // definition's constructor is mapped through TypeBuilder.GetConstructor instead.
            // Either way the parent needs a parameterless instance constructor.
            var baseCtor = parent.IsGenericType && parent.GetGenericArguments().Contains(builder)
                ? TypeBuilder.GetConstructor(parent, parent.GetGenericTypeDefinition().GetConstructor(flags, null, Type.EmptyTypes, null))
                : parent.GetConstructor(flags, null, Type.EmptyTypes, null);
            var il = ctor.GetILGenerator();
            // The body only calls the base constructor with this and returns; the declared
            // parameters are named but unused.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, baseCtor);
            il.Emit(OpCodes.Ret);
            // CreateType completes the type, so no member can be added to the builder afterwards.
            // The finished type's matching constructor is returned.
            return builder.CreateType().GetConstructor(flags, null, types, null);
        }

        /// <summary>型が <see cref="ModuleInfo"/> の動的アセンブリなど、一時的なアセンブリで定義されたかどうかを返します。</summary>
        public static bool IsUnknown(this Type type)
        {
            Checker.ArgumentNotNull(type);
            // Compares against the constant ModuleInfo stamps on its dynamic assembly. Assemblies
            // without the attribute give null and so never match.
            return type.Assembly.GetProductConfiguration() == ModuleInfo.TemporaryAssemblyConfiguration;
        }
    }
}
