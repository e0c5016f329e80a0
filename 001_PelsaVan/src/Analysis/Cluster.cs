/*
 * Builds and orders a binary hierarchy of clusters for agglomerative clustering. CreateElement
 * makes leaves that each hold one element and the comparer. Combine joins two existing clusters
 * under a new parent that records the merge distance. Each cluster wraps its own Tree node, and
 * the properties for children, leaves and parent all read that node. Clusters sort by merge
 * distance first, and then by their leaf elements under the shared comparer.
 */
namespace PelsaVan.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PelsaVan.Collections.Generic;
    using PelsaVan.ComponentModel.PelsaVanCore;

    /// <summary>
    /// クラスター分析に使用する階層化クラスターを表します。
    /// </summary>
    /// <typeparam name="T">クラスターの要素型。</typeparam>
    public class Cluster<T> : ElementValue<Cluster<T>>, IComparable<Cluster<T>>
    {
        /// <summary>
        /// Orders leaf elements both when children are placed and in CompareTo. A merged cluster
        /// takes it from its first child after ordering, so the other child's comparer is not used.
        /// </summary>
        private readonly IComparer<T> _comparer;
        private readonly T _element;
        private readonly Tree<Cluster<T>> _tree;
        /// <summary>
        /// Merge distance given to Combine. Leaves keep 0, so CompareTo puts them before any merged
        /// cluster with a positive distance.
        /// </summary>
        private readonly double _size;

        private Cluster(Cluster<T> a, Cluster<T> b, double size, T item)
        {
            Checker.ArgumentNotNull(a, 1, null);
            Checker.ArgumentNotNull(b, 1, null);

            // Puts the child whose first leaf element is smaller first, so joining the same pair
            // in either order gives the same branch order. With integer elements, joining a
            // cluster whose first leaf is 5 to one whose first leaf is 2 swaps them, and the 2
            // side becomes branch 0.
            if (a._comparer.Compare(a.BaseElements.First(), b.BaseElements.First()) > 0)
            {
                TypeInference.Swap(ref a, ref b);
            }

            // The new node holds both child subtrees, so each child's Parent now resolves to this
            // cluster.
            this._tree = Tree.Create(TypeInference.Array(a._tree, b._tree), this);
            this._size = size;
            this._element = item;
            this._comparer = a._comparer;
            this.UserData = null;
        }

        private Cluster(T item, IComparer<T> comparer)
        {
            Checker.ArgumentNotNull(comparer, 1, null);
            this._tree = Tree.Create(this);
            this._size = 0;
            this._element = item;
            this._comparer = comparer;
        }

        public object UserData
        {
            get;
            set;
        }

        /// <summary>
        /// サブクラスターを取得します。
        /// </summary>
        /// <param name="index">サブクラスターのインデックス。</param>
        /// <returns>サブクラスター。</returns>
        public Cluster<T> this[int index]
        {
            get
            {
                // Index 0 is the child with the smaller first leaf element, as ordered in the
                // merging constructor.
                Cluster<T> result = this._tree.Branches[index].Item;
                return result;
            }
        }

        /// <summary>
        /// 子クラスターを反復処理する列挙子を返します。
        /// </summary>
        public IEnumerable<Cluster<T>> SubClusters
        {
            get
            {
                return from c in this._tree.Branches select c.Item;
            }
        }

        /// <summary>
        /// サブクラスターの数を取得します。
        /// </summary>
        public int SubClustersCount
        {
            get
            {
                return this._tree.Branches.Count;
            }
        }

        /// <summary>
        /// 要素を取得します。
        /// </summary>
        public T Element
        {
            get
            {
                return this._element;
            }
        }

        public bool IsEnd
        {
            get
            {
                // True for clusters made by CreateElement, which have no branches.
                return this._tree.Branches.Count == 0;
            }
        }

        /// <summary>
        /// 末端のクラスターを反復処理する列挙子を返します。
        /// </summary>
        public IEnumerable<Cluster<T>> BaseClusters
        {
            get
            {
                IEnumerable<Cluster<T>> result = this._tree.LeafItems;
                return result;
            }
        }

        /// <summary>
        /// 要素を反復処理する列挙子を返します。
        /// </summary>
        public IEnumerable<T> BaseElements
        {
            get
            {
                // Read lazily through the tree each time the sequence is enumerated.
                IEnumerable<T> result = from c in this._tree.LeafItems select c.Element;
                return result;
            }
        }

        /// <summary>
        /// クラスター間の距離を取得します。
        /// </summary>
        public double Size
        {
            get
            {
                return this._size;
            }
        }

        /// <summary>
        /// 親のクラスターを取得します。
        /// </summary>
        public Cluster<T> Parent
        {
            get
            {
                Tree<Cluster<T>> res = this._tree.Parent;
                // A cluster that has not been merged into a parent has no parent node, so null is
                // returned.
                if (res == null)
                {
                    return null;
                }
                Cluster<T> result = res.Item;
                return result;
            }
        }

        /// <summary>
        /// このインスタンスの値を other と比較し、このインスタンスがその値より小さいか、等しいか、大きいかに基づいて、符号付きの数値を返します。
        /// </summary>
        /// <returns>
        /// 型 Int32 の値。より小さい = 負の数値, 上部等しい = 0, より大きい = 正の数値
        /// </returns>
        /// <param name="other"></param>
        public int CompareTo(Cluster<T> other)
        {
            // A non-null cluster sorts before null.
            if ((object)other == null)
            {
                return -1;
            }
            int x;
            double value = this._size;
            // The smaller merge distance comes first. Only equal distances reach the tie-breaks
            // below.
            x = value.CompareTo(other._size);
            if (x != 0)
            {
                return x;
            }
            if (this.Equals(other))
            {
                return 0;
            }
            // Pairs the leaf elements of both clusters position by position with the shared
            // comparer and returns the first nonzero result. When no pair differs, FirstOrDefault
            // gives 0.
            int result = this.BaseElements.Concat(TypeInference.Cash(default(T)).Repeat(-1)).Zip(other.BaseElements, this._comparer.Compare).Where(delegate(int i) { return i != 0; }).FirstOrDefault();
            return result;
        }

        public sealed override bool Equals(Cluster<T> other)
        {
            if ((object)other == null)
            {
                return false;
            }
            // Equality and hash both go to the tree nodes, which keeps them consistent with each
            // other and with the shortcut in CompareTo.
            return this._tree.Equals(other._tree);
        }

        public sealed override int GetHashCode()
        {
            return this._tree.GetHashCode();
        }

        public sealed override string ToString()
        {
            // A null element prints as an empty string.
            if (this._element != null)
            {
                T t = this._element;
                return t.ToString();
            }
            return "";
        }

        internal Cluster<T> Combine(Cluster<T> b, double size, T item)
        {
            Cluster<T> result = new Cluster<T>(this, b, size, item);
            return result;
        }

        internal static Cluster<T> CreateElement(T element, IComparer<T> comparer)
        {
            Cluster<T> result = new Cluster<T>(element, comparer);
            return result;
        }
    }
}
