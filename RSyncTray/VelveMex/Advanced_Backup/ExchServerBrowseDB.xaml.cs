using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Aga.Controls.Tree;
using RSyncTray;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Browses the vault's advanced backups for a backed-up Exchange database or mailbox file. A
    /// pick is accepted only when its vault path contains the name given (a set prefix such as
    /// "BL_", or the backup set folder "IDExchBrickBkset"). ShowDialog returns true with the pick in
    /// SelectedDBNode and the local folder to restore into in TempRestorePath.
    /// </summary>
    public partial class ExchServerBrowseDB : Window
    {
        public Node SelectedDBNode = null;
        public string TempRestorePath = string.Empty;

        private readonly string pathFilter;
        private readonly string rootPath;
        private readonly TreeModel _model = new TreeModel();

        /// <summary>
        /// vaultPath is the vault folder to start in, ending with '/'; empty starts at this
        /// computer's advanced backups.
        /// </summary>
        public ExchServerBrowseDB(string sFilter, string vaultPath)
        {
            InitializeComponent();
            pathFilter = sFilter;
            rootPath = string.IsNullOrEmpty(vaultPath) ? "backup/" + App.user.username + "/" + Environment.MachineName + "/Advanced Backup/" : vaultPath;
            TempRestorePathTB.Text = Path.GetPathRoot(Environment.SystemDirectory) + "BriveDorVaultCache\\";
            DBTreeView.Model = _model;
            DBTreeView.Expanding += DBTreeView_Expanding;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AddListing(_model.Nodes, rootPath);
        }

        /// <summary>A folder's entries are fetched the first time it is opened, as in the restore browser.</summary>
        private void DBTreeView_Expanding(object sender, TreeViewAdvEventArgs e)
        {
            Node node = e.Node.Tag as Node;
            if (node != null && node.Nodes.Count == 0)
            {
                AddListing(node.Nodes, node.Path);
            }
        }

        /// <summary>
        /// Lists one vault folder the way RestoreBrowser does: rsync_l --list-only against the
        /// user's rsync module with the same password file, each line "type size date time name".
        /// Folder paths end with '/', file paths do not.
        /// </summary>
        private void AddListing(Collection<Node> target, string remotePath)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                PRIVILEGEENABLED.GiveRestorePrivilege();
                App.SetFileAccessControl(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass");
                ProcessStartInfo startInfo = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe",
                    " --list-only --password-file=" + RestoreBrowser.GetRsyncPassword() + "\"" + "  " + "\"" + App.user.username + "@" + App.user.ipAddress + "::" + remotePath + "\"");
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                startInfo.CreateNoWindow = true;
                using (Process process = Process.Start(startInfo))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        string[] parts = Regex.Split(line.Trim(), "[ ]{1,}");
                        if (parts.Length < 5 || line.Contains("total size"))
                        {
                            continue;
                        }
                        string name = string.Join(" ", parts.Skip(4));
                        if (!name.StartsWith("."))
                        {
                            Node child = new Node(name);
                            child.IsLeaf = !parts[0].StartsWith("d");
                            child.Path = remotePath + name + (child.IsLeaf ? string.Empty : "/");
                            target.Add(child);
                        }
                    }
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [ExchServerBrowseDB listing of " + remotePath + "] [ " + ex.Message + " ]");
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void BrowseTempPath_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TempRestorePathTB.Text = dialog.SelectedPath;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Node node = DBTreeView.SelectedNode == null ? null : DBTreeView.SelectedNode.Tag as Node;
            if (node == null || !node.Path.Contains(pathFilter))
            {
                MessageBox.Show("Select a backed-up database or mailbox to restore", "BriveDor Vault", MessageBoxButton.OK);
                return;
            }
            try
            {
                TempRestorePath = TempRestorePathTB.Text.Trim().TrimEnd('\\') + "\\";
                Directory.CreateDirectory(TempRestorePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BriveDor Vault", MessageBoxButton.OK);
                return;
            }
            SelectedDBNode = node;
            DialogResult = true;
        }
    }
}
