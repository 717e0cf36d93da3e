namespace FTPBackup {
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Hosts one FolderTree in a window. With no argument it lists the drives (Windows only);
	/// with a folder it shows that folder where a drive would stand.
	/// </summary>
	public static class Program {
		[STAThread]
		public static void Main(string[] args) {
			Form form = new Form();
			FolderTree tree = new FolderTree();

			tree.Dock = DockStyle.Fill;
			tree.CheckBoxes = true;
			tree.DiagEvent += delegate(object sender, FolderTree.DiagEventArgs e) {
				Console.WriteLine("DiagEvent: " + e.Method + " " + e.Section + " " + e.Event + ": " + e.Details);
			};
			form.Controls.Add(tree);

			if (args.Length == 0) {
				tree.GetDrives();
			} else {
				FolderTree.DirTreeNode root = new FolderTree.DirTreeNode(args[0]);
				tree.Nodes.Add(root);
				root.AddSubNodes(root);
			}

			Application.Run(form);

			foreach (TreeNode node in tree.CheckedNodes) {
				Console.WriteLine("Checked: " + node.FullPath);
			}
			foreach (TreeNode node in tree.UncheckedNodes) {
				Console.WriteLine("Unchecked: " + node.FullPath);
			}
		}
	}
}
