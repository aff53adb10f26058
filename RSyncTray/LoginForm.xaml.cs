/*
 * Collects a username, a password and, when the device can't be found by host name, a typed IPv4
 * address, then checks the credentials by running the bundled rsync_l.exe in list-only mode
 * against the user's backup module and watching its output. LoginPopup_Loaded pings a fixed host
 * name and either hides the address boxes or refills them from saved settings. The login click
 * validates input, writes the password to a per-user temp file and calls AuthenticateUser, which
 * runs IsValidUser and then reads authResult. authResult and dataReceived are shared between the
 * stream handlers, which run off the UI thread, and the polling loop. On success the settings are
 * saved, default backup lists are written, tray menu items are enabled and the pipe server is
 * started.
 */
using Aga.Controls.Tree;
using Loya.Dameer;
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Configuration;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Windows.Threading;
using ExcludeNode = Aga.Controls.Tree.Node;
using ExcludeTreeViewAdv = Aga.Controls.Tree.TreeViewAdv;
using Common = RSyncTray.ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter;
namespace RSyncTray
{
    /// <summary>
    /// Interaction logic for LoginForm.xaml
    /// </summary>

    public partial class LoginForm : Window
    {
        /// <summary>
        /// Mirrors the Remember me box: LoginPopup_Loaded reads it from settings, the Checked and
        /// Unchecked handlers update it, and a successful login writes it back.
        /// </summary>
        public bool RememberMeEnabled = false;
        /// <summary>
        /// Set by either stream handler whenever a line arrives and cleared by the polling loop in
        /// IsValidUser on each second it sees it, so it measures silence rather than total output.
        /// It is written on the process reader threads and read on the UI thread.
        /// </summary>
        public bool dataReceived = false;
        public LoginForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Device address: LoginPopup_Loaded fills it from the ping result when it hides the
        /// address boxes, and the login click rebuilds it from the four octet boxes when they are
        /// visible.
        /// </summary>
        public string IP = string.Empty;
        /// <summary>
        /// Clears the status message three seconds after a failed attempt; AuthenticateUser arms it
        /// and AuthStatusTimer_Tick stops it.
        /// </summary>
        DispatcherTimer AuthStatusTimer = new DispatcherTimer();
        /// <summary>
        /// Result text that AuthenticateUser inspects: an "auth failed" line from standard error,
        /// "Login Successful" from standard output, or "rsync time out" from the polling loop. It
        /// is reset at the start of every login click so that an earlier attempt can't decide the
        /// next one.
        /// </summary>
        public string authResult = string.Empty;

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            authResult = string.Empty;
            UserInfo userInfo = new UserInfo();
            bool isLoginAllowed = false;
            // Validation runs in the order username, password, address. The first missing value
            // sets the status text and leaves isLoginAllowed false, so no process is started.
            if (string.IsNullOrEmpty(UsernameField.Text))
            {
                this.AuthStatus.Text = "Enter your username";
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + "Username missing. Login Unsuccesful" + "]");
            }
            else
            {
                userInfo.username = UsernameField.Text;
                // The module path is "backup/" plus the username; for example, user "alpha" gives
                // "backup/alpha", which is the same path IsValidUser lists.
                userInfo.moduleName = "backup/" + userInfo.username;
                if (string.IsNullOrEmpty(PasswordField.Password))
                {
                    this.AuthStatus.Text = "Enter your password";
                    LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + "Password missing. Login Unsuccesful" + "]");

                }
                else
                {
                    userInfo.password = PasswordField.Password;
                    // Visible address boxes mean the ping in LoginPopup_Loaded did not reach the
                    // device, so all four octets are required. Otherwise the IP found at load time
                    // is used as it is.
                    if (IpBox.Visibility == Visibility.Visible)
                    {
                        if (!TextOctet1.Text.Equals(string.Empty) && !TextOctet2.Text.Equals(string.Empty) && !TextOctet3.Text.Equals(string.Empty) && !TextOctet4.Text.Equals(string.Empty))
                        {
                            this.IP = TextOctet1.Text + "." + TextOctet2.Text + "." + TextOctet3.Text + "." + TextOctet4.Text;
                            // An address outside the octet ranges is logged and leaves
                            // isLoginAllowed false.
                            if (IsIpV4AddressValid(IP))
                            {
                                userInfo.ipAddress = IP;
                                isLoginAllowed = true;
                                LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] [" + "IP Address: " + IP + "]");
                            }
                            else
                            {
                                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + "Invalid IP Address. Login Unsuccesful" + "]");
                            }
                        }
                        else
                        {
                            this.AuthStatus.Text = "Enter IP address of BriveDor Vault Device";
                            LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + "IP Address missing. Login Unsuccesful" + "]");
                        }
                    }
                    else
                    {
                        userInfo.ipAddress = IP;
                        isLoginAllowed = true;
                        LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] [" + "IP Address: " + IP + "]");
                    }
                }
            }
            // The port is set on every path, including failed validation, because userInfo is only
            // saved after authentication succeeds.
            userInfo.portNumber = "873";
            // The name is stored before authentication, and the failure branch below clears it
            // again.
            App.user.username = userInfo.username;
            if (isLoginAllowed)
            {
                if (this.AuthenticateUser(userInfo))
                {
                    // Removes the settings file kept in the folder without the user name before
                    // the per-user values are written through Common.
                    if (File.Exists(PathOfConfigFiles.ApplicationdataFolderWithOutUsername() + "\\UserDetails.config"))
                    {
                        File.Delete(PathOfConfigFiles.ApplicationdataFolderWithOutUsername() + "\\UserDetails.config");
                    }
                    LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + "Username: " + App.user.username + " IP: " + userInfo.ipAddress);

                    Common.WriteUsername(userInfo.username);
                    Common.WritePassword(userInfo.password);
                    Common.WritemoduleName(userInfo.moduleName);
                    Common.WriteportNumber(userInfo.portNumber);
                    Common.WriteipAddress(userInfo.ipAddress);
                    Common.WriteUsernameToCommonConfig(userInfo.username);
                    RememberMeEnabled = Convert.ToBoolean(RememberMeBox.IsChecked);
                    Common.WriteRememberMeChecked(RememberMeEnabled.ToString());

                    Common.WriteLoggedIn("0");
                    Common.WriteLoginButtonClick("1");

                    // Logging and the backup lists are set up before the tray switches to its
                    // logged-in menu and icon.
                    LogWriter.CreateCurrentDayLog();
                    ConfigureUserPreferences();
                    NotifyIcon.LoginLogoutMenuItem.Text = "Logout";
                    // The tray menu takes System.Drawing images, so the WPF resource is converted
                    // through FromImageSourceToBitmap.
                    NotifyIcon.LoginLogoutMenuItem.Image = FromImageSourceToBitmap("/Resources/BriveDorVault_logout.png");
                    NotifyIcon.LoginLogoutMenuItem.Font = new System.Drawing.Font(NotifyIcon.LoginLogoutMenuItem.DropDown.Font, System.Drawing.FontStyle.Regular);
                    NotifyIcon.notifyIcon.Icon = NotifyIcon.FromImageSource("/Resources/BriveDorVault_ico.ico");
                    if (App.progressWindow != null)
                    {
                        App.progressWindow.UsernameField.Text = App.user.username;
                        App.progressWindow.StartBackupButton.Visibility = Visibility.Visible;
                        App.progressWindow.Pausebutton.Visibility = Visibility.Hidden;
                        App.progressWindow.Restorebutton.Visibility = Visibility.Hidden;
                        App.progressWindow.ProgressBlock.Visibility = Visibility.Hidden;
                    }
                    try
                    {
                        // Writes the per-user app data folder, with a trailing backslash, as
                        // UTF-16 text into IBLocalAppPath.txt beside the running assembly, then
                        // creates its IBCOMMON subfolder. A failure here is only logged, and the
                        // login still completes.
                        string tempFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\IBLocalAppPath.txt";
                        string text = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\";
                        File.WriteAllText(tempFilePath, text, Encoding.Unicode);
                        Directory.CreateDirectory(text + "IBCOMMON");
                    }
                    catch (Exception ex)
                    {
                        LogWriter.MakeLogEntry("[IBLocalAppPath][ " + DateTime.Now.ToString() + " ] " + ex.ToString());
                    }
                    // The window is hidden rather than closed, so this instance stays usable.
                    this.Hide();
                    App.notifyIcon.PreferenceMenuItem.Enabled = true;
                    App.notifyIcon.StatusMenuItem.Enabled = true;
                    App.notifyIcon.QuitMenuItem.Enabled = true;
                    App.notifyIcon.ViewLogMenuItem.Enabled = true;
                    PreferencesView.SendEventToService();
                    AuthStatus.Text = "";
                    // A zero handle means no pipe is open yet, so a server is only started while
                    // none holds a handle, and a repeated login does not open a second one.
                    if (NamedPipeServer.hPipe == IntPtr.Zero)
                    {
                        NamedPipeServer namedPipeServer = new NamedPipeServer();
                        namedPipeServer.PipeName = @"\\.\pipe\TwoTierBackupPipe";
                        namedPipeServer.Start();
                    }

                }
                else
                {
                    // On failure the temporary password file written by WritePasswordIntoFile is
                    // removed and the stored name cleared, so a failed attempt leaves no logged-in
                    // user.
                    if (File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass"))
                    {
                        File.Delete(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass");
                    }
                    App.user.username = string.Empty;
                    if (App.progressWindow != null)
                    {
                        App.progressWindow.ProgressBlock.Text = "You are logged out! Login to see the logs/backup";
                    }
                }
            }
        }

        /// <summary>
        /// Starts the backup service only when it is not already running, setting service
        /// permissions first. It is static, so it can be called without a login window.
        /// </summary>
        public static void LaunchVaultService()
        {
            if (App.IsServiceRunning() == false)
            {
                XMLINFO.SetServicePermissions();
                App.StartAllaRiaservice();
                LogWriter.MakeLogEntry("[Vault Service][ " + System.DateTime.Now.ToString() + " ] [" + "Service Started - Regular backup" + "] ");
            }
        }

        /// <summary>
        /// Each failed attempt subscribes this handler again, so after clearing the text it
        /// unsubscribes itself, leaving one call per armed timer.
        /// </summary>
        private void AuthStatusTimer_Tick(object sender, EventArgs e)
        {
            this.AuthStatus.Text = string.Empty;
            AuthStatusTimer.Stop();
            AuthStatusTimer.Tick -= new EventHandler(AuthStatusTimer_Tick);
        }

        /// <summary>
        /// Returns true only when IsValidUser completes and authResult contains "Login Successful",
        /// in which case userInfo becomes App.user. The checks run in the order auth failure,
        /// time-out, success. Any other text, including an empty result when rsync printed nothing,
        /// is shown as invalid credentials. Exceptions are logged and count as failure.
        /// </summary>
        private bool AuthenticateUser(UserInfo userInfo)
        {
            try
            {
                // The password file must exist before IsValidUser runs, because that method sets
                // the file's access rights and passes its path to rsync.
                this.WritePasswordIntoFile();
                // IsValidUser blocks the UI thread until the process ends or stalls, so the cursor
                // shows a wait state during that time.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                Process authProcess = new Process();
                if (this.IsValidUser(authProcess, userInfo))
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    LogWriter.MakeLogEntry("[RESULT][ " + System.DateTime.Now.ToString() + " ] [" + "Authentication Result: " + authResult + "] ");

                    if (authResult.Contains("auth failed"))
                    {
                        AuthStatus.Text = "Invalid credentials";
                        if (AuthStatusTimer != null)
                        {
                            AuthStatusTimer.Interval = TimeSpan.FromMilliseconds(3000);
                            AuthStatusTimer.IsEnabled = true;
                            AuthStatusTimer.Tick += new EventHandler(AuthStatusTimer_Tick);
                        }
                        return false;
                    }
                    else if (authResult.Contains("rsync time out"))
                    {
                        AuthStatus.Text = "Could not connect to BriveDor Vault. Try again";
                        if (AuthStatusTimer != null)
                        {
                            AuthStatusTimer.Interval = TimeSpan.FromMilliseconds(3000);
                            AuthStatusTimer.IsEnabled = true;
                            AuthStatusTimer.Tick += new EventHandler(AuthStatusTimer_Tick);
                        }
                        return false;
                    }
                    else if (authResult.Contains("Login Successful"))
                    {
                        // App.user is replaced only here; the caller then saves the same values to
                        // settings.
                        App.user = userInfo;
                        if (App.progressWindow != null)
                        {
                            App.progressWindow.ProgressBlock.Text = "Protect all your data locally to BriveDor Vault";
                            App.progressWindow.Show();
                            App.progressWindow.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        AuthStatus.Text = "Invalid credentials";
                        if (AuthStatusTimer != null)
                        {
                            AuthStatusTimer.Interval = TimeSpan.FromMilliseconds(3000);
                            AuthStatusTimer.IsEnabled = true;
                            AuthStatusTimer.Tick += new EventHandler(AuthStatusTimer_Tick);
                        }
                        return false;

                    }
                }
                else
                {
                    // IsValidUser returns false only when it cannot set access on the password
                    // file. Process errors are logged inside it and still return true, so
                    // authResult decides.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    AuthStatus.Text = "Error in Login";
                    return false;
                }
            }
            catch (Exception e)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [" + "Exception - Login Failed" + "] [ " + e.Message + " ]");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens a relative path from the application's resources and builds a System.Drawing
        /// Bitmap from its stream for the WinForms tray menu.
        /// </summary>
        private static System.Drawing.Bitmap FromImageSourceToBitmap(string imageSource)
        {
            return new System.Drawing.Bitmap(System.Windows.Application.GetResourceStream(new Uri(imageSource, UriKind.Relative)).Stream);

        }

        /// <summary>
        /// Builds the Cygwin-style --password-file value. For example, "C:\Data\temp\pass" loses
        /// its colon to give "C\Data\temp\pass", and with the slashes flipped becomes
        /// "\"/cygdrive/C/Data/temp/pass". The opening quote is closed by the quote that
        /// IsValidUser appends.
        /// </summary>
        private string GetRsyncPassword()
        {
            string passLocation = (PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass").Replace(":", "");
            passLocation = "\"/cygdrive/" + passLocation.Replace("\\", "/");
            return passLocation;


        }


        /// <summary>
        /// Runs on a reader thread for each standard error line, and a null Data marks the end of
        /// the stream. Every error line counts as activity for the time-out and posts a failure
        /// message to the progress window through the dispatcher, but only lines containing "auth
        /// failed" change authResult.
        /// </summary>
        private void proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            string line = e.Data;
            if (e.Data != null)
            {
                this.dataReceived = true;
                if (e.Data.Contains("auth failed"))
                {
                    this.authResult = e.Data;
                    LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [" + "Login Failed" + "] [ " + e.Data + " ]");

                }
                if (App.progressWindow != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        App.progressWindow.ProgressBlock.Text = "Login Failed. Try again later.";
                        App.notifyIcon.Text = "Login Failed";
                    }));
                }

            }

        }
        /// <summary>
        /// Runs on a reader thread for each standard output line. After trimming, runs of spaces
        /// become '|' before splitting, so a listing line of five or more space-separated fields
        /// yields its name as field 4. Any trimmed line that still contains a space sets authResult
        /// to "Login Successful", while a one-word line only counts as activity.
        /// </summary>
        private void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                string line = e.Data;
                if (line != null)
                {
                    line = line.Trim();
                    dataReceived = true;
                    Regex re = new Regex(@"[ ]{1,}", RegexOptions.None);
                    line = re.Replace(line, @"|");
                    if (line.Contains('|'))
                    {
                        string[] fileAttrs = line.Split('|');
                        // Field 4 is the name column; the "." entry that names the listed
                        // directory itself is skipped.
                        if (fileAttrs.Count() > 4 && !fileAttrs[4].Equals("."))
                        {
                            string fileName = fileAttrs[4];
                            bool isFile = fileAttrs[0].StartsWith("d");
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                            }));
                        }
                        this.authResult = "Login Successful";
                    }
                }
            }
            catch (Exception ex)
            {
                // A parsing error is logged, and authResult keeps whatever it held before.
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [" + "Output Parsing Error" + "] [ " + ex.Message + " ]");
            }
        }

        /// <summary>
        /// Recreates the temp folder and replaces any old password file with the current
        /// PasswordField contents. Closing the writer in finally releases the file before rsync
        /// opens it.
        /// </summary>
        private void WritePasswordIntoFile()
        {
            Directory.CreateDirectory(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\");
            string filePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass";
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            StreamWriter writer = File.CreateText(filePath);
            try
            {
                writer.Write(PasswordField.Password);
            }
            finally
            {

                writer.Close();
            }


        }

        /// <summary>
        /// Launches rsync_l.exe from the application folder in list-only mode and blocks until it
        /// exits or stalls, leaving the verdict in authResult.
        /// </summary>
        private bool IsValidUser(Process authProcess, UserInfo userInfo)
        {
            try
            {
                string filePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass";
                try
                {
                    // Give the restore privilege.
                    PRIVILEGEENABLED.GiveRestorePrivilege();
                    // Give the current user access on "filePath".
                    if (!App.SetFileAccessControl(filePath))
                    {
                        // Failed in setting the current user's access on "filePath".
                        return false;
                    }
                }

                catch (Exception e)
                {
                    // A privilege or access exception is only logged, and the listing still runs.
                    LogWriter.MakeLogEntry("[Privilege ERROR][ " + System.DateTime.Now.ToString() + " ] [" + e.ToString() + "]");
                }
                // Quotes are stripped from the name because the remote path is wrapped in quotes.
                // For user "alpha" the arguments read --list-only
                // --password-file="/cygdrive/.../temp/pass" "alpha@<address>::backup/alpha/".
                string remoteUser = UsernameField.Text.Replace("\"", string.Empty);
                string args = " --list-only --password-file=" + GetRsyncPassword() + "\" \"" + remoteUser + "@" + userInfo.ipAddress + @"::backup/" + remoteUser + "/\"";
                LogWriter.MakeLogEntry(DateTime.Now.ToString() + " Rsync_l arguements " + args);
                // Redirecting both streams with UTF-8 and no window requires UseShellExecute to be
                // false.
                authProcess = Process.Start(new ProcessStartInfo()
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8,
                    CreateNoWindow = true,
                    Arguments = args,

                    FileName = AppDomain.CurrentDomain.BaseDirectory + "rsync_l.exe"
                });
                authProcess.ErrorDataReceived += new DataReceivedEventHandler(proc_ErrorDataReceived);
                authProcess.OutputDataReceived += new DataReceivedEventHandler(proc_OutputDataReceived);
                // Asynchronous reading starts after the handlers are attached. From here on, lines
                // arrive on other threads while this loop polls.
                authProcess.BeginOutputReadLine();
                authProcess.BeginErrorReadLine();
                // Counts consecutive one-second ticks without output. For example, a silent
                // process pushes the count to 61 at about the 61st second and is abandoned there,
                // while any line in between resets the count to 0.
                int noDataCount = 0;
                while (!authProcess.HasExited)
                {
                    Thread.Sleep(1000);
                    if (!this.dataReceived) { noDataCount++; }
                    else { noDataCount = 0; this.dataReceived = false; }
                    if (noDataCount > 60)
                    {
                        // Stops both reads so that late lines no longer reach the handlers and
                        // change authResult.
                        authProcess.CancelErrorRead();
                        authProcess.CancelOutputRead();
                        authResult = "rsync time out";
                        MessageBoxResult result = MessageBox.Show("Login failed. Try again.", "BriveDor Vault", MessageBoxButton.OK);
                        LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [" + "Timeout error. Listing Failed" + "]");
                        Hide();
                        break;
                    }
                    authProcess.Refresh();
                }
                // After exit, WaitForExit() also waits until the output handlers have seen every
                // line, so authResult is complete; the handlers post to the UI thread and do not block.
                if (authProcess.HasExited)
                    authProcess.WaitForExit();
                authProcess.Close();
            }
            catch (Exception e)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [" + "Exception at IsValidUser - Login Failed" + "] [ " + e.Message + " ]");
            }
            return true;
        }



        /// <summary>
        /// Loads the saved include and exclude lists. When both the include list and the full-path
        /// exclude list are empty, the Pictures and Documents folders are added to the include
        /// list. An empty full-path exclude list gets the system drive root, for example "C:\" when
        /// Windows lives on C. Both checks run before anything is added, then all the lists and the
        /// partial-path patterns are written back.
        /// </summary>
        private void ConfigureUserPreferences()
        {
            UserInfoXMLProcessor.deserializeExcludeListFromXML();
            if (App.IncludeList.Count < 1 && App.FullPathExcludeList.Count == 0)
            {
                ExcludeList item = new ExcludeList();
                item.FullName = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                App.IncludeList.Add(item);
                ExcludeList item2 = new ExcludeList();
                item2.FullName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                App.IncludeList.Add(item2);
            }
            if (App.FullPathExcludeList.Count < 1)
            {
                ExcludeList item3 = new ExcludeList();
                item3.FullName = Path.GetPathRoot(Environment.SystemDirectory);
                App.FullPathExcludeList.Add(item3);
            }
            
            UserInfoXMLProcessor.writeExcludeListInXML(App.FullPathExcludeList, App.IncludeList, App.PartialPathExcludeList);
            UserInfoXMLProcessor.writeExcludePatternList(App.PartialPathExcludeList);


            App.notifyIcon.Text = "BriveDor Vault";
            LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [" + "User Preferences Loaded" + "]");
        }
        /// <summary>
        /// A closed WPF window can't be shown again, so the tray's reference is cleared and a new
        /// LoginForm is needed next time.
        /// </summary>
        private void CloseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            App.notifyIcon.loginWindow = null;
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            App.notifyIcon.loginWindow = null;
        }
        /// <summary>
        /// The setting is saved as soon as the box changes, not only on login. Setting IsChecked in
        /// LoginPopup_Loaded also runs this handler and writes "True".
        /// </summary>
        private void RememberMeBox_Checked(object sender, RoutedEventArgs e)
        {
            RememberMeEnabled = true;
            Common.WriteRememberMeChecked(RememberMeEnabled.ToString());

        }

        private void RememberMeBox_Unchecked(object sender, RoutedEventArgs e)
        {
            RememberMeEnabled = false;
            Common.WriteRememberMeChecked(RememberMeEnabled.ToString());

        }
        /// <summary>
        /// Puts the caret in the username field each time the window is activated.
        /// </summary>
        private void LoginPopup_Activated(object sender, EventArgs e)
        {
            UsernameField.Focus();

        }

        /// <summary>
        /// Fills the form from saved settings and the ping result. With Remember me on and a saved
        /// username, the password is restored; a successful ping then stores the new address, hides
        /// the address boxes and shrinks the window to 380, while a failed ping refills the boxes
        /// from the saved address and uses 450. With Remember me off, only a successful ping is
        /// used. A setting that is not "True" or "False" throws, and the exception is only logged.
        /// </summary>
        private void LoginPopup_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RememberMeEnabled = Convert.ToBoolean(Common.GetRememberMeChecked());
                string fetchedIP = TryToFetchIP();
                LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] [" + "Final  IP address value: " + fetchedIP + " ]");
                if (RememberMeEnabled)
                {
                    UsernameField.Text = Common.GetUsername();

                    if (!UsernameField.Text.Equals(string.Empty))
                    {
                        this.PasswordField.Password = Common.GetPassword();
                        if (!fetchedIP.Equals("error"))
                        {
                            Common.WriteipAddress(fetchedIP);
                            this.IP = fetchedIP;
                            IpBox.Visibility = Visibility.Collapsed;
                            LoginPopup.Height = 380;
                        }
                        else
                        {
                            string savedIp = Common.GetipAddress();
                            if (savedIp != null)
                            {
                                // Only a saved value with exactly four dot-separated parts fills
                                // the boxes. The parts are not range-checked here;
                                // IsIpV4AddressValid checks them on login.
                                string[] octets = savedIp.Split('.');
                                if (octets != null)
                                {
                                    if (octets.Count() == 4)
                                    {
                                        TextOctet1.Text = octets[0];
                                        TextOctet2.Text = octets[1];
                                        TextOctet3.Text = octets[2];
                                        TextOctet4.Text = octets[3];
                                    }
                                }
                            }
                            else
                            {
                                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + " GetipAddress is null from Configuration file" + "]");
                            }
                            LoginPopup.Height = 450;
                        }
                        RememberMeBox.IsChecked = true;
                    }
                    else
                    {
                        this.PasswordField.Password = this.TextOctet1.Text = this.TextOctet2.Text = this.TextOctet3.Text = this.TextOctet4.Text = string.Empty;
                    }
                }
                else
                {
                    if (!fetchedIP.Equals("error"))
                    {
                        this.PasswordField.Password = string.Empty;
                        Common.WriteipAddress(fetchedIP);
                        this.IP = fetchedIP;
                        IpBox.Visibility = Visibility.Collapsed;
                        LoginPopup.Height = 380;
                    }
                    else
                    {
                        this.PasswordField.Password = this.TextOctet1.Text = this.TextOctet2.Text = this.TextOctet3.Text = this.TextOctet4.Text = string.Empty;
                    }

                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + " Exception in LoginPopup_Loaded" + "]");
            }

        }
        /// <summary>
        /// Rejects null or empty input. Otherwise surrounding whitespace is trimmed, and the regex
        /// must match the whole string.
        /// </summary>
        public static bool IsIpV4AddressValid(string address)
        {
            if (string.IsNullOrEmpty(address))
                return false;

            return validIpV4AddressRegex.IsMatch(address.Trim());
        }
        /// <summary>
        /// Requires exactly four octets, each 0–255 with no leading zero. For example, "7", "42",
        /// "199", "249" and "255" pass, while "256" and "07" fail.
        /// </summary>
        private static readonly Regex validIpV4AddressRegex =
        new Regex("^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$",
            RegexOptions.IgnoreCase);


        /// <summary>
        /// Pings the vault device by its host name to get its local IP address.
        /// </summary>
        private string TryToFetchIP()
        {
            try
            {
                Ping pingSender = new Ping();
                // Sends one echo request to a host name that must resolve; a name that doesn't
                // resolve throws, and the catch returns "error". Callers compare against the
                // literal "error", not null.
                PingReply reply = pingSender.Send("BriveDorVault");
                if (reply.Status.ToString().Equals("Success"))
                {
                    LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString() + " ] [" + "ping result success: " + reply.Address.ToString() + " ]");
                    return reply.Address.ToString();
                }
                else
                {
                    LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + "ping result failed" + "]");
                    return "error";
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [" + "exception while pinging vault." + "]");
                return "error";
            }
        }
        /// <summary>
        /// Limits the box to digits, Backspace and Delete by marking every other key Handled, so
        /// arrows and Tab never reach the box. Tab is handled here as well, and focus is moved by
        /// hand: Tab, or any key but Backspace while the box already holds three characters, such
        /// as "255", moves focus to the second box.
        /// </summary>
        private void TextOctet1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int k = (int)e.Key;
            if (((k == (int)Key.Tab) || (TextOctet1.Text.Length == 3))
                || ((e.Key == Key.NumPad0) & (e.Key == Key.NumPad1) & (e.Key == Key.NumPad2) & (e.Key == Key.NumPad3) & (e.Key == Key.NumPad4)
                & (e.Key == Key.NumPad5) & (e.Key == Key.NumPad6) & (e.Key == Key.NumPad7) & (e.Key == Key.NumPad8) & (e.Key == Key.NumPad9)
                & (e.Key == Key.D0) & (e.Key == Key.D1) & (e.Key == Key.D2) & (e.Key == Key.D3) & (e.Key == Key.D4)
                & (e.Key == Key.D5) & (e.Key == Key.D6) & (e.Key == Key.D7) & (e.Key == Key.D8) & (e.Key == Key.D9)))
            {
                if (k != (int)Key.Back)
                {
                    TextOctet2.Focus();
                }
            }
            e.Handled = !(((k >= (int)Key.D0) && (k <= (int)Key.D9)) || (k >= (int)Key.NumPad0 && k <= (int)Key.NumPad9) || (k == (int)Key.Back) || (k == (int)Key.Delete));
        }

        /// <summary>
        /// Same rules as the first box, but focus moves to the third box.
        /// </summary>
        private void TextOctet2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int k = (int)e.Key;
            if (((k == (int)Key.Tab) || (TextOctet2.Text.Length == 3))
                || ((e.Key == Key.NumPad0) & (e.Key == Key.NumPad1) & (e.Key == Key.NumPad2) & (e.Key == Key.NumPad3) & (e.Key == Key.NumPad4)
                & (e.Key == Key.NumPad5) & (e.Key == Key.NumPad6) & (e.Key == Key.NumPad7) & (e.Key == Key.NumPad8) & (e.Key == Key.NumPad9)
                & (e.Key == Key.D0) & (e.Key == Key.D1) & (e.Key == Key.D2) & (e.Key == Key.D3) & (e.Key == Key.D4)
                & (e.Key == Key.D5) & (e.Key == Key.D6) & (e.Key == Key.D7) & (e.Key == Key.D8) & (e.Key == Key.D9)))
            {
                if (k != (int)Key.Back)
                {
                    TextOctet3.Focus();
                }
            }
            e.Handled = !(((k >= (int)Key.D0) && (k <= (int)Key.D9)) || (k >= (int)Key.NumPad0 && k <= (int)Key.NumPad9) || (k == (int)Key.Back) || (k == (int)Key.Delete));
        }
        /// <summary>
        /// Same rules again, but focus moves to the fourth box.
        /// </summary>
        private void TextOctet3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int k = (int)e.Key;
            if (((k == (int)Key.Tab) || (TextOctet3.Text.Length == 3))
                || ((e.Key == Key.NumPad0) & (e.Key == Key.NumPad1) & (e.Key == Key.NumPad2) & (e.Key == Key.NumPad3) & (e.Key == Key.NumPad4)
                & (e.Key == Key.NumPad5) & (e.Key == Key.NumPad6) & (e.Key == Key.NumPad7) & (e.Key == Key.NumPad8) & (e.Key == Key.NumPad9)
                & (e.Key == Key.D0) & (e.Key == Key.D1) & (e.Key == Key.D2) & (e.Key == Key.D3) & (e.Key == Key.D4)
                & (e.Key == Key.D5) & (e.Key == Key.D6) & (e.Key == Key.D7) & (e.Key == Key.D8) & (e.Key == Key.D9)))
            {
                if (k != (int)Key.Back)
                {
                    TextOctet4.Focus();
                }
            }
            e.Handled = !(((k >= (int)Key.D0) && (k <= (int)Key.D9)) || (k >= (int)Key.NumPad0 && k <= (int)Key.NumPad9) || (k == (int)Key.Back) || (k == (int)Key.Delete));
        }
        /// <summary>
        /// The last box only filters keys and moves focus nowhere.
        /// </summary>
        private void TextOctet4_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int k = (int)e.Key;
            e.Handled = !(((k >= (int)Key.D0) && (k <= (int)Key.D9)) || (k >= (int)Key.NumPad0 && k <= (int)Key.NumPad9) || (k == (int)Key.Back) || (k == (int)Key.Delete));
        }

        /// <summary>
        /// Lets the user drag the window from any point that a child control does not handle.
        /// </summary>
        private void LoginPopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void TextOctet1_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            String text1input = TextOctet1.Text;
        }

        /// <summary>
        /// Enter in the password box submits the form. LoginButton_Click never reads its arguments,
        /// so nulls are passed.
        /// </summary>
        private void PasswordField_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Return))
            {
                this.LoginButton_Click(null, null);
            }
        }
        /// <summary>
        /// Hovering swaps the close icon, and MouseLeave restores it.
        /// </summary>
        private void CloseWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseWindow.Source = new BitmapImage(new Uri(@"/Resources/close-icon_Mover.png", UriKind.Relative));
        }

        private void CloseWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseWindow.Source = new BitmapImage(new Uri(@"/Resources/BriveDorVault_status_close.png", UriKind.Relative));
        }
    }
}
