/*
 * Describes where strip entries (status bar, tool bar, menu and context menu items) sit, using
 * attributes placed on methods or properties. StripIndex pairs a position number with an optional
 * name, and equality and hashing use only the number. Each attribute class picks its StripPlace
 * and passes the item's position, an optional named base level and a list of unnamed base indexes
 * to StripItemAttribute, which holds the data. A base index of -1 fills the base-index slots the
 * caller leaves out.
 */
using PelsaVan.ComponentModel;
using PelsaVan.Drawing;
using PelsaVan.Reflection;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    /// <summary>アプリケーションのメニューなどに割り当てるインデックスの連鎖構造を表す値を定義します。</summary>
    [Serializable]
    public struct StripIndex : IEquatable<StripIndex>
    {

        private readonly int _index;
        private readonly string _name;

        /// <summary>2 つのオブジェクト インスタンスが等しいかどうかを確認します。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        /// <summary> ２つのオブジェクトが同じオブジェクトを参照しているかどうかを確認します。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary> <see cref="Index"/> プロパティを指定して、<see cref="StripIndex"/> 構造体の新しいインスタンスを構築する。 </summary>
        /// <param name="index">番号。</param>
        public StripIndex(int index)
            : this(index, null)
        {
        }

        /// <summary> <see cref="Index"/> プロパティ、<see cref="Name"/> プロパティを指定して、<see cref="StripIndex"/> 構造体の新しいインスタンスを構築する。 </summary>
        /// <param name="index">番号。</param>
        /// <param name="name"> プログラム内での名称となる値。 null または空白のみのときは null になり、それ以外は先頭の空白が取り除かれます。</param>
        public StripIndex(int index, string name)
        {
            _index = index;
            // A null or whitespace-only name is stored as null, and any other name loses only its
            // leading whitespace, so " Open " is stored as "Open ".
            _name = string.IsNullOrWhiteSpace(name) ? null : name.TrimStart();
        }

        /// <summary>このインスタンスの新規作成時に設定された <see cref="Int32"/> の <see cref="Index"/> プロパティを取得する。</summary>
        /// <value>値。</value>
        public int Index { get { return _index; } }

        /// <summary>このインスタンスの新規作成時に設定された <see cref="String"/> の <see cref="Name"/> プロパティを取得する。</summary>
        /// <value>値。</value>
        public string Name { get { return _name; } }

        /// <summary> <see cref="Name"/> の文字数を取得する。<see cref="Name"/> が null のときは、-1 とする。 </summary>
        /// <value>値。</value>
        public int NameLength { get { return _name != null ? _name.Length : -1; } }

        public override bool Equals(object obj)
        {
            return obj is StripIndex ? Equals((StripIndex)obj) : false;
        }
        public override int GetHashCode()
        {
            // The hash uses only the index, which matches Equals and keeps dictionary lookups
            // consistent.
            return _index.GetHashCode();
        }

        public override string ToString()
        {
            // The text has the form "[3 Open]", and "[3 MemberName]" when there is no name.
            return "[" + _index + " " + (_name ?? "MemberName") + "]";
        }

        public static bool operator ==(StripIndex left, StripIndex right) { return left.Equals(right); }
        public static bool operator !=(StripIndex left, StripIndex right) { return !left.Equals(right); }

        /// <summary>
        /// Only the index is compared, so new StripIndex(2, "File") equals new StripIndex(2,
        /// "Edit").
        /// </summary>
        public bool Equals(StripIndex other) { return _index == other._index; }

    }

    /// <summary> ステータス ストリップ項目を表す注釈型です。 </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed class StatusStripItemAttribute : StripItemAttribute
    {
        ///<summary> 指定した <see cref="StripItemAttribute.Index"/> のステータス ストリップ項目を表すインスタンスを構築する。</summary>
        /// <param name="index">番号。</param>
        public StatusStripItemAttribute(int index)
            : this(index, null)
        {
        }

        ///<summary> 指定した番号のステータス ストリップ項目を表すインスタンスを構築する。</summary>
        /// <param name="index">番号。</param>
        /// <param name="name">名称。</param>
        public StatusStripItemAttribute(int index, string name)
            : base(index, StripPlace.Status, null, null) { Text = name; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed partial class ToolStripItemAttribute : StripItemAttribute
    {

        /// <summary>
        /// Routes through the named-base constructor with the last two base indexes set to -1, and
        /// then stores the item's own name in Text.
        /// </summary>
        public ToolStripItemAttribute(int placeIndex, string name, int baseIndex, string baseName)
            : this(placeIndex, baseIndex, baseName, -1, -1) { Text = name; }
        /// <summary>
        /// The three base indexes are passed as an unnamed chain of levels, with -1 in any slot
        /// that was not supplied.
        /// </summary>
        public ToolStripItemAttribute(int placeIndex, int baseIndex1 = -1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.ToolBottom, null, TypeInference.Array(new[] { baseIndex1, baseIndex2, baseIndex3 })) { }
        /// <summary>
        /// The first base level carries a name; the other two are index-only.
        /// </summary>
        public ToolStripItemAttribute(int placeIndex, int baseIndex1, string baseName1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.ToolBottom, TypeInference.Cash(new StripIndex(baseIndex1, baseName1)).Repeat(1), TypeInference.Array(new[] { baseIndex2, baseIndex3 })) { }

        /// <summary> プロパティ <see cref="StripItemAttribute.BaseStrip"/> の説明。 </summary>
        public new StripPlace BaseStrip { get { return base.BaseStrip; } set { base.BaseStrip = value; } }
        /// <summary> プロパティ <see cref="StripItemAttribute.BaseText"/> の説明。 </summary>
        public new string BaseText { get { return base.BaseText; } set { base.BaseText = value; } }

        /// <summary>
        /// Each of these two properties replaces one dimension of Size and keeps the other as it
        /// was.
        /// </summary>
        public int Width { get { return Size.Width; } set { Size = DrawingExtensions.Width(Size, value); } }
        public int Height { get { return Size.Height; } set { Size = DrawingExtensions.Height(Size, value); } }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed partial class MenuStripItemAttribute : StripItemAttribute
    {

        /// <summary>
        /// Routes through the named-base constructor with the remaining base indexes set to -1, and
        /// then assigns the item's name to Text.
        /// </summary>
        public MenuStripItemAttribute(int placeIndex, string name, int baseIndex, string baseName)
            : this(placeIndex, baseIndex, baseName, -1, -1) { Text = name; }
        /// <summary>
        /// The menu places are given as up to three unnamed base indexes, with -1 in each slot left
        /// empty.
        /// </summary>
        public MenuStripItemAttribute(int placeIndex, int baseIndex1 = -1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.Menu, null, TypeInference.Array(new[] { baseIndex1, baseIndex2, baseIndex3 })) { }
        /// <summary>
        /// The first base level carries a name; the other two are index-only.
        /// </summary>
        public MenuStripItemAttribute(int placeIndex, int baseIndex1, string baseName1, int baseIndex2 = -1, int baseIndex3 = -1)
            : base(placeIndex, StripPlace.Menu, TypeInference.Cash(new StripIndex(baseIndex1, baseName1)).Repeat(1), TypeInference.Array(new[] { baseIndex2, baseIndex3 })) { }

        /// <summary> プロパティ <see cref="StripItemAttribute.Shortcut"/> の説明。 </summary>
        public new Keys Shortcut { get { return base.Shortcut; } set { base.Shortcut = value; } }
    }

    /// <summary>
    /// Marks a member as an entry in a context menu. The contextIndex picks which context strip the
    /// entry goes into, and placeIndex gives its position there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed class ContextStripItemAttribute : StripItemAttribute
    {

        /// <summary>
        /// With no base level, the entry is placed directly under the context strip named by
        /// contextIndex.
        /// </summary>
        public ContextStripItemAttribute(int placeIndex, int contextIndex)
            : base(placeIndex, StripPlace.Context, null, TypeInference.Cash(contextIndex).Repeat(1)) { }
        /// <summary>
        /// Routes to the four-argument constructor with a null base name, which StripIndex keeps as
        /// null.
        /// </summary>
        public ContextStripItemAttribute(int placeIndex, int baseIndex, int contextIndex)
            : this(placeIndex, baseIndex, null, contextIndex) { }
        /// <summary>
        /// The base level is passed as a named StripIndex, and the context index travels separately
        /// in the index list.
        /// </summary>
        public ContextStripItemAttribute(int placeIndex, int baseIndex, string baseName, int contextIndex)
            : base(placeIndex, StripPlace.Context, TypeInference.Cash(new StripIndex(baseIndex, baseName)).Repeat(1), TypeInference.Cash(contextIndex).Repeat(1)) { }
    }
}
