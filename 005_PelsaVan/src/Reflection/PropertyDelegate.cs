/*
 * Binds a property to one target and reads it by reflection on each Get. The typed Get casts the
 * value to T, while the interface Get returns it boxed.
 */
using System.Reflection;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// 対象に結び付けられたプロパティの読み取りを表します。
    /// </summary>
    /// <typeparam name="T">取得する値の型。</typeparam>
    public sealed class PropertyDelegate<T> : IProperty
    {
        private readonly PropertyInfo _info;
        private readonly object _target;

        internal PropertyDelegate(PropertyInfo info, object target)
        {
            _info = info;
            _target = target;
        }

        public PropertyInfo Info { get { return _info; } }

        public T Get() { return (T)_info.GetValue(_target, null); }

        object IProperty.Get() { return _info.GetValue(_target, null); }
    }
}
