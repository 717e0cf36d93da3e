// Mono's Windows Forms crashes when two threads draw at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FTPBackup {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using Xunit;

	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own FolderTree and an
	/// empty, randomly named folder under the temp path. Dispose then deletes that folder with
	/// everything in it.
	/// </summary>
	public class FolderTreeTests : IDisposable {
		private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly FolderTree tree = new FolderTree();

		public FolderTreeTests() {
			Directory.CreateDirectory(dir);
			// Check boxes are on, as in the example, so the tests can set Checked and read the
			// tallies.
			tree.CheckBoxes = true;
		}

		public void Dispose() {
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Makes the folders (ending in "/") and files in the temporary folder, and adds that
		/// folder as the root node the way the example does, before its AddSubNodes.
		/// </summary>
		private FolderTree.DirTreeNode Root(params string[] paths) {
			foreach (string path in paths) {
				string full = Path.Combine(dir, path);
				// For a path ending in "/", GetDirectoryName gives the folder itself, so "a/b/"
				// creates both a and b. For "a/b/c1" it creates the parent folders a/b.
				Directory.CreateDirectory(Path.GetDirectoryName(full));
				if (!path.EndsWith("/")) {
					// Files are written empty, because only their names matter to the tree.
					File.WriteAllText(full, "");
				}
			}

			// The root is only added to the tree here; each test chooses when to call AddSubNodes.
			FolderTree.DirTreeNode root = new FolderTree.DirTreeNode(dir);
			tree.Nodes.Add(root);
			return root;
		}

		[Fact]
		public void IconsLoad() {
			// FOLDER and FILE serve both as Type values and as image indexes in the next test.
			Assert.Equal(3, tree.ImageList.Images.Count);
		}

		[Fact]
		public void AddSubNodesListsFoldersThenFilesInTheParentsCheckState() {
			// The "$Recycle.Bin" folder is expected to be left out of the children.
			FolderTree.DirTreeNode root = Root("a/", "$Recycle.Bin/", "f.txt");
			root.Checked = true;
			// Checked is set before AddSubNodes, so the new children are expected to take the
			// parent's state when they are created.
			root.AddSubNodes(root);

			Assert.Equal(new[] { "a", "f.txt" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
			FolderTree.DirTreeNode folder = (FolderTree.DirTreeNode)root.Nodes[0];
			FolderTree.DirTreeNode file = (FolderTree.DirTreeNode)root.Nodes[1];
			Assert.Equal(FolderTree.FOLDER, folder.Type);
			Assert.Equal(FolderTree.FOLDER, folder.ImageIndex);
			Assert.Equal(FolderTree.FILE, file.Type);
			Assert.Equal(FolderTree.FILE, file.ImageIndex);
			Assert.True(folder.Checked && file.Checked);
		}

		[Fact]
		public void ExpandFillsChildFoldersOneLevelAheadOnce() {
			FolderTree.DirTreeNode root = Root("a/b/");
			// Expanding should fill a's child b one level ahead. Collapsing and expanding again
			// must not add it a second time.
			root.AddSubNodes(root);

			root.Expand();
			root.Collapse();
			root.Expand();

			TreeNode a = Assert.Single(root.Nodes.Cast<TreeNode>());
			Assert.Equal("b", Assert.Single(a.Nodes.Cast<TreeNode>()).Text);
		}

		[Fact]
		public void PopulateSubnodesFillsAnEmptyFolderOnceAndLeavesAFileAlone() {
			FolderTree.DirTreeNode root = Root("a/b/", "f.txt");
			root.AddSubNodes(root);
			FolderTree.DirTreeNode folder = (FolderTree.DirTreeNode)root.Nodes[0];
			FolderTree.DirTreeNode file = (FolderTree.DirTreeNode)root.Nodes[1];
			// Any diagnostic event raised from here on fails the test.
			tree.DiagEvent += (sender, e) => Assert.Fail(e.Section + ": " + e.Details);

			// The second call must leave the folder with one child, and a file node must gain
			// none.
			tree.PopulateSubnodes(folder);
			tree.PopulateSubnodes(folder);
			tree.PopulateSubnodes(file);

			Assert.Single(folder.Nodes);
			Assert.Empty(file.Nodes);
		}

		[Fact]
		public void ToggleAfterCheckEventStopsAndRestartsTheTallies() {
			FolderTree.DirTreeNode root = Root("a/");
			root.AddSubNodes(root);
			TreeNode a = root.Nodes[0];

			// While the after-check handler is off, checking a is not recorded at all.
			tree.ToggleAfterCheckEvent(false);
			a.Checked = true;
			Assert.Empty(tree.CheckedNodes);

			tree.ToggleAfterCheckEvent(true);
			a.Checked = false;
			Assert.Equal(new object[] { a }, tree.UncheckedNodes.ToArray());
			Assert.Empty(tree.CheckedNodes);
		}

		[Fact]
		public void CheckTalliesListEachCheckedBranchOnce() {
			// This builds the tree r, a, b, then the leaves c1 to c3, filled by expanding each
			// level in turn.
			FolderTree.DirTreeNode r = Root("a/b/c1", "a/b/c2", "a/b/c3");
			r.AddSubNodes(r);
			r.Expand();
			TreeNode a = r.Nodes[0];
			a.Expand();
			TreeNode b = a.Nodes[0];
			b.Expand();
			// The leaves are sorted by name because their order among siblings is not asserted.
			TreeNode[] c = b.Nodes.Cast<TreeNode>().OrderBy(n => n.Text).ToArray();

			c[0].Checked = true;
			c[1].Checked = true;
			c[2].Checked = true;
			// With every leaf checked, the state is expected to rise through b and a, which each
			// have one child. Only the topmost fully checked node, r, is then listed.
			Assert.Equal(new object[] { r }, tree.CheckedNodes.ToArray());
			Assert.Empty(tree.UncheckedNodes);

			c[0].Checked = false;
			Assert.Equal(new[] { c[1], c[2] }, tree.CheckedNodes.Cast<TreeNode>().OrderBy(n => n.Text));
			// Unchecking c0 unchecks each ancestor, listed from the leaf upward. The still-checked
			// c1 and c2 become entries of their own.
			Assert.Equal(new object[] { c[0], b, a, r }, tree.UncheckedNodes.ToArray());

			b.Checked = true;
			// Checking b is expected to replace c1 and c2 with b alone, and to leave only a and r
			// unchecked.
			Assert.Equal(new object[] { b }, tree.CheckedNodes.ToArray());
			Assert.Equal(new object[] { a, r }, tree.UncheckedNodes.ToArray());
		}

		[Fact]
		public void AddSubNodesReportsAFolderThatIsGoneOnlyFromATree() {
			// This path is never created on disk.
			string gone = Path.Combine(dir, "gone");
			FolderTree.DirTreeNode root = new FolderTree.DirTreeNode(gone);
			List<FolderTree.DiagEventArgs> events = new List<FolderTree.DiagEventArgs>();
			tree.DiagEvent += (sender, e) => events.Add(e);

			// While the node is outside any tree, AddSubNodes raises no event. Once the node is
			// added, the same call reports one event and adds no children.
			root.AddSubNodes(root);
			Assert.Empty(events);

			tree.Nodes.Add(root);
			root.AddSubNodes(root);
			FolderTree.DiagEventArgs diag = Assert.Single(events);
			Assert.Equal("AddSubNodes", diag.Method);
			Assert.Equal(gone, diag.Section);
			Assert.Empty(root.Nodes);
		}
	}
}
