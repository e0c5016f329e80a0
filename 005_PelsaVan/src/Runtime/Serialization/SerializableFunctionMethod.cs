using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace PelsaVan.Runtime.Serialization
{
    /// <summary>
    /// SerializableMethodInfoに格納されているSerializableFunction
    /// </summary>
    [Serializable, KnownType(typeof(SerializableMethodInfo))]
    internal sealed class SerializableFunctionMethod<TFunc> : SerializableFunction<TFunc, SerializableMethodInfo>
        where TFunc : class
    {
        
        private SerializableFunctionMethod(SerializationInfo info,StreamingContext context) : base(info,context) { }
        public SerializableFunctionMethod(TFunc value) : base(MakeMethodInfo(value)) { }
        public static SerializableMethodInfo MakeMethodInfo(TFunc function)
        {
            var del = (Delegate)TypeInference.ReturnAs<Object>(function);
            Checker.ArgumentTrue(del.Method != null);
            Checker.ArgumentTrue(del.Method.IsPublic);
            Checker.ArgumentTrue(del.Method.IsStatic);
            var result = new SerializableMethodInfo(del.Method);
            return result;
        }
        protected sealed override TFunc GetFunction(SerializableMethodInfo data)
        {
            var result = data.Method.ToDelegate<TFunc>();
            return result;
        }
    }
}
