using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PelsaVan.Runtime.Serialization
{
    /// <summary>
    /// シリアル化に必要な値を保持できるクラスを表します。
    /// </summary>
    [Serializable]
    public abstract class Serializable<T> : PelsaVanCore.NonElement, ISerializable
    {
        [NonSerialized]
        private readonly T _item;
        /// <summary>
        /// 派生クラスで<see cref="info" />の値を取り出し、設定します。
        /// </summary>
        /// <param name="info">情報を指定します。</param>
        /// <param name="context">ストリーム元を指定します。</param>
        /// <returns>派生クラスにある変数。</returns>

        protected abstract T GetData(SerializationInfo info, StreamingContext context);
        /// <summary>
        /// 派生クラスで、<see cref="Item" />のデータを<see cref="info" />に追加して、格納データを書きます。
        /// </summary>
        /// <param name="info">情報を指定します。</param>
        /// <param name="context">ストリーム元を指定します。</param>
        protected abstract void SetData(SerializationInfo info, StreamingContext context);
        /// <summary>
        /// 現在の値を取得します。
        /// </summary>
        protected T Item { get { return _item; } }


        /// <summary>
        /// シリアル化するために必要なデータを出力します。
        /// </summary>
        /// <param name="info">シリアル化するデータを取り出すためのデータを指定します。</param>
        /// <param name="context">ストリーム元を指定します。</param>
        [SecurityPermission(SecurityAction.Demand,SerializationFormatter=true)]
        void ISerializable.GetObjectData(SerializationInfo info,StreamingContext context)
        {
            SetData(info, context);
        }
        /// <summary>
        /// <see cref="Serializable{T}" />型の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="info">シリアル化されたオブジェクトとして保持しているデータを指定します。</param>
        /// <param name="context">シリアル化されたデータの転送元を指定します。</param>
        protected Serializable(SerializationInfo info, StreamingContext context)
        {
            _item = GetData(info,context);
        }
        /// <summary>
        /// <see cref="Serializable{T}" />型の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="item">シリアル化するデータを指定します。</param>
        protected Serializable(T item)
        {
            _item = item;
        }
        /// <summary>
        /// 現在の<see cref="Serializable{T}" />の文字列表現を返します。
        /// </summary>
        /// <returns><see cref="Serializable{T}" />クラスの文字列表現。</returns>
        public override string ToString()
        {
            return "["+this._item.ToString()+"]";
        }
    }
}
