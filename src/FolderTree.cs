/*
 * Shows the machine's drives as a tree of folders and files that is filled lazily, and keeps two
 * lists describing which parts of it are checked. GetDrives adds a root node for each drive except
 * A and B and loads its first level. Each BeforeExpand then loads the next level under the
 * expanded node's folders, so those folders already have children to show. The AfterCheck handler
 * maintains CheckedNodes and UncheckedNodes, detaching itself while it changes other nodes' check
 * marks so those changes don't re-enter it. Folders that cannot be read are reported through
 * DiagEvent.
 */
namespace FTPBackup {
	using System;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;

	public class FolderTree : TreeView {
		/// <summary>
		/// These values are both node kinds and ImageList indexes, matching the order in which
		/// GenerateIcons adds the hd, folder and files icons.
		/// </summary>
		public const int HD = 0;
		public const int FOLDER = 1;
		public const int FILE = 2;
		private const bool ON = true;
		private const bool OFF = false;
		/// <summary>
		/// A checked parent stands for its whole subtree, so its descendants are kept out of both
		/// lists.
		/// </summary>
		public ArrayList CheckedNodes = new ArrayList();
		public ArrayList UncheckedNodes = new ArrayList();

		public FolderTree() {
			CheckBoxes = false;
			GenerateIcons();
			// Children are loaded just before a node opens rather than by walking whole drives up
			// front.
			BeforeExpand +=
				new TreeViewCancelEventHandler(PopulateSubnodes);
			AfterCheck += new TreeViewEventHandler(tallyCheck_Uncheck);
		}

		public event DiagEventHandler DiagEvent;

		/// <summary>
		/// Marks every loaded descendant checked and drops each one from both lists, since the
		/// checked node now represents them. The caller must have AfterCheck detached, or each
		/// assignment would re-enter tallyCheck_Uncheck.
		/// </summary>
		private void CheckChildren(TreeNode node) {
			if (node.Nodes.Count != 0) {
				foreach (DirTreeNode tn in node.Nodes) {
					tn.Checked = true;
					CheckedNodes.Remove(tn);
					UncheckedNodes.Remove(tn);
					CheckChildren(tn);
				}
			}
		}

		private void CheckParents(TreeNode node) {
			int children = 0;

			// Only loaded siblings are counted. The walk repeats upward until it reaches a parent
			// that is already checked or has an unchecked child.
			if (node.Parent != null && !node.Parent.Checked) {
				foreach (DirTreeNode tn in node.Parent.Nodes) {
					if (!tn.Checked) {
						continue;
					}
					children++;
				}

				// When every sibling is checked, the parent is listed in place of all its
				// children.
				if (children == node.Parent.Nodes.Count) {
					CheckedNodes.Add(node.Parent);
					UncheckedNodes.Remove(node.Parent);
					foreach (DirTreeNode tn in node.Parent.Nodes) {
						CheckedNodes.Remove(tn);
					}
					node.Parent.Checked = true;
					CheckParents(node.Parent);
				}
			}
		}

		private void GenerateIcons() {
			System.Resources.ResourceManager resourceManager =
				new System.Resources.ResourceManager("FTPBackup.Icons",
				System.Reflection.Assembly.GetExecutingAssembly());
			ImageList icons = new ImageList();

			try {
				// The order of these adds fixes the HD, FOLDER and FILE indexes. If a lookup
				// fails, the message box shows and the list keeps only the icons added before the
				// failure.
				icons.Images.Add((System.Drawing.Icon)resourceManager.GetObject("hd"));
				icons.Images.Add((System.Drawing.Icon)resourceManager.GetObject("folder"));
				icons.Images.Add((System.Drawing.Icon)resourceManager.GetObject("files"));
			} catch (Exception exception) {
				MessageBox.Show(exception.ToString());
			}

			ImageList = icons;
		}

		public void GetDrives() {
			BeginUpdate();
			string[] drives = Directory.GetLogicalDrives();

			for (int i = 0; i < drives.Length; i++) {
				if (drives[i] == "A:\\" || drives[i] == "B:\\") {
					continue;
				}

				// Removes the trailing backslash, so "C:\" becomes "C:". That text is the node's
				// text and so starts every FullPath below it.
				drives[i] = drives[i].Remove(2, 1);
				DirTreeNode driveNode = new DirTreeNode(drives[i]);

				if (Directory.Exists(driveNode.Text)) {
					Nodes.Add(driveNode);
				}

				driveNode.AddSubNodes(driveNode);
			}

			EndUpdate();
		}

		protected virtual void OnDiagEvent(DiagEventArgs e) {
			if (DiagEvent != null) {
				DiagEvent(this, e);
			}
		}

		/// <summary>
		/// Before a node opens, each of its folder children gets its own children loaded so it
		/// shows an expand sign. Nodes that already have children are skipped, as are files and
		/// drive nodes (Type HD).
		/// </summary>
		private void PopulateSubnodes(object sender, TreeViewCancelEventArgs e) {
			Cursor.Current = Cursors.WaitCursor;
			DirTreeNode selected = (DirTreeNode)e.Node;

			BeginUpdate();
			foreach (DirTreeNode tn in selected.Nodes) {
				if (tn.Nodes.Count != 0 || tn.Type != FOLDER) {
					continue;
				}

				selected.AddSubNodes(tn);
			}

			EndUpdate();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Loads a folder node's own children only if it has none yet, so a repeat call does
		/// nothing.
		/// </summary>
		public void PopulateSubnodes(DirTreeNode tn) {
			BeginUpdate();

			if (tn.Nodes.Count == 0 && tn.Type == FOLDER) {
				tn.AddSubNodes(tn);
			}

			EndUpdate();
		}

		private void tallyCheck_Uncheck(object sender, TreeViewEventArgs e) {
			// Unchecking: checked ancestors are cleared silently and their still-checked children
			// are listed in their place. With the handler back on, each direct child is then
			// cleared, which runs this handler again and spreads the clearing down the subtree.
			if (!e.Node.Checked) {
				UncheckedNodes.Add(e.Node);
				CheckedNodes.Remove(e.Node);
				ToggleAfterCheckEvent(OFF);
				UncheckParents(e.Node);
				ToggleAfterCheckEvent(ON);

				foreach (DirTreeNode tn in e.Node.Nodes) {
					tn.Checked = false;
				}
			} else {
				// The handler stays off for the whole checking branch, so descendants and promoted
				// parents don't trigger it again.
				ToggleAfterCheckEvent(OFF);
				CheckedNodes.Add(e.Node);
				UncheckedNodes.Remove(e.Node);
				CheckChildren(e.Node);
				// With a drive at level 0, checking C:\Users\Bob\Docs (level 3) can promote Bob,
				// but checking C:\Users\Bob (level 2) starts no promotion.
				if (e.Node.Level > 2) {
					CheckParents(e.Node);
				}
				ToggleAfterCheckEvent(ON);
			}
		}

		/// <summary>
		/// Calls must be paired OFF then ON; attaching twice would make each check run the handler
		/// twice.
		/// </summary>
		public void ToggleAfterCheckEvent(bool state) {
			if (state) {
				AfterCheck += new TreeViewEventHandler(tallyCheck_Uncheck);
			} else {
				AfterCheck -= new TreeViewEventHandler(tallyCheck_Uncheck);
			}
		}

		/// <summary>
		/// For example, if Docs is checked and the user unchecks Docs\a, Docs is cleared and its
		/// remaining checked children are listed instead. The same then happens for Docs' parent if
		/// it was checked.
		/// </summary>
		private void UncheckParents(TreeNode node) {
			if (node.Parent != null && node.Parent.Checked) {
				CheckedNodes.Remove(node.Parent);
				UncheckedNodes.Add(node.Parent);
				node.Parent.Checked = false;
				// The children that stay checked are listed in the parent's place.
				foreach (DirTreeNode tn in node.Parent.Nodes) {
					if (tn.Checked) {
						CheckedNodes.Add(tn);
					}
				}
				UncheckParents(node.Parent);
			}
		}

		/// <summary>
		/// Carries one failure: the method name, the path being read, the exception type name and
		/// the exception message.
		/// </summary>
		public class DiagEventArgs : EventArgs {
			private readonly string details;
			private readonly string diagEvent;
			private readonly string method;
			private readonly string section;

			public DiagEventArgs(string method, string section,
				string diagEvent, string details) {
				this.method = method;
				this.section = section;
				this.diagEvent = diagEvent;
				this.details = details;
			}

			public string Details => this.details;

			public string Event => this.diagEvent;

			public string Method => this.method;

			public string Section => this.section;
		}

		public class DirTreeNode : TreeNode {
			private readonly string name;
			private readonly int type;

			/// <summary>
			/// Used for drive roots, so Type stays 0 (HD) and TreeName stays null.
			/// </summary>
			public DirTreeNode(string path) : base(path) {
			}

			/// <summary>
			/// The node text is only the last path part (C:\Users becomes Users), while TreeName
			/// keeps the full path.
			/// </summary>
			private DirTreeNode(string name, int type) :
				base(new FileInfo(name).Name) {
				this.name = name;
				this.type = type;
			}

			public string TreeName => this.name;

			public int Type => this.type;

			/// <summary>
			/// Fills the node passed in, not this instance, with its folders first and then its
			/// files.
			/// </summary>
			public void AddSubNodes(DirTreeNode node) {
				ArrayList dirs = new ArrayList();
				ArrayList files = new ArrayList();

				try {
					// A bare drive text such as "C:" gets a backslash, so the root is listed
					// instead of that drive's current directory.
					string path = node.FullPath.Length >= 3 ?
						node.FullPath : node.FullPath + "\\";
					string[] entries = Directory.GetFileSystemEntries(path);

					for (int i = 0; i < entries.Length; i++) {
						string entry = entries[i];

						// Directories whose full path contains one of these names are left out;
						// the match is case-sensitive and can fall anywhere in the path.
						if ((File.GetAttributes(entry) & FileAttributes.Directory) ==
							0) {
							files.Add(new DirTreeNode(entry, FILE));
						} else if (!entry.Contains("System Volume Information") &&
							!entry.Contains("Recycler") &&
								!entry.Contains("$Recycle.Bin")) {
							dirs.Add(new DirTreeNode(entry, FOLDER));
						}
					}

					// Nodes are added only after every entry has been read, so an error while
					// listing leaves the node with no children. New children take the parent's
					// check state, in line with a checked node covering its subtree.
					foreach (DirTreeNode dir in dirs) {
						dir.ImageIndex = FOLDER;
						if (node != null && node.Checked) {
							dir.Checked = true;
						}

						if (node != null && !node.Checked) {
							dir.Checked = false;
						}

						node.Nodes.Add(dir);
					}

					foreach (DirTreeNode file in files) {
						file.ImageIndex = FILE;
						if (node != null && node.Checked) {
							file.Checked = true;
						}

						if (node != null && !node.Checked) {
							file.Checked = false;
						}

						node.Nodes.Add(file);
					}
				} catch (Exception exception) {
					// A node in no FolderTree yet (a drive that GetDrives did not add) has no one
					// to tell.
					FolderTree tree = node.TreeView as FolderTree;

					if (tree != null) {
						tree.OnDiagEvent(new DiagEventArgs("AddSubNodes", node.FullPath,
							exception.GetType().Name, exception.Message));
					}
				}
			}
		}
	}

	/// <summary>
	/// Typed accessors for the same FTPBackup.Icons resources that GenerateIcons loads by name. The
	/// ResourceManager is created on first use and reused after that.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class Icons {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Icons() { }

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FTPBackup.Icons", typeof(Icons).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				// A null culture makes lookups use the current UI culture.
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		/// <summary>
		///   Looks up a localized resource of type System.Drawing.Icon.
		/// </summary>
		internal static System.Drawing.Icon files {
			get {
				object obj = ResourceManager.GetObject("files", resourceCulture);
				return ((System.Drawing.Icon)(obj));
			}
		}

		/// <summary>
		///   Looks up a localized resource of type System.Drawing.Icon.
		/// </summary>
		internal static System.Drawing.Icon folder {
			get {
				object obj = ResourceManager.GetObject("folder", resourceCulture);
				return ((System.Drawing.Icon)(obj));
			}
		}

		/// <summary>
		///   Looks up a localized resource of type System.Drawing.Icon.
		/// </summary>
		internal static System.Drawing.Icon hd {
			get {
				object obj = ResourceManager.GetObject("hd", resourceCulture);
				return ((System.Drawing.Icon)(obj));
			}
		}
	}
}
