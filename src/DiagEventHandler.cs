/*
 * Declares the handler signature for diagnostic reports carried in FolderTree.DiagEventArgs.
 */
namespace FTPBackup {
	public delegate void DiagEventHandler(object sender, FolderTree.DiagEventArgs e);
}
