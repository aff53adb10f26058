/*
 * Drives a status window pinned to the bottom-right of the work area that starts, pauses and
 * resumes a backup and fronts the server-backup tiles. Starting and pausing write flags through
 * ConfigurationReaderWriter and call PreferencesView.SendEventToService, and the pause state
 * itself is kept as the text of PauseResumeMenuItem. The SQLBorder, ExServer and ExBrick tiles
 * show the next run from XMLINFO plus a pass/fail summary of the last results. Their clicks open
 * dialogs held in App's static slots, with bool fields blocking a second copy while one is open.
 * Closing only hides the window, so App.progressWindow stays usable.
 */
namespace RSyncTray
{
    using CalmeFen;
    using Loya.Dameer;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Advanced_Backup = VelveMex.Advanced_Backup;

    public partial class ProgressView : Window
    {
        /// <summary>
        /// Held true while ESBackupButton_Click has its schedule dialog open, so a click that
        /// arrives during the dialog's modal loop does not open a second one.
        /// </summary>
        private bool bExServerScheduleView;
        /// <summary>
        /// Same guard, for the dialog opened by ESBLBackupButton_Click.
        /// </summary>
        private bool bExServerBrickLevelScheduleView;
        private bool bSQLLoginView;
        /// <summary>
        /// Shared by SQLServer_PreviewMouseDown and SQLScheduleNow_Click, so at most one of them
        /// has the backup-set dialog open at a time.
        /// </summary>
        private bool bSQLScheduleNow;
        /// <summary>
        /// Shared the same way by ExchangeServer_PreviewMouseDown and ExchangeScheduleNow_Click.
        /// </summary>
        private bool bExScheduleNow;
        /// <summary>
        /// Set and cleared by BrickLevel_PreviewMouseDown around its dialog, and read by
        /// ExBrickScheduleNow_Click.
        /// </summary>
        private bool bExBrickScheduleNow;
        private VelveMex.SQLLoginView slv;
        /// <summary>
        /// Filled by ESBackupButton_Click with the table returned by LoadExchangeServer and handed
        /// to the schedule view it opens. The last table is kept between clicks.
        /// </summary>
        private Hashtable Excdata;
        /// <summary>
        /// Public, so it can be set from outside. In this class it is only read in
        /// ServerBackupExpandGrid_PreviewMouseDown, where true means the stripes are collapsed on
        /// the next press, and it is cleared there.
        /// </summary>
        public bool bIsStripOpend;

        public ProgressView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Win32 profile-file writer. The ini file and section are created when they are missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Copies at most size minus one characters into retVal and falls back to the given default
        /// when the key or the file is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// The value is lower-cased before writing, so "ABC" is stored as "abc", while "1" and an
        /// empty string are stored as given. The result of the Win32 call is ignored, so a failed
        /// write gives no signal to the caller.
        /// </summary>
        public void IniWrite(string section, string key, string value, string sFilePath)
        {
            WritePrivateProfileString(section, key, value.ToLower(), sFilePath);
        }

        /// <summary>
        /// Reads into a 255-character buffer with an empty default, so a missing key or file yields
        /// "" and a longer value is cut to 254 characters. Callers compare the result against "0"
        /// and empty to decide whether a server was found.
        /// </summary>
        public string IniRead(string section, string key, string sFilePath)
        {
            StringBuilder value = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", value, 255, sFilePath);
            return value.ToString();
        }

        /// <summary>
        /// The path file is looked up beside the program, where LoginForm writes it. It is read
        /// as UTF-16. A missing file or any read error gives an empty string.
        /// Callers then build paths such as "\IBCOMMON\brivedor.ini", which resolve against the
        /// root of the current drive.
        /// </summary>
        public string GetLocalPath()
        {
            string localPath = string.Empty;
            string pathFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\IBLocalAppPath.txt";
            try
            {
                if (File.Exists(pathFile))
                {
                    localPath = File.ReadAllText(pathFile, Encoding.Unicode);
                }
            }
            catch
            {
                localPath = string.Empty;
            }
            return localPath;
        }

        /// <summary>
        /// Places the window flush against the bottom of the work area, 20 units in from the right
        /// edge. For example, with a work-area right edge of 1920 and a Width of 400, Left becomes
        /// 1500. Using the work area rather than the full screen keeps the window clear of the
        /// taskbar.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workArea = SystemParameters.WorkArea;
            this.Left = workArea.Right - (this.Width + 20);
            this.Top = workArea.Bottom - this.Height;
            UsernameField.Text = App.user.username;
            // The welcome text is only a fallback, so a status already written into IntializeTB
            // before the window loaded is kept.
            if (string.IsNullOrEmpty(IntializeTB.Text))
            {
                IntializeTB.Text = "Welcome " + App.user.username + "!";
            }
        }

        /// <summary>
        /// The close image only hides the window, and the instance stays alive for later status
        /// updates.
        /// </summary>
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
        }

        private void ViewLogButton_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which cancels it and hides the window, so this call
            // hides rather than destroys the window before the log view opens.
            base.Close();
            App.notifyIcon.ViewLog_Click(null, null);
        }

        /// <summary>
        /// Starts a backup from the idle state. It ensures the pipe server is running, marks the
        /// user logged in and switches the buttons to the running layout. It then shows the
        /// initializing status and finally launches the service and notifies it.
        /// </summary>
        private void StartBackupButton_Click(object sender, RoutedEventArgs e)
        {
            // hPipe is static, so the check spans all instances: the pipe server is started only
            // when no handle is held yet, and repeated clicks reuse it.
            if (NamedPipeServer.hPipe == IntPtr.Zero)
            {
                NamedPipeServer nc = new NamedPipeServer();
                nc.PipeName = @"\\.\pipe\TwoTierBackupPipe";
                nc.Start();
            }
            // The logged-in flag is written before LaunchVaultService and SendEventToService run,
            // so it is already stored when they are called.
            ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteLoggedIn("1");
            // Swaps Start for Pause and Restore. The menu text is reset to "Pause" because
            // PauseResumeMenuItem_Click uses that exact text to decide which branch to take on the
            // next click.
            StartBackupButton.Visibility = Visibility.Collapsed;
            Pausebutton.Visibility = Visibility.Visible;
            PauseResumeMenuItem.Text = "Pause";
            Restorebutton.Visibility = Visibility.Visible;
            // #5aadf6 is parsed into a Color for the status text, and the new brush replaces
            // whatever foreground the text had before, such as one set for an error state.
            System.Windows.Media.Color color = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#5aadf6");
            IntializeTB.Foreground = new SolidColorBrush(color);
            IntializeTB.Text = "Initializing backup";
            ProgressBlock.Visibility = Visibility.Visible;
            System.Threading.Thread.Sleep(1000);
            LoginForm.LaunchVaultService();
            PreferencesView.SendEventToService();
        }

        private void Restorebutton_Click(object sender, RoutedEventArgs e)
        {
            this.RestoreClick();
        }

        private void Pausebutton_Click(object sender, RoutedEventArgs e)
        {
            this.PauseResumeMenuItem_Click();
        }

        /// <summary>
        /// Keeps a single restore browser in App.restoreBrowserWindow. The first call creates and
        /// shows it. Later calls, while the slot is set, only bring it forward. This method never
        /// clears the slot.
        /// </summary>
        public void RestoreClick()
        {
            if (App.restoreBrowserWindow == null)
            {
                App.restoreBrowserWindow = new RestoreBrowser();
                App.restoreBrowserWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                App.restoreBrowserWindow.Show();
                return;
            }
            App.restoreBrowserWindow.Activate();
        }

        /// <summary>
        /// The current state is the text of PauseResumeMenuItem. "Pause" means a backup is running,
        /// and this call pauses it. Any other text takes the resume path. The comparison is exact,
        /// so wherever the state is reset the text must be exactly "Pause", as
        /// StartBackupButton_Click sets it.
        /// </summary>
        private void PauseResumeMenuItem_Click()
        {
            if (PauseResumeMenuItem.Text == "Pause")
            {
                // The paused flag is saved and the service notified before any process is killed.
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WritePaused("1");
                PreferencesView.SendEventToService();
                // Every process whose name contains "rsync_b" is killed, with a 500 ms wait after
                // each. For example, three matching processes hold the UI thread for about 1.5
                // seconds.
                foreach (Process process in Process.GetProcesses())
                {
                    if (process.ProcessName.Contains("rsync_b"))
                    {
                        process.Kill();
                        System.Threading.Thread.Sleep(500);
                    }
                }
                PauseResumeMenuItem.Text = "Resume";
                // The icon shows the action the next click will take: resume while paused, pause
                // while running.
                PauseResumeMenuItemImage.Source = new BitmapImage(new Uri("/Resources/vault_ico_resume@2x.png", UriKind.Relative));
                NamedPipeServer.IconToggleStop();
                App.notifyIcon.Text = "Backup Paused";
                // Status text goes to App.progressWindow, not to this instance, and is skipped
                // when that slot is null. The menu text and icon above change on this instance
                // regardless.
                if (App.progressWindow != null)
                {
                    App.progressWindow.IntializeTB.Text = "Backup is paused";
                    App.progressWindow.ProgressBlock.Text = "Click ‘Resume’ to start your backup again";
                }
                // Log lines follow the "[Success][ time ] [ message ]" layout used elsewhere in
                // this class.
                LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] [ Backup Paused] ");
                // DoEvents lets pending window messages run before the handler returns, so the
                // tray text and window content can update right away.
                System.Windows.Forms.Application.DoEvents();
                return;
            }

            // Resume path: the flag is cleared and the service notified first. The text then
            // depends on GetBackupInProgress. "1" gives the resuming message. Anything else gives
            // the no-files message with an empty progress line.
            ProgressBlock.Visibility = Visibility.Visible;
            ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WritePaused("0");
            PreferencesView.SendEventToService();
            PauseResumeMenuItem.Text = "Pause";
            PauseResumeMenuItemImage.Source = new BitmapImage(new Uri("/Resources/vault_ico_pause@2x.png", UriKind.Relative));
            App.notifyIcon.Text = "BriveDor Vault";
            ProgressBlock.Visibility = Visibility.Visible;
            if (App.progressWindow != null)
            {
                if (ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.GetBackupInProgress() == "1")
                {
                    App.progressWindow.ProgressBlock.Text = "Processing...";
                    App.progressWindow.IntializeTB.Text = "Resuming backup...";
                }
                else
                {
                    App.progressWindow.ProgressBlock.Text = "";
                    App.progressWindow.IntializeTB.Text = "No files / folders for backup!";
                }
            }
            LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] [ Backup Resumed] ");
            System.Windows.Forms.Application.DoEvents();
        }

        public static void ButtonVisibiltyChange()
        {
        }

        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Cancelling the close and hiding keeps the window object alive. Every close, including
        /// base.Close() in ViewLogButton_Click, therefore ends with a hidden window that can be
        /// shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

        private void SQLBackupButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// App.isSQLRestoreOpen is set here before the login view is shown and is not cleared
        /// anywhere in this class, so later clicks do nothing while it stays true. The login view
        /// is non-modal, and the SQL stripe is collapsed once it is shown.
        /// </summary>
        private void SQLRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.isSQLRestoreOpen == false)
            {
                App.isSQLRestoreOpen = true;
                VelveMex.SQLLoginView loginView = new VelveMex.SQLLoginView(false, true, false, "", "");
                loginView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (App.progressWindow != null)
                {
                    loginView.Owner = App.progressWindow;
                    loginView.ShowInTaskbar = false;
                }
                loginView.Show();
                SQLStripe.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A status is the text before the first '|' in each value, trimmed. Only "1" and "0"
        /// count, and any other text is ignored. bNoneFailed stays true while no "0" has been seen,
        /// and bNoneSucceeded stays true while no "1" has been seen. For example, statuses {1,1} show the
        /// next run, {0,0} show "Backup failed" with no run time, and {1,0} show the run time plus
        /// "Some of the backups failed". An empty dictionary counts as no failures. Split always
        /// yields at least one element, so index 0 is always present.
        /// </summary>
        public void RefreshScheduleText()
        {
            // Nothing is refreshed while App.progressWindow is null. Most writes go through that
            // slot, but the no-schedule branches write to this instance.
            if (App.progressWindow != null)
            {
                string sqlNextBackupTime = XMLINFO.GetSQLNextBackupTime();
                string exNextBackupTime = XMLINFO.GetESNextBackupTime();
                // An empty next-run time takes the else branch, which clears SQLNextBackupTime.
                // SQLBorder_MouseEnter reads that empty text to offer Schedule Now on hover.
                if (sqlNextBackupTime != string.Empty)
                {
                    // A fresh dictionary is filled by ref on every refresh. If ReadLastSuccessDate
                    // adds nothing, no status is counted and the run time is shown.
                    Dictionary<string, string> dtSQLDetails = new Dictionary<string, string>();
                    XMLINFO.ReadLastSuccessDate("SQL", ref dtSQLDetails);
                    bool bNoneFailedSQL = true;
                    bool bNoneSucceededSQL = true;
                    foreach (string sqlDetails in dtSQLDetails.Values)
                    {
                        string[] sqlDetailsvalues = sqlDetails.Split('|');
                        if (sqlDetailsvalues[0].Trim() == "1")
                        {
                            bNoneSucceededSQL = false;
                        }
                        else if (sqlDetailsvalues[0].Trim() == "0")
                        {
                            bNoneFailedSQL = false;
                        }
                    }

                    if (bNoneFailedSQL)
                    {
                        App.progressWindow.SQLNextBackupTime.Text = "Next scheduled job: " + sqlNextBackupTime;
                        App.progressWindow.AllBackupFailedText.Visibility = Visibility.Collapsed;
                        App.progressWindow.SomeBackupFailedText.Visibility = Visibility.Collapsed;
                    }
                    else if (bNoneSucceededSQL)
                    {
                        App.progressWindow.SQLNextBackupTime.Text = string.Empty;
                        App.progressWindow.AllBackupFailedText.Visibility = Visibility.Visible;
                        App.progressWindow.SomeBackupFailedText.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        App.progressWindow.SQLNextBackupTime.Text = "Next scheduled job: " + sqlNextBackupTime;
                        App.progressWindow.AllBackupFailedText.Visibility = Visibility.Collapsed;
                        App.progressWindow.SomeBackupFailedText.Visibility = Visibility.Visible;
                    }
                    // With a run time present, Schedule Now and the no-schedule message are hidden
                    // here. The hover handlers decide their visibility again on the next
                    // MouseEnter.
                    this.SQLScheduleNow.Visibility = Visibility.Collapsed;
                    this.SQLServerMessage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.SQLNextBackupTime.Text = string.Empty;
                    this.SQLServerMessage.Visibility = Visibility.Visible;
                    App.progressWindow.AllBackupFailedText.Visibility = Visibility.Collapsed;
                    App.progressWindow.SomeBackupFailedText.Visibility = Visibility.Collapsed;
                }

                // The EX and BL result tables feed one pair of flags, so ESNextBackupTime and the
                // Ex failure texts cover both. For example, EX {1} with BL {0} shows the run time
                // and SomeExBackupFailedText, while EX {} with BL {0} shows AllExBackupFailedText.
                if (exNextBackupTime != string.Empty)
                {
                    Dictionary<string, string> dtExDetails = new Dictionary<string, string>();
                    XMLINFO.ReadLastSuccessDate("EX", ref dtExDetails);

                    Dictionary<string, string> dtBLDetails = new Dictionary<string, string>();
                    XMLINFO.ReadLastSuccessDate("BL", ref dtBLDetails);

                    bool bNoneFailedEX = true;
                    bool bNoneSucceededEX = true;
                    foreach (string exDetails in dtExDetails.Values)
                    {
                        string[] exDetailsvalues = exDetails.Split('|');
                        if (exDetailsvalues[0].Trim() == "1")
                        {
                            bNoneSucceededEX = false;
                        }
                        else if (exDetailsvalues[0].Trim() == "0")
                        {
                            bNoneFailedEX = false;
                        }
                    }

                    foreach (string exDetails in dtBLDetails.Values)
                    {
                        string[] exDetailsvalues = exDetails.Split('|');
                        if (exDetailsvalues[0].Trim() == "1")
                        {
                            bNoneSucceededEX = false;
                        }
                        else if (exDetailsvalues[0].Trim() == "0")
                        {
                            bNoneFailedEX = false;
                        }
                    }

                    if (bNoneFailedEX)
                    {
                        App.progressWindow.ESNextBackupTime.Text = "Next scheduled job: " + exNextBackupTime;
                        App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                        App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
                    }
                    else if (bNoneSucceededEX)
                    {
                        // Clearing the time on total failure leaves the text empty. The visible
                        // AllExBackupFailedText still keeps the hover handlers from offering
                        // Schedule Now.
                        App.progressWindow.ESNextBackupTime.Text = string.Empty;
                        App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Visible;
                        App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        App.progressWindow.ESNextBackupTime.Text = "Next scheduled job: " + exNextBackupTime;
                        App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                        App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Visible;
                    }
                    this.ExchangeScheduleNow.Visibility = Visibility.Collapsed;
                    this.ExServerMessage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.ESNextBackupTime.Text = string.Empty;
                    this.ExServerMessage.Visibility = Visibility.Visible;
                    App.progressWindow.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                    App.progressWindow.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Returns when the Schedule Now button is visible, so the button's own Click handler opens
        /// the dialog instead of this preview handler opening it as well, and when the press is on
        /// the tile's Restore button, so that button gets its click.
        /// </summary>
        private void SQLServer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SQLScheduleNow.Visibility == Visibility.Visible || SQLRestore.IsMouseOver)
            {
                return;
            }
            // The flag stays true for the whole modal dialog and the refresh after it, so a second
            // press arriving in that time is ignored.
            if (this.bSQLScheduleNow == false)
            {
                this.bSQLScheduleNow = true;
                // A view already held in App.sqlBackupSetView is shown instead of a new one.
                if (App.sqlBackupSetView == null)
                {
                    App.sqlBackupSetView = new Advanced_Backup.SQLBackupSetView();
                }
                if (App.sqlBackupSetView != null)
                {
                    App.sqlBackupSetView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The dialog appears in the taskbar only when there is no App.progressWindow
                    // to own it. With an owner, it stays off the taskbar and above that window.
                    App.sqlBackupSetView.ShowInTaskbar = true;
                    if (App.progressWindow != null)
                    {
                        App.sqlBackupSetView.Owner = App.progressWindow;
                        App.sqlBackupSetView.ShowInTaskbar = false;
                    }
                    App.sqlBackupSetView.ShowDialog();
                    App.sqlBackupSetView = null;
                }
                // RefreshScheduleText runs after the dialog closes, so the tile reflects whatever
                // schedule the dialog left.
                this.RefreshScheduleText();
                this.bSQLScheduleNow = false;
            }
        }

        /// <summary>
        /// Same flow as SQLServer_PreviewMouseDown, applied to the ExServer tile. It is guarded by
        /// bExScheduleNow and skipped while ExchangeScheduleNow is visible or ExchangeRestore is
        /// under the mouse. ExchangeServerStripe is collapsed before the dialog.
        /// </summary>
        private void ExchangeServer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ExchangeScheduleNow.Visibility == Visibility.Visible || ExchangeRestore.IsMouseOver)
            {
                return;
            }
            if (this.bExScheduleNow == false)
            {
                this.bExScheduleNow = true;
                ExchangeServerStripe.Visibility = Visibility.Collapsed;
                if (App.esBackupSetView == null)
                {
                    App.esBackupSetView = new Advanced_Backup.ExServerBackupSetView();
                }
                // The Exchange dialog is shown only when App.progressWindow is set. As on the SQL
                // path, App.esBackupSetView is cleared afterwards, because a closed window cannot
                // be shown again.
                if (App.progressWindow != null)
                {
                    App.esBackupSetView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    App.esBackupSetView.Owner = App.progressWindow;
                    App.esBackupSetView.ShowInTaskbar = false;
                    App.esBackupSetView.ShowDialog();
                    App.esBackupSetView = null;
                }
                this.RefreshScheduleText();
                this.bExScheduleNow = false;
            }
        }

        /// <summary>
        /// Same flow for the ExBrick tile, using bExBrickScheduleNow and App.blBackupSetView. When
        /// App.progressWindow is null, the view is created but neither shown nor cleared, so the
        /// next press reuses it.
        /// </summary>
        private void BrickLevel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ExBrickScheduleNow.Visibility == System.Windows.Visibility.Visible || ExBrickRestore.IsMouseOver)
            {
                return;
            }
            if (this.bExBrickScheduleNow == false)
            {
                this.bExBrickScheduleNow = true;
                ExchangeBrickLevelStripe.Visibility = Visibility.Collapsed;
                if (App.blBackupSetView == null)
                {
                    App.blBackupSetView = new Advanced_Backup.ExServerBrickLevelBackupSetView();
                }
                if (App.progressWindow != null)
                {
                    App.blBackupSetView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    App.blBackupSetView.Owner = App.progressWindow;
                    App.blBackupSetView.ShowInTaskbar = false;
                    App.blBackupSetView.ShowDialog();
                    App.blBackupSetView = null;
                }
                this.RefreshScheduleText();
                this.bExBrickScheduleNow = false;
            }
        }
        /// <summary>
        /// Opens the brick-level schedule view only after LoadExchBrickServer has run and the ini
        /// file holds both ExchVersion and ExchServerName, with a version other than "0".
        /// </summary>
        private void ESBLBackupButton_Click(object sender, RoutedEventArgs e)
        {
            string brickDataPath = this.GetLocalPath().TrimEnd(new char[] { '\\' }) + @"\IBCOMMON\ExchBrickData.txt";
            string path = this.GetLocalPath().TrimEnd(new char[] { '\\' }) + @"\IBCOMMON\brivedor.ini";
            try
            {
                // Deleting ExchBrickData.txt and blanking ExchVersion first means a value left
                // from an earlier run cannot pass the check below. Only what the file holds after
                // LoadExchBrickServer returns counts. Failures in this step are swallowed, and the
                // load still runs.
                if (System.IO.File.Exists(brickDataPath))
                {
                    System.IO.File.Delete(brickDataPath);
                }
                this.IniWrite("BriveDor", "ExchVersion", string.Empty, path);
            }
            catch { }
            // The wait cursor is an application-wide override and is set back to Arrow once the
            // load returns.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // The returned table is later passed to the schedule view. It is loaded even when the
            // check below ends up skipping the dialog.
            Hashtable exDBList = new AdvBackupInterfaces().LoadExchBrickServer();
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;
            string localPath = this.GetLocalPath();
            string iniPath = localPath + @"\IBCOMMON\brivedor.ini";
            string buildVersion = this.IniRead("BriveDor", "ExchVersion", iniPath);
            string exServerName = this.IniRead("BriveDor", "ExchServerName", iniPath);
            // For example, an ExchVersion of "0" or empty, or an empty ExchServerName, skips the
            // dialog without any message. The stripe has already been collapsed either way.
            if (buildVersion != "0" && !string.IsNullOrEmpty(buildVersion) && !string.IsNullOrEmpty(exServerName) && !bExServerBrickLevelScheduleView)
            {
                bExServerBrickLevelScheduleView = true;
                Advanced_Backup.ExServerBrickLevelScheduleView exView = new Advanced_Backup.ExServerBrickLevelScheduleView(exDBList, false, "", "");
                exView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (App.progressWindow != null)
                {
                    exView.Owner = App.progressWindow;
                    exView.ShowInTaskbar = false;
                }
                exView.ShowDialog();
                // The guard is cleared only after the modal dialog returns.
                bExServerBrickLevelScheduleView = false;
            }
        }

        /// <summary>
        /// Same load-and-check sequence as ESBLBackupButton_Click. It opens a non-modal brick-level
        /// restore window instead, with App.isESBLRestoreOpen as its guard.
        /// </summary>
        private void ESBLRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.isESBLRestoreOpen == false)
            {
                App.isESBLRestoreOpen = true;


                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                string brickDataPath = this.GetLocalPath().TrimEnd(new char[] { '\\' }) + @"\IBCOMMON\ExchBrickData.txt";

                string path = this.GetLocalPath().TrimEnd(new char[] { '\\' }) + @"\IBCOMMON\brivedor.ini";
                try
                {
                    if (System.IO.File.Exists(brickDataPath))
                    {
                        System.IO.File.Delete(brickDataPath);
                    }
                    this.IniWrite("BriveDor", "ExchVersion", string.Empty, path);
                }
                catch { }

                Hashtable exDBList = null;

                exDBList = new AdvBackupInterfaces().LoadExchBrickServer();


                string localPath = this.GetLocalPath();
                string iniPath = localPath + @"\IBCOMMON\brivedor.ini";
                string buildVersion = this.IniRead("BriveDor", "ExchVersion", iniPath);
                string exServerName = this.IniRead("BriveDor", "ExchServerName", iniPath);
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;
                // When the check fails, the flag is reset so the user can try again. When the
                // window opens, the flag stays true, and further clicks do nothing while it is
                // set.
                if (buildVersion != "0" && !string.IsNullOrEmpty(buildVersion) && !string.IsNullOrEmpty(exServerName))
                {
                    Advanced_Backup.ExServerBrickLevelRestore exRestore = new Advanced_Backup.ExServerBrickLevelRestore(exDBList, false, "");
                    exRestore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (App.progressWindow != null)
                    {
                        exRestore.Owner = App.progressWindow;
                        exRestore.ShowInTaskbar = false;
                    }
                    exRestore.Show();
                }
                else
                {
                    App.isESBLRestoreOpen = false;
                }
            }
        }
        /// <summary>
        /// Loads the server table into Excdata and logs its count. It then opens the schedule view
        /// only when ExchVersion in the ini file is non-empty and not "0". Unlike the brick-level
        /// path, the server name is not checked.
        /// </summary>
        private void ESBackupButton_Click(object sender, RoutedEventArgs e)
        {

            string serverBuildVersion = string.Empty;

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            AdvBackupInterfaces advInterface = new AdvBackupInterfaces();
            Excdata = advInterface.LoadExchangeServer(true, string.Empty);
            // The count is logged before the ini check, so each click leaves a count in the log
            // even when no dialog opens.
            LogWriter.MakeLogEntry("[ExchangeServer][ " + DateTime.Now.ToString() + " ] [Exserver DB Count] [ " + Excdata.Count + " ]");

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            string iniPath = this.GetLocalPath() + @"\IBCOMMON\brivedor.ini";
            serverBuildVersion = this.IniRead("BriveDor", "ExchVersion", iniPath);
            ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
            if (serverBuildVersion != "0" && !string.IsNullOrEmpty(serverBuildVersion))
            {
                // Guard held across the modal dialog, cleared when it returns.
                if (!this.bExServerScheduleView)
                {
                    this.bExServerScheduleView = true;
                    Advanced_Backup.ExServerScheduleView view = new Advanced_Backup.ExServerScheduleView(Excdata, false, "", "");
                    view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (App.progressWindow != null)
                    {
                        view.Owner = App.progressWindow;
                        view.ShowInTaskbar = false;
                    }
                    view.ShowDialog();
                    this.bExServerScheduleView = false;
                }
            }
        }

        /// <summary>
        /// Asks for the restore type in a modal ExchangeOperationTypeView, then branches on
        /// App.BackupType once it closes. Text containing "Full server" opens ExServerRestore. Text
        /// containing "Brick level" repeats ESBLRestoreButton_Click's sequence. Any other text does
        /// nothing.
        /// </summary>
        private void ESRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            Advanced_Backup.ExchangeOperationTypeView exOperationType = new Advanced_Backup.ExchangeOperationTypeView();
            // The same dialog type is relabelled for restore through its OperationType, Exchange
            // and Brick controls before it is shown.
            exOperationType.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            exOperationType.OperationType.Text = "Select the restore type";
            exOperationType.Exchange.Content = "Full server restore";
            exOperationType.Brick.Content = "Brick level restore";
            if (App.progressWindow != null)
            {
                exOperationType.Owner = App.progressWindow;
                exOperationType.ShowInTaskbar = false;
            }
            exOperationType.ShowDialog();

            if (App.BackupType.Contains("Full server"))
            {

                // App.isExSRestoreOpen keeps a single full-server restore window. It is set before
                // the load and reset here only when the version check fails.
                if (App.isExSRestoreOpen == false)
                {
                    App.isExSRestoreOpen = true;



                    string buildVersion = string.Empty;

                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // Only the side effect on brivedor.ini matters here. The returned table is
                    // discarded, and unlike ESBackupButton_Click the ini path is trimmed of a
                    // trailing backslash first.
                    new AdvBackupInterfaces().LoadExchangeServer(true, string.Empty);

                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    string iniPath = this.GetLocalPath().TrimEnd(new char[] { '\\' }) + @"\IBCOMMON\brivedor.ini";
                    buildVersion = this.IniRead("BriveDor", "ExchVersion", iniPath);
                    ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
                    // Only the version is checked on this branch. An ExchVersion of "0" or empty
                    // opens no window and frees the flag.
                    if (buildVersion != "0" && !string.IsNullOrEmpty(buildVersion))
                    {
                        Advanced_Backup.ExServerRestore exRestore = new Advanced_Backup.ExServerRestore(false, "");
                        exRestore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (App.progressWindow != null)
                        {
                            exRestore.Owner = App.progressWindow;
                            exRestore.ShowInTaskbar = false;
                        }
                        exRestore.Show();
                    }
                    else
                    {
                        App.isExSRestoreOpen = false;
                    }
                }
            }
            else if (App.BackupType.Contains("Brick level"))
            {
                // Brick branch: identical to ESBLRestoreButton_Click, including
                // App.isESBLRestoreOpen, so a window opened from either entry blocks the other.
                if (App.isESBLRestoreOpen == false)
                {
                    App.isESBLRestoreOpen = true;

                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    string brickDataPath = this.GetLocalPath().TrimEnd(new char[] { '\\' }) + @"\IBCOMMON\ExchBrickData.txt";

                    string path = this.GetLocalPath().TrimEnd(new char[] { '\\' }) + @"\IBCOMMON\brivedor.ini";
                    try
                    {
                        if (System.IO.File.Exists(brickDataPath))
                        {
                            System.IO.File.Delete(brickDataPath);
                        }
                        this.IniWrite("BriveDor", "ExchVersion", string.Empty, path);
                    }
                    catch { }

                    Hashtable exDBList = null;

                    exDBList = new AdvBackupInterfaces().LoadExchBrickServer();


                    string localPath = this.GetLocalPath();
                    string iniPath = localPath + @"\IBCOMMON\brivedor.ini";
                    string buildVersion = this.IniRead("BriveDor", "ExchVersion", iniPath);
                    string exServerName = this.IniRead("BriveDor", "ExchServerName", iniPath);
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;
                    if (buildVersion != "0" && !string.IsNullOrEmpty(buildVersion) && !string.IsNullOrEmpty(exServerName))
                    {
                        Advanced_Backup.ExServerBrickLevelRestore exRestore = new Advanced_Backup.ExServerBrickLevelRestore(exDBList, false, "");
                        exRestore.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                        if (App.progressWindow != null)
                        {
                            exRestore.Owner = App.progressWindow;
                            exRestore.ShowInTaskbar = false;
                        }
                        exRestore.Show();
                    }
                    else
                    {
                        App.isESBLRestoreOpen = false;
                    }
                }

            }
        }
        /// <summary>
        /// Collapses the regular-backup area to a height of 90 and swaps the compact server grid
        /// for the expanded one, closing any open stripe. RBMore_MouseLeftButtonDown undoes the
        /// sizing and the grid swap.
        /// </summary>
        private void SBMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RBMore.Visibility = System.Windows.Visibility.Visible;
            RegularBackupGrid.Height = 90;
            SQLStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;
            ServerBackupGrid.Visibility = System.Windows.Visibility.Collapsed;
            ServerBackupExpandGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void RBMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RBMore.Visibility = System.Windows.Visibility.Collapsed;
            RegularBackupGrid.Height = 200;
            ServerBackupGrid.Visibility = System.Windows.Visibility.Visible;
            ServerBackupExpandGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ServerBackupExpandGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only when bIsStripOpend is true, so presses made while no stripe is open leave
            // the stripes alone.
            if (this.bIsStripOpend.Equals(true))
            {
                SQLStripe.Visibility = System.Windows.Visibility.Collapsed;
                ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
                ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;
                this.bIsStripOpend = false;
            }
        }

        private void AdvancedViewLogButton_Click(object sender, RoutedEventArgs e)
        {
            // App.logViewWindow is non-null only while the modal LogView is open, so a second
            // request during that time is ignored. The slot is cleared when the dialog returns.
            if (App.logViewWindow == null)
            {
                App.logViewWindow = new LogView(1);
                App.logViewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (App.progressWindow != null)
                {
                    App.logViewWindow.Owner = App.progressWindow;
                    App.logViewWindow.ShowInTaskbar = false;
                }
                App.logViewWindow.ShowDialog();
                App.logViewWindow = null;
            }
        }

        private void AdvancedAbortButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("Do you want to abort the backup", "BriveDor Vault", MessageBoxButton.OKCancel);
            // Only OK aborts. Cancel, or closing the box, which an OK/Cancel box reports as
            // Cancel, leaves the backup running.
            switch (result)
            {
                case MessageBoxResult.OK:
                    this.CallAbort();
                    break;

                case MessageBoxResult.Cancel:
                    break;
            }
        }
        /// <summary>
        /// Signals an abort through two files: AbortBackup=1 in AbortBackup.ini, and sch_term.txt
        /// holding the single character "3". It also swaps the abort button for the log button and
        /// sets App.bAborted.
        /// </summary>
        public void CallAbort()
        {
            // Both abort files are placed in the folder returned by
            // ApplicationdataFolderWithUsername.
            string iniPath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\AbortBackup.ini";
            this.IniWrite("AbortAdvanceBackup", "AbortBackup", "1", iniPath);
            AdvancedViewLogButton.Visibility = Visibility.Visible;
            AdvancedAbortButton.Visibility = Visibility.Collapsed;
            App.bAborted = true;
            string path = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\sch_term.txt";
            // Any older sch_term.txt is removed and an empty one created, so the file ends up
            // holding only the new value.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // Create a file to write to.
            (File.Create(path)).Dispose();
            using (TextWriter writer = new StreamWriter(path))
            {
                // Write(int) writes the digits as text, so the file contains "3" with no line
                // break.
                writer.Write(3);
                writer.Close();
            }
        }

        /// <summary>
        /// Shrinks the regular-backup area and hides Pause and Restore. It then redraws the SQL and
        /// Ex tiles with the same rules as RefreshScheduleText. Unlike that method, it writes to
        /// this instance and runs even when App.progressWindow is null.
        /// </summary>
        private void SBMore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RBMore.Visibility = System.Windows.Visibility.Visible;
            RBMore1.Visibility = Visibility.Collapsed;
            RegularBackupGrid.Height = 90;
            Restorebutton.Visibility = Visibility.Collapsed;
            Pausebutton.Visibility = Visibility.Collapsed;

            // The next-run times are read fresh from XMLINFO on each toggle rather than taken from
            // the tile texts.
            string sqlNextBackupTime = XMLINFO.GetSQLNextBackupTime();
            string exNextBackupTime = XMLINFO.GetESNextBackupTime();
            if (sqlNextBackupTime != string.Empty)
            {
                Dictionary<string, string> dtSQLDetails = new Dictionary<string, string>();
                XMLINFO.ReadLastSuccessDate("SQL", ref dtSQLDetails);
                bool bNoneFailedSQL = true;
                bool bNoneSucceededSQL = true;
                foreach (string sqlDetails in dtSQLDetails.Values)
                {
                    string[] sqlDetailsvalues = sqlDetails.Split('|');
                    if (sqlDetailsvalues[0].Trim() == "1")
                    {
                        bNoneSucceededSQL = false;
                    }
                    else if (sqlDetailsvalues[0].Trim() == "0")
                    {
                        bNoneFailedSQL = false;
                    }
                }

                if (bNoneFailedSQL)
                {
                    this.SQLNextBackupTime.Text = "Next scheduled job: " + sqlNextBackupTime;
                    this.AllBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else if (bNoneSucceededSQL)
                {
                    this.SQLNextBackupTime.Text = string.Empty;
                    this.AllBackupFailedText.Visibility = Visibility.Visible;
                    this.SomeBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.SQLNextBackupTime.Text = "Next scheduled job: " + sqlNextBackupTime;
                    this.AllBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeBackupFailedText.Visibility = Visibility.Visible;
                }
                this.SQLScheduleNow.Visibility = Visibility.Collapsed;
                this.SQLServerMessage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SQLNextBackupTime.Text = string.Empty;
                this.SQLServerMessage.Visibility = Visibility.Visible;
                this.AllBackupFailedText.Visibility = Visibility.Collapsed;
                this.SomeBackupFailedText.Visibility = Visibility.Collapsed;
            }

            if (exNextBackupTime != string.Empty)
            {
                Dictionary<string, string> dtExDetails = new Dictionary<string, string>();
                XMLINFO.ReadLastSuccessDate("EX", ref dtExDetails);

                Dictionary<string, string> dtBLDetails = new Dictionary<string, string>();
                XMLINFO.ReadLastSuccessDate("BL", ref dtBLDetails);

                bool bNoneFailedEX = true;
                bool bNoneSucceededEX = true;
                foreach (string exDetails in dtExDetails.Values)
                {
                    string[] exDetailsvalues = exDetails.Split('|');
                    if (exDetailsvalues[0].Trim() == "1")
                    {
                        bNoneSucceededEX = false;
                    }
                    else if (exDetailsvalues[0].Trim() == "0")
                    {
                        bNoneFailedEX = false;
                    }
                }


                foreach (string exDetails in dtBLDetails.Values)
                {
                    string[] exDetailsvalues = exDetails.Split('|');
                    if (exDetailsvalues[0].Trim() == "1")
                    {
                        bNoneSucceededEX = false;
                    }
                    else if (exDetailsvalues[0].Trim() == "0")
                    {
                        bNoneFailedEX = false;
                    }
                }

                if (bNoneFailedEX)
                {
                    this.ESNextBackupTime.Text = "Next scheduled job: " + exNextBackupTime;
                    this.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else if (bNoneSucceededEX)
                {
                    this.ESNextBackupTime.Text = string.Empty;
                    this.AllExBackupFailedText.Visibility = Visibility.Visible;
                    this.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.ESNextBackupTime.Text = "Next scheduled job: " + exNextBackupTime;
                    this.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeExBackupFailedText.Visibility = Visibility.Visible;
                }
                this.ExchangeScheduleNow.Visibility = Visibility.Collapsed;
                this.ExServerMessage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ESNextBackupTime.Text = string.Empty;
                this.ExServerMessage.Visibility = Visibility.Visible;
                this.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                this.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
            }


            SQLStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;
            ServerBackupGrid.Visibility = System.Windows.Visibility.Collapsed;
            ServerBackupExpandGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Restores the regular-backup area to a height of 200 and brings back the compact server
        /// grid, closing every stripe.
        /// </summary>
        private void SBMore1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RBMore.Visibility = System.Windows.Visibility.Collapsed;
            RBMore1.Visibility = Visibility.Visible;
            RegularBackupGrid.Height = 200;
            ServerBackupGrid.Visibility = System.Windows.Visibility.Visible;
            ServerBackupExpandGrid.Visibility = System.Windows.Visibility.Collapsed;
            SQLStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;

            // Pause and Restore come back only when StartBackupButton is collapsed, as
            // StartBackupButton_Click leaves it. Before a backup has been started they stay
            // hidden.
            if (StartBackupButton.Visibility == Visibility.Collapsed)
            {
                Restorebutton.Visibility = Visibility.Visible;
                Pausebutton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same effect as SBMore1_MouseDown, so either toggle restores the same layout.
        /// </summary>
        private void RBMore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RBMore.Visibility = System.Windows.Visibility.Collapsed;
            RBMore1.Visibility = Visibility.Visible;
            RegularBackupGrid.Height = 200;
            ServerBackupGrid.Visibility = System.Windows.Visibility.Visible;
            ServerBackupExpandGrid.Visibility = System.Windows.Visibility.Collapsed;
            SQLStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;

            if (StartBackupButton.Visibility == Visibility.Collapsed)
            {
                Restorebutton.Visibility = Visibility.Visible;
                Pausebutton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same effect as SBMore_MouseDown: the compact layout with freshly computed tile texts.
        /// </summary>
        private void RBMore1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RBMore.Visibility = Visibility.Visible;
            RBMore1.Visibility = Visibility.Collapsed;
            RegularBackupGrid.Height = 90;
            Pausebutton.Visibility = Visibility.Collapsed;
            Restorebutton.Visibility = Visibility.Collapsed;

            string sqlNextBackupTime = XMLINFO.GetSQLNextBackupTime();
            string exNextBackupTime = XMLINFO.GetESNextBackupTime();
            if (sqlNextBackupTime != string.Empty)
            {
                Dictionary<string, string> dtSQLDetails = new Dictionary<string, string>();
                XMLINFO.ReadLastSuccessDate("SQL", ref dtSQLDetails);
                bool bNoneFailedSQL = true;
                bool bNoneSucceededSQL = true;
                foreach (string sqlDetails in dtSQLDetails.Values)
                {
                    string[] sqlDetailsvalues = sqlDetails.Split('|');
                    if (sqlDetailsvalues[0].Trim() == "1")
                    {
                        bNoneSucceededSQL = false;
                    }
                    else if (sqlDetailsvalues[0].Trim() == "0")
                    {
                        bNoneFailedSQL = false;
                    }
                }
                if (bNoneFailedSQL)
                {
                    this.SQLNextBackupTime.Text = "Next scheduled job: " + sqlNextBackupTime;
                    this.AllBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else if (bNoneSucceededSQL)
                {
                    this.SQLNextBackupTime.Text = string.Empty;
                    this.AllBackupFailedText.Visibility = Visibility.Visible;
                    this.SomeBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.SQLNextBackupTime.Text = "Next scheduled job: " + sqlNextBackupTime;
                    this.AllBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeBackupFailedText.Visibility = Visibility.Visible;
                }
                this.SQLScheduleNow.Visibility = Visibility.Collapsed;
                this.SQLServerMessage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SQLNextBackupTime.Text = string.Empty;
                this.SQLServerMessage.Visibility = Visibility.Visible;
                this.AllBackupFailedText.Visibility = Visibility.Collapsed;
                this.SomeBackupFailedText.Visibility = Visibility.Collapsed;
            }

            if (exNextBackupTime != string.Empty)
            {
                Dictionary<string, string> dtExDetails = new Dictionary<string, string>();
                XMLINFO.ReadLastSuccessDate("EX", ref dtExDetails);

                Dictionary<string, string> dtBLDetails = new Dictionary<string, string>();
                XMLINFO.ReadLastSuccessDate("BL", ref dtBLDetails);

                bool bNoneFailedEX = true;
                bool bNoneSucceededEX = true;
                foreach (string exDetails in dtExDetails.Values)
                {
                    string[] exDetailsvalues = exDetails.Split('|');
                    if (exDetailsvalues[0].Trim() == "1")
                    {
                        bNoneSucceededEX = false;
                    }
                    else if (exDetailsvalues[0].Trim() == "0")
                    {
                        bNoneFailedEX = false;
                    }
                }


                foreach (string exDetails in dtBLDetails.Values)
                {
                    string[] exDetailsvalues = exDetails.Split('|');
                    if (exDetailsvalues[0].Trim() == "1")
                    {
                        bNoneSucceededEX = false;
                    }
                    else if (exDetailsvalues[0].Trim() == "0")
                    {
                        bNoneFailedEX = false;
                    }
                }

                if (bNoneFailedEX)
                {
                    this.ESNextBackupTime.Text = "Next scheduled job: " + exNextBackupTime;
                    this.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else if (bNoneSucceededEX)
                {
                    this.ESNextBackupTime.Text = string.Empty;
                    this.AllExBackupFailedText.Visibility = Visibility.Visible;
                    this.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.ESNextBackupTime.Text = "Next scheduled job: " + exNextBackupTime;
                    this.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                    this.SomeExBackupFailedText.Visibility = Visibility.Visible;
                }
                this.ExchangeScheduleNow.Visibility = Visibility.Collapsed;
                this.ExServerMessage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ESNextBackupTime.Text = string.Empty;
                this.ExServerMessage.Visibility = Visibility.Visible;
                this.AllExBackupFailedText.Visibility = Visibility.Collapsed;
                this.SomeExBackupFailedText.Visibility = Visibility.Collapsed;
            }


            SQLStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeServerStripe.Visibility = System.Windows.Visibility.Collapsed;
            ExchangeBrickLevelStripe.Visibility = System.Windows.Visibility.Collapsed;
            ServerBackupGrid.Visibility = System.Windows.Visibility.Collapsed;
            ServerBackupExpandGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hover images: each MouseEnter swaps in the _Mover variant, and the matching MouseLeave
        /// restores the plain one. SBMore and RBMore1 use the collapse pair, RBMore and SBMore1 the
        /// expand pair.
        /// </summary>
        private void RBMore1_MouseEnter(object sender, MouseEventArgs e)
        {
            RBMore1.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_collapse_Mover.png", UriKind.Relative));
        }
        private void RBMore_MouseEnter(object sender, MouseEventArgs e)
        {
            RBMore.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_expand_Mover.png", UriKind.Relative));
        }
        private void SBMore_MouseEnter(object sender, MouseEventArgs e)
        {
            SBMore.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_collapse_Mover.png", UriKind.Relative));
        }
        private void SBMore1_MouseEnter(object sender, MouseEventArgs e)
        {
            SBMore1.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_expand_Mover.png", UriKind.Relative));
        }
        private void SBMore1_MouseLeave(object sender, MouseEventArgs e)
        {
            SBMore1.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_expand.png", UriKind.Relative));
        }
        private void SBMore_MouseLeave(object sender, MouseEventArgs e)
        {
            SBMore.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_collapse.png", UriKind.Relative));
        }
        private void RBMore1_MouseLeave(object sender, MouseEventArgs e)
        {
            RBMore1.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_collapse.png", UriKind.Relative));
        }
        private void RBMore_MouseLeave(object sender, MouseEventArgs e)
        {
            RBMore.Source = new BitmapImage(new Uri("/Resources/ideVault_ico_expand.png", UriKind.Relative));
        }

        /// <summary>
        /// Decides on hover whether the tile offers Schedule Now. When SQLNextBackupTime is empty
        /// and AllBackupFailedText is hidden, Schedule Now is shown, and the message too unless
        /// SomeBackupFailedText is visible. Any other state hides both. The arrow appears whenever
        /// Schedule Now stays hidden.
        /// </summary>
        private void SQLBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, which is why the leave
            // handler resets it.
            Mouse.OverrideCursor = Cursors.Hand;
            this.SQLBorder.Background = new SolidColorBrush(Colors.White);

            // Trace: after RefreshScheduleText's no-schedule branch, the time is empty and both
            // failure texts are hidden, so Schedule Now and the message show. After the all-failed
            // branch, the time is also empty but AllBackupFailedText is visible, so both are
            // hidden and the arrow shows instead.
            if (string.IsNullOrEmpty(this.SQLNextBackupTime.Text.Trim()) && this.AllBackupFailedText.Visibility != System.Windows.Visibility.Visible)
            {
                //for backupnow
                this.SQLScheduleNow.Visibility = Visibility.Visible;

                if (this.SomeBackupFailedText.Visibility != System.Windows.Visibility.Visible)
                {
                    //for backupnow
                    this.SQLServerMessage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.SQLScheduleNow.Visibility = Visibility.Collapsed;
                this.SQLServerMessage.Visibility = Visibility.Collapsed;
            }

            if (this.SQLScheduleNow.Visibility == Visibility.Collapsed)
            {
                SQLArrow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reapplies the same message rule as MouseEnter, then always hides Schedule Now and the
        /// arrow, so both appear only while the pointer is over the tile.
        /// </summary>
        private void SQLBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            var data = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#f0f4f6");

            if (string.IsNullOrEmpty(this.SQLNextBackupTime.Text.Trim()) && this.AllBackupFailedText.Visibility != System.Windows.Visibility.Visible)
            {
                if (this.SomeBackupFailedText.Visibility != System.Windows.Visibility.Visible)
                {
                    //for backupnow
                    this.SQLServerMessage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.SQLServerMessage.Visibility = Visibility.Collapsed;
            }

            // The window's own Cursor property is compared here, not Mouse.OverrideCursor. When it
            // is Wait, the override and the white background are left in place.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                this.SQLBorder.Background = new SolidColorBrush(data);
            }
            this.SQLScheduleNow.Visibility = Visibility.Collapsed;
            this.SQLArrow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same rules as SQLBorder_MouseEnter, driven by ESNextBackupTime and the Ex failure texts.
        /// </summary>
        private void ExServer_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
            this.ExServer.Background = new SolidColorBrush(Colors.White);

            if (string.IsNullOrEmpty(this.ESNextBackupTime.Text.Trim()) && this.AllExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
            {
                //for backupnow
                this.ExchangeScheduleNow.Visibility = Visibility.Visible;

                if (this.SomeExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
                {
                    //for backupnow
                    this.ExServerMessage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.ExchangeScheduleNow.Visibility = Visibility.Collapsed;
                this.ExServerMessage.Visibility = Visibility.Collapsed;
            }

            if (this.ExchangeScheduleNow.Visibility == Visibility.Collapsed)
            {
                this.ExArrow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Mirror of SQLBorder_MouseLeave for the ExServer tile.
        /// </summary>
        private void ExServer_MouseLeave(object sender, MouseEventArgs e)
        {
            var data = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#f0f4f6");

            if (string.IsNullOrEmpty(this.ESNextBackupTime.Text.Trim()) && this.AllExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
            {
                if (this.SomeExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
                {
                    //for backupnow
                    this.ExServerMessage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.ExServerMessage.Visibility = Visibility.Collapsed;
            }

            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                this.ExServer.Background = new SolidColorBrush(data);
            }
            this.ExchangeScheduleNow.Visibility = Visibility.Collapsed;
            ExArrow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The ExBrick tile has no status of its own. It reads ESNextBackupTime and the Ex failure
        /// texts, so it offers Schedule Now exactly when the ExServer tile does. In this class,
        /// ExBrickLevelMessage is shown and hidden only by this handler and ExBrick_MouseLeave.
        /// </summary>
        private void ExBrick_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
            this.ExBrick.Background = new SolidColorBrush(Colors.White);

            if (string.IsNullOrEmpty(this.ESNextBackupTime.Text.Trim()) && this.AllExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
            {
                //for backupnow
                this.ExBrickScheduleNow.Visibility = Visibility.Visible;

                if (this.SomeExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
                {
                    //for backupnow
                    this.ExBrickLevelMessage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.ExBrickScheduleNow.Visibility = Visibility.Collapsed;
                this.ExBrickLevelMessage.Visibility = Visibility.Collapsed;
            }

            if (this.ExBrickScheduleNow.Visibility == Visibility.Collapsed)
            {
                this.ExBrickArrow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Mirror of SQLBorder_MouseLeave for the ExBrick tile, with the same shared Ex status
        /// texts as ExBrick_MouseEnter.
        /// </summary>
        private void ExBrick_MouseLeave(object sender, MouseEventArgs e)
        {
            var data = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#f0f4f6");

            if (string.IsNullOrEmpty(this.ESNextBackupTime.Text.Trim()) && this.AllExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
            {
                if (this.SomeExBackupFailedText.Visibility != System.Windows.Visibility.Visible)
                {
                    //for backupnow
                    this.ExBrickLevelMessage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.ExBrickLevelMessage.Visibility = Visibility.Collapsed;
            }

            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                this.ExBrick.Background = new SolidColorBrush(data);
            }
            this.ExBrickScheduleNow.Visibility = Visibility.Collapsed;
            this.ExBrickArrow.Visibility = Visibility.Collapsed;
        }

        private void Grid_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rewrites the stripe messages and button captions on every activation. A non-empty
        /// next-run time gives its date and "Edit Schedule", and an empty one gives the
        /// not-scheduled text and "Schedule Backup". Nothing changes while App.progressWindow is
        /// null.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (App.progressWindow != null)
            {
                string sqlNextBackupTime = XMLINFO.GetSQLNextBackupTime();
                if (sqlNextBackupTime != string.Empty)
                {
                    App.progressWindow.SQLStripeMessage.Text = "Your next scheduled job will start on " + sqlNextBackupTime;
                    App.progressWindow.SQLBackupButtontext.Text = "Edit Schedule";
                }
                else
                {
                    App.progressWindow.SQLStripeMessage.Text = "You have not scheduled backup for SQL Server";
                    App.progressWindow.SQLBackupButtontext.Text = "Schedule Backup";
                }
                string exNextBackupTime = XMLINFO.GetESNextBackupTime();
                if (exNextBackupTime != string.Empty)
                {
                    App.progressWindow.ExchangeServerMessage.Text = "Your next scheduled job will start on " + exNextBackupTime;
                    App.progressWindow.ESBackupButtonText.Text = "Edit Schedule";
                }
                else
                {
                    App.progressWindow.ExchangeServerMessage.Text = "You have not scheduled backup for MS Exchange Server";
                    App.progressWindow.ESBackupButtonText.Text = "Schedule Backup";
                }
            }
        }
        /// <summary>
        /// Opens the same dialog as SQLServer_PreviewMouseDown and shares its guard. That handler
        /// returns while this button is visible, so a single press opens one dialog. Here the
        /// dialog is always kept off the taskbar.
        /// </summary>
        private void SQLScheduleNow_Click(object sender, RoutedEventArgs e)
        {
            if (this.bSQLScheduleNow == false)
            {
                this.bSQLScheduleNow = true;
                if (App.sqlBackupSetView == null)
                {
                    App.sqlBackupSetView = new Advanced_Backup.SQLBackupSetView();
                }
                if (App.sqlBackupSetView != null)
                {
                    App.sqlBackupSetView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    if (App.progressWindow != null)
                    {
                        App.sqlBackupSetView.Owner = App.progressWindow;
                    }
                    App.sqlBackupSetView.ShowInTaskbar = false;
                    App.sqlBackupSetView.ShowDialog();
                    App.sqlBackupSetView = null;
                }
                this.RefreshScheduleText();
                this.bSQLScheduleNow = false;
            }
        }

        /// <summary>
        /// Counterpart for the ExServer tile, sharing bExScheduleNow with
        /// ExchangeServer_PreviewMouseDown. The dialog opens only when App.progressWindow is set.
        /// </summary>
        private void ExchangeScheduleNow_Click(object sender, RoutedEventArgs e)
        {
            if (this.bExScheduleNow == false)
            {
                this.bExScheduleNow = true;
                ExchangeServerStripe.Visibility = Visibility.Collapsed;
                if (App.esBackupSetView == null)
                {
                    App.esBackupSetView = new Advanced_Backup.ExServerBackupSetView();
                }
                if (App.progressWindow != null)
                {
                    App.esBackupSetView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    App.esBackupSetView.Owner = App.progressWindow;
                    App.esBackupSetView.ShowInTaskbar = false;
                    App.esBackupSetView.ShowDialog();
                    App.esBackupSetView = null;
                }
                this.RefreshScheduleText();
                this.bExScheduleNow = false;
            }
        }

        /// <summary>
        /// Checks bExBrickScheduleNow, which BrickLevel_PreviewMouseDown holds true while its own
        /// dialog is open. ExchangeBrickLevelStripe is collapsed before the dialog.
        /// </summary>
        private void ExBrickScheduleNow_Click(object sender, RoutedEventArgs e)
        {
            if (this.bExBrickScheduleNow == false)
            {
                ExchangeBrickLevelStripe.Visibility = Visibility.Collapsed;
                if (App.blBackupSetView == null)
                {
                    App.blBackupSetView = new Advanced_Backup.ExServerBrickLevelBackupSetView();
                }
                if (App.progressWindow != null)
                {
                    App.blBackupSetView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    App.blBackupSetView.Owner = App.progressWindow;
                    App.blBackupSetView.ShowInTaskbar = false;
                    App.blBackupSetView.ShowDialog();
                    App.blBackupSetView = null;
                }
                this.RefreshScheduleText();
                this.bExBrickScheduleNow = false;
            }
        }

        /// <summary>
        /// Same entry point as Restorebutton_Click, so both buttons reuse the one restore browser.
        /// </summary>
        private void StartRestore_Click(object sender, RoutedEventArgs e)
        {
            this.RestoreClick();
        }

        /// <summary>
        /// Hover swaps for the close and minimize images. The matching leave handlers restore the
        /// plain images.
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

        /// <summary>
        /// Same as AdvancedViewLogButton_Click and shares App.logViewWindow with it, so only one
        /// log view opens from either button.
        /// </summary>
        private void SQLViewLogs_Click(object sender, RoutedEventArgs e)
        {
            if (App.logViewWindow == null)
            {
                App.logViewWindow = new LogView(1);
                App.logViewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (App.progressWindow != null)
                {
                    App.logViewWindow.Owner = App.progressWindow;
                    App.logViewWindow.ShowInTaskbar = false;
                }
                App.logViewWindow.ShowDialog();
                App.logViewWindow = null;
            }
        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is no longer down by the
        /// time it runs. That case is logged instead of leaving the handler with an exception.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception in ProgressView, while Window_MouseLeftButtonDown] " + ex.Message);
            }
        }

        /// <summary>
        /// Resets the advanced status area on App.progressWindow, not on this instance, then makes
        /// sure a pipe server and the service are running. Unlike StartBackupButton_Click, it
        /// writes no settings and sends no event. It only starts what is missing.
        /// </summary>
        private void RestartBackupButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            App.progressWindow.RestartBackupButton.Visibility = System.Windows.Visibility.Collapsed;
            App.progressWindow.AdvancedViewLogButton.Visibility = System.Windows.Visibility.Collapsed;
            App.progressWindow.AdvancedIntializeTB.Text = string.Empty;
            App.progressWindow.AlertImage.Visibility = System.Windows.Visibility.Collapsed;

            // Same static-handle check as StartBackupButton_Click, so a pipe server that is
            // already running is reused.
            if (NamedPipeServer.hPipe == IntPtr.Zero)
            {
                NamedPipeServer nc = new NamedPipeServer();
                nc.PipeName = @"\\.\pipe\TwoTierBackupPipe";
                nc.Start();
            }

            // The service is started only when IsServiceRunning reports it stopped, and only that
            // start is logged.
            if (!App.IsServiceRunning())
            {
                App.StartAllaRiaservice();
                LogWriter.MakeLogEntry("[Vault Service][ " + DateTime.Now.ToString() + " ] [service Started - RestartBackupButton] ");
            }
        }

    }
}
