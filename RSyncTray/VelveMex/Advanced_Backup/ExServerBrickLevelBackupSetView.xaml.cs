/*
 * Shows and edits the brick-level Exchange backup sets kept in a shared XML list, in a window that
 * also opens the schedule, restore and log dialogs. Window_Loaded fills BrickLevelbkpList from the
 * XML and from the last-run status. Window_Activated runs Exchange detection once, stores the
 * server table in m_Exchdata and sets ExchangeServerCheckBL, which gates adding and editing. Each
 * schedule dialog hands its result back through App.BLBksetname, App.BLSchTime and
 * App.bBLBackupNow; UpdateBackupset then writes the XML and the list, and BackupNow writes an
 * interactive schedule under an "IB\" name. ContextMenuClickedItem carries the row picked by the
 * mouse handlers to the context-menu handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Xml.Linq;

using RSyncTray;
using CalmeFen;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Interaction logic for ExServerBrickLevelBackupSetView.xaml
    /// </summary>
    public partial class ExServerBrickLevelBackupSetView : Window
    {
        #region DLL Imports

        /// <summary>
        /// Win32 INI reader used by IniRead; it copies the value into the supplied StringBuilder,
        /// up to the given size.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Win32 INI writer used by IniWrite; it creates the section and key if they are not there
        /// yet.
        /// </summary>
        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        #endregion

        #region Variables

        /// <summary>
        /// Set to true only by Window_Activated, when detection finds a version other than "0" and
        /// a non-empty server name. While it is false, the add-set prompt, the schedule text and
        /// double-click edits do nothing.
        /// </summary>
        private bool ExchangeServerCheckBL = false;
        /// <summary>
        /// Server table returned by LoadExchBrickServer on first activation. It is passed to every
        /// schedule dialog and to the per-row restore windows, and it is null until then.
        /// </summary>
        Hashtable m_Exchdata = null;
        /// <summary>
        /// Blocks a second row-icon or header restore while one is being prepared or shown. It is
        /// reset after the restore window closes or after detection fails.
        /// </summary>
        bool isRestoreClicked = false;
        /// <summary>
        /// Checked before a schedule dialog opens and set back to false after one closes.
        /// </summary>
        bool bESBkpView = false;
        /// <summary>
        /// Row last hit by one of the mouse handlers. The context-menu handlers act on it, and
        /// nothing clears it after its row is deleted.
        /// </summary>
        BrickLevelExchangeBackupSetListData ContextMenuClickedItem;

        #endregion

        #region Methods

        /// <summary>
        /// Writes the value in lower case, so a mixed-case value is stored lowercased. In this
        /// class it only blanks ExchVersion before detection.
        /// </summary>
        public void IniWrite(string section, string key, string value, string sFilePath)
        {
            WritePrivateProfileString(section, key, value.ToLower(), sFilePath);
        }

        /// <summary>
        /// Reads at most 255 characters. A missing key or file returns the empty default, which the
        /// detection checks treat as Exchange not found.
        /// </summary>
        public string IniRead(string section, string key, string sFilePath)
        {
            StringBuilder retVal = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", retVal, 255, sFilePath);
            return retVal.ToString();
        }
        /// <summary>
        /// Returns the folder text stored in IBLocalAppPath.txt, to which callers append
        /// "\IBCOMMON\..." paths. Some callers trim a trailing backslash first and some do not.
        /// </summary>
        public String GetLocalPath()
        {
            String LocalAppPath = String.Empty;
            // The file is looked up beside the program and read as UTF-16. A missing
            // or unreadable file yields an empty string.
            string localAppPathFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\IBLocalAppPath.txt";
            try
            {
                if (System.IO.File.Exists(localAppPathFile))
                {
                    LocalAppPath = System.IO.File.ReadAllText(localAppPathFile, System.Text.Encoding.Unicode);
                }
            }
            catch { LocalAppPath = String.Empty; }
            return LocalAppPath;
        }

        #endregion

        /// <summary>
        /// Backing list for ExchangeServerListView. A List raises no change events, so after each
        /// edit the code resets ItemsSource to make the view rebind. RefreshBLBackupView also
        /// reaches this list through App.blBackupSetView.
        /// </summary>
        public List<BrickLevelExchangeBackupSetListData> BrickLevelbkpList = new List<BrickLevelExchangeBackupSetListData>();
        public string ExchangeDataTextFile = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername();
        public ExServerBrickLevelBackupSetView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets Window_Activated run detection only on the first activation, not each time the
        /// window regains focus.
        /// </summary>
        bool firstLaunch = true;

        /// <summary>
        /// Appends one row per brick-level XML line to BrickLevelbkpList and then either binds the
        /// list or shows the add-set prompt. Rows are added to whatever the list already holds. The
        /// "0" marker, empty names and interactive names (those containing "IB\") get no row.
        /// </summary>
        public void RefreshBLBackupView()
        {
            List<string> sqlSets, exchangeSets, brickLevelSets;
            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out sqlSets, out exchangeSets, out brickLevelSets);
            if (brickLevelSets.Count() > 0)
            {
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                // Fills the map with last-run status for brick-level sets, keyed by the name as
                // stored in the XML.
                RSyncTray.XMLINFO.ReadLastSuccessDate("BL", ref keyValuePairs);
                foreach (string bksetEntry in brickLevelSets)
                {
                    string[] bksetName = bksetEntry.Split('|');
                    BrickLevelExchangeBackupSetListData sld = new BrickLevelExchangeBackupSetListData();
                    // A first field of "0" is the empty-list marker that UpdateBackupset also
                    // strips, so it is never shown as a set.
                    if (bksetName[0] != "0" && !string.IsNullOrEmpty(bksetName[0]))
                    {
                        sld.BackupSetname = bksetName[0];
                        if (!sld.BackupSetname.Contains("IB\\"))
                        {
                            string LastSuccessInfo = string.Empty;
                            // Rows start 30 high. A non-empty status text raises the height to 50
                            // to fit a second line. Example: "1|done" gives the success icon,
                            // height 50 and visible text, while "0| " gives the failure icon and
                            // stays at 30.
                            sld.ListHeight = 30;
                            if (keyValuePairs.TryGetValue(bksetName[0], out LastSuccessInfo))
                            {
                                // The status value must contain a '|', or SplitString[1] throws.
                                // Here that exception is not caught. A first field other than "1"
                                // or "0" leaves the icon unset.
                                string[] SplitString = LastSuccessInfo.Split('|');
                                if (SplitString[0].Trim() == "1")
                                {
                                    sld.BkpSetIcon = "/Resources/ideVault_ico_right.png";
                                }
                                else if (SplitString[0].Trim() == "0")
                                {
                                    sld.BkpSetIcon = "/Resources/ideVault_ico_wrong.png";
                                }

                                if (!string.IsNullOrEmpty(SplitString[1].Trim()))
                                {
                                    sld.BkpScheduleTimeWithState = SplitString[1].Trim();
                                    sld.ListHeight = 50;
                                    sld.SuccessInfoVisibility = Visibility.Visible;
                                }
                            }
                            // Each XML entry is "<name>|<schedule time>|<creation time>". Index 1
                            // must exist for every listed entry.
                            sld.BkpScheduleTime = bksetName[1];
                            BrickLevelbkpList.Add(sld);
                        }
                    }

                    // This runs for every entry, including skipped ones, whose sld.BackupSetname
                    // is still null. They are looked up as an empty name, which matches nothing.
                    string date = string.Empty;
                    RSyncTray.App.BLScheduleInfo.TryGetValue(sld.BackupSetname ?? string.Empty, out date);
                    // App.BLScheduleInfo holds the sets started by BackupNow. A match rewrites the
                    // row in the window held by App.blBackupSetView as "Interactive backup in
                    // progress", at height 30, in green, with the schedule icon collapsed and the
                    // status text cleared.
                    if(!string.IsNullOrEmpty(date) && RSyncTray.App.blBackupSetView!=null)
                        RSyncTray.App.blBackupSetView.BrickLevelbkpList.Where(aa => aa.BackupSetname == sld.BackupSetname).ToList().ForEach(ss => 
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
            // With no rows, the list is hidden and both add-set prompts are shown in its place.
            if (BrickLevelbkpList.Count > 0)
            {
                ExchangeServerListView.ItemsSource = BrickLevelbkpList;
                ExchangeServerListView.Items.Refresh();
            }
            else
            {
                ExchangeServerListView.Visibility = Visibility.Hidden;
                AddBkpSetTB.Visibility = Visibility.Visible;
                AddBkpSetTB_Dummy.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears App.blBackupSetView before closing, so in-progress updates in RefreshBLBackupView
        /// no longer look up this window's rows.
        /// </summary>
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RSyncTray.App.blBackupSetView = null;
            base.Close();
        }

        /// <summary>
        /// Applies a schedule result to both the list and the XML. If the name or time is empty,
        /// nothing changes. A name already in BrickLevelbkpList gets its time replaced and its XML
        /// line rewritten with its creation time kept. Any other name gets a new XML line stamped
        /// now, plus a row unless it is interactive. Exceptions are logged, not rethrown.
        /// </summary>
        public void UpdateBackupset(string strBkpName, string strSchTime)
        {
            try
            {
                if (!string.IsNullOrEmpty(strBkpName) && !string.IsNullOrEmpty(strSchTime))
                {
                    bool isFound = false;
                    bool isIBBkp = false;
                    foreach (BrickLevelExchangeBackupSetListData existingSet in BrickLevelbkpList)
                    {
                        if (existingSet.BackupSetname == strBkpName)
                        {
                            existingSet.BkpScheduleTime = strSchTime;
                            isFound = true;
                            List<string> sqlSets;
                            List<string> exchangeSets;
                            List<string> brickLevelSets;
                            bool isAlreadyPresent = false;
                            string toBeDeleted = string.Empty;
                            // The XML is read again here, so the SQL and Exchange lists and the
                            // other brick-level lines are written back unchanged.
                            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out sqlSets, out exchangeSets, out brickLevelSets);
                            foreach (string bksetName in brickLevelSets)
                            {
                                // If several lines share the name, the last match is the one
                                // replaced and any earlier ones remain.
                                if (bksetName.Split('|')[0] == strBkpName)
                                {
                                    toBeDeleted = bksetName;
                                    isAlreadyPresent = true;
                                }
                            }
                            if (isAlreadyPresent)
                            {
                                brickLevelSets.Remove(toBeDeleted);
                            }
                            // A lone "0" marker is dropped before the real line is added, so the
                            // marker never sits beside real entries.
                            if (brickLevelSets.Count != 0)
                                if (brickLevelSets[0] == "0")
                                    brickLevelSets.Clear();
                            // The stored creation time is kept (empty if the old line had none).
                            string bkps = strBkpName + "|" + strSchTime + "|" + (toBeDeleted + "||").Split('|')[2];
                            brickLevelSets.Add(bkps);
                            // Empty SQL or Exchange lists are padded with "0" before writing,
                            // mirroring the empty marker read back above.
                            if (sqlSets.Count <= 0)
                                sqlSets.Add("0");
                            if (exchangeSets.Count <= 0)
                                exchangeSets.Add("0");

                            RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(sqlSets, exchangeSets, brickLevelSets);
                            // Signals the service only after the XML has been written, so it sees
                            // the new time.
                            RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
                            ExchangeServerListView.Visibility = Visibility.Visible;
                            AddBkpSetTB.Visibility = Visibility.Hidden;
                            AddBkpSetTB_Dummy.Visibility = Visibility.Hidden;
                            // Only the first row with this name is updated.
                            break;
                        }
                    }
                    if (!isFound)
                    {
                        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                        RSyncTray.XMLINFO.ReadLastSuccessDate("BL", ref keyValuePairs);
                        BrickLevelExchangeBackupSetListData newSet = new BrickLevelExchangeBackupSetListData();
                        newSet.BackupSetname = strBkpName;
                        // Names containing "_INBKP" come from BackupNow. Example: "Mail_INBKP" is
                        // stored as the XML name "IB\Mail", its status is read under "IB\Mail",
                        // and no row is added for it.
                        if (strBkpName.Contains("_INBKP"))
                        {
                            isIBBkp = true;
                            strBkpName = "IB\\" + newSet.BackupSetname.Replace("_INBKP", string.Empty);
                        }
                        string LastSuccessInfo = string.Empty;
                        newSet.ListHeight = 30;
                        // strBkpName already holds the XML key at this point, so interactive sets
                        // read the status of their "IB\" entry.
                        if (keyValuePairs.TryGetValue(strBkpName, out LastSuccessInfo))
                        {
                            string[] SplitString = LastSuccessInfo.Split('|');
                            if (SplitString[0].Trim() == "1")
                            {
                                newSet.BkpSetIcon = "/Resources/ideVault_ico_right.png";
                            }
                            else if (SplitString[0].Trim() == "0")
                            {
                                newSet.BkpSetIcon = "/Resources/ideVault_ico_wrong.png";
                            }
                            if (!string.IsNullOrEmpty(SplitString[1].Trim()))
                            {
                                newSet.BkpScheduleTimeWithState = SplitString[1].Trim();
                                newSet.ListHeight = 50;
                                newSet.SuccessInfoVisibility = Visibility.Visible;
                            }
                        }
                        newSet.BkpScheduleTime = strSchTime;
                        if (!isIBBkp)
                        {
                            BrickLevelbkpList.Add(newSet);
                        }
                        List<string> sqlSets;
                        List<string> exchangeSets;
                        List<string> brickLevelSets;
                        RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out sqlSets, out exchangeSets, out brickLevelSets);
                        if (brickLevelSets.Count != 0)
                            if (brickLevelSets[0] == "0")
                                brickLevelSets.Clear();
                        // The stamp uses the format yyyyMMddHHmmss, so 14:05:09 ends in "140509".
                        // Later edits in the found branch keep this stamp as the third field.
                        string bksets = strBkpName + "|" + strSchTime + "|" + DateTime.Now.ToString("yyyyMMddHHmmss");
                        // An earlier line of the same name, such as the "IB\" line of an earlier
                        // Backup Now, is replaced.
                        brickLevelSets.RemoveAll(x => x.Split('|')[0] == strBkpName);
                        brickLevelSets.Add(bksets);
                        if (sqlSets.Count <= 0)
                            sqlSets.Add("0");
                        if (exchangeSets.Count <= 0)
                            exchangeSets.Add("0");

                        RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(sqlSets, exchangeSets, brickLevelSets);
                        ExchangeServerListView.Visibility = Visibility.Visible;
                        AddBkpSetTB.Visibility = Visibility.Hidden;
                        AddBkpSetTB_Dummy.Visibility = Visibility.Hidden;
                    }
                    // Setting ItemsSource to null and back forces the ListView to rebuild from the
                    // list, which sends no notifications of its own.
                    ExchangeServerListView.ItemsSource = null;
                    ExchangeServerListView.ItemsSource = BrickLevelbkpList;
                }
            }
            catch (Exception ex)
            {
                RSyncTray.LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception in Brick - Updatebackupset] " + ex.ToString());
            }
        }

        /// <summary>
        /// Adds a set through the schedule dialog in add mode, with the flag false and no name or
        /// date. It then refreshes the progress window's schedule text and ignores any failure
        /// there. Unlike AddBkpSetTB_MouseLeftButtonDown, it does not check ExchangeServerCheckBL.
        /// </summary>
        private void AddToBackupset_Click(object sender, RoutedEventArgs e)
        {
            if (!bESBkpView)
            {
                // After the dialog closes, the chosen name, time and run flag are read back from
                // App.BLBksetname, App.BLSchTime and App.bBLBackupNow, then cleared so a later
                // dialog does not reuse them.
                ExServerBrickLevelScheduleView sWindow = new ExServerBrickLevelScheduleView(m_Exchdata, false, "", "");
                sWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // When a progress window exists, it owns the dialog and the dialog is kept off the
                // taskbar, so the dialog stays in front of that window.
                if (RSyncTray.App.progressWindow != null)
                {
                    sWindow.Owner = RSyncTray.App.progressWindow;
                    sWindow.ShowInTaskbar = false;
                }
                sWindow.ShowDialog();
                // Runs after ShowDialog returns, so the App fields hold whatever the dialog left
                // in them.
                UpdateBackupset(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);

                try
                {
                    if (RSyncTray.App.progressWindow != null)
                    {
                        RSyncTray.App.progressWindow.RefreshScheduleText();
                    }
                }
                catch (Exception ex)
                { }

                // The interactive run uses the same name and time and starts only after the set
                // itself has been saved.
                if (RSyncTray.App.bBLBackupNow)
                {
                    BackupNow(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                }
                RSyncTray.App.BLBksetname = string.Empty;
                RSyncTray.App.BLSchTime = string.Empty;
                RSyncTray.App.bBLBackupNow = false;
                bESBkpView = false;
            }
        }

        /// <summary>
        /// Same flow as AddToBackupset_Click, started from the add-set prompt shown when the list
        /// is empty. It runs only after detection has succeeded and does not refresh the progress
        /// window.
        /// </summary>
        private void AddBkpSetTB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ExchangeServerCheckBL && !bESBkpView)
            {
                ExServerBrickLevelScheduleView sWindow = new ExServerBrickLevelScheduleView(m_Exchdata, false, "", "");
                sWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (RSyncTray.App.progressWindow != null)
                {
                    sWindow.Owner = RSyncTray.App.progressWindow;
                    sWindow.ShowInTaskbar = false;
                }
                sWindow.ShowDialog();
                UpdateBackupset(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                if (RSyncTray.App.bBLBackupNow)
                {
                    BackupNow(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                }
                RSyncTray.App.BLBksetname = string.Empty;
                RSyncTray.App.BLSchTime = string.Empty;
                RSyncTray.App.bBLBackupNow = false;
                bESBkpView = false;
            }
        }

        private void ExchangeServerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer down; that case is ignored.
                this.DragMove();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Restore for one row. The row comes from the DataContext of the element under the mouse,
        /// not from the ListView selection. Exchange is detected again before the restore window
        /// opens.
        /// </summary>
        private void BackupsetRestore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as BrickLevelExchangeBackupSetListData;
            if (!string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname) && !isRestoreClicked)
            {
                isRestoreClicked = true;

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // ExchBrickData.txt is deleted and ExchVersion is blanked before detection, so the
                // check below sees only what LoadExchBrickServer writes now. If it writes nothing,
                // ExchVersion stays empty and no window opens.
                string brickDataFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                String iniFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";

                try
                {
                    if (System.IO.File.Exists(brickDataFile))
                    {
                        System.IO.File.Delete(brickDataFile);
                    }
                    IniWrite("BriveDor", "ExchVersion", string.Empty, iniFile);
                }
                catch { }

                AdvBackupInterfaces ds = new AdvBackupInterfaces();
                // The returned table is not kept here; the restore window gets m_Exchdata from the
                // first activation.
                ds.LoadExchBrickServer();

                String exchVersion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                String sExchServerName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                // Detection passes only when ExchVersion is non-empty and not "0" and
                // ExchServerName is non-empty. Otherwise nothing is shown.
                if (exchVersion != "0" && !String.IsNullOrEmpty(exchVersion) && !String.IsNullOrEmpty(sExchServerName))
                {
                    ExServerBrickLevelRestore restoreWindow = new ExServerBrickLevelRestore(m_Exchdata, true, ContextMenuClickedItem.BackupSetname);
                    restoreWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (RSyncTray.App.progressWindow != null)
                    {
                        restoreWindow.Owner = RSyncTray.App.progressWindow;
                        restoreWindow.ShowInTaskbar = false;
                    }
                    restoreWindow.ShowDialog();
                }
                // Reset after the modal restore window closes or after detection fails, so a later
                // click can start a new restore.
                isRestoreClicked = false;
            }
        }

        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Keeps a single log window through App.logViewWindow. A click while one is open does
        /// nothing, and the field is cleared once the modal window closes.
        /// </summary>
        private void ViewLogs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (RSyncTray.App.logViewWindow == null)
            {
                RSyncTray.App.logViewWindow = new RSyncTray.LogView(1);
                RSyncTray.App.logViewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                RSyncTray.App.logViewWindow.ShowInTaskbar = false;
                if (RSyncTray.App.progressWindow != null)
                {
                    RSyncTray.App.logViewWindow.Owner = RSyncTray.App.progressWindow;
                    RSyncTray.App.logViewWindow.ShowInTaskbar = false;
                }
                RSyncTray.App.logViewWindow.ShowDialog();
                RSyncTray.App.logViewWindow = null;
            }
        }

        /// <summary>
        /// Closes the window without clearing App.blBackupSetView, unlike Close_MouseDown.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Header restore with the same detection and guard as the row restore. The restore window
        /// gets the freshly loaded server table, the flag false and no set name.
        /// </summary>
        private void HeadRestore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isRestoreClicked)
            {
                isRestoreClicked = true;

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                string brickDataFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                String iniFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";

                try
                {
                    if (System.IO.File.Exists(brickDataFile))
                    {
                        System.IO.File.Delete(brickDataFile);
                    }
                    IniWrite("BriveDor", "ExchVersion", string.Empty, iniFile);
                }
                catch { }

                AdvBackupInterfaces ds = new AdvBackupInterfaces();
                System.Collections.Hashtable mailboxserverslist = ds.LoadExchBrickServer();

                String exchVersion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                String sExchServerName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                if (exchVersion != "0" && !String.IsNullOrEmpty(exchVersion) && !String.IsNullOrEmpty(sExchServerName))
                {
                    ExServerBrickLevelRestore restoreWindow = new ExServerBrickLevelRestore(mailboxserverslist, false, "");
                    restoreWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (RSyncTray.App.progressWindow != null)
                    {
                        restoreWindow.Owner = RSyncTray.App.progressWindow;
                        restoreWindow.ShowInTaskbar = false;
                    }
                    restoreWindow.ShowDialog();
                }
                isRestoreClicked = false;
            }
        }

        /// <summary>
        /// Deletes the context-menu row's set. It removes the XML line and status entry, deletes
        /// the set's _Backupset.xml and _Schedule.xml files in ADBKP\BL, rewrites the XML, removes
        /// the row and signals the service.
        /// </summary>
        private void menuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            List<string> sqlSets;
            List<string> exchangeSets;
            List<string> brickLevelSets;
            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out sqlSets, out exchangeSets, out brickLevelSets);
            if (ContextMenuClickedItem != null)
            {
                // The XML entry "name|schedule|creationTime" is matched on its name.
                string bksetToRemove = brickLevelSets.Find(x => x.Split('|')[0] == ContextMenuClickedItem.BackupSetname);
                // Find returns null when no line matches, and Contains(null) is false. In that
                // case the XML line and status entry are left alone, while the file deletes, the
                // row removal and the XML rewrite still run.
                if (brickLevelSets.Contains(bksetToRemove))
                {
                    brickLevelSets.Remove(bksetToRemove);
                    RSyncTray.XMLINFO.DeleteFromAdvBackupStatusXML("BL", ContextMenuClickedItem.BackupSetname);
                }

                string backupsetFile = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
                string scheduleFile = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + ContextMenuClickedItem.BackupSetname + "_Schedule.xml";
                if (System.IO.File.Exists(backupsetFile))
                {
                    System.IO.File.Delete(backupsetFile);
                }
                if (System.IO.File.Exists(scheduleFile))
                {
                    System.IO.File.Delete(scheduleFile);
                }   

                // Written even when nothing was removed. Empty SQL or Exchange lists are written
                // as they were read, without the "0" padding that UpdateBackupset adds.
                RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(sqlSets, exchangeSets, brickLevelSets);
                if (BrickLevelbkpList.Exists(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname))
                {
                    BrickLevelbkpList.RemoveAll(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname);
                }
                ExchangeServerListView.ItemsSource = null;
                ExchangeServerListView.ItemsSource = BrickLevelbkpList;
                // This counts XML lines, so interactive "IB\" lines alone also keep the list
                // visible.
                if (brickLevelSets.Count == 0)
                {
                    ExchangeServerListView.Visibility = Visibility.Hidden;
                    AddBkpSetTB.Visibility = Visibility.Visible;
                    AddBkpSetTB_Dummy.Visibility = Visibility.Visible;
                }
                RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
            }
        }

        /// <summary>
        /// Edits the clicked row's schedule. The first space-separated word of BkpScheduleTime is
        /// passed to the dialog in edit mode as its date, so "A B" gives "A". An empty time passes
        /// an empty date.
        /// </summary>
        private void SchTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ExchangeServerCheckBL)
            {
                ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as BrickLevelExchangeBackupSetListData;
                string date = string.Empty;
                if (!string.IsNullOrEmpty(ContextMenuClickedItem.BkpScheduleTime))
                {
                    date = ContextMenuClickedItem.BkpScheduleTime.Split().ElementAt(0);
                }
                if (!bESBkpView)
                {
                    ExServerBrickLevelScheduleView sWindow = new ExServerBrickLevelScheduleView(m_Exchdata, true, ContextMenuClickedItem.BackupSetname, date);
                    sWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (RSyncTray.App.progressWindow != null)
                    {
                        sWindow.Owner = RSyncTray.App.progressWindow;
                        sWindow.ShowInTaskbar = false;
                    }
                    sWindow.ShowDialog();
                    UpdateBackupset(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                    if (RSyncTray.App.bBLBackupNow)
                    {
                        BackupNow(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                    }
                    RSyncTray.App.BLBksetname = string.Empty;
                    RSyncTray.App.BLSchTime = string.Empty;
                    RSyncTray.App.bBLBackupNow = false;
                    bESBkpView = false;
                }
            }
        }

        /// <summary>
        /// Records the row under a right-click for the context menu and marks the event handled so
        /// it routes no further.
        /// </summary>
        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as BrickLevelExchangeBackupSetListData;
            e.Handled = true;
        }
        /// <summary>
        /// Records the row under a left-click without handling the event, so the event still routes
        /// on to the list.
        /// </summary>
        private void OnListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as BrickLevelExchangeBackupSetListData;
        }

        /// <summary>
        /// Context-menu restore for ContextMenuClickedItem. It uses the same detection and restore
        /// window as the row icon, but without the isRestoreClicked guard.
        /// </summary>
        private void menuItem_Restore_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname))
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                string brickDataFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                String iniFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";

                try
                {
                    if (System.IO.File.Exists(brickDataFile))
                    {
                        System.IO.File.Delete(brickDataFile);
                    }
                    IniWrite("BriveDor", "ExchVersion", string.Empty, iniFile);
                }
                catch { }

                AdvBackupInterfaces ds = new AdvBackupInterfaces();
                ds.LoadExchBrickServer();

                String exchVersion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                String sExchServerName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                if (exchVersion != "0" && !String.IsNullOrEmpty(exchVersion) && !String.IsNullOrEmpty(sExchServerName))
                {
                    ExServerBrickLevelRestore restoreWindow = new ExServerBrickLevelRestore(m_Exchdata, true, ContextMenuClickedItem.BackupSetname);
                    restoreWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (RSyncTray.App.progressWindow != null)
                    {
                        restoreWindow.Owner = RSyncTray.App.progressWindow;
                        restoreWindow.ShowInTaskbar = false;
                    }
                    restoreWindow.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Same edit flow as SchTextBlock_MouseLeftButtonDown, but it also requires a non-empty set
        /// name. It reads the row into a local variable, so ContextMenuClickedItem is left
        /// unchanged.
        /// </summary>
        private void listViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ExchangeServerCheckBL)
            {
                BrickLevelExchangeBackupSetListData BrickLevelListSelectedItem = null;
                BrickLevelListSelectedItem = (e.OriginalSource as FrameworkElement).DataContext as BrickLevelExchangeBackupSetListData;
                string date = string.Empty;
                if (!string.IsNullOrEmpty(BrickLevelListSelectedItem.BkpScheduleTime))
                {
                    date = BrickLevelListSelectedItem.BkpScheduleTime.Split().ElementAt(0);
                }
                if (!string.IsNullOrEmpty(BrickLevelListSelectedItem.BackupSetname) && !bESBkpView)
                {
                    ExServerBrickLevelScheduleView sWindow = new ExServerBrickLevelScheduleView(m_Exchdata, true, BrickLevelListSelectedItem.BackupSetname, date);
                    sWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (RSyncTray.App.progressWindow != null)
                    {
                        sWindow.Owner = RSyncTray.App.progressWindow;
                        sWindow.ShowInTaskbar = false;
                    }
                    sWindow.ShowDialog();
                    UpdateBackupset(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                    if (RSyncTray.App.bBLBackupNow)
                    {
                        BackupNow(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                    }
                    RSyncTray.App.BLBksetname = string.Empty;
                    RSyncTray.App.BLSchTime = string.Empty;
                    RSyncTray.App.bBLBackupNow = false;
                    bESBkpView = false;
                }
            }
        }

        /// <summary>
        /// Runs Exchange detection once, on the first activation. Input is blocked and Loading is
        /// shown while LoadExchBrickServer runs on this thread. The returned table is kept in
        /// m_Exchdata for the dialogs.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (firstLaunch)
            {
                firstLaunch = false;
                string brickDataFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                String iniFile = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";

                try
                {
                    if (System.IO.File.Exists(brickDataFile))
                    {
                        System.IO.File.Delete(brickDataFile);
                    }
                    IniWrite("BriveDor", "ExchVersion", string.Empty, iniFile);
                }
                catch { }
                
                Mouse.OverrideCursor = Cursors.Wait;
                this.IsHitTestVisible = false;
                Loading.Visibility = Visibility.Visible;
                AdvBackupInterfaces ds = new AdvBackupInterfaces();
                m_Exchdata = ds.LoadExchBrickServer();


                String exchVersion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                String sExchServerName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                // On success, the add button is shown and the status text hidden. Otherwise the
                // status text shows the failure in red and ExchangeServerCheckBL stays false.
                if (exchVersion != "0" && !String.IsNullOrEmpty(exchVersion) && !String.IsNullOrEmpty(sExchServerName))
                {
                    ExchangeServerCheckBL = true;
                    AddToBackupset.Visibility = Visibility.Visible;
                    CheckServer.Visibility = Visibility.Hidden;

                }
                else
                {
                    CheckServer.Foreground = System.Windows.Media.Brushes.Red;
                    CheckServer.Text = "Exchange Server is not installed or access is denied";
                }
                Loading.Visibility = Visibility.Hidden;
                this.IsHitTestVisible = true;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Shows the hover image while the mouse is over Close; Close_MouseLeave puts the normal
        /// image back.
        /// </summary>
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(new Uri("/Resources/close-icon_Mover.png", UriKind.Relative));
        }

        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(new Uri("/Resources/IDriveVault_status_close.png", UriKind.Relative));
        }

        /// <summary>
        /// Shows the hover image while the mouse is over Minimize; Minimize_MouseLeave puts the
        /// normal image back.
        /// </summary>
        private void Minimize_MouseEnter(object sender, MouseEventArgs e)
        {
            Minimize.Source = new BitmapImage(new Uri("/Resources/minimize-Mover.png", UriKind.Relative));
        }

        private void Minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            Minimize.Source = new BitmapImage(new Uri("/Resources/minimize-icon.png", UriKind.Relative));
        }
        /// <summary>
        /// Starts an interactive backup of the context-menu row using its current schedule time.
        /// </summary>
        private void menuItem_BackupNow_Click(object sender, RoutedEventArgs e)
        {
            BackupNow(ContextMenuClickedItem.BackupSetname, ContextMenuClickedItem.BkpScheduleTime);
        }

        /// <summary>
        /// Starts an interactive run of a set. It records the set in App.BLScheduleInfo and copies
        /// the set definition into ADBKP\BL\IB. It then writes a schedule there dated now, saves
        /// the "IB\" XML line through UpdateBackupset and signals the service. An empty name does
        /// nothing.
        /// </summary>
        public void BackupNow(string BackupSetname, string BkpScheduleTime)
        {
            if (!string.IsNullOrEmpty(BackupSetname))
            {
                // The first time recorded for a name is kept, and later calls do not overwrite it.
                // RefreshBLBackupView reads this map to show the in-progress text.
                if (!RSyncTray.App.BLScheduleInfo.ContainsKey(BackupSetname))
                {
                    RSyncTray.App.BLScheduleInfo.Add(BackupSetname, BkpScheduleTime);
                }
               
                if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL"))
                {
                    Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL");
                }
                if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\"))
                {
                    Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\");
                }
                string scheduleFile = string.Empty;
                string backupsetFile = string.Empty;
                string backupsetFileold = string.Empty;
                scheduleFile = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\" + BackupSetname + "_Schedule.xml";
                backupsetFile = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\" + BackupSetname + "_Backupset.xml";
                backupsetFileold = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\" + BackupSetname + "_Backupset.xml";
                
                // Old IB files are deleted before the scheduled definition is copied over. If no
                // definition exists in ADBKP\BL, the IB folder is left without a _Backupset.xml.
                if (System.IO.File.Exists(scheduleFile))
                {
                    File.Delete(scheduleFile);
                }
                if (System.IO.File.Exists(backupsetFile))
                {
                    File.Delete(backupsetFile);
                }
                if (System.IO.File.Exists(backupsetFileold))
                {
                    System.IO.File.Copy(backupsetFileold, backupsetFile, true);
                }
                // Seven "0" items are passed to XMLWrite as the schedule's item list.
                List<string> items = new List<string>();
                items.Add("0");
                items.Add("0");
                items.Add("0");
                items.Add("0");
                items.Add("0");
                items.Add("0");
                items.Add("0");
                string date = string.Empty;             

                // Builds "yyyy:MM:dd:HH:mm:ss" by padding single digits with "0". Example: hour 9,
                // minute 5 and second 7 give "09:05:07". For hour 9, the hour comes from the first
                // character of TotalHours, "9.08..." gives "9", and padding makes it "09".
                string year = DateTime.Now.Year.ToString();
                string month = string.Empty, day = string.Empty, hours = string.Empty, min = string.Empty, sec = string.Empty;
                if (DateTime.Now.Month.ToString().Length == 1)
                {
                    month = "0" + DateTime.Now.Month.ToString();
                }
                else
                {
                    month = DateTime.Now.Month.ToString();
                }
                if (DateTime.Now.Day.ToString().Length == 1)
                {
                    day = "0" + DateTime.Now.Day.ToString();
                }
                else
                {
                    day = DateTime.Now.Day.ToString();
                }

                if (Math.Round((double)DateTime.Now.TimeOfDay.Hours).ToString().Length == 1)
                {
                    string ss = DateTime.Now.TimeOfDay.TotalHours.ToString().Substring(0, 1).TrimEnd('.');
                    hours =  "0"+ ss;
                }
                
               
                else
                {
                    hours = DateTime.Now.TimeOfDay.Hours.ToString().Substring(0, 2).TrimEnd('.');
                }
                if (DateTime.Now.Minute.ToString().Length == 1)
                {
                    min = "0" + DateTime.Now.Minute.ToString();
                }
                else
                {
                    min = DateTime.Now.Minute.ToString();
                }
                if (DateTime.Now.Second.ToString().Length == 1)
                {
                    sec = "0" + DateTime.Now.Second.ToString();
                }
                else
                {
                    sec = DateTime.Now.Second.ToString();
                }
                date = year + ":" + month + ":" + day + ":" + hours + ":" + min + ":" + sec;
                string datestr = string.Empty;
                datestr = "-1:-1:-1";
                // Writes the schedule file with the item list, the current date string and the
                // fixed "-1:-1:-1" string.
                RSyncTray.XMLINFO.XMLWrite(scheduleFile, items, date, datestr);
                // The "_INBKP" suffix makes UpdateBackupset store the line under "IB\" plus the
                // name, with this date as its time, and add no row.
                UpdateBackupset(BackupSetname + "_INBKP", date);
                RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
            }
        }

        /// <summary>
        /// Fills the list when the window loads; Exchange detection waits for Window_Activated.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshBLBackupView();
        }

    }
}
