/*
 * A WPF window that lists the SQL backup sets stored in the shared backup-set configuration, shows
 * each set's last-result icon and schedule time, and lets the user add, edit, restore, delete or
 * immediately run a set. RefreshSQLBackupsetStatusView rebuilds SQlbkpList from the configuration
 * and the last-success records when the window loads. UpdateBackupset writes a changed or new
 * "name|time" entry back and rebinds the list. Add, edit and restore clicks all go through
 * LaunchSQLLoginWindow, which shows SQLLoginView modally and then applies and clears the name,
 * time and backup-now flag left in static App fields. Backup now copies a set's definition into an
 * IB subfolder with a one-time schedule and records an "_INBKP" entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RSyncTray;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Linq;
using System.IO;
using Loya.Dameer;
namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Interaction logic for SQLBackupSetView.xaml
    /// </summary>
    public partial class SQLBackupSetView : Window
    {

        #region Decleration

        public bool bRecycleBin = false;
        public bool bSchedule = false;
        public bool bRestore = false;
        /// <summary>
        /// True while LaunchSQLLoginWindow has its modal SQLLoginView open, so another click cannot
        /// open a second login window or re-enter the update that follows it.
        /// </summary>
        public bool bSQLLoginView = false;

        /// <summary>
        /// Rows bound to SQLBackupSetListView. It is public because RefreshSQLBackupsetStatusView
        /// reaches it through App.sqlBackupSetView as well as through this instance.
        /// </summary>
        public List<SQLBackupSetListData> SQlbkpList = new List<SQLBackupSetListData>();
        /// <summary>
        /// Row last picked by right-click, schedule-text click or restore icon. The context-menu
        /// handlers act on it without reading the list again.
        /// </summary>
        SQLBackupSetListData ContextMenuClickedItem = null;
        #endregion


        #region Advanced_Backup
        public SQLBackupSetView()
        {
            // The list is not filled here; Window_Loaded does that through
            // RefreshSQLBackupsetStatusView.
            this.InitializeComponent();            
        }



        /// <summary>
        /// Reloads the backup sets from the configuration file and shows them with their last result and schedule.
        /// </summary>
        public void RefreshSQLBackupsetStatusView(bool constructor = false)
        {
            // The list is cleared so a refresh rebuilds it instead of appending. The same instance
            // stays bound as ItemsSource.
            SQlbkpList.Clear();
            List<string> sqlSets, exchangeSets, brickLevelSets;
            // Each list holds "name|time" strings. A lone "0" entry stands for an empty list,
            // which is why entries named "0" are skipped below.
            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out sqlSets, out exchangeSets, out brickLevelSets);
            if (sqlSets.Count() > 0)
            {
                Dictionary<string, string> _LastSuccessDate = new Dictionary<string, string>();
                // Fills a map from set name to "flag|text". The flag picks the status icon, and
                // the text becomes the second row line.
                RSyncTray.XMLINFO.ReadLastSuccessDate("SQL", ref _LastSuccessDate);
                foreach (string strinfo in sqlSets)
                {
                    // Each configuration entry has the form "name|scheduleTime". entryParts[1] is
                    // read further down, so an entry with no '|' throws IndexOutOfRangeException.
                    string[] entryParts = strinfo.Split('|');

                    SQLBackupSetListData _sld = new SQLBackupSetListData();

                    if (entryParts[0] != "0" && !string.IsNullOrEmpty(entryParts[0]))
                    {
                        _sld.BackupSetname = entryParts[0];
                        // Interactive backup entries (IB\) are not listed; scheduled sets show their last result and schedule time.
                        if (!_sld.BackupSetname.Contains("IB\\"))
                        {
                            String _buff = String.Empty;
                            _sld.ListHeight = 30;
                            // For example, a stored value "1|text" gives the right icon and
                            // "0|text" gives the wrong icon. Any other flag gives the scheduled
                            // icon. A set with no record keeps the default icon and a 30-pixel
                            // row.
                            if (_LastSuccessDate.TryGetValue(entryParts[0], out _buff))
                            {
                                var _lastBUbuff = _buff.Split('|');
                                if (_lastBUbuff[0].Trim() == "1")
                                {
                                    _sld.BkpSetIcon = "/Resources/ideVault_ico_right.png";
                                }
                                else if (_lastBUbuff[0].Trim() == "0")
                                {
                                    _sld.BkpSetIcon = "/Resources/ideVault_ico_wrong.png";
                                }
                                else
                                {
                                    _sld.BkpSetIcon = "/Resources/ideVault_ico_scheduled.png";
                                }
                                // _lastBUbuff[1] needs at least one '|' in the stored value. A
                                // non-empty second part raises the row to 50 pixels so the extra
                                // line fits.
                                if (!string.IsNullOrEmpty(_lastBUbuff[1].Trim()))
                                {
                                    _sld.BkpScheduleTimeWithState = _lastBUbuff[1].Trim();
                                    _sld.ListHeight = 50;
                                    _sld.SuccessInfoVisibility = Visibility.Visible;
                                }
                            }
                            _sld.ScheduleIconVisibility = Visibility.Visible;
                            _sld.BkpScheduleTime = entryParts[1];


                                SQlbkpList.Add(_sld);
                        }

                            // This runs for every named entry, IB\ ones included. It edits the
                            // list of the window held in App.sqlBackupSetView, which is this list
                            // when this window is the registered one.
                            if (RSyncTray.App.sqlBackupSetView != null)
                             {
                               string _pendingTime=string.Empty;
                               // App.SQLScheduleInfo gets an entry from BackupNow or the Backup
                               // now menu. Any entry for this name turns its rows into an
                               // in-progress row.
                               RSyncTray.App.SQLScheduleInfo.TryGetValue(_sld.BackupSetname, out _pendingTime);
                                if (!string.IsNullOrEmpty(_pendingTime))
                                {
                                    // Every row with this name is changed, including the one just
                                    // added above, and loses its schedule icon and second line.
                                    RSyncTray.App.sqlBackupSetView.SQlbkpList.Where(aa => aa.BackupSetname == _sld.BackupSetname).ToList().ForEach(ss =>
                                      {
                                          ss.BkpScheduleTime = "Interactive backup in progress";
                                          ss.BkpScheduleTimeWithState = string.Empty;
                                          ss.ListHeight = 30;
                                          ss.ScheduleTextForground = "#1b781b";
                                          ss.ScheduleTextMargin = new Thickness(0);
                                          ss.ScheduleIconVisibility = Visibility.Collapsed;
                                      });
                                }
                            }
                            else
                            {
                                RSyncTray.LogWriter.MakeLogEntry("[INFO][ " + DateTime.Now.ToString() + " ] sqlBackupSetView instance null");
                            }
                    }
                }
            }
            // An empty list hides the list view and shows the add prompts instead. UpdateBackupset
            // and DeleteBackupset switch these back.
            if (SQlbkpList.Count > 0)
            {
                SQLBackupSetListView.ItemsSource = SQlbkpList;
                // A List<T> raises no change notifications, so Items.Refresh is needed to show
                // rows rebuilt in the same instance.
                SQLBackupSetListView.Items.Refresh();

            }
            else
            {
                SQLBackupSetListView.Visibility = Visibility.Collapsed;

                AddBkpSetTB.Visibility = Visibility.Visible;
                AddBkpSetTB_Dummy.Visibility = Visibility.Visible;
            }
        }
       /// <summary>
       /// Updates the schedule time of a backup set in the list and in the configuration file, adding the backup set when it is not listed yet.
       /// </summary> 
        public void UpdateBackupset(string strBkpName, string strSchTime)
        {

            try
            {
                // When either argument is empty, nothing is written or rebound.
                if (!string.IsNullOrEmpty(strBkpName) && !string.IsNullOrEmpty(strSchTime))
                {
                    bool _exists = false;
                    bool isIBType = false;
                    // If the set is already listed, its row is updated in place and its
                    // configuration entry is replaced.
                    foreach (SQLBackupSetListData item in SQlbkpList)
                    {
                        if (item.BackupSetname == strBkpName)
                        {
                            item.BkpScheduleTime = strSchTime;
                            _exists = true;
                            // Update the configuration file
                            List<string> _sqlSets, _exchangeSets, _brickLevelSets;
                            bool isUpdate = false;
                            string bkpToDelete=string.Empty;
                            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out _sqlSets, out _exchangeSets, out _brickLevelSets);
                            // The scan reads the configuration again instead of the visible list.
                            // If several entries share the name, bkpToDelete holds the last one
                            // and only one copy of it is removed.
                            foreach (string _iteminfo in _sqlSets)
                            {
                                if (_iteminfo.Split('|')[0] == strBkpName)
                                {
                                    bkpToDelete = _iteminfo;
                                    isUpdate = true;
                                }
                            }
                            if (isUpdate)
                            {
                                _sqlSets.Remove(bkpToDelete);
                            }

                            // A leading "0" placeholder is dropped before a real entry is added,
                            // so the result is ["Sales|08:00"] and not ["0","Sales|08:00"].
                            if (_sqlSets.Count != 0 && _sqlSets[0] == "0")
                            {
                                _sqlSets.Clear();
                            }
                            // For example, "Sales" and "08:00" are stored as "Sales|08:00".
                            string strValue = strBkpName + "|" + strSchTime;
                            _sqlSets.Add(strValue);

                            // The Exchange and brick-level lists are padded to one "0" each when
                            // empty, so the writer is never handed an empty list.
                            if (_exchangeSets.Count <= 0)
                                _exchangeSets.Add("0");
                            if (_brickLevelSets.Count <= 0)
                                _brickLevelSets.Add("0");
                            RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(_sqlSets, _exchangeSets, _brickLevelSets);

                            // After the write, the service is told to pick up the changed
                            // configuration.
                            RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();

                            SQLBackupSetListView.Visibility = Visibility.Visible;
                            AddBkpSetTB.Visibility = Visibility.Collapsed;
                            AddBkpSetTB_Dummy.Visibility = Visibility.Collapsed;

                            // The loop stops at the first row with this name.
                            break;
                        }
                    }
                    // When no row matched, a new row is built, or an interactive entry is
                    // recorded.
                    if (!_exists)
                    {
                        Dictionary<string, string> _LastSuccessDate = new Dictionary<string, string>();
                        RSyncTray.XMLINFO.ReadLastSuccessDate("SQL", ref _LastSuccessDate);
                        SQLBackupSetListData _sld = new SQLBackupSetListData();
                        _sld.BackupSetname = strBkpName;
                        
                            // The "_INBKP" suffix marks a call from BackupNow or the Backup now
                            // menu. "Sales_INBKP" becomes "IB\Sales" for the last-success lookup
                            // and the configuration entry, while the row's own name keeps the
                            // suffix.
                            if (strBkpName.Contains("_INBKP"))
                            {
                                isIBType = true;
                                strBkpName = "IB\\" + _sld.BackupSetname.Replace("_INBKP", string.Empty);
                            }
                            String _buff = String.Empty;
                            _sld.ListHeight = 30;
                            // This follows the same icon and row-height rules as
                            // RefreshSQLBackupsetStatusView, keyed by the IB\ name for interactive
                            // runs.
                            if (_LastSuccessDate.TryGetValue(strBkpName, out _buff))
                            {
                                var _lastBUbuff = _buff.Split('|');
                                if (_lastBUbuff[0].Trim() == "1")
                                {
                                    _sld.BkpSetIcon = "/Resources/ideVault_ico_right.png";
                                }
                                else if (_lastBUbuff[0].Trim() == "0")
                                {
                                    _sld.BkpSetIcon = "/Resources/ideVault_ico_wrong.png";
                                }
                                else
                                {
                                    _sld.BkpSetIcon = "/Resources/ideVault_ico_scheduled.png";
                                }
                                if (!string.IsNullOrEmpty(_lastBUbuff[1].Trim()))
                                {
                                    _sld.BkpScheduleTimeWithState = _lastBUbuff[1].Trim();
                                    _sld.ListHeight = 50;
                                    _sld.SuccessInfoVisibility = Visibility.Visible;
                                }
                            }
                            _sld.BkpScheduleTime = strSchTime;
                            _sld.ScheduleIconVisibility = Visibility.Visible;
                            // An interactive run gets only a configuration entry, never a visible
                            // row.
                            if (!isIBType)
                            {
                                SQlbkpList.Add(_sld);
                            }

                        // Update the configuration file
                        List<string> _sqlSets, _exchangeSets, _brickLevelSets;
                        RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out _sqlSets, out _exchangeSets, out _brickLevelSets);
                        // The "0" placeholder is dropped here as in the update path.
                        if (_sqlSets.Count != 0 && _sqlSets[0] == "0")
                        {
                            _sqlSets.Clear();
                        }
                        // An interactive run is never in the visible list, so an earlier
                        // "IB\name" entry is replaced here rather than added to.
                        _sqlSets.RemoveAll(x => x.Split('|')[0] == strBkpName);
                        // For an interactive run this gives, for example, "IB\Sales|" followed by
                        // the start time built in BackupNow.
                        string strValue = strBkpName + "|" + strSchTime;
                        _sqlSets.Add(strValue);

                        if (_exchangeSets.Count <= 0)
                            _exchangeSets.Add("0");
                        if (_brickLevelSets.Count <= 0)
                            _brickLevelSets.Add("0");
                        RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(_sqlSets, _exchangeSets, _brickLevelSets);
                        SQLBackupSetListView.Visibility = Visibility.Visible;
                        AddBkpSetTB.Visibility = Visibility.Collapsed;
                        AddBkpSetTB_Dummy.Visibility = Visibility.Collapsed;
                    }
                    // Setting ItemsSource to null first forces WPF to rebind, since the same list
                    // instance is assigned again.
                    SQLBackupSetListView.ItemsSource = null;
                    SQLBackupSetListView.ItemsSource = SQlbkpList;

                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed. The list or the configuration may
                // already have been changed by the time it is logged.
                RSyncTray.LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception in SQL - Updatebackupset] " + ex.ToString());
            }
        }
        #endregion Advanced_Backup
        #region ClickEvent
        /// <summary>
        /// For closing the Backupset window.
        /// </summary>
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The static reference is cleared before closing, so RefreshSQLBackupsetStatusView
                // no longer finds this window through App.sqlBackupSetView.
                RSyncTray.App.sqlBackupSetView = null;

                base.Close();
            }
            catch (Exception ex)
            {
                RSyncTray.LogWriter.MakeLogEntry("Close Exception: " + ex.ToString());
            }
        }
        /// <summary>
        /// Marks that the schedule option was chosen.
        /// </summary>
        private void Schedule_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bSchedule = true;
        }
        /// <summary>
        /// Opens the log window.
        /// </summary>
        private void ViewLogs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only one log window opens at a time. ShowDialog blocks until it closes, and then the
            // reference is cleared so a later click can open it again.
            if (RSyncTray.App.logViewWindow == null)
            {
                RSyncTray.App.logViewWindow = new LogView(1);

                RSyncTray.App.logViewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                RSyncTray.App.logViewWindow.ShowInTaskbar = false;
                if (RSyncTray.App.progressWindow != null)
                {
                    // The log window is owned by the progress window when one exists.
                    RSyncTray.App.logViewWindow.Owner = RSyncTray.App.progressWindow;
                    RSyncTray.App.logViewWindow.ShowInTaskbar = false;

                }
                RSyncTray.App.logViewWindow.ShowDialog();

                RSyncTray.App.logViewWindow = null;
            }


        }
        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;

        }
        /// <summary>
        /// For Restore the selected backupset.
        /// </summary>


        private void BackupsetRestore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row comes from the DataContext of the clicked element and is stored for later
            // context-menu actions.
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as SQLBackupSetListData;
            string _schTime = string.Empty;

            if (!string.IsNullOrEmpty(ContextMenuClickedItem.BkpScheduleTime))
            {
                // Split(null) splits on whitespace, so only the first word is passed on; for
                // example "08:00 daily" becomes "08:00".
                _schTime = ContextMenuClickedItem.BkpScheduleTime.Split(null)[0];
            }

            if (!string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname))
            {
                // Opens the login window in restore mode with editing on, for this set and its
                // time.
                LaunchSQLLoginWindow(false, true, true, ContextMenuClickedItem.BackupSetname, _schTime);
            }
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed. The exception is
                // ignored, so the window simply does not move.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// For Adding New backupset option.
        /// </summary>
      private void AddToBackupset_Click(object sender, RoutedEventArgs e)
        {

                // A new set opens the login window in backup mode with no name or time.
                LaunchSQLLoginWindow(true, false, false, "", "");
        }

        /// <summary>
        /// Opens the SQL login window for backup, restore or edit and applies the saved backup set afterwards.
        /// </summary>
      
        private void LaunchSQLLoginWindow(bool IsBackup = true, bool IsRestore = false, bool isEdit = false, string strBackupSetname = "", string strBackupSetTime = "")
        {

            // The guard flag is set before the modal dialog opens and reset only after all
            // follow-up steps are done.
            if (!bSQLLoginView)
            {
                bSQLLoginView = true;
                SQLLoginView objView = new SQLLoginView(IsBackup, IsRestore, isEdit, strBackupSetname, strBackupSetTime);

                objView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (RSyncTray.App.progressWindow != null)
                {
                    objView.Owner = RSyncTray.App.progressWindow;
                    objView.ShowInTaskbar = false;
                }
                // ShowDialog blocks. SQLLoginView leaves its result in App.SQLBksetname,
                // App.SQLSchTime and App.bSQLBackupNow, and these are read only after the dialog
                // closes.
                objView.ShowDialog();


                // If the dialog left the name or time empty, UpdateBackupset does nothing.
                UpdateBackupset(RSyncTray.App.SQLBksetname, RSyncTray.App.SQLSchTime);

                try
                {
                    if (RSyncTray.App.progressWindow != null)
                    {
                        // Refreshing the progress window's schedule text is best effort, and any
                        // error from it is ignored.
                        RSyncTray.App.progressWindow.RefreshScheduleText();
                    }
                }
                catch (Exception)
                {

                }

                if (RSyncTray.App.bSQLBackupNow == true)
                {
                    // BackupNow runs after the schedule has been saved, so the set's definition
                    // file it copies is already in place.
                    BackupNow(RSyncTray.App.SQLBksetname, RSyncTray.App.SQLSchTime);
                }

                // The shared fields are cleared so the next dialog does not reapply this result.
                RSyncTray.App.SQLBksetname = string.Empty;
                RSyncTray.App.SQLSchTime = string.Empty;
                RSyncTray.App.bSQLBackupNow = false;

                bSQLLoginView = false;

            }
        }

        
        private void menuItem_Restore_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname))
            {
                // Restore from the context menu passes no schedule time and does not edit.
                LaunchSQLLoginWindow(false, true, false, ContextMenuClickedItem.BackupSetname, "");

            }
        }
        #region Delete_Button_Click_Handler
        private void menuItem_Delete_Click(object sender, RoutedEventArgs e)
        {

            List<string> _sqlSets, _exchangeSets, _brickLevelSets;

            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out _sqlSets, out _exchangeSets, out _brickLevelSets);

            if (ContextMenuClickedItem != null)
            {

                // Deleting the set that is running needs confirmation and an abort first. If the
                // user answers No, nothing is deleted.
                if (RSyncTray.App.strInprogressSQLBackupsetname == ContextMenuClickedItem.BackupSetname)
                {
                    if (MessageBox.Show("Scheduled job is in progress. Would you like to stop it and delete the job?", "BriveDor Vault", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        RSyncTray.App.progressWindow.CallAbort();
                        DeleteBackupset(_sqlSets, _exchangeSets, _brickLevelSets);
                    }

                }
                else if (RSyncTray.App.strInprogressSQLBackupsetname != ContextMenuClickedItem.BackupSetname)
                {
                    // Any other set is deleted without a prompt.
                    DeleteBackupset(_sqlSets, _exchangeSets, _brickLevelSets);
                }
            }
        }
        #endregion Delete_Button_Click_Handler

        private void DeleteBackupset(List<string> _sqlSets, List<string> _exchangeSets, List<string> _brickLevelSets)
        {


            // The entry is matched on its name, as the brick-level window deletes it too.
            string strToremove_bkData = _sqlSets.Find(x => x.Split('|')[0] == ContextMenuClickedItem.BackupSetname);

            // When no entry matches, Find returns null and _sqlSets is left unchanged.
            if (_sqlSets.Contains(strToremove_bkData))
                _sqlSets.Remove(strToremove_bkData);

            // The row and its status record are removed only when the set is listed. IB\ entries
            // have no row, so they skip this step.
            var _exist = SQlbkpList.Where(aa => aa.BackupSetname == ContextMenuClickedItem.BackupSetname).ToList();
            if (_exist.Count != 0)
            {
                SQlbkpList.Remove(_exist[0]);
                RSyncTray.XMLINFO.DeleteFromAdvBackupStatusXML("SQL", ContextMenuClickedItem.BackupSetname);

                RSyncTray.LogWriter.MakeLogEntry("[Delete - AdvBackupStatus][ " + DateTime.Now.ToString() + " ] [Delete_Click] [ " + ContextMenuClickedItem.BackupSetname + " ]");
            }
            // These are the set's definition and schedule files in the ADBKP\SQL folder. The IB
            // copies made by BackupNow are in the IB subfolder and are not touched here.
            string strBSetPath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\SQL\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
            string strschdulepth = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\SQL\\" + ContextMenuClickedItem.BackupSetname + "_Schedule.xml";
            if (File.Exists(strBSetPath))
            {
                File.Delete(strBSetPath);
            }
            if (File.Exists(strschdulepth))
            {
                File.Delete(strschdulepth);
            }
            // The lists are written back as read, minus the removed entry.
            RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(_sqlSets, _exchangeSets, _brickLevelSets);
            // This removes any remaining rows with the same name after the single removal above.
            if (SQlbkpList.Exists(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname))
            {
                SQlbkpList.RemoveAll(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname);
            }


            SQLBackupSetListView.ItemsSource = null;
            SQLBackupSetListView.ItemsSource = SQlbkpList;

            // The empty check uses the configuration list, not the visible list.
            if (_sqlSets.Count == 0)
            {
                SQLBackupSetListView.Visibility = Visibility.Collapsed;
                AddBkpSetTB.Visibility = Visibility.Visible;
                AddBkpSetTB_Dummy.Visibility = Visibility.Visible;
            }
            // The service is told to reload the changed configuration.
            RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
        }

        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row under the pointer is recorded for the context-menu handlers. Handled stops
            // the preview event from routing further.
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as SQLBackupSetListData;

            e.Handled = true;
        }
        private void HeadRestore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The restore window opens only when no general restore window is flagged open. Unlike
            // LaunchSQLLoginWindow, no backup set is updated after it closes.
            if (!RSyncTray.App.isSQLRestoreOpen)
            {
                RSyncTray.App.isSQLRestoreOpen = true;
                var objview = new SQLLoginView(false, true, false, "", "");
                objview.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (RSyncTray.App.progressWindow != null)
                {
                    objview.Owner = RSyncTray.App.progressWindow;
                    objview.ShowInTaskbar = false;
                }
                objview.ShowDialog();
            }
        }

        private void SchTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the schedule text opens the set for editing in backup mode, using the first
            // word of its schedule time.
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as SQLBackupSetListData;
            string _schTime = string.Empty;

            if (!string.IsNullOrEmpty(ContextMenuClickedItem.BkpScheduleTime))
            {
                _schTime = ContextMenuClickedItem.BkpScheduleTime.Split(null)[0];
            }
            LaunchSQLLoginWindow(true, false, true, ContextMenuClickedItem.BackupSetname, _schTime);
        }

        //Adding New Backup set
        private void AddBkpSetTB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
                // This does the same as AddToBackupset_Click, from the prompt shown when the list
                // is empty.
                LaunchSQLLoginWindow(true, false, false, "", "");
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
        private void listViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            SQLBackupSetListData _sld = null;
            // A double-click opens the row for editing in backup mode, but only when the row has a
            // name.
            _sld = (e.OriginalSource as FrameworkElement).DataContext as SQLBackupSetListData;
            string _schTime = string.Empty;

            if (!string.IsNullOrEmpty(_sld.BkpScheduleTime))
            {
                _schTime = _sld.BkpScheduleTime.Split(null)[0];
            }
            if (!string.IsNullOrEmpty(_sld.BackupSetname))
            {
                LaunchSQLLoginWindow(true, false, true, _sld.BackupSetname, _schTime);
            }

        }

        /// <summary>
        /// Starts an interactive backup of the given backup set by writing a one-time schedule for it.
        /// </summary>
        public void BackupNow(string BackupSetName, string SchTime)
        {
            // An empty name returns before any file or dictionary is changed.
            if (string.IsNullOrEmpty(BackupSetName))
                return;

            // The pending entry is keyed by the plain set name and is what
            // RefreshSQLBackupsetStatusView reads. An existing key keeps its earlier time.
            if (!RSyncTray.App.SQLScheduleInfo.ContainsKey(BackupSetName))
            {
                RSyncTray.App.SQLScheduleInfo.Add(BackupSetName, SchTime);
            }

            string strSQLFolder = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\SQL";
            // Interactive runs use their own IB subfolder, so the set's regular schedule file is
            // left as it is.
            string strIBFolder = strSQLFolder + "\\IB\\";
            if (!Directory.Exists(strSQLFolder))
                Directory.CreateDirectory(strSQLFolder);
            if (!Directory.Exists(strIBFolder))
                Directory.CreateDirectory(strIBFolder);

            string strIBSchedulePath = strIBFolder + BackupSetName + "_Schedule.xml";
            string strIBBackupsetPath = strIBFolder + BackupSetName + "_Backupset.xml";
            string strBackupsetPath = strSQLFolder + "\\" + BackupSetName + "_Backupset.xml";
            // Earlier IB files are deleted first. The current definition is then copied in with
            // overwrite, and when the set has no definition file, only the schedule file is
            // written.
            if (File.Exists(strIBSchedulePath))
                File.Delete(strIBSchedulePath);
            if (File.Exists(strIBBackupsetPath))
                File.Delete(strIBBackupsetPath);
            if (File.Exists(strBackupsetPath))
                File.Copy(strBackupsetPath, strIBBackupsetPath, true);

            // Seven "0" flags are passed to the schedule writer.
            List<string> _scheduleFlags = Enumerable.Repeat("0", 7).ToList();
            DateTime _now = DateTime.Now;
            // Month, day, hour, minute and second are zero-padded to two digits and joined by
            // colons; for example 9 hours 5 minutes 7 seconds gives "09:05:07" at the end.
            string strStartTime = string.Format("{0}:{1:D2}:{2:D2}:{3:D2}:{4:D2}:{5:D2}", _now.Year, _now.Month, _now.Day, _now.Hour, _now.Minute, _now.Second);

            // Writes the one-time schedule into the IB folder with the start time just built.
            RSyncTray.XMLINFO.XMLWrite(strIBSchedulePath, _scheduleFlags, strStartTime, "-1:-1:-1");
            // The "_INBKP" suffix makes UpdateBackupset record an "IB\name|time" entry without
            // adding a visible row.
            UpdateBackupset(BackupSetName + "_INBKP", strStartTime);
            // The service is notified after both the schedule file and the configuration are
            // written.
            RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
        }

        /// <summary>
        /// This does the same work as BackupNow for the right-clicked row, stores that row's
        /// schedule time as the pending value, and also makes sure the pipe server and the service
        /// are running.
        /// </summary>
        private void menuItem_BackupNow_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname))
                return;

            string strBkpName = ContextMenuClickedItem.BackupSetname;
            if (!RSyncTray.App.SQLScheduleInfo.ContainsKey(strBkpName))
            {
                RSyncTray.App.SQLScheduleInfo.Add(strBkpName, ContextMenuClickedItem.BkpScheduleTime);
            }

            string strSQLFolder = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\SQL";
            string strIBFolder = strSQLFolder + "\\IB\\";
            if (!Directory.Exists(strSQLFolder))
                Directory.CreateDirectory(strSQLFolder);
            if (!Directory.Exists(strIBFolder))
                Directory.CreateDirectory(strIBFolder);

            string strIBSchedulePath = strIBFolder + strBkpName + "_Schedule.xml";
            string strIBBackupsetPath = strIBFolder + strBkpName + "_Backupset.xml";
            string strBackupsetPath = strSQLFolder + "\\" + strBkpName + "_Backupset.xml";
            if (File.Exists(strIBSchedulePath))
                File.Delete(strIBSchedulePath);
            if (File.Exists(strIBBackupsetPath))
                File.Delete(strIBBackupsetPath);
            if (File.Exists(strBackupsetPath))
                File.Copy(strBackupsetPath, strIBBackupsetPath, true);

            List<string> _scheduleFlags = Enumerable.Repeat("0", 7).ToList();
            DateTime _now = DateTime.Now;
            string strStartTime = string.Format("{0}:{1:D2}:{2:D2}:{3:D2}:{4:D2}:{5:D2}", _now.Year, _now.Month, _now.Day, _now.Hour, _now.Minute, _now.Second);

            // A pipe server is started only when no pipe handle exists yet.
            if (NamedPipeServer.hPipe == IntPtr.Zero)
            {
                NamedPipeServer _pipeServer = new NamedPipeServer();
                _pipeServer.PipeName = "\\\\.\\pipe\\TwoTierBackupPipe";
                _pipeServer.Start();
            }
            // The service is started if it is not running, before the schedule is written and the
            // start event is sent.
            if (!RSyncTray.App.IsServiceRunning())
            {
                RSyncTray.App.StartAllaRiaservice();
                RSyncTray.LogWriter.MakeLogEntry("[Vault Service - Status - BackupNow][ " + DateTime.Now.ToString() + " ] [service Started - SQL BackupNow] ");
            }

            RSyncTray.XMLINFO.XMLWrite(strIBSchedulePath, _scheduleFlags, strStartTime, "-1:-1:-1");
            UpdateBackupset(strBkpName + "_INBKP", strStartTime);
            RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is filled when the window loads.
            RefreshSQLBackupsetStatusView(true);
        }
        #endregion

        #region RollerOver
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {

            // Swaps in the hover image, and the MouseLeave handler puts back the normal one.
            Close.Source = new BitmapImage(new Uri("/Resources/close-icon_Mover.png", UriKind.Relative));



        }
        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {

            Close.Source = new BitmapImage(new Uri("/Resources/BriveDorVault_status_close.png", UriKind.Relative));
        }

        private void Minimize_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps in the hover image, and Minimize_MouseLeave restores the normal icon.
            Minimize.Source = new BitmapImage(new Uri("/Resources/minimize-Mover.png", UriKind.Relative));
        }
        private void Minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            Minimize.Source = new BitmapImage(new Uri("/Resources/minimize-icon.png", UriKind.Relative));
        }
        #endregion


    }
}
