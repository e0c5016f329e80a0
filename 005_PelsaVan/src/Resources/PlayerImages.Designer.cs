using System;
using System.ComponentModel;

namespace PelsaVan.Resources
{
    /// <summary>
    ///   强类型资源类，用于查找本地化字符串等。
    /// </summary>
    public static class PlayerImages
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
        ///   查找类似 back 的 System.Drawing.Image 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Image Back
        {
            get
            {
                return ((System.Drawing.Image)(MYResource.GetObject("PlayerBack.Image")));
            }
        }

        /// <summary>
        ///   查找类似 fastforward 的 System.Drawing.Image 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Image FastForward
        {
            get
            {
                return ((System.Drawing.Image)(MYResource.GetObject("PlayerFastForward.Image")));
            }
        }

        /// <summary>
        ///   查找类似 fastreverse 的 System.Drawing.Image 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Image FastReverse
        {
            get
            {
                return ((System.Drawing.Image)(MYResource.GetObject("PlayerFastReverse.Image")));
            }
        }

        /// <summary>
        ///   查找类似 next 的 System.Drawing.Image 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Image Next
        {
            get
            {
                return ((System.Drawing.Image)(MYResource.GetObject("PlayerNext.Image")));
            }
        }

        /// <summary>
        ///   查找类似 pause 的 System.Drawing.Image 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Image Pause
        {
            get
            {
                return ((System.Drawing.Image)(MYResource.GetObject("PlayerPause.Image")));
            }
        }

        /// <summary>
        ///   查找类似 play 的 System.Drawing.Image 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Image Play
        {
            get
            {
                return ((System.Drawing.Image)(MYResource.GetObject("PlayerPlay.Image")));
            }
        }

        /// <summary>
        ///   查找类似 stop 的 System.Drawing.Image 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Image Stop
        {
            get
            {
                return ((System.Drawing.Image)(MYResource.GetObject("PlayerStop.Image")));
            }
        }
    }
}
