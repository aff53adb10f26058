using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalmeFen;
using CalmeFen.ExchServer;
using CalmeFen.SQLServer;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Interaction logic for SQLRestore.xaml: the restore window of the advanced backups. As
    /// SQLRestore it restores SQL Server dump files (SQLServerClass.ParseSQLDMP / RestoreDB); as
    /// ExServerRestore (its subclass) the same view restores a full-server Exchange backup through
    /// its Exchange list (ExchClass.DoExchangeRestore).
    /// </summary>
    public partial class SQLRestore : Window
    {
        private readonly bool isExchange;
        private readonly string serverName = string.Empty;
        private readonly string userName = string.Empty;
        private readonly string password = string.Empty;
        private SQLServerClass sqlServer;
        private ExchClass exchange;
        private string exchVersion = string.Empty;
        /// <summary>Parsed dump headers, by dump file path, so a dump is read once per window.</summary>
        private readonly Dictionary<string, AdvanceBackup.DMPDetails> dumps = new Dictionary<string, AdvanceBackup.DMPDetails>();

        /// <summary>
        /// SQL Server restore for the given connection. With a backup set name, the set's dump folder
        /// (its temporary backup location plus IDSQLBackup) is opened at once.
        /// </summary>
        public SQLRestore(string Servername, string Username, string Password, string Backupsetname)
        {
            InitializeComponent();
            serverName = Servername;
            userName = Username;
            password = Password;
            sqlServer = new SQLServerClass();
            SL.Text = "SQL Server Restore";
            RestoreExSDBGrid.Visibility = Visibility.Collapsed;
            SQLDBRestoreListView.SelectionMode = SelectionMode.Extended;
            Restore.IsEnabled = false;
            if (!string.IsNullOrEmpty(Backupsetname))
            {
                string localPath, selectedDb;
                RSyncTray.XMLINFO.SQLBackusetXMLRead(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\SQL\\" + Backupsetname + "_Backupset.xml", out localPath, out selectedDb);
                if (!string.IsNullOrEmpty(localPath) && localPath != "0")
                {
                    LoadBackupLocation(localPath.TrimEnd('\\') + "\\" + SQLServerClass.SQL_BKP_FOLDER);
                }
            }
        }

        /// <summary>
        /// Exchange full-server restore (ExServerRestore). With a backup set name, the set's backup
        /// folder (its temporary backup location plus BriveDorExchBackupset, where the backup writes
        /// ExchBackupINI.ini) is opened at once.
        /// </summary>
        protected SQLRestore(bool IsEdit, string Backupsetname)
        {
            InitializeComponent();
            isExchange = true;
            exchange = new ExchClass();
            SL.Text = "Exchange Server Restore";
            SQLDBVersionGrid.Visibility = Visibility.Collapsed;
            RestoreSQLDBGrid.Visibility = Visibility.Collapsed;
            // A full-server restore puts the stores back on the server they were backed up from.
            RestoreLocationTB.Visibility = Visibility.Collapsed;
            BrowseRestoreExSDB.Visibility = Visibility.Collapsed;
            ExSDBRestoreListView.SelectionMode = SelectionMode.Extended;
            Restore.IsEnabled = false;
            if (IsEdit && !string.IsNullOrEmpty(Backupsetname))
            {
                string localPath, selectedDb;
                RSyncTray.XMLINFO.ExServerBackusetXMLRead(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\" + Backupsetname + "_Backupset.xml", out localPath, out selectedDb);
                if (!string.IsNullOrEmpty(localPath) && localPath != "0")
                {
                    LoadBackupLocation(localPath.TrimEnd('\\') + "\\BriveDorExchBackupset");
                }
            }
        }

        /// <summary>
        /// Shows what the backup folder holds: its SQL dump files, or the Exchange databases of the
        /// backup's ExchBackupINI.ini (storage groups before Exchange 2010).
        /// </summary>
        private void LoadBackupLocation(string path)
        {
            BackupLocationTB.Text = path;
            if (!Directory.Exists(path))
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (!isExchange)
                {
                    SQLDBRestoreListView.Items.Clear();
                    SQLDBVersionListView.Items.Clear();
                    foreach (string dump in Directory.GetFiles(path, "*.dmp"))
                    {
                        SQLDBRestoreListView.Items.Add(Path.GetFileName(dump));
                    }
                }
                else
                {
                    ExSDBRestoreListView.Items.Clear();
                    // Restore mode reads the ini saved with the backup and records the version and
                    // the backed-up server's name in brivedor.ini.
                    Hashtable exchData = exchange.LoadExchange(false, path, false);
                    Util ini = new Util(Util.GetLocalPath(), string.Empty);
                    string exchServerName = string.Empty;
                    ini.ReadUserProfile(Util.GetLocalPath(), "\\IBCOMMON\\brivedor.ini", "BriveDor", "ExchVersion", ref exchVersion);
                    ini.ReadUserProfile(Util.GetLocalPath(), "\\IBCOMMON\\brivedor.ini", "BriveDor", "ExchServerName", ref exchServerName);
                    if (exchData != null)
                    {
                        IEnumerable<string> names;
                        if (exchVersion == "2010" || exchVersion == "2013")
                        {
                            names = exchData.Values.Cast<object>().SelectMany(v => v.ToString().Split('\b'));
                        }
                        else
                        {
                            object groups = exchData[exchServerName];
                            names = groups == null ? new string[0] : groups.ToString().Split('#');
                        }
                        foreach (string name in names.Where(n => n != string.Empty).Distinct())
                        {
                            ExSDBRestoreListView.Items.Add(name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RSyncTray.LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Restore - LoadBackupLocation] [ " + ex.Message + " ]");
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private static string BrowseFolder(string description)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = description;
            return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            List<string> selected = (isExchange ? ExSDBRestoreListView : SQLDBRestoreListView).SelectedItems.Cast<string>().ToList();
            Mouse.OverrideCursor = Cursors.Wait;
            string result;
            try
            {
                result = isExchange ? RestoreExchange(selected) : RestoreSQL(selected);
            }
            catch (Exception ex)
            {
                RSyncTray.LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Restore_Click] [ " + ex.Message + " ]");
                result = "Restore failed.";
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            MessageBox.Show(result, "BriveDor Vault", MessageBoxButton.OK);
        }

        /// <summary>
        /// Restores the selected dumps. A restore location moves the database's data and log files
        /// into that folder; without one they go where the server already keeps that database.
        /// </summary>
        private string RestoreSQL(List<string> selectedNames)
        {
            List<string> dumpPaths = selectedNames.Select(n => BackupLocationTB.Text.TrimEnd('\\') + "\\" + n).ToList();
            List<AdvanceBackup.DMPDetails> details = new List<AdvanceBackup.DMPDetails>();
            foreach (string dumpPath in dumpPaths)
            {
                AdvanceBackup.DMPDetails dmp = ReadDump(dumpPath);
                if (dmp == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(RestoreLocationTB.Text.Trim()))
                {
                    string folder = RestoreLocationTB.Text.Trim().TrimEnd('\\') + "\\";
                    dmp.sRstDataPath = folder + Path.GetFileName(dmp.sDMPDataPath);
                    dmp.sRstLogPath = folder + Path.GetFileName(dmp.sDMPLogPath);
                }
                details.Add(dmp);
            }
            List<AdvanceBackup.SQLRestoreStatus> status = sqlServer.RestoreDB(serverName, userName, password, details, dumpPaths);
            if (status == null || status.Count == 0)
            {
                return "Restore failed.";
            }
            return string.Join(Environment.NewLine, status.Select(s => Path.GetFileName(s.DBName) + ": " + s.Status));
        }

        private string RestoreExchange(List<string> selected)
        {
            // DoExchangeRestore takes the backup folder, then the database list (2010/2013) or, for
            // older versions, the target server (empty: the backed-up one) and the selected
            // storage groups.
            object[] args = new object[] { BackupLocationTB.Text.TrimEnd('\\'), exchVersion == "2010" || exchVersion == "2013" ? (object)selected : string.Empty, selected.ToArray() };
            return exchange.DoExchangeRestore(args) ? "Exchange Server restore completed." : "Exchange Server restore failed.";
        }

        /// <summary>The dump's header (its database, data and log files), read once.</summary>
        private AdvanceBackup.DMPDetails ReadDump(string dumpPath)
        {
            if (!dumps.ContainsKey(dumpPath))
            {
                dumps[dumpPath] = sqlServer.ParseSQLDMP(dumpPath, serverName, userName, password);
            }
            return dumps[dumpPath];
        }

        private void BrowseRestoreExSDB_Click(object sender, RoutedEventArgs e)
        {
            string folder = BrowseFolder("Select the restore location");
            if (folder != null)
            {
                RestoreLocationTB.Text = folder;
            }
        }

        /// <summary>Shows, for each selected dump, the database and files it holds.</summary>
        private void SQLDBRestoreListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restore.IsEnabled = SQLDBRestoreListView.SelectedItems.Count > 0;
            SQLDBVersionListView.Items.Clear();
            foreach (string name in SQLDBRestoreListView.SelectedItems)
            {
                AdvanceBackup.DMPDetails dmp = ReadDump(BackupLocationTB.Text.TrimEnd('\\') + "\\" + name);
                if (dmp != null)
                {
                    SQLDBVersionListView.Items.Add(dmp.sRstDataBaseName + ":  " + dmp.sDMPDataPath + "  " + dmp.sDMPLogPath);
                }
            }
        }

        private void BrowseExSDB_Click(object sender, RoutedEventArgs e)
        {
            string folder = BrowseFolder("Select the backup location");
            if (folder != null)
            {
                LoadBackupLocation(folder);
            }
        }

        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }

        private void ExSDBRestoreListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restore.IsEnabled = ExSDBRestoreListView.SelectedItems.Count > 0;
        }

        /// <summary>Lets the opener show a restore window again.</summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (isExchange)
            {
                RSyncTray.App.isExSRestoreOpen = false;
            }
            else
            {
                RSyncTray.App.isSQLRestoreOpen = false;
            }
        }
    }
}
