/*
 * Exercises the PelsaVan collection helpers with xUnit facts: list views that write through to,
 * copy or convert their source, dictionary and set factories chosen by TensorTypes flags, array
 * and matrix helpers, expanding lists filled on demand, grids read by row and column over nested
 * lists or arrays, and trees that become named data vectors and back. Each fact builds its own
 * inputs, so no state is shared between facts and none depends on another running first. The one
 * helper type, FailingOnce, keeps a flag so that only its first enumeration fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics;
using Xunit;

namespace PelsaVan.Tests
{
	public class CollectionsTests
	{
		[Fact]
		public void IOListWritesThroughToItsSource()
		{
			var source = new List<int> { 1, 2 };
			// ToIOList wraps the list instead of copying it, so the write at index 0 and the later
			// Add both land in source, and Dim reports the count, 2 before the Add.
			var list = source.ToIOList();
			list[0] = 5;
			Assert.Equal(5, source[0]);
			Assert.Equal(2, list.Dim);
			list.Add(3);
			Assert.Equal(new[] { 5, 2, 3 }, source);

			// The read-only view stays live: writing through it throws NotSupportedException, yet
			// setting source[1] to 9 afterwards reads back through it as 9.
			var readOnly = list.ToReadOnly();
			Assert.True(readOnly.IsReadOnly);
			Assert.Throws<NotSupportedException>(() => readOnly[0] = 1);
			source[1] = 9;
			Assert.Equal(9, readOnly[1]);
		}

		[Fact]
		public void FixedSizeAndCopiedViews()
		{
			// With IsFixedSize, items can be replaced but the length can't grow, so the write at
			// index 1 works and Add throws.
			var fixedSize = new[] { 1, 2 }.ToIOList(TensorTypes.IsFixedSize);
			fixedSize[1] = 7;
			Assert.Equal(7, fixedSize[1]);
			Assert.ThrowsAny<Exception>(() => fixedSize.Add(3));

			var source = new List<int> { 4, 5 };
			// CashAndFixSize takes a snapshot of the view, so setting source[0] to 0 afterwards
			// leaves the copy at 4, 5.
			var copy = source.ToIOList().CashAndFixSize();
			source[0] = 0;
			Assert.Equal(new[] { 4, 5 }, copy.ToArray<int>());
		}

		[Fact]
		public void ConvertedListConvertsBothWays()
		{
			var source = new List<int> { 1, 2 };
			// from1 turns text into an int and from2 an int into text; the view shows the ints as
			// "1", "2", and the "7" written through it is parsed back into source[1] as 7.
			var view = source.ToConvertedList(ValueConverters.Converter<string, int>(from1: int.Parse, from2: i => i.ToString()));
			Assert.Equal(new[] { "1", "2" }, view.ToArray<string>());
			view[1] = "7";
			Assert.Equal(7, source[1]);
		}

		[Fact]
		public void DictionaryAndSetContainers()
		{
			var pairs = new[] { new KeyValuePair<int, string>(2, "b"), new KeyValuePair<int, string>(1, "a") };
			// The pairs become a collection indexed by key, not by position: [2] is "b" though it
			// comes first, and writing key 1 replaces "a".
			var collection = pairs.ToIOCollection();
			Assert.Equal("b", collection[2]);
			collection[1] = "z";
			Assert.Equal("z", collection[1]);

			// Ordered yields a SortedList, so keys come back as 1, 3 although 3 was added first;
			// Hash yields a plain Dictionary.
			var sorted = Containers.Dictionary<int, string>(TensorTypes.Ordered);
			sorted.Add(3, "c");
			sorted.Add(1, "a");
			Assert.Equal(new[] { 1, 3 }, sorted.Keys);
			Assert.IsType<SortedList<int, string>>(sorted);
			Assert.IsType<Dictionary<int, string>>(Containers.Dictionary<int, string>(TensorTypes.Hash));

			// An Ordered set filled from 3, 1, 2 enumerates as 1, 2, 3; with TensorTypes.None the
			// factory falls back to a HashSet.
			Assert.Equal(new[] { 1, 2, 3 }, Containers.Set<int>(TensorTypes.Ordered, copy: new[] { 3, 1, 2 }));
			Assert.IsType<HashSet<int>>(Containers.Set<int>(TensorTypes.None));

			var readOnly = new Dictionary<int, string> { { 1, "a" } }.ToReadOnly();
			Assert.True(readOnly.IsReadOnly);
			Assert.Equal("a", readOnly[1]);
		}

		[Fact]
		public void ArrayAndMatrixHelpers()
		{
			// LengthArray uses the receiver as the length: a value fills each slot, while a
			// function gets the index, so 0, 1, 2 doubled give 0, 2, 4.
			Assert.Equal(new[] { 7, 7, 7 }, 3.LengthArray(7));
			Assert.Equal(new[] { 0, 2, 4 }, 3.LengthArray(i => i * 2));
			// GetDiagValues reads [0,0] and [1,1], giving 1 and 4; GetLineValues(1) reads the
			// second row, 3 and 4.
			Assert.Equal(new[] { 1, 4 }, new[,] { { 1, 2 }, { 3, 4 } }.GetDiagValues());
			Assert.Equal(new[] { 3, 4 }, new[,] { { 1, 2 }, { 3, 4 } }.GetLineValues(1));
			// Keys act as positions: keys 0 and 3 give an array of length 4 whose gaps at 1 and 2
			// take the filler "x".
			Assert.Equal(new[] { "a", "x", "x", "b" },
				new[] { new KeyValuePair<int, string>(0, "a"), new KeyValuePair<int, string>(3, "b") }.ToArray("x"));
			// The array ends at the largest key, so keys 0 and 2 give three slots with "x" in the
			// middle.
			Assert.Equal(new[] { "a", "x", "b" },
				new Dictionary<int, string> { { 0, "a" }, { 2, "b" } }.ToArray("x"));

			// The jagged array becomes a matrix indexed [row, column], so [1, 0] is the first item
			// of the second line, 3, and both dimensions are 2.
			var matrix = new[] { new[] { 1, 2 }, new[] { 3, 4 } }.ToArrayMatrix();
			Assert.Equal(3, matrix[1, 0]);
			Assert.Equal(new[] { 2, 2 }, matrix.GetDimensions());
			// Select maps each cell, and GetValues hands the lines back in row order, so
			// flattening gives 10, 20, 30, 40.
			Assert.Equal(new[] { 10, 20, 30, 40 }, matrix.Select(v => v * 10).GetValues().SelectMany(line => line));
			// On a plain rectangular Array, GetValues yields one enumerable per index of the first
			// dimension, here the two rows of three.
			Assert.Equal(new[] { new[] { 1, 2, 3 }, new[] { 4, 5, 6 } },
				((Array)new[,] { { 1, 2, 3 }, { 4, 5, 6 } }).GetValues().Cast<IEnumerable>().Select(row => row.Cast<int>().ToArray()));
			// 2.LengthArrayMatrix(1) builds a 2 by 2 rectangular array with every cell set to 1.
			Assert.Equal(new[,] { { 1, 1 }, { 1, 1 } }, 2.LengthArrayMatrix(1));

			var list = new List<int> { 0, 0, 0, 0 };
			// SetValues copies 8, 9 into the list from offset 1, overwriting indexes 1 and 2 and
			// leaving 0 and 3 as they were.
			list.SetValues(new[] { 8, 9 }, 1);
			Assert.Equal(new[] { 0, 8, 9, 0 }, list);
			Assert.Equal(2, new[] { 5, 6, 7 }.IndexOf(7));
			// The delegate decides equality, so "b" matches "B" at index 1 under the case-blind
			// comparison.
			Assert.Equal(1, new List<string> { "a", "B" }.IndexOf("b", (x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase)));
			// GetSortedValues orders the pairs by key, 1 before 2, and returns only their values.
			Assert.Equal(new[] { "a", "b" },
				new[] { new KeyValuePair<int, string>(2, "b"), new KeyValuePair<int, string>(1, "a") }.GetSortedValues());
		}

		[Fact]
		public void ExpandingListCreatesMissingItems()
		{
			// Reading index 3 fills indexes 0 to 3 from the factory, so ValidCount becomes 4 and
			// index 1 already holds 1 × 10 = 10.
			var list = ExpandingList<int>.Create(i => i * 10);
			Assert.Equal(30, list[3]);
			Assert.Equal(4, list.ValidCount);
			Assert.Equal(10, list[1]);
			Assert.True(list.IsExpanding);
		}

		[Fact]
		public void ExpandingListReadsItsSourceLazily()
		{
			var read = 0;
			// Items are drawn from the source only as far as needed: reading index 2 pulls items
			// 0, 1 and 2, so read is 3. Index 150 lies beyond the 100 source items and comes from
			// the factory as -1, and ValidCount then covers indexes 0 to 150.
			var list = Enumerable.Range(0, 100).Select(i => { read++; return i; }).ToExpandingList(i => -1);
			Assert.Equal(2, list[2]);
			Assert.Equal(3, read);
			Assert.Equal(-1, list[150]);
			Assert.Equal(151, list.ValidCount);
		}

		[Fact]
		public void ExpandingListRetriesAFailedSourceWithoutDuplicates()
		{
			// FailingOnce throws on its first pass when it reaches 2; reading indexes 0 to 3 still
			// gives 0, 1, 2, 3, each once, so the list goes back to the source without repeating
			// the items it already holds.
			var list = ExpandingList<int>.Create(i => -1, new FailingOnce());
			Assert.Equal(new[] { 0, 1, 2, 3 }, Enumerable.Range(0, 4).Select(i => list[i]));

			// Built over a list as read-only, it refuses writes and leaves the list as it was.
			var source = new List<int> { 1, 2 };
			var fixedList = ExpandingList<int>.Create(i => -1, source, editMode: TensorTypes.Construct | TensorTypes.ReadOnly);
			Assert.ThrowsAny<Exception>(() => fixedList[0] = 5);
			Assert.Equal(new[] { 1, 2 }, source);
		}

		/// <summary>Yields 0..3; the first enumeration throws when it reaches 2.</summary>
		private sealed class FailingOnce : IEnumerable<int>
		{
			/// <summary>
			/// Set at the first throw and never cleared, so every later enumeration runs through to
			/// 3.
			/// </summary>
			private bool _failed;

			public IEnumerator<int> GetEnumerator()
			{
				for (var i = 0; i < 4; i++)
				{
					if (i == 2 && !_failed) { _failed = true; throw new InvalidOperationException("once"); }
					yield return i;
				}
			}

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}

		[Fact]
		public void GridCollectionReadsRowsAndColumns()
		{
			// The second argument true makes each inner list a row; with the third false the grid
			// refuses AddRow. The indexer takes [column, row], so [1, 0] is "b" and [0, 1] is "c".
			var grid = new GridCollection<string>(new[] { new List<string> { "a", "b" }, new List<string> { "c", "d" } }, true, false);
			Assert.Equal(2, grid.ValidColumnCount);
			Assert.Equal(2, grid.ValidRowCount);
			Assert.Equal(new[] { new[] { "a", "b" }, new[] { "c", "d" } }, grid.Rows().Select(row => row.ToArray()));
			Assert.Equal("b", grid[1, 0]);
			Assert.Equal("c", grid[0, 1]);
			// Columns() reads across the rows, so the first column is a, c and the second b, d.
			Assert.Equal(new[] { new[] { "a", "c" }, new[] { "b", "d" } }, grid.Columns().Select(column => column.ToArray()));
			Assert.Throws<InvalidOperationException>(() => grid.AddRow(new[] { "e", "f" }));
		}

		[Fact]
		public void GridCollectionOverArraysIsEditable()
		{
			// Over fixed-length arrays the grid still reports cells as Editable, takes a new row,
			// and takes an inserted column that shifts each row one cell right.
			var grid = new GridCollection<string>(new[] { new[] { "a", "b" }, new[] { "c", "d" } }, true, true);
			Assert.Equal(AccessTypes.Editable, grid.Access(1, 1));
			grid[1, 1] = "x";
			grid.AddRow(new[] { "e", "f" });
			grid.InsertColumn(0, new[] { "0", "1", "2" });
			Assert.Equal(new[] { new[] { "0", "a", "b" }, new[] { "1", "c", "x" }, new[] { "2", "e", "f" } }, grid.Rows().Select(row => row.ToArray()));
		}

		[Fact]
		public void GridCollectionInsertsAndRemovesLines()
		{
			var grid = new GridCollection<string>(new[] { new List<string> { "a", "b" }, new List<string> { "c", "d" } }, true, true);
			grid.AddRow(new List<string> { "e", "f" });
			grid.InsertColumn(0, new[] { "0", "1", "2" });
			Assert.Equal(3, grid.ValidColumnCount);
			Assert.Equal(new[] { "2", "e", "f" }, grid.Rows().Last());
			// After the inserted column the rows are 0,a,b / 1,c,d / 2,e,f; removing row 0 brings
			// 1,c,d to the top, so [1, 0] is "c", and removing column 0 then leaves c,d / e,f.
			grid.RemoveRow(0);
			Assert.Equal("c", grid[1, 0]);
			grid.RemoveColumn(0);
			Assert.Equal(new[] { new[] { "c", "d" }, new[] { "e", "f" } }, grid.Rows().Select(row => row.ToArray()));

			// The converted view shows each cell through from2 (upper case) and writes back
			// through from1 (lower case), so "d" reads as "D" and the written "X" is stored as
			// "x".
			var upper = grid.Select(ValueConverters.Converter<string, string>(from1: s => s.ToLower(), from2: s => s.ToUpper()));
			Assert.Equal("D", upper[1, 0]);
			upper[1, 0] = "X";
			Assert.Equal("x", grid[1, 0]);
		}

		[Fact]
		public void GridCollectionOverColumnsAndNonSquareShapes()
		{
			// With the second argument false each inner list is a column, so two lists of three
			// give 2 columns and 3 rows, and [1, 2] is the last item of the second list, "f". The
			// last row then reads c, f.
			var grid = new GridCollection<string>(new[] { new List<string> { "a", "b", "c" }, new List<string> { "d", "e", "f" } }, false, true);
			Assert.Equal("f", grid[1, 2]);
			Assert.Equal(2, grid.ValidColumnCount);
			Assert.Equal(3, grid.ValidRowCount);
			Assert.Equal(new[] { "c", "f" }, grid.Rows().Last());
			// A write at row 5, beyond the three rows the grid starts with, is accepted and reads
			// back.
			grid[0, 5] = "z";
			Assert.Equal("z", grid[0, 5]);
		}

		[Fact]
		public void TreesListItemsLeavesAndBranches()
		{
			// Create(value) makes a leaf holding an item, and Create(branches) makes a branch with
			// no item of its own. Here tree lists its children's items 1, 2, counts three branches
			// including itself, and becomes the Parent of one.
			var one = Tree.Create(1);
			var tree = Tree.Create(one, Tree.Create(2));
			Assert.Equal(new[] { 1, 2 }, tree.Items);
			Assert.Equal(3, tree.AllBranches.Count());
			Assert.Same(tree, one.Parent);
			Assert.False(tree.HasItem);

			// A branch given an item as well lists it before its children's items, giving 0, 1, 2,
			// 3, while LeafItems keeps only the items of branches without children, 1, 2, 3.
			var labeled = Tree.Create(new[] { tree, Tree.Create(3) }, 0);
			Assert.Equal(new[] { 0, 1, 2, 3 }, labeled.Items);
			Assert.Equal(new[] { 1, 2, 3 }, labeled.LeafItems);
			Assert.Equal(new[] { 0, 1, 2, 3 }, labeled.AllBranches.Where(b => b.HasItem).Select(b => b.Item));
		}

		[Fact]
		public void TreesBecomeDataVectorsAndBack()
		{
			var tree = Tree.Create(new[] { Tree.Create(new[] { Tree.Create("x") }, "a"), Tree.Create("b") }, "root");
			// CreateData turns the labeled tree into one vector named after its item, "root",
			// holding its children's items "a" and "b"; the grandchild "x" is not in it.
			var data = Tree.CreateData(new[] { tree }).ToArray();
			Assert.Equal("root", data.Single().Name);
			Assert.Equal(new[] { "a", "b" }, data.Single().ToArray<string>());

			// Passing both the root and branch "a" to CreateData gives a vector for each;
			// CreateTrees nests the vector named "a" under the item "a", so "x" returns beneath
			// it.
			var back = Tree.CreateTrees(Tree.CreateData(new[] { tree, tree.Branches[0] })).First();
			Assert.Equal(new[] { "root", "a", "x", "b" }, back.Items);
			Assert.Equal(new[] { "x", "b" }, back.LeafItems);
		}

		[Fact]
		public void TreesWithASharedMemberBecomeDataAgain()
		{
			// The two trees p and q each hold a leaf "a"; after CreateTrees and CreateData again,
			// the vectors are still p and q, and q still holds "a".
			var shared = Tree.CreateData(new[] { Tree.Create(new[] { Tree.Create("a") }, "p"), Tree.Create(new[] { Tree.Create("a") }, "q") });
			var data = Tree.CreateData(Tree.CreateTrees(shared)).ToArray();
			Assert.Equal(new[] { "p", "q" }, data.Select(vec => vec.Name));
			Assert.Equal(new[] { "a" }, data[1].ToArray<string>());
		}

		[Fact]
		public void TreeDividesIntoItsLargestParts()
		{
			var left = Tree.Create(Tree.Create(1), Tree.Create(2));
			var right = Tree.Create(3);
			// The root has two children, so dividing it into two parts yields those children as
			// the parts.
			var parts = Tree.Create(new[] { left, right }, 0).DivideTo(2);
			Assert.Equal(2, parts.Length);
			Assert.Contains(left, parts);
			Assert.Contains(right, parts);
			// A leaf can't be divided, so it stays the only part.
			Assert.Equal(new[] { right }, right.DivideTo(2));
		}
	}
}
