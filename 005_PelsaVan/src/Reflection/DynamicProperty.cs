/*
 * Pairs a property's reflection info with an instance-taking getter delegate and an optional
 * setter delegate. The constructor is internal, so only this assembly builds these.
 */
using System;
using System.Reflection;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// プロパティの読み書きを、インスタンスを引数に取るデリゲートで表します。
    /// </summary>
    /// <typeparam name="T">インスタンスの型。</typeparam>
    public sealed class DynamicProperty<T>
    {
        internal DynamicProperty(PropertyInfo info, Func<T, object> get, Action<T, object> set)
        {
            Info = info;
            Get = get;
            Set = set;
        }

        public PropertyInfo Info { get; private set; }

        /// <summary>値を取得するデリゲート。</summary>
        public Func<T, object> Get { get; private set; }

        /// <summary>値を設定するデリゲート。設定できなければ null。</summary>
        public Action<T, object> Set { get; private set; }

        /// <summary>
        /// False for read-only properties, where Set is null.
        /// </summary>
        public bool HasSetter { get { return Set != null; } }
    }
}
