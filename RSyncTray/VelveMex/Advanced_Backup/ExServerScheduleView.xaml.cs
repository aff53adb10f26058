/*
 * Lets the user choose server databases, weekdays, a start time, an optional cut-off time and a
 * local backup location, then saves them as a backup-set XML and a schedule XML under the per-user
 * ADBKP\ES folder and signals the background service. The constructor binds the weekday rows,
 * names the set, clones the caller's database hashtable and, depending on the version value in the
 * IBCOMMON ini file, shows either a check tree (2003/2007) or a flat checked list (2010/2013). The
 * Loaded handler then restores saved days and times. Click handlers keep the shared state current:
 * the seven day flags, SelectedDaysCount, SelectedItems and the tree's check states. Update_Click
 * and RunNow_Click read that state, call PrepareExchangeBackupList, then write the schedule with
 * XMLINFO.XMLWrite.
 */
using System;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Input;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using Aga.Controls.Tree;
using RSyncTray;
using CheckState = System.Windows.Forms.CheckState;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Interaction logic for ExServerScheduleView.xaml
    /// </summary>
    /// 
    public partial class ExServerScheduleView : Window
    {
         /// <summary>
         /// Day flags, 1 when that weekday is ticked and 0 when not. Update_Click and RunNow_Click
         /// write them to the schedule in Monday-to-Sunday order, and GetScheduleDaysFromXML sets
         /// them back to 1 from a saved file.
         /// </summary>
         public int nMonday;
         public int nTuesday;
         public int nWednesday;
         public int nThursday;
         public int nFriday;
         public int nSaturday;
         public int nSunday;
         /// <summary>
         /// Mirrors CutOffTimeCheckbox through its click handler; Update_Click sets it again from
         /// the checkbox before use, so a restored checkbox state is honoured even though
         /// GetScheduleDaysFromXML never sets this field.
         /// </summary>
         public bool bCutOff;
         /// <summary>
         /// Start value written to the schedule: a ':'-separated string built in Update_Click or
         /// RunNow_Click. The KeyUp handler also assigns it, but both click handlers rebuild it
         /// before writing.
         /// </summary>
         public string StartTimeValue = string.Empty;
         /// <summary>
         /// Cut-off value written to the schedule, either "HH:mm:ss" or "-1:-1:-1" when no cut-off
         /// is chosen.
         /// </summary>
         public string CutoffTimeValue = string.Empty;
         private bool expandOrCollapseEventFired = false;
         /// <summary>
         /// Rows for the flat database list, one per database name, bound as the list's
         /// ItemsSource. Its count is compared with SelectedItems to decide whether the select-all
         /// box is ticked.
         /// </summary>
         List<ExchangeServerDatabase> ExServerDatabaseList = new List<ExchangeServerDatabase>();
         public ObservableCollection<string> list = new ObservableCollection<string>();
         /// <summary>
         /// Names of the databases ticked in list mode. The checkbox handlers and the loaders keep
         /// it in step with the ticks, and PrepareExchangeBackupList joins it with '|' for the
         /// backup-set file.
         /// </summary>
         List<string> SelectedItems = new List<string>();
         public string ExchangeDataTextFile = PathOfConfigFiles.ApplicationdataFolderWithUsername();
         /// <summary>
         /// Chooses between editing an existing set and creating a new one. It controls which name
         /// control is shown and whether Update_Click adds the "ES_" prefix to file names.
         /// </summary>
         private bool IsBkpSetEdit;
         /// <summary>
         /// Number of ticked weekdays as counted by the day handlers; zero disables the StartTime
         /// picker and anything above zero enables it.
         /// </summary>
         public int SelectedDaysCount = 0;
         private Aga.Controls.Tree.TreeNodeAdv selectedNode;
         /// <summary>
         /// Check-tree model used in 2003/2007 mode. FillExchangeBackupTreeView replaces it, the
         /// node check handlers change its states, and CollectSelectedPathsBelow2010 reads them.
         /// </summary>
         private Aga.Controls.Tree.TreeModel _model = new Aga.Controls.Tree.TreeModel();
         List<ExchangeServerDatabase> dblist = new List<ExchangeServerDatabase>();
         /// <summary>
         /// Database name of the row last selected in the flat list, set by the selection handler.
         /// </summary>
         public string strSelectedItem = string.Empty;
         /// <summary>
         /// Node paths collected from the check tree by EnumerateAndFetchBackupPaths and joined
         /// into the backup-set file in tree mode.
         /// </summary>
         public List<string> SelectedBackupPaths = new List<string>();
         public Dictionary<string, bool> FinalRestoreList = new Dictionary<string, bool>();
         /// <summary>
         /// Working copy of the caller's server data filled by HashTableClone. Tree mode reads the
         /// annotation name, the server key and one key per storage group; list mode reads every
         /// value.
         /// </summary>
         Hashtable ExServerData;
         /// <summary>
         /// Set name and time passed in by the caller; in edit mode the name becomes the
         /// BackupsetDB text.
         /// </summary>
         public string ESCurrentBackupset = string.Empty;
         public string ESCurrentBackupsetTime = string.Empty;

         /* FunctionName: ExServerScheduleView
          * Description : Constructor for ExServerScheduleView, some of the settings will be handled here for binding the Display controls.
          * Input Parameters :Hashtable Excdata, bool isEdit = false, string CurrentbkpSetname = "", string CurrentbkpsetTime = ""
          * OutPut Parameters: -
          */
         public ExServerScheduleView(Hashtable Excdata, bool isEdit = false , string CurrentbkpSetname = "",string CurrentbkpsetTime = "")
         {
             // InitializeComponent has to run first because every following step uses the named
             // controls it creates.
             InitializeComponent();
             // Binds the seven weekday rows before anything else touches the schedule list.
             DisplayScheduleData();
             IsBkpSetEdit = isEdit;
             // Registering with handledEventsToo set to true lets Thumb_DragDelta see drag deltas
             // the column headers have already handled, so column widths are reset on every drag.
             this.ExServerScheduleListView.AddHandler(
             Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
             ESCurrentBackupset = CurrentbkpSetname;
             ESCurrentBackupsetTime = CurrentbkpsetTime;
             // In edit mode the saved set name is shown in BackupsetDBTB and the editable
             // BackupsetDB box is hidden, so the name, and with it the file names, stays fixed.
             if (isEdit)
             {
                 BackupsetDB.Text = ESCurrentBackupset;     
                 BackupsetDB.Visibility = Visibility.Hidden;
                 BackupsetDBTB.Visibility = Visibility.Visible;
             }
             else
             {
                 // A new set is named from the current year, month, day, hour, minute and second
                 // joined with no separators and no zero padding, so the length of the name varies
                 // with the moment.
                 BackupsetDB.Text = "BackupSet_" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second;
                 BackupsetDB.Visibility = Visibility.Visible;
                 BackupsetDBTB.Visibility = Visibility.Hidden; 
             }
           
             // The displayed location is the user name, machine name and set name joined with
             // backslashes under a fixed share root; the full text is kept in the ToolTip before
             // any shortening.
             BackupLocation.Text = @"\\backupstore.example\" + App.user.username + @"\" + Environment.MachineName + @"\" + BackupsetDB.Text.Trim();   
             BackupLocation.ToolTip = BackupLocation.Text.Trim();

            // Text longer than 42 characters is cut to the first 20 characters, "..." and the last
            // 21 characters, 44 characters in all. For a 60-character path that is characters 0 to
            // 19, then "...", then characters 39 to 59.
            if (BackupLocation.Text.Length > 42)
             {
                 string fullPath = BackupLocation.Text.Trim();
                 string shortPath = fullPath.Substring(0, 20) + "..." + fullPath.Substring(fullPath.Length - 21, 21);
                 BackupLocation.Text = shortPath.Trim();
             }

             // Later steps work on ExServerData, filled here from Excdata, rather than on the
             // caller's table.
             RSyncTray.XMLINFO.HashTableClone(Excdata, ref ExServerData);

             // Must come after BackupsetDB.Text is set, because the loaders look for the saved
             // backup-set XML by that name.
             LoadExCServerDataBase(); 
         }
        /// <summary>
        /// Recomputes the displayed location whenever the set name changes, placing it under an
        /// "Advanced Backup" folder beneath the machine name.
        /// </summary>
        private void BackupsetDB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty or blank name leaves just the folder path, which is not shortened.
            if (string.IsNullOrEmpty(BackupsetDB.Text.Trim()))
            {
                BackupLocation.Text = @"\\backupstore.example\" + App.user.username + @"\" + Environment.MachineName + @"\Advanced Backup\";
                BackupLocation.ToolTip = BackupLocation.Text.Trim();
            }
            else
            {
                BackupLocation.Text = @"\\backupstore.example\" + App.user.username + @"\" + Environment.MachineName + @"\Advanced Backup\" + BackupsetDB.Text.Trim();   
                BackupLocation.ToolTip = BackupLocation.Text.Trim();
                // Same shortening rule as the constructor: over 42 characters becomes 20 leading
                // characters, "..." and 21 trailing characters, with the full text kept in the
                // ToolTip.
                if (BackupLocation.Text.Length > 42)
                {
                    string fullPath = BackupLocation.Text.Trim();
                    string shortPath = fullPath.Substring(0, 20) + "..." + fullPath.Substring(fullPath.Length - 21, 21);
                    BackupLocation.Text = shortPath.Trim();
                }
            }
        }

         /// <summary>
         /// Windows API read of one INI value; a missing file, section or key yields the default
         /// string passed in.
         /// </summary>
         [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
         private static extern int GetPrivateProfileString(string section, string key,
             string def, StringBuilder retVal, int size, string filePath);


         /// <summary>
         /// Windows API write of one INI value into the given section and key.
         /// </summary>
         [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
         private static extern long WritePrivateProfileString(string section, string key,
             string val, string filePath);
         /* FunctionName: IniWrite
          * Description : Write ini values
          * Input Parameters :string section, string key, string value, string sFilePath
          * OutPut Parameters: -
          */
         public void IniWrite(string section, string key, string value, string sFilePath)
         {
             // The value is lower-cased before it is stored, so IniRead returns the lower-case
             // form.
             WritePrivateProfileString(section, key, value.ToLower(), sFilePath);
         }

         /* FunctionName: IniRead
          * Description : Read ini values
          * Input Parameters :string section, string key, string sFilePath
          * OutPut Parameters: string
          */ 
         public string IniRead(string section, string key, string sFilePath)
         {
             // The buffer holds 255 characters, so longer stored values come back cut short. A
             // missing key returns the empty default.
             StringBuilder result = new StringBuilder(255);
             GetPrivateProfileString(section, key, "", result, 255, sFilePath);
             return result.ToString();
         }

         /* FunctionName: GetLocalPath
          * Description : Get Localpath for app configuration (brivedor.ini)
          * Input Parameters :-
          * OutPut Parameters: string
          */ 
         public string GetLocalPath()
         {
             string sTemp = string.Empty;
             // The file is read from beside the program as UTF-16 text; it is missing
             // or unreadable, the result is empty.
             string sConfigFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\IBLocalAppPath.txt";
             try
             {
                 if (File.Exists(sConfigFile))
                 {
                     sTemp = File.ReadAllText(sConfigFile, Encoding.Unicode);
                 }
             }
             catch
             {
                 sTemp = String.Empty;
             }

             // The text is returned as read, without trimming. The version checks in
             // LoadExCServerDataBase trim trailing backslashes before adding "\IBCOMMON".
             return sTemp;
         }

         /* FunctionName: LoadExCServerDataBase
          * Description : Load the Exchange server databases and bind to control.
          * Input Parameters :-
          * OutPut Parameters: -
          */ 
         public void LoadExCServerDataBase()
         {
             try
             {
                 // The version string picks the view. Values other than "2003", "2007", "2010" and
                 // "2013", including an empty read, match neither branch, so neither view is
                 // filled.
                 string exchVersion = IniRead("BriveDor", "ExchVersion", GetLocalPath().TrimEnd('\\') + "\\IBCOMMON" + "\\brivedor.ini");
                 // Tree mode: the database tree grid is shown and the flat list hidden.
                 if (exchVersion == "2003" || exchVersion == "2007")
                 {
                     ExchangeServerDatabaseListView.Visibility = Visibility.Hidden;
                     ExchangeTreeViewGrid.Visibility = Visibility.Visible;
                     // The server name from the same ini file is the root node text and the key
                     // for its storage groups in ExServerData.
                     string sServerName = IniRead("BriveDor", "ExchServerName", GetLocalPath().TrimEnd('\\') + "\\IBCOMMON" + "\\brivedor.ini");
                     FillExchangeBackupTreeView(sServerName, ExServerData);
                     // Runs after the tree is built. It fills BackupLocationTB and ticks every WPF
                     // CheckBox whose Tag matches a saved database name.
                     GetSelectedDBandPathFromXML();
                 }
                 else if (exchVersion == "2010" || exchVersion == "2013")
                 {
                     string sServerName = IniRead("BriveDor", "ExchServerName", GetLocalPath().TrimEnd('\\') + "\\IBCOMMON" + "\\brivedor.ini");
                     ExchangeServerDatabaseListView.Visibility = Visibility.Visible;
                     ExchangeTreeViewGrid.Visibility = Visibility.Hidden;
                     FillExchangeBackupListView(sServerName, ExServerData);
                 }
             }
             catch (Exception ex)
             {
                 // Any failure is only logged, and the window stays open with whatever was filled
                 // before it.
                 LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - LoadExCServerDataBase] [ " + ex.Message + " ]");
             }
         }


         
        
         /* FunctionName: FillExchangeBackupTreeView
          * Description : fill the exchange backup in treeview format, used if exchange version is less than 2010.
          * Input Parameters :-string sServerName, Hashtable exchangeDataTable
          * OutPut Parameters: -
          */       
         private void FillExchangeBackupTreeView(string sServerName, Hashtable exchangeDataTable)
        {                
            try
            {
                // A fresh model on every call, so repeated loads do not stack nodes.
                _model = new Aga.Controls.Tree.TreeModel();

                Aga.Controls.Tree.Node p = new Aga.Controls.Tree.Node(sServerName);
                // Paths start with "F_" or "D_" and end with a backslash.
                // EnumerateAndFetchBackupPaths relies on this prefix and on the number of
                // backslash-separated parts.
                p.Path = "F_" + sServerName + @"\";
                // Tree shape: server root, one annotation node, storage groups, then databases.
                // With server "S", annotation "A", group "G" and database "D" the paths are
                // "F_S\", "F_S\A\", "D_S\A\G\" and "F_S\A\G\D\", which split on '\' into 2, 3, 4
                // and 5 parts.
                _model.Nodes.Add(p);

                string AnnotName = string.Empty;
                // A missing EXCHAnnotName key leaves the annotation node with empty text.
                if (exchangeDataTable["EXCHAnnotName"] != null)
                {
                    AnnotName = exchangeDataTable["EXCHAnnotName"].ToString();
                }
                Aga.Controls.Tree.Node annotation = new Aga.Controls.Tree.Node(AnnotName);
                annotation.Path = "F_" + sServerName + @"\" + annotation.Text + @"\";
                _model.Nodes[0].Nodes.Add(annotation);

                // With an empty table no groups are added and the view's Model is not replaced.
                if (exchangeDataTable.Count > 0)
                {
                    // Groups come from the value stored under the server name, split on '#'. A
                    // missing key makes ToString throw, and the catch below logs it without
                    // assigning the model.
                    string[] sStorageGroups = exchangeDataTable[sServerName].ToString().Split('#');

                    for (int i = 0; i < sStorageGroups.Count(); i++)
                    {
                        // Empty segments are skipped, so "G1#G2#" yields just two groups.
                        if (sStorageGroups[i] != string.Empty)
                        {
                            Aga.Controls.Tree.Node parent = new Aga.Controls.Tree.Node(sStorageGroups[i]);
                            parent.Path = "D_" + sServerName + @"\" + annotation.Text + @"\" + parent.Text + @"\";
                            annotation.Nodes.Add(parent);
                            // Each group's databases are read from the table under the group's own
                            // name, also '#'-separated. A missing group key throws before the
                            // model is assigned.
                            string[] sChildNodes = exchangeDataTable[sStorageGroups[i]].ToString().Split('#');

                            for (int j = 0; j < sChildNodes.Count(); j++)
                            {
                                if (sChildNodes[j] != string.Empty)
                                {
                                    Aga.Controls.Tree.Node chld = new Aga.Controls.Tree.Node(sChildNodes[j]);
                                    chld.Path = "F_" + sServerName + @"\" + annotation.Text + @"\" + parent.Text + @"\" + chld.Text + @"\";
                                    parent.Nodes.Add(chld);
                                }
                            }
                        }
                    }
                    // The model is assigned only after every node is built, so a failure partway
                    // leaves the previous tree on screen.
                    ExchangeTreeView.Model = _model;
                }
                
                
            }
            catch (Exception ex)
            {
                // Errors are logged only; no message is shown.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - FillExchangeBackupTreeView] [ " + ex.Message + " ]");
            }
        }

        /* FunctionName: FillExchangeBackupListView
          * Description : loads databases into listview for editing.
          * Input Parameters :-string servername, Hashtable m_ExchDb
          * OutPut Parameters: -
          */      
        private void FillExchangeBackupListView(string servername, Hashtable m_ExchDb)
        {

            try
            {
                string strSourcePath = string.Empty;
                string strSelectedDb = string.Empty;
                // Reads the saved backup-set XML named after the current set name, giving the
                // stored location and the '|'-joined selected database names.
                RSyncTray.XMLINFO.ExServerBackusetXMLRead(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\ADBKP\ES" + @"\" + BackupsetDB.Text + @"_Backupset.xml", out strSourcePath, out strSelectedDb);

                // A stored location wins over the default cache folder.
                if (!string.IsNullOrEmpty(strSourcePath))
                {
                    BackupLocationTB.Text = strSourcePath;
                }
                else
                {
                    // The default is a cache folder at the root of the system drive, created on
                    // first use.
                    string path = Path.GetPathRoot(Environment.SystemDirectory) + ("BriveDorVaultCache\\");  //initial location to restore
                    try
                    {
                        if (!System.IO.Directory.Exists(path))
                        {
                            System.IO.Directory.CreateDirectory(path);
                            // Full control for the signed-in user is granted only when the folder is
                            // created here, not when it already exists.
                            RSyncTray.XMLINFO.SetFullControlPermissionsToCurrentUser(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Create Directory failed for : " + path + "][ " + ex.Message + " ]");
                        // If creating the folder fails, the location falls back to the bare system
                        // drive root, for example "C:\".
                        path = Path.GetPathRoot(Environment.SystemDirectory);
                    }
                    BackupLocationTB.Text = path;
                }

                // Stays null when nothing was saved, so no row is pre-ticked.
                string[] sSelectedItems = null;
                if (!string.IsNullOrEmpty(strSelectedDb))
                {
                    SelectedItems.Clear();
                    // Saved strings begin with '|', so the first split part is empty. It matches
                    // no row, because empty database names are never produced from a non-empty
                    // value.
                    sSelectedItems = strSelectedDb.Split('|');
                }
                // Only the values are used: each is split on the backspace character, and every
                // part becomes one row, whatever key it was stored under.
                foreach (DictionaryEntry item in m_ExchDb)
                {
                    string[] arrayItem = item.Value.ToString().Split('\b');
                    foreach (string itemD in arrayItem)
                    {
                        ExchangeServerDatabase objExchBkpList = new ExchangeServerDatabase();
                        objExchBkpList.Databases = itemD;
                        // A row is pre-ticked and added to SelectedItems when its name appears in
                        // the saved list.
                        if (sSelectedItems != null && sSelectedItems.Contains(itemD))
                        {
                            objExchBkpList.bCheck = true;
                            SelectedItems.Add(itemD);
                        }
                        ExServerDatabaseList.Add(objExchBkpList);
                    }
                }
                // Ticks select-all when every row was pre-selected. The counts are also equal when
                // there are no rows and nothing was selected, 0 and 0.
                if (ExServerDatabaseList.Count == SelectedItems.Count)
                {
                    ListViewselectAll.IsChecked = true;
                }
                // Binding happens after the rows are built. The source is a plain List, so rows
                // added later would not appear on their own.
                ExchangeServerDatabaseListView.ItemsSource = ExServerDatabaseList;


                
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - FillExchangeBackupListView] [ " + ex.Message + " ]");
            }
        }
        /* FunctionName: CollectSelectedPathsBelow2010
          * Description : collect the selected exchange servername with databases (if exv is 2000, 2003 or 2007)
          * Input Parameters :-
          * OutPut Parameters: -
          */ 
        public void CollectSelectedPathsBelow2010()
        {
            // Paths are collected when the root is checked or partly checked; when it is unchecked
            // SelectedBackupPaths stays as it was.
            if (_model.Root.CheckState != CheckState.Unchecked)
            {
                // Starts from each top-level node, here the server node; the walk itself visits
                // that node's children.
                foreach (Aga.Controls.Tree.Node n in _model.Nodes)
                {
                    EnumerateAndFetchBackupPaths(n);
                }
            }
        }

        /* FunctionName: EnumerateAndFetchBackupPaths
         * Description : used to select all databases when selected servername in exchange backup section (2k3 or 2k7).
         * Input Parameters :Node node
         * OutPut Parameters: -
         */ 
        public void EnumerateAndFetchBackupPaths(Aga.Controls.Tree.Node node)
        {
            // Works with the path shapes built in FillExchangeBackupTreeView. A checked node is
            // taken whole unless its path splits into exactly 3 parts, which is the annotation
            // node ("F_S\A\"), and then its children are examined instead. So a checked group adds
            // "D_S\A\G\" alone, without its databases.
            try
            {

                foreach (Aga.Controls.Tree.Node n in node.Nodes)
                {
                    
                    // A checked database such as "F_S\A\G\D\" splits into 5 parts and is added as
                    // it is.
                    if (n.CheckState == CheckState.Checked)
                    {
                        if (n.Path.Split('\\').Count() != 3)
                        {
                            this.SelectedBackupPaths.Add(n.Path);
                        }
                        else
                        {
                            EnumerateAndFetchBackupPaths(n);
                        }
                    }
                    // A partly checked node is descended, so a group with only database D ticked
                    // contributes "F_S\A\G\D\". Unchecked nodes are skipped along with everything
                    // below them.
                    if (n.CheckState == CheckState.Indeterminate && (n.Path.Contains("F_") || n.Path.Contains("D_")))
                    {
                        EnumerateAndFetchBackupPaths(n);
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure stops the walk at that point; paths already added stay in
                // SelectedBackupPaths.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - EnumerateAndFetchRestorePaths] [ " + ex.Message + " ]");
            }
        }
         /* FunctionName: PrepareExchangeBackupList
           * Description : This method is used to Prepare for Exchange backup List
           * Input Parameters :-string BackupsetFilePath
           * OutPut Parameters: bool
           */             
        public bool PrepareExchangeBackupList(string BackupsetFilePath)
        {
            // Returns false when nothing is selected or an exception occurs. For version values
            // outside the listed ones nothing is written and true is returned.
            bool result = true;
            try
            {
                string selectedDB = string.Empty;
                // This read uses GetLocalPath as it is, without trimming a trailing backslash
                // first.
                string exchVersion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON" + "\\brivedor.ini");
                if (exchVersion == "2000" || exchVersion == "2003" || exchVersion == "2007" )
                {
                    // Tree mode: paths come from the check states of the tree.
                    CollectSelectedPathsBelow2010();
                    if (this.SelectedBackupPaths.Count() <= 0)
                    {
                        result = false;
                    }
                    foreach (string str in this.SelectedBackupPaths)
                    {
                        // Each entry is prefixed with '|', so paths A and B give "|A|B"; the
                        // leading separator is what the loaders' split sees as an empty first
                        // part.
                        selectedDB = selectedDB + "|" + str.ToString();
                        
                    }
                    if (result)
                    {
                        // The backup-set file is written only when at least one path was
                        // collected. An existing file is not deleted first on this branch.
                        RSyncTray.XMLINFO.CreateESBackupXML(BackupsetFilePath, BackupLocationTB.Text, selectedDB, exchVersion);
                    }
                }
                else if (exchVersion == "2010" || exchVersion == "2013")
                {
                    // List mode: names come from SelectedItems in the order they were ticked.
                    foreach (string str in SelectedItems)
                    {
                        selectedDB = selectedDB + "|" + str.ToString();
                    }
                    if(SelectedItems.Count <= 0)
                    {
                        result = false;
                    }
                    else
                    {
                        // An old backup-set file is removed before writing only when there is a
                        // selection, so an empty selection leaves any earlier file in place.
                        if (File.Exists(BackupsetFilePath))
                        {
                            File.Delete(BackupsetFilePath);
                        }
                    }
                    if(result)
                    {
                        if(!string.IsNullOrEmpty(selectedDB))
                        RSyncTray.XMLINFO.CreateESBackupXML(BackupsetFilePath , BackupLocationTB.Text, selectedDB, exchVersion);
                        else
                        RSyncTray.XMLINFO.CreateESBackupXML(BackupsetFilePath, BackupLocationTB.Text, "0", exchVersion); 
                    }
                }               
            }
            catch(Exception ex)
            {
                // On an exception no further file is written and false is returned.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - PrepareExchangeBackupList] [ " + ex.Message + " ]");
                result = false;
            }
            // On an exception the log entry is written and false is returned.
            return result;
        }
        /* FunctionName: CreateExbkpSetFile
          * Description : Create an Exchange BkpSet file
          * Input Parameters :-string data
          * OutPut Parameters: -
          */ 
        public void CreateExbkpSetFile(string data)
        {
            // Replaces ExchangebkpSet.txt in the per-user folder with the given text as one line.
            try
            {
                string strPath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ExchangebkpSet.txt";
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }
                // Creating and disposing first leaves an empty file, then the StreamWriter
                // overwrites it with the text and a line ending.
                File.Create(strPath).Dispose();
                using (TextWriter tw = new StreamWriter(strPath))
                {
                    tw.WriteLine(data);
                    tw.Close();
                }
            }
            catch(Exception ex)
            {
                // Failures are logged and the file may be left missing or empty.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - CreateExbkpSetFile] [ " + ex.Message + " ]");
            }
        }

        /* FunctionName: GetScheduleDaysFromXML
         * Description : Get exchange server schedule days from XML
         * Input Parameters :-
         * OutPut Parameters: -
         */ 
        public void GetScheduleDaysFromXML()
        {          
            // Looks for the schedule file named after the set name as shown, which matches the
            // name Update_Click writes in edit mode.
            if (File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + @"\" + BackupsetDB.Text + @"_Schedule.xml"))
            {
                List<string> lstWeekDays;
                List<string> sTimeList;
                // XMLRead returns the seven weekday flags and the stored time strings.
                RSyncTray.XMLINFO.XMLRead((PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + @"\" + BackupsetDB.Text + @"_Schedule.xml"), out lstWeekDays, out sTimeList);
                // Two time strings are expected: the start value and the cut-off value.
                if (sTimeList.Count == 2)
                {
                    // The start value must have six ':'-separated parts; the hour, minute and
                    // second are the last three, matching the ":HH:mm:ss" tail Update_Click adds.
                    string[] SubString = sTimeList[0].Split(':');
                    if (SubString.Count() == 6)
                    {

                        string _hour = SubString[3];
                        string _minute = SubString[4];
                        string _second = SubString[5];
                        // A stored hour of "-1" returns at once, so neither the cut-off nor the
                        // weekday boxes are restored.
                        if (_hour == "-1")
                        {
                            return;
                        }
                        int Scheduledhour = Convert.ToInt32(_hour);
                        string HourType = string.Empty;
                        // Converts to a 12-hour label: "14" shows as "2" PM, "12" stays "12" PM,
                        // and "09" stays "09" AM.
                        if (Scheduledhour > 12)
                        {
                            _hour = (Scheduledhour - 12).ToString();
                            HourType = "PM";
                        }
                        else if (Scheduledhour == 12)
                        {
                            HourType = "PM";
                        }
                        else
                        {
                            HourType = "AM";
                        }
                        NextBackupTime.Text = "Your next scheduled job will start on : " + _hour + ":" + _minute + ":" + _second + " " + HourType;
                        if (!String.IsNullOrEmpty(Scheduledhour + ":" + _minute + ":" + _second))
                        {
                            try
                            {
                                // A time-only string such as "14:05:00" parses to today's date at
                                // that time; any parse failure is logged and the picker shows the
                                // current time.
                                DateTime t = Convert.ToDateTime(Scheduledhour + ":" + _minute + ":" + _second);
                                StartTime.Value = t;

                            }
                            catch (Exception ex)
                            {
                                LogWriter.MakeLogEntry("[ES-StartTime Value Catch][ " + DateTime.Now.ToString() + " ] [ScheduleBackup] [ " + ex.ToString() + " ]");
                                StartTime.Value = DateTime.Now;
                            }
                        }
                        else
                        {
                            this.StartTime.Value = DateTime.Now;
                        }
                    }
                    // The cut-off value is "-1:-1:-1" when no cut-off was saved; any "-1" in it
                    // skips the restore and leaves the checkbox as it is.
                    string _cutOffTime = sTimeList[1];
                    if (!(sTimeList[1].Contains("-1")))
                    {
                        string[] Time = _cutOffTime.Split(':');
                        // A saved cut-off has three parts: hour, minute and second.
                        if (Time.Count() == 3)
                        {
                            string _hour = Time[0];
                            string _minute = Time[1];
                            string _second = Time[2];
                            string HourType = string.Empty;
                            // A "-1" hour sets the picker to now and returns, which also skips
                            // restoring the weekdays.
                            if (_hour == "-1")
                            {
                                this.CutOffTime.Value = DateTime.Now;
                                return;
                            }
                            int Scheduledhour = Convert.ToInt32(_hour);
                            if (Scheduledhour > 12)
                            {
                                _hour = (Scheduledhour - 12).ToString();
                                HourType = "PM";
                            }
                            else
                            {
                                HourType = "AM";
                            }
                            if (!String.IsNullOrEmpty(Scheduledhour + ":" + _minute + ":" + _second))
                            {
                                try
                                {
                                    if (!String.IsNullOrEmpty(Scheduledhour.ToString()))
                                    {
                                        // A parsed cut-off also ticks the checkbox, which
                                        // Update_Click reads again when saving.
                                        DateTime d = Convert.ToDateTime(Scheduledhour + ":" + _minute + ":" + _second);
                                        CutOffTime.Value = d;
                                        CutOffTimeCheckbox.IsChecked = true;
                                        
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // On a parse failure the checkbox is still ticked, with the
                                    // current time as the value.
                                    CutOffTime.Value = DateTime.Now;
                                    CutOffTimeCheckbox.IsChecked = true;
                                }
                            }
                            else
                            {
                                CutOffTime.Value = DateTime.Now;
                                CutOffTimeCheckbox.IsChecked = true;
                            }
                        }
                    }
                }
                int nSelectedDays = 0;
                // The days are restored only when exactly seven flags are present, index 0 for
                // Monday through index 6 for Sunday, "1" meaning on.
                if (lstWeekDays.Count == 7)
                {
                    // Finds weekday boxes anywhere in the window by Tag. This needs the list's
                    // visual tree to exist, which is why the method runs from Loaded.
                    var ScheduleCheckBoxlst = this.FindVisualChildren<CheckBox>(this);
                    foreach (var item in ScheduleCheckBoxlst)
                    {
                        if (item.Tag != null)
                        {
                            switch (item.Tag.ToString())
                            {
                                case "Monday":
                                    if (lstWeekDays[0] == "1")
                                    {
                                        // Flags are only raised to 1 here; days not marked "1"
                                        // keep their current value, 0 on a new window.
                                        nMonday = 1;
                                        item.IsChecked = true;
                                        nSelectedDays += 1;
                                    }
                                    break;
                                case "Tuesday":
                                    if (lstWeekDays[1] == "1")
                                    {
                                        nTuesday = 1;
                                        item.IsChecked = true;
                                        nSelectedDays += 1;
                                    }
                                    break;
                                case "Wednesday":
                                    if (lstWeekDays[2] == "1")
                                    {
                                        nWednesday = 1;
                                        item.IsChecked = true;
                                        nSelectedDays += 1;
                                    }
                                    break;
                                case "Thursday":
                                    if (lstWeekDays[3] == "1")
                                    {
                                        nThursday = 1;
                                        item.IsChecked = true;
                                        nSelectedDays += 1;
                                    }
                                    break;
                                case "Friday":
                                    if (lstWeekDays[4] == "1")
                                    {
                                        nFriday = 1;
                                        item.IsChecked = true;
                                        nSelectedDays += 1;
                                    }
                                    break;
                                case "Saturday":
                                    if (lstWeekDays[5] == "1")
                                    {
                                        nSaturday = 1;
                                        item.IsChecked = true;
                                        nSelectedDays += 1;
                                    }
                                    break;
                                case "Sunday":
                                    if (lstWeekDays[6] == "1")
                                    {
                                        nSunday = 1;
                                        item.IsChecked = true;
                                        nSelectedDays += 1;
                                    }
                                    break;
                            }
                        }
                    }
                    // The count restored here is what the day handlers later increase or decrease.
                    this.SelectedDaysCount = nSelectedDays;
                    // All seven restored ticks the schedule select-all box as well.
                    if(nSelectedDays == 7)
                    {
                        ScheduleListViewselectAll.IsChecked = true; 
                    }
                    // The start picker is usable only when at least one day is on.
                    if(SelectedDaysCount > 0)
                    {
                        this.StartTime.IsEnabled = true;
                    }
                    else if(SelectedDaysCount == 0)
                    {
                        this.StartTime.IsEnabled = false;
                    }
                }
            }
            else
            {
                // With no schedule file both pickers show the current time and no day or cut-off
                // box is changed.
                CutOffTime.Value = DateTime.Now;
                StartTime.Value = DateTime.Now;
            }
        }

        /* FunctionName: GetSelectedDBandPathFromXML
         * Description : Get selected databases and source location in backup & restore (edit job) mode
         * Input Parameters :-
         * OutPut Parameters: -
         */ 
        private void GetSelectedDBandPathFromXML()
        {
            // Edit-mode loader for tree mode: restores the saved location and ticks the saved
            // databases.
            string strSourcePath = string.Empty;
            string strSelectedDb = string.Empty;
            // Same saved backup-set file and same parsing as the list-mode loader.
            RSyncTray.XMLINFO.ExServerBackusetXMLRead(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + @"\" + BackupsetDB.Text + @"_Backupset.xml", out strSourcePath, out strSelectedDb);

            if (!string.IsNullOrEmpty(strSourcePath))
            {
                BackupLocationTB.Text = strSourcePath;
            }
            else
            {
                // Default location is the same cache folder on the system drive root used in list
                // mode.
                string path = Path.GetPathRoot(Environment.SystemDirectory) + ("BriveDorVaultCache\\");  //initial location to restore
                try
                {
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                        // Permissions are set only for a folder created here.
                        RSyncTray.XMLINFO.SetFullControlPermissionsToCurrentUser(path);
                    }
                }
                catch(Exception ex)
                {
                    LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Create Directory failed for : " + path + "][ " + ex.Message + " ]");
                    // Falls back to the system drive root when the folder cannot be created.
                    path = Path.GetPathRoot(Environment.SystemDirectory);
                }
                BackupLocationTB.Text = path;
            }
            // Nothing is ticked when no selection was saved.
            if (!string.IsNullOrEmpty(strSelectedDb))
            {
                SelectedItems.Clear();
                string[] sSelectedItems = strSelectedDb.Split('|');
                // Scans every CheckBox in the window and ticks those whose Tag equals a saved
                // name, adding each to SelectedItems and logging it.
                var lst = this.FindVisualChildren<CheckBox>(this);
                foreach (var item in lst)
                {
                    if (item.Tag != null)
                    {
                        if (sSelectedItems.Contains(item.Tag.ToString()))
                        {
                            SelectedItems.Add(item.Tag.ToString());
                            item.IsChecked = true;
                            LogWriter.MakeLogEntry("[ES - Database][ " + DateTime.Now.ToString() + item.Tag.ToString());
                        }
                    }
                }
                // ExServerDatabaseList is filled only by the list loader, so in this mode the
                // counts match only when no checkbox matched, 0 and 0.
                if (ExServerDatabaseList.Count == SelectedItems.Count)
                {
                    ListViewselectAll.IsChecked = true;
                }
            }
        }

        /* FunctionName: DisplayScheduleData
          * Description : Binding the days in listbox
          * Input Parameters :-
          * OutPut Parameters: -
          */ 
        public void DisplayScheduleData()
        {
            // Seven rows in Monday-to-Sunday order, one per weekday name. Each call builds a new
            // list and replaces the ItemsSource.
            List<ExchangeServerDatabase> lst = new List<ExchangeServerDatabase>();
            ExchangeServerDatabase objES = new ExchangeServerDatabase();
            objES.WeekDay = "Monday";
            lst.Add(objES);
            ExchangeServerDatabase objES1 = new ExchangeServerDatabase();
            objES1.WeekDay = "Tuesday";
            lst.Add(objES1);
            ExchangeServerDatabase objES2 = new ExchangeServerDatabase();
            objES2.WeekDay = "Wednesday";
            lst.Add(objES2);
            ExchangeServerDatabase objES3 = new ExchangeServerDatabase();
            objES3.WeekDay = "Thursday";
            lst.Add(objES3);
            ExchangeServerDatabase objES4 = new ExchangeServerDatabase();
            objES4.WeekDay = "Friday";
            lst.Add(objES4);
            ExchangeServerDatabase objES5 = new ExchangeServerDatabase();
            objES5.WeekDay = "Saturday";
            lst.Add(objES5);
            ExchangeServerDatabase objES6 = new ExchangeServerDatabase();
            objES6.WeekDay = "Sunday";
            lst.Add(objES6);
            // The weekday checkbox handlers identify a day by the names "Monday" to "Sunday".
            this.ExServerScheduleListView.ItemsSource = lst;
        }

        /* FunctionName: FillDataBaseList
         * Description : Fill the database name and log timestamp.
         * Input Parameters :-
         * OutPut Parameters: -
         */ 
       

		private void FillDataBaseList()
        {
            try
            {
                // The combo index picks the content: 0 reloads the database list and 1 lists log
                // files.
                if (ExserverCombo.SelectedItem != null)
                {
                    // Log files are read from the SQLLogs folder under the per-user data folder.
                    DirectoryInfo dirInfo = new DirectoryInfo(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\SQLLogs\\");
                    int index = ExserverCombo.SelectedIndex;
                    switch (index)
                    {
                        case 0:
                            ExchangeServerDatabaseListView.Items.Clear();
                            // Reloading goes through the same version check as the constructor.
                            LoadExCServerDataBase(); 
                            break;
                        case 1:
                            ExchangeServerDatabaseListView.Items.Clear();
                            // Keeps files that are not hidden and were created less than 30 whole
                            // days ago, newest creation first. A file created 29 days ago is
                            // listed and one created 30 days ago is not.
                            var files = from @file in dirInfo.GetFiles()
                                        where ((@file.Attributes & FileAttributes.Hidden) == 0 && (DateTime.Now.Date - @file.CreationTime.Date).TotalDays < 30)
                                        orderby @file.CreationTime descending select @file;

                            foreach (FileInfo fi in files)
                            {
                                LogsListData objExchangeLogsList = new LogsListData();
                                objExchangeLogsList.LogFilename = Path.GetFileNameWithoutExtension(fi.FullName);
                                // The date column shows the last-write time, while the filter and
                                // the order use the creation time.
                                objExchangeLogsList.Date = File.GetLastWriteTime(fi.FullName).ToString();
                                objExchangeLogsList.LogFilePath = fi.FullName;
                                objExchangeLogsList.LogIcon = @"\Resources\ideVault_ico_backuplog.png";
                                ExchangeServerDatabaseListView.Items.Add(objExchangeLogsList);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged with an ERROR tag and the list keeps what was added
                // before the failure.
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while filling log list] " + ex.Message);
            }
        }

        /* FunctionName: Window_MouseLeftButtonDown
         * Description : Allow the window to  move.
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the borderless window be dragged by any left-button press on its surface.
                this.DragMove();
            }
            catch (Exception ex)
            {
                // DragMove can throw when the button is no longer down; the exception is only
                // logged.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - Window_MouseLeftButtonDown] [ " + ex.Message + " ]");
            }
        }

        /* FunctionName: Minimize_MouseDown
         * Description : Allow the window to minimize.
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Minimizes on mouse-down rather than on a full click.
            this.WindowState = WindowState.Minimized;
        }

        /* FunctionName: Close_MouseDown
         * Description : Close the window
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes without saving anything.
            base.Close();
        }

        /* FunctionName: ListViewselectAll_Click
         * Description : Select all listview items LISTVIEW SELECTALL CLICK EVENT
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void ListViewselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Handles the database select-all box by treating every tagged CheckBox whose Tag is
            // not a weekday name as a database box.
            try
            {
                if (ListViewselectAll.IsChecked.Value)
                {
                    // Ticking rebuilds SelectedItems from scratch, one entry per matching box in
                    // visual-tree order.
                    SelectedItems.Clear();
                    var ScheduleCheckBoxlst = this.FindVisualChildren<CheckBox>(this);
                    foreach (var item in ScheduleCheckBoxlst)
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() != "Monday" && item.Tag.ToString() != "Tuesday" && item.Tag.ToString() != "Wednesday" && item.Tag.ToString() != "Thursday"
                                && item.Tag.ToString() != "Friday" && item.Tag.ToString() != "Saturday" && item.Tag.ToString() != "Sunday")
                            {
                                item.IsChecked = true;
                                SelectedItems.Add(item.Tag.ToString());
                            }
                        }
                    }
                }
                else
                {
                    var ScheduleCheckBoxlst = this.FindVisualChildren<CheckBox>(this);
                    foreach (var item in ScheduleCheckBoxlst)
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() != "Monday" && item.Tag.ToString() != "Tuesday" && item.Tag.ToString() != "Wednesday" && item.Tag.ToString() != "Thursday"
                                && item.Tag.ToString() != "Friday" && item.Tag.ToString() != "Saturday" && item.Tag.ToString() != "Sunday")
                            {
                                // Unticking clears every database box, then empties SelectedItems
                                // in one step.
                                item.IsChecked = false;
                            }
                        }
                    }
                    SelectedItems.Clear();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and some boxes may already have changed.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - ListViewselectAll_Click] [ " + ex.Message + " ]");
            }
        }

        /* FunctionName: ListViewCheckbox_Click
         * Description : Select individual items listview items LISTVIEW SELECTALL CLICK EVENT
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void ListViewCheckbox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender's Tag holds the database name; a sender without a Tag or that is not
                // a CheckBox throws and is only logged.
                CheckBox cb = sender as CheckBox;
                if (cb.IsChecked.Value)
                {                  
                    // Ticking adds the name. The click event fires only when the state changes, so
                    // a box cannot be added twice from here.
                    SelectedItems.Add(cb.Tag.ToString());
                }
                else
                {
                    // Unticking removes one occurrence if present and always unticks select-all;
                    // ticking the last box does not re-tick it.
                    if (SelectedItems.Contains(cb.Tag.ToString()))
                    {
                        SelectedItems.Remove(cb.Tag.ToString());
                    }
                    ListViewselectAll.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - ListViewCheckbox_Click] [ " + ex.Message + " ]");
            }
        }

        /* FunctionName: ScheduleListViewselectAll_Click
         * Description : Select or clear all schedule days - SCHEDULE SELECTALL CLICK EVENT
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void ScheduleListViewselectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Handles the weekday select-all box by setting every day box and flag together.
                if (ScheduleListViewselectAll.IsChecked.Value)
                {
                    // Ticking resets the count and adds one per weekday box found, so it ends at 7
                    // when all seven boxes are realized.
                    SelectedDaysCount = 0;
                    var ScheduleCheckBoxlst = this.FindVisualChildren<CheckBox>(this);
                    foreach (var item in ScheduleCheckBoxlst)
                    {
                        if (item.Tag != null)
                        {
                            switch (item.Tag.ToString())
                            {
                                case "Monday":
                                    nMonday = 1;
                                    item.IsChecked = true;
                                    SelectedDaysCount++;
                                    break;
                                case "Tuesday":
                                    nTuesday = 1;
                                    item.IsChecked = true;
                                    SelectedDaysCount++;
                                    break;
                                case "Wednesday":
                                    nWednesday = 1;
                                    item.IsChecked = true;
                                    SelectedDaysCount++;
                                    break;
                                case "Thursday":
                                    nThursday = 1;
                                    item.IsChecked = true;
                                    SelectedDaysCount++;
                                    break;
                                case "Friday":
                                    nFriday = 1;
                                    item.IsChecked = true;
                                    SelectedDaysCount++;
                                    break;
                                case "Saturday":
                                    nSaturday = 1;
                                    item.IsChecked = true;
                                    SelectedDaysCount++;
                                    break;
                                case "Sunday":
                                    nSunday = 1;
                                    item.IsChecked = true;
                                    SelectedDaysCount++;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    var ScheduleCheckBoxlst = this.FindVisualChildren<CheckBox>(this);
                    foreach (var item in ScheduleCheckBoxlst)
                    {
                        // Unticking clears every day box and flag; the count is reset to 0 on each
                        // pass, so it ends at 0.
                        SelectedDaysCount = 0;
                        if (item.Tag != null)
                        {
                            switch (item.Tag.ToString())
                            {
                                case "Monday":
                                    nMonday = 0;
                                    item.IsChecked = false;
                                    break;
                                case "Tuesday":
                                    nTuesday = 0;
                                    item.IsChecked = false;
                                    break;
                                case "Wednesday":
                                    nWednesday = 0;
                                    item.IsChecked = false;
                                    break;
                                case "Thursday":
                                    nThursday = 0;
                                    item.IsChecked = false;
                                    break;
                                case "Friday":
                                    nFriday = 0;
                                    item.IsChecked = false;
                                    break;
                                case "Saturday":
                                    nSaturday = 0;
                                    item.IsChecked = false;
                                    break;
                                case "Sunday":
                                    nSunday = 0;
                                    item.IsChecked = false;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the enable step below still runs on whatever count was
                // reached.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - ScheduleListViewselectAll_Click] [ " + ex.Message + " ]");
            }
            // Runs after either branch: the start picker is enabled only when at least one day
            // counts as selected.
            if (SelectedDaysCount == 0)
            {
                this.StartTime.IsEnabled = false;
            }
            else
            {
                this.StartTime.IsEnabled = true;
            }
        }

        /* FunctionName: ScheduleCheckbox_Click
         * Description : Select or clear an individual schedule day - SCHEDULE CHECKBOX CLICK EVENT
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void ScheduleCheckbox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender's Tag names the day; ticking raises that flag and adds one to the
                // count.
                CheckBox cb = sender as CheckBox;
                if (cb.IsChecked.Value)
                {
                    switch (cb.Tag.ToString())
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
                    // Unticking lowers the flag, clears select-all and takes one from the count
                    // without going below zero. With three days ticked, unticking Tuesday leaves
                    // 2.
                    switch (cb.Tag.ToString())
                    {
                        case "Monday":
                            nMonday = 0;
                            ScheduleListViewselectAll.IsChecked = false;
                            if (SelectedDaysCount > 0)
                            {
                                SelectedDaysCount--;
                            }
                            break;
                        case "Tuesday":
                            nTuesday = 0;
                            ScheduleListViewselectAll.IsChecked = false;
                            if (SelectedDaysCount > 0)
                            {
                                SelectedDaysCount--;
                            }
                            break;
                        case "Wednesday":
                            nWednesday = 0;
                            ScheduleListViewselectAll.IsChecked = false;
                            if (SelectedDaysCount > 0)
                            {
                                SelectedDaysCount--;
                            }
                            break;
                        case "Thursday":
                            nThursday = 0;
                            ScheduleListViewselectAll.IsChecked = false;
                            if (SelectedDaysCount > 0)
                            {
                                SelectedDaysCount--;
                            }
                            break;
                        case "Friday":
                            nFriday = 0;
                            ScheduleListViewselectAll.IsChecked = false;
                            if (SelectedDaysCount > 0)
                            {
                                SelectedDaysCount--;
                            }
                            break;
                        case "Saturday":
                            nSaturday = 0;
                            ScheduleListViewselectAll.IsChecked = false;
                            if (SelectedDaysCount > 0)
                            {
                                SelectedDaysCount--;
                            }
                            break;
                        case "Sunday":
                            nSunday = 0;
                            ScheduleListViewselectAll.IsChecked = false;
                            if (SelectedDaysCount > 0)
                            {
                                SelectedDaysCount--;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the enable step below still runs.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - ScheduleCheckbox_Click] [ " + ex.Message + " ]");
            }
            // Same rule as the select-all handler: zero selected days disables the start picker.
            if (SelectedDaysCount == 0)
            {
                this.StartTime.IsEnabled = false;
            }
            else
            {
                this.StartTime.IsEnabled = true;
            }
        }

        /* FunctionName: CutOffTimeCheckbox_Click
         * Description : Enable or disable the cut-off time
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void CutOffTimeCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // Keeps bCutOff in step with the checkbox; Update_Click reads the checkbox again in
            // any case.
            if ((sender as CheckBox).IsChecked.Value)
            {
                bCutOff = true;
            }
            else
            {
                bCutOff = false;
            }
        }

        /// <summary>
        /// Clicking does nothing here; Update_Click reads BackupImmediately.IsChecked when the
        /// schedule is saved.
        /// </summary>
        private void BackupImmediately_Click(object sender, RoutedEventArgs e)
        {
        }

        /* FunctionName: UncheckSelectedDays
         * Description : Clear all selected schedule days
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void UncheckSelectedDays()
        {
            // Clears every weekday box and flag; the count is reset on each pass and ends at 0.
            var ScheduleCheckBoxlst = this.FindVisualChildren<CheckBox>(this);
            foreach (var item in ScheduleCheckBoxlst)
            {
                SelectedDaysCount = 0;
                if (item.Tag != null)
                {
                    switch (item.Tag.ToString())
                    {
                        case "Monday":
                            nMonday = 0;
                            item.IsChecked = false;
                            break;
                        case "Tuesday":
                            nTuesday = 0;
                            item.IsChecked = false;
                            break;
                        case "Wednesday":
                            nWednesday = 0;
                            item.IsChecked = false;
                            break;
                        case "Thursday":
                            nThursday = 0;
                            item.IsChecked = false;
                            break;
                        case "Friday":
                            nFriday = 0;
                            item.IsChecked = false;
                            break;
                        case "Saturday":
                            nSaturday = 0;
                            item.IsChecked = false;
                            break;
                        case "Sunday":
                            nSunday = 0;
                            item.IsChecked = false;
                            break;
                    }
                }
            }
            // Select-all is cleared too. The start picker's enabled state is not changed here.
            ScheduleListViewselectAll.IsChecked = false;
        }

        /* FunctionName: ViewBackupLogs_MouseLeftButtonDown
         * Description : Open latest Exchange File Backup logs
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void ViewBackupLogs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the service log under the local path's IBCOMMON folder with the shell's
                // default program for text files.
                string filePath = GetLocalPath() + "\\IBCOMMON\\IBWServiceLog.txt";
                if (System.IO.File.Exists(filePath))
                {
                    System.Diagnostics.Process.Start(filePath);
                }
                else
                {
                    // A missing log shows a message instead of opening anything.
                    MessageBox.Show("No logs", "BriveDor Vault");
                }
            }
            catch (Exception ex)
            {
                // A failure to start the viewer is logged only.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - ViewBackupLogs] [ " + ex.Message + " ]");
            }
        }

        /* FunctionName: NodeCheckBox_CheckStateChanged
         * Description :TreeView checkbox event
         * Input Parameters :-object sender, TreePathEventArgs e
         * OutPut Parameters: -
         */
        private void NodeCheckBox_CheckStateChanged(object sender, TreePathEventArgs e)
        {
            // Clicking a node that was partly checked makes it unchecked, so a click always leaves
            // the node fully checked or fully unchecked.
            if (e.Path.LastNode != null)
            {
                if ((e.Path.LastNode as Aga.Controls.Tree.Node).CheckState == CheckState.Indeterminate)
                {
                    (e.Path.LastNode as Aga.Controls.Tree.Node).CheckState = CheckState.Unchecked;
                }
                // The subtree is set to match the node first, then the ancestors are recounted, so
                // each parent's state reflects the children just changed.
                ChildChecks((e.Path.LastNode as Aga.Controls.Tree.Node));
                ParentCheck((e.Path.LastNode as Aga.Controls.Tree.Node));
            }
        }

        /* FunctionName: ChildChecks
         * Description :method is used to childnodes to get the selected.
         * Input Parameters :Node SelParentNode
         * OutPut Parameters: -
         */
        public void ChildChecks(Aga.Controls.Tree.Node SelParentNode)
        {
            // Leaves have nothing to copy to and return at once.
            if (!SelParentNode.IsLeaf)
            {
                try
                {
                    if (SelParentNode != null)
                    {
                        CheckState checkState = SelParentNode.CheckState;

                        // Only a definite state is copied down. Every descendant at every depth
                        // gets the node's Checked or Unchecked state, depth first.
                        if (checkState != CheckState.Indeterminate)
                        {
                            for (int i = 0; i < SelParentNode.Nodes.Count; i++)
                            {
                                Aga.Controls.Tree.Node n = SelParentNode.Nodes[i];
                                if (n != null)
                                {
                                    n.CheckState = checkState;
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

        /* FunctionName: ParentCheck
         * Description :used to parent check feature in restore page.
         * Input Parameters :Node SelNode
         * OutPut Parameters: -
         */
        public void ParentCheck(Aga.Controls.Tree.Node SelNode)
        {

            // Recomputes the parent's state from the clicked node and its siblings, then repeats
            // one level up until a node has no parent. The state left on _model.Root is what
            // CollectSelectedPathsBelow2010 tests.
            try
            {
                int i;
                int numberchecked = 0;
                int numberunchecked = 0;
                if (SelNode.Parent != null)
                {
                    for (i = 0; i < SelNode.Parent.Nodes.Count; i++)
                    {
                        Aga.Controls.Tree.Node Child = SelNode.Parent.Nodes[i];

                        // Any partly checked sibling makes the parent partly checked at once, and
                        // the climb continues from there without finishing the count.
                        if (Child.CheckState == CheckState.Indeterminate)
                        {
                            SelNode.Parent.CheckState = CheckState.Indeterminate;
                            ParentCheck(SelNode.Parent);
                            return;
                        }

                        if (Child.CheckState == CheckState.Checked)
                        {
                            numberchecked++;
                        }
                        if (Child.CheckState == CheckState.Unchecked)
                        {
                            numberunchecked++;
                        }
                    }

                    // All siblings checked makes the parent checked. With three siblings of which
                    // two are checked, the next branch marks it partly checked instead.
                    if (numberchecked == SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = CheckState.Checked;
                        ParentCheck(SelNode.Parent);
                    }
                    else if (numberchecked > 0 && numberchecked != SelNode.Parent.Nodes.Count)
                    {
                        SelNode.Parent.CheckState = CheckState.Indeterminate;
                        ParentCheck(SelNode.Parent);
                    }
                    else if (numberunchecked == SelNode.Parent.Nodes.Count)
                    {

                        // The parent becomes unchecked only when every sibling is unchecked.
                        SelNode.Parent.CheckState = CheckState.Unchecked;
                        ParentCheck(SelNode.Parent);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /* FunctionName: Close_MouseEnter
         * Description : Mouse entry effect on control window.
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps in the hover image for the close button.
            Uri close_uri = new Uri(@"/Resources/close-icon_Mover.png", UriKind.Relative);
            Close.Source = new System.Windows.Media.Imaging.BitmapImage(close_uri);
        }

        /* FunctionName: Close_MouseLeave
         * Description : Mouse leave effect on control window.
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal close image when the pointer leaves.
            Uri close_uri = new Uri(@"/Resources/BriveDorVault_status_close.png", UriKind.Relative);
            Close.Source = new System.Windows.Media.Imaging.BitmapImage(close_uri);
        }
        private void Minimize_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps in the hover image for the minimize button.
            Uri minimize_uri = new Uri(@"/Resources/minimize-Mover.png", UriKind.Relative);
            Minimize.Source = new System.Windows.Media.Imaging.BitmapImage(minimize_uri);
        }

        /* FunctionName: Minimize_MouseLeave
         * Description : Mouse leave effect on control window.
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal minimize image when the pointer leaves.
            Uri minimize_uri = new Uri(@"/Resources/minimize-icon.png", UriKind.Relative);
            Minimize.Source = new System.Windows.Media.Imaging.BitmapImage(minimize_uri);
        }
        /* FunctionName: BrowseExSDB_Click
          * Description : Select the path for backup - BROWSE_CLICK EVENT
          * Input Parameters :-
          * OutPut Parameters: -
          */

        private void BrowseExSDB_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms folder picker; the chosen path replaces the location text and a
            // cancel leaves it as it was.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = string.Format("Select the temporary backup location", "BriveDor Vault");
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BackupLocationTB.Text = dialog.SelectedPath;
            }
        }
      

        /* FunctionName: Update_Click
         * Description : Update Jobs for Exchange Backup - Update_Click EVENT
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves the schedule: checks the name, writes the backup-set and schedule XML,
                // registers a new set, signals the service and updates the progress window.
                bool bLatestBackupsetnameExist = false;

                // The name is checked against the sets already listed, with the "ES_" prefix
                // added. The check also runs in edit mode, and a match stops everything after the
                // message.
                if (App.esBackupSetView.ExServerbkpList.Exists(x => x.BackupSetname == ("ES_" + BackupsetDB.Text.ToString())))
                {
                    MessageBox.Show("Backupset name already exists", "BriveDor Vault", MessageBoxButton.OK);
                    bLatestBackupsetnameExist = true; 
                }

                if (!bLatestBackupsetnameExist)
                {
                // The ES folder is created on first use so both XML files can be written.
                if (!Directory.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES"))
                {
                    System.IO.Directory.CreateDirectory(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES");

                }
                string strScheduleBackUp = string.Empty;
                string strBackupset = string.Empty;

                    // New sets get the "ES_" prefix in their file names; in edit mode BackupsetDB
                    // already holds the full saved name.
                    if (!IsBkpSetEdit)
                    {
                        strScheduleBackUp = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + @"\" + "ES_" + BackupsetDB.Text + @"_Schedule.xml";                   
                        strBackupset = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + @"\" + "ES_" + BackupsetDB.Text + @"_Backupset.xml";
                    
                    }
                    else
                    {
                        strScheduleBackUp = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + @"\" + BackupsetDB.Text + @"_Schedule.xml";           
                        strBackupset = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + @"\" + BackupsetDB.Text + @"_Backupset.xml";                    
                    }
                    

                // The seven flags are in Monday-to-Sunday order, the same order
                // GetScheduleDaysFromXML reads back.
                List<string> scheduleDays = new List<string>();
                scheduleDays.Add(nMonday.ToString());
                scheduleDays.Add(nTuesday.ToString());
                scheduleDays.Add(nWednesday.ToString());
                scheduleDays.Add(nThursday.ToString());
                scheduleDays.Add(nFriday.ToString());
                scheduleDays.Add(nSaturday.ToString());
                scheduleDays.Add(nSunday.ToString());

                string _hour = string.Empty;
                string _minute = string.Empty;
                string _second = string.Empty;

                // Two-digit hour from the picker: 9:30 gives TotalHours 9.5, one digit before the
                // point, so "0" plus "9" is "09". For 14:05, TotalHours 14.08... gives "14" from
                // its first two characters.
                if (Math.Floor(StartTime.InternalValue.TimeOfDay.TotalHours).ToString().Length == 1)
                {
                    var _temphour = StartTime.InternalValue.TimeOfDay.TotalHours.ToString().Substring(0, 1);
                    _hour = "0" + _temphour;
                }
                else
                {
                    _hour = StartTime.InternalValue.TimeOfDay.TotalHours.ToString().Substring(0, 2);
                }

                // Minutes and seconds are zero-padded the same way, so 5 becomes "05".
                if (StartTime.InternalValue.Minute.ToString().Length == 1)
                {
                    _minute = "0" + StartTime.InternalValue.Minute.ToString();
                }
                else
                {
                    _minute = StartTime.InternalValue.Minute.ToString();
                }

                if (StartTime.InternalValue.Second.ToString().Length == 1)
                {
                    _second = "0" + StartTime.InternalValue.Second.ToString();
                }
                else
                {
                    _second = StartTime.InternalValue.Second.ToString();
                }
                // The start value is the prefix from CurrentScheduleDate plus ":HH:mm:ss".
                // GetScheduleDaysFromXML expects six ':'-separated parts in total.
                string TempTime = RSyncTray.XMLINFO.CurrentScheduleDate(scheduleDays);
                StartTimeValue = TempTime + ":" + _hour + ":" + _minute + ":" + _second;

                // Read from the checkbox itself, so a cut-off restored from the file is kept.
                bCutOff = CutOffTimeCheckbox.IsChecked.Value;
                if (bCutOff)
                {
                    string cutoffhour = string.Empty;
                    string cutoffminute = string.Empty;
                    string cutoffsecond = string.Empty;

                    if (Math.Floor(CutOffTime.InternalValue.TimeOfDay.TotalHours).ToString().Length == 1)
                    {
                        var _temphour = CutOffTime.InternalValue.TimeOfDay.TotalHours.ToString().Substring(0, 1);
                        cutoffhour = "0" + _temphour;
                    }
                    else
                    {
                        cutoffhour = CutOffTime.InternalValue.TimeOfDay.TotalHours.ToString().Substring(0, 2);
                    }

                    if (CutOffTime.InternalValue.Minute.ToString().Length == 1)
                    {
                        cutoffminute = "0" + CutOffTime.InternalValue.Minute.ToString();
                    }
                    else
                    {
                        cutoffminute = CutOffTime.InternalValue.Minute.ToString();
                    }

                    if (CutOffTime.InternalValue.Second.ToString().Length == 1)
                    {
                        cutoffsecond = "0" + CutOffTime.InternalValue.Second.ToString();
                    }
                    else
                    {
                        cutoffsecond = CutOffTime.InternalValue.Second.ToString();
                    }

                    // A cut-off at 18:00:00 is stored as "18:00:00", the three-part form
                    // GetScheduleDaysFromXML reads back.
                    CutoffTimeValue = cutoffhour + ":" + cutoffminute + ":" + cutoffsecond;
                }
                else
                {
                    // The "-1" parts are what GetScheduleDaysFromXML tests for to leave the
                    // cut-off off.
                    CutoffTimeValue = "-1:-1:-1";
                }
               
                // A pipe server thread is started when the shared pipe handle is still zero,
                // before the service is contacted.
                if (NamedPipeServer.hPipe == IntPtr.Zero)
                {
                    NamedPipeServer pipeServerThread = new NamedPipeServer();
                    pipeServerThread.PipeName = "\\\\.\\pipe\\TwoTierBackupPipe";
                    pipeServerThread.Start();
                }

                // The service is started if it is not running, before the start event is sent
                // below.
                if (!App.IsServiceRunning())
                {
                    App.StartAllaRiaservice();
                    LogWriter.MakeLogEntry("[Vault Service - Status - ServerBackup More][ " + DateTime.Now.ToString() + " ] [service Started - ExServer backup] ");
                }

                bool databasesSelected = false;
                // The backup-set file is prepared before the day check, so it can be written even
                // when the schedule is then refused for having no day.
                databasesSelected = PrepareExchangeBackupList(strBackupset);
                // The schedule is written only when at least one day flag is "1" and databases
                // were selected; otherwise the message at the end is shown and the window stays
                // open.
                if (scheduleDays.Contains("1") & databasesSelected)
                {
                    if (RSyncTray.XMLINFO.IsXMLFileExist(strScheduleBackUp))
                    {
                        // Any earlier schedule is deleted so XMLWrite starts from a fresh file.
                        File.Delete(strScheduleBackUp);
                    }
                    RSyncTray.XMLINFO.XMLWrite(strScheduleBackUp, scheduleDays, StartTimeValue, CutoffTimeValue);
                    this.StartTime.IsEnabled = true;
                    if(!string.IsNullOrEmpty(BackupsetDB.Text))
                    {
                        string days = string.Empty;
					// Builds the day list for display: Monday and Friday ticked give ",MON,FRI",
					// trimmed below to "MON,FRI".
					if (nMonday == 1)
                        {
                            days = days + ",MON";
                        }
                        if (nTuesday == 1)
                        {
                            days = days + ",TUE";
                        }
                        if (nWednesday == 1)
                        {
                            days = days + ",WED";
                        }
                        if (nThursday == 1)
                        {
                            days = days + ",THU";
                        }
                        if (nFriday == 1)
                        {
                            days = days + ",FRI";
                        }
                        if (nSaturday == 1)
                        {
                            days = days + ",SAT";
                        }
                        if (nSunday == 1)
                        {
                            days = days + ",SUN";
                        }
                        int starttime;
                        bool result = int.TryParse(_hour, out starttime);
                        string sAMorPM = string.Empty;
                        if (result)
                        {
                            // 12-hour display: "14" becomes "2" PM, "12" stays "12" PM, and "09"
                            // stays "09" AM. If the hour cannot be parsed the suffix stays empty.
                            if (starttime > 11)
                            {
                                if (starttime != 12)
                                {
                                    starttime = starttime - 12;
                                    _hour = starttime.ToString();
                                }                            
                                sAMorPM = "PM";
                            }
                            else
                            {
                                sAMorPM = "AM";
                            }
                            LogWriter.MakeLogEntry("[ES-INFO][ " + DateTime.Now.ToString() + " ] [Update_Click] [ " + result + " ]" + _hour + ":" + _minute + ":" + _second + " " + sAMorPM);
                        }
                        string daysfinal = days.TrimStart(',');
                        
                        // Edit mode keeps the existing name; a new set gets the "ES_" prefix and
                        // is added to the status XML under "EX".
                        if (IsBkpSetEdit)
                        {
                            App.ESBksetname = BackupsetDB.Text.ToString();
                        
                        }
                        else
						{
                            App.ESBksetname = "ES_" + BackupsetDB.Text.ToString();
                       
                            XMLINFO.AddToAdvBackupStatusXML("EX", App.ESBksetname);
                        }
                        // For example "2:05:00 PM  MON,FRI", with two spaces before the days.
                        App.ESSchTime = _hour + ":" + _minute + ":" + _second + " " + sAMorPM + "  " + daysfinal;
                    }
                    // The service is told to start only after both XML files are written.
                    PreferencesView.SendAdvancedBackupStartEventToService();
                    string ESNextBackupTime = RSyncTray.XMLINFO.GetESNextBackupTime();
                    // The progress window is updated only when it exists; an empty next-backup
                    // time shows ExServerMessage instead.
                    if(App.progressWindow != null && ESNextBackupTime != string.Empty)
                    {
                        Dictionary<string, string> ESDicvalues = new Dictionary<string, string>();
                        XMLINFO.ReadLastSuccessDate("EX", ref ESDicvalues);
                        Dictionary<string, string> BSDicvalues = new Dictionary<string, string>();
                        XMLINFO.ReadLastSuccessDate("BL", ref BSDicvalues);
                        bool bIsAllFailed = true;
                        bool bIsAnyFailed = false;  
                        // Each stored status is split on '|' and its first field read, "1" for
                        // success and "0" for failure, over both the "EX" and "BL" sets.
                        foreach(string sDt in ESDicvalues.Values)
                        {
                            string[] sRes = sDt.Split('|');
                            if(sRes[0].Trim() == "1")
                            {
                               bIsAllFailed = false;
                            }
                            else if (sRes[0].Trim() == "0")
                            {
                               bIsAnyFailed = true;
                            }
                        }
                        foreach(string sDt in BSDicvalues.Values)
                        {
                            string[] sRes = sDt.Split('|');
                            if(sRes[0].Trim()=="1")
                            {
                                bIsAllFailed = false;
                            }
                            else if(sRes[0].Trim()=="0")
                            {
                                bIsAnyFailed = true;
                            }
                        }
                        // No "0" anywhere, including no entries at all, shows the next time. Only
                        // failures and no "1" shows the all-failed text. A mix, such as one "1"
                        // under EX and one "0" under BL, shows the next time and the some-failed
                        // text.
                        if (!bIsAnyFailed)
                        {
                            App.progressWindow.ESNextBackupTime.Text = "Next scheduled job: " + ESNextBackupTime;
                            App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Hidden;
                            App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            if (bIsAllFailed)
                            {
                                App.progressWindow.ESNextBackupTime.Text = string.Empty;
                                App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Visible;
                                App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                App.progressWindow.ESNextBackupTime.Text = "Next scheduled job: " + ESNextBackupTime;
                                App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Hidden;
                                App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Visible;
                            }
                        }
                        // The schedule-now prompt and the server message are hidden once a
                        // schedule exists.
                        App.progressWindow.ExchangeScheduleNow.Visibility = Visibility.Hidden;
                        App.progressWindow.ExServerMessage.Visibility = Visibility.Hidden;
                    }
                    else if (App.progressWindow != null)
                    {
                        App.progressWindow.ESNextBackupTime.Text = string.Empty;
                        App.progressWindow.ExServerMessage.Visibility = Visibility.Visible;
                        App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Hidden;
                        App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Hidden;
                    }

                    // The window closes first; the immediate-backup box is still readable
                    // afterwards and sets the app-wide flag.
                    base.Close();
                    if (this.BackupImmediately.IsChecked == true)
                    {
                        App.bESBackupNow = true;
                    }
                }
                else
                {
                    // Shown when no day is ticked or no database is selected; nothing else is
                    // changed by this message.
                    MessageBox.Show("Select the day(s) of the week to run your backup jobs / Select the database(s) for backup", "BriveDor Vault", MessageBoxButton.OK);
                }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and the window stays open; files written before the failure
                // stay.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - Update_Click] [ " + ex.Message + " ]");
            }
        }       
        /* FunctionName: RunNow_Click
          * Description : Run the Exchange Backup immediately - RunNow_Click EVENT
          * Input Parameters :-
          * OutPut Parameters: -
          */
        private void RunNow_Click(object sender, RoutedEventArgs e)
        {
            // One-off runs use a separate IB subfolder and the plain set name, without the "ES_"
            // prefix.
            if (!Directory.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB"))
            {
                System.IO.Directory.CreateDirectory(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB");

            }
            string strScheduleBackUp = string.Empty;
            strScheduleBackUp = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB" + @"\" + BackupsetDB.Text + @"_Schedule.xml";

            string strBackupset = string.Empty;
            strBackupset = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB" + @"\" + BackupsetDB.Text + @"_Backupset.xml";


            // The previous one-off schedule is deleted before preparation, so if preparation then
            // fails no schedule file remains.
            if (RSyncTray.XMLINFO.IsXMLFileExist(strScheduleBackUp))
            {
                File.Delete(strScheduleBackUp);
            }

            List<string> scheduleDays = new List<string>();
            scheduleDays.Add(nMonday.ToString());
            scheduleDays.Add(nTuesday.ToString());
            scheduleDays.Add(nWednesday.ToString());
            scheduleDays.Add(nThursday.ToString());
            scheduleDays.Add(nFriday.ToString());
            scheduleDays.Add(nSaturday.ToString());
            scheduleDays.Add(nSunday.ToString());

            // The start value here is the full picker date and time, year:month:day:HH:mm:ss, with
            // the same zero padding as Update_Click. A picker at 9:30:05 on month 3, day 7 yields
            // "...:03:07:09:30:05".
            string _year = StartTime.InternalValue.Year.ToString();
            string _month = string.Empty;
            string _day = string.Empty;
            string _hour = string.Empty;
            string _minute = string.Empty;
            string _second = string.Empty;
            if (StartTime.InternalValue.Month.ToString().Length == 1)
            {
                _month = "0" + StartTime.InternalValue.Month.ToString();
            }
            else
            {
                _month = StartTime.InternalValue.Month.ToString();
            }
            if (StartTime.InternalValue.Day.ToString().Length == 1)
            {
                _day = "0" + StartTime.InternalValue.Day.ToString();
            }
            else
            {
                _day = StartTime.InternalValue.Day.ToString();
            }

            if (Math.Floor(StartTime.InternalValue.TimeOfDay.TotalHours).ToString().Length == 1)
            {
                var _temphour = StartTime.InternalValue.TimeOfDay.TotalHours.ToString().Substring(0, 1);
                _hour = "0" + _temphour;
            }
            else
            {
                _hour = StartTime.InternalValue.TimeOfDay.TotalHours.ToString().Substring(0, 2);
            }

            if (StartTime.InternalValue.Minute.ToString().Length == 1)
            {
                _minute = "0" + StartTime.InternalValue.Minute.ToString();
            }
            else
            {
                _minute = StartTime.InternalValue.Minute.ToString();
            }

            if (StartTime.InternalValue.Second.ToString().Length == 1)
            {
                _second = "0" + StartTime.InternalValue.Second.ToString();
            }
            else
            {
                _second = StartTime.InternalValue.Second.ToString();
            }
            StartTimeValue = _year + ":" + _month + ":" + _day + ":" + _hour + ":" + _minute + ":" + _second;
            // One-off runs never have a cut-off.
            CutoffTimeValue = "-1:-1:-1";

            // Same pipe and service start-up as Update_Click, done before the files are written
            // and the event is sent.
            if (NamedPipeServer.hPipe == IntPtr.Zero)
            {
                NamedPipeServer pipeServerThread = new NamedPipeServer();
                pipeServerThread.PipeName = "\\\\.\\pipe\\TwoTierBackupPipe";
                pipeServerThread.Start();
            }
            if (!App.IsServiceRunning())
            {
                App.StartAllaRiaservice();
                LogWriter.MakeLogEntry("[Vault Service - Status - ServerBackup More][ " + DateTime.Now.ToString() + " ] [service Started - ES backup] ");
            }

            // The run goes ahead whenever databases are selected, whether or not any weekday is
            // ticked.
            if (PrepareExchangeBackupList(strBackupset))
            {
                RSyncTray.XMLINFO.XMLWrite(strScheduleBackUp, scheduleDays, StartTimeValue, CutoffTimeValue);
                this.StartTime.IsEnabled = true;

                // The "_INBKP" suffix marks the run name, and the raw start value is passed as the
                // schedule time.
                App.ESBksetname = BackupsetDB.Text.ToString() + "_INBKP";
                App.ESSchTime = StartTimeValue;
                
                PreferencesView.SendAdvancedBackupStartEventToService();

                // Closes only on success; on failure the message is shown and the window stays
                // open.
                base.Close();
            }
            else
            {
                MessageBox.Show("Select the day(s) of the week to run your backup jobs / Select the database(s) for backup", "BriveDor Vault", MessageBoxButton.OK);
            }

        }
        /* FunctionName: window_Loaded
         * Description : EventHandler for Entire Window Loaded
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // _model starts empty, so a version that builds no tree still has a model; the
                // tree the constructor built stays. This runs on Loaded rather than in the
                // constructor because the weekday checkboxes exist only once the list's visual
                // tree is built.
                GetScheduleDaysFromXML();
                
            }
            catch (Exception ex)
            {
                // A failure while restoring is only logged, and the controls keep the values they
                // already had.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - Window_Loaded] [ " + ex.Message + " ]");
            }
        }

        private void CutOffTime_KeyUp(object sender, KeyEventArgs e)
        {
            // Stores the control's ToString text. Update_Click and RunNow_Click rebuild both
            // values before writing, so this lasts only until then.
            CutoffTimeValue = sender.ToString();    
        }

        private void StartTime_KeyUp(object sender, KeyEventArgs e)
        {            
            // Same as the cut-off handler: overwritten by the save handlers before it is used.
            StartTimeValue = sender.ToString();
        }

        /* FunctionName: ExchangeTreeView_Expanding
         * Description : EventHandler for TreeView Expanding
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void ExchangeTreeView_Expanding(object sender, TreeViewAdvEventArgs e)
        {
            (ExchangeTreeView as System.Windows.Forms.Control).Refresh();
        }

        /// <summary>
        /// Every drag on a column header thumb sets the width back, 100 for the "Daily Schedule"
        /// column and 40 for any other, so the columns cannot be resized by dragging.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            GridViewColumnHeader header = (e.OriginalSource as Thumb).TemplatedParent as GridViewColumnHeader;
            var headerText = header.Content.ToString();
            if (headerText == "Daily Schedule")
            {
                header.Column.Width = 100;
            }
            else
            {
                header.Column.Width = 40;
            }
        }

        /* FunctionName: FindVisualChildren
         * Description : Find the visual children of the given type
         * Input Parameters :-
         * OutPut Parameters: -
         */
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Depth-first and lazy: each child is yielded before its own descendants, and a null
            // start yields nothing. Only elements already in the visual tree are found, so rows a
            // virtualized list has not created are missed.
            if (depObj != null)
            {

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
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

        /* FunctionName: FullBackupCheckboxClick_Checked
          * Description : Code behind for Dynamically checkbox resource applied.
          * Input Parameters :-
          * OutPut Parameters: -
          */
        private void FullBackupCheckboxClick_Checked(object sender, RoutedEventArgs e)
        {
            // Applies the CheckBoxStyle resource to every CheckBox named FullBackupCheckboxClick
            // in the window.
            var result = Convert.ToString(((CheckBox)sender).Tag.ToString());
            var lst = this.FindVisualChildren<CheckBox>(this);
            foreach (var item in lst)
            {
                if (item.Name == "FullBackupCheckboxClick")
                {
                    // FindResource throws if the style key cannot be found.
                    Style s = this.FindResource("CheckBoxStyle") as Style;
                    item.Style = s;
                }
            }
        }

        /* FunctionName: ExchangeServerDatabaseListView_SelectionChanged
         * Description : Select the DataBase name from control.
         * Input Parameters :-
         * OutPut Parameters: -
         */
        private void ExchangeServerDatabaseListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

           // Keeps the database name of the selected row; a cleared selection or a row of another
           // type leaves the previous value.
           ExchangeServerDatabase ObjES = ExchangeServerDatabaseListView.SelectedItem as ExchangeServerDatabase;

           if (ObjES != null)
               strSelectedItem = ObjES.Databases;
        }
    }
}
