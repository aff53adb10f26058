/*
 * Lets the user browse a remote rsync module, or one of the server's backup/.zfs/snapshot folders,
 * as a check-box tree that is filled on demand, or search a local SQLite index, and then copy the
 * chosen items into a local folder. Listings come from rsync_l.exe runs: each output line is split
 * on runs of spaces and turned into a tree node by AddChild on the UI thread. Check states flow
 * down through ChildChecks and up through ParentCheck, and Restore_Click reads them into
 * FinalRestorePathList. LaunchRestoreThread then runs rsync_r.exe once per path on a background
 * thread. Every rsync watcher loop shares the dataReceived flag with the output handlers to spot
 * 60 silent seconds. Work done off the UI thread reaches controls through
 * Application.Current.Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Text;
using System.ServiceProcess;
using Microsoft.VisualBasic;
using Loya.Dameer;
using Aga.Controls.Tree;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Aga.Controls.Tree.NodeControls;
using System.Configuration;
using System.Linq;

namespace RSyncTray
{
    /// <summary>
    /// Interaction logic for RestoreBrowser.xaml
    /// </summary>
    public partial class RestoreBrowser : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged starts out as an empty delegate, so this call never meets a null event,
        /// even when nothing is bound to the window.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Backing store for SearchList. SearchClick_MouseDown clears and refills it, then sets it
        /// as the search list view's ItemsSource.
        /// </summary>
        private ObservableCollection<SearchModal> _searchList = new ObservableCollection<SearchModal>();
        /// <summary>
        /// Gains each selected search row every time SearchListView_SelectionChanged runs.
        /// </summary>
        private ObservableCollection<SearchModal> SelectedList = new ObservableCollection<SearchModal>();

        private ObservableCollection<SearchModal> SearchList
        {
            get { return _searchList; }
            set
            {
                _searchList = value;
                RaisePropertyChanged("SearchList");
            }
        }

        /// <summary>
        /// Remote paths of the currently selected search rows, each shaped
        /// "backup/&lt;user&gt;/&lt;FilePath&gt;". It is rebuilt on every selection change and
        /// copied into FinalRestorePathList when the restore starts from the search view.
        /// </summary>
        public List<string> SearchRestorePathList = new List<string>();

        /// <summary>
        /// Built once, when the window object is created, so App.user must already hold a user name
        /// at that point. WriteRegularRestoreLog puts one text file per day in this folder.
        /// </summary>
        String RegularRestoreLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\BriveDorVault\" + App.user.username.Trim() + @"\Log";
        public string SelectedImagePath { get; set; }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// Remote paths that LaunchRestoreThread hands one at a time to rsync_r. Restore_Click
        /// fills it, and it is emptied after the restore loop finishes.
        /// </summary>
        public List<string> FinalRestorePathList = new List<string>();
        /// <summary>
        /// Maps a display name to whether it is a file, and is written to the restore-list XML
        /// before rsync starts. Keys are bare names, so a second entry with the same name makes Add
        /// throw; every caller wraps Add in an empty catch.
        /// </summary>
        public Dictionary<String, bool> FinalRestoreList = new Dictionary<String, bool>();
        /// <summary>
        /// Copied from the RestorePath box in Restore_Click, so the worker thread reads this string
        /// and not the text box.
        /// </summary>
        string LocalRestoreLocation = string.Empty;
        /// <summary>
        /// The last rsync output line that restoreProc_OutputDataReceived took to be a file name.
        /// It appears in the progress text and in the per-file success log line.
        /// </summary>
        string currentRestoringFile = string.Empty;
        /// <summary>
        /// Starts out as the machine-name form and is overwritten with the Path of each node the
        /// user expands.
        /// </summary>
        string path = "/" + Environment.MachineName + "/";
        string currentRestoreFilePath = string.Empty;

        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        bool isSelectedSelectAll;
        public bool IsSelectedSelectAll
        {
            get { return isSelectedSelectAll; }
            set
            {
                isSelectedSelectAll = value;
                RaisePropertyChanged("IsSelectedSelectAll");
            }
        }

        string searchText = string.Empty;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// These snapshot popup fields are not touched by any method shown here.
        /// </summary>
        private DispatcherTimer SnapshotPopup;
        private Point SnapshotLocation;
        private HelpPopup SnapshotBalloon;
        private bool Snapshot_BalloonVisible;

        public RestoreBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends one line to the day's restore log. An empty folder path writes nothing.
        /// Exceptions from opening or writing the file are swallowed, while a failure to create the
        /// folder reaches the caller. The method is also called from rsync's output and error
        /// callbacks on worker threads.
        /// </summary>
        private void WriteRegularRestoreLog(string log)
        {
            if (!string.IsNullOrEmpty(RegularRestoreLogFolder))
            {
                string filePath = string.Empty;

                // The file name carries the day as month-day-year without leading zeros, formatted
                // with the invariant culture. All lines from one day therefore land in the same
                // "Restore <day>.txt".
                filePath = RegularRestoreLogFolder + "\\Restore " + DateTime.Now.ToString("M-d-yyyy", System.Globalization.CultureInfo.InvariantCulture) + ".txt";
                FileInfo logFile = new FileInfo(filePath);
                // Makes sure the Log folder exists before writing. This call sits outside the try,
                // so an exception here is not swallowed.
                if (!logFile.Exists)
                {
                    System.IO.Directory.CreateDirectory(logFile.Directory.FullName);
                }

                try
                {
                    // Both branches write a single line and close the writer. File.AppendText
                    // would also create a missing file, so the split only decides which call opens
                    // it.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.StreamWriter fileStreamAppend = System.IO.File.AppendText(filePath);
                        fileStreamAppend.WriteLine(log);
                        fileStreamAppend.Close();
                    }
                    else
                    {
                        System.IO.StreamWriter fileStreamCreate = System.IO.File.CreateText(filePath);
                        fileStreamCreate.WriteLine(log);
                        fileStreamCreate.Close();
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        private void RestoreTreeView_Expanding(object sender, TreeViewAdvEventArgs e)
        {
            try
            {
                // Setting this flag makes a listing that is still being parsed for another node
                // stop adding children, because ParseRestoreListingOutput checks it before each
                // line.
                expandOrCollapseEventFired = true;

                if (e.Node.Tag != null)
                {

                    // Selecting the node here means AddChild's
                    // RestoreTreeView.SelectedNode.IsExpanded call keeps this node open while its
                    // children arrive.
                    RestoreTreeView.SelectedNode = e.Node;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // The fetch runs only if the node has no children yet, so expanding an
                    // already-loaded folder again does not run rsync a second time. The wait
                    // cursor set above is put back to Arrow when the thread is done, whether or
                    // not it fetched. listingLock runs one expansion at a time, so selectedNode
                    // stays this node until all of its children are added.
                    listingThread = new Thread(delegate () { lock (listingLock) { if (e.Node.Tag != null) { selectedNode = e.Node; string fetchPath = (e.Node.Tag as Aga.Controls.Tree.Node).Path; path = fetchPath; if (e.Node.Children.Count < 1) { FetchListingForPath(fetchPath); } } Application.Current.Dispatcher.Invoke(new Action(() => { System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow; })); } });
                    listingThread.Start();

                }
            }
            catch (Exception exp)
            {
                // Only exceptions thrown while the thread is being set up land here. Exceptions
                // raised inside the thread are not caught by this handler.
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Exception while expanding tree view] " + exp.ToString());
            }
        }

        /// <summary>
        /// Parent for the nodes AddChild creates. Null means new nodes go to the top of the tree,
        /// with the snapshot tag or module name as their path prefix. The expansion thread sets it
        /// inside listingLock, and it is set back to null whenever the model is replaced.
        /// </summary>
        TreeNodeAdv selectedNode = null;

        public static SortedDictionary<string, string> uncheckedDictionary;
        private TreeModel _model;
        private TreeModel _SSmodel;
        private Aga.Controls.Tree.Node RootNode;

        private void RestoreTreeView_Collapsed(object sender, TreeViewAdvEventArgs e)
        {
            // Redraws the tree after a node has closed, so its rows and check boxes are laid out
            // again.
            RestoreTreeView.Refresh();
        }

        private void RestoreTreeView_Collapsing(object sender, TreeViewAdvEventArgs e)
        {
            // Selects the node and raises the same flag as expanding does, so a parse in progress
            // for another node stops adding children.
            RestoreTreeView.SelectedNode = e.Node;
            expandOrCollapseEventFired = true;
        }

        /// <summary>
        /// Redraws the tree after a node has opened.
        /// </summary>
        private void RestoreTreeView_Expanded(object sender, TreeViewAdvEventArgs e)
        {
            RestoreTreeView.Refresh();
        }

        /// <summary>
        /// ParseRestoreListingOutput clears this flag at its start, and expand or collapse events
        /// set it. A true value makes the parser drop the rest of its lines.
        /// </summary>
        bool expandOrCollapseEventFired = false;

        /// <summary>
        /// Creates one tree node from a parsed listing line and attaches it either under
        /// selectedNode or at the top of the model. Callers reach it through Dispatcher.Invoke
        /// because it changes the tree model. Any exception is swallowed, so a bad node is simply
        /// not shown.
        /// </summary>
        private void AddChild(string childName, bool isFile, string size = "", string dateModified = "")
        {
            try
            {
                Aga.Controls.Tree.Node nodeToAdd = new Aga.Controls.Tree.Node(childName);
                // Folders stay non-leaf so the tree offers an expander for them. Opening one fires
                // RestoreTreeView_Expanding, which fetches that folder's contents.
                nodeToAdd.IsLeaf = isFile;

                if (selectedNode != null)
                {
                    try
                    {
                        TreeNodeAdv parentNode = selectedNode;

                        if (isFile)
                        {
                            // The parent's Path always ends in "/". For a parent "M/docs/", a file
                            // "a.txt" becomes "M/docs/a.txt" and a folder "sub" becomes
                            // "M/docs/sub/".
                            nodeToAdd.Path = (parentNode.Tag as Aga.Controls.Tree.Node).Path + childName;
                        }
                        else
                        {
                            nodeToAdd.Path = (parentNode.Tag as Aga.Controls.Tree.Node).Path + childName + "/";
                        }


                        // A child added under a checked folder starts out checked, so expanding a
                        // folder that is already chosen keeps everything in it chosen.
                        if ((parentNode.Tag as Aga.Controls.Tree.Node).CheckState == System.Windows.Forms.CheckState.Checked)
                        {
                            nodeToAdd.CheckState = System.Windows.Forms.CheckState.Checked;
                        }

                        nodeToAdd.Size = size;
                        nodeToAdd.DateModified = dateModified;
                        (parentNode.Tag as Aga.Controls.Tree.Node).Nodes.Add(nodeToAdd);
                        // Keeps the selected node open while children are still being added to it.
                        if (RestoreTreeView.SelectedNode != null)
                            RestoreTreeView.SelectedNode.IsExpanded = true;
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // Top-level items use the selected snapshot item's Tag as prefix when it has
                    // one. For a Tag "T/", folder "a" becomes "T//a/", because the Tag already
                    // ends in a slash and another "/" is added.
                    ComboBoxItem selectedItem = (SnapShotCombo.SelectedItem as ComboBoxItem);
                    if (selectedItem != null && selectedItem.Tag != null)
                    {
                        if (isFile)
                        {
                            nodeToAdd.Path = selectedItem.Tag + "/" + childName;
                        }
                        else
                        {
                            nodeToAdd.Path = selectedItem.Tag + "/" + childName + "/";
                        }
                    }
                    else
                    {
                        if (isFile)
                        {
                            // Without a snapshot Tag, the module name is the prefix. Module "M"
                            // with file "x" gives "M/x", and with folder "d" gives "M/d/".
                            nodeToAdd.Path = App.user.moduleName + "/" + childName;

                        }
                        else
                        {
                            nodeToAdd.Path = App.user.moduleName + "/" + childName + "/";
                        }
                    }

                    nodeToAdd.Size = size;
                    nodeToAdd.DateModified = dateModified;
                    _model.Nodes.Add(nodeToAdd);
                    var sortedList = _model.Nodes.OrderByDescending(x => x.IsLeaf);
                    // Selecting each new top-level node leaves RestoreTreeView.SelectedNode on the
                    // last item added.
                    RestoreTreeView.SelectedNode = RestoreTreeView.FindNode(_model.GetPath(nodeToAdd));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads an icon from a relative pack resource path. It returns null instead of throwing
        /// when the resource is missing or is not a valid icon.
        /// </summary>
        private static System.Drawing.Icon FromImageSource(String imageSource)
        {
            try
            {
                return new System.Drawing.Icon(Application.GetResourceStream(new Uri(imageSource, UriKind.Relative)).Stream);
            }
            catch (Exception e)
            {
                String s = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Recomputes the parent's check state from all of its siblings, then recurses up to the
        /// root. One Indeterminate child makes the parent Indeterminate at once. All Checked makes
        /// it Checked, some Checked makes it Indeterminate, and all Unchecked makes it Unchecked.
        /// Because the top-level nodes are the model root's children, this also sets _model.Root,
        /// which Restore_Click reads.
        /// </summary>
        public void ParentCheck(Aga.Controls.Tree.Node SelNode)
        {
            try
            {
                if (SelNode.Parent != null)
                {
                    int i, checkCount = 0, unCheckCount = 0;

                    // The Indeterminate test returns inside the loop. Later siblings are not
                    // counted, since the result is Indeterminate whatever they hold.
                    for (int nodeCount = 0; nodeCount < SelNode.Parent.Nodes.Count; nodeCount++)
                    {
                        if (SelNode.Parent.Nodes[nodeCount].CheckState == System.Windows.Forms.CheckState.Indeterminate)
                        {
                            SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                            ParentCheck(SelNode.Parent);
                            return;
                        }
                        else if (SelNode.Parent.Nodes[nodeCount].CheckState == System.Windows.Forms.CheckState.Checked)
                        {
                            checkCount++;
                        }
                        else if (SelNode.Parent.Nodes[nodeCount].CheckState == System.Windows.Forms.CheckState.Unchecked)
                        {
                            unCheckCount++;
                        }

                    }

                    // With three children, 3 checked gives Checked, and 2 checked with 1 unchecked
                    // gives Indeterminate (checkCount 2 > 0 and not 3). 0 checked with 3 unchecked
                    // gives Unchecked.
                    if (checkCount == SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Checked;
                        ParentCheck(SelNode.Parent);
                    }
                    else if (checkCount > 0 && checkCount != SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                        ParentCheck(SelNode.Parent);
                    }
                    else if (unCheckCount == SelNode.Parent.Nodes.Count)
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

        /// <summary>
        /// Pushes a folder's Checked or Unchecked state down to every loaded descendant, depth
        /// first. Leaves are skipped at entry, and children not fetched yet get the state later
        /// from AddChild.
        /// </summary>
        public void ChildChecks(Aga.Controls.Tree.Node SelParentNode)
        {
            if (!SelParentNode.IsLeaf)
            {
                try
                {
                    if (SelParentNode != null)
                    {
                        System.Windows.Forms.CheckState nodeSelStatus = SelParentNode.CheckState;
                        // An Indeterminate folder is left alone, so partial choices below it are
                        // not overwritten.
                        if (nodeSelStatus != System.Windows.Forms.CheckState.Indeterminate)
                        {
                            for (int i = 0; i < SelParentNode.Nodes.Count; i++)
                            {
                                Aga.Controls.Tree.Node currentNode = SelParentNode.Nodes[i];
                                if (currentNode != null)
                                    currentNode.CheckState = nodeSelStatus;

                                if (!SelParentNode.Nodes[i].IsLeaf)
                                {
                                    ChildChecks(SelParentNode.Nodes[i]);
                                }
                            }
                        }

                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Closes the window and clears App's reference, so App no longer holds this closed window.
        /// </summary>
        private void CloseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            base.Close();
            App.restoreBrowserWindow = null;
        }

        /// <summary>
        /// Lets the user pick the local target folder. An OK result both shows the folder and saves
        /// it to the common settings, so Window_Loaded starts from it next time.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openfilepicker = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = openfilepicker.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                RestorePath.Text = openfilepicker.SelectedPath;
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteUserSelectedRestorePath(openfilepicker.SelectedPath);
                LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] " + "[Restore Location updated successfully --" + openfilepicker.SelectedPath + "]");
            }
        }

        /// <summary>
        /// Turns the current choices into FinalRestorePathList and FinalRestoreList, then starts
        /// LaunchRestoreThread. Tree view: a Checked root restores the whole module or snapshot
        /// root as one path, and an Indeterminate root walks the tree for the checked subtrees.
        /// Search view: the selected rows are used. Nothing chosen shows a message box instead.
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            RestoreCancelled = false;
            if (RestoreTreeViewGrid.Visibility == Visibility.Visible)
            {
                // A Checked root means ParentCheck found every top-level node checked, so one path
                // covering the whole module or snapshot is enough.
                if (_model.Root.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    // An empty selectedSnapshotRootPath means the live module is shown. Otherwise
                    // the snapshot's "backup/.zfs/snapshot/<snap>/<user>/" Tag set by
                    // SnapShot_SelectionChanged is restored.
                    if (string.IsNullOrEmpty(selectedSnapshotRootPath))
                    {
                        FinalRestorePathList.Add(App.user.moduleName + "/");
                        try
                        {
                            FinalRestoreList.Add(_model.Root.Text, _model.Root.IsLeaf);
                        }
                        catch (Exception) { }
                    }
                    else if (!string.IsNullOrEmpty(selectedSnapshotRootPath))
                    {
                        FinalRestorePathList.Add(selectedSnapshotRootPath);

                        try
                        {
                            FinalRestoreList.Add(_model.Root.Text, _model.Root.IsLeaf);
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    // Only an Indeterminate root is walked. An Unchecked root adds nothing, which
                    // leads to the "Please select" message below.
                    if (_model.Root.CheckState == System.Windows.Forms.CheckState.Indeterminate)
                    {
                        EnumerateAndFetchRestorePaths(_model.Root);
                    }
                }
            }
            else if (RestoreListView.Visibility == Visibility.Visible)
            {
                // The search view replaces both lists outright. Each dictionary key is the text
                // after the last "/", so "backup/u/docs/a.txt" is keyed "a.txt" and marked as a
                // file.
                FinalRestorePathList.Clear();
                FinalRestorePathList.AddRange(SearchRestorePathList);
                try
                {
                    FinalRestoreList.Clear();
                    foreach (string entry in SearchRestorePathList)
                    {
                        string searchFileName = entry.Substring(entry.LastIndexOf('/') + 1);
                        FinalRestoreList.Add(searchFileName, true);
                    }
                }
                catch (Exception) { }
            }
            // An empty list at this point means nothing was ticked or selected.
            if (FinalRestorePathList.Count > 0)
            {
                LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] " + "[Fetched Restore Items. Launching Restore.] ");
                // The target folder is read here, on the UI thread, before the background thread
                // starts.
                LocalRestoreLocation = RestorePath.Text;
                Thread launchRestore = new Thread(LaunchRestoreThread);
                launchRestore.IsBackground = true;
                launchRestore.Start();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Please select files / folders for restore", "BriveDor Vault");
            }
        }

        private Boolean RestoreCancelled = false;

        /// <summary>
        /// Runs on a background thread. It shows the progress bar, writes the restore-list XML,
        /// sets the in-progress flag to "1" and notifies the service. Then it restores each path in
        /// order, resets and reloads the tree and snapshot list, sets the flag back to "0", deletes
        /// RestoreListFile.txt and notifies the service again. The bottom bars are put back even if
        /// an exception stops the sequence.
        /// </summary>
        private void LaunchRestoreThread()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DuringBackupBottomBar.Visibility = System.Windows.Visibility.Visible;
                BeforeBackupBottomBar.Visibility = System.Windows.Visibility.Collapsed;
            }));
            try
            {
                // The XML list, the config flag and the service event are written before any rsync
                // starts, and the 3 s wait follows them.
                UserInfoXMLProcessor.writeRestoreListInXML(FinalRestoreList, LocalRestoreLocation);
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteRestoreInProgress("1");
                PreferencesView.SendEventToService();
                LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] " + "[Restore parameter updated in config file] ");
                Thread.Sleep(3000);

                WriteRegularRestoreLog("[ Restore initiated ] [ " + DateTime.Now.ToString() + " ]");

                // Items are restored strictly one after another, and currentRestoreFilePath names
                // the one in progress.
                foreach (string restoringItem in FinalRestorePathList)
                {
                    currentRestoreFilePath = restoringItem;
                    bool restored = CallRestoreCommand(restoringItem, LocalRestoreLocation);

                    // The cancel flag is checked after each rsync returns. CancelRestore_MouseDown
                    // kills rsync_r, so CallRestoreCommand returns early and the loop stops here.
                    if (RestoreCancelled)
                    {
                        LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] " + "[Restore Cancelled by user] ");

                        WriteRegularRestoreLog("[ Success ] [ " + DateTime.Now.ToString() + " ] [ Restore Cancelled by user ] ");

                        break;
                    }
                    else if (restored)
                    {
                        LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] " + "[Restore Completed] [ " + restoringItem + " ]");
                    }
                }
                // The "Restore Completed" line and the separator are written even after a cancel,
                // since break only leaves the loop.
                WriteRegularRestoreLog("[ Restore Completed ] [ " + DateTime.Now.ToString() + " ]");
                WriteRegularRestoreLog("-----------------------------------------------------------------------------------------------------------------------------------------");
                
                // The tree, the folder last expanded and the chosen snapshot are reset first, as
                // SnapshotClear does, so the root is listed from the module's top.
                Application.Current.Dispatcher.Invoke(new Action(ClearSnapshotView));
                // Called on this worker thread, so it blocks: a 2 s wait plus a synchronous root
                // listing before the snapshot scan starts on its own thread.
                LoadSnapShotComboBox();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Index 0 is the "Snapshot" placeholder that SnapShot_SelectionChanged
                    // ignores, so this only resets the combo's display.
                    if (SnapShotCombo.Items.Count > 0)
                    {
                        SnapShotCombo.SelectedIndex = 0;
                    }
                }));

                try
                {
                    // Emptied after the loop, so the next Restore_Click starts from empty lists.
                    FinalRestorePathList.Clear();
                    FinalRestoreList.Clear();
                }
                catch (Exception)
                {
                    LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Cancel Restore - updating entries failed.] ");
                }

                // After a second 3 s pause, the in-progress flag is set back to "0", the temporary
                // list file is deleted and the service is notified again.
                Thread.Sleep(3000);
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteRestoreInProgress("0");
                if (File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\RestoreListFile.txt"))
                {
                    File.Delete(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\RestoreListFile.txt");
                }
                PreferencesView.SendEventToService();
            }
            catch (Exception)
            {
                // Any exception skips the remaining steps, including resetting the in-progress
                // flag, and only this log line is written.
                LogWriter.MakeLogEntry(" [Restore-Stopped ] " + DateTime.Now.ToString() + " Restore stopped Unexpectedly.");
            }
            // Swaps the bars back and resets the progress text for the next run.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DuringBackupBottomBar.Visibility = System.Windows.Visibility.Collapsed;
                BeforeBackupBottomBar.Visibility = System.Windows.Visibility.Visible;
                RestoreProgressBox.Text = "Downloading...";
            }));
        }

        /// <summary>
        /// Runs rsync_r.exe to copy one remote path into the local folder and blocks until rsync
        /// exits or 61 silent seconds pass. It returns true when rsync ended on its own, including
        /// when it was killed by the cancel handler, and false on timeout or exception.
        /// </summary>
        private bool CallRestoreCommand(string restoringItem, string localPath)
        {
            String restoreCommand = string.Empty;
            try
            {
                // Grants the restore privilege and sets access rights on the password file before
                // rsync reads that file.
                string pathCygwinPassFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass";
                PRIVILEGEENABLED.GiveRestorePrivilege();
                App.SetFileAccessControl(pathCygwinPassFile);

                // Turns a Windows folder into a quoted cygdrive path: "D:\Restore" becomes
                // "D\Restore" and then "\"/cygdrive/D/Restore\"".
                localPath = localPath.Replace(":", "");
                localPath = "\"/cygdrive/" + localPath.Replace("\\", "/") + "\"";

                // "docs/" becomes "docs", so rsync copies the folder itself into the target and
                // not only its contents.
                restoringItem = restoringItem.TrimEnd(new Char[] { '/' });

                // GetRsyncPassword returns an opening quote plus the path, and the quote added
                // here closes it. The source is quoted as "<user>@<ip>::<item>".
                restoreCommand = " --progress --recursive --chmod=ugo=rwX --password-file=" + GetRsyncPassword() + "\""
                                       + " " + "\"" + App.user.username + "@" + App.user.ipAddress + "::" + restoringItem + "\"" + "  " + localPath;

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                startInfo.StandardErrorEncoding = Encoding.UTF8;
                startInfo.CreateNoWindow = true;
                startInfo.Arguments = restoreCommand;
                // rsync_r.exe is expected next to the application's own files.
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_r.exe";

                Process process = System.Diagnostics.Process.Start(startInfo);
                // The handlers are attached before BeginOutputReadLine and BeginErrorReadLine, so
                // no output line arrives before they are in place.
                process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(restoreProc_ErrorDataReceived);
                process.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(restoreProc_OutputDataReceived);
                currentProcessID = process.Id;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // i counts whole seconds in which neither stream produced a line, and any line
                // resets it to 0. After 61 silent seconds the async reads are cancelled, rsync is
                // killed and the item is reported as not restored. dataReceived is one field shared
                // by every rsync run in this window.
                int i = 0;

                while (!process.HasExited)
                {
                    Thread.Sleep(1000);
                    if (!dataReceived)
                    {
                        i++;
                    }
                    else
                    {
                        i = 0;
                        dataReceived = false;
                    }

                    if (i > 60)
                    {
                        process.CancelErrorRead();
                        process.CancelOutputRead();
                        process.Kill();
                        LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Timeout error. Restore Failed.] ");
                        break;
                    }
                    process.Refresh();
                }
                process.Close();
                // i is above 60 only after the timeout branch ran, so this returns false exactly
                // for a timed-out item.
                return i <= 60;
            }
            catch (Exception exc)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Exception in CallRestoreCommand] " + exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Pings the vault host by name and returns its address text. On a failed reply or an
        /// exception it returns the string "error", which callers must check for instead of null.
        /// </summary>
        private string TryToFetchIP()
        {
            try
            {
                Ping pingBriveDor = new Ping();
                PingReply reply = pingBriveDor.Send("BriveDorVault");
                if (reply.Status.ToString() == "Success")
                {
                    LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] " + "[ping result success: " + reply.Address.ToString() + " ]");
                    return reply.Address.ToString();
                }
                else
                {
                    LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[ping result failed]");
                    return "error";
                }
            }
            catch (Exception)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[exception while pinging vault.]");
                return "error";
            }
        }

        /// <summary>
        /// Shared by every watcher loop and output handler in this window. Handlers set it to true,
        /// and the loops read it and reset it to false once a second.
        /// </summary>
        public bool dataReceived = false;
        public bool errorReceived = false;

        /// <summary>
        /// Logs each rsync_r error line to both logs and counts it as activity, so error output
        /// also keeps the timeout from firing.
        /// </summary>
        private void restoreProc_ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            string msg = e.Data;
            if (e.Data != null)
            {
                dataReceived = true;
                errorReceived = true;
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Restore Error] [ " + e.Data + " ]");
                WriteRegularRestoreLog("[ ERROR ] [ " + DateTime.Now.ToString() + " ] [ Restore Error ] [ " + e.Data + " ]");
            }
        }

        /// <summary>
        /// Reads rsync --progress output. Lines with "%" update the progress text. Other lines
        /// without ":", "/sec" or "speedup" are taken as the name of the file now being copied.
        /// Every non-null line counts as activity for the timeout.
        /// </summary>
        private void restoreProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                String line = e.Data.Trim();

                // Lines containing "to consider" are split but otherwise ignored.
                if (line.Contains("to consider"))
                {
                    String[] parts = line.Split(' ');
                }
                else
                {
                    // Space runs become "|". For example "32768   50%  1.00MB/s  0:00:01" gives
                    // parts "32768", "50%", "1.00MB/s" and "0:00:01". That is 4 parts, so the text
                    // shows 50% for currentRestoringFile.
                    if (line.Contains("%"))
                    {
                        Regex regx = new Regex("[ ]{1,}", RegexOptions.None);
                        line = regx.Replace(line, "|");
                        string[] parts = line.Split('|');

                        if (parts.Count() > 3)
                        {
                            string fileSize = parts[0];
                            string percentageCompleted = parts[1];
                            string dataSpeed = parts[2];

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                RestoreProgressBox.Text = "Downloading : " + currentRestoringFile + " completed : " + percentageCompleted;

                                // At 100% the file counts as done and one success line is logged
                                // with its size. For example parts[0] "2048" is logged as "2 KB".
                                if (percentageCompleted.Replace("%", "").Trim() == "100")
                                {
                                    WriteRegularRestoreLog("[ Success ] [ " + DateTime.Now.ToString() + " ] [ Restored File Path : " + currentRestoringFile + ", File Size: " + CalculateFileSize(fileSize) + " ]");
                                }
                            }));
                        }
                    }
                    else if ((!line.Contains(":")) && (!line.Contains("/sec")) && (!line.Contains("speedup")))
                    {
                        // Because of the ":" filter above, a file name that contains ":" is never
                        // taken as the current file.
                        currentRestoringFile = line.Trim();
                    }
                }

                dataReceived = true;
            }
        }

        /// <summary>
        /// Walks the tree depth first. Each Checked node adds its Path once and is not descended,
        /// since its whole subtree is included. Indeterminate nodes are opened further, and
        /// Unchecked nodes are skipped.
        /// </summary>
        public void EnumerateAndFetchRestorePaths(Aga.Controls.Tree.Node node)
        {
            foreach (Aga.Controls.Tree.Node childNode in node.Nodes)
            {
                if (childNode.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    FinalRestorePathList.Add(childNode.Path);

                    try
                    {
                        FinalRestoreList.Add(childNode.Text, childNode.IsLeaf);
                    }
                    catch (Exception) { }
                }
                else if (childNode.CheckState == System.Windows.Forms.CheckState.Indeterminate)
                {
                    EnumerateAndFetchRestorePaths(childNode);
                }
            }
        }

        /// <summary>
        /// Builds a cygdrive path for the password file that starts with a quote and has no closing
        /// quote. Callers add the closing quote. "C:\A\temp\pass" becomes
        /// "\"/cygdrive/C/A/temp/pass".
        /// </summary>
        internal static string GetRsyncPassword()
        {
            string restoreTempConfig = (PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass").Replace(":", "");
            restoreTempConfig = "\"" + "/cygdrive/" + restoreTempConfig.Replace("\\", "/");
            return restoreTempConfig;
        }

        /// <summary>
        /// Runs rsync_l --list-only on one remote path and reads its output synchronously, so the
        /// caller's thread waits until rsync ends. Folder lines, which start with "d", are put
        /// before file lines and parsed into tree nodes. The tree is then shown in place of the
        /// "fetching" panel. Exceptions are only logged.
        /// </summary>
        private void FetchListingForPath(string remotePath)
        {
            try
            {
                string pathCygwinPassFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass";
                PRIVILEGEENABLED.GiveRestorePrivilege();
                App.SetFileAccessControl(pathCygwinPassFile);

                String rsyncFolderListCommand = " --list-only --password-file=" + GetRsyncPassword() + "\"" + "  " + "\"" +
                                                 App.user.username + "@" + App.user.ipAddress + "::" + remotePath + "\"";

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                startInfo.StandardErrorEncoding = Encoding.UTF8;
                startInfo.CreateNoWindow = true;
                startInfo.Arguments = rsyncFolderListCommand;
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe";

                LogWriter.MakeLogEntry("rsync_l exe Path: " + startInfo.FileName);
                LogWriter.MakeLogEntry("Arguements: " + startInfo.Arguments);

                using (Process process = Process.Start(startInfo))
                {
                    String result = string.Empty;
                    String line = string.Empty;
                    List<string> folderList = new List<string>();
                    List<string> fileList = new List<string>();
                    if (String.IsNullOrEmpty(result))
                    {
                        while (!process.StandardOutput.EndOfStream)
                        {
                            line = process.StandardOutput.ReadLine();
                            if (line != null)
                            {
                                line = line.Trim();
                                // Lines that start with "d" are directories in rsync's listing.
                                // Everything else, including summary lines, goes to the file list.
                                if (line.StartsWith("d"))
                                {
                                    folderList.Add(line);
                                }
                                else
                                {
                                    fileList.Add(line);
                                }
                            }

                        }
                        // Putting folders first makes AddChild create all folder nodes before any
                        // file nodes, so folders are listed above files.
                        folderList.AddRange(fileList);


                        if (folderList.Count > 0)
                        {
                            ParseRestoreListingOutput(folderList);
                        }

                        // Runs even when rsync printed nothing, so an empty folder still replaces
                        // the fetching panel with the tree.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            FetchingList.Visibility = System.Windows.Visibility.Collapsed;
                            RestoreTreeViewGrid.Visibility = System.Windows.Visibility.Visible;
                        }));

                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("Execption while fetch listing. " + ex.Message);
            }
        }

        /// <summary>
        /// Starts rsync_l with the given arguments and watches it with the same 61-second silence
        /// rule. Its output handler is empty, and its error handler only logs. On timeout it stops
        /// the async reads and leaves the loop without killing the process.
        /// </summary>
        private void LaunchRSyncProcess(String arguments)
        {
            #region Setting Start Info

            System.Diagnostics.ProcessStartInfo startRsyncInfo = new System.Diagnostics.ProcessStartInfo();

            startRsyncInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startRsyncInfo.UseShellExecute = false;

            startRsyncInfo.RedirectStandardOutput = true;
            startRsyncInfo.RedirectStandardError = true;

            startRsyncInfo.StandardOutputEncoding = Encoding.UTF8;
            startRsyncInfo.StandardErrorEncoding = Encoding.UTF8;

            startRsyncInfo.CreateNoWindow = true;

            startRsyncInfo.Arguments = arguments;
            startRsyncInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe";
            #endregion
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(startRsyncInfo);
            currentProcessID = process.Id;
            process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(proc_ErrorDataReceived);
            process.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(proc_OutputDataReceived);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            int i = 0;

            while (!process.HasExited)
            {
                Thread.Sleep(1000);
                if (!dataReceived)
                {
                    i++;
                }
                else
                {
                    i = 0;
                    dataReceived = false;
                }

                if (i > 60)
                {
                    process.CancelErrorRead();
                    process.CancelOutputRead();
                    break;
                }
                process.Refresh();
            }
            process.Close();
        }

        private void proc_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Formats a byte count with base-1024 units and up to two decimals. 512 gives "512 B",
        /// 1536 gives "1.5 KB", and 1048576 gives "1 MB" (1048576/1024 = 1024 &gt; 1023, and /1024
        /// again = 1). An empty or null input returns an empty string.
        /// </summary>
        public string CalculateFileSize(string valueInBytes)
        {
            string calculatedFileSize = string.Empty;
            if (!string.IsNullOrEmpty(valueInBytes))
            {
                // Convert.ToDecimal throws on text that is not a number, and this method does not
                // catch that.
                var valueToBeCalculated = Convert.ToDecimal(valueInBytes);

                if (valueToBeCalculated < (1024))
                    calculatedFileSize = Math.Round(valueToBeCalculated, 2).ToString() + " B";
                else if ((valueToBeCalculated / 1024) > 1023)
                {
                    if ((valueToBeCalculated / 1024 / 1024) > 1023)
                        calculatedFileSize = Math.Round(valueToBeCalculated / 1024 / 1024 / 1024, 2).ToString() + " GB";
                    else
                        calculatedFileSize = Math.Round(valueToBeCalculated / 1024 / 1024, 2).ToString() + " MB";
                }
                else
                {
                    calculatedFileSize = Math.Round(valueToBeCalculated / 1024, 2).ToString() + " KB";
                }
            }
            return calculatedFileSize;
        }

        /// <summary>
        /// Logs each listing error line and counts it as activity for the watcher loops.
        /// </summary>
        private void proc_ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            string msg = e.Data;
            if (e.Data != null)
            {
                dataReceived = true;
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Listing Error] [ " + e.Data + " ]");
            }
        }

        /// <summary>
        /// Turns buffered rsync --list-only lines into tree nodes. Each line has permissions, size,
        /// date, time and name, separated by spaces. Entries named "." or starting with "." are
        /// skipped, as is the "total size" summary. A line may be dropped if an expand or collapse
        /// happens mid-parse. The wait cursor is cleared at the end.
        /// </summary>
        private void ParseRestoreListingOutput(List<string> folderFileList)
        {
            try
            {
                expandOrCollapseEventFired = false;
                foreach (string line in folderFileList)
                {
                    // An expand or collapse during parsing means the user moved on, and
                    // selectedNode may now point elsewhere. The remaining lines are dropped so no
                    // nodes land under the wrong parent.
                    if (expandOrCollapseEventFired)
                        break;

                    string localLine = line.Trim();
                    dataReceived = true;
                    Regex regx = new Regex("[ ]{1,}", RegexOptions.None);
                    // "-rw-r--r--   1536 D T notes.txt" becomes "-rw-r--r--|1536|D|T|notes.txt",
                    // which gives parts[4] "notes.txt", a file with size "1.5 KB", and modified "D
                    // T".
                    localLine = regx.Replace(localLine, "|");
                    if (localLine.Contains('|'))
                    {
                        string[] parts = localLine.Split('|');

                        if (parts.Count() > 4 && parts[4] != ".")
                        {
                            string folder = parts[4];
                            if (!folder.StartsWith(".") && !localLine.StartsWith("total|size"))
                            {
                                bool isFile;
                                string size = string.Empty;
                                // A name with spaces is split over parts 4 and on, and is joined
                                // back with single spaces. Because space runs were collapsed
                                // first, "my  file" comes back as "my file".
                                if (parts.Length > 5)
                                {
                                    for (int i = 5; i < parts.Length; i++)
                                    {
                                        folder = folder + " " + parts[i];
                                    }
                                }

                                // A leading "d" in the permissions marks a folder. Folders get no
                                // size, while files get parts[1] formatted by CalculateFileSize.
                                if (parts[0].StartsWith("d"))
                                {
                                    isFile = false;
                                }
                                else
                                {
                                    isFile = true;
                                    size = CalculateFileSize(parts[1]);
                                }

                                var dateModified = parts[2] + " " + parts[3];
                                // Invoke waits until the node is added on the UI thread, so nodes
                                // appear in the order of the lines.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    AddChild(folder, isFile, size, dateModified);
                                }));
                            }
                        }
                    }

                }

                // Put back here as well as in the expansion thread, so a listing started without
                // an expansion also clears the wait cursor.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }));


            }
            catch (Exception exc)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Output Parsing Error] [ " + exc.Message + " ]");
            }
        }
        private void RestoreTreeView_SelectionChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When a box is clicked, an Indeterminate node is forced to Unchecked. The new state is
        /// pushed down to the loaded children and then recomputed upward through every ancestor.
        /// </summary>
        private void NodeCheckBox_CheckStateChanged(object sender, TreePathEventArgs e)
        {
            if (e.Path.LastNode != null)
            {
                if ((e.Path.LastNode as Aga.Controls.Tree.Node).CheckState == System.Windows.Forms.CheckState.Indeterminate)
                {
                    (e.Path.LastNode as Aga.Controls.Tree.Node).CheckState = System.Windows.Forms.CheckState.Unchecked;
                }
                ChildChecks(e.Path.LastNode as Aga.Controls.Tree.Node);
                ParentCheck(e.Path.LastNode as Aga.Controls.Tree.Node);
            }
        }

        #region FetchingFileListing

        /// <summary>
        /// Set to the id of the most recently started rsync in this window and only written, never
        /// read, by the code shown.
        /// </summary>
        int currentProcessID = 0;

        #endregion

        /// <summary>
        /// Holds the latest expansion thread. Any earlier thread keeps running and waits on
        /// listingLock.
        /// </summary>
        Thread listingThread;
        /// <summary>
        /// Serializes expansion listings, so selectedNode and path belong to a single expansion
        /// while its children are added.
        /// </summary>
        readonly object listingLock = new object();

        /// <summary>
        /// Raises the cancel flag first, then kills every process named rsync_r on the machine. The
        /// running CallRestoreCommand then sees its process exit, and LaunchRestoreThread reads the
        /// flag and stops.
        /// </summary>
        private void CancelRestore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RestoreCancelled = true;
            try
            {
                foreach (Process p in Process.GetProcesses())
                {
                    if (p.ProcessName == "rsync_r")
                    {
                        if (p != null && !(p.HasExited))
                        {
                            p.Kill();
                            LogWriter.MakeLogEntry("[Restore-Stopped][ " + DateTime.Now.ToString() + " ] " + "[Cancel Restore - process killing Success.] ");
                        }
                        else
                        {
                            LogWriter.MakeLogEntry("[Restore-Info][ " + DateTime.Now.ToString() + " ] " + "[Process exited before killing.] ");
                        }                        
                    }
                }
            }
            catch (Exception)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Cancel Restore - process killing failed.] ");
            }
        }

        #region SnapShotHandling
        /// <summary>
        /// Empty while the live module is shown, otherwise the chosen snapshot's Tag. Restore_Click
        /// uses it when the whole root is checked.
        /// </summary>
        string selectedSnapshotRootPath = string.Empty;

        /// <summary>
        /// Switching to a real snapshot replaces the model and lists the snapshot's root on the UI
        /// thread, which waits for rsync. The heading then shows the snapshot, the clear button
        /// appears and the search box is hidden.
        /// </summary>
        private void SnapShot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 is the "Snapshot" placeholder and -1 means no selection, so resets made
                // by ClearSnapshotView and other code start no listing.
                if (SnapShotCombo.SelectedIndex != 0 && SnapShotCombo.SelectedIndex != -1)
                {
                    ComboBoxItem selected = SnapShotCombo.SelectedItem as System.Windows.Controls.ComboBoxItem;

                    _model.Nodes.Clear();
                    _model = new TreeModel();
                    RestoreTreeView.Model = _model;
                    // A null selectedNode makes AddChild add top-level nodes, prefixed with the
                    // selected item's Tag.
                    selectedNode = null;

                    if (selected != null && selected.Tag != null)
                    {
                        FetchListingForPath(selected.Tag.ToString());
                        selectedSnapshotRootPath = selected.Tag.ToString();

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            SnapshotClear.Visibility = System.Windows.Visibility.Visible;
                            SnapshotBorder.Width = 155;
                            SearchGrid.Visibility = System.Windows.Visibility.Hidden;
                            SnapShotHeading.Text = "Snapshot as on : " + selected.Content;
                            SnapShotHeading.Visibility = System.Windows.Visibility.Visible;
                        }));
                    }
                   
                }
            }
            catch (Exception exp)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Exception in SnapShot_SelectionChanged] " + exp.Message);
            }
        }
        
        /// <summary>
        /// Lists "backup/.zfs/snapshot/" with rsync_l. With no destination rsync only lists, and
        /// the output handler adds each entry as a top-level node without size or date. It uses the
        /// shared 61-second silence rule and on timeout only stops reading and logs.
        /// </summary>
        private void FetchSelectedSnapshotListing(object p)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.CreateNoWindow = true;

            string pathCygwinPassFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass";
            PRIVILEGEENABLED.GiveRestorePrivilege();
            App.SetFileAccessControl(pathCygwinPassFile);

            String rsyncFolderListCommand = " --password-file=" + GetRsyncPassword() + "\"" + " " +
                                            App.user.username + "@" + App.user.ipAddress + "::" + "backup/.zfs/snapshot/";

            startInfo.Arguments = rsyncFolderListCommand;
            startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe";
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo);
            currentProcessID = process.Id;
            process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(SSListingForTreeProc_ErrorDataReceived);
            process.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(SSListingForTreeProc_OutputDataReceived);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            int i = 0;

            while (!process.HasExited)
            {
                Thread.Sleep(1000);
                if (!dataReceived)
                {
                    i++;
                }
                else
                {
                    i = 0;
                    dataReceived = false;
                }

                if (i > 60)
                {
                    process.CancelErrorRead();
                    process.CancelOutputRead();
                    LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Timeout error. Snapshot loading Failed in FetchSelectedSnapshotListing.] ");
                    break;
                }
                process.Refresh();
            }
            process.Close();
        }

        /// <summary>
        /// Adds each listed entry whose name field is not "." as a tree node through AddChild.
        /// Entries whose line has fewer than five fields are skipped, and exceptions are swallowed.
        /// </summary>
        private void SSListingForTreeProc_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            try
            {
                if (e.Data != null)
                {
                    String localLine = e.Data.Trim();
                    dataReceived = true;
                    Regex regx = new Regex("[ ]{1,}", RegexOptions.None);
                    localLine = regx.Replace(localLine, "|");
                    if (localLine.Contains('|'))
                    {
                        string[] parts = localLine.Split('|');

                        if (parts.Count() > 4 && parts[4] != ".")
                        {
                            bool isFile;
                            string folder = parts[4];

                            if (parts[0].StartsWith("d"))
                            {
                                isFile = false;
                            }
                            else
                            {
                                isFile = true;
                            }

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                AddChild(folder, isFile);
                            }));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Error lines only count as activity for the watcher loop.
        /// </summary>
        private void SSListingForTreeProc_ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                string msg = e.Data.Trim();
                dataReceived = true;
            }
        }

        private void SnapShot_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Starts DummyListingCall on its own thread and waits 2 s. Then it lists the module root
        /// synchronously on the calling thread and starts the snapshot scan on a background thread.
        /// Window_Loaded calls it on a new thread and LaunchRestoreThread on its worker thread, so
        /// the UI thread is not held by these waits.
        /// </summary>
        private void LoadSnapShotComboBox()
        {
            try
            {
                Thread dummyListing = new Thread(DummyListingCall);
                dummyListing.Start();
                Thread.Sleep(2000);
                LogWriter.MakeLogEntry("Before FetchListingForPath");
                FetchListingForPath(App.user.moduleName + "/");
                LogWriter.MakeLogEntry("After FetchListingForPath");
                Thread SnapShotListing = new Thread(
                    delegate()
                    {
                        SnapShotOverallListing();
                    });
                SnapShotListing.IsBackground = true;
                SnapShotListing.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lists the snapshot folders and keeps only directory lines. It then checks each snapshot
        /// other than "." and "snapshot" in reverse listing order, one at a time, through
        /// FecthUserListingForSS. The snapshot combo is filled in that order.
        /// </summary>
        private void SnapShotOverallListing()
        {
            try
            {
                String result = string.Empty;
                String line = string.Empty;
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                startInfo.StandardErrorEncoding = Encoding.UTF8;
                startInfo.CreateNoWindow = true;

                List<string> folderList = new List<string>();

                string pathCygwinPassFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass";
                PRIVILEGEENABLED.GiveRestorePrivilege();
                App.SetFileAccessControl(pathCygwinPassFile);

                String rsyncFolderListCommand = " --password-file=" + GetRsyncPassword() + "\"" + " " +
                                                 App.user.username + "@" + App.user.ipAddress + "::" + "backup/.zfs/snapshot/";

                startInfo.Arguments = rsyncFolderListCommand;
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe";

                LogWriter.MakeLogEntry("rsync_l exe Path: " + startInfo.FileName);
                LogWriter.MakeLogEntry("Arguements: " + startInfo.Arguments);

                using (Process process = Process.Start(startInfo))
                {
                    // result is never assigned, so this branch always runs and reads stdout to the
                    // end before parsing.
                    if (String.IsNullOrEmpty(result))
                    {
                        while (!process.StandardOutput.EndOfStream)
                        {
                            line = process.StandardOutput.ReadLine();
                            if (line != null)
                            {
                                line = line.Trim();
                                if (line.StartsWith("d"))
                                {
                                    folderList.Add(line);
                                }
                            }
                        }
                    }
                }

                // Reversing the list changes the order in which snapshots are checked, and so the
                // order of their entries in the combo.
                folderList.Reverse();
                foreach (string fileSystemEntry in folderList)
                {
                    Regex regx = new Regex("[ ]{1,}", RegexOptions.None);
                    var newLine = regx.Replace(fileSystemEntry, "|");
                    if (newLine.Contains('|'))
                    {
                        string[] parts = newLine.Split('|');
                        // parts[4] is the snapshot folder name. The "." entry and an entry named
                        // "snapshot" are not snapshots to check.
                        if (parts.Count() > 4 && parts[4] != "." && parts[4] != "snapshot")
                        {
                            Thread fetchIndiUserBackUp = new Thread(
                             delegate()
                             {
                                 FecthUserListingForSS(parts[4]);

                             });

                            // Join makes each check finish before the next starts. The checks
                            // share dataReceived and add to the combo, so running them one at a
                            // time keeps their effects apart.
                            fetchIndiUserBackUp.Start();
                            fetchIndiUserBackUp.Join();
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[SnapShotOverallListing] " + "[ " + exp.ToString() + " ]");
            }
        }

        /// <summary>
        /// Applies the same per-line filter as SnapShotOverallListing, but from an output callback.
        /// The Join blocks rsync's output-reading thread until each snapshot check finishes.
        /// </summary>
        private void SSListingProc_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                String localLine = e.Data.Trim();
                dataReceived = true;
                Regex regx = new Regex("[ ]{1,}", RegexOptions.None);
                localLine = regx.Replace(localLine, "|");
                if (localLine.Contains('|'))
                {
                    string[] parts = localLine.Split('|');
                    if (parts.Count() > 4 && parts[4] != "." && parts[4] != "snapshot")
                    {
                        Thread fetchIndiUserBackUp = new Thread(
                         delegate()
                         {
                             FecthUserListingForSS(parts[4]);

                         });

                        fetchIndiUserBackUp.Start();
                        fetchIndiUserBackUp.Join();
                    }
                }
            }
        }

        /// <summary>
        /// Lists one snapshot folder and, for an entry named exactly the current user name, checks
        /// whether that user folder has content. It uses the shared 61-second silence rule and on
        /// timeout only stops reading and logs.
        /// </summary>
        private void FecthUserListingForSS(string p)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.CreateNoWindow = true;

            string pathCygwinPassFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass";
            PRIVILEGEENABLED.GiveRestorePrivilege();
            App.SetFileAccessControl(pathCygwinPassFile);

            String rsyncFolderListCommand = " --password-file=" + GetRsyncPassword() + "\"" + " " +
                                            App.user.username + "@" + App.user.ipAddress + "::" + "backup/.zfs/snapshot/" + p + "/";

            startInfo.Arguments = rsyncFolderListCommand;
            startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe";
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo);
            currentProcessID = process.Id;
            process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(SSUserListingProc_ErrorDataReceived);
            process.OutputDataReceived +=new DataReceivedEventHandler((object sender, DataReceivedEventArgs e) =>
                                                                    {
                                                                        if (e.Data != null)
                                                                        {
                                                                            String localLine = e.Data.Trim();
                                                                            dataReceived = true;
                                                                            Regex regx = new Regex("[ ]{1,}", RegexOptions.None);
                                                                            localLine = regx.Replace(localLine, "|");
                                                                            if (localLine.Contains('|'))
                                                                            {
                                                                                string[] parts = localLine.Split('|');
                                                                                // Only the current user's folder inside the snapshot
                                                                                // is considered. Other users' folders are ignored.
                                                                                if (parts.Count() > 4 && parts[4] != "." && parts[4] == App.user.username)
                                                                                {
                                                                                    Thread fetchIndiUserBackUp = new Thread(
                                                                                     delegate()
                                                                                     {
                                                                                         CheckIfUserFolderEmpty(p,parts);

                                                                                     });

                                                                                    // Joining inside the callback holds further output
                                                                                    // from this listing until the check's own rsync
                                                                                    // ends. The check also sets dataReceived, which
                                                                                    // keeps resetting this loop's silence counter
                                                                                    // meanwhile.
                                                                                    fetchIndiUserBackUp.Start();
                                                                                    fetchIndiUserBackUp.Join();
                                                                                }
                                                                            }

                                                                        }
                                                                    });
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            int i = 0;

            while (!process.HasExited)
            {
                Thread.Sleep(1000);
                if (!dataReceived)
                {
                    i++;
                }
                else
                {
                    i = 0;
                    dataReceived = false;
                }

                if (i > 60)
                {
                    process.CancelErrorRead();
                    process.CancelOutputRead();
                    LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Timeout error. Snapshot loading Failed in FecthUserListingForSS.] ");
                    break;
                }
                process.Refresh();
            }
            process.Close();
        }

        /// <summary>
        /// Lists "&lt;snapshot&gt;/&lt;user&gt;/" and, if it has any entry other than ".", adds a
        /// combo item for that snapshot. The item shows the snapshot's date and a 12-hour time, and
        /// its Tag holds the full remote path. Empty user folders add nothing.
        /// </summary>
        private void CheckIfUserFolderEmpty(string snapshot,string[] parts)
        {
            bool isFolderEmpty = true;
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.CreateNoWindow = true;

            string pathCygwinPassFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass";
            PRIVILEGEENABLED.GiveRestorePrivilege();
            App.SetFileAccessControl(pathCygwinPassFile);

            String rsyncFolderListCommand = " --password-file=" + GetRsyncPassword() + "\"" + " " +
                                            App.user.username + "@" + App.user.ipAddress + "::" + "backup/.zfs/snapshot/" + snapshot + "/" + parts[4] + "/";

            startInfo.Arguments = rsyncFolderListCommand;
            startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe";
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo);
            process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(SSUserListingProc_ErrorDataReceived);
            process.OutputDataReceived += new DataReceivedEventHandler((object sender, DataReceivedEventArgs e) =>
            {
                if (e.Data != null)
                {
                    String localLine = e.Data.Trim();
                    dataReceived = true;

                    Regex regx = new Regex("[ ]{1,}", RegexOptions.None);
                    localLine = regx.Replace(localLine, "|");

                    if (localLine.Contains('|'))
                    {
                        string[] childparts = localLine.Split('|');
                        // Any entry besides "." counts as content. The return only leaves this
                        // callback, and later lines keep setting the flag.
                        if (childparts.Count() > 4 && childparts[4] != ".")
                        {
                            isFolderEmpty = false;
                            return;
                        }
                    }
                }
            });
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            
            int i = 0;

            while (!process.HasExited)
            {
                Thread.Sleep(1000);
                if (!dataReceived)
                {
                    i++;
                }
                else
                {
                    i = 0;
                    dataReceived = false;
                }

                if (i > 60)
                {
                    process.CancelErrorRead();
                    process.CancelOutputRead();
                    LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] " + "[Timeout error. Snapshot loading Failed in CheckIfUserFolderEmpty.] ");
                    break;
                }
                process.Refresh();
            }
            process.Close();
           
            // Runs after rsync has exited or the watcher has timed out, so the flag reflects all
            // lines seen by then.
            if (!isFolderEmpty)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SnapshotBorder.Visibility = System.Windows.Visibility.Visible;
                    SnapShotCombo.Visibility = System.Windows.Visibility.Visible;

                    // The first snapshot found also creates the "Snapshot" placeholder at index 0,
                    // which the selection handler ignores.
                    if (SnapShotCombo.Items.Count == 0)
                    {
                        ComboBoxItem itemselect = new ComboBoxItem();
                        itemselect.Content = "Snapshot";
                        itemselect.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        SnapShotCombo.Items.Add(itemselect);
                        SnapShotCombo.SelectedIndex = 0;
                        (SnapShotCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    }

                    // Items are added only while the combo holds 30 or fewer, so it ends with at
                    // most the placeholder and 30 snapshots. The duplicate test comes after this
                    // count test.
                    if (SnapShotCombo.Items.Count <= 30)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        // The snapshot name must have a "-" before an eight-character date part
                        // and a "." before the time. The first two characters after the "." are
                        // the hour. For "P-YYYYMMDD.HHMM" the hour is HH.
                        int hour = Convert.ToInt32((snapshot.Split('.')[1].Split('-')[0].Substring(0, 2)));
                        string mode = string.Empty;
                        int hr = hour;

                        // Hours 12 to 23 are PM. 15 shows as 3 and 12 stays 12, giving "YYYY/MM/DD
                        // 3:MM PM". The hour is written without a leading zero here.
                        if (hour > 11)
                        {
                            if (hour != 12)
                                hr = hour - 12;

                            mode = "PM";
                            // Split('-')[1] with Split('.')[0] gives "YYYYMMDD". Inserting "/" at
                            // 4 and then at 7 gives "YYYY/MM/DD".
                            item.Content = snapshot.Split('-')[1].Split('.')[0].Insert(4, "/").Insert(7, "/") + " " + hr + ":" + snapshot.Split('.')[1].Split('-')[0].Substring(2) + " " + mode;
                        }
                        else
                        {
                            mode = "AM";
                            // Hours 00 to 11 keep their two-digit form with ":" inserted, so 9
                            // shows as "09:MM AM" and midnight as "00:MM AM".
                            item.Content = snapshot.Split('-')[1].Split('.')[0].Insert(4, "/").Insert(7, "/") + " " + snapshot.Split('.')[1].Split('-')[0].Insert(2, ":") + " " + mode;
                        }
                        
                        // This Tag is what SnapShot_SelectionChanged lists and what AddChild uses
                        // as the prefix for top-level node paths.
                        item.Tag = "backup/.zfs/snapshot/" + snapshot + "/" + parts[4] + "/";
                        // A snapshot already in the combo with the same Tag is not added again,
                        // which matters when the list is rebuilt after a restore.
                        if (!SnapShotCombo.Items.Cast<ComboBoxItem>().Any(existing => Equals(existing.Tag, item.Tag)))
                        {
                            SnapShotCombo.Items.Add(item);
                        }
                    }
                }));
            }
        }

        private void SSUserListingProc_ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                String localLine = e.Data.Trim();
            }
        }

        private void SSListingProc_ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                String localLine = e.Data.Trim();
            }
        }

        /// <summary>
        /// Empties the tree and drops the chosen snapshot, so the next root listing starts from the
        /// module's top.
        /// </summary>
        private void ClearSnapshotView()
        {
            // Setting SelectedItem to null raises SnapShot_SelectionChanged with index -1, which
            // that handler ignores, so no listing starts from here.
            _model = new TreeModel();
            RestoreTreeView.Model = _model;
            selectedNode = null;
            SnapShotCombo.SelectedItem = null;
            SnapshotClear.Visibility = System.Windows.Visibility.Collapsed;
            SnapshotBorder.Width = 135;
            SnapShotHeading.Text = string.Empty;
            SnapShotHeading.Visibility = System.Windows.Visibility.Collapsed;
            SearchGrid.Visibility = System.Windows.Visibility.Visible;
            selectedSnapshotRootPath = string.Empty;
        }

        /// <summary>
        /// Returns to the live module: the view is reset, the root is listed on the UI thread (the
        /// UI waits for rsync), and the combo goes back to its placeholder.
        /// </summary>
        private void SnapshotClear_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ClearSnapshotView();
            FetchListingForPath(App.user.moduleName + "/");
            if (SnapShotCombo.Items.Count > 0)
            {
                SnapShotCombo.SelectedIndex = 0;
            }

        }
 
        private void Timer_Tick_Snapshot(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Creates the empty model, sets the restore target, wires the tree's expand and collapse
        /// events and starts loading the snapshot list. LoadSnapShotComboBox runs on a new thread,
        /// so the window can appear before any listing arrives.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _model = new TreeModel();
            RestoreTreeView.Model = _model;

            string userSelectedRestoreLocation = ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.GetUserSelectedRestorePath();
            if (string.IsNullOrEmpty(userSelectedRestoreLocation))
            {
                // With no saved target, the user's Documents folder is used and saved, so later
                // windows open with the same folder.
                userSelectedRestoreLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteUserSelectedRestorePath(userSelectedRestoreLocation);
            }
            RestorePath.Text = userSelectedRestoreLocation;

            // Expanding is wired here, and every folder's contents are fetched through it.
            RestoreTreeView.Expanding += new EventHandler<TreeViewAdvEventArgs>(RestoreTreeView_Expanding);
            RestoreTreeView.Expanded += new EventHandler<TreeViewAdvEventArgs>(RestoreTreeView_Expanded);
            RestoreTreeView.Collapsed += new EventHandler<TreeViewAdvEventArgs>(RestoreTreeView_Collapsed);
            SnapshotClear.Visibility = System.Windows.Visibility.Collapsed;
            SnapshotBorder.Width = 135;
            SearchGrid.Visibility = System.Windows.Visibility.Visible;
            SnapShotCombo.Text = "Loading...";
            Thread LoadSnapshotCombox = new Thread(LoadSnapShotComboBox);
            if (LoadSnapshotCombox != null)
                LoadSnapshotCombox.Start();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Window_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ticking the header box selects every search row and unticking clears them. Each change
        /// fires SearchListView_SelectionChanged, which rebuilds the restore paths.
        /// </summary>
        private void selectAll_Click(object sender, RoutedEventArgs e)
        {
            if (selectAll.IsChecked.HasValue && (selectAll.IsChecked.Value))
            {
                SearchListView.SelectAll();
            }
            else
            {
                SearchListView.UnselectAll();
            }
        }

        private void checkedListView_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The path list is rebuilt from the whole current selection each time. FilePath
        /// "docs/a.txt" for user "u" becomes "backup/u/docs/a.txt".
        /// </summary>
        private void SearchListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SearchRestorePathList.Clear();
            foreach (SearchModal selectedModel in SearchListView.SelectedItems)
            {
                SelectedList.Add(selectedModel);
                var RestoreFile = "backup/" + App.user.username + "/" + selectedModel.FilePath;
                SearchRestorePathList.Add(RestoreFile);
            }
        }

        /// <summary>
        /// Shows a window centered on the screen without blocking the caller.
        /// </summary>
        void ShowCentered(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }

        /// <summary>
        /// Switches to the list view and finds paths in the local vaultDB that contain the typed
        /// text, using a LIKE query whose escape character is "|". Rows fill SearchList and the
        /// "items found" count is shown. Zero rows shows the empty-result panel instead. Database
        /// errors are logged and leave an empty list.
        /// </summary>
        private void SearchClick_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RestoreTreeviewTopGrid.Visibility = System.Windows.Visibility.Hidden;
            RestoreTreeViewGrid.Visibility = System.Windows.Visibility.Hidden;
            RestoreListView.Visibility = System.Windows.Visibility.Visible;

            RestoreListViewTopGrid.Visibility = System.Windows.Visibility.Visible;
            BottomGrid.Visibility = System.Windows.Visibility.Visible;
            NoSearch.Visibility = System.Windows.Visibility.Hidden;

            SearchListView.Visibility = System.Windows.Visibility.Visible;

            SearchList.Clear();
            SqliteDatabase.DBWrapper sqlObj = new SqliteDatabase.DBWrapper();
            string VaultDBSource = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\DB\vaultDB.IDr";

            try
            {               
                sqlObj.IsDBExists(VaultDBSource);
                sqlObj.OpenDB(VaultDBSource);
                string exactSearchValue = SearchTermTextBox.Text;
                // Typed "*" is dropped, "%" and "_" are escaped with "|", and quotes are doubled
                // for the SQL literal. The text is then wrapped in "%". For example "a_b" becomes
                // "%a|_b%", matching paths that contain "a_b" literally.
                exactSearchValue = exactSearchValue.Replace("*", "");
                exactSearchValue = exactSearchValue.Replace("%", "|%");
                exactSearchValue = exactSearchValue.Replace("_", "|_");
                exactSearchValue = exactSearchValue.Replace("'", "''");
                exactSearchValue = "%" + exactSearchValue + "%";
                DateTime start = DateTime.Now;

                string exactQuery = string.Format(@"select path,lmd,size from vaultDB where path LIKE '{0}' escape '|';", exactSearchValue);

                SqliteDatabase.SqliteQueryResult objectQryRes = sqlObj.ExecuteQuery(exactQuery);
                DateTime end = DateTime.Now;
                var timespan = end.Subtract(start);
                List<string> searchRestorePathList = new List<string>();
                // The do-while reads one row before testing EOF, so it is entered only when the
                // first EOF check says a row is there.
                if (objectQryRes != null && !objectQryRes.EOF())
                {
                    long rowCount = 0;

                    do
                    {
                        SearchModal objSearchModal = new SearchModal();
                        objSearchModal.FilePath = objectQryRes.GetFieldValue(0).TrimStart(new Char[] { });
                        objSearchModal.LMD = objectQryRes.GetFieldValue(1);
                        objSearchModal.Size = objectQryRes.GetFieldValue(2);
                        SearchList.Add(objSearchModal);
                        objectQryRes.NextRow();
                        rowCount++;
                    }
                    while (!objectQryRes.EOF());
                }
                if (objectQryRes != null)
                {
                    objectQryRes.FinalizeStmt();
                }
                sqlObj.CloseDB();
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[DB Exception][ " + DateTime.Now.ToString() + " ] " + ex.ToString());
            }

            SearchFileCount.Visibility = System.Windows.Visibility.Visible;
            SearchFileCount.Text = SearchList.Count() + " " + "items found";
            LogWriter.MakeLogEntry("[DB Result][ " + DateTime.Now.ToString() + " ] " + "Number of Items found :" + SearchList.Count());

            // An empty result hides the list and the bottom bar, so Restore cannot start from an
            // empty search.
            if (SearchList.Count() == 0)
            {
                NoSearch.Visibility = System.Windows.Visibility.Visible;
                SearchListView.Visibility = System.Windows.Visibility.Hidden;
                BottomGrid.Visibility = System.Windows.Visibility.Hidden;
            }

            SearchListView.ItemsSource = SearchList;            
        }

        /// <summary>
        /// Returns to the tree view. The selected search rows stay in SearchRestorePathList, but
        /// Restore_Click uses them only while the list view is visible.
        /// </summary>
        private void BackButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RestoreTreeviewTopGrid.Visibility = System.Windows.Visibility.Visible;
            RestoreTreeViewGrid.Visibility = System.Windows.Visibility.Visible;
            RestoreListView.Visibility = System.Windows.Visibility.Hidden;
            RestoreListViewTopGrid.Visibility = System.Windows.Visibility.Hidden;
            SearchFileCount.Visibility = System.Windows.Visibility.Hidden;
            NoSearch.Visibility = System.Windows.Visibility.Hidden;
            BottomGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Clicking any row's check box unticks the header "select all" box, so it no longer claims
        /// every row is selected.
        /// </summary>
        private void CheckboxClick_Click(object sender, RoutedEventArgs e)
        {
            if (selectAll.IsChecked.Value)
                selectAll.IsChecked = false;
        }

        #region EventHandling
        /// <summary>
        /// Enter runs the same search as clicking the search button. The null arguments are never
        /// read.
        /// </summary>
        private void SearchTermTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SearchClick_MouseDown(null, null);
            }
        }

        /// <summary>
        /// Lets the borderless window be dragged by any left-button press that reaches the window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Swaps the close icon for its hover image, and MouseLeave puts the normal image back.
        /// </summary>
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Uri resourceUri = new Uri("/Resources/close-icon_Mover.png", UriKind.Relative);
            Close.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }

        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri resourceUri = new Uri("/Resources/BriveDorVault_status_close.png", UriKind.Relative);
            Close.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }
        #endregion
        /// <summary>
        /// Starts an rsync_l --list-only run on the module root without reading its output. It
        /// waits about 2.1 s (21 checks 100 ms apart) and kills the process if it is still running.
        /// LoadSnapShotComboBox waits 2 s after starting this thread before doing its own root
        /// listing.
        /// </summary>
        private void DummyListingCall()
        {
            LogWriter.MakeLogEntry("[ " + DateTime.Now.ToString() + " ] " + "[DummyListingCall Entered] ");
            // Fetch backup module root listing
            #region Fetch Listing
            string path = App.user.moduleName + "/";
            string pathCygwinPassFile = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\temp\pass";
            PRIVILEGEENABLED.GiveRestorePrivilege();
            App.SetFileAccessControl(pathCygwinPassFile);
            String rsyncFolderListCommand = " --list-only --password-file=" + GetRsyncPassword() + "\"" + "  " + "\"" +
                                            App.user.username + "@" + App.user.ipAddress + "::" + path + "\"";

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.UseShellExecute = false;

            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;

            startInfo.CreateNoWindow = true;

            startInfo.Arguments = rsyncFolderListCommand;
            startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe";

            Process listingProcess = new Process();
            listingProcess.StartInfo = startInfo;
            listingProcess.Start();
            int i = 0;

            // Unlike the other watchers, this loop counts elapsed time, not silence, since no
            // output handler is attached.
            while (!listingProcess.HasExited)
            {
                i++;
                System.Threading.Thread.Sleep(100);
                
                if (i > 20)
                {
                    listingProcess.Kill();
                    break;
                }
            }
            listingProcess.Close();
            #endregion
            LogWriter.MakeLogEntry("[ " + DateTime.Now.ToString() + " ] " + "[DummyListingCall Exited] ");
        }
    }
}
