using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using VelveMex.Advanced_Backup;
using Common = RSyncTray.ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter;

namespace RSyncTray
{
    /// <summary>
    /// The tray program's start and its shared state. There is no main window: the program lives
    /// in its notification-area icon and ends only through the menu's Quit (ShutdownMode is
    /// OnExplicitShutdown in App.xaml).
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The backup engine service at the other end of the pipe TwoTierBackupPipe.</summary>
        public const string ServiceName = "AllaRiaService";
        /// <summary>The SQL helper service (EvteTec): lists the SQL Server databases while it starts.</summary>
        public const string SQLServiceName = "EvteTec";
        static readonly TimeSpan ServiceWaitTime = TimeSpan.FromSeconds(30);

        public static UserInfo user;
        public static NotifyIcon notifyIcon;
        public static List<ExcludeList> IncludeList = new List<ExcludeList>();
        public static List<ExcludeList> FullPathExcludeList = new List<ExcludeList>();
        public static List<ExcludeList> PartialPathExcludeList = new List<ExcludeList>();

        public static ProgressView progressWindow;
        public static LogView logViewWindow;
        public static RestoreBrowser restoreBrowserWindow;
        public static PreferencesView preferenceWindow;
        public static ExServerBackupSetView esBackupSetView;
        public static ExServerBrickLevelBackupSetView blBackupSetView;
        public static SQLBackupSetView sqlBackupSetView;

        // Backup set name -> schedule text, per backup kind.
        public static Dictionary<string, string> BLScheduleInfo = new Dictionary<string, string>();
        public static Dictionary<string, string> ESScheduleInfo = new Dictionary<string, string>();
        public static Dictionary<string, string> SQLScheduleInfo = new Dictionary<string, string>();
        // Handed from the schedule editors to the set lists.
        public static string BLBksetname = string.Empty, ESBksetname = string.Empty, SQLBksetname = string.Empty;
        public static string BLSchTime = string.Empty, ESSchTime = string.Empty, SQLSchTime = string.Empty;
        public static bool bESBackupNow, bBLBackupNow, bSQLBackupNow;

        public static string strInprogressBackupsetname = string.Empty;
        public static string strInprogressSQLBackupsetname = string.Empty;
        public static bool isESBLRestoreOpen, isSQLRestoreOpen, isExSRestoreOpen;
        public static bool bAborted;
        /// <summary>Set by ExchangeOperationTypeView: contains "Full server" or "Brick level", or neither.</summary>
        public static string BackupType = string.Empty;
        public static bool exchangeServerpresent, ExchangeServerCheckBL;
        public static string UploadedSize = string.Empty, CompletedFileCount = string.Empty;
        /// <summary>Set by StartAllaRiaSQLservice when the SQL service failed to list the databases.</summary>
        public static bool IsSQLServiceCrashed;

        /// <summary>
        /// Takes the last signed-in user from the stored settings (so the login form finds its
        /// remembered fields under that user), then puts the tray icon with its menu up as logout
        /// leaves it: nobody is logged in at start.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            user = new UserInfo();
            user.username = Common.GetUsernameFromCommonConfig() ?? string.Empty;
            user.moduleName = Common.GetmoduleName() ?? string.Empty;
            user.ipAddress = Common.GetipAddress() ?? string.Empty;
            user.portNumber = Common.GetportNumber() ?? string.Empty;

            new SysTrayPopup().LaunchNotifyIconForTray();
            NotifyIcon.notifyIcon.Icon = NotifyIcon.FromImageSource("/Resources/belraRo_logout.ico");
            notifyIcon.ShowLoggedOutMenu();
            Common.WriteLoginButtonClick("0");
            LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] [Tray started]");
        }

        public static bool IsServiceRunning() { return IsRunning(ServiceName); }
        public static void StartAllaRiaservice() { ChangeService(ServiceName, true); }
        public static bool StopAllaRiaService() { return ChangeService(ServiceName, false); }

        public static bool IsSQLServiceRunning() { return IsRunning(SQLServiceName); }
        public static bool StopAllaRiaSQLService() { return ChangeService(SQLServiceName, false); }

        /// <summary>
        /// Returns once the SQL service runs. It lists the databases while it starts and reports
        /// running only after that, so a service that did not come up, or came up without writing
        /// sqlOutput.txt, has failed: IsSQLServiceCrashed tells SQLLoginView to stop waiting.
        /// </summary>
        public static void StartAllaRiaSQLservice()
        {
            bool started = ChangeService(SQLServiceName, true);
            IsSQLServiceCrashed = !started || !File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\sqlOutput.txt");
        }

        private static bool IsRunning(string name)
        {
            try
            {
                using (ServiceController sc = new ServiceController(name))
                {
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                // Not installed.
                return false;
            }
        }

        /// <summary>
        /// Starts or stops a service and waits while it is starting or stopping; true when it is
        /// then running (or stopped). A service that fails while starting ends stopped: false.
        /// </summary>
        private static bool ChangeService(string name, bool start)
        {
            ServiceControllerStatus wanted = start ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            ServiceControllerStatus pending = start ? ServiceControllerStatus.StartPending : ServiceControllerStatus.StopPending;
            try
            {
                using (ServiceController sc = new ServiceController(name))
                {
                    if (sc.Status != wanted)
                    {
                        if (start) sc.Start(); else sc.Stop();
                        DateTime until = DateTime.Now + ServiceWaitTime;
                        do
                        {
                            Thread.Sleep(250);
                            sc.Refresh();
                        }
                        while (sc.Status == pending && DateTime.Now < until);
                    }
                    return sc.Status == wanted;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + (start ? "Start " : "Stop ") + name + "] " + ex.Message);
                return false;
            }
        }

        /// <summary>Gives the current user full access to the file (the rsync password file, read by the rsync programs the tray starts as that user). Other rights are only those it inherits from the user's data folder.</summary>
        public static bool SetFileAccessControl(string filePath)
        {
            try
            {
                FileSecurity security = File.GetAccessControl(filePath);
                security.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(filePath, security);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [SetFileAccessControl] " + ex.Message);
                return false;
            }
        }
    }
}
