/*
 * Drives a borderless window for setting up one mailbox backup set. The set has a weekly schedule
 * of days and start time, an optional cut-off time, a local temporary location and a checkbox tree
 * of server, databases and mailboxes. The constructor fixes the set name and default locations.
 * Window_Loaded then restores any saved schedule and builds the tree from the server data
 * hashtable, re-ticking saved selections. Day checkbox handlers keep the nMonday to nSunday flags
 * and SelectedDaysCount in step with the ticks, and the tree handlers push check states down to
 * children and up to parents. Update_Click and RunNow_Click turn this state into schedule and
 * backup-set XML files, make sure the pipe server and service are running, signal the service and
 * close the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Runtime.InteropServices;

using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

using System.IO;
using RSyncTray;
using System.Security.AccessControl;
using System.Security.Principal;
using CalmeFen;
using System.Resources;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Interaction logic for ExServerBrickLevelScheduleView.xaml
    /// </summary>
    public partial class ExServerBrickLevelScheduleView : Window
    {
        /// <summary>
        /// Windows profile API that reads one key from an ini file into the caller's buffer,
        /// copying the given default when the key or the file is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Windows profile API that writes one key into an ini file, adding the section or key when
        /// it is absent.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        ///<Summary>
        /// IniWrite Fucntion is to write text to the given Available ini file
        ///</Summary>
        public void IniWrite(string section, string key, string value, string sFilePath)
        {
            // The value is lowercased before it is written, so whatever IniRead later returns for
            // this key is lowercase.
            WritePrivateProfileString(section, key, value.ToLower(), sFilePath);
        }

        ///<Summary>
        /// Function to read the text from the given Ini file
        ///</Summary>
        public string IniRead(string section, string key, string sFilePath)
        {
            // The buffer holds 255 characters; the API truncates longer values to fit, and an
            // absent key yields the empty default passed below.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(section, key, "", temp, 255, sFilePath);
            return temp.ToString();
        }

        /// <summary>
        /// Returns the folder path stored in a text file next to the executing assembly. A missing
        /// file or any read error gives an empty string, so callers that append subfolders then
        /// build a path with no base folder in front.
        /// </summary>
        public string GetLocalPath()
        {
            string sLocalPath = string.Empty;
            string filename = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\IBLocalAppPath.txt";
            try
            {
                if (File.Exists(filename))
                {
                    // Encoding.Unicode means the file is read as UTF-16 little-endian. The whole
                    // content, including any trailing newline, becomes the path untrimmed.
                    sLocalPath = File.ReadAllText(filename, Encoding.Unicode);
                }
            }
            catch
            {
                sLocalPath = string.Empty;
            }
            return sLocalPath;
        }

        /// <summary>
        /// Each day flag is 1 while that weekday is ticked and 0 otherwise. Update_Click and
        /// RunNow_Click write them Monday to Sunday as the seven schedule values.
        /// </summary>
        public int nMonday;
        public int nTuesday;
        public int nWednesday;
        public int nThursday;
        public int nFriday;
        public int nSaturday;
        public int nSunday;
        /// <summary>
        /// Follows the cut-off checkbox through its click handler; Update_Click reloads it from
        /// CutOffTimeCheckbox before using it.
        /// </summary>
        public bool bCutOff;

        /// <summary>
        /// StartTimeValue and CutoffTimeValue hold the colon-separated strings handed to
        /// XMLINFO.XMLWrite; a disabled cut-off is stored as -1:-1:-1.
        /// </summary>
        public string StartTimeValue = string.Empty;
        public string CutoffTimeValue = string.Empty;

        private bool expandOrCollapseEventFired;
        /// <summary>
        /// Filled by EnumerateAndFetchBackupPaths, which only appends, so it is cleared before each
        /// CreateBackupSetFile call.
        /// </summary>
        public List<string> SelectedBackupPaths = new List<string>();
        public Dictionary<string, bool> FinalRestoreList = new Dictionary<string, bool>();

        /// <summary>
        /// In edit mode the passed name is used as given, while a new set gets a BL_ prefix in its
        /// file names and in App.BLBksetname.
        /// </summary>
        private bool IsBkpSetEdit;
        /// <summary>
        /// Number of ticked weekdays. StartTime is enabled only while it is above zero.
        /// </summary>
        public int SelectedDaysCount;
        /// <summary>
        /// Name passed in for edit mode; the constructor shows it in BackupsetDB.
        /// </summary>
        public String BLCurrentBkpSet = String.Empty;
        public String BLCurrentBkpSetTime = String.Empty;

        Aga.Controls.Tree.TreeNodeAdv selectedNode;
        /// <summary>
        /// Tree model bound to ExchangeBrickTreeViewGrid. Window_Loaded creates an empty one first,
        /// so CreateBackupSetFile still finds a model if tree loading fails. The Fill methods
        /// replace it.
        /// </summary>
        private TreeModel _model;

        /// <summary>
        /// Server data: the server name maps to a separator-joined list of database names, and each
        /// database name maps to its own joined mailbox names.
        /// </summary>
        private Hashtable m_Exchdata;

        /// <summary>
        /// The set name and its visibility are set here, before Window_Loaded runs, because the
        /// saved schedule and backup set files are looked up there by BackupsetDB.Text.
        /// </summary>
        public ExServerBrickLevelScheduleView(Hashtable m_ExchDBdata, bool isEdit = false, string CurrentbkpSetname = "", string CurrentBkpSetTime = "")
        {
            InitializeComponent();
            // The passed hashtable goes through XMLINFO.HashTableClone into m_Exchdata, which
            // LoadBrickLevelTreeView reads later. A null m_Exchdata there makes the newer layout
            // load the server data itself.
            XMLINFO.HashTableClone(m_ExchDBdata, ref m_Exchdata);
            // Only binds the seven weekday rows. Ticks from a saved schedule are applied later, in
            // Window_Loaded, once the row checkboxes exist in the visual tree.
            DisplayScheduleData();
            BLCurrentBkpSet = CurrentbkpSetname;
            IsBkpSetEdit = isEdit;
            BLCurrentBkpSetTime = CurrentBkpSetTime;
            if (isEdit)
            {
                // In edit mode the name goes into BackupsetDB, but that box is hidden and
                // BackupsetDBTB is shown instead.
                BackupsetDB.Text = BLCurrentBkpSet;
                BackupsetDB.Visibility = Visibility.Hidden;
                BackupsetDBTB.Visibility = Visibility.Visible;
            }
            else
            {
                // A new set is named from the current time with no zero padding, so month 3 and
                // day 5 contribute "35" rather than "0305".
                BackupsetDB.Text = "BackupSet_" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second;
                BackupsetDB.Visibility = Visibility.Visible;
                BackupsetDBTB.Visibility = Visibility.Hidden;
            }

            // To Set Default Backup Location 
            string defaultbkplocation = System.IO.Path.GetPathRoot(Environment.SystemDirectory) + "BriveDorVaultCache\\";
            // The default is a cache folder at the root of the system drive, for example C:\ plus
            // the folder name when the system directory is C:\Windows\system32. A folder created
            // here is given full control for the current user. If creating it throws, the bare
            // drive root is used instead.
            try
            {
                if (!Directory.Exists(defaultbkplocation))
                {
                    Directory.CreateDirectory(defaultbkplocation);
                    XMLINFO.SetFullControlPermissionsToCurrentUser(defaultbkplocation);
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [" + "Create Directory failed for : " + defaultbkplocation + "]" + "[ " + ex.Message + " ]");
                defaultbkplocation = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
            }
            // BackupLocationTB is the local temporary location saved into the backup set file.
            // BackupLocation only displays the remote target.
            BackupLocationTB.Text = defaultbkplocation;
            BackupLocation.Text = "\\\\storage.example\\" + App.user.username + "\\" + System.Environment.MachineName + "\\" + BackupsetDB.Text.Trim();
            BackupLocation.ToolTip = BackupLocation.Text.Trim();
            // Paths over 42 characters are shown as their first 20 and last 21 characters around
            // "...", while the tooltip keeps the full path.
            if (BackupLocation.Text.Length > 42)
            {
                String path = BackupLocation.Text.Trim();
                String smallPath = path.Substring(0, 20) + "..." + path.Substring(path.Length - 21, 21);
                BackupLocation.Text = smallPath.Trim();
            }
        }

        /// <summary>
        /// Walks the visual tree depth first. Each matching child is yielded before its own
        /// descendants, and children that do not match are still searched. Only elements already
        /// realised in the visual tree are found, so list view row checkboxes appear only after the
        /// window has been laid out. A null root yields an empty sequence.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // The "is T" test already rejects null, so the null check adds nothing to
                    // which children are yielded.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Every drag of a header gripper sets the column width again, to 100 for the "Daily
        /// Schedule" column and 40 for all others, so dragging does not change the widths. The
        /// casts expect the thumb to sit in a GridViewColumnHeader template.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            GridViewColumnHeader header = ((e.OriginalSource as System.Windows.Controls.Primitives.Thumb).TemplatedParent as GridViewColumnHeader);
            String Value = header.Content.ToString();
            if (Value == "Daily Schedule")
            {
                header.Column.Width = 100;
            }
            else
            {
                header.Column.Width = 40;
            }
        }

        // select all chcekboxes in the schdule listview

        private void ScheduleListViewselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Ticks or clears every day checkbox and keeps the day flags in step. Checkboxes are
            // matched by Tag, so only those whose Tag is an English day name take part.
            bool? selectall = ScheduleListViewselectAll.IsChecked;
            if (selectall == true)
            {
                // Counting restarts at zero and adds one per matching checkbox, so repeated
                // select-all clicks give 7 with one checkbox per day, not a running total.
                SelectedDaysCount = 0;
                foreach (CheckBox cb in FindVisualChildren<CheckBox>(this))
                {
                    if (cb.Tag != null)
                    {
                        switch (cb.Tag.ToString())
                        {
                            case "Monday":
                                nMonday = 1;
                                cb.IsChecked = true;
                                SelectedDaysCount++;
                                break;
                            case "Tuesday":
                                nTuesday = 1;
                                cb.IsChecked = true;
                                SelectedDaysCount++;
                                break;
                            case "Wednesday":
                                nWednesday = 1;
                                cb.IsChecked = true;
                                SelectedDaysCount++;
                                break;
                            case "Thursday":
                                nThursday = 1;
                                cb.IsChecked = true;
                                SelectedDaysCount++;
                                break;
                            case "Friday":
                                nFriday = 1;
                                cb.IsChecked = true;
                                SelectedDaysCount++;
                                break;
                            case "Saturday":
                                nSaturday = 1;
                                cb.IsChecked = true;
                                SelectedDaysCount++;
                                break;
                            case "Sunday":
                                nSunday = 1;
                                cb.IsChecked = true;
                                SelectedDaysCount++;
                                break;
                        }
                    }
                }
            }
            else
            {
                foreach (CheckBox cb in FindVisualChildren<CheckBox>(this))
                {
                    // The count is zeroed on each pass of the loop, so after clearing it ends at
                    // 0.
                    SelectedDaysCount = 0;
                    if (cb.Tag != null)
                    {
                        switch (cb.Tag.ToString())
                        {
                            case "Monday":
                                nMonday = 0;
                                cb.IsChecked = false;
                                break;
                            case "Tuesday":
                                nTuesday = 0;
                                cb.IsChecked = false;
                                break;
                            case "Wednesday":
                                nWednesday = 0;
                                cb.IsChecked = false;
                                break;
                            case "Thursday":
                                nThursday = 0;
                                cb.IsChecked = false;
                                break;
                            case "Friday":
                                nFriday = 0;
                                cb.IsChecked = false;
                                break;
                            case "Saturday":
                                nSaturday = 0;
                                cb.IsChecked = false;
                                break;
                            case "Sunday":
                                nSunday = 0;
                                cb.IsChecked = false;
                                break;
                        }
                    }
                }
            }

            // StartTime stays disabled while no day is ticked. Saving without a ticked day is
            // refused in Update_Click.
            if (SelectedDaysCount == 0)
            {
                StartTime.IsEnabled = false;
            }
            else
            {
                StartTime.IsEnabled = true;
            }
        }

        // to check the checkboxes of indivual schedule listview items

        private void ScheduleCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // Adjusts one day flag and the running count from the clicked checkbox. The sender
            // must be a CheckBox whose Tag is a day name. Ticking a day leaves the select-all box
            // as it is, but unticking any day clears it.
            CheckBox checkbox = (sender as CheckBox);
            if (checkbox.IsChecked.Value)
            {
                switch (checkbox.Tag.ToString())
                {
                    case "Monday":
                        nMonday = 1;
                        SelectedDaysCount++;
                        break;
                    case "Tuesday":
                        nTuesday = 1;
                        SelectedDaysCount++;
                        break;
                    case "Wednesday":
                        nWednesday = 1;
                        SelectedDaysCount++;
                        break;
                    case "Thursday":
                        nThursday = 1;
                        SelectedDaysCount++;
                        break;
                    case "Friday":
                        nFriday = 1;
                        SelectedDaysCount++;
                        break;
                    case "Saturday":
                        nSaturday = 1;
                        SelectedDaysCount++;
                        break;
                    case "Sunday":
                        nSunday = 1;
                        SelectedDaysCount++;
                        break;
                }
            }
            else
            {
                switch (checkbox.Tag.ToString())
                {
                    case "Monday":
                        nMonday = 0;
                        ScheduleListViewselectAll.IsChecked = false;
                        // The count is floored at zero, so extra unticks never make it negative.
                        if (SelectedDaysCount > 0)
                            SelectedDaysCount = SelectedDaysCount - 1;
                        break;
                    case "Tuesday":
                        nTuesday = 0;
                        ScheduleListViewselectAll.IsChecked = false;
                        if (SelectedDaysCount > 0)
                            SelectedDaysCount = SelectedDaysCount - 1;
                        break;
                    case "Wednesday":
                        nWednesday = 0;
                        ScheduleListViewselectAll.IsChecked = false;
                        if (SelectedDaysCount > 0)
                            SelectedDaysCount = SelectedDaysCount - 1;
                        break;
                    case "Thursday":
                        nThursday = 0;
                        ScheduleListViewselectAll.IsChecked = false;
                        if (SelectedDaysCount > 0)
                            SelectedDaysCount = SelectedDaysCount - 1;
                        break;
                    case "Friday":
                        nFriday = 0;
                        ScheduleListViewselectAll.IsChecked = false;
                        if (SelectedDaysCount > 0)
                            SelectedDaysCount = SelectedDaysCount - 1;
                        break;
                    case "Saturday":
                        nSaturday = 0;
                        ScheduleListViewselectAll.IsChecked = false;
                        if (SelectedDaysCount > 0)
                            SelectedDaysCount = SelectedDaysCount - 1;
                        break;
                    case "Sunday":
                        nSunday = 0;
                        ScheduleListViewselectAll.IsChecked = false;
                        if (SelectedDaysCount > 0)
                            SelectedDaysCount = SelectedDaysCount - 1;
                        break;
                }
            }

            if (SelectedDaysCount == 0)
            {
                StartTime.IsEnabled = false;
            }
            else
            {
                StartTime.IsEnabled = true;
            }
        }

        //to drag the main window
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is no longer pressed. That exception
                // is logged instead of leaving the handler.
                DragMove();
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Exception - ExServerBrickLevelScheduleView- DragMove]" + " [ " + ex.Message + " ]");
            }
        }

        //Minimize the window
        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        //Close the Window
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens a copy of the trace log, not the log itself, with the shell's default program for
        /// .txt files. When the trace file is missing, a "No logs" message is shown.
        /// </summary>
        private void ViewBackupLogs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                String traceLogFile = GetLocalPath() + "\\IBCOMMON\\clusterMailtrace.txt";
                String logCopyFile = GetLocalPath() + "\\IBCOMMON\\BrickLevelBackup.txt";
                if (File.Exists(logCopyFile))
                {
                    // File.Copy below does not overwrite, so an older copy is deleted first.
                    // Without this the copy would throw and the log would not open.
                    File.Delete(logCopyFile);
                }
                if (File.Exists(traceLogFile))
                {
                    File.Copy(traceLogFile, logCopyFile);
                    // Process.Start with a file path relies on shell execution to choose the
                    // program that opens it.
                    System.Diagnostics.Process.Start(logCopyFile);
                }
                else
                {
                    MessageBox.Show("No logs", "BriveDor Vault");
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Exception - ViewBackupLogs]" + " [ " + ex.Message + " ]");
            }
        }

        // function to add checks to the nodes in the treeview for the mailboxes and user mailboxes

        private void NodeCheckBox_CheckStateChanged(object sender, Aga.Controls.Tree.TreePathEventArgs e)
        {
            // Runs after a tree checkbox changes. The state is first pushed to all descendants and
            // then the ancestors are recomputed. Children must be settled before parents, because
            // ParentCheck reads the children's states.
            if (e.Path.LastNode != null)
            {
                // A click that leaves a node indeterminate is treated as unchecking it. In the
                // shown code, indeterminate is otherwise set only by ParentCheck, for parents with
                // mixed children.
                if ((e.Path.LastNode as Node).CheckState == System.Windows.Forms.CheckState.Indeterminate)
                {
                    (e.Path.LastNode as Node).CheckState = System.Windows.Forms.CheckState.Unchecked;
                }
                ChildChecks((e.Path.LastNode as Node));
                ParentCheck((e.Path.LastNode as Node));
            }
        }

        /// <summary>
        /// Copies a checked or unchecked state to every descendant, depth first. An indeterminate
        /// parent leaves its subtree unchanged, and a leaf returns at once. An exception stops the
        /// walk, and nodes already changed stay changed.
        /// </summary>
        public void ChildChecks(Node SelParentNode)
        {
            if (!(SelParentNode.IsLeaf))
            {
                try
                {
                    if (SelParentNode != null)
                    {
                        System.Windows.Forms.CheckState SelParentNodeState = SelParentNode.CheckState;
                        if (SelParentNodeState != System.Windows.Forms.CheckState.Indeterminate)
                        {
                            for (int i = 0; i < SelParentNode.Nodes.Count; i++)
                            {
                                Node SelChildNode = SelParentNode.Nodes[i];
                                if (SelChildNode != null)
                                {
                                    SelChildNode.CheckState = SelParentNodeState;
                                }
                                if (!(SelParentNode.Nodes[i].IsLeaf))
                                {
                                    ChildChecks(SelParentNode.Nodes[i]);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Recomputes the parent from its children and repeats up the tree. Any indeterminate child
        /// makes the parent indeterminate, all checked make it checked, some checked make it
        /// indeterminate, and all unchecked make it unchecked. Example: three children, two checked
        /// and one unchecked, give count 2, so the parent becomes indeterminate. Recursion stops at
        /// a node whose Parent is null.
        /// </summary>
        public void ParentCheck(Node SelNode)
        {
            try
            {
                int count = 0;
                int unchkcount = 0;
                int i = 0;
                if (SelNode.Parent != null)
                {
                    for (i = 0; i < SelNode.Parent.Nodes.Count; i++)
                    {
                        Node Selchild = SelNode.Parent.Nodes[i];
                        // An indeterminate child settles the parent at once, so the remaining
                        // children are not counted.
                        if (Selchild.CheckState == System.Windows.Forms.CheckState.Indeterminate)
                        {
                            SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                            ParentCheck(SelNode.Parent);
                            return;
                        }

                        else if (Selchild.CheckState == System.Windows.Forms.CheckState.Checked)
                        {
                            count = count + 1;
                        }

                        else if (Selchild.CheckState == System.Windows.Forms.CheckState.Unchecked)
                        {
                            unchkcount = unchkcount + 1;
                        }
                    }

                    if (count == SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Checked;
                        ParentCheck(SelNode.Parent);
                    }

                    else if (count > 0 && count != SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                        ParentCheck(SelNode.Parent);
                    }
                    else if (unchkcount == SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        ParentCheck(SelNode.Parent);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only an OK result replaces BackupLocationTB; cancelling keeps the current temporary
        /// location.
        /// </summary>
        private void BrowseExSDB_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = string.Format("Select the temporary backup location");
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BackupLocationTB.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Saves the set. It rejects a duplicate name, writes the backup set and schedule XML
        /// files, starts the pipe server and service if needed, updates App and the progress
        /// window, signals the service and closes. The schedule is written and the window closes
        /// only when at least one day is ticked and at least one mailbox path is selected. Any
        /// exception is logged and the window stays open.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool backupSetNameExists = false;
                try
                {
                    // The check compares BackupSetname with "BL_" plus the text box value. If this
                    // lookup throws, for example when App.esBackupSetView is null, the exception
                    // is logged and the name is treated as not taken.
                    if (App.esBackupSetView.BrickLevelbkpList.Count() > 0 && App.esBackupSetView.BrickLevelbkpList.Exists(x => x.BackupSetname == "BL_" + BackupsetDB.Text.ToString()))
                    {
                        System.Windows.MessageBox.Show("Backupset name already exists", "BriveDor Vault", MessageBoxButton.OK);
                        backupSetNameExists = true;
                    }
                }
                catch (Exception kk)
                {
                    LogWriter.MakeLogEntry("[Exception - First try][ " + DateTime.Now.ToString() + " ] " + "[Exception - Update_Click]" + " [ " + kk.Message + " ]");
                }
                if (!backupSetNameExists)
                {
                    // The BL folder under the per-user application data folder holds the schedule
                    // and backup set files of each set.
                    if (!Directory.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL"))
                    {
                        Directory.CreateDirectory(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL");
                    }

                    string ScheduleFilePath = string.Empty;
                    string BackupSetFilePath = string.Empty;
                    // A new set adds the BL_ prefix to both file names, while edit mode uses the
                    // name as shown. GetScheduleDaysFromXML and FillExchBrickTreeView add no
                    // prefix when reading, so they find the files written in edit mode.
                    if (!IsBkpSetEdit)
                    {
                        ScheduleFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + "BL_" + BackupsetDB.Text + "_Schedule.xml";
                        BackupSetFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + "BL_" + BackupsetDB.Text + "_Backupset.xml";
                    }
                    else
                    {
                        ScheduleFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + BackupsetDB.Text + "_Schedule.xml";
                        BackupSetFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + BackupsetDB.Text + "_Backupset.xml";
                    }

                    // Seven "0" or "1" strings in Monday-to-Sunday order. GetScheduleDaysFromXML
                    // reads them back by index in this order, 0 for Monday to 6 for Sunday.
                    List<string> SchduleValues = new List<string>();

                    SchduleValues.Add(nMonday.ToString());
                    SchduleValues.Add(nTuesday.ToString());
                    SchduleValues.Add(nWednesday.ToString());
                    SchduleValues.Add(nThursday.ToString());
                    SchduleValues.Add(nFriday.ToString());
                    SchduleValues.Add(nSaturday.ToString());
                    SchduleValues.Add(nSunday.ToString());

                    string year = StartTime.InternalValue.Year.ToString();
                    string month = string.Empty;
                    string date = string.Empty;
                    string hrs = string.Empty;
                    string min = string.Empty;
                    string sec = string.Empty;
                    string DatesToBackup = string.Empty;
                    if (StartTime.InternalValue.Month.ToString().Length == 1)
                    {
                        month = "0" + StartTime.InternalValue.Month.ToString();
                    }
                    else
                    {
                        month = StartTime.InternalValue.Month.ToString();
                    }
                    if (StartTime.InternalValue.Day.ToString().Length == 1)
                    {
                        date = "0" + StartTime.InternalValue.Day.ToString();
                    }
                    else
                    {
                        date = StartTime.InternalValue.Day.ToString();
                    }
                    // Hours come from the text of TimeOfDay.TotalHours, which can carry a
                    // fraction. 9:30 gives 9.5, whose integer part has one digit, so the first
                    // character is padded to "09". 15:45 gives 15.75, and its first two characters
                    // give "15". Minutes and seconds below are padded the same way.
                    if (((int)StartTime.InternalValue.TimeOfDay.TotalHours).ToString().Length == 1)
                    {
                        String time = Convert.ToString(StartTime.InternalValue.TimeOfDay.TotalHours).Substring(0, 1);
                        hrs = "0" + time;
                    }
                    else
                    {
                        hrs = Convert.ToString(StartTime.InternalValue.TimeOfDay.TotalHours).Substring(0, 2);
                    }
                    if (StartTime.InternalValue.Minute.ToString().Length == 1)
                    {
                        min = "0" + StartTime.InternalValue.Minute.ToString();
                    }
                    else
                    {
                        min = StartTime.InternalValue.Minute.ToString();
                    }
                    if (StartTime.InternalValue.Second.ToString().Length == 1)
                    {
                        sec = "0" + StartTime.InternalValue.Second.ToString();
                    }
                    else
                    {
                        sec = StartTime.InternalValue.Second.ToString();
                    }
                    // Getting MM/DD in Dates to backup value for the schedule settings
                    DatesToBackup = XMLINFO.CurrentScheduleDate(SchduleValues);
                    // Cutoff time values
                    StartTimeValue = DatesToBackup + ":" + hrs + ":" + min + ":" + sec;
                    // StartTimeValue above joins XMLINFO.CurrentScheduleDate's result with
                    // hh:mm:ss. The cut-off is read from its checkbox here, not from bCutOff, so a
                    // tick set by code without a click still counts.
                    bCutOff = (bool)CutOffTimeCheckbox.IsChecked;
                    if (bCutOff)
                    {
                        string cutHrs = string.Empty;
                        string cutmin = string.Empty;
                        string cutsec = string.Empty;
                        // Cut-off hours, minutes and seconds are zero-padded as for the start
                        // time, giving for example 18:05:00.
                        if (((int)CutOffTimeControl.InternalValue.TimeOfDay.TotalHours).ToString().Length == 1)
                        {
                            String time = Convert.ToString(CutOffTimeControl.InternalValue.TimeOfDay.TotalHours).Substring(0, 1);
                            cutHrs = "0" + time;
                        }
                        else
                        {
                            cutHrs = Convert.ToString(CutOffTimeControl.InternalValue.TimeOfDay.TotalHours).Substring(0, 2);
                        }

                        if (CutOffTimeControl.InternalValue.Minute.ToString().Length == 1)
                        {
                            cutmin = "0" + CutOffTimeControl.InternalValue.Minute.ToString();
                        }
                        else
                        {
                            cutmin = CutOffTimeControl.InternalValue.Minute.ToString();
                        }
                        if (CutOffTimeControl.InternalValue.Second.ToString().Length == 1)
                        {
                            cutsec = "0" + CutOffTimeControl.InternalValue.Second.ToString();
                        }
                        else
                        {
                            cutsec = CutOffTimeControl.InternalValue.Second.ToString();
                        }
                        CutoffTimeValue = cutHrs + ":" + cutmin + ":" + cutsec;
                    }
                    else
                    {
                        // -1:-1:-1 marks that no cut-off is set. GetScheduleDaysFromXML skips
                        // cut-off values containing -1 when reading them back.
                        CutoffTimeValue = "-1:-1:-1";
                    }

                    //check for IPCPipeServer pipe
                    if (NamedPipeServer.hPipe == IntPtr.Zero)
                    {
                        // A zero hPipe is taken to mean no pipe server is running, so one is
                        // started on the named pipe before the service is signalled.
                        var s = new NamedPipeServer { PipeName = "\\\\.\\pipe\\TwoTierBackupPipe" };
                        s.Start();
                    }

                    // The service is started here if it is not running, before the backup set is
                    // written and the start event is sent.
                    if (!App.IsServiceRunning())
                    {
                        App.StartAllaRiaservice();
                        LogWriter.MakeLogEntry("[Vault Service - Status - ServerBackup More][ " + DateTime.Now.ToString() + " ] " + "[service Started - BL backup] ");
                    }

                    // Both lists are cleared because path collection only appends; without this a
                    // second save would repeat earlier paths.
                    SelectedBackupPaths.Clear();
                    FinalRestoreList.Clear();

                    bool Isvalid = false;
                    // CreateBackupSetFile runs before the day check below, so the backup set file
                    // is already replaced when the save is then refused for having no day.
                    Isvalid = CreateBackupSetFile(BackupSetFilePath);
                    // Saving needs at least one "1" among the seven values and a non-empty path
                    // selection. If either is missing, the combined message is shown instead.
                    if ((SchduleValues.Contains("1") && Isvalid) == true)
                    {
                        // An existing schedule file is deleted before XMLWrite creates the new
                        // one.
                        if (XMLINFO.IsXMLFileExist(ScheduleFilePath) == true)
                        {
                            File.Delete(ScheduleFilePath);
                        }
                        XMLINFO.XMLWrite(ScheduleFilePath, SchduleValues, StartTimeValue, CutoffTimeValue);
                        StartTime.IsEnabled = true;

                        string NextBackupTime = String.Empty;

                        if (!String.IsNullOrEmpty(BackupsetDB.Text))
                        {
                            String TempSelectedDays = String.Empty;

                            // Ticked days become a comma list in Monday-to-Sunday order. Each day
                            // adds a leading comma and TrimStart removes the first one, so Monday
                            // and Wednesday give "MON,WED".
                            if (nMonday == 1)
                            {
                                TempSelectedDays = TempSelectedDays + ",MON";
                            }
                            if (nTuesday == 1)
                            {
                                TempSelectedDays = TempSelectedDays + ",TUE";
                            }
                            if (nWednesday == 1)
                            {
                                TempSelectedDays = TempSelectedDays + ",WED";
                            }
                            if (nThursday == 1)
                            {
                                TempSelectedDays = TempSelectedDays + ",THU";
                            }
                            if (nFriday == 1)
                            {
                                TempSelectedDays = TempSelectedDays + ",FRI";
                            }
                            if (nSaturday == 1)
                            {
                                TempSelectedDays = TempSelectedDays + ",SAT";
                            }
                            if (nSunday == 1)
                            {
                                TempSelectedDays = TempSelectedDays + ",SUN";
                            }
                            // Converts the 24-hour hrs to 12-hour for display. 15 becomes "3" PM,
                            // 12 stays "12" PM, and 00 to 11 keep their padded form with AM. A
                            // converted hour is not padded, so 21 gives "9". If parsing fails, no
                            // AM or PM suffix is added.
                            int hour = 0;
                            bool result = Int32.TryParse(hrs, out hour);

                            string amPm = String.Empty;
                            if (result)
                            {
                                if (hour > 11)
                                {
                                    if (hour != 12)
                                    {
                                        hour = hour - 12;
                                        hrs = hour.ToString();
                                    }
                                    amPm = "PM";
                                }
                                else
                                {
                                    amPm = "AM";
                                }
                            }
                            string strtemp = TempSelectedDays.TrimStart(',');
                            // In edit mode the set keeps its name. A new set gets BL_ and is also
                            // added to the advanced backup status XML under "BL".
                            if (IsBkpSetEdit)
                            {
                                App.BLBksetname = BackupsetDB.Text.ToString();
                            }
                            else
                            {
                                App.BLBksetname = "BL_" + BackupsetDB.Text.ToString();
                                XMLINFO.AddToAdvBackupStatusXML("BL", App.BLBksetname);
                            }
                            // Time and days are separated by two spaces, for example "3:30:00 PM
                            // MON,WED".
                            App.BLSchTime = hrs + ":" + min + ":" + sec + " " + amPm + "  " + strtemp;
                        }
                        // App.BLBksetname and App.BLSchTime are already set when the start event
                        // is sent, and the next backup time is read only afterwards.
                        PreferencesView.SendAdvancedBackupStartEventToService();
                        NextBackupTime = XMLINFO.GetBrickNextBackupTime();
                        // The progress window is updated only when it exists. Without a next
                        // backup time, only the ES panel is reset below.
                        if (App.progressWindow != null && NextBackupTime != string.Empty)
                        {
                            Dictionary<string, string> bricklevelbackupdate = new Dictionary<string, string>();
                            Dictionary<string, string> exchangelevelbackupdate = new Dictionary<string, string>();
                            // Each value read starts with a status field before "|". "1" counts as
                            // a success and "0" as a failure; any other value changes neither
                            // flag.
                            XMLINFO.ReadLastSuccessDate("BL", ref bricklevelbackupdate);
                            XMLINFO.ReadLastSuccessDate("EX", ref exchangelevelbackupdate);
                            // noneFailed means no "0" was seen and allFailed means no "1" was
                            // seen. An empty dictionary leaves both true, so the normal next-job
                            // text is shown. When both are false, the "some failed" text is shown.
                            bool noneFailed = true;
                            bool allFailed = true;
                            foreach (string datevalue in bricklevelbackupdate.Values)
                            {
                                String[] successstatus = datevalue.Split('|');
                                if (successstatus[0].Trim() == "1")
                                {
                                    allFailed = false;
                                }
                                else if (successstatus[0].Trim() == "0")
                                {
                                    noneFailed = false;
                                }
                            }
                            if (noneFailed)
                            {
                                App.progressWindow.ESBrickNextBackupTime.Text = "Next scheduled job: " + NextBackupTime;
                                App.progressWindow.AllBLBackupFailedText.Visibility = Visibility.Hidden;
                                App.progressWindow.SomeBLBackupFailedText.Visibility = Visibility.Hidden;
                            }
                            else if (allFailed)
                            {
                                App.progressWindow.ESBrickNextBackupTime.Text = string.Empty;
                                App.progressWindow.AllBLBackupFailedText.Visibility = Visibility.Visible;
                                App.progressWindow.SomeBLBackupFailedText.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                App.progressWindow.ESBrickNextBackupTime.Text = "Next scheduled job: " + NextBackupTime;
                                App.progressWindow.AllBLBackupFailedText.Visibility = Visibility.Hidden;
                                App.progressWindow.SomeBLBackupFailedText.Visibility = Visibility.Visible;
                            }
                            // Whatever the failure state, the BL panel's schedule-now control is
                            // hidden and its message shown.
                            App.progressWindow.ExBrickScheduleNow.Visibility = Visibility.Hidden;
                            App.progressWindow.ExBrickLevelMessage.Visibility = Visibility.Visible;
                            // The flags are not reset before this loop, so the ES panel reflects
                            // the results of both dictionaries together.
                            foreach (string datevalue in exchangelevelbackupdate.Values)
                            {
                                String[] successstatus = datevalue.Split('|');
                                if (successstatus[0].Trim() == "1")
                                {
                                    allFailed = false;
                                }
                                else if (successstatus[0].Trim() == "0")
                                {
                                    noneFailed = false;
                                }
                            }
                            if (noneFailed)
                            {
                                App.progressWindow.ESNextBackupTime.Text = "Next scheduled job: " + NextBackupTime;
                                App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Hidden;
                                App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Hidden;
                            }
                            else if (allFailed)
                            {
                                App.progressWindow.ESNextBackupTime.Text = string.Empty;
                                App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Visible;
                                App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                App.progressWindow.ESNextBackupTime.Text = "Next scheduled job: " + NextBackupTime;
                                App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Hidden;
                                App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Visible;
                            }
                            App.progressWindow.ExchangeScheduleNow.Visibility = Visibility.Hidden;
                            App.progressWindow.ExServerMessage.Visibility = Visibility.Visible;
                        }
                        else if (App.progressWindow != null)
                        {
                            // Without a next backup time, the ES panel's text is cleared and both
                            // of its failure texts hidden, while its message stays visible.
                            App.progressWindow.ESNextBackupTime.Text = string.Empty;
                            App.progressWindow.ExServerMessage.Visibility = Visibility.Visible;
                            App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Hidden;
                            App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Hidden;
                        }
                        // This window only sets App.bBLBackupNow; it starts no backup itself.
                        if (BackupImmediately.IsChecked == true)
                        {
                            App.bBLBackupNow = true;
                        }
                        this.Close();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Select the day(s) of the week to run your backup jobs / Select Mailbox for Backup", "BriveDor Vault", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Exception - Update_Click]" + " [ " + ex.Message + " ]");
            }
        }

        /// <summary>
        /// Returns the ES panel to its schedule-now state, with XMLINFO.NextBackupTime(0) as the
        /// text. App.progressWindow must not be null, since it is used without a check.
        /// </summary>
        public void RefreshProgressWindow()
        {
            App.progressWindow.ESNextBackupTime.Text = XMLINFO.NextBackupTime(0);
            App.progressWindow.ExServerMessage.Visibility = Visibility.Hidden;
            App.progressWindow.ExchangeScheduleNow.Visibility = Visibility.Visible;
        }

        #region CreateBackupSetFile

        /// <summary>
        /// Collects the checked mailbox paths from every root of _model and joins them with "|". It
        /// then writes the backup set XML with the temporary location and a fixed list of folder
        /// names. Returns false when nothing is selected or anything throws. An existing file is
        /// deleted only when there is something to write, so an empty selection leaves the old file
        /// in place.
        /// </summary>
        public bool CreateBackupSetFile(String BackupSetFilePath)
        {
            bool Isvalid = true;
            try
            {
                foreach (var node in _model.Nodes)
                {
                    EnumerateAndFetchBackupPaths(node);
                }
                // Semicolon-separated with a trailing semicolon, and passed unchanged to the XML
                // writer.
                String hdnFolder = "Inbox;Outbox;Deleted Items;Sent Items;Calender;Drafts;Contacts;Journals;Tasks;Notes;Folders;";
                String Paths = string.Empty;

                // Each path is prefixed with "|", so two mailboxes give "|US_DB1\MB1|US_DB1\MB2".
                // Splitting that yields an empty first element.
                foreach (string s in SelectedBackupPaths)
                {
                    Paths = Paths + "|" + s;
                }
                if (Paths == string.Empty)
                {
                    Isvalid = false;
                }
                else
                {
                    if (File.Exists(BackupSetFilePath))
                    {
                        File.Delete(BackupSetFilePath);
                    }
                }
                if (Isvalid)
                {
                    if (!String.IsNullOrEmpty(Paths))
                    {
                        XMLINFO.CreateExBrickLevelBackupXML(BackupSetFilePath, Paths, BackupLocationTB.Text, hdnFolder);
                    }
                    else
                    {
                        XMLINFO.CreateExBrickLevelBackupXML(BackupSetFilePath, "0", BackupLocationTB.Text, "0");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Exception - CreateRestoreFile]" + " [ " + ex.Message + " ]");
                Isvalid = false;
            }
            return Isvalid;
        }

        /// <summary>
        /// Walks the children of one node. A checked child whose Path contains a backslash, such as
        /// a mailbox "US_db\name", is added. A checked child without one, such as a database
        /// "MB_name", is descended into, so its checked mailboxes are added instead. Unchecked
        /// children and their subtrees are skipped.
        /// </summary>
        public void EnumerateAndFetchBackupPaths(Node node)
        {
            foreach (Node child in node.Nodes)
            {
                if (child.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    if (child.Path.Split('\\').Count() != 1)
                    {
                        SelectedBackupPaths.Add(child.Path);
                    }
                    else
                    {
                        EnumerateAndFetchBackupPaths(child);
                    }
                }

                // Indeterminate children whose path contains "SG_" or "MB_" are descended too. The
                // condition groups as (indeterminate and SG_) or (indeterminate and MB_), because
                // && binds tighter than ||.
                if (child.CheckState == System.Windows.Forms.CheckState.Indeterminate && child.Path.Contains("SG_") || child.CheckState == System.Windows.Forms.CheckState.Indeterminate && child.Path.Contains("MB_"))
                {
                    EnumerateAndFetchBackupPaths(child);
                }
            }
        }

        #endregion CreateBackupSetFile

        /// <summary>
        /// Restores a saved schedule into the controls. The file name is BackupsetDB.Text plus
        /// _Schedule.xml with no prefix; when no such file exists, both time controls are set to
        /// now. The first value read is the start time, split on ':' into six fields with hours,
        /// minutes and seconds at indexes 3 to 5. The second is the cut-off as hh:mm:ss.
        /// </summary>
        public void GetScheduleDaysFromXML()
        {
            string NextBackupTimeStart = string.Empty;
            List<string> SchduleValues;
            List<string> CutOffTimevalues;
            string ScheduleFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + BackupsetDB.Text + "_Schedule.xml";
            if (File.Exists(ScheduleFilePath))
            {
                XMLINFO.XMLRead(ScheduleFilePath, out SchduleValues, out CutOffTimevalues);
                if (CutOffTimevalues.Count == 2)
                {
                    String[] SchdtimeValues = CutOffTimevalues[0].Split(':');
                    if (SchdtimeValues.Count() == 6)
                    {
                        String hrs = SchdtimeValues[3];
                        // A start hour of -1 returns at once, skipping both the cut-off and the
                        // weekday ticks.
                        if (hrs == "-1")
                        {
                            return;
                        }
                        String min = SchdtimeValues[4];
                        String sec = SchdtimeValues[5];

                        int ihrs = Convert.ToInt32(hrs);
                        string amPm = string.Empty;

                        // Hours are converted to 12-hour only for the label: 15 shows as 3 PM, 12
                        // as 12 PM, 09 as 09 AM. The control is set from the 24-hour ihrs instead.
                        if (ihrs > 12)
                        {
                            hrs = (ihrs - 12).ToString();
                            amPm = "PM";
                        }
                        else if (ihrs == 12)
                        {
                            amPm = "PM";
                        }
                        else
                        {
                            amPm = "AM";
                        }

                        NextBackupTime.Text = "Your next scheduled job will start on : " + hrs + ":" + min + ":" + sec + " " + amPm;
                        if (!String.IsNullOrEmpty(ihrs + ":" + min + ":" + sec))
                        {
                            try
                            {
                                // Convert.ToDateTime reads a time-only string such as 15:30:00 as
                                // that time on the current date. A parse failure is logged and
                                // falls back to now.
                                DateTime DT = Convert.ToDateTime(ihrs + ":" + min + ":" + sec);
                                StartTime.Value = DT;
                            }
                            catch (Exception ex)
                            {
                                LogWriter.MakeLogEntry("[BL-StartTime Value Catch][ " + DateTime.Now.ToString() + " ] " + "[ScheduleBackup] " + "[ " + ex.ToString() + " ]");
                                this.StartTime.Value = DateTime.Now;
                            }
                        }
                        else
                        {
                            this.StartTime.Value = DateTime.Now;
                        }
                    }
                }
                // Cut-off values containing -1 are skipped, leaving the cut-off checkbox and
                // control as they were.
                string CutOffStatus = CutOffTimevalues[1];
                if (CutOffTimevalues[1].Contains("-1") == false)
                {
                    String[] SchdCutoffValues = CutOffStatus.Split(':');
                    // set the next backup time
                    if (SchdCutoffValues.Count() == 3)
                    {
                        String hrs = SchdCutoffValues[0];
                        String min = SchdCutoffValues[1];
                        String sec = SchdCutoffValues[2];

                        if (hrs == "-1")
                        {
                            CutOffTimeControl.Value = DateTime.Now;
                            return;
                        }

                        int ihrs = Convert.ToInt32(hrs);
                        string amPm = string.Empty;

                        if (ihrs > 12)
                        {
                            hrs = (ihrs - 12).ToString();
                        }

                        if (!String.IsNullOrEmpty(ihrs + ":" + min + ":" + sec))
                        {
                            try
                            {
                                if (!String.IsNullOrEmpty(ihrs.ToString()))
                                {
                                    // The cut-off control gets the 24-hour time and its checkbox
                                    // is ticked. On a parse failure the time falls back to now,
                                    // and the checkbox is still ticked.
                                    DateTime endtime = Convert.ToDateTime(ihrs + ":" + min + ":" + sec);
                                    CutOffTimeControl.Value = endtime;
                                    CutOffTimeCheckbox.IsChecked = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                CutOffTimeControl.Value = DateTime.Now;
                                CutOffTimeCheckbox.IsChecked = true;
                            }
                        }
                        else
                        {
                            CutOffTimeControl.Value = DateTime.Now;
                            CutOffTimeCheckbox.IsChecked = true;
                        }
                    }
                }
                int selecteditems = 0;
                // Days are restored only when exactly seven values were read. Index 0 is Monday
                // and 6 is Sunday, matching the order written on save. Flags are only set to 1
                // here, so days not in the file keep their current values.
                if (SchduleValues.Count == 7)
                {
                    foreach (CheckBox cb in FindVisualChildren<CheckBox>(this))
                    {
                        if (cb.Tag != null)
                        {
                            switch (cb.Tag.ToString())
                            {
                                case "Monday":
                                    if (SchduleValues[0] == "1")
                                    {
                                        nMonday = 1;
                                        cb.IsChecked = true;
                                        selecteditems++;
                                        break;
                                    }
                                    break;
                                case "Tuesday":
                                    if (SchduleValues[1] == "1")
                                    {
                                        nTuesday = 1;
                                        cb.IsChecked = true;
                                        selecteditems++;
                                        break;
                                    }
                                    break;
                                case "Wednesday":
                                    if (SchduleValues[2] == "1")
                                    {
                                        nWednesday = 1;
                                        cb.IsChecked = true;
                                        selecteditems++;
                                        break;
                                    }
                                    break;
                                case "Thursday":
                                    if (SchduleValues[3] == "1")
                                    {
                                        nThursday = 1;
                                        cb.IsChecked = true;
                                        selecteditems++;
                                        break;
                                    }
                                    break;
                                case "Friday":
                                    if (SchduleValues[4] == "1")
                                    {
                                        nFriday = 1;
                                        cb.IsChecked = true;
                                        selecteditems++;
                                        break;
                                    }
                                    break;
                                case "Saturday":
                                    if (SchduleValues[5] == "1")
                                    {
                                        nSaturday = 1;
                                        cb.IsChecked = true;
                                        selecteditems++;
                                        break;
                                    }
                                    break;
                                case "Sunday":
                                    if (SchduleValues[6] == "1")
                                    {
                                        nSunday = 1;
                                        cb.IsChecked = true;
                                        selecteditems++;
                                        break;
                                    }
                                    break;
                            }
                        }
                    }
                    // The count comes from the ticks made here. Select-all is ticked only when all
                    // seven days were set, and StartTime is enabled only if at least one was.
                    SelectedDaysCount = selecteditems;
                    if (selecteditems == 7)
                    {
                        ScheduleListViewselectAll.IsChecked = true;
                    }
                    if (SelectedDaysCount > 0)
                    {
                        StartTime.IsEnabled = true;
                    }
                    else if (SelectedDaysCount == 0)
                    {
                        StartTime.IsEnabled = false;
                    }
                }
            }
            else
            {
                this.CutOffTimeControl.Value = DateTime.Now;
                this.StartTime.Value = DateTime.Now;
            }
        }

        /// <summary>
        /// Binds one row per weekday, Monday first, to the schedule list view. The checkbox
        /// handlers match the same English day names through each checkbox's Tag.
        /// </summary>
        public void DisplayScheduleData()
        {
            List<ExchangeServerDatabase> ManageSchduleView = new List<ExchangeServerDatabase>();

            ExchangeServerDatabase ESdata = new ExchangeServerDatabase();
            ESdata.WeekDay = "Monday";
            ManageSchduleView.Add(ESdata);

            ExchangeServerDatabase ESdata1 = new ExchangeServerDatabase();
            ESdata1.WeekDay = "Tuesday";
            ManageSchduleView.Add(ESdata1);

            ExchangeServerDatabase ESdata2 = new ExchangeServerDatabase();
            ESdata2.WeekDay = "Wednesday";
            ManageSchduleView.Add(ESdata2);

            ExchangeServerDatabase ESdata3 = new ExchangeServerDatabase();
            ESdata3.WeekDay = "Thursday";
            ManageSchduleView.Add(ESdata3);

            ExchangeServerDatabase ESdata4 = new ExchangeServerDatabase();
            ESdata4.WeekDay = "Friday";
            ManageSchduleView.Add(ESdata4);

            ExchangeServerDatabase ESdata5 = new ExchangeServerDatabase();
            ESdata5.WeekDay = "Saturday";
            ManageSchduleView.Add(ESdata5);

            ExchangeServerDatabase ESdata6 = new ExchangeServerDatabase();
            ESdata6.WeekDay = "Sunday";
            ManageSchduleView.Add(ESdata6);

            ExServerScheduleListView.ItemsSource = ManageSchduleView;
        }

        /// <summary>
        /// Runs once the visual tree exists, so FindVisualChildren can reach the day checkboxes. An
        /// empty model is set first, then the saved schedule is restored, then the tree is built.
        /// An exception while restoring the schedule skips tree loading and is logged.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this._model = new TreeModel();
                GetScheduleDaysFromXML();
                LoadBrickLevelTreeView();
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Exception - Window_Loaded]" + " [ " + ex.Message + " ]");
            }
        }

        /// <summary>
        /// Expanding, Expanded and Collapsed all redraw the grid, while Collapsing selects the
        /// collapsing node and sets expandOrCollapseEventFired.
        /// </summary>
        private void ExchangeBrickTreeViewGrid_Expanding(object sender, Aga.Controls.Tree.TreeViewAdvEventArgs e)
        {
            ExchangeBrickTreeViewGrid.Refresh();
        }

        private void ExchangeBrickTreeViewGrid_Collapsed(object sender, Aga.Controls.Tree.TreeViewAdvEventArgs e)
        {
            ExchangeBrickTreeViewGrid.Refresh();
        }

        private void ExchangeBrickTreeViewGrid_Collapsing(object sender, Aga.Controls.Tree.TreeViewAdvEventArgs e)
        {
            ExchangeBrickTreeViewGrid.SelectedNode = e.Node;
            expandOrCollapseEventFired = true;
        }

        private void ExchangeBrickTreeViewGrid_Expanded(object sender, Aga.Controls.Tree.TreeViewAdvEventArgs e)
        {
            ExchangeBrickTreeViewGrid.Refresh();
        }

        /// <summary>
        /// Stores the control's text form. Update_Click and RunNow_Click rebuild StartTimeValue
        /// from InternalValue, replacing this value.
        /// </summary>
        private void StartTime_KeyUp(object sender, KeyEventArgs e)
        {
            StartTimeValue = StartTime.ToString();
        }

        /// <summary>
        /// Stores the control's text form. Update_Click rebuilds CutoffTimeValue from
        /// InternalValue, or sets -1:-1:-1, replacing this value.
        /// </summary>
        private void CutOffTime_KeyUp(object sender, KeyEventArgs e)
        {
            CutoffTimeValue = CutOffTimeControl.ToString();
        }

        /// <summary>
        /// Mirrors the checkbox into bCutOff. Saving reads the checkbox itself.
        /// </summary>
        private void CutOffTimeCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = (sender as CheckBox);
            if (checkbox.IsChecked.Value)
            {
                bCutOff = true;
            }
            else
            {
                bCutOff = false;
            }
        }

        #region BrickLevel

        /// <summary>
        /// Chooses the tree builder from the version in the local ini file. "2003" or "2007" use
        /// FillExchangeTreeView with '#'-separated data, and "2010" or "2013" use
        /// FillExchBrickTreeView with backspace-separated data. Any other or missing version leaves
        /// the empty model from Window_Loaded, so nothing can be selected or saved. The server name
        /// read here is also the hashtable key for the database list.
        /// </summary>
        private void LoadBrickLevelTreeView()
        {
            try
            {
                string brickDataFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                // Both paths trim a trailing backslash from the local path before appending, so a
                // stored path with or without one gives the same file.
                string iniFilePath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                string Version = IniRead("BriveDor", "ExchVersion", iniFilePath);
                string server = IniRead("BriveDor", "ExchServerName", iniFilePath);
                if (Version == "2003" || Version == "2007")
                {
                    FillExchangeTreeView(server, m_Exchdata);
                }
                else if (Version == "2010" || Version == "2013")
                {
                    if (m_Exchdata != null)
                    {
                        FillExchBrickTreeView(server, m_Exchdata);
                    }
                    else
                    {
                        LogWriter.MakeLogEntry("[LoadBrickLevelTreeView][ " + DateTime.Now.ToString() + " ] " + "[Hashtable null so calling LoadExchBrickServer() ] ");
                        // With no data passed in, the server data is loaded here on the UI thread,
                        // with a wait cursor shown while it runs.
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        AdvBackupInterfaces advBackup = new AdvBackupInterfaces();
                        Hashtable brickData = advBackup.LoadExchBrickServer();
                        FillExchBrickTreeView(server, brickData);
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " +
                    "[Exception - LoadBrickLevelTreeView]" + " [ " + ex.Message + " ]");
            }
        }

        // to fill the tree view with given data in the hashtable for exchange 2010,2013 modes

        private void FillExchBrickTreeView(string sServerName, Hashtable m_Exchdata)
        {
            // Builds the server, database and mailbox nodes from the hashtable and re-ticks those
            // whose Path appears in the saved backup set file. It also restores the saved
            // temporary location. Database paths are "MB_" plus the name, and mailbox paths are
            // "US_" plus database, backslash and mailbox, the same strings
            // EnumerateAndFetchBackupPaths saves. That is what lets FolderData.Contains match
            // them.
            try
            {
                string filename = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + BackupsetDB.Text + "_Backupset.xml";
                string savedPaths = string.Empty;
                string savedBackupLocation = string.Empty;
                string[] FolderData = null;
                XMLINFO.ExBrickBackusetXMLRead(filename, out savedBackupLocation, out savedPaths);
                // A saved location takes precedence. Otherwise the same default as in the
                // constructor is set up again.
                if (!String.IsNullOrEmpty(savedBackupLocation))
                {
                    BackupLocationTB.Text = savedBackupLocation;
                }
                else
                {
                    // To Set Default Backup Location 
                    string defaultbkplocation = System.IO.Path.GetPathRoot(Environment.SystemDirectory) + "BriveDorVaultCache\\";
                    try
                    {
                        if (!Directory.Exists(defaultbkplocation))
                        {
                            Directory.CreateDirectory(defaultbkplocation);
                            XMLINFO.SetFullControlPermissionsToCurrentUser(defaultbkplocation);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Create Directory failed for : " + defaultbkplocation + "]" + "[ " + ex.Message + " ]");
                        defaultbkplocation = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                    }
                    BackupLocationTB.Text = defaultbkplocation;
                }

                if (!String.IsNullOrEmpty(savedPaths))
                {
                    // Saved paths start with "|", so the split yields an empty first element,
                    // which matches no node path.
                    FolderData = savedPaths.Split('|');
                }
                
                _model = new TreeModel();
                // The server node is the single root; databases are added under _model.Nodes[0].
                Node serverNode = new Node(sServerName);
                serverNode.Path = sServerName;
                _model.Nodes.Add(serverNode);

                // An empty hashtable leaves the grid's Model unset. A hashtable without the server
                // key throws on ToString, and the exception is logged.
                if (m_Exchdata.Count > 0)
                {
                    // Empty pieces from leading, trailing or doubled separators are skipped, so
                    // they produce no blank nodes.
                    String[] dbNames = m_Exchdata[sServerName].ToString().Split('\b');
                    for (int i = 0; i < dbNames.Count(); i++)
                    {
                        if (dbNames[i] != string.Empty)
                        {
                            var dbNode = new Node(dbNames[i]);
                            dbNode.Path = "MB_" + dbNode.Text;
                            _model.Nodes[0].Nodes.Add(dbNode);
                            
                            if ((FolderData != null) && FolderData.Contains(dbNode.Path))
                            {
                                // A restored database tick runs ParentCheck, so the server node
                                // reflects it, and ChildChecks on the database's current children.
                                _model.Nodes[0].Nodes[_model.Nodes[0].Nodes.Count - 1].CheckState = System.Windows.Forms.CheckState.Checked;
                                ParentCheck(_model.Nodes[0].Nodes[_model.Nodes[0].Nodes.Count - 1]);
                                ChildChecks(_model.Nodes[0].Nodes[_model.Nodes[0].Nodes.Count - 1]);
                            }
                            
                            if (m_Exchdata[dbNames[i]] != null)
                            {
                                // A database's mailbox names are looked up with the database name
                                // itself as key. A database without an entry gets no children.
                                String[] mailboxNames = m_Exchdata[dbNames[i]].ToString().Split('\b');
                                for (int a = 0; a < mailboxNames.Count(); a++)
                                {
                                    if (mailboxNames[a] != string.Empty)
                                    {
                                        var mailboxNode = new Node(mailboxNames[a]);
                                        mailboxNode.Path = "US_" + dbNode.Text + "\\" + mailboxNode.Text;
                                        dbNode.Nodes.Add(mailboxNode);
                                        
                                        if ((FolderData != null) && FolderData.Contains(mailboxNode.Path))
                                        {
                                            // A mailbox tick runs ParentCheck up through its
                                            // database to the server, so databases become checked
                                            // or indeterminate from their mailboxes.
                                            dbNode.Nodes[dbNode.Nodes.Count - 1].CheckState = System.Windows.Forms.CheckState.Checked;
                                            ParentCheck(dbNode.Nodes[dbNode.Nodes.Count - 1]);
                                            ChildChecks(dbNode.Nodes[dbNode.Nodes.Count - 1]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    ExchangeBrickTreeViewGrid.Model = _model;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " +
                    "[Exception - FillExchBrickTreeView]" + " [ " + ex.Message + " ]");
            }
        }

        // to fill the tree view with given data in the hashtable for exchange 2003,2007 modes

        private void FillExchangeTreeView(string sServerName, Hashtable m_Exchdata)
        {
            // Builds the same server, database and mailbox layout with '#' as separator and the
            // same path prefixes, but does not restore saved ticks or the saved temporary
            // location.
            try
            {
                _model = new TreeModel();
                Node serverNode = new Node(sServerName);
                serverNode.Path = sServerName;
                _model.Nodes.Add(serverNode);
                if (m_Exchdata.Count > 0)
                {
                    String[] dbNames = m_Exchdata[sServerName].ToString().Split('#');
                    for (int i = 0; i < dbNames.Count(); i++)
                    {
                        if (dbNames[i] != string.Empty)
                        {
                            var dbNode = new Node(dbNames[i]);
                            dbNode.Path = "MB_" + dbNode.Text;
                            _model.Nodes[0].Nodes.Add(dbNode);
                            if (m_Exchdata[dbNames[i]] != null)
                            {
                                String[] mailboxNames = m_Exchdata[dbNames[i]].ToString().Split('#');
                                for (int a = 0; a < mailboxNames.Count(); a++)
                                {
                                    if (mailboxNames[a] != string.Empty)
                                    {
                                        var mailboxNode = new Node(mailboxNames[a]);
                                        mailboxNode.Path = "US_" + dbNode.Text + "\\" + mailboxNode.Text;
                                        dbNode.Nodes.Add(mailboxNode);
                                    }
                                }
                            }
                        }
                    }
                    ExchangeBrickTreeViewGrid.Model = _model;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " +
                    "[Exception - FillExchangeTreeView]" + " [ " + ex.Message + " ]");
            }
        }

        /// <summary>
        /// Rebuilds the displayed remote target from the user name, machine name, an "Advanced
        /// Backup" folder and the trimmed set name. An empty name shows just the folder. Long
        /// results are shortened as in the constructor, and the tooltip keeps the full path.
        /// </summary>
        private void BackupsetDB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(BackupsetDB.Text.Trim()))
            {
                BackupLocation.Text = "\\\\storage.example\\" + App.user.username + "\\" + System.Environment.MachineName + "\\Advanced Backup\\";
                BackupLocation.ToolTip = BackupLocation.Text.Trim();
            }
            else
            {
                BackupLocation.Text = "\\\\storage.example\\" + App.user.username + "\\" + System.Environment.MachineName + "\\Advanced Backup\\" + BackupsetDB.Text.Trim();
                BackupLocation.ToolTip = BackupLocation.Text.Trim();
                if (BackupLocation.Text.Length > 42)
                {
                    String path = BackupLocation.Text.Trim();
                    String smallPath = path.Substring(0, 20) + "..." + path.Substring(path.Length - 21, 21);
                    BackupLocation.Text = smallPath.Trim();
                }
            }
        }

        #endregion BrickLevel

        /// <summary>
        /// The hover handlers swap the close and minimise images between normal and hover versions
        /// loaded from relative resource URIs.
        /// </summary>
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(new Uri("/Resources/close-icon_Mover.png", UriKind.Relative));
        }

        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(new Uri("/Resources/BriveDorVault_status_close.png", UriKind.Relative));
        }

        private void Minimize_MouseEnter(object sender, MouseEventArgs e)
        {
            Minimize.Source = new BitmapImage(new Uri("/Resources/minimize-Mover.png", UriKind.Relative));
        }

        private void Minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            Minimize.Source = new BitmapImage(new Uri("/Resources/minimize-icon.png", UriKind.Relative));
        }

        private void BackupImmediately_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sets up a one-off run. Files go to an IB subfolder of BL under the set name without
        /// prefix, the start value is the full year:month:day:hh:mm:ss of StartTime, and no cut-off
        /// is set. No weekday is needed here; an empty mailbox selection or a failure inside
        /// CreateBackupSetFile shows the message instead. The name sent to the service gets an
        /// _INBKP suffix.
        /// </summary>
        private void RunNow_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB"))
            {
                Directory.CreateDirectory(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB");
            }
            string ScheduleFilePath = string.Empty;
            string BackupSetFilePath = string.Empty;

            ScheduleFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\" + BackupsetDB.Text + "_Schedule.xml";
            BackupSetFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\" + BackupsetDB.Text + "_Backupset.xml";
            // The old schedule file is deleted before the selection is checked, so a refused run
            // leaves no schedule file in IB.
            if (XMLINFO.IsXMLFileExist(ScheduleFilePath) == true)
            {
                File.Delete(ScheduleFilePath);
            }
            List<string> SchduleValues = new List<string>();
            SchduleValues.Add(nMonday.ToString());
            SchduleValues.Add(nTuesday.ToString());
            SchduleValues.Add(nWednesday.ToString());
            SchduleValues.Add(nThursday.ToString());
            SchduleValues.Add(nFriday.ToString());
            SchduleValues.Add(nSaturday.ToString());
            SchduleValues.Add(nSunday.ToString());
            string year = StartTime.InternalValue.Year.ToString();
            string month = string.Empty;
            string date = string.Empty;
            string hrs = string.Empty;
            string min = string.Empty;
            string sec = string.Empty;
            if (StartTime.InternalValue.Month.ToString().Length == 1)
            {
                month = "0" + StartTime.InternalValue.Month.ToString();
            }
            else
            {
                month = StartTime.InternalValue.Month.ToString();
            }
            if (StartTime.InternalValue.Day.ToString().Length == 1)
            {
                date = "0" + StartTime.InternalValue.Day.ToString();
            }
            else
            {
                date = StartTime.InternalValue.Day.ToString();
            }
            if (((int)StartTime.InternalValue.TimeOfDay.TotalHours).ToString().Length == 1)
            {
                String time = Convert.ToString(StartTime.InternalValue.TimeOfDay.TotalHours).Substring(0, 1);
                hrs = "0" + time;
            }
            else
            {
                hrs = Convert.ToString(StartTime.InternalValue.TimeOfDay.TotalHours).Substring(0, 2);
            }
            if (StartTime.InternalValue.Minute.ToString().Length == 1)
            {
                min = "0" + StartTime.InternalValue.Minute.ToString();
            }
            else
            {
                min = StartTime.InternalValue.Minute.ToString();
            }
            if (StartTime.InternalValue.Second.ToString().Length == 1)
            {
                sec = "0" + StartTime.InternalValue.Second.ToString();
            }
            else
            {
                sec = StartTime.InternalValue.Second.ToString();
            }

            // Cutoff time values
            StartTimeValue = year + ":" + month + ":" + date + ":" + hrs + ":" + min + ":" + sec;
            // The start value above has six fields, the layout GetScheduleDaysFromXML splits on
            // ':', and the cut-off is set to disabled.
            CutoffTimeValue = "-1:-1:-1";

            //check for IPCPipeServer pipe
            if (NamedPipeServer.hPipe == IntPtr.Zero)
            {
                var s = new NamedPipeServer { PipeName = "\\\\.\\pipe\\TwoTierBackupPipe" };
                s.Start();
            }

            if (!App.IsServiceRunning())
            {
                App.StartAllaRiaservice();
                LogWriter.MakeLogEntry("[Vault Service - Status - ServerBackup More][ " + DateTime.Now.ToString() + " ] " + "[service Started - BL backup] ");
            }

            // Both lists are cleared because path collection only appends.
            SelectedBackupPaths.Clear();
            FinalRestoreList.Clear();

            if (CreateBackupSetFile(BackupSetFilePath) == true)
            {
                XMLINFO.XMLWrite(ScheduleFilePath, SchduleValues, StartTimeValue, CutoffTimeValue);
                StartTime.IsEnabled = true;
                // App.BLSchTime receives the raw colon-separated start value, not the 12-hour
                // display form that Update_Click builds.
                App.BLBksetname = BackupsetDB.Text.ToString() + "_INBKP";
                App.BLSchTime = StartTimeValue;
                PreferencesView.SendAdvancedBackupStartEventToService();
                this.Close();
            }
            else
            {
                System.Windows.MessageBox.Show("Select the day(s) of the week to run your backup jobs / Select Mailbox for Backup", "BriveDor Vault", MessageBoxButton.OK);
            }
        }

        // To Uncheck all selected days in the schedule listview checkboxes

        private void UncheckSelectedDays()
        {
            // Clears every day flag and checkbox and then the select-all box. SelectedDaysCount
            // ends at 0, but StartTime's enabled state is not changed here.
            foreach (CheckBox cb in FindVisualChildren<CheckBox>(this))
            {
                SelectedDaysCount = 0;
                if (cb.Tag != null)
                {
                    switch (cb.Tag.ToString())
                    {
                        case "Monday":
                            nMonday = 0;
                            cb.IsChecked = false;
                            break;
                        case "Tuesday":
                            nTuesday = 0;
                            cb.IsChecked = false;
                            break;
                        case "Wednesday":
                            nWednesday = 0;
                            cb.IsChecked = false;
                            break;
                        case "Thursday":
                            nThursday = 0;
                            cb.IsChecked = false;
                            break;
                        case "Friday":
                            nFriday = 0;
                            cb.IsChecked = false;
                            break;
                        case "Saturday":
                            nSaturday = 0;
                            cb.IsChecked = false;
                            break;
                        case "Sunday":
                            nSunday = 0;
                            cb.IsChecked = false;
                            break;
                    }
                }
            }
            ScheduleListViewselectAll.IsChecked = false;
        }
    }
}
