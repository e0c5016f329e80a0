using System.ComponentModel;

namespace PelsaVan.Resources
{
    /// <summary>
    ///   强类型资源类，用于查找本地化字符串等。
    /// </summary>
    public static class Logo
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

        /// <summary>
        ///   查找类似 (图标) 的 System.Drawing.Icon 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Icon Icon
        {
            get
            {
                return ((System.Drawing.Icon)(MYResource.GetObject("PelsaVanLogo.Icon")));
            }
        }

        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap Image
        {
            get
            {
                return ((System.Drawing.Bitmap)(MYResource.GetObject("PelsaVanLogo.Image")));
            }
        }
    }
}
