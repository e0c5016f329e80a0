/*
 * Shows a folder tree that loads each level only when it is opened. Each node's Text is the folder
 * name, and its Name holds the path string from FullNameValid. A node that has not been loaded
 * gets one blank child, so it still shows an expand glyph. OnBeforeExpand swaps that blank child
 * for real subfolder nodes built by MakeNodeList. OnBeforeCollapse throws the children away again,
 * so the folder is read again on every expand. Setting SelectedFolder expands each ancestor in
 * turn, and each of those expands runs OnBeforeExpand to load the next level.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using PelsaVan.IO;
using System.Collections.Generic;

using System.IO;

namespace PelsaVan.Windows.Forms
{
	public class FolderTreeView : TreeView
	{
		public FolderTreeView(IEnumerable<DirectoryInfo> roots = null)
		{
			this.Dock = DockStyle.Fill;

				// When no roots are given, or the sequence is empty, the tree starts from
				// Files.Drives. Root nodes use ignore false, so IsSystemDirectiry filters none of
				// them out.
				if(roots == null || !roots.Any())
				{
					roots = Files.Drives;
				}
				this.Nodes.AddRange(MakeNodeList(roots.Distinct(), false));
		}

		public DirectoryInfo SelectedFolder
		{
			get => SelectedNode?.Name.ToDirectory();
			set
			{
				if(value == null) { return; }

				// The search starts at TopNode and walks its siblings.
				TreeNode selected = ExpandSelection(this.TopNode, value);

				if(selected == null ){ return; }

				this.SelectedNode = selected;
			}
		}

		private static TreeNode ExpandSelection(TreeNode check, DirectoryInfo selectedDir)
		{
			if(selectedDir == null) { return null; }

			// Example for a\b: the folder is not among the siblings, so the method recurses on a.
			// When a is found, a is expanded and b is searched for among its children. The result
			// is null once Parent runs out without a match.
			TreeNode result = SearchNode(check, selectedDir);
			if(result != null) { return result; }

			result = ExpandSelection(check, selectedDir.Parent);

			if(result == null) { return null; }

			// Expanding runs OnBeforeExpand, which puts real children in place of the placeholder,
			// so FirstNode is a real folder afterwards.
			result.Expand();

			TreeNode r = SearchNode(result.FirstNode, selectedDir);

			return r;
		}

		///<returns> 찾으려 하는 TreeNode return </returns>
		private static TreeNode SearchNode(TreeNode check, DirectoryInfo selectedDir)
		{
			while(check != null)
			{
				// The match is exact string equality against the path stored in Name.
				if(selectedDir.FullNameValid() == check.Name) { return check; }

				check = check.NextNode;
			}

			return null;
		}

		private static TreeNode[] MakeNodeList(IEnumerable<DirectoryInfo> dir_infos, bool ignore = true)
		{
			if(dir_infos == null) { return null; }

			try
			{
				var r = dir_infos.Select
				(
					(DirectoryInfo sub_dir) =>
					{
						if(ignore && sub_dir.IsSystemDirectiry()) { return null; }

						try
						{
							// The blank child is a placeholder that gives the node an expand glyph
							// before its contents are read.
							var result = new TreeNode(sub_dir.Name, new TreeNode[]{ new TreeNode("") });

							result.Name = sub_dir.FullNameValid();

							return result;
						}
						catch(Exception)
						{
							return null;
						}
					}
				);

				// ToArray forces the lazy Select, so an exception thrown while enumerating is
				// caught below and gives null.
				return Enumerable2.Where(r).ToArray();
			}
			catch(Exception e)
			{
				Checker.Inform(e, Consoles.ErrorInternal);
			}

			return null;
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			base.OnBeforeExpand(e);

			DirectoryInfo selectedDir = e.Node.Name.ToDirectory();

			// A node whose path no longer resolves is removed rather than expanded.
			if(selectedDir == null)
			{
				e.Node.Remove();

				return;
			}

			IEnumerable<DirectoryInfo> dir_infos;

			try
			{
				dir_infos = selectedDir.GetDirectories();
			}
			catch(Exception exception)
			{
				// If listing fails, for example on a folder that cannot be read, the node is
				// dropped.
				Checker.Inform(exception, Consoles.ErrorInternal);

				e.Node.Remove();

				return;
			}

			var nodes = MakeNodeList(dir_infos);

			if(nodes == null)
			{
				e.Node.Remove();

				return;
			}

			// Clearing removes the placeholder, so it never shows up beside the real children.
			e.Node.Nodes.Clear();
			e.Node.Nodes.AddRange(nodes);
		}

		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
		{
			base.OnBeforeCollapse(e);

			// The placeholder is put back so the collapsed node can still be expanded.
			e.Node.Nodes.Clear();
			e.Node.Nodes.Add(new TreeNode(""));
		}
	}
}
