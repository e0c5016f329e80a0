/*
 * Untyped read of a bound property, implemented by PropertyDelegate<T>.
 */
namespace PelsaVan.Reflection
{
    /// <summary>
    /// 対象に結び付けられたプロパティの値の取得を表します。
    /// </summary>
    public interface IProperty
    {
        object Get();
    }
}
