/*
 * Defines a generic tree of fixed shape whose nodes may carry an item, child branches, or both.
 * Nodes are built only through the internal Create overloads. Each overload picks the Leaf,
 * Branching or BranchingLeaf subclass and then points each child's Parent at the new node, so
 * children must exist before their parent. Items, LeafItems and AllBranches walk the structure
 * recursively each time they are enumerated. DivideTo cuts a tree into about the requested number
 * of subtrees by repeatedly splitting the largest one, and Pattern is the base for nodes that
 * match against other trees.
 */
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace PelsaVan.Collections.Generic {
    public abstract class Tree<T> : NonElement, IComposite<T> {
        /// <summary>
        /// Strictness levels a Pattern reports through Option; nothing in this class interprets
        /// them.
        /// </summary>
        public enum MatchingOption
        {
            /// <summary>
            /// 要素の数から属性まで完全に一致する必要がある
            /// </summary>
            Equals,
            /// <summary>
            /// 要素の並びが同じである事を求める
            /// </summary>
            OrderExists,
            /// <summary>
            /// そこに"存在"する事のみを求める
            /// </summary>
            Exists,
        }

        /// <summary>要素を持たない葉を設計/生成する爲に多用するので予め作っておく</summary>
        static readonly ReadOnlyCollection<Tree<T>> __no_branches = new ReadOnlyCollection<Tree<T>>(new Tree<T>[0]);

        /// <summary>包含しているデータ（構造）そのもの</summary>
        abstract public ReadOnlyCollection<Tree<T>> Branches { get; }
        /// <summary>要素を持つか否かは<see langword="null"/>か否かでは判定出来ない</summary>
        abstract public bool HasItem { get; }
        /// <summary>要素</summary>
        abstract public T Item { get; }
        /// <summary>
        /// Written only by SetParent on the node that adopts this tree, so a root keeps null and a
        /// tree passed to two Create calls points at the later parent.
        /// </summary>
        private Tree<T> _parent;
        public Tree<T> Parent { get { return _parent; } }
        /// <summary>
        /// Starts as NaN to mean unset; nothing in this class reads or changes it afterwards.
        /// </summary>
        public double Width { get; set; }
        /// <summary>
        /// Every node of the subtree, this node included, so its count is the subtree's node total,
        /// e.g. 3 for a root with two leaves.
        /// </summary>
        public IEnumerable<Tree<T>> AllBranches { get { return Branches.SelectMany(sub => sub.AllBranches).ConcatInFirst(this); } }
        /// <summary>
        /// Gathers this node's item when HasItem is true, together with the items of all
        /// descendants; an item equal to default still counts when HasItem is true.
        /// </summary>
        public IEnumerable<T> Items { get {
            if (Branches.Count > 0) {
                var items = Branches.SelectMany(b => b.Items);
                if (HasItem) items = items.ConcatInFirst(Item);
                return items;
            }
            else return Item.Cash().Repeat(HasItem ? 1 : 0);
        } }
        /// <summary>
        /// Unlike Items, it leaves out the item of any node that has branches, so a BranchingLeaf
        /// contributes only what lies below it.
        /// </summary>
        public IEnumerable<T> LeafItems { get {
            if (Branches.Count > 0) {
                var items = Branches.SelectMany(b => b.LeafItems);
                return items;
            }
            else return Item.Cash().Repeat(HasItem ? 1 : 0);
        } }

        /// <summary>
        /// Exposes Item as the composite's base value.
        /// </summary>
        T IComposite<T>.Base { get { return Item; } }

        /// <summary>
        /// Being private, only types nested in Tree&lt;T&gt; can call it, so every tree is a Leaf,
        /// Branching, BranchingLeaf or a class derived from Pattern.
        /// </summary>
        private Tree() { Width = double.NaN; }
        /// <summary>
        /// Shows only the item, so a Branching node with a reference item type prints "null" and
        /// its children never appear.
        /// </summary>
        public sealed override string ToString() { var item = (Item == null ? "null" : Item.ToString()); return item; }

        /// <summary>
        /// A leaf needs no parent wiring because it has no branches.
        /// </summary>
        internal static Tree<T> Create(T item) { return new Leaf(item); }
        /// <summary>
        /// Each element is null-checked by the Branching array constructor before SetParent walks
        /// the branches.
        /// </summary>
        internal static Tree<T> Create(params Tree<T>[] branches) {
            Checker.ArgumentNotNull(branches, 1);
            return new Branching(branches).SetParent();
        }
        internal static Tree<T> Create(IEnumerable<Tree<T>> branches) {
            Checker.ArgumentNotNull(branches, 1);
            return new Branching(branches).SetParent();
        }
        internal static Tree<T> Create(IEnumerable<Tree<T>> branches, T item) {
            Checker.ArgumentNotNull(branches, 1);
            return new BranchingLeaf(item, branches).SetParent();
        }
        /// <summary>
        /// Changes the children in place, so it must run after Branches is filled; returning this
        /// lets Create chain it.
        /// </summary>
        private Tree<T> SetParent() {
            foreach (var branch in Branches) branch._parent = this;
            return this;
        }

        sealed class Leaf : Tree<T> {
            private readonly T _item;

            internal Leaf(T item) { _item = item; }
            public sealed override bool HasItem { get { return true; } }
            public sealed override T Item { get { return _item; } }
            public sealed override ReadOnlyCollection<Tree<T>> Branches { get { return Tree<T>.__no_branches; } }
        }
        sealed class Branching : Tree<T> {
            private readonly ReadOnlyCollection<Tree<T>> _branches;

            internal Branching(IEnumerable<Tree<T>> branches) { _branches = branches.Where().ToArray().ToReadOnlyCollection(); }
            internal Branching(Tree<T>[] branches) {
                // Rejects a null child before any child is stored.
                foreach (var branch in branches) Checker.ArgumentNotNull(branch, 3);
                _branches = branches.ToReadOnlyCollection();
            }
            public sealed override bool HasItem { get { return false; } }
            public sealed override T Item { get { return default; } }
            public sealed override ReadOnlyCollection<Tree<T>> Branches { get { return _branches; } }
        }
        sealed class BranchingLeaf : Tree<T> {
            private readonly T _item;
            private readonly ReadOnlyCollection<Tree<T>> _branches;

            internal BranchingLeaf(T item, IEnumerable<Tree<T>> branches) { _item = item; _branches = branches.Where().ToArray().ToReadOnlyCollection(); }
            public sealed override bool HasItem { get { return true; } }
            public sealed override T Item { get { return _item; } }
            public sealed override ReadOnlyCollection<Tree<T>> Branches { get { return _branches; } }
        }
        /// <summary>
        /// A pattern node always reports HasItem true; SubPatterns and Branches wrap the same
        /// array, typed as Pattern and as Tree&lt;T&gt;.
        /// </summary>
        public abstract class Pattern : Tree<T>, IMatchingPattern<Tree<T>> {
            abstract public MatchingOption Option { get; }
            public override sealed bool HasItem { get { return true; } }
            public override sealed T Item { get { return _item; } }
            public override sealed ReadOnlyCollection<Tree<T>> Branches { get { return _branches; } }

            private readonly T _item;
            private readonly ReadOnlyCollection<Tree<T>> _branches;

            public ReadOnlyCollection<Pattern> SubPatterns { get { return _sub_patterns; } }
            private readonly ReadOnlyCollection<Pattern> _sub_patterns;
            private static readonly ReadOnlyCollection<Pattern> __no_sub_patterns = new Pattern[0].ToReadOnlyCollection();

            protected Pattern(IEnumerable<Pattern> branches, bool hasItem = default, T item = default) {
                // The item is kept only when hasItem is true; otherwise default is stored.
                _item = hasItem ? item : default;
                var __sub_patterns = branches.Where().ToArray();
                if (branches == null) { _branches = Tree<T>.__no_branches; _sub_patterns = __no_sub_patterns; }
                else { _branches = new ReadOnlyCollection<Tree<T>>(__sub_patterns); _sub_patterns = new ReadOnlyCollection<Pattern>(__sub_patterns); }
            }
            /// <summary>
            /// Reset and SetStateMatched do nothing unless overridden, so subclasses without
            /// matching state can leave them alone.
            /// </summary>
            virtual public void Reset() { }
            abstract public PatternMatchingResult Check(int patternInnerIndex, int patternIndex, int itemIndex, Tree<T> item);
            virtual public void SetStateMatched(bool matched, int patternInnerIndex) { }
        }
        /// <summary>
        /// Starts from the single entry this with size(this). While there are fewer than count
        /// pieces, it replaces the largest piece that has branches with all of its branches, and it
        /// stops early when nothing can split or that size is 0. Because all branches are added at
        /// once, the result can exceed count: a root with three leaves and count 2 yields the three
        /// leaves.
        /// </summary>
        public Tree<T>[] DivideTo(int count, Func<Tree<T>, double> size = null) {
            // The default size is the subtree's node count, so larger subtrees split first.
            size = size ?? (tree => tree.AllBranches.Count());
            var set = this.Cash().Repeat(1).ZipValue(size).ToDictionary();
            while (set.Count < count) {
                var splittable = set.Where(p => p.Key.Branches.Count > 0);
                if (!splittable.Any()) break;
                var pair = splittable.MaxBy(p => p.Value).First();
                if (pair.Value == 0) break;
                set.Remove(pair.Key);
                foreach (var sub in pair.Key.Branches) set.Add(sub, size(sub));
            }
            return set.Keys.ToArray();
        }
    }
}
