/*
 * Performs agglomerative hierarchical clustering over items that are themselves vectors of
 * doubles. The first overload builds a cluster-to-cluster distance from the chosen aggregation,
 * cyclic weights and optional per-dimension scaling, then hands it to the generic overload. That
 * overload starts from one singleton cluster per item, scores every pair, and repeatedly merges
 * the smallest pair, then re-pairs the new cluster with the rest until no pair remains. Each merge
 * is pushed on a stack, so the final merge is on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace PelsaVan.Analysis {
	public static class ClusterAnalysis {
		public enum Aggregation {
			First,
			CenterOfGravity,
			GroupAverate,
			FurthestNeighbor,
			NearestNeighbor,
			Ward,
		}

		/// <summary>
		/// Hides the inherited static members from editor completion; both only forward to object.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB) {
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB) {
			return object.ReferenceEquals(objA, objB);
		}

		/// <summary>
		/// クラスタリングを行います．
		/// </summary>
		/// <typeparam name="T">an item has vector.</typeparam>
		/// <param name="items">target items.</param>
		/// <returns>クラスタリング木．</returns>
		public static Stack<Cluster<T>> HierachicalClustering<T>(
			this IEnumerable<T> items,
			Aggregation type = Aggregation.Ward,
			IEnumerable<double> weight = null,
			bool divideByStd = false,
			Func<Cluster<T>, Cluster<T>, T> makeItem = null)
			where T : class, IEnumerable<double> {
			// Each item is used directly as its own vector.
			var euclideanDistance = EuclideanDistanceMaker<T>(item => item, type, weight, divideByStd);

			var result = items.HierachicalClustering(euclideanDistance, makeItem);

			return result;
		}
		public static Stack<Cluster<T>> HierachicalClustering<T>(
			this IEnumerable<T> items,
			Func<Cluster<T>, Cluster<T>, double> euclideanDistance,
			Func<Cluster<T>, Cluster<T>, T> makeItem = null) {

			// Maps each item to its input position, which the comparer below orders by.
			var item_list = items.ZipValue((a, i) => i).ToDictionary();

			// Without makeItem, every merged cluster carries default(T) as its item.
			makeItem = makeItem ?? ((a, _) => default(T));

			Func<Cluster<T>, Cluster<T>, Cluster<T>> combine = (a, b) =>
				a.Combine(
					b,
					euclideanDistance(a, b),
					makeItem(a, b));

			// Orders items by descending input position; a null item, such as one from a default
			// makeItem, sorts before any non-null item.
			Comparison<T> cmp = (a, b) => a != null ? (b != null ? item_list[b] - item_list[a] : 1) : (b != null ? -1 : 0);
			var comparer = TypeInference<T>.Factory.Comparer(null, cmp);

			// clusteringに使用するグループのHashSet
			var groups = new HashSet<Cluster<T>>(item_list.SelectKey().Select(item => Cluster<T>.CreateElement(item, comparer)));

			// 統合候補のリスト
			var combine_cand = new SortedSet<Cluster<T>>(Enumerable2.ZipPairs(groups, combine).ToArray());

			var result = new Stack<Cluster<T>>();
			var buffer = new List<Cluster<T>>();
			while (combine_cand.Count > 0) {
				System.Console.WriteLine(groups.Count + " - " + combine_cand.Count);

				// The sorted set's ordering decides which pair merges next; Min takes the first.
				var minsized = combine_cand.Min;
				var removing1 = minsized[0];
				var removing2 = minsized[1];
				result.Push(minsized);

				combine_cand.Remove(minsized);
				buffer.Clear();
				// Every candidate that holds either merged cluster is now stale; buffering first
				// avoids changing the set while the lazy Where still enumerates it.
				buffer.AddRange(combine_cand.Where(cc => cc.SubClusters.Any(b => groups.Comparer.Equals(b, removing1) || groups.Comparer.Equals(b, removing2))));
				buffer.Eval(tree => combine_cand.Remove(tree));
				groups.Remove(removing1);
				groups.Remove(removing2);

				buffer.Clear();
				// Pairs every remaining group with the merged cluster before it joins groups, so
				// it is never paired with itself.
				buffer.AddRange(groups.Select(g => combine(g, minsized)));
				buffer.Eval(tree => combine_cand.Add(tree));

				groups.Add(minsized);
			}
			return result;
		}

		private static Func<Cluster<T>, Cluster<T>, double> EuclideanDistanceMaker<T>(
			Func<T, IEnumerable<double>> vectorSelector,
			Aggregation type,
			IEnumerable<double> weight = null,
			bool divideByStd = false) {

			Checker.ArgumentNotNull(vectorSelector, "vectorSelector");
			// Weights repeat cyclically; with {2, 1}, a 3-dimensional vector gets weights 2, 1, 2.
			// The default is all 1.
			weight = (weight ?? new[] { 1d }.Enumerate()).Repeat().SelectMany();

			var sub = OperationInfo.Func<double>.Subtract;
			var square = OperationInfo.Func<double>.Square;
			var mul = OperationInfo.Func<double>.Multiply;

			// Weighted squared Euclidean distance with no square root; Zip stops at the shorter
			// input.
			var aggregate = TypeInference<IEnumerable<double>>.Func<double>(
				(a, b) => a.Zip(b, sub)
					.Select(square)
					.Zip(weight, mul)
					.Sum());

			var factory = TypeInference<Cluster<T>>.Factory;
			var vectors = factory.Func<IEnumerable<IEnumerable<double>>>(c => c.BaseElements.Select(vectorSelector));
			if (divideByStd) {
				var original_vectors = vectors;
				// Per-dimension standard deviation over this cluster's own base elements; a NaN or
				// near-zero deviation divides by 1.
				var std_maker = factory.Func<double[]>(c => original_vectors(c).Zip(items => Math.Sqrt(items.Variance())).ToArray()).CashFirst();
				vectors =
					c =>
						original_vectors(c)
							.Select(vec =>
								vec.Zip(std_maker(c),
									(item, std) => item / ((double.IsNaN(std) || std <= double.Epsilon) ? 1d : std)));
			}

			switch (type) {
				case Aggregation.NearestNeighbor:
					return
						(a, b) => vectors(a).ZipCross(vectors(b), aggregate).Min();

				case Aggregation.FurthestNeighbor:
					return
						(a, b) => vectors(a).ZipCross(vectors(b), aggregate).Max();

				case Aggregation.GroupAverate:
					return
						(a, b) => vectors(a).ZipCross(vectors(b), aggregate).Average();

				// Compares only the first base element of each cluster.
				case Aggregation.First:
					return
						(a, b) => aggregate(vectors(a).First(), vectors(b).First());

				case Aggregation.Ward:
				default:
					var vectorsFactory = TypeInference<IEnumerable<IEnumerable<double>>>.Factory;
					var average = vectorsFactory.Func<double[]>(vecs => vecs.Zip(items => items.Average()).ToArray()).CashFirst();

					// CenterOfGravity has no case label, so it reaches here through default.
					if (type == Aggregation.CenterOfGravity)
						return
							(a, b) => aggregate(average(vectors(a)), average(vectors(b)));

					// Sum of weighted squared deviations of each vector from the set's mean.
					var dist = vectorsFactory.Func<double>(U => U.Select(Uvec => Uvec.Zip(average(U), sub).Select(square).Zip(weight, mul).Sum()).Sum());
					// Ward cost is the rise in that sum on merging; for 1-D points {0} and {2},
					// the mean is 1, giving 2 - 0 - 0 = 2.
					return
						(a, b) => dist(vectors(a).Concat(vectors(b)))
							- dist(vectors(a))
							- dist(vectors(b));

			}
		}
	}
}
