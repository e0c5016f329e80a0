using System;
using System.ComponentModel;

namespace PelsaVan.Resources
{
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    internal static class MYResource
    {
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
        internal static object GetObject(string name)
        {
            var ret = __resources.GetObject(name);
            return ret;
        }

		private static readonly global::System.ComponentModel.ComponentResourceManager __resources = new System.ComponentModel.ComponentResourceManager(typeof(Resources.MYResource));
	}
}
