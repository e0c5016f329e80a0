using System;
using System.Linq.Expressions;
using PelsaVan.Linq.Expressions;
using System.Runtime.Serialization;
using PelsaVan.Reflection;

namespace PelsaVan.Runtime.Serialization
{
    /// <summary>
    /// ExpressionTreeに文章から変換できるSerializableFunctionを表します。
    /// </summary>
    [Serializable]
    internal sealed class SerializableFunctionExpression<TFunc> : SerializableFunction<TFunc, String>
        where TFunc : class
    {
        private static readonly CSharpFunctionCompiler<TFunc> __compiler = new CSharpFunctionCompiler<TFunc>(
            null, CompilerOptions.CSharpOptimizationWithException, "MethodClass", "MethodFunction");
        private SerializableFunctionExpression(SerializationInfo info,StreamingContext context):base(info,context) { }
        public SerializableFunctionExpression(String code) : base(code) { }
        public SerializableFunctionExpression(Expression<TFunc> value) : this(value.ToPublicAccessMembers(null).ToFormulationText(ExpressionFormats.CSharpExecution) + ";") { }
        protected sealed override TFunc GetFunction(String data)
        {
            return __compiler.CompiledValue(data, true);
        }
    }
}
