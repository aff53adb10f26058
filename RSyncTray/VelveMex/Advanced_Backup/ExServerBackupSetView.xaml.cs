/*
 * Runs a WPF window that lists full server and brick level backup sets together and keeps them in
 * step with the three backup-set lists read and written through RSyncTray.XMLINFO. Each list entry
 * is a "name|schedule|creationTime" string, and an empty list is stored as a single "0"
 * placeholder. ExServerbkpList and BrickLevelbkpList hold the row objects for EList and BList, and
 * after a change the list view's ItemsSource is rebuilt from both, sorted newest first. Mouse
 * handlers store the clicked row in ContextMenuClickedItem, and the restore, delete and backup-now
 * handlers then act on it. Schedule dialogs return their result through App fields, which
 * UpdateBackupset or UpdateBLBackupset write before the service is signalled. Server presence is
 * checked once per window by loading server data and reading ExchVersion from the INI file under
 * IBCOMMON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RSyncTray;
using System.Linq;
using CalmeFen;
using System.IO;

namespace VelveMex.Advanced_Backup
{
        /// <summary>
    /// Interaction logic for ExServerBackupSetView.xaml
    /// </summary>
    public partial class ExServerBackupSetView : Window
    {
        /// <summary>
        /// Rows for full server sets. RefreshESBackupView rebuilds it from EList, and
        /// UpdateBackupset and DeleteBackupset change it in place. It is public because
        /// RefreshESBackupView reaches the lists of whichever window App.esBackupSetView holds, to
        /// restyle rows whose backup is running.
        /// </summary>
        public List<ExchangeBackupSetListData> ExServerbkpList = new List<ExchangeBackupSetListData>();
        /// <summary>
        /// Rows for brick level sets. RefreshESBackupView fills it from BList, and
        /// UpdateBLBackupset and DeleteBackupset keep it. Whenever the list view is rebuilt, it is
        /// merged with ExServerbkpList.
        /// </summary>
        public List<ExchangeBackupSetListData> BrickLevelbkpList = new List<ExchangeBackupSetListData>();
        /// <summary>
        /// The row the user last pressed, right-clicked or chose a schedule text on, taken from the
        /// DataContext of the clicked element. The restore, delete and backup-now handlers all read
        /// it, so one of the mouse handlers must set it before they run. It stays null until the
        /// first such click.
        /// </summary>
        private ExchangeBackupSetListData ContextMenuClickedItem;
        /// <summary>
        /// Hashtable returned by LoadExchBrickServer during IsEsBrickLevelConfigured and handed to
        /// the brick level schedule views. It is null until that check has run once.
        /// </summary>
        private Hashtable m_ExchBLdata;
        /// <summary>
        /// Hashtable returned by LoadExchangeServer during IsExchangeServerConfigured. It is handed
        /// to the full server schedule views and to the brick level restore opened from a row. It
        /// is null until that check has run once.
        /// </summary>
        private Hashtable m_Exchdata;
        /// <summary>
        /// Set while a restore path loads server data and shows its dialog, so that a second click
        /// in that time starts no second load. It is cleared once the modal dialog has closed.
        /// </summary>
        private bool isRestoreClicked = false;
        /// <summary>
        /// True while AddToBackupset_Click has its chooser and schedule dialogs open. The add,
        /// schedule-text and double-click paths check it and do nothing while it is set.
        /// </summary>
        bool bESBkpView = false;
        /// <summary>
        /// Cleared by the first IsExchangeServerConfigured call. After that, the full server paths
        /// skip the check and rely on App.exchangeServerpresent as the first check left it.
        /// </summary>
        bool firstLaunch = true;
        /// <summary>
        /// Cleared by the first IsEsBrickLevelConfigured call. After that, the brick level paths
        /// rely on App.ExchangeServerCheckBL as the first check left it.
        /// </summary>
        bool firstBLLaunch = true;

        /// <summary>
        /// Win32 INI reader. It copies the value of key in section of filePath into retVal, at most
        /// size characters including the terminator, and returns the count copied. It falls back to
        /// def when the key, section or file is absent.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section,
         string key, string def, StringBuilder retVal,
        int size, string filePath);

        /// <summary>
        /// Win32 INI writer. It sets key in section of filePath to val and creates the file,
        /// section or key when they are missing.
        /// </summary>
        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);

        /// <summary>
        /// The value is lowered before it is written, so a mixed-case value is stored in lower
        /// case. In this window it is used only to blank ExchVersion before a brick level load, and
        /// an empty string is unaffected by ToLower.
        /// </summary>
        public void IniWrite(string section, string key, string value, string sFilePath)
        {
            WritePrivateProfileString(section, key, value.ToLower(), sFilePath);
        }

        public string IniRead(string section, string key, string sFilePath)
        {
            // The 255-character buffer caps the result: a longer stored value comes back cut to
            // 254 characters. A missing key, section or file gives the empty default, which the
            // callers treat the same as a version of "0".
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(section, key, "", temp,
                                            255, sFilePath);
            return temp.ToString();
        }

        /// <summary>
        /// The base folder is read from IBLocalAppPath.txt beside the program,
        /// decoded as UTF-16 (Encoding.Unicode). A missing file or a read error yields an empty
        /// string, so the paths built from it become relative.
        /// </summary>
        public string GetLocalPath()
        {
            string strLocalPath = string.Empty;
            string LocalAppPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\IBLocalAppPath.txt";
            try
            {
                if (System.IO.File.Exists(LocalAppPath))
                {
                    strLocalPath = System.IO.File.ReadAllText(LocalAppPath, Encoding.Unicode);
                }
            }
            catch
            {
                strLocalPath = string.Empty;
            }
            return strLocalPath;

        }

        /// <summary>
        /// This only builds the XAML tree. The rows are filled later, when Window_Loaded calls
        /// RefreshESBackupView.
        /// </summary>
        public ExServerBackupSetView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds both row lists from the stored lists and rebinds the view. Entries that are
        /// empty or are the "0" placeholder are skipped. Names containing "IB\\" are the entries a
        /// Backup Now records through UpdateBackupset, so they never get a row. Any exception is
        /// logged, and the rows built up to that point are left in place. For example, an exception
        /// comes from an entry without a second field, or a last-result value without "|".
        /// </summary>
        public void RefreshESBackupView()
        {
            try
            {
                List<string> SList = new List<string>();
                List<string> EList = new List<string>();
                List<string> BList = new List<string>();

                // SList comes back only because the call returns all three lists; this method does
                // not use it.
                RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out SList, out EList, out BList);

                //read values from backup set info
                ExServerbkpList.Clear();
                // Both lists are emptied first, so calling the refresh again does not duplicate
                // rows.
                BrickLevelbkpList.Clear();
                if (EList.Count() > 0)
                {
                    // Last-result entries for full server sets, keyed by set name. Each value is
                    // shaped "status|text".
                    Dictionary<string, string> dictlastsuccessdate = new Dictionary<string, string>();
                    RSyncTray.XMLINFO.ReadLastSuccessDate("EX", ref dictlastsuccessdate);
                    foreach (var values in EList)
                    {
                        // The entry layout is "name|schedule|creationTime". When the third field
                        // is missing, BackupSetCreationTime keeps whatever value the new row
                        // object was given at construction.
                        string[] strArray = values.Split('|');
                        ExchangeBackupSetListData Exclist = new ExchangeBackupSetListData();
                        // A lone "0" is the placeholder stored for an empty list, so it gives no
                        // row.
                        if (strArray[0] != "0" && !string.IsNullOrEmpty(strArray[0]))
                        {
                            Exclist.BackupSetname = strArray[0];
                            // A name containing "IB\\" is the entry a Backup Now of an existing
                            // set writes; the set already has its own row under its plain name.
                            if (!Exclist.BackupSetname.Contains("IB\\"))
                            {
                                string LastBkpStatus = string.Empty;
                                Exclist.ListHeight = 30;
                                // Status "1" gives the right icon, "0" the wrong icon, and any
                                // other value the scheduled icon. A non-empty text part raises the
                                // row height from 30 to 50 and shows the last-result line. For
                                // example, "1|Finished" gives the right icon, height 50 and the
                                // text "Finished".
                                if (dictlastsuccessdate.TryGetValue(strArray[0], out LastBkpStatus))
                                {
                                    string[] strSplit = LastBkpStatus.Split('|');
                                    if (strSplit[0].Trim() == "1")
                                    {
                                        Exclist.BkpSetIcon = "/Resources/belraRo_ico_right.png";
                                    }
                                    else if (strSplit[0].Trim() == "0")
                                    {
                                        Exclist.BkpSetIcon = "/Resources/belraRo_ico_wrong.png";
                                    }
                                    else
                                    {
                                        Exclist.BkpSetIcon = "/Resources/belraRo_ico_scheduled.png";
                                    }
                                    if (!string.IsNullOrEmpty(strSplit[1].Trim()))
                                    {
                                        Exclist.BkpScheduleTimeWithState = strSplit[1].Trim();
                                        Exclist.ListHeight = 50;
                                        Exclist.SuccessInfoVisibility = Visibility.Visible;
                                    }
                                }
                                Exclist.OperationType = "Full server";
                                Exclist.BkpScheduleTime = strArray[1];
                                // The stamp is parsed as a double and used only for ordering. A
                                // 14-digit stamp from UpdateBackupset, such as one ending in
                                // 0302090507 after the year, parses exactly.
                                if (strArray.Count() == 3 && !string.IsNullOrEmpty(strArray[2].Trim()))
                                {
                                    Exclist.BackupSetCreationTime = Convert.ToDouble(strArray[2].Trim());
                                }
                                ExServerbkpList.Add(Exclist);
                            }
                            // The rows restyled here belong to the window App.esBackupSetView
                            // holds, which is this window when it is the registered one. For each
                            // matching name with a non-empty App.ESScheduleInfo value, the row
                            // shows the running text in green, without the schedule icon or
                            // last-result line, at height 30 and no margin.
                            if (App.esBackupSetView != null)
                            {
                                // mark interactive backup in progress
                                string ScheduleText = string.Empty;
                                // App.ESScheduleInfo is filled by the backup-now paths below. A
                                // missing key leaves ScheduleText null, and the check treats that
                                // the same as empty.
                                App.ESScheduleInfo.TryGetValue(Exclist.BackupSetname, out ScheduleText);
                                if (!string.IsNullOrEmpty(ScheduleText))
                                {
                                    App.esBackupSetView.ExServerbkpList.Where(aa => aa.BackupSetname == Exclist.BackupSetname).ToList().ForEach(ss =>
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
                        }
                    }
                }
                if (BList.Count() > 0)
                {
                    // This uses the same parsing as the full server block, but reads the "BL"
                    // last-result entries and gives the rows the "Brick level" type.
                    Dictionary<string, string> dictlastsuccessdate = new Dictionary<string, string>();
                    RSyncTray.XMLINFO.ReadLastSuccessDate("BL", ref dictlastsuccessdate);
                    foreach (var values in BList)
                    {
                        string[] strArray = values.Split('|');
                        ExchangeBackupSetListData Exclist = new ExchangeBackupSetListData();
                        if (strArray[0] != "0" && !string.IsNullOrEmpty(strArray[0]))
                        {
                            Exclist.BackupSetname = strArray[0];
                            if (!Exclist.BackupSetname.Contains("IB\\"))
                            {
                                string LastBkpStatus = string.Empty;
                                Exclist.ListHeight = 30;
                                if (dictlastsuccessdate.TryGetValue(strArray[0], out LastBkpStatus))
                                {
                                    string[] strSplit = LastBkpStatus.Split('|');
                                    if (strSplit[0].Trim() == "1")
                                    {
                                        Exclist.BkpSetIcon = "/Resources/belraRo_ico_right.png";
                                    }
                                    else if (strSplit[0].Trim() == "0")
                                    {
                                        Exclist.BkpSetIcon = "/Resources/belraRo_ico_wrong.png";
                                    }
                                    else
                                    {
                                        Exclist.BkpSetIcon = "/Resources/belraRo_ico_scheduled.png";
                                    }
                                    if (!string.IsNullOrEmpty(strSplit[1].Trim()))
                                    {
                                        Exclist.BkpScheduleTimeWithState = strSplit[1].Trim();
                                        Exclist.ListHeight = 50;
                                        Exclist.SuccessInfoVisibility = Visibility.Visible;
                                    }
                                }
                                Exclist.OperationType = "Brick level";
                                Exclist.BkpScheduleTime = strArray[1];
                                if (strArray.Count() == 3 && !string.IsNullOrEmpty(strArray[2].Trim()))
                                {
                                    Exclist.BackupSetCreationTime = Convert.ToDouble(strArray[2].Trim());
                                }
                                BrickLevelbkpList.Add(Exclist);
                            }
                        }
                        // Unlike the full server block, this check runs for every entry, including
                        // skipped ones, so BackupSetname may still be null. The ?? string.Empty
                        // keeps a null key from reaching TryGetValue.
                        string ScheduleText = string.Empty;
                        App.BLScheduleInfo.TryGetValue(Exclist.BackupSetname ?? string.Empty, out ScheduleText);
                        if (!string.IsNullOrEmpty(ScheduleText) && App.esBackupSetView != null)
                        {
                            App.esBackupSetView.BrickLevelbkpList.Where(aa => aa.BackupSetname == Exclist.BackupSetname).ToList().ForEach(ss =>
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
                }
                // Both lists are merged and ordered by BackupSetCreationTime, highest first. With
                // yyyyMMddHHmmss stamps, this puts the most recently created set at the top.
                if (ExServerbkpList.Count > 0 || BrickLevelbkpList.Count > 0)
                {
                    List<ExchangeBackupSetListData> sortedList = new List<ExchangeBackupSetListData>();
                    sortedList.AddRange(ExServerbkpList);
                    sortedList.AddRange(BrickLevelbkpList);
                    // Setting ItemsSource to null first detaches the old list, so the view binds
                    // afresh to the new list object.
                    ExchangeServerListView.ItemsSource = null;
                    ExchangeServerListView.ItemsSource = sortedList.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                    ExchangeServerListView.Items.Refresh();
                }
                else if (ExServerbkpList.Count == 0 && BrickLevelbkpList.Count == 0)
                {
                    // With no rows, the list view is hidden and the two add-set prompts take its
                    // place.
                    ExchangeServerListView.Visibility = Visibility.Collapsed;
                    AddBkpSetTB.Visibility = Visibility.Visible;
                    AddBkpSetTB_Dummy.Visibility = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                // A failure is only logged. The list view keeps whatever it was bound to before
                // the call.
                LogWriter.MakeLogEntry("[Exception - RefreshESBackupView]" + "[ " + DateTime.Now.ToString() + "]" + "[" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Records a brick level set after a schedule dialog or a Backup Now. If a row has the same
        /// name, it gets the new schedule, and its BList entry is rewritten with the row's old
        /// creation time. Otherwise a new entry is made with the current time. A name ending in
        /// "_INBKP" comes from a Backup Now: it is stored as "IB\\" plus the plain name and gets no
        /// row. An empty name or schedule does nothing, so a dialog closed without a result changes
        /// nothing.
        /// </summary>
        public void UpdateBLBackupset(string strBkpName, string strSchTime)
        {
            try
            {
                #region Exchange BL
                if (!string.IsNullOrEmpty(strBkpName) && !string.IsNullOrEmpty(strSchTime))
                {
                    bool isupdate = false;
                    bool IsInBkp = false;

                    // The name match is exact and case-sensitive, and the loop stops at the first
                    // matching row.
                    foreach (ExchangeBackupSetListData existingSet in BrickLevelbkpList)
                    {
                        if (existingSet.BackupSetname == strBkpName)
                        {
                            // The row object is changed in place; the view shows the change when
                            // ItemsSource is rebuilt at the end of the method.
                            existingSet.BkpScheduleTime = strSchTime;
                            isupdate = true;

                            //Update backup set info
                            List<string> SList = new List<string>();
                            List<string> EList = new List<string>();
                            List<string> BList = new List<string>();

                            bool isExists = false;

                            string strValue = string.Empty;
                            // The lists are re-read from XML and not rebuilt from rows, so SList,
                            // EList and the other BList entries are written back as they were
                            // stored.
                            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out SList, out EList, out BList);
                            foreach (var name in BList)
                            {
                                // strValue ends up holding the last entry whose first field equals
                                // the name, and Remove then deletes that one entry.
                                if (name.Split('|')[0] == strBkpName)
                                {
                                    strValue = name;
                                    isExists = true;
                                }
                            }
                            if (isExists)
                            {
                                BList.Remove(strValue);
                            }
                            // A leading "0" is the empty-list placeholder. It is dropped before a
                            // real entry is added, so the list never holds both.
                            if (BList.Count != 0 && BList[0] == "0")
                            {
                                BList.Clear();
                            }
                            // The creation time is taken from the row, so changing a schedule does
                            // not move the set in the newest-first order.
                            string strConvertedValue = (strBkpName + "|" + strSchTime + "|" + existingSet.BackupSetCreationTime.ToString());
                            BList.Add(strConvertedValue);

                            // Empty lists are written as a single "0", the form that
                            // RefreshESBackupView skips and that the code here removes again on
                            // the next write.
                            if (SList.Count <= 0)
                            {
                                SList.Add("0");
                            }

                            if (EList.Count <= 0)
                            {
                                EList.Add("0");
                            }

                            // The service is signalled only after the XML holds the new schedule.
                            RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(SList, EList, BList);
                            RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
                            ExchangeServerListView.Visibility = Visibility.Visible;
                            AddBkpSetTB.Visibility = Visibility.Collapsed;
                            AddBkpSetTB_Dummy.Visibility = Visibility.Collapsed;
                            break;
                        }
                    }

                    if (!isupdate)
                    {
                        Dictionary<string, string> Dict = new Dictionary<string, string>();
                        RSyncTray.XMLINFO.ReadLastSuccessDate("BL", ref Dict);
                        ExchangeBackupSetListData ExBksetObj = new ExchangeBackupSetListData();
                        ExBksetObj.BackupSetname = strBkpName;
                        // A Backup Now passes the set name plus "_INBKP". The storage key becomes
                        // "IB\\" plus the plain name, so "Sales_INBKP" is stored as "IB\\Sales".
                        // The row object keeps the suffixed name but is never added to the list.
                        if (strBkpName.Contains("_INBKP"))
                        {
                            IsInBkp = true;
                            strBkpName = "IB\\" + ExBksetObj.BackupSetname.Replace("_INBKP", string.Empty);
                        }
                        string LastBkpStatus = string.Empty;
                        ExBksetObj.ListHeight = 30;

                        // The last-result lookup uses the storage key, so for a Backup Now it
                        // reads the entry kept under the "IB\\" name.
                        if (Dict.TryGetValue(strBkpName, out LastBkpStatus))
                        {
                            string[] strSplit = LastBkpStatus.Split('|');

                            if (strSplit[0].Trim() == "1")
                            {
                                ExBksetObj.BkpSetIcon = "/Resources/belraRo_ico_right.png";
                            }
                            else if (strSplit[0].Trim() == "0")
                            {
                                ExBksetObj.BkpSetIcon = "/Resources/belraRo_ico_wrong.png";
                            }
                            else
                            {
                                ExBksetObj.BkpSetIcon = "/Resources/belraRo_ico_scheduled.png";
                            }

                            if (!string.IsNullOrEmpty(strSplit[1].Trim()))
                            {
                                ExBksetObj.BkpScheduleTimeWithState = strSplit[1].Trim();
                                ExBksetObj.ListHeight = 50;
                                ExBksetObj.SuccessInfoVisibility = Visibility.Visible;
                            }
                        }

                        // Builds a 14-digit local stamp, yyyyMMddHHmmss, by padding every
                        // one-digit part with a leading zero. Month 3, day 2 at 9:05:07 gives
                        // "03", "02", "09", "05" and "07" after the four year digits. emptySuffix
                        // adds nothing.
                        string monthDigits = string.Empty;
                        string dayDigits = string.Empty;
                        string hourDigits = string.Empty;
                        string minuteDigits = string.Empty;
                        string secondDigits = string.Empty;
                        string emptySuffix = string.Empty;

                        if (DateTime.Now.Month.ToString().Length == 1)
                        {
                            monthDigits = "0" + DateTime.Now.Month.ToString();
                        }
                        else
                        {
                            monthDigits = DateTime.Now.Month.ToString();
                        }

                        if (DateTime.Now.Day.ToString().Length == 1)
                        {
                            dayDigits = "0" + DateTime.Now.Day.ToString();
                        }
                        else
                        {
                            dayDigits = DateTime.Now.Day.ToString();
                        }

                        if (DateTime.Now.Hour.ToString().Length == 1)
                        {
                            hourDigits = "0" + DateTime.Now.Hour.ToString();
                        }
                        else
                        {
                            hourDigits = DateTime.Now.Hour.ToString();
                        }

                        if (DateTime.Now.Minute.ToString().Length == 1)
                        {
                            minuteDigits = "0" + DateTime.Now.Minute.ToString();
                        }
                        else
                        {
                            minuteDigits = DateTime.Now.Minute.ToString();
                        }
                        if (DateTime.Now.Second.ToString().Length == 1)
                        {
                            secondDigits = "0" + DateTime.Now.Second.ToString();
                        }
                        else
                        {
                            secondDigits = DateTime.Now.Second.ToString();
                        }

                        string strCurrentTime = DateTime.Now.Year.ToString()
                                                + monthDigits
                                                + dayDigits
                                                + hourDigits
                                                + minuteDigits
                                                + secondDigits
                                                + emptySuffix;
                        ExBksetObj.OperationType = "Brick level";
                        // Converting the digit string to a double keeps the time order. Fourteen
                        // digits are well within the range a double holds exactly.
                        ExBksetObj.BackupSetCreationTime = Convert.ToDouble(strCurrentTime);
                        ExBksetObj.BkpScheduleTime = strSchTime;
                        // A Backup Now entry gets no row of its own; RefreshESBackupView instead
                        // shows the original set's row as running.
                        if (!IsInBkp)
                        {
                            BrickLevelbkpList.Add(ExBksetObj);
                        }

                        List<string> SList = new List<string>();
                        List<string> EList = new List<string>();
                        List<string> BList = new List<string>();

                        RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out SList, out EList, out BList);
                        // An earlier line of the same name, such as the "IB\\" line of an
                        // earlier Backup Now, is replaced.
                        if (BList.Count != 0 && BList[0] == "0")
                        {
                            BList.Clear();
                        }
                        string convertedValue = (strBkpName + "|" + strSchTime + "|" + ExBksetObj.BackupSetCreationTime.ToString());
                        BList.RemoveAll(x => x.Split('|')[0] == strBkpName);
                        BList.Add(convertedValue);

                        if (SList.Count <= 0)
                        {
                            SList.Add("0");
                        }

                        if (EList.Count <= 0)
                        {
                            EList.Add("0");
                        }

                        // On this path the method does not signal the service. BackupNow signals
                        // it after this call returns.
                        RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(SList, EList, BList);

                        // The list is shown because at least one entry now exists, even when a
                        // Backup Now added no row.
                        ExchangeServerListView.Visibility = Visibility.Visible;
                        AddBkpSetTB.Visibility = Visibility.Collapsed;
                        AddBkpSetTB_Dummy.Visibility = Visibility.Collapsed;

                    }
                    // update backuplist
                    List<ExchangeBackupSetListData> sortedList = new List<ExchangeBackupSetListData>();
                    // Runs on both paths, so the view shows the changed schedule or the new row in
                    // newest-first order.
                    if (ExServerbkpList.Count > 0)
                    {
                        sortedList.AddRange(ExServerbkpList);
                    }
                    if (BrickLevelbkpList.Count > 0)
                    {
                        sortedList.AddRange(BrickLevelbkpList);
                    }
                    var newslist = sortedList.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                    ExchangeServerListView.ItemsSource = null;
                    ExchangeServerListView.ItemsSource = newslist;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors on either path are logged; any XML write already done stays done.
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Exception in Brick - Updatebackupset] " + ex.ToString());
            }
        }

        /// <summary>
        /// Full server counterpart of UpdateBLBackupset. It works on ExServerbkpList, EList and the
        /// "EX" last-result entries, and gives new rows the "Full server" type. The same rules
        /// apply for empty input, "_INBKP" names, the "0" placeholder and creation stamps,
        /// including no row for a Backup Now and no service signal on the new-entry path.
        /// </summary>
        public void UpdateBackupset(string strBkpName, string strSchTime)
        {
            try
            {
                #region Exchange FS
                if (!string.IsNullOrEmpty(strBkpName) && !string.IsNullOrEmpty(strSchTime))
                {
                    bool isupdate = false;
                    bool IsInBkp = false;

                    foreach (ExchangeBackupSetListData existingSet in ExServerbkpList)
                    {
                        if (existingSet.BackupSetname == strBkpName)
                        {
                            existingSet.BkpScheduleTime = strSchTime;
                            isupdate = true;

                            //Update backup set info
                            List<string> SList = new List<string>();
                            List<string> EList = new List<string>();
                            List<string> BList = new List<string>();

                            bool isExists = false;

                            string strValue = string.Empty;
                            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out SList, out EList, out BList);
                            // Only EList is searched. A brick level entry with the same name in
                            // BList is left alone.
                            foreach (var name in EList)
                            {
                                if (name.Split('|')[0] == strBkpName)
                                {
                                    strValue = name;
                                    isExists = true;
                                }
                            }
                            if (isExists)
                            {                             
                                EList.Remove(strValue);
                            }
                            if (EList.Count != 0 && EList[0] == "0")
                            {
                                EList.Clear();
                            }
                            // The row's original creation stamp is written back with the new
                            // schedule.
                            string strConvertedValue = (strBkpName + "|" + strSchTime + "|" + existingSet.BackupSetCreationTime.ToString());
                            EList.Add(strConvertedValue);

                            if (SList.Count <= 0)
                            {
                                SList.Add("0");
                            }

                            if (BList.Count <= 0)
                            {
                                BList.Add("0");
                            }

                            RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(SList, EList, BList);
                            RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
                            ExchangeServerListView.Visibility = Visibility.Visible;
                            AddBkpSetTB.Visibility = Visibility.Collapsed;
                            AddBkpSetTB_Dummy.Visibility = Visibility.Collapsed;
                            break;
                        }
                    }

                    if (!isupdate)
                    {
                        Dictionary<string, string> Dict = new Dictionary<string, string>();
                        // Full server last results are read under "EX", the same key
                        // RefreshESBackupView uses for EList rows.
                        RSyncTray.XMLINFO.ReadLastSuccessDate("EX", ref Dict);
                        ExchangeBackupSetListData ExBksetObj = new ExchangeBackupSetListData();
                        ExBksetObj.BackupSetname = strBkpName;

                        if (strBkpName.Contains("_INBKP"))
                        {
                            IsInBkp = true;
                            // For example, "Main_INBKP" is recorded as "IB\\Main", which
                            // RefreshESBackupView later skips when it builds rows.
                            strBkpName = "IB\\" + ExBksetObj.BackupSetname.Replace("_INBKP", string.Empty);
                        }
                        string LastBkpStatus = string.Empty;
                        ExBksetObj.ListHeight = 30;

                        if (Dict.TryGetValue(strBkpName, out LastBkpStatus))
                        {
                            string[] strSplit = LastBkpStatus.Split('|');

                            if (strSplit[0].Trim() == "1")
                            {
                                ExBksetObj.BkpSetIcon = "/Resources/belraRo_ico_right.png";
                            }
                            else if (strSplit[0].Trim() == "0")
                            {
                                ExBksetObj.BkpSetIcon = "/Resources/belraRo_ico_wrong.png";
                            }
                            else
                            {
                                ExBksetObj.BkpSetIcon = "/Resources/belraRo_ico_scheduled.png";
                            }

                            if (!string.IsNullOrEmpty(strSplit[1].Trim()))
                            {
                                ExBksetObj.BkpScheduleTimeWithState = strSplit[1].Trim();
                                ExBksetObj.ListHeight = 50;
                                ExBksetObj.SuccessInfoVisibility = Visibility.Visible;
                            }
                        }

                        // Builds the same zero-padded yyyyMMddHHmmss stamp as the brick level
                        // path. At 23:59:58 on day 31 of month 12, the digits after the year are
                        // 1231235958.
                        string monthDigits = string.Empty;
                        string dayDigits = string.Empty;
                        string hourDigits = string.Empty;
                        string minuteDigits = string.Empty;
                        string secondDigits = string.Empty;
                        string emptySuffix = string.Empty;

                        if (DateTime.Now.Month.ToString().Length == 1)
                        {
                            monthDigits = "0" + DateTime.Now.Month.ToString();
                        }
                        else
                        {
                            monthDigits = DateTime.Now.Month.ToString();
                        }

                        if (DateTime.Now.Day.ToString().Length == 1)
                        {
                            dayDigits = "0" + DateTime.Now.Day.ToString();
                        }
                        else
                        {
                            dayDigits = DateTime.Now.Day.ToString();
                        }

                        if (DateTime.Now.Hour.ToString().Length == 1)
                        {
                            hourDigits = "0" + DateTime.Now.Hour.ToString();
                        }
                        else
                        {
                            hourDigits = DateTime.Now.Hour.ToString();
                        }

                        if (DateTime.Now.Minute.ToString().Length == 1)
                        {
                            minuteDigits = "0" + DateTime.Now.Minute.ToString();
                        }
                        else
                        {
                            minuteDigits = DateTime.Now.Minute.ToString();
                        }
                        if (DateTime.Now.Second.ToString().Length == 1)
                        {
                            secondDigits = "0" + DateTime.Now.Second.ToString();
                        }
                        else
                        {
                            secondDigits = DateTime.Now.Second.ToString();
                        }

                        string strCurrentTime = DateTime.Now.Year.ToString()
                                                + monthDigits
                                                + dayDigits
                                                + hourDigits
                                                + minuteDigits
                                                + secondDigits
                                                + emptySuffix;
                        ExBksetObj.OperationType = "Full server";
                        ExBksetObj.BackupSetCreationTime = Convert.ToDouble(strCurrentTime);
                        ExBksetObj.BkpScheduleTime = strSchTime;
                        // A Backup Now leaves ExServerbkpList unchanged; only EList gains the
                        // "IB\\" entry.
                        if (!IsInBkp)
                        {
                            ExServerbkpList.Add(ExBksetObj);
                        }

                        List<string> SList = new List<string>();
                        List<string> EList = new List<string>();
                        List<string> BList = new List<string>();

                        RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out SList, out EList, out BList);
                        // An earlier line of the same name, such as the "IB\\" line of an
                        // earlier Backup Now, is replaced.
                        if (EList.Count != 0 && EList[0] == "0")
                        {
                            EList.Clear();
                        }
                        string convertedValue = (strBkpName + "|" + strSchTime + "|" + ExBksetObj.BackupSetCreationTime.ToString());
                        // The placeholder is removed before this, so a list that held only "0"
                        // ends up with the single new entry.
                        EList.RemoveAll(x => x.Split('|')[0] == strBkpName);
                        EList.Add(convertedValue);

                        if (SList.Count <= 0)
                        {
                            SList.Add("0");
                        }

                        if (BList.Count <= 0)
                        {
                            BList.Add("0");
                        }
                        // SList and BList are written back as read, apart from the "0" placeholder
                        // added to an empty list.
                        RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(SList, EList, BList);
                        ExchangeServerListView.Visibility = Visibility.Visible;
                        AddBkpSetTB.Visibility = Visibility.Collapsed;
                        AddBkpSetTB_Dummy.Visibility = Visibility.Collapsed;

                    }
                    // update backuplist
                    List<ExchangeBackupSetListData> sortedList = new List<ExchangeBackupSetListData>();
                    if (ExServerbkpList.Count > 0)
                    {
                        sortedList.AddRange(ExServerbkpList);
                    }
                    if (BrickLevelbkpList.Count > 0)
                    {
                        sortedList.AddRange(BrickLevelbkpList);
                    }
                    // Sorting by stamp puts a newly added set first, since its stamp is the
                    // current time.
                    var newslist = sortedList.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                    ExchangeServerListView.ItemsSource = null;
                    ExchangeServerListView.ItemsSource = newslist;

                    #endregion
                }
            }
            catch(Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] " + "[Exception in ES - Updatebackupset] " + ex.ToString());
            }
        }

        /// <summary>
        /// App.esBackupSetView is cleared before closing, so RefreshESBackupView, which checks it
        /// for null, no longer restyles this window's rows once it is gone.
        /// </summary>
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // close backupsetview window
            App.esBackupSetView = null;
            this.Close();
        }

        /// <summary>
        /// DragMove raises an exception when the left button is not held down. The empty catch
        /// keeps a stray call from ending the handler with an error.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //DRAG THE WINDOW WITH THE HELP OF THE MOUSE
            try
            {
                DragMove();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens the restore dialog for the row under the mouse, chosen by its OperationType. The
        /// full server branch loads the server and opens ExServerRestore only when ExchVersion is
        /// usable. The brick level branch blanks the stored values, loads brick level data, and
        /// needs both a version and a server name. Either way, the cursor shows busy while the
        /// server loads.
        /// </summary>
        private void BackupsetRestore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as ExchangeBackupSetListData;

            if (!string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname))
            {
                // call restore window
                if (ContextMenuClickedItem.OperationType == "Full server")
                {
                    string strExchversion = string.Empty;

                    Mouse.OverrideCursor = Cursors.Wait;

                    AdvBackupInterfaces AExInterfaceObj = new AdvBackupInterfaces();
                    // Loading the server writes ExchVersion to brivedor.ini. The read below
                    // depends on this having run first.
                    AExInterfaceObj.LoadExchangeServer(true, string.Empty);
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // TrimEnd stops a trailing backslash in the stored base folder from doubling
                    // the separator before IBCOMMON.
                    string strPath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                    strExchversion = IniRead("BriveDor", "ExchVersion", strPath);

                    // A version of "0" or an empty one means the load found no server. Nothing
                    // opens, and no message is shown.
                    if (strExchversion != "0" && !string.IsNullOrEmpty(strExchversion))
                    {
                        // The set name is passed with true. Border_MouseLeftButtonDown passes
                        // false and an empty name when no set has been chosen.
                        ExServerRestore objExRestore = new ExServerRestore(true, ContextMenuClickedItem.BackupSetname);
                        objExRestore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // When the progress window exists, it owns the dialog and the dialog stays
                        // off the taskbar. ShowDialog blocks until the dialog closes.
                        if (RSyncTray.App.progressWindow != null)
                        {
                            objExRestore.Owner = RSyncTray.App.progressWindow;
                            objExRestore.ShowInTaskbar = false;
                        }
                        objExRestore.ShowDialog();
                    }
                }

                else if (ContextMenuClickedItem.OperationType == "Brick level" && !isRestoreClicked)
                {
                    // The flag is raised before the slow load, so a second click on a brick level
                    // row in the meantime does nothing.
                    isRestoreClicked = true;
                    Mouse.OverrideCursor = Cursors.Wait;
                    string FilePath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                    string INIPath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                    try
                    {
                        // ExchBrickData.txt is deleted and ExchVersion blanked before
                        // LoadExchBrickServer. The values read afterwards therefore come only from
                        // this load; if the load writes nothing, the version stays empty and no
                        // dialog opens. Errors from this clean-up are ignored.
                        if (File.Exists(FilePath))
                        {
                            File.Delete(FilePath);
                        }
                        IniWrite("BriveDor", "ExchVersion", string.Empty, INIPath);

                    }
                    catch
                    { }
                    AdvBackupInterfaces exchInterfaceObj = new AdvBackupInterfaces();
                    exchInterfaceObj.LoadExchBrickServer();
                    // These two reads use the base folder without TrimEnd, unlike the write above;
                    // Windows accepts the doubled separator that a trailing backslash would
                    // produce.
                    string strExchversion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                    string strExchServName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (strExchversion != "0" && !string.IsNullOrEmpty(strExchversion) && !string.IsNullOrEmpty(strExchServName))
                    {
                        ExServerBrickLevelRestore restoreView = new ExServerBrickLevelRestore(m_Exchdata, true, ContextMenuClickedItem.BackupSetname);
                        restoreView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            restoreView.Owner = RSyncTray.App.progressWindow;
                            restoreView.ShowInTaskbar = false;
                        }
                        restoreView.ShowDialog();
                    }
                    // Cleared only after the modal dialog has closed, or right away when no dialog
                    // opened.
                    isRestoreClicked = false;
                }

            }
        }

        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Set the WindowState to WindowState.Minimized, and our main window will be minimized.
            this.WindowState = WindowState.Minimized;
        }

        private void ViewLogs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //// open viewlogs window.
            if (RSyncTray.App.logViewWindow == null)
            {
                // LogView is built with 1 as it stands. The field is set back to null after the
                // modal dialog closes, so the null check lets the next click open a fresh log
                // window.
                RSyncTray.App.logViewWindow = new RSyncTray.LogView(1);
                RSyncTray.App.logViewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (RSyncTray.App.progressWindow != null)
                {
                    RSyncTray.App.logViewWindow.Owner = RSyncTray.App.progressWindow;
                    RSyncTray.App.logViewWindow.ShowInTaskbar = false;
                }
                RSyncTray.App.logViewWindow.ShowDialog();
                RSyncTray.App.logViewWindow = null;
            }
        }

        private void HeadRestore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The restore handler ignores both arguments, so passing nulls is enough. It acts on
            // ContextMenuClickedItem as the last row click left it.
            menuItem_Restore_Click(null, null);
        }

        /// <summary>
        /// Context-menu restore for ContextMenuClickedItem. While no row has been pressed yet the
        /// item is null and nothing is opened.
        /// </summary>
        private void menuItem_Restore_Click(object sender, RoutedEventArgs e)
        {
            // call restore window
            if (ContextMenuClickedItem != null && !string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname))
            {
                // call restore window
                if (ContextMenuClickedItem.OperationType == "Full server" && !isRestoreClicked)
                {
                    // Here only the full server branch is guarded by isRestoreClicked; it is set
                    // before the load and cleared once the dialog closes.
                    isRestoreClicked = true;
                    string strExchversion = string.Empty;

                    Mouse.OverrideCursor = Cursors.Wait;
                    AdvBackupInterfaces AExInterfaceObj = new AdvBackupInterfaces();
                    AExInterfaceObj.LoadExchangeServer(true, string.Empty);
                    Mouse.OverrideCursor = Cursors.Arrow;
                    string strPath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                    strExchversion = IniRead("BriveDor", "ExchVersion", strPath);

                    if (strExchversion != "0" && !string.IsNullOrEmpty(strExchversion))
                    {
                        ExServerRestore objExRestore = new ExServerRestore(true, ContextMenuClickedItem.BackupSetname);
                        objExRestore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            objExRestore.Owner = RSyncTray.App.progressWindow;
                            objExRestore.ShowInTaskbar = false;
                        }
                        objExRestore.ShowDialog();
                    }
                    isRestoreClicked = false;
                }
                else if (ContextMenuClickedItem.OperationType == "Brick level")
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Same clean-up as in BackupsetRestore_MouseLeftButtonDown: the values read
                    // after LoadExchBrickServer must come from that load.
                    string FilePath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                    string INIPath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            File.Delete(FilePath);
                        }
                        IniWrite("BriveDor", "ExchVersion", string.Empty, INIPath);

                    }
                    catch
                    { }
                    AdvBackupInterfaces exchInterfaceObj = new AdvBackupInterfaces();
                    exchInterfaceObj.LoadExchBrickServer();
                    string strExchversion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                    string strExchServName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (strExchversion != "0" && !string.IsNullOrEmpty(strExchversion) && !string.IsNullOrEmpty(strExchServName))
                    {
                        ExServerBrickLevelRestore restoreView = new ExServerBrickLevelRestore(m_Exchdata, true, ContextMenuClickedItem.BackupSetname);
                        restoreView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            restoreView.Owner = RSyncTray.App.progressWindow;
                            restoreView.ShowInTaskbar = false;
                        }
                        restoreView.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the three lists before asking, so DeleteBackupset writes back exactly what was
        /// stored, minus the chosen entry. Nothing happens while no row has been clicked.
        /// </summary>
        private void menuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve backup set name
            List<string> SList = new List<string>();
            List<string> EList = new List<string>();
            List<string> BList = new List<string>();

            RSyncTray.XMLINFO.ReadBackupSetsInfoFromXML(out SList, out EList, out BList);
            //Remove selected item from obj & UI List
            if (ContextMenuClickedItem != null)
            {
                // If the chosen set is the one the running job uses, the user is asked first. Yes
                // aborts the job through the progress window and then deletes the set, while No
                // leaves everything as it was.
                if (RSyncTray.App.strInprogressBackupsetname == ContextMenuClickedItem.BackupSetname)
                {
                    System.Windows.MessageBoxResult ans = System.Windows.MessageBox.Show("Scheduled job is in progress. Would you like to stop it and delete the job?", "BriveDor Vault", MessageBoxButton.YesNo);
                    if (ans == MessageBoxResult.Yes)
                    {
                        RSyncTray.App.progressWindow.CallAbort();
                        DeleteBackupset(SList, EList, BList);
                    }
                }
                else if (RSyncTray.App.strInprogressBackupsetname != ContextMenuClickedItem.BackupSetname)
                {
                    DeleteBackupset(SList, EList, BList);
                }
            }
        }

        /// <summary>
        /// Removes ContextMenuClickedItem from storage and from view. This covers its list entry,
        /// its last-result entry, its _Backupset.xml and _Schedule.xml files, and its row. All
        /// three lists are written back whole and the service is signalled. The lists passed in
        /// must be the ones just read from XML, because they replace what is stored.
        /// </summary>
        private void DeleteBackupset(List<string> SList, List<string> EList, List<string> BList)
        {
            #region FS backup
            if (ContextMenuClickedItem.OperationType == "Full server")
            {
                // Matched on the name, as the brick-level window deletes it too.
                string strListValue = EList.Find(x => x.Split('|')[0] == ContextMenuClickedItem.BackupSetname);

                // Find returns null when no entry matches. Contains(null) is then false, so
                // neither the list nor the status XML changes, but the files and any row are still
                // removed.
                if (EList.Contains(strListValue))
                {
                    EList.Remove(strListValue);
                    RSyncTray.XMLINFO.DeleteFromAdvBackupStatusXML("EX", ContextMenuClickedItem.BackupSetname);
                    RSyncTray.LogWriter.MakeLogEntry("[Delete - AdvBackupStatus]" + "[ " + DateTime.Now.ToString() + " ] " + "[Delete_Click] " + "[ " + ContextMenuClickedItem.BackupSetname + " ]");
                }

                // Both per-set files live in ADBKP\ES under the per-user application data folder.
                // A file that is absent is skipped.
                string ESSchFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + "\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
                string ESSchBackupFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + "\\" + ContextMenuClickedItem.BackupSetname + "_Schedule.xml";

                if (File.Exists(ESSchFilePath))
                {
                    File.Delete(ESSchFilePath);
                }
                if (File.Exists(ESSchBackupFilePath))
                {
                    File.Delete(ESSchBackupFilePath);
                }

                //Update backup set info
                RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(SList, EList, BList);

                // RemoveAll drops every row carrying the name, so duplicate rows go too.
                if (ExServerbkpList.Exists(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname))
                {
                    ExServerbkpList.RemoveAll(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname);
                }
                RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
            }
            #endregion
            #region Brick level
            else if (ContextMenuClickedItem.OperationType == "Brick level")
            {
                // Matched on the name, as the brick-level window deletes it too.
                string strListValue = BList.Find(x => x.Split('|')[0] == ContextMenuClickedItem.BackupSetname);

                if (BList.Contains(strListValue))
                {
                    BList.Remove(strListValue);
                    // Brick level status entries are deleted under "BL", matching where
                    // RefreshESBackupView reads them.
                    RSyncTray.XMLINFO.DeleteFromAdvBackupStatusXML("BL", ContextMenuClickedItem.BackupSetname);
                }

                // The brick level files sit in ADBKP\BL with the same two suffixes as the full
                // server ones.
                string ESSchFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
                string ESSchBackupFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\" + ContextMenuClickedItem.BackupSetname + "_Schedule.xml";

                if (File.Exists(ESSchFilePath))
                {
                    File.Delete(ESSchFilePath);
                }
                if (File.Exists(ESSchBackupFilePath))
                {
                    File.Delete(ESSchBackupFilePath);
                }

                //Update backup set info
                RSyncTray.XMLINFO.WriteBackupSetNameIntoXML(SList, EList, BList);

                if (BrickLevelbkpList.Exists(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname))
                {
                    BrickLevelbkpList.RemoveAll(x => x.BackupSetname == ContextMenuClickedItem.BackupSetname);
                }

                RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
            }
            #endregion

            // This checks the stored lists. A list that was never touched and holds only the "0"
            // placeholder counts as non-empty here, so the row check below decides in that case.
            if (EList.Count == 0 && BList.Count == 0)
            {
                #region when empty
                ExchangeServerListView.Visibility = Visibility.Collapsed;
                AddBkpSetTB.Visibility = Visibility.Visible;
                AddBkpSetTB_Dummy.Visibility = Visibility.Visible;
                #endregion
            }

            if (ExServerbkpList.Count == 0 && BrickLevelbkpList.Count == 0)
            {
                #region when no Backupset
                ExchangeServerListView.Visibility = Visibility.Collapsed;
                AddBkpSetTB.Visibility = Visibility.Visible;
                AddBkpSetTB_Dummy.Visibility = Visibility.Visible;
                #endregion
            }
            else
            {
                // Rebinding after the removal drops the deleted row from the view and keeps
                // newest-first order.
                List<ExchangeBackupSetListData> sortedList = new List<ExchangeBackupSetListData>();
                if (ExServerbkpList.Count > 0)
                {
                    sortedList.AddRange(ExServerbkpList);
                }
                if (BrickLevelbkpList.Count > 0)
                {
                    sortedList.AddRange(BrickLevelbkpList);
                }
                var newslist = sortedList.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                ExchangeServerListView.ItemsSource = null;
                ExchangeServerListView.ItemsSource = newslist;
            }
        }

        /// <summary>
        /// Starts a backup of the clicked row's set at once. The set's definition file is copied
        /// into the IB subfolder, and an IB schedule file is written with the current time. The run
        /// is recorded through UpdateBackupset or UpdateBLBackupset with the "_INBKP" suffix, and
        /// the service is signalled last. BackupNow repeats these steps for dialog results; only
        /// this full server path also starts the pipe server and the service.
        /// </summary>
        private void menuItem_BackupNow_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ContextMenuClickedItem.OperationType))
            {
                if (ContextMenuClickedItem.OperationType == "Full server")
                {
                    #region Fsbackup
                    if (!string.IsNullOrEmpty(ContextMenuClickedItem.BackupSetname))
                    {
                        // Registering the set in App.ESScheduleInfo makes RefreshESBackupView show
                        // its row as running. A key that already exists keeps its earlier value.
                        if (!App.ESScheduleInfo.ContainsKey(ContextMenuClickedItem.BackupSetname))
                        {
                            App.ESScheduleInfo.Add(ContextMenuClickedItem.BackupSetname, ContextMenuClickedItem.BkpScheduleTime);
                        }
                        // Both folders are created when missing, so the copy and XMLWrite below
                        // have somewhere to write.
                        if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES"))
                        {
                            Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES");
                        }
                        if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\"))
                        {
                            Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\");

                        }
                        string strExisting_InBackup_Schedule_Path = string.Empty;
                        string strExisting_InBackup_Path = string.Empty;
                        string ExisitingFilePath = string.Empty;

                        strExisting_InBackup_Schedule_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\" + ContextMenuClickedItem.BackupSetname + "_Schedule.xml";
                        strExisting_InBackup_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
                        ExisitingFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + "\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
                        // Older IB files of this set are deleted first, so what remains afterwards
                        // comes from this run only.
                        if (File.Exists(strExisting_InBackup_Schedule_Path))
                        {
                            File.Delete(strExisting_InBackup_Schedule_Path);
                        }
                        if (File.Exists(strExisting_InBackup_Path))
                        {
                            File.Delete(strExisting_InBackup_Path);
                        }
                        // When the set has no definition file, no copy is made and only the
                        // schedule file is written.
                        if (File.Exists(ExisitingFilePath))
                        {
                            File.Copy(ExisitingFilePath, strExisting_InBackup_Path, true);
                        }
                        // XMLWrite receives seven "0" values, as they stand.
                        List<string> arrEditValues = new List<string>();
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        string strOperationTime = string.Empty;
                        string yearName = DateTime.Now.Year.ToString();
                        string monthName = string.Empty;
                        string dayName = string.Empty;
                        string hour = string.Empty;
                        string min = string.Empty;
                        string sec = string.Empty;

                        if (DateTime.Now.Month.ToString().Length == 1)
                        {
                            monthName = "0" + DateTime.Now.Month.ToString();
                        }
                        else
                        {
                            monthName = DateTime.Now.Month.ToString();
                        }

                        if (DateTime.Now.Day.ToString().Length == 1)
                        {
                            dayName = "0" + DateTime.Now.Day.ToString();
                        }
                        else
                        {
                            dayName = DateTime.Now.Day.ToString();
                        }

                        // Hours below 10 are padded. At 9:40, TotalHours is 9.66..., its first
                        // character "9" gives "09". From 10 on, the first two characters of Hours
                        // are used, so 14:20 gives "14".
                        if (Math.Round((double)DateTime.Now.TimeOfDay.Hours).ToString().Length == 1)
                        {
                            string hour1 = DateTime.Now.TimeOfDay.TotalHours.ToString().Substring(0, 1).TrimEnd('.');
                            hour = "0" + hour1;
                        }
                        else
                        {
                            hour = DateTime.Now.TimeOfDay.Hours.ToString().Substring(0, 2).TrimEnd('.');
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

                        // Unlike the creation stamp, this time uses colons: year, "03", "02",
                        // "09", "05" and "07" become year:03:02:09:05:07. The same string goes
                        // into the IB schedule file and becomes the entry's schedule field.
                        strOperationTime = yearName
                                                + ":"
                                                + monthName
                                                + ":"
                                                + dayName
                                                + ":"
                                                + hour
                                                + ":"
                                                + min
                                                + ":"
                                                + sec;

                        // A pipe server is started only while NamedPipeServer.hPipe is still
                        // IntPtr.Zero, so repeated clicks do not start another one once a handle
                        // is held.
                        if (NamedPipeServer.hPipe == IntPtr.Zero)
                        {
                            NamedPipeServer pipeServer = new NamedPipeServer();
                            pipeServer.PipeName = @"\\.\pipe\TwoTierBackupPipe";
                            pipeServer.Start();
                        }

                        // The service is started when it is not running, and the start is logged.
                        if (!RSyncTray.App.IsServiceRunning())
                        {
                            RSyncTray.App.StartAllaRiaservice();
                            RSyncTray.LogWriter.MakeLogEntry("[Vault Service - Status - BackupNow]" + "[ " + DateTime.Now.ToString() + " ] " + "[service Started - ES backup] ");
                        }
                        string Logvalue = string.Empty;
                        Logvalue = "-1:-1:-1";
                        // The schedule file is written before the entry and the service signal, so
                        // it exists by the time the service is told.
                        RSyncTray.XMLINFO.XMLWrite(strExisting_InBackup_Schedule_Path, arrEditValues, strOperationTime, Logvalue);

                        // The suffix sends UpdateBackupset to its new-entry branch. That branch
                        // stores "IB\\" plus the name with this time and a fresh creation stamp,
                        // and adds no row.
                        UpdateBackupset(ContextMenuClickedItem.BackupSetname + "_INBKP", strOperationTime);

                        // Signalled after both IB files and the list entry are in place.
                        RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
                    }
                    #endregion
                }
                else if (ContextMenuClickedItem.OperationType == "Brick level")
                {
                    #region Brick level backup
                    // The brick level path repeats the same steps under ADBKP\BL, using
                    // App.BLScheduleInfo and UpdateBLBackupset. It neither starts the pipe server
                    // nor checks the service.
                    if (!App.BLScheduleInfo.ContainsKey(ContextMenuClickedItem.BackupSetname))
                    {
                        App.BLScheduleInfo.Add(ContextMenuClickedItem.BackupSetname, ContextMenuClickedItem.BkpScheduleTime);
                    }
                    if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL"))
                    {
                        Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL");
                    }
                    if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\"))
                    {
                        Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\");
                    }
                    string strExisting_InBackup_Schedule_Path = string.Empty;
                    string strExisting_InBackup_Path = string.Empty;
                    string ExisitingFilePath = string.Empty;

                    // The paths mirror the full server ones with BL in place of ES.
                    strExisting_InBackup_Schedule_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\IB\\" + ContextMenuClickedItem.BackupSetname + "_Schedule.xml";
                    strExisting_InBackup_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\IB\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
                    ExisitingFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\" + ContextMenuClickedItem.BackupSetname + "_Backupset.xml";
                    if (File.Exists(strExisting_InBackup_Schedule_Path))
                    {
                        File.Delete(strExisting_InBackup_Schedule_Path);
                    }
                    if (File.Exists(strExisting_InBackup_Path))
                    {
                        File.Delete(strExisting_InBackup_Path);
                    }
                    if (File.Exists(ExisitingFilePath))
                    {
                        File.Copy(ExisitingFilePath, strExisting_InBackup_Path, true);
                    }
                    List<string> arrEditValues = new List<string>();
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    string strOperationTime = string.Empty;
                    string yearName = DateTime.Now.Year.ToString();
                    string monthName = string.Empty;
                    string dayName = string.Empty;
                    string hour = string.Empty;
                    string min = string.Empty;
                    string sec = string.Empty;

                    if (DateTime.Now.Month.ToString().Length == 1)
                    {
                        monthName = "0" + DateTime.Now.Month.ToString();
                    }
                    else
                    {
                        monthName = DateTime.Now.Month.ToString();
                    }

                    if (DateTime.Now.Day.ToString().Length == 1)
                    {
                        dayName = "0" + DateTime.Now.Day.ToString();
                    }
                    else
                    {
                        dayName = DateTime.Now.Day.ToString();

                    }

                    // Same hour padding as the full server path: 7:15 gives "07", and 21:15 gives
                    // "21".
                    if (Math.Round((double)DateTime.Now.TimeOfDay.Hours).ToString().Length == 1)
                    {
                        string hour1 = DateTime.Now.TimeOfDay.TotalHours.ToString().Substring(0, 1).TrimEnd('.');
                        hour = "0" + hour1;
                    }
                    else
                    {
                        hour = DateTime.Now.TimeOfDay.Hours.ToString().Substring(0, 2).TrimEnd('.');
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

                    strOperationTime = yearName
                                            + ":"
                                            + monthName
                                            + ":"
                                            + dayName
                                            + ":"
                                            + hour
                                            + ":"
                                            + min
                                            + ":"
                                            + sec;
                    string LogValue = string.Empty;
                    LogValue = "-1:-1:-1";
                    RSyncTray.XMLINFO.XMLWrite(strExisting_InBackup_Schedule_Path, arrEditValues, strOperationTime, LogValue);

                    // The suffixed name makes UpdateBLBackupset record "IB\\" plus the name in
                    // BList without adding a row.
                    UpdateBLBackupset(ContextMenuClickedItem.BackupSetname + "_INBKP", strOperationTime);

                    RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();

                    #endregion
                }
            }
        }

        /// <summary>
        /// Runs the backup-now steps for a set given by name, schedule and type. The add and
        /// double-click paths call it after a schedule dialog when the App flag for an immediate
        /// run is set. It matches menuItem_BackupNow_Click except that it neither starts the pipe
        /// server nor checks the service. An empty type, or an empty full server name, does
        /// nothing.
        /// </summary>
        public void BackupNow(string BackupSetname, string BkpScheduleTime, string OperationType)
        {
            if (!string.IsNullOrEmpty(OperationType))
            {
                if (OperationType == "Full server")
                {
                    #region Fsbackup
                    if (!string.IsNullOrEmpty(BackupSetname))
                    {
                        // The schedule passed in is stored only when the name is not yet
                        // registered.
                        if (!App.ESScheduleInfo.ContainsKey(BackupSetname))
                        {
                            App.ESScheduleInfo.Add(BackupSetname, BkpScheduleTime);
                        }
                        if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES"))
                        {
                            Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES");
                        }
                        if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\"))
                        {
                            Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\");

                        }
                        string strExisting_InBackup_Schedule_Path = string.Empty;
                        string strExisting_InBackup_Path = string.Empty;
                        string ExisitingFilePath = string.Empty;

                        strExisting_InBackup_Schedule_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\" + BackupSetname + "_Schedule.xml";
                        strExisting_InBackup_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES\\IB\\" + BackupSetname + "_Backupset.xml";
                        ExisitingFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\ES" + "\\" + BackupSetname + "_Backupset.xml";
                        if (File.Exists(strExisting_InBackup_Schedule_Path))
                        {
                            File.Delete(strExisting_InBackup_Schedule_Path);
                        }
                        if (File.Exists(strExisting_InBackup_Path))
                        {
                            File.Delete(strExisting_InBackup_Path);
                        }
                        // The copy replaces any file of the same name, though the delete above has
                        // already removed it.
                        if (File.Exists(ExisitingFilePath))
                        {
                            File.Copy(ExisitingFilePath, strExisting_InBackup_Path, true);
                        }
                        List<string> arrEditValues = new List<string>();
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        arrEditValues.Add("0");
                        string strOperationTime = string.Empty;
                        string yearName = DateTime.Now.Year.ToString();
                        string monthName = string.Empty;
                        string dayName = string.Empty;
                        string hour = string.Empty;
                        string min = string.Empty;
                        string sec = string.Empty;

                        if (DateTime.Now.Month.ToString().Length == 1)
                        {
                            monthName = "0" + DateTime.Now.Month.ToString();
                        }
                        else
                        {
                            monthName = DateTime.Now.Month.ToString();
                        }

                        if (DateTime.Now.Day.ToString().Length == 1)
                        {
                            dayName = "0" + DateTime.Now.Day.ToString();
                        }
                        else
                        {
                            dayName = DateTime.Now.Day.ToString();
                        }

                        // Hour text for hours below 10 comes from the first character of
                        // TotalHours, padded with a zero.
                        if (Math.Round((double)DateTime.Now.TimeOfDay.Hours).ToString().Length == 1)
                        {
                            string hour1 = DateTime.Now.TimeOfDay.TotalHours.ToString().Substring(0, 1).TrimEnd('.');
                            hour = "0" + hour1;
                        }
                        else
                        {
                            hour = DateTime.Now.TimeOfDay.Hours.ToString().Substring(0, 2).TrimEnd('.');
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

                        strOperationTime = yearName
                                                + ":"
                                                + monthName
                                                + ":"
                                                + dayName
                                                + ":"
                                                + hour
                                                + ":"
                                                + min
                                                + ":"
                                                + sec;

                        string Logvalue = string.Empty;
                        Logvalue = "-1:-1:-1";
                        RSyncTray.XMLINFO.XMLWrite(strExisting_InBackup_Schedule_Path, arrEditValues, strOperationTime, Logvalue);

                        // When called right after a new set is saved, the set already has its row,
                        // and this adds only the "IB\\" entry.
                        UpdateBackupset(BackupSetname + "_INBKP", strOperationTime);

                        RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();
                    }
                    #endregion
                }
                else if (OperationType == "Brick level")
                {
                    #region Brick level backup
                    // There is no empty-name check on this path, unlike the full server one.
                    if (!App.BLScheduleInfo.ContainsKey(BackupSetname))
                    {
                        App.BLScheduleInfo.Add(BackupSetname, BkpScheduleTime);
                    }
                    if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL"))
                    {
                        Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL");
                    }
                    if (!Directory.Exists(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\"))
                    {
                        Directory.CreateDirectory(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL\\IB\\");

                    }
                    string strExisting_InBackup_Schedule_Path = string.Empty;
                    string strExisting_InBackup_Path = string.Empty;
                    string ExisitingFilePath = string.Empty;

                    strExisting_InBackup_Schedule_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\IB\\" + BackupSetname + "_Schedule.xml";
                    strExisting_InBackup_Path = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\IB\\" + BackupSetname + "_Backupset.xml";
                    ExisitingFilePath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\BL" + "\\" + BackupSetname + "_Backupset.xml";
                    if (File.Exists(strExisting_InBackup_Schedule_Path))
                    {
                        File.Delete(strExisting_InBackup_Schedule_Path);
                    }
                    if (File.Exists(strExisting_InBackup_Path))
                    {
                        File.Delete(strExisting_InBackup_Path);
                    }
                    if (File.Exists(ExisitingFilePath))
                    {
                        File.Copy(ExisitingFilePath, strExisting_InBackup_Path, true);
                    }
                    List<string> arrEditValues = new List<string>();
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    arrEditValues.Add("0");
                    string strOperationTime = string.Empty;
                    string yearName = DateTime.Now.Year.ToString();
                    string monthName = string.Empty;
                    string dayName = string.Empty;
                    string hour = string.Empty;
                    string min = string.Empty;
                    string sec = string.Empty;

                    if (DateTime.Now.Month.ToString().Length == 1)
                    {
                        monthName = "0" + DateTime.Now.Month.ToString();
                    }
                    else
                    {
                        monthName = DateTime.Now.Month.ToString();
                    }

                    if (DateTime.Now.Day.ToString().Length == 1)
                    {
                        dayName = "0" + DateTime.Now.Day.ToString();
                    }
                    else
                    {
                        dayName = DateTime.Now.Day.ToString();

                    }

                    if (Math.Round((double)DateTime.Now.TimeOfDay.Hours).ToString().Length == 1)
                    {
                        string hour1 = DateTime.Now.TimeOfDay.TotalHours.ToString().Substring(0, 1).TrimEnd('.');
                        hour = "0" + hour1;
                    }
                    else
                    {
                        hour = DateTime.Now.TimeOfDay.Hours.ToString().Substring(0, 2).TrimEnd('.');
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

                    strOperationTime = yearName
                                            + ":"
                                            + monthName
                                            + ":"
                                            + dayName
                                            + ":"
                                            + hour
                                            + ":"
                                            + min
                                            + ":"
                                            + sec;
                    string LogValue = string.Empty;
                    LogValue = "-1:-1:-1";
                    RSyncTray.XMLINFO.XMLWrite(strExisting_InBackup_Schedule_Path, arrEditValues, strOperationTime, LogValue);

                    // Recorded in BList as "IB\\" plus the name with this run's time as its
                    // schedule field.
                    UpdateBLBackupset(BackupSetname + "_INBKP", strOperationTime);

                    RSyncTray.PreferencesView.SendAdvancedBackupStartEventToService();

                    #endregion
                }
            }
        }

        /// <summary>
        /// Adds a new set through a type chooser and then the matching schedule dialog. bESBkpView
        /// keeps this from running twice while its dialogs are open. Each schedule dialog leaves
        /// its result in App fields. These are stored through UpdateBackupset or UpdateBLBackupset,
        /// then run at once if the dialog asked for it, and are cleared afterwards.
        /// </summary>
        private void AddToBackupset_Click(object sender, RoutedEventArgs e)
        {
            // The blue colour restores CheckServer's text, which a failed server check turns red.
            Color _hexblue = (Color)ColorConverter.ConvertFromString("#5aadf6");
            // Re-enables the add prompt, which a failed server check disables, so the user can try
            // again.
            AddBkpSetTB.IsHitTestVisible = true;
            if (!bESBkpView)
            {
                bESBkpView = true;
                ExchangeOperationTypeView view = new ExchangeOperationTypeView();
                view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                view.OperationType.Text = "Select the backup type";
                view.Exchange.Content = "Full server backup";
                view.Brick.Content = "Brick level backup";
                CheckServer.Foreground = new SolidColorBrush(_hexblue);
                if (RSyncTray.App.progressWindow != null)
                {
                    view.Owner = RSyncTray.App.progressWindow;
                    view.ShowInTaskbar = false;
                }
                view.ShowDialog();
                // The chooser's answer is read back from App.BackupType once the modal view
                // closes; any value that contains neither type does nothing.
                if (RSyncTray.App.BackupType.Contains("Full server"))
                {
                    if (firstLaunch)
                    {
                        // The check sets the App flag from brivedor.ini on the first call. After
                        // that the stored flag from that first check is reused.
                        IsExchangeServerConfigured();
                    }
                    // App.exchangeServerpresent is set only by a successful first check, so after
                    // a failed first check this branch never opens the schedule dialog in this
                    // window.
                    if (RSyncTray.App.exchangeServerpresent)
                    {
                        ExServerScheduleView esScheduleView = new ExServerScheduleView(m_Exchdata, false, "", "");
                        esScheduleView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            esScheduleView.Owner = RSyncTray.App.progressWindow;
                            esScheduleView.ShowInTaskbar = false;
                        }
                        esScheduleView.ShowDialog();

                        // App.ESBksetname and App.ESSchTime hold what the dialog left. When either
                        // is empty, UpdateBackupset does nothing.
                        UpdateBackupset(RSyncTray.App.ESBksetname, RSyncTray.App.ESSchTime);
                        try
                        {
                            // Refreshing the progress window's schedule text is best effort, and
                            // errors from it are ignored.
                            if (RSyncTray.App.progressWindow != null)
                            {
                                RSyncTray.App.progressWindow.RefreshScheduleText();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // An immediate run uses the same name and schedule just stored, so it
                        // finds the new row and records the "IB\\" entry.
                        if (RSyncTray.App.bESBackupNow)
                        {
                            BackupNow(RSyncTray.App.ESBksetname, RSyncTray.App.ESSchTime, "Full server");
                        }
                        // The App fields are cleared so the next dialog's result is not mixed with
                        // this one.
                        RSyncTray.App.ESBksetname = string.Empty;
                        RSyncTray.App.ESSchTime = string.Empty;
                        RSyncTray.App.bESBackupNow = false;
                    }
                }
                else if (RSyncTray.App.BackupType.Contains("Brick level"))
                {
                    if (firstBLLaunch)
                    {
                        // As on the full server path, only the first call loads data. Later calls
                        // rely on App.ExchangeServerCheckBL.
                        IsEsBrickLevelConfigured();
                    }
                    if (RSyncTray.App.ExchangeServerCheckBL)
                    {
                        ExServerBrickLevelScheduleView esScheduleView = new ExServerBrickLevelScheduleView(m_ExchBLdata, false, "", "");
                        esScheduleView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            esScheduleView.Owner = RSyncTray.App.progressWindow;
                            esScheduleView.ShowInTaskbar = false;
                        }
                        esScheduleView.ShowDialog();

                        // The brick level result fields are consumed the same way, and an empty
                        // name or schedule changes nothing.
                        UpdateBLBackupset(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                        try
                        {
                            if (RSyncTray.App.progressWindow != null)
                            {
                                RSyncTray.App.progressWindow.RefreshScheduleText();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        if (RSyncTray.App.bBLBackupNow)
                        {
                            BackupNow(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime, "Brick level");
                        }
                        RSyncTray.App.BLBksetname = string.Empty;
                        RSyncTray.App.BLSchTime = string.Empty;
                        RSyncTray.App.bBLBackupNow = false;
                    }
                }
                // The guard is lowered only on this path. The early return for a repeated click
                // never reaches it.
                bESBkpView = false;
            }
        }

        private void AddBkpSetTB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The prompt shown in an empty list runs the same add flow as the add button.
            AddToBackupset_Click(null, null);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Records the right-clicked row before the context menu acts on it. Marking the event
        /// handled stops it from travelling on to later handlers.
        /// </summary>
        void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // get the datacontext from new selected item
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as ExchangeBackupSetListData;
            e.Handled = true;
        }

        /// <summary>
        /// A left press also sets the row, so that restore and delete from the header or menu act
        /// on the last pressed row.
        /// </summary>
        void OnListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // get the datacontext from new selected item
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as ExchangeBackupSetListData;
        }

        /// <summary>
        /// Opens the full server schedule dialog for the clicked row's set, in edit form. It runs
        /// only when a full server was found by an earlier check.
        /// </summary>
        private void SchTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.exchangeServerpresent==true)
            {
                ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as ExchangeBackupSetListData;

                if (!bESBkpView)
                {
                    string ScheduleTime = string.Empty;
                    if (!string.IsNullOrEmpty(ContextMenuClickedItem.BkpScheduleTime))
                    {
                        // Split() with no arguments breaks on whitespace, so only the first token
                        // is passed on: "a b c" gives "a".
                        ScheduleTime = ContextMenuClickedItem.BkpScheduleTime.Split()[0];
                    }
                    ExServerScheduleView esScheduleView = new ExServerScheduleView(m_Exchdata, true, ContextMenuClickedItem.BackupSetname, ScheduleTime);
                    esScheduleView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (RSyncTray.App.progressWindow != null)
                    {
                        esScheduleView.Owner = RSyncTray.App.progressWindow;
                        esScheduleView.ShowInTaskbar = false;
                    }
                    esScheduleView.ShowDialog();
                    // The result is stored and the App fields are cleared. There is no immediate
                    // run on this path.
                    UpdateBackupset(RSyncTray.App.ESBksetname, RSyncTray.App.ESSchTime);
                    RSyncTray.App.ESBksetname = string.Empty;
                    RSyncTray.App.ESSchTime = string.Empty;
                    bESBkpView = false;
                }
            }
        }

        /// <summary>
        /// Restore started from the header without a chosen set. A type chooser picks the path, and
        /// each path loads the server before opening its restore dialog with no set name.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExchangeOperationTypeView view = new ExchangeOperationTypeView();
            view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            view.OperationType.Text = "Select the restore type";
            view.Exchange.Content = "Full server restore";
            view.Brick.Content = "Brick level restore";
            if (RSyncTray.App.progressWindow != null)
            {
                view.Owner = RSyncTray.App.progressWindow;
                view.ShowInTaskbar = false;
            }
            view.ShowDialog();

            if (RSyncTray.App.BackupType.Contains("Full server"))
            {
                #region Full server restore
                if (!isRestoreClicked)
                {
                    isRestoreClicked = true;
                    string strExchversion = string.Empty;

                    Mouse.OverrideCursor = Cursors.Wait;
                    AdvBackupInterfaces AExInterfaceObj = new AdvBackupInterfaces();
                    AExInterfaceObj.LoadExchangeServer(true, string.Empty);
                    Mouse.OverrideCursor = Cursors.Arrow;
                    string strPath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                    strExchversion = IniRead("BriveDor", "ExchVersion", strPath);

                    if (strExchversion != "0" && !string.IsNullOrEmpty(strExchversion))
                    {
                        // false and an empty name open the restore without a preselected set.
                        ExServerRestore objExRestore = new ExServerRestore(false, "");
                        objExRestore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            objExRestore.Owner = RSyncTray.App.progressWindow;
                            objExRestore.ShowInTaskbar = false;
                        }
                        objExRestore.ShowDialog();
                    }
                    isRestoreClicked = false;
                }
                #endregion
            }
            else if (RSyncTray.App.BackupType.Contains("Brick level"))
            {
                #region Brick level restore
                if (!isRestoreClicked)
                {
                    isRestoreClicked = true;
                    Mouse.OverrideCursor = Cursors.Wait;
                    string FilePath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                    string INIPath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            File.Delete(FilePath);
                        }
                        IniWrite("BriveDor", "ExchVersion", string.Empty, INIPath);
                    }
                    catch
                    { }
                    AdvBackupInterfaces exchInterfaceObj = new AdvBackupInterfaces();
                    // This path keeps the hashtable from this load and passes it to the restore
                    // dialog.
                    Hashtable exchBlhash = exchInterfaceObj.LoadExchBrickServer();
                    string strExchversion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                    string strExchServName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (strExchversion != "0" && !string.IsNullOrEmpty(strExchversion) && !string.IsNullOrEmpty(strExchServName))
                    {
                        // Unlike the row-based brick level restore, the freshly loaded data is
                        // passed, with false and an empty set name.
                        ExServerBrickLevelRestore restoreView = new ExServerBrickLevelRestore(exchBlhash, false, "");
                        restoreView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            restoreView.Owner = RSyncTray.App.progressWindow;
                            restoreView.ShowInTaskbar = false;
                        }
                        restoreView.ShowDialog();
                    }
                    isRestoreClicked = false;
                }
                #endregion
            }
        }

        /// <summary>
        /// A double-click opens the schedule dialog that matches the row's type, in edit form. The
        /// result is stored and may run at once. Clicks that land outside a row's data leave item
        /// null and do nothing.
        /// </summary>
        private void listViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Get the selected item in the listview and store it
            ExchangeBackupSetListData item = null;
            item = (e.OriginalSource as FrameworkElement).DataContext as ExchangeBackupSetListData;
            if (item != null)
            {
                #region double click backup
                if (item.OperationType == "Full server")
                {
                    if (firstLaunch)
                    {
                        IsExchangeServerConfigured();
                    }
                    if (RSyncTray.App.exchangeServerpresent)
                    {
                        string Schtime = string.Empty;
                        if (!string.IsNullOrEmpty(item.BkpScheduleTime))
                        {
                            // Only the first whitespace-separated token of the schedule text is
                            // handed to the dialog.
                            Schtime = item.BkpScheduleTime.Split()[0];
                        }
                        if (!bESBkpView)
                        {
                            ExServerScheduleView esScheduleView = new ExServerScheduleView(m_Exchdata, true, item.BackupSetname, Schtime);
                            esScheduleView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            if (RSyncTray.App.progressWindow != null)
                            {
                                esScheduleView.Owner = RSyncTray.App.progressWindow;
                                esScheduleView.ShowInTaskbar = false;
                            }
                            esScheduleView.ShowDialog();
                            UpdateBackupset(RSyncTray.App.ESBksetname, RSyncTray.App.ESSchTime);
                            if (RSyncTray.App.bESBackupNow)
                            {
                                BackupNow(RSyncTray.App.ESBksetname, RSyncTray.App.ESSchTime, "Full server");
                            }
                            RSyncTray.App.ESBksetname = string.Empty;
                            RSyncTray.App.ESSchTime = string.Empty;
                            RSyncTray.App.bESBackupNow = false;
                            bESBkpView = false;
                        }
                    }
                }
                else if (item.OperationType == "Brick level")
                {
                    if (firstBLLaunch)
                    {
                        IsEsBrickLevelConfigured();
                    }
                    if (RSyncTray.App.ExchangeServerCheckBL)
                    {
                        string Schtime = string.Empty;
                        if (!string.IsNullOrEmpty(item.BkpScheduleTime))
                        {
                            // The brick level path also needs a set name before it opens its
                            // dialog.
                            Schtime = item.BkpScheduleTime.Split()[0];
                        }
                        if (!string.IsNullOrEmpty(item.BackupSetname))
                        {
                            if (!bESBkpView)
                            {
                                ExServerBrickLevelScheduleView esScheduleView = new ExServerBrickLevelScheduleView(m_ExchBLdata, true, item.BackupSetname, Schtime);
                                esScheduleView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                if (RSyncTray.App.progressWindow != null)
                                {
                                    esScheduleView.Owner = RSyncTray.App.progressWindow;
                                    esScheduleView.ShowInTaskbar = false;
                                }
                                esScheduleView.ShowDialog();
                                UpdateBLBackupset(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime);
                                if (RSyncTray.App.bBLBackupNow)
                                {
                                    BackupNow(RSyncTray.App.BLBksetname, RSyncTray.App.BLSchTime, "Brick level");
                                }
                                RSyncTray.App.BLBksetname = string.Empty;
                                RSyncTray.App.BLSchTime = string.Empty;
                                RSyncTray.App.bBLBackupNow = false;
                                bESBkpView = false;
                            }
                        }
                    }
                }
                #endregion
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hovering swaps in the highlighted close image, and MouseLeave restores the normal one.
        /// Both are relative resource URIs.
        /// </summary>
        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(
                            new Uri(@"/Resources/close-icon_Mover.png", UriKind.Relative));
        }

        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Close.Source = new BitmapImage(
                            new Uri(@"/Resources/BriveDorVault_status_close.png", UriKind.Relative));
        }

        /// <summary>
        /// Same hover swap for the minimize image.
        /// </summary>
        private void Minimize_MouseEnter(object sender, MouseEventArgs e)
        {
            Minimize.Source = new BitmapImage(
                            new Uri(@"/Resources/minimize-Mover.png", UriKind.Relative));
        }

        private void Minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            Minimize.Source = new BitmapImage(
                            new Uri(@"/Resources/minimize-icon.png", UriKind.Relative));
        }

        /// <summary>
        /// Starts in the idle layout: the loading indicator and server message are hidden and the
        /// add button is shown. The lists are then filled from storage.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Collapsed;
            AddToBackupset.Visibility = Visibility.Visible;
            CheckServer.Visibility = Visibility.Collapsed;
            RefreshESBackupView();
        }

        /// <summary>
        /// Checks for a full server once per window. It shows a busy state, keeps the hashtable in
        /// m_Exchdata, and sets App.exchangeServerpresent when brivedor.ini holds a usable
        /// ExchVersion. It returns true only on the first call, and only when the hashtable is not
        /// null; later calls return false without doing anything. The callers ignore the result and
        /// read App.exchangeServerpresent instead.
        /// </summary>
        private bool IsExchangeServerConfigured()
        {
            bool ret = false;
            if (firstLaunch)
            {
                // The flag is cleared before the load, so a failed check is not retried in this
                // window.
                firstLaunch = false;
                string strExchVersion = string.Empty;
                CheckServer.Text = "Loading exchange server";
                Mouse.OverrideCursor = Cursors.Wait;
                // The whole window ignores input while the load blocks the UI thread, and is
                // re-enabled at the end.
                IsHitTestVisible = false;
                Loading.Visibility = Visibility.Visible;
                AddToBackupset.Visibility = Visibility.Collapsed;
                CheckServer.Visibility = Visibility.Visible;
                AdvBackupInterfaces AExInterfaceObj = new AdvBackupInterfaces();
                m_Exchdata = AExInterfaceObj.LoadExchangeServer(true, string.Empty);
                if (m_Exchdata != null)
                {
                    ret = true;
                    RSyncTray.LogWriter.MakeLogEntry("[ExchangeServer]" + "[ " + DateTime.Now.ToString() + " ] " + "[Exserver DB Count] [ " + m_Exchdata.Count + " ]");
                }
                string strPath = GetLocalPath() + "\\IBCOMMON\\brivedor.ini";
                strExchVersion = IniRead("BriveDor", "ExchVersion", strPath);
                // Presence is judged from the ExchVersion value written to brivedor.ini, not from
                // the hashtable. An empty value or "0" both count as no Exchange Server.
                if (strExchVersion != "0" && !string.IsNullOrEmpty(strExchVersion))
                {
                    RSyncTray.App.exchangeServerpresent = true;
                    AddToBackupset.Visibility = Visibility.Visible;
                    CheckServer.Visibility = Visibility.Collapsed;
                    Loading.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The failure stays on screen in red, and the add prompt stops taking clicks
                    // until AddToBackupset_Click re-enables it.
                    CheckServer.Foreground = Brushes.Red;
                    CheckServer.Text = "Exchange Server is not installed or access is denied";
                    AddBkpSetTB.IsHitTestVisible = false;
                }
                Loading.Visibility = Visibility.Collapsed;
                IsHitTestVisible = true;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            return ret;
        }
        /// <summary>
        /// Brick level counterpart of IsExchangeServerConfigured, run once per window. It blanks
        /// the stored version, loads brick level data into m_ExchBLdata, and sets
        /// App.ExchangeServerCheckBL when both a usable version and a server name were written. It
        /// returns true only on the first call with a non-null hashtable; later calls return false
        /// without doing anything.
        /// </summary>
        public bool IsEsBrickLevelConfigured()
        {
            bool ret = false;
            if (firstBLLaunch)
            {
                CheckServer.Text = "Loading exchange server for MailBoxes";
                // The loading indicator is moved for the brick level message while it shows, and
                // is given a different margin once the check ends.
                Loading.Margin = new Thickness(0, 0, -35, 30);
                firstBLLaunch = false;
                string FilePath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\ExchBrickData.txt";
                string INIPath = GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\brivedor.ini";
                try
                {
                    if (File.Exists(FilePath))
                    {
                        File.Delete(FilePath);
                    }
                    // ExchVersion is blanked so the value read after LoadExchBrickServer comes
                    // from this load. Errors from this clean-up are ignored.
                    IniWrite("BriveDor", "ExchVersion", string.Empty, INIPath);
                }
                catch
                { }
                Mouse.OverrideCursor = Cursors.Wait;
                IsHitTestVisible = false;
                Loading.Visibility = Visibility.Visible;
                AddToBackupset.Visibility = Visibility.Collapsed;
                CheckServer.Visibility = Visibility.Visible;

                AdvBackupInterfaces AExInterfaceObj = new AdvBackupInterfaces();
                m_ExchBLdata = AExInterfaceObj.LoadExchBrickServer();
                // Logging the hashtable count is wrapped in its own handler, so an error there is
                // logged and the INI check still runs.
                try
                {
                    if (m_ExchBLdata != null)
                    {
                        ret = true;
                        RSyncTray.LogWriter.MakeLogEntry("[ExchangeServer]" + "[ " + DateTime.Now.ToString() + " ] " + "[Exserver DB Count] [ " + m_ExchBLdata.Count + " ]");
                    }
                }
                catch (Exception ex)
                {
                    RSyncTray.LogWriter.MakeLogEntry("[Exception]" + "[ " + DateTime.Now.ToString() + " ] " + "[Exserver DB Count] [ " + ex.ToString() + " ]");
                }
                string BLstrExchversion = IniRead("BriveDor", "ExchVersion", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                string BLstrExchServName = IniRead("BriveDor", "ExchServerName", GetLocalPath() + "\\IBCOMMON\\brivedor.ini");
                // The brick level path needs both a usable version and a server name in
                // brivedor.ini.
                if (BLstrExchversion != "0" && !string.IsNullOrEmpty(BLstrExchversion) && !string.IsNullOrEmpty(BLstrExchServName))
                {
                    RSyncTray.App.ExchangeServerCheckBL = true;
                    AddToBackupset.Visibility = Visibility.Visible;
                    CheckServer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    CheckServer.Foreground = Brushes.Red;
                    CheckServer.Text = "Exchange Server is not installed or access is denied";
                    AddBkpSetTB.IsHitTestVisible = false;
                }
                Loading.Visibility = Visibility.Collapsed;
                Loading.Margin = new Thickness(0, 0, 165, 30);
                IsHitTestVisible = true;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            return ret;
        }

    }
}
