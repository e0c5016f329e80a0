/*
 * Gives non-generic entry points for building trees and converts between trees of strings and
 * named string data vectors. CreateTrees links vectors by name, turning each element that names
 * another vector into that vector's subtree. CreateData goes the other way: it labels every
 * distinct tree and direct branch and emits one vector per input tree.
 */
using PelsaVan.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
namespace PelsaVan.Collections.Generic {
    public static class Tree {
        /// <summary>
        /// Forward to object's versions, and the attribute hides them from editor completion.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] public static bool Equals(object objA, object objB) => object.Equals(objA, objB);
        [EditorBrowsable(EditorBrowsableState.Never)] public static bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);

        public static Tree<T> Create<T>(T item) => Tree<T>.Create(item);
        /// <summary>
        /// Goes through the params overload, so both branches are null-checked.
        /// </summary>
        public static Tree<T> Create<T>(Tree<T> branchA, Tree<T> branchB) => Tree<T>.Create(branchA, branchB);
        public static Tree<T> Create<T>(IEnumerable<Tree<T>> branches) => Tree<T>.Create(branches);
        public static Tree<T> Create<T>(IEnumerable<Tree<T>> branches, T item) => Tree<T>.Create(branches, item);

        public static IEnumerable<Tree<string>> CreateTrees(IEnumerable<IDataVector<string>> data) {
            Checker.ArgumentNotNull(data, 1);

            data = data.Where();

            var dict_data = data.ZipKey(vec => vec.Name).ToDictionary();
            // Every vector name and every element starts with no tree, so any name can be looked
            // up whether or not it has a vector.
            var dict_tree = data.SelectMany(vec => vec.ConcatInFirst(vec.Name)).Distinct().ZipValue<string, Tree<string>>(_ => null).ToDictionary();
            Func<string, Tree<string>> factory = null;
            factory = name => {
                if (dict_tree[name] != null) return dict_tree[name];
                if (dict_data.ContainsKey(name) && dict_data[name].Dim > 0) {
                    // Stores a plain leaf before recursing, so a name reached again while its own
                    // children are still being built gets that leaf instead of recursing forever.
                    dict_tree[name] = Create(name);
                    return dict_tree[name] = Create(dict_data[name].Select(factory).ToArray(), name);
                }
                return dict_tree[name] = Create(name);
            };

            return data.Select(vec => factory(vec.Name));
        }
        public static IEnumerable<IDataVector<string>> CreateData(IEnumerable<Tree<string>> trees) {
            Checker.ArgumentNotNull(trees, 1);

            Func<Tree<string>, string> name = null;
            // Builds a structural key such as "a(b()c())" for a with leaf children b and c; a
            // missing or null item adds an empty string.
            name = tree => (tree.HasItem ? tree.Item ?? "" : "") + "(" + string.Concat(tree.Branches.Select(name)) + ")";
            // Only input trees and their direct branches get keys, which is all the last step
            // looks up; trees without an item map to null.
            var dict = trees.Concat(trees.SelectMany(tree => tree.Branches)).Distinct(name).ZipKey(name).SelectValues(tree => tree.HasItem ? tree.Item ?? "" : null).ToDictionary();
            var index = 1;
            foreach (var key in dict.Keys.ToArray()) {
                if (dict[key] == null) {
                    // Skips numbers already used as values: with values "1" and "x", the first
                    // tree without an item becomes "2".
                    for (; dict.Values.Contains(index.ToString()); ++index) ;
                    dict[key] = (index++).ToString();
                }
            }
            // Each vector is named by the tree's label and lists the labels of its direct
            // branches.
            return trees.Where().Select(tree => tree.Branches.Select(t => dict[name(t)]).ToArray().ToDataVector(dict[name(tree)])).ToArray();
        }
    }
}
