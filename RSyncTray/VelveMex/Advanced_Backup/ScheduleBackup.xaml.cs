using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalmeFen.SQLServer;
using RSyncTray;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// The SQL Server backup-set editor opened after the SQL login. The user ticks databases, days
    /// and times; Save writes the set's ADBKP\SQL\&lt;name&gt;_Backupset.xml and _Schedule.xml (the
    /// files SQLBackupSetView and its Backup Now read) and hands the name, the shown schedule and
    /// the "run now" choice back through App.SQLBksetname, App.SQLSchTime and App.bSQLBackupNow.
    /// </summary>
    public partial class ScheduleBackup : Window
    {
        /// <summary>
        /// Same order as DayBoxes and as the seven stored day flags, Monday first.
        /// </summary>
        private static readonly string[] DayNames = { "MON", "TUE", "WED", "THU", "FRI", "SAT", "SUN" };
        private readonly string serverName;
        private readonly string userName;
        private readonly string password;
        private readonly bool isBkpSetEdit;
        private readonly List<ExchangeServerDatabase> databaseList = new List<ExchangeServerDatabase>();

        /// <summary>Databases as the plugin lists them in-process (after the SQL service crashed).</summary>
        public ScheduleBackup(List<DatabaseDetail> dbList, string Servername, string Username, string Password, bool isEdit,
            string CurrentBackupsetname, string CurrentBackupsetTime, bool IsServiceCrashed)
            : this(dbList == null ? new List<string>() : dbList.Select(d => d.Name).ToList(), Servername, Username, Password, isEdit, CurrentBackupsetname, CurrentBackupsetTime)
        {
            if (IsServiceCrashed)
            {
                LogWriter.MakeLogEntry("[SQL-INFO][ " + DateTime.Now.ToString() + " ] [ScheduleBackup] [Database list read in-process after the SQL service crashed]");
            }
        }

        /// <summary>Databases as the SQL service writes them to sqlOutput.txt: "name|size|name|size|".</summary>
        public ScheduleBackup(string DatabaseListText, string Servername, string Username, string Password, bool isEdit,
            string CurrentBackupsetname, string CurrentBackupsetTime, bool IsServiceCrashed)
            : this(DatabaseListText.Split('|').Where((s, i) => i % 2 == 0 && s != string.Empty).ToList(), Servername, Username, Password, isEdit, CurrentBackupsetname, CurrentBackupsetTime)
        {
        }

        private ScheduleBackup(List<string> databases, string Servername, string Username, string Password, bool isEdit,
            string CurrentBackupsetname, string CurrentBackupsetTime)
        {
            InitializeComponent();
            serverName = Servername;
            userName = Username;
            password = Password;
            isBkpSetEdit = isEdit;
            ServerNameTB.Text = Servername;

            string localPath = string.Empty;
            string selectedDb = string.Empty;
            DateTime shownTime;
            // A missing or unreadable time falls back to now.
            StartTime.Value = DateTime.TryParse(CurrentBackupsetTime, out shownTime) ? shownTime : DateTime.Now;
            // The cut-off is saved only when its checkbox is ticked.
            CutoffTime.Value = DateTime.Now;
            if (isEdit)
            {
                // The name is part of the set's file names, so an edited set keeps it.
                BackupsetDB.Text = CurrentBackupsetname;
                // SetFilePath builds the path from this text, so the name must be set before the
                // files are read.
                BackupsetDB.IsReadOnly = true;
                XMLINFO.SQLBackusetXMLRead(SetFilePath("_Backupset.xml"), out localPath, out selectedDb);
                ReadSchedule();
            }
            else
            {
                BackupsetDB.Text = "BackupSet_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            // The stored selection looks like "|a|b", so an exact match ticks each saved database.
            string[] selected = selectedDb.Split('|');
            foreach (string name in databases)
            {
                databaseList.Add(new ExchangeServerDatabase { Databases = name, bCheck = selected.Contains(name) });
            }
            SQLDatabaseListView.ItemsSource = databaseList;
            // With no stored location, the cache folder sits at the root of the system drive, for
            // example "C:\BriveDorVaultCache\".
            BackupLocationTB.Text = !string.IsNullOrEmpty(localPath) && localPath != "0" ? localPath : Path.GetPathRoot(Environment.SystemDirectory) + "BriveDorVaultCache\\";
        }

        private CheckBox[] DayBoxes
        {
            get { return new[] { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }; }
        }

        private string SetFilePath(string suffix)
        {
            return PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\SQL\\" + BackupsetDB.Text.Trim() + suffix;
        }

        /// <summary>
        /// Shows an edited set's schedule: seven day flags, a start "y:m:d:H:m:s" and a cut-off
        /// "H:m:s" ("-1" parts when unset), as XMLINFO.XMLWrite stores them.
        /// </summary>
        private void ReadSchedule()
        {
            try
            {
                if (!File.Exists(SetFilePath("_Schedule.xml")))
                {
                    return;
                }
                List<string> days, times;
                XMLINFO.XMLRead(SetFilePath("_Schedule.xml"), out days, out times);
                // At most seven flags are used. Extra entries are ignored.
                for (int i = 0; i < days.Count && i < 7; i++)
                {
                    DayBoxes[i].IsChecked = days[i] == "1";
                }
                if (times.Count == 2)
                {
                    string[] start = times[0].Split(':');
                    // Only the hour, minute and second parts are shown. The date parts are
                    // ignored, and an hour of "-1" means unset.
                    if (start.Length == 6 && start[3] != "-1")
                    {
                        // A non-numeric part throws here, and the catch below logs it.
                        StartTime.Value = DateTime.Today.Add(new TimeSpan(int.Parse(start[3]), int.Parse(start[4]), int.Parse(start[5])));
                    }
                    string[] cutoff = times[1].Split(':');
                    if (cutoff.Length == 3 && cutoff[0] != "-1")
                    {
                        CutoffTime.Value = DateTime.Today.Add(new TimeSpan(int.Parse(cutoff[0]), int.Parse(cutoff[1]), int.Parse(cutoff[2])));
                        CutoffTimeCheckbox.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [ScheduleBackup - ReadSchedule] [ " + ex.Message + " ]");
            }
        }

        private void BrowseLocation_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Select the temporary backup location";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BackupLocationTB.Text = dialog.SelectedPath;
            }
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            List<string> selected = databaseList.Where(d => d.bCheck).Select(d => d.Databases).ToList();
            List<string> scheduleDays = DayBoxes.Select(d => d.IsChecked == true ? "1" : "0").ToList();
            if (string.IsNullOrEmpty(BackupsetDB.Text.Trim()) || selected.Count == 0 || !scheduleDays.Contains("1"))
            {
                MessageBox.Show("Select the day(s) of the week to run your backup jobs / Select the database(s) for backup", "BriveDor Vault", MessageBoxButton.OK);
                return;
            }
            // A new set never overwrites a set file that already exists with the same name.
            if (!isBkpSetEdit && File.Exists(SetFilePath("_Backupset.xml")))
            {
                MessageBox.Show("Backupset name already exists", "BriveDor Vault", MessageBoxButton.OK);
                return;
            }
            try
            {
                Directory.CreateDirectory(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ADBKP\\SQL");
                // Databases are joined with a leading '|', as the Exchange sets store theirs.
                XMLINFO.CreateSQLBackupXML(SetFilePath("_Backupset.xml"), serverName, userName, password, BackupLocationTB.Text.Trim(), "|" + string.Join("|", selected));
                // Invariant 24-hour time, so the stored value does not depend on the user's
                // culture.
                string startTimeValue = XMLINFO.CurrentScheduleDate(scheduleDays) + ":" + StartTime.InternalValue.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                // "-1:-1:-1" marks no cut-off, which ReadSchedule reads back as unset.
                string cutoffTimeValue = CutoffTimeCheckbox.IsChecked == true ? CutoffTime.InternalValue.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : "-1:-1:-1";
                XMLINFO.XMLWrite(SetFilePath("_Schedule.xml"), scheduleDays, startTimeValue, cutoffTimeValue);

                if (!isBkpSetEdit)
                {
                    XMLINFO.AddToAdvBackupStatusXML("SQL", BackupsetDB.Text.Trim());
                }
                App.SQLBksetname = BackupsetDB.Text.Trim();
                // Display form, for example "02:30:00 PM  MON,WED".
                App.SQLSchTime = StartTime.InternalValue.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture) + "  "
                    + string.Join(",", DayNames.Where((d, i) => scheduleDays[i] == "1"));
                App.bSQLBackupNow = BackupImmediately.IsChecked == true;

                // As the Exchange editors do: the engine service runs the schedule, so it and its
                // pipe are started when missing, then told of the change.
                if (NamedPipeServer.hPipe == IntPtr.Zero)
                {
                    NamedPipeServer pipeServer = new NamedPipeServer();
                    pipeServer.PipeName = "\\\\.\\pipe\\TwoTierBackupPipe";
                    pipeServer.Start();
                }
                if (!App.IsServiceRunning())
                {
                    App.StartAllaRiaservice();
                    LogWriter.MakeLogEntry("[Vault Service - Status - SQL Backup][ " + DateTime.Now.ToString() + " ] [service Started - SQL backup] ");
                }
                PreferencesView.SendAdvancedBackupStartEventToService();
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - ScheduleBackup Update_Click] [ " + ex.Message + " ]");
            }
            // The window closes even when saving threw. The App fields are then only set if the
            // exception came after them.
            base.Close();
        }
    }
}
