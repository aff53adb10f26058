using System;
using System.IO;
using System.Collections;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using RSyncTray;
using System.Security.Principal;
using System.IO.Pipes;
using CalmeFen;

namespace VelveMex.Advanced_Backup
{
    public partial class ExServerBrickLevelRestore : Window
    {
        /// <summary>
        /// Tree model rebuilt by each Fill method and bound to ExchangeBrickTreeView; its single
        /// root node carries the configured server name.
        /// </summary>
        Aga.Controls.Tree.TreeModel _model = null;
        /// <summary>
        /// Maps the server name to a separator-joined list of database names, and each database
        /// name to a separator-joined list of mailbox names; read by the two Fill methods.
        /// </summary>
        System.Collections.Hashtable BrickDBData = null;

        /// <summary>
        /// Text and backslash-joined path of the node last selected in the tree; both are cleared
        /// again when the server root is picked.
        /// </summary>
        public string SelectedNode = string.Empty;
        public string SelectedNodeFullPath = string.Empty;
        /// <summary>
        /// Restore items keyed by name; the value is true for a single .pst file and false for a
        /// whole set. It is written out by writeRestoreListInXML before the download.
        /// Dictionary.Add throws on a repeated key, so the same name cannot be queued twice.
        /// </summary>
        public Dictionary<String, bool> FinalRestoreList = new Dictionary<string, bool>();
        /// <summary>
        /// Number of files whose rsync progress line reached exactly 100%; reset when the window
        /// loads, raised on the UI thread inside the output handler's dispatcher call, and logged
        /// as the file count.
        /// </summary>
        long downloadCount = 0;

        /// <summary>
        /// Either the backup set name passed to the constructor or the text of the node chosen in
        /// the browse dialog. DownloadAndRestore checks it for '.pst' to choose between restoring
        /// one file and scanning a downloaded folder.
        /// </summary>
        private string ExBLBackupSetName = string.Empty;
        /// <summary>
        /// Name placed in the per-day log file name; for a .pst item it is also the marker after
        /// which the remote mailbox path is cut out of the queued path.
        /// </summary>
        private string ExBLBackupSetNameLog = string.Empty;
        /// <summary>
        /// Full vault path of the chosen node, written to the log when the download starts.
        /// </summary>
        private string ESBLActualPath = string.Empty;
        /// <summary>
        /// Folder for the per-day restore logs, under the roaming application data folder and the
        /// trimmed user name; built once when the window object is created.
        /// </summary>
        string ESBLRestoreLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\" + RSyncTray.App.user.username.Trim() + "\\Adv Log";
        /// <summary>
        /// Remote paths handed one by one to rsync. It is cleared at the end of DownloadAndRestore,
        /// so a later Restore1_Click with nothing newly added only shows the selection message.
        /// </summary>
        public List<string> FinalRestorePathList = new List<string>();
        string strPstName = string.Empty;

        /// <summary>
        /// Written on the UI thread by the cancel and abort handlers and read by the download loop
        /// on the worker thread; Restore1_Click resets it to false before a new run.
        /// </summary>
        bool RestoreCancelled = false;

        /// <summary>
        /// Local folder that rsync writes into, taken from the browse dialog's temporary path or
        /// from RestorePath.Text. DownloadAndRestore appends the set name to it directly, so it has
        /// to end with a backslash for the local .pst paths to line up.
        /// </summary>
        private string LocalRestoreLocation = string.Empty;
        /// <summary>
        /// Id of the rsync process most recently started by CallRestoreCommand.
        /// </summary>
        private int currentProcessID;
        
        /// <summary>
        /// Set by either output handler whenever a line arrives, and cleared each second by the
        /// polling loop in CallRestoreCommand; it drives the inactivity timeout.
        /// </summary>
        private bool dataReceived;
        /// <summary>
        /// Set whenever rsync writes a line to standard error.
        /// </summary>
        private bool errorReceived;
        /// <summary>
        /// Full name of the file rsync is now transferring, kept whole for the success log entry.
        /// </summary>
        string originalString = string.Empty;
        /// <summary>
        /// The same name cut to its last 50 characters behind an ellipsis, for the progress text.
        /// </summary>
        private string currentRestoringFile = string.Empty;
        
        /// <summary>
        /// Keeps the tree data and the set name, then builds the tree before the window is shown. A
        /// non-empty Backupsetname makes Window_Loaded open the browse dialog inside that set's
        /// vault path instead of at the top level.
        /// </summary>
        public ExServerBrickLevelRestore(System.Collections.Hashtable BrickData, bool IsEdit = false, string Backupsetname = "")
        {
            InitializeComponent();

            this.BrickDBData = BrickData;
            this.ExBLBackupSetName = Backupsetname;
            LoadBrickLevelTreeView();
        }

        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the application-wide open flag before closing, so another instance of this
            // window can be opened later.
            App.isESBLRestoreOpen = false;
            base.Close();
        }

        /// <summary>
        /// Adds one more item chosen from a browse dialog rooted at the given node name. Any
        /// failure, including a repeated name, is only logged.
        /// </summary>
        private void BrowseExSDB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExchServerBrowseDB exBrowse = new ExchServerBrowseDB("IDExchBrickBkset", "");
                exBrowse.Owner = this;
                exBrowse.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                exBrowse.ShowInTaskbar = false;
                if (exBrowse.ShowDialog() == true)
                {
                    Aga.Controls.Tree.Node sel_Node = exBrowse.SelectedDBNode;
                    string SelectedNodeFullPath = sel_Node.Path;
                    // If the path lacks the marker, IndexOf returns -1 and Substring throws; the
                    // catch below logs it, and nothing is queued because both Adds come later.
                    int index = SelectedNodeFullPath.IndexOf("IDExchBrickBkset");
                    string cleanPath = SelectedNodeFullPath.Substring(index);
                    cleanPath = cleanPath.Replace("IDExchBrickBkset", "");

                    // The name is added before the path, so a repeated name throws here and the
                    // path list stays unchanged.
                    this.FinalRestoreList.Add(sel_Node.Text, true);
                    this.FinalRestorePathList.Add(sel_Node.Path);
                    strPstName = sel_Node.Text;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in BrowseExSDB_Click] " + ex.ToString());
            }
        }       

        /// <summary>
        /// An indeterminate state produced by a click is turned into unchecked, so a node the user
        /// sets is never left indeterminate. The new state is then pushed down to the descendants
        /// and summarised upward.
        /// </summary>
        private void NodeCheckBox_CheckStateChanged(object sender, Aga.Controls.Tree.TreePathEventArgs e)
        {
            if (e.Path.LastNode != null)
            {
                if ((e.Path.LastNode as Aga.Controls.Tree.Node).CheckState == System.Windows.Forms.CheckState.Indeterminate)
                {
                    (e.Path.LastNode as Aga.Controls.Tree.Node).CheckState = System.Windows.Forms.CheckState.Unchecked;
                }
                // Children first, then parents: ParentCheck reads the children's states, so this
                // order lets the parent summary reflect what ChildChecks has just set.
                ChildChecks(e.Path.LastNode as Aga.Controls.Tree.Node);
                ParentCheck(e.Path.LastNode as Aga.Controls.Tree.Node);
            }
        }

        /// <summary>
        /// Recursively copies the node's check state to every descendant. An indeterminate node
        /// leaves its children as they are, and any exception is swallowed.
        /// </summary>
        public void ChildChecks(Aga.Controls.Tree.Node SelParentNode)
        {
            if (!(SelParentNode.IsLeaf))
            {
                try
                {
                    if (SelParentNode != null)
                    {
                        System.Windows.Forms.CheckState tag = SelParentNode.CheckState;
                        if (tag != System.Windows.Forms.CheckState.Indeterminate)
                        {
                            for (int i = 0; i < SelParentNode.Nodes.Count; i++)
                            {
                                Aga.Controls.Tree.Node Child_Node = SelParentNode.Nodes[i];
                                if (Child_Node != null)
                                {
                                    Child_Node.CheckState = tag;
                                }
                                if (!(SelParentNode.Nodes[i].IsLeaf))
                                {
                                    ChildChecks(SelParentNode.Nodes[i]);
                                }
                            }
                        }
                    }
                }
                catch (Exception vEx)
                {

                }
            }
        }

        /// <summary>
        /// Recomputes the parent's state from its direct children and recurses up to the root. All
        /// checked makes it checked, some checked makes it indeterminate, all unchecked makes it
        /// unchecked, and an indeterminate child makes it indeterminate straight away. Example:
        /// three siblings with two checked and one unchecked give CheckedCount 2 of 3, so the
        /// parent becomes indeterminate.
        /// </summary>
        public void ParentCheck(Aga.Controls.Tree.Node SelNode)
        {
            try
            {
                int i;
                int CheckedCount = 0;
                int UnCheckedCount = 0;
                if (SelNode.Parent != null)
                {
                    for (i = 0; i < SelNode.Parent.Nodes.Count; i++)
                    {
                        Aga.Controls.Tree.Node ChildNode = SelNode.Parent.Nodes[i];
                        // An indeterminate child settles the parent at once and ends the count
                        // loop; the branches below then run on the counts gathered up to that
                        // point.
                        if (ChildNode.CheckState == System.Windows.Forms.CheckState.Indeterminate)
                        {
                            SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                            ParentCheck(SelNode.Parent);
                            break;
                        }
                        if (ChildNode.CheckState == System.Windows.Forms.CheckState.Checked)
                        {
                            CheckedCount = CheckedCount + 1;
                        }
                        if (ChildNode.CheckState == System.Windows.Forms.CheckState.Unchecked)
                        {
                            UnCheckedCount = UnCheckedCount + 1;
                        }
                    }

                    // With no indeterminate child, every child is either checked or unchecked, so
                    // exactly one of these three branches applies.
                    if (CheckedCount == SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Checked;
                        ParentCheck(SelNode.Parent);
                    }
                    else if (CheckedCount > 0 && CheckedCount < SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                        ParentCheck(SelNode.Parent);
                    }
                    else if (UnCheckedCount == SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        ParentCheck(SelNode.Parent);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Runs on the worker thread for one downloaded .pst file. It clears the failure marker,
        /// calls RestoreExchBrickServer and then blocks, polling the status file until it holds
        /// 'completed'. The outcome goes to the status text through the dispatcher and to the
        /// per-day log.
        /// </summary>
        private void RestorePstToMailbox(string pstFilePath, string mailboxPath)
        {

            try
            {
                // The presence of this marker after the restore turns the result into a failure.
                // It is deleted first so that a file left from an earlier run is not read as this
                // run's result.
                string RestoreFailureFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\" + RSyncTray.App.user.username.Trim() + "\\IBCOMMON\\Restorefailure.txt";
                try
                {
                    if (File.Exists(RestoreFailureFile))
                        File.Delete(RestoreFailureFile);
                }
                catch (Exception exbackfailed)
                {
                    LogWriter.MakeLogEntry("[Exception-Brick Restorefailure Delete][ " + System.DateTime.Now.ToString() + " ][ " + exbackfailed.ToString() + " ]");
                }
                // An empty .pst path ends the call with a red message and no restore.
                if (string.IsNullOrEmpty(pstFilePath))
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        RestoreStatus.Text = "Select the PST file for restore";
                        RestoreStatus.Foreground = new SolidColorBrush(Colors.Red);
                    }));
                    return;
                }

                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    RestoreDetails.Visibility = System.Windows.Visibility.Hidden;
                    CancelRestore.Visibility = System.Windows.Visibility.Hidden;
                    RestoreStatus.Text = "Restoring " + mailboxPath + " ...";
                }));

                string ExchRestoreStatus;
                // Status file polled below, in the IBCOMMON folder under the path returned by
                // GetLocalPath; trailing backslashes are trimmed first so that only one separator
                // joins the parts.
                ExchRestoreStatus = GetLocalPath().TrimEnd(new char[] { '\\' }) + "\\IBCOMMON\\VaultRstStatus.txt";

                if (!string.IsNullOrEmpty(mailboxPath))
                {
                    // Deleted before the restore call so the loop below only reads text written
                    // for this request.
                    if (File.Exists(ExchRestoreStatus))
                        File.Delete(ExchRestoreStatus);
                    AdvBackupInterfaces adv = new AdvBackupInterfaces();
                    // The mailbox path is passed twice: once with forward slashes turned into
                    // backslashes and once as given.
                    adv.RestoreExchBrickServer(pstFilePath, mailboxPath.Replace('/', '\\'), mailboxPath);

                    string strReturnValue = string.Empty;
                    // Rereads the whole file whenever it exists and sleeps 200 ms only while it is
                    // missing. The loop has no time limit of its own and ends once the text
                    // contains 'completed'.
                    do
                    {
                        if (File.Exists(ExchRestoreStatus))
                        {
                            using (System.IO.TextReader tr = new StreamReader(ExchRestoreStatus))
                            {
                                strReturnValue = tr.ReadToEnd();
                                LogWriter.MakeLogEntry("[Ex-Brick RestoreStatus][ " + System.DateTime.Now.ToString() + "[ " + strReturnValue + " ]");
                                tr.Close();
                            }
                        }
                        else
                        {
                            Thread.Sleep(200);
                        }
                    } while (!strReturnValue.Contains("completed"));
                    
                    // The failure marker overrides whatever the status file said.
                    if (File.Exists(RestoreFailureFile))
                        strReturnValue = "completed error";

                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        // 'completed error' also contains 'completed', so the success branch has
                        // to exclude it explicitly.
                        if (strReturnValue.Contains("completed") && !strReturnValue.Contains("completed error"))
                        {
                            RestoreStatus.Text = "Restore Completed";
                            WriteESBLRestoreLog("[ Restore ] [ " + System.DateTime.Now.ToString() + " ] [ Restore Success for " + mailboxPath + " ]", ExBLBackupSetNameLog);
                        }
                        else if (strReturnValue.Contains("completed error"))
                        {
                            RestoreStatus.Text = "Restore failed. Click the ‘View Logs’ button for more details";
                            RestoreStatus.Foreground = new SolidColorBrush(Colors.Red);
                            WriteESBLRestoreLog("[ Restore ] [ " + System.DateTime.Now.ToString() + " ] [ Restore Failed for " + mailboxPath + " ]", ExBLBackupSetNameLog);
                        }
                    }));
                }
                else
                {
                    // An empty mailbox path only shows a red message.
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        RestoreStatus.Text = "Select the node for restore.";
                        RestoreStatus.Foreground = new SolidColorBrush(Colors.Red);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in LaunchRestoreThread] " + ex.ToString());
            }
        }

        /// <summary>
        /// DragMove throws when the left button is not held down, so the call is wrapped and a
        /// failure is only logged.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception - Window_MouseLeftButtonDown] [ " + ex.Message + " ]");
            }
        }

        #region "Common Methods"

        /// <summary>
        /// Win32 INI reader used by IniRead; it copies at most size characters, terminator
        /// included, into retVal.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key,
            string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key,
            string val, string filePath);

        /// <summary>
        /// The value is lower-cased before it is written, so reading it back returns the lower-case
        /// form.
        /// </summary>
        public void IniWrite(string section, string key, string value, string sFilePath)
        {
            WritePrivateProfileString(section, key, value.ToLower(), sFilePath);
        }

        /// <summary>
        /// Reads into a 255-character buffer. A missing file, section or key yields the empty
        /// default, and a longer value comes back cut to fit the buffer.
        /// </summary>
        public string IniRead(string section, string key, string sFilePath)
        {
            StringBuilder sTemp = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", sTemp, 255, sFilePath);
            return sTemp.ToString();
        }

        /// <summary>
        /// Returns the text of IBLocalAppPath.txt beside the running assembly, read as UTF-16. A
        /// missing or unreadable file gives an empty string, so callers then build paths that start
        /// at '\IBCOMMON'.
        /// </summary>
        public string GetLocalPath()
        {
            string LocalPathToDisplay = string.Empty;
            string strFilePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\IBLocalAppPath.txt";

            try
            {
                if (File.Exists(strFilePath))
                    LocalPathToDisplay = File.ReadAllText(strFilePath,Encoding.Unicode);
            }
            catch
            {
                LocalPathToDisplay = string.Empty;
            }

            return LocalPathToDisplay;
        }
        #endregion
       
        /// <summary>
        /// Resets the download count, then opens the browse dialog. With no set name it browses
        /// from the top using the 'BL_' prefix; with a name it opens at that set's vault path.
        /// Confirming queues the choice and starts the download thread, and cancelling closes this
        /// window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            downloadCount = 0;
            if (string.IsNullOrEmpty(ExBLBackupSetName))
            {
                ExchServerBrowseDB ExBrowse = new ExchServerBrowseDB("BL_", "");
                ExBrowse.Owner = this;
                ExBrowse.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                ExBrowse.ShowInTaskbar = false;
                if (ExBrowse.ShowDialog() == true)
                {
                    Aga.Controls.Tree.Node sel_Node = ExBrowse.SelectedDBNode;
                    string strTempRestorePath = ExBrowse.TempRestorePath;
                    
                    // A path that is already queued is ignored and no thread is started.
                    if (!FinalRestorePathList.Contains(sel_Node.Path))
                    {
                        // A .pst node queues only that file, with true in FinalRestoreList.
                        if (sel_Node.Text.ToLower().Contains(".pst"))
                        {
                            // The log name is the part three places before the file name. Example:
                            // 'r\SetX\db\box\x.pst' splits into five parts, and index 1 gives
                            // 'SetX'. With three or fewer parts the log name stays empty.
                            string[] strUserEmailSplit = sel_Node.Path.Replace('/', '\\').Split(new char[] { '\\' });
                            if (strUserEmailSplit.Length > 3)
                            {
                                ExBLBackupSetNameLog = strUserEmailSplit[strUserEmailSplit.Length - 4];
                            }
                            else
                            {
                                ExBLBackupSetNameLog = string.Empty;
                            }
                            ExBLBackupSetName = sel_Node.Text;
                            this.FinalRestoreList.Add(sel_Node.Text, true);
                        }
                        else
                        {
                            // Any other node is treated as a whole set, and its text serves as
                            // both the set name and the log name.
                            ExBLBackupSetName = sel_Node.Text;
                            ExBLBackupSetNameLog = ExBLBackupSetName;
                            this.FinalRestoreList.Add(ExBLBackupSetName, false);
                        }
                        LocalRestoreLocation = strTempRestorePath;
                        this.FinalRestorePathList.Add(sel_Node.Path);
                        ESBLActualPath = sel_Node.Path;
                        // The background thread keeps the dialog responsive, and because
                        // IsBackground is set it does not keep the process alive when the
                        // application exits.
                        Thread NewOperationThread = new Thread(DownloadAndRestore);
                        NewOperationThread.IsBackground = true;
                        NewOperationThread.Start();
                    }
                }
                else
                {
                    // Cancelling the browse dialog closes this window and clears the open flag.
                    App.isESBLRestoreOpen = false;
                    base.Close();
                }
            }
            else
            {
                ExBLBackupSetNameLog = ExBLBackupSetName;
                // Vault path of the set, for example 'backup/<user>/<machine>/Advanced
                // Backup/<set>/', where the browse dialog starts.
                string ExBrick_VaultBackupSetPath = "backup/" + RSyncTray.App.user.username + "/" + System.Environment.MachineName + "/Advanced Backup/" + ExBLBackupSetName + "/";
                string RestoreLocation = System.IO.Path.GetPathRoot(Environment.SystemDirectory) + "BriveDorVaultCache\\";
                try
                {
                    // The cache folder is created once and given full control for the current
                    // user; a failure is logged and the drive root is used instead.
                    if (!Directory.Exists(RestoreLocation))
                    {
                        Directory.CreateDirectory(RestoreLocation);
                        XMLINFO.SetFullControlPermissionsToCurrentUser(RestoreLocation);
                    }
                }
                catch (Exception exc)
                {
                    LogWriter.MakeLogEntry("[Exception - Brick Restore][ " + System.DateTime.Now.ToString() + " ] [Window_Loaded failed for : " + RestoreLocation + "][ " + exc.Message + " ]");
                    RestoreLocation = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                }
                ExchServerBrowseDB ExBrowse = new ExchServerBrowseDB("BL_", ExBrick_VaultBackupSetPath);
                ExBrowse.Owner = this;
                ExBrowse.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                ExBrowse.ShowInTaskbar = false;
                if (ExBrowse.ShowDialog() == true)
                {
                    Aga.Controls.Tree.Node sel_Node = ExBrowse.SelectedDBNode;
                    string strTempRestorePath = ExBrowse.TempRestorePath;
                    string strSelectedMailPath = string.Empty;
                    if (!FinalRestorePathList.Contains(strSelectedMailPath))
                    {
                        if (sel_Node.Text.ToLower().Contains(".pst"))
                        {
                            strSelectedMailPath = sel_Node.Path;

                            string[] strUserEmailSplit = sel_Node.Path.Replace('/', '\\').Split(new char[] { '\\' });
                            if (strUserEmailSplit.Length > 3)
                            {
                                ExBLBackupSetNameLog = strUserEmailSplit[strUserEmailSplit.Length - 4];
                            }
                            else
                            {
                                ExBLBackupSetNameLog = string.Empty;
                            }
                            ExBLBackupSetName = sel_Node.Text;
                            this.FinalRestoreList.Add(sel_Node.Text, true);
                        }
                        else
                        {                           
                            // A non-.pst node queues the whole set: the node path is cut just
                            // after the set name and one following separator. Example:
                            // 'backup/u/h/Advanced Backup/SetX/db/box' with set 'SetX' becomes
                            // 'backup/u/h/Advanced Backup/SetX/'.
                            strSelectedMailPath = sel_Node.Path.Substring(0, sel_Node.Path.IndexOf(ExBLBackupSetName) + ExBLBackupSetName.Length + 1);
                            this.FinalRestoreList.Add(ExBLBackupSetName, false);
                        }
                        LocalRestoreLocation = strTempRestorePath;
                        this.FinalRestorePathList.Add(strSelectedMailPath);
                        ESBLActualPath = sel_Node.Path;
                        Thread NewOperationThread = new Thread(DownloadAndRestore);
                        NewOperationThread.IsBackground = true;
                        NewOperationThread.Start();
                    }
                }
                else
                {
                    App.isESBLRestoreOpen = false;
                    base.Close();
                }
            }
        }

        /// <summary>
        /// Reads the server version and name from the INI file under IBCOMMON and chooses the
        /// parser. Versions 2003 and 2007 use '#'-separated lists, 2010 and 2013 use
        /// backspace-separated lists, and any other value leaves the tree unbuilt.
        /// </summary>
        private void LoadBrickLevelTreeView()
        {
            try
            {
                string LocalBrickExchData = GetLocalPath().TrimEnd(new char[] { '\\' }) + "\\IBCOMMON\\ExchBrickData.txt";
                string LocalBriveDorPath = GetLocalPath().TrimEnd(new char[] { '\\' }) + "\\IBCOMMON\\brivedor.ini";

                string strExchVersion = IniRead("BriveDor", "ExchVersion", LocalBriveDorPath);
                string strExchSrvName = IniRead("BriveDor", "ExchServerName", LocalBriveDorPath);
                if (strExchVersion == "2003" || strExchVersion == "2007")
                {
                    FillExchangeTreeView(strExchSrvName, BrickDBData);
                }
                else if (strExchVersion == "2010" || strExchVersion == "2013")
                {
                    FillExchBrickTreeView(strExchSrvName, BrickDBData);
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in LoadBrickLevelTreeView] " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a three-level tree: the server root, database nodes listed under the server's
        /// key, and mailbox nodes listed under each database's key. Each Path is the parent's path,
        /// a backslash and the node's text, for example 'SRV\DB1\Box'. Empty entries from doubled
        /// separators are skipped.
        /// </summary>
        private void FillExchBrickTreeView(string sServerName, System.Collections.Hashtable m_Exchdata)
        {
            try
            {
                _model = new Aga.Controls.Tree.TreeModel();

                Aga.Controls.Tree.Node SrvName_Node = new Aga.Controls.Tree.Node(sServerName);
                SrvName_Node.Path = sServerName;
                _model.Nodes.Add(SrvName_Node);
                // An empty table leaves the view without a model. A table without the server's key
                // makes ToString throw on null, and the catch logs it.
                if (m_Exchdata.Count > 0)
                {
                    string[] DBArray = m_Exchdata[sServerName].ToString().Split(new char[] { '\b' });
                    for (int i = 0; i < DBArray.Count(); i++)
                    {
                        if (DBArray[i] != string.Empty)
                        {
                            Aga.Controls.Tree.Node DB_Node = new Aga.Controls.Tree.Node(DBArray[i]);
                            DB_Node.Path = sServerName + "\\" + DB_Node.Text;
                            _model.Nodes[0].Nodes.Add(DB_Node);
                            // A database with no entry of its own in the table is added with no
                            // mailbox children.
                            if (m_Exchdata[DBArray[i]] != null)
                            {
                                string[] MBArray = m_Exchdata[DBArray[i]].ToString().Split(new char[] { '\b' });
                                for (int j = 0; j < MBArray.Count(); j++)
                                {
                                    if (MBArray[j] != string.Empty)
                                    {
                                        Aga.Controls.Tree.Node MB_Node = new Aga.Controls.Tree.Node(MBArray[j]);
                                        MB_Node.Path = DB_Node.Path + "\\" + MB_Node.Text;
                                        DB_Node.Nodes.Add(MB_Node);
                                    }
                                }
                            }
                        }
                    }
                    ExchangeBrickTreeView.Model = _model;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in FillExchBrickTreeView] " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the same tree as FillExchBrickTreeView, but every list is split on '#' instead of
        /// a backspace.
        /// </summary>
        private void FillExchangeTreeView(string sServerName, System.Collections.Hashtable m_Exchdata)
        {
            try
            {
                _model = new Aga.Controls.Tree.TreeModel();

                Aga.Controls.Tree.Node SrvName_Node = new Aga.Controls.Tree.Node(sServerName);
                SrvName_Node.Path = sServerName;
                _model.Nodes.Add(SrvName_Node);
                if (m_Exchdata.Count > 0)
                {
                    string[] DBArray = m_Exchdata[sServerName].ToString().Split(new char[] { '#' });
                    for (int i = 0; i < DBArray.Count(); i++)
                    {
                        if (DBArray[i] != string.Empty)
                        {
                            Aga.Controls.Tree.Node DB_Node = new Aga.Controls.Tree.Node(DBArray[i]);
                            DB_Node.Path = sServerName + "\\" + DB_Node.Text;
                            _model.Nodes[0].Nodes.Add(DB_Node);
                            if (m_Exchdata[DBArray[i]] != null)
                            {
                                string[] MBArray = m_Exchdata[DBArray[i]].ToString().Split(new char[] { '#' });
                                for (int j = 0; j < MBArray.Count(); j++)
                                {
                                    if (MBArray[j] != string.Empty)
                                    {
                                        Aga.Controls.Tree.Node MB_Node = new Aga.Controls.Tree.Node(MBArray[j]);
                                        MB_Node.Path = DB_Node.Path + "\\" + MB_Node.Text;
                                        DB_Node.Nodes.Add(MB_Node);
                                    }
                                }
                            }
                        }
                    }
                    ExchangeBrickTreeView.Model = _model;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in FillExchangeTreeView] " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens a fresh copy of the trace file with its associated program. The old copy is
        /// deleted first because File.Copy without overwrite throws when the target exists. If
        /// there is no source, the message 'No logs' is shown.
        /// </summary>
        private void ViewBackupLogs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string srcfile = GetLocalPath() + "\\IBCOMMON\\clusterMailtrace.txt";
                string tmpfile = GetLocalPath() + "\\IBCOMMON\\BrickLevelRestoreLog.txt";

                if (System.IO.File.Exists(tmpfile))
                    System.IO.File.Delete(tmpfile);

                if (System.IO.File.Exists(srcfile))
                    System.IO.File.Copy(srcfile, tmpfile);

                if (System.IO.File.Exists(tmpfile))
                    System.Diagnostics.Process.Start(tmpfile);
                else
                    System.Windows.MessageBox.Show("No logs", "BriveDor Vault");
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in ViewBackupLogs] " + ex.ToString());
            }
        }

        /// <summary>
        /// Stores the selected node's text and path and rejects server-level picks. The root, whose
        /// path equals the configured server name, clears the selection. A two-part path such as
        /// 'SRV\DB1', a database node, only shows the message and keeps the selection.
        /// </summary>
        private void ExchangeBrickTreeView_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                RestoreStatus.Text = string.Empty;
                Aga.Controls.Tree.TreeNodeAdv MyNode = ExchangeBrickTreeView.SelectedNode;
                if (MyNode != null)
                {
                    SelectedNodeFullPath = ((Aga.Controls.Tree.Node)MyNode.Tag).Path;
                    SelectedNode = ((Aga.Controls.Tree.Node)MyNode.Tag).Text;
                }

                string ExchServerName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");

                string[] CheckSlash = SelectedNodeFullPath.Split(new char[] { '\\' });

                if (SelectedNodeFullPath == ExchServerName)
                {
                    SelectedNodeFullPath = string.Empty;
                    SelectedNode = string.Empty;
                    System.Windows.MessageBox.Show("Server selection is not allowed to restore", "BriveDor Vault", System.Windows.MessageBoxButton.OK);
                }
                else if (CheckSlash.Count() == 2)
                {
                    System.Windows.MessageBox.Show("Server selection is not allowed to restore", "BriveDor Vault", System.Windows.MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in ExchangeBrickTreeView_SelectionChanged] " + ex.ToString());
            }
        }

        /// <summary>
        /// The chosen folder is shown in RestorePath, where Restore1_Click reads it, and is also
        /// saved to the common settings.
        /// </summary>
        private void BrowseButtonLocal_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog FBD1 = new System.Windows.Forms.FolderBrowserDialog();
            if (FBD1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                RestorePath.Text = FBD1.SelectedPath;
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteUserSelectedRestorePath(FBD1.SelectedPath);
                LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [Restore Location updated successfully --" + FBD1.SelectedPath + "]");
            }
        }

        /// <summary>
        /// Starts another download and restore pass over whatever is queued, into the folder shown
        /// in RestorePath.
        /// </summary>
        private void Restore1_Click(object sender, RoutedEventArgs e)
        {
            RestoreCancelled = false;
            if (FinalRestorePathList.Count > 0)
            {
                LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [Fetched Restore Items. Launching Restore.] ");
                this.LocalRestoreLocation = RestorePath.Text;
                Thread NewOperationThread = new Thread(DownloadAndRestore);
                NewOperationThread.IsBackground = true;
                NewOperationThread.Start();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Please select files / folders for restore", "BriveDor Vault");
            }
        }

        /// <summary>
        /// Worker-thread body. It writes the restore list and sets the in-progress flag, downloads
        /// each queued path with rsync, clears the flag, and then, unless the run was cancelled or
        /// failed, restores every resulting .pst file. It finishes by showing the log and close
        /// buttons.
        /// </summary>
        private void DownloadAndRestore()
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                BeforeBackupBottomBar.Visibility = System.Windows.Visibility.Hidden;
            }));

            try
            {
                // Writes the list and target folder, sets the in-progress flag to '1' and calls
                // SendEventToService; the 3-second pause follows that call.
                UserInfoXMLProcessor.writeRestoreListInXML(FinalRestoreList, LocalRestoreLocation);
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteRestoreInProgress("1");
                PreferencesView.SendEventToService();

                LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [Restore parameter updated in config file] ");
                Thread.Sleep(3000);

                WriteESBLRestoreLog("[ Download Initiated ] [ " + System.DateTime.Now.ToString() + " ] [ Vault Path: " + ESBLActualPath + " ]", ExBLBackupSetNameLog);
                bool downloaded = true;
                // Stops at the first cancelled or failed path. downloaded keeps the last result,
                // so a failure skips the .pst stage below.
                foreach (string restorePath in this.FinalRestorePathList)
                {
                    downloaded = CallRestoreCommand(restorePath, this.LocalRestoreLocation);
                    
                    if (RestoreCancelled == true)
                    {
                        LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [Restore Cancelled by user] ");
                        break;
                    }
                    else if (!downloaded)
                    {
                        LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Restore Failed] [ " + restorePath + " ]");
                        break;
                    }
                    else                    
                        LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [Restore Completed] [ " + restorePath + " ]");
                }
                WriteESBLRestoreLog("[ Download Complete ] [ " + System.DateTime.Now.ToString() + " ] [ File Count: " + downloadCount.ToString() + " ]", ExBLBackupSetNameLog);
                Thread.Sleep(3000);

                // Clears the flag, deletes RestoreListFile.txt and signals again, whether or not
                // the download succeeded.
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteRestoreInProgress("0");
                if (System.IO.File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\RestoreListFile.txt"))
                    System.IO.File.Delete(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\RestoreListFile.txt");
                PreferencesView.SendEventToService();
                LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [Restore parameter updated in config file] ");
                if (RestoreCancelled == false && downloaded)
                {
                    WriteESBLRestoreLog("[ Restore Initiated ] [ " + System.DateTime.Now.ToString() + " ]", ExBLBackupSetNameLog);
                    Dictionary<string, string> pstFilesMap = new Dictionary<string, string>();
                    // Single file: the mailbox path is whatever follows the log name and one
                    // separator, without '.pst'. Example: queued 'r/SetX/db/box.pst' with log name
                    // 'SetX' gives 'db/box', and the local file is LocalRestoreLocation plus
                    // 'box.pst'.
                    if (ExBLBackupSetName.Contains(".pst"))
                    {
                        string fileLocalPath = LocalRestoreLocation + ExBLBackupSetName;
                        string RemoteFilesPath = FinalRestorePathList[0].Substring(FinalRestorePathList[0].IndexOf(ExBLBackupSetNameLog) + ExBLBackupSetNameLog.Length + 1);
                        RemoteFilesPath = RemoteFilesPath.Replace(".pst", "");
                        pstFilesMap.Add(fileLocalPath, RemoteFilesPath);
                    }
                    else
                    {
                        string LocalFilesPath = LocalRestoreLocation + ExBLBackupSetName + "\\";
                        // Whole set: each local .pst under the set folder maps to its path
                        // relative to that folder, without '.pst' and with forward slashes.
                        // Example: 'C:\tmp\SetX\db\box.pst' gives 'db/box'.
                        foreach (string pstfile in Directory.GetFiles(LocalFilesPath, "*.pst", SearchOption.AllDirectories))
                        {
                            //Get the remote path from local path
                            string RemoteFilesPath = pstfile.Replace(LocalFilesPath, "");
                            RemoteFilesPath = RemoteFilesPath.Replace(".pst", "");
                            LogWriter.MakeLogEntry(" [ExBricketLevel] " + System.DateTime.Now.ToString() + "[ Restore ] " + pstfile + "   " + RemoteFilesPath);
                            RemoteFilesPath = RemoteFilesPath.Replace('\\', '/');
                            pstFilesMap.Add(pstfile, RemoteFilesPath);
                        }
                    }
                    // The wait indicator is shown only when at least one .pst file was found.
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        if (pstFilesMap.Count > 0)
                        {
                            WaitForRestore.Visibility = System.Windows.Visibility.Visible;
                        }
                    }));
                    // Files are restored one after another on this thread, and each waits in
                    // RestorePstToMailbox until its status file says 'completed'.
                    foreach (KeyValuePair<string, string> pstFile in pstFilesMap)
                    {
                        RestorePstToMailbox(pstFile.Key, pstFile.Value);
                    }

                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        WaitForRestore.Visibility = System.Windows.Visibility.Hidden;
                    }));
                    WriteESBLRestoreLog("[ Restore Completed ] [ " + System.DateTime.Now.ToString() + " ]", ExBLBackupSetNameLog);
                }               
                try
                {
                    // Empties the queue so that the next run starts only from newly added paths.
                    this.FinalRestorePathList.Clear();
                }
                catch (Exception exv)
                {
                    LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Cancel Restore - updating entries failed.] " + exv.ToString());
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry(" [Restore-Stopped ] " + System.DateTime.Now.ToString() + " Restore stopped Unexpectedly. " + ex.ToString());
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    RestoreStatus.Text = "Restore Stopped Unexpectedly";
                    CancelRestore.Visibility = System.Windows.Visibility.Hidden;
                }));
            }

            // Runs after both success and failure, so the log and close buttons appear at the end
            // of every run.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                ViewLogButton.Visibility = System.Windows.Visibility.Visible;
                CloseButton.Visibility = System.Windows.Visibility.Visible;
            }));
            WriteESBLRestoreLog("-----------------------------------------------------------------------------------------------------------------------------------------", ExBLBackupSetNameLog);
        }

        /// <summary>
        /// Runs rsync_r.exe to pull one remote item into localPath and waits for it to exit.
        /// Returns false when more than 60 one-second polls pass with no output, in which case the
        /// process is killed, or when anything throws. Any exit within that limit returns true.
        /// </summary>
        private bool CallRestoreCommand(string restoringItem, string localPath)
        {
            try
            {
                string enPasswordFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass";

                // Calls GiveRestorePrivilege and adjusts access on the password file before rsync
                // reads it.
                PRIVILEGEENABLED.GiveRestorePrivilege();
                App.SetFileAccessControl(enPasswordFile);

                // Converts a Windows folder into a quoted cygdrive path. Example:
                // 'C:\Restore\Tmp\' becomes '"/cygdrive/C/Restore/Tmp/"'.
                localPath = localPath.Replace(":", "");
                localPath = localPath.Replace("\"", "");
                localPath = "\"/cygdrive/" + localPath.Replace("\\", "/") + "\"";

                // Trailing slashes and quotes are removed so that the item fits inside the quoted
                // user@host::item argument.
                restoringItem = restoringItem.TrimEnd(new char[] { '/' });
                restoringItem = restoringItem.Replace("\"", "");

                // GetRsyncPassword returns a path with an opening quote only; the '" "' that
                // follows closes it and opens the quote around the remote item.
                string args = " --progress --recursive --chmod=ugo=rwX --password-file=" + this.GetRsyncPassword() + "\" \"" + RSyncTray.App.user.username + "@" + RSyncTray.App.user.ipAddress + "::" + restoringItem + "\"  " + localPath;

                // Output is redirected without the shell, which Process requires for redirection,
                // so that the line events below fire.
                Process p = Process.Start(new ProcessStartInfo()
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,

                    CreateNoWindow = true,
                    Arguments = args,
                    FileName = AppDomain.CurrentDomain.BaseDirectory + "rsync_r.exe"
                });

                // The handlers are attached before BeginOutputReadLine and BeginErrorReadLine,
                // which start the asynchronous reads that raise them.
                p.ErrorDataReceived += new DataReceivedEventHandler(restoreProc_ErrorDataReceived);
                p.OutputDataReceived += new DataReceivedEventHandler(restoreProc_OutputDataReceived);
                

                currentProcessID = p.Id;

                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // count holds the consecutive seconds with no output line, and any line resets it
                // to 0. After 61 silent polls the process is killed and the loop breaks with count
                // at 61.
                int count = 0;
                while (!p.HasExited)
                {
                    Thread.Sleep(1000);

                    if (dataReceived == false)
                        count++;
                    else
                    {
                        count = 0;
                        dataReceived = false;
                    }

                    if (count > (60))
                    {
                        p.CancelErrorRead();
                        p.CancelOutputRead();
                        p.Kill();
                        LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Timeout error. Restore Failed.] ");
                        break;
                    }
                    p.Refresh();
                }

                p.Close();
                // count is at most 60 whenever the loop ended because the process exited, which
                // makes this a timeout test.
                return count <= 60;
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Exception in CallRestoreCommand] " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Formats a byte count in 1024 steps, rounded to two places. Examples: '500' gives '500
        /// B', '2048' gives '2 KB', and '1048576' gives '1 MB', since 1048576/1024 is 1024, which
        /// is above 1023. Empty input returns an empty string.
        /// </summary>
        public string CalculateFileSize(string valueInBytes)
        {
            string formattedSize = string.Empty;
            if (!string.IsNullOrEmpty(valueInBytes))
            {
                decimal size = Convert.ToDecimal(valueInBytes);
                if (size < 1024)
                {
                    formattedSize = Math.Round(size, 2) + " B";
                }
                else if (size / 1024 > 1023)
                {
                    if ((size / 1024) / 1024 > 1023)
                    {
                        formattedSize = Math.Round((((size / 1024) / 1024) / 1024), 2) + " GB";
                    }
                    else
                    {
                        formattedSize = Math.Round(((size / 1024) / 1024), 2) + " MB";
                    }
                }
                else
                {
                    formattedSize = Math.Round((size / 1024), 2) + " KB";
                }
            }
            return formattedSize;
        }

        /// <summary>
        /// Raised on a pool thread for each standard-error line; it counts as activity for the
        /// timeout and is written to both the main log and the per-day log.
        /// </summary>
        void restoreProc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                dataReceived = true;
                errorReceived = true;
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Restore Error] [ " + e.Data + " ]");
                WriteESBLRestoreLog("[ ERROR ] [ " + System.DateTime.Now.ToString() + " ] [ Download Error: " + e.Data + " ]", ExBLBackupSetNameLog);
            }
        }

        /// <summary>
        /// Parses rsync progress output. Lines with '%' are progress, and other lines without ':',
        /// '/sec' or 'speedup' are taken as the file now being transferred. Every non-null line
        /// counts as activity for the timeout.
        /// </summary>
        void restoreProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                string STDOUT_Line = e.Data.Trim();
                if (STDOUT_Line.Contains("to consider"))
                {
                    string[] Count_Line = STDOUT_Line.Split(new char[] { ' ' });
                }
                else if (STDOUT_Line.Contains("%"))
                {
                    // Runs of spaces become '|'. Example: '1048576 100% 2.00MB/s 0:00:00' splits
                    // into four parts, giving size '1048576', percentage '100%' and speed
                    // '2.00MB/s'.
                    System.Text.RegularExpressions.Regex strReg = new System.Text.RegularExpressions.Regex(@"[ ]{1,}", System.Text.RegularExpressions.RegexOptions.None);
                    STDOUT_Line = strReg.Replace(STDOUT_Line, @"|");
                    string[] Percent_Line = STDOUT_Line.Split(new char[] { '|' });
                    if (Percent_Line.Count() > 3)
                    {
                        string fileSize = Percent_Line[0];
                        string percentageCompleted = Percent_Line[1];
                        string speed = Percent_Line[2];

                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            RestoreDetails.Text = "File Path: " + currentRestoringFile + Environment.NewLine + "Completed : " + percentageCompleted;
                            // Only an exact 100 logs the file with its size and raises
                            // downloadCount; this runs inside the dispatcher call, so the count
                            // changes only on the UI thread.
                            if (percentageCompleted.Replace("%", "").Trim() == "100")
                            {
                                WriteESBLRestoreLog("[ Success ] [ " + System.DateTime.Now.ToString() + " ] [ File Path : " + originalString + ", File Size: " + CalculateFileSize(fileSize) + " ]", ExBLBackupSetNameLog);
                                downloadCount++;
                            }
                        }));
                    }
                }
                else if (!(STDOUT_Line.Contains(":")) && !(STDOUT_Line.Contains("/sec")) && !(STDOUT_Line.Contains("speedup")))
                {
                    currentRestoringFile = STDOUT_Line.Trim();
                    originalString = currentRestoringFile;
                    // A name longer than 50 characters is shown as '...' plus its last 50
                    // characters, while originalString keeps it whole for the log.
                    if (currentRestoringFile.Length > 50)
                    {
                        currentRestoringFile = "..." + originalString.Substring(originalString.Length - 50, 50);
                    }
                }
                dataReceived = true;
            }
        }

        /// <summary>
        /// Sets the cancel flag and kills every running process named rsync_r, not only the one
        /// this window started. The download loop sees the flag once CallRestoreCommand returns.
        /// </summary>
        private void CancelRestore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RestoreCancelled = true;

            try
            {
                foreach (Process p in System.Diagnostics.Process.GetProcesses())
                {
                    if (p.ProcessName.ToString() == "rsync_r")
                    {
                        if (p == null || p.HasExited)
                        {
                            LogWriter.MakeLogEntry("[Restore-Info][ " + System.DateTime.Now.ToString() + " ] [Process exited before killing.] ");
                        }
                        else
                        {
                            p.Kill();
                            LogWriter.MakeLogEntry("[Restore-Stopped][ " + System.DateTime.Now.ToString() + " ] [Cancel Restore - process killing Success.] ");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Cancel Restore - process killing failed.] ");
            }
        }

        private string GetRsyncPassword()
        {
            string strOpFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass";
            string passphrasefile = strOpFile.Replace(":", "");
            passphrasefile = "\"/cygdrive/" + passphrasefile.Replace("\\", "/");
            return passphrasefile;
        }

        /// <summary>
        /// Pings the given host name and returns the replying address. When the reply is not a
        /// success, or the ping throws, it returns the text 'error'.
        /// </summary>
        private string TryToFetchIP()
        {
            try
            {
                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply pingresult = ping.Send("BriveDorVault");

                if (pingresult.Status.ToString() == "Success")
                {
                    LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [ping result success: " + pingresult.Address.ToString() + " ]");
                    return pingresult.Address.ToString();
                }
                else
                {
                    LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [ping result failed]");
                    return "error";
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [exception while pinging vault.]");
                return "error";
            }
        }

        private void CancelRestore_MouseDown_1(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Opens one shared log window, owned by the progress window when that exists. This window
        /// closes whether or not a log window was already open.
        /// </summary>
        private void ViewLogButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.logViewWindow == null)
            {
                App.logViewWindow = new LogView(1);
                App.logViewWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

                if (App.progressWindow != null)
                {
                    App.logViewWindow.Owner = App.progressWindow;
                    App.logViewWindow.ShowInTaskbar = false;
                }

                App.logViewWindow.Show();
            }
            base.Close();
        }

        /// <summary>
        /// Appends a line to 'Restore &lt;set&gt; &lt;M-d-yyyy&gt;.txt' in the log folder; the
        /// invariant culture keeps the date part the same in every locale. Folder creation sits
        /// outside the try, so its failure reaches the caller, while write errors are swallowed.
        /// </summary>
        private void WriteESBLRestoreLog(string log, string backupSetName)
        {
            if (!string.IsNullOrEmpty(ESBLRestoreLogFolder))
            {
                string logFileName = string.Empty;
                logFileName = ESBLRestoreLogFolder + "\\" + "Restore " + backupSetName + " " + System.DateTime.Now.ToString("M-d-yyyy", System.Globalization.CultureInfo.InvariantCulture) + ".txt";
                System.IO.FileInfo fileStatus = new FileInfo(logFileName);
                if (!fileStatus.Exists)
                {
                    // CreateDirectory does nothing when the folder already exists, so this is
                    // harmless when only the file is missing.
                    System.IO.Directory.CreateDirectory(fileStatus.Directory.FullName);
                }

                try
                {
                    if (System.IO.File.Exists(logFileName))
                    {
                        StreamWriter fileStream = System.IO.File.AppendText(logFileName);
                        fileStream.WriteLine(log);
                        fileStream.Close();
                    }
                    else
                    {
                        StreamWriter fileStream = System.IO.File.CreateText(logFileName);
                        fileStream.WriteLine(log);
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Works like CancelRestore_MouseDown and also logs the abort, hides the progress controls,
        /// shows 'Download Aborted' and reveals the log and close buttons.
        /// </summary>
        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            RestoreCancelled = true;

            try
            {
                foreach (Process p in System.Diagnostics.Process.GetProcesses())
                {
                    if (p.ProcessName.ToString() == "rsync_r")
                    {
                        if (p == null || p.HasExited)
                        {
                            LogWriter.MakeLogEntry("[Restore-Info][ " + System.DateTime.Now.ToString() + " ] [Process exited before killing.] ");
                        }
                        else
                        {
                            p.Kill();
                            LogWriter.MakeLogEntry("[Restore-Stopped][ " + System.DateTime.Now.ToString() + " ] [Cancel Restore - process killing Success.] ");
                        }
                    }
                }
                WriteESBLRestoreLog("[ Success ] [ " + System.DateTime.Now.ToString() + " ] [ Restore Aborted by user ]", ExBLBackupSetNameLog);
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Cancel Restore - process killing failed.] ");
            }
            RestoreDetails.Visibility = Visibility.Hidden;
            CancelRestore.Visibility = Visibility.Hidden;
            RestoreStatus.Text = "Download Aborted";
            ViewLogButton.Visibility = Visibility.Visible;
            CloseButton.Visibility = Visibility.Visible;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            App.isESBLRestoreOpen = false;
            base.Close();
        }

        /// <summary>
        /// Swaps the close icon for its hover image.
        /// </summary>
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(new Uri(@"/Resources/close-icon_Mover.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Restores the normal close icon when the pointer leaves.
        /// </summary>
        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(new Uri(@"/Resources/BriveDorVault_status_close.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Clears the open flag on every way of closing, including ViewLogButton_Click, which does
        /// not clear it itself.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            App.isESBLRestoreOpen = false;
        }
    }     
}
