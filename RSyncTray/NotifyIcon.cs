/*
 * Wraps a Windows Forms tray icon in a WPF element, so markup can set its text, icon, visibility
 * and balloon tip through dependency properties. OnPropertyChanged copies those values onto one
 * static System.Windows.Forms.NotifyIcon. InitializeNotifyIcon builds that icon and its context
 * menu once per process. The menu handlers then drive the application: they open or activate the
 * shared windows held on App, write flags through the configuration writer, signal the background
 * service and manage the named pipe server. Logging in shows the login form and starts the pipe if
 * needed. Logging out resets the stored flags, kills rsync processes, stops the service and closes
 * the open windows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.ComponentModel;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using System.Windows.Interop;
using System.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Loya.Dameer;
using System.Web.Mail;
using System.Web;
using System.Net.Mail;


using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using VelveMex.Properties;
using VelveMex;

namespace RSyncTray
{
    /// <summary>
    /// ContentProperty turns text written between the element's tags into Text, through
    /// IAddChild.AddText below. MouseDoubleClick is the event a designer wires by default.
    /// </summary>
    [ContentProperty("Text")]
    [DefaultEvent("MouseDoubleClick")]
    public class NotifyIcon : FrameworkElement, IAddChild
    {
        #region Fields

        /// <summary>
        /// The balloon properties are read only by the parameterless ShowBalloonTip, so changing
        /// one shows nothing on screen by itself.
        /// </summary>
        public static readonly DependencyProperty BalloonTipIconProperty = DependencyProperty.Register
                   ("BalloonTipIcon", typeof(BalloonTipIcon), typeof(NotifyIcon));



        public static readonly DependencyProperty BalloonTipTextProperty = DependencyProperty.Register
                   ("BalloonTipText", typeof(string), typeof(NotifyIcon));



        public static readonly DependencyProperty BalloonTipTitleProperty = DependencyProperty.Register
                   ("BalloonTipTitle", typeof(string), typeof(NotifyIcon));



        /// <summary>
        /// OnRaiseEvent raises MouseDown and MouseUp from the Forms mouse handlers, after
        /// ToMouseButton maps the Forms button; both bubble up from this element.
        /// </summary>
        public static readonly RoutedEvent MouseDownEvent = EventManager.RegisterRoutedEvent
                   ("MouseDown", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotifyIcon));



        public static readonly RoutedEvent MouseUpEvent = EventManager.RegisterRoutedEvent
                   ("MouseUp", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotifyIcon));



        public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent
                   ("MouseClick", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotifyIcon));



        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent
                   ("MouseDoubleClick", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotifyIcon));



        /// <summary>
        /// OnPropertyChanged copies Text and Icon to the tray icon; Icon holds a relative resource
        /// path, not an image object.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register
                   ("Text", typeof(string), typeof(NotifyIcon));



        public static readonly DependencyProperty IconProperty = DependencyProperty.Register
                   ("Icon", typeof(string), typeof(NotifyIcon));



        /// <summary>
        /// The property is registered under the name ShowTrayIcon, and that registered name, not
        /// the field name, is what XAML and name-based lookups see.
        /// </summary>
        public static readonly DependencyProperty ShowCloseButtonProperty =
          DependencyProperty.Register("ShowTrayIcon", typeof(Visibility), typeof(NotifyIcon));

        /// <summary>
        /// Callbacks the owner assigns: openEvent runs on a left-button mouse-up and
        /// enableDisableRPCEvent runs from EnableDisable_Click. Both are invoked directly, so each
        /// must be assigned before its path can run.
        /// </summary>
        public EventHandler openEvent;
        public EventHandler enableDisableRPCEvent;

        public EventHandler closeEvent;



        /// <summary>
        /// One tray icon per process. The first InitializeNotifyIcon call creates it, and every
        /// NotifyIcon element and the static helpers share it. Disposing it removes the icon from
        /// the tray.
        /// </summary>
        public static System.Windows.Forms.NotifyIcon notifyIcon;

        #endregion

        #region Fields

        /// <summary>
        /// Set only on the instance that created the tray icon, so OnPropertyChanged forwards Icon,
        /// Text and Visibility changes from that instance alone.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Copied to the tray tooltip when the icon is created; later Text changes on the
        /// initialized instance replace it.
        /// </summary>
        private string BaloonTipMessage = String.Empty;

        bool SettingDialogLaunched;

        /// <summary>
        /// Guards SendErrorReport_Click against reentry: it stays true while the feedback dialog's
        /// modal loop runs, so another click from the tray menu during that time does nothing.
        /// </summary>
        bool SendErrorReportlaunched;


        /// <summary>
        /// These menu item fields are assigned only inside the first-run branch of
        /// InitializeNotifyIcon, so they are set only on the instance that created the static tray
        /// icon.
        /// </summary>
        System.Windows.Forms.ContextMenuStrip TrayIconContextMenu;
        public System.Windows.Forms.ToolStripMenuItem ViewLogMenuItem;
        /// <summary>
        /// Static, so every instance sees the same login item. Its Text is the state
        /// LoginLogoutMenuItem_Click branches on: "Login" selects the login path, and any other
        /// text selects logout.
        /// </summary>
        public static System.Windows.Forms.ToolStripMenuItem LoginLogoutMenuItem;
        public System.Windows.Forms.ToolStripMenuItem PreferenceMenuItem;
        public System.Windows.Forms.ToolStripMenuItem StatusMenuItem;
        public System.Windows.Forms.ToolStripMenuItem RestoreMenuItem;
        public System.Windows.Forms.ToolStripMenuItem QuitMenuItem;
        public System.Windows.Forms.ToolStripMenuItem PauseResumeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SendErrorReprtItem;
        /// <summary>
        /// The login and double-click handlers create it when needed. Logout sets it back to null,
        /// so the next login builds a new form.
        /// </summary>
        public LoginForm loginWindow = null;

       

        #endregion

        #region Constructors

        /// <summary>
        /// Runs on every instance. The tray icon is built only if none exists yet, but its Visible
        /// flag is set from this element's Visibility each time. At construction that is the
        /// default, Visible, so the icon appears.
        /// </summary>
        public NotifyIcon()
        {
            InitializeNotifyIcon();

            notifyIcon.Visible = FromVisibility(Visibility);

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Hides the shared icon without disposing it. A later Visibility change on the initialized
        /// instance can show it again.
        /// </summary>
        public void HideNotifyIcon()
        {
            notifyIcon.Visible=false;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The constructor has already created the static icon, so this second InitializeNotifyIcon
        /// call returns without changes; the shutdown subscription is the new work here.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            InitializeNotifyIcon();

            // Disposing the icon when the dispatcher shuts down takes it out of the tray as the
            // application closes, instead of leaving a stale icon until the mouse passes over it.
            Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;

        }

        private void OnDispatcherShutdownStarted(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the tray icon and its context menu once per process, guarded by the static field,
        /// and marks only this instance initialized. The menu order is Login, separator, View
        /// Status, separator, Preferences, View Log, separator, Send Error Report, separator, Quit.
        /// </summary>
        private void InitializeNotifyIcon()
        {            
            if (notifyIcon == null)
            {
                notifyIcon = new System.Windows.Forms.NotifyIcon();
                notifyIcon.Text = BaloonTipMessage;



                #region InitilizeContextMenu

                this.TrayIconContextMenu = new System.Windows.Forms.ContextMenuStrip();
                this.QuitMenuItem = new System.Windows.Forms.ToolStripMenuItem();

                this.QuitMenuItem.Name = "QuitMenuItem";
                this.QuitMenuItem.Size = new System.Drawing.Size(152, 22);
                this.QuitMenuItem.Text = "Quit";
                // Images load from relative application resources. If a path cannot be resolved,
                // an exception here stops initialization before the menu is attached and before
                // initialized is set.
                this.QuitMenuItem.Image = FromImageSourceToBitmap("/Resources/BriveDorVault_quit.png");
                this.QuitMenuItem.Click += new System.EventHandler(this.CloseMenuItem_Click);


                this.PreferenceMenuItem = new System.Windows.Forms.ToolStripMenuItem();

                this.PreferenceMenuItem.Name = "PreferenceMenuItem";
                this.PreferenceMenuItem.Size = new System.Drawing.Size(152, 22);
                this.PreferenceMenuItem.Text = "Preferences";
                this.PreferenceMenuItem.Image = FromImageSourceToBitmap("/Resources/BriveDorVault_preferences.png");
                this.PreferenceMenuItem.Click += new System.EventHandler(this.PreferenceMenuItem_Click);


                this.ViewLogMenuItem = new System.Windows.Forms.ToolStripMenuItem();

                this.ViewLogMenuItem.Name = "ViewLogMenuItem";
                this.ViewLogMenuItem.Size = new System.Drawing.Size(152, 22);
                this.ViewLogMenuItem.Text = "View Log";
                this.ViewLogMenuItem.Image = FromImageSourceToBitmap("/Resources/BriveDorVault_viewlog.png");
                this.ViewLogMenuItem.Click += new System.EventHandler(this.ViewLog_Click);



                // Assigned to the static field, so any later instance reuses this item and never
                // reaches this line.
                LoginLogoutMenuItem = new System.Windows.Forms.ToolStripMenuItem();

                LoginLogoutMenuItem.Name = "LoginMenuItem";
                LoginLogoutMenuItem.Size = new System.Drawing.Size(152, 22);
                LoginLogoutMenuItem.Text = "Login";
                LoginLogoutMenuItem.Image = FromImageSourceToBitmap("/Resources/BriveDorVault_login.png");
                // The bold font is derived from View Log's drop-down font, so ViewLogMenuItem must
                // exist before this line. ShowLoggedOutMenu reapplies the bold style after logout.
                LoginLogoutMenuItem.Font = new System.Drawing.Font(ViewLogMenuItem.DropDown.Font, System.Drawing.FontStyle.Bold);
                LoginLogoutMenuItem.Click += new System.EventHandler(this.LoginLogoutMenuItem_Click);


                this.StatusMenuItem = new System.Windows.Forms.ToolStripMenuItem();

                this.StatusMenuItem.Name = "StatusMenuItem";
                this.StatusMenuItem.Size = new System.Drawing.Size(152, 22);
                this.StatusMenuItem.Text = "View Status"; 
                this.StatusMenuItem.Image = FromImageSourceToBitmap("/Resources/BriveDorVault_status.png");
                // A regular-weight font built the same way, so the login item stays the only bold
                // entry.
                this.StatusMenuItem.Font = new System.Drawing.Font(ViewLogMenuItem.DropDown.Font, System.Drawing.FontStyle.Regular); 
                this.StatusMenuItem.Click += new System.EventHandler(this.StatusMenuItem_Click);

                this.SendErrorReprtItem = new System.Windows.Forms.ToolStripMenuItem();

                this.SendErrorReprtItem.Name = "SendErrorReprtItem";
                this.SendErrorReprtItem.Image = FromImageSourceToBitmap("/Resources/Send-error-report.png");
                this.SendErrorReprtItem.Size = new System.Drawing.Size(152, 22);
                this.SendErrorReprtItem.Text = "Send Error Report";
                this.SendErrorReprtItem.Click += new System.EventHandler(this.SendErrorReport_Click);



                //Order of the contextmenu items.
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            LoginLogoutMenuItem});

                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                       
                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
              

                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusMenuItem});

                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                           
                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());

                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PreferenceMenuItem});

                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ViewLogMenuItem});

                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                
                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SendErrorReprtItem});

                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.QuitMenuItem});
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);                
                // ResumeLayout(false) ends layout suspension without forcing an immediate layout
                // pass; the strip lays itself out when first shown.
                this.TrayIconContextMenu.ResumeLayout(false);
                
                
                 
                // Once the strip is attached, Windows Forms opens it on a right-click of the tray
                // icon, with no extra mouse handling.
                notifyIcon.ContextMenuStrip = TrayIconContextMenu;

                #endregion

                // Only click and double-click are wired. A left click opens the progress window
                // and a double click opens the login form, each gated on the stored
                // LoginButtonClick flag.
                notifyIcon.MouseClick += OnMouseClick;
                notifyIcon.MouseDoubleClick += OnMouseDoubleClick;
                initialized = true;
            }
        }



        /// <summary>
        /// Kills the service and rsync_b processes, clears the init-backup flag, recreates the pipe
        /// server and relaunches AllaRiaService.exe.
        /// </summary>
        private void ReInitialiseMenuItem_Click(object sender, EventArgs e)
        {

            
                try
                {
                    // The service process is matched by exact name, and the rsync process by
                    // substring, so every process whose name contains rsync_b is killed.
                    foreach (Process process in System.Diagnostics.Process.GetProcesses())
                    {
                        if (process.ProcessName == "AllaRiaService" || process.ProcessName.Contains("rsync_b"))
                        {
                            process.Kill();
                        }
                    }

                    ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteInitBackupStatus("0");

                        if (NamedPipeServer.hPipe != IntPtr.Zero)
                        {
                            NamedPipeServer.ClosePipe();
                        }
                        // The one-second sleep blocks the UI thread between ClosePipe and the next
                        // handle check. A new pipe server starts only if hPipe reads zero after
                        // the wait.
                        System.Threading.Thread.Sleep(1000);
                        if (NamedPipeServer.hPipe == IntPtr.Zero)
                        {
                            NamedPipeServer pipeServer = new NamedPipeServer();
                            pipeServer.PipeName = @"\\.\pipe\TwoTierBackupPipe";
                            pipeServer.Start();
                        }

                        // The executable is started by bare file name with a hidden window, and
                        // the Process object is not kept after Start.
                        Process AllaRiaServicep = new Process();
                        ProcessStartInfo AllaRiaServicepInfo = new ProcessStartInfo("AllaRiaService.exe");
                        AllaRiaServicepInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        AllaRiaServicep.StartInfo = AllaRiaServicepInfo;
                        AllaRiaServicep.Start();


                        LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [Service exe restarted successfully.] ");
                    
                }

                catch (Exception ex)
                {
                    // Any failure, including Kill on a process that has already exited, ends up
                    // here. It stops the remaining steps and is only logged.
                    LogWriter.MakeLogEntry("[ERROR][ " + System.DateTime.Now.ToString() + " ] [Exception while reinitialising] " + ex.Message);
                }
          }
        /// <summary>
        /// The item's own text is the pause state: "Pause" means running, so this branch pauses.
        /// Pausing writes the flag, signals the service, kills rsync_b processes, and switches the
        /// tooltip, progress text, menu font and icon. Resuming writes "0", signals the service,
        /// and puts the normal text, font and icon back.
        /// </summary>
        private void PauseResumeMenuItem_Click(object sender, System.EventArgs e)
        {
            if (this.PauseResumeMenuItem.Text == "Pause")
            {

                // In both branches the flag is written before the service is signalled.
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WritePaused("1");
                PreferencesView.SendEventToService();

                foreach (Process process in System.Diagnostics.Process.GetProcesses())
                {
                    if (process.ProcessName.Contains("rsync_b"))
                    {
                        process.Kill();
                    }
                }



                PauseResumeMenuItem.Text = "Resume";
                App.notifyIcon.Text = "Backup Paused";
                NamedPipeServer.IconToggleStop();

                if (App.progressWindow != null)
                {
                    App.progressWindow.ProgressBlock.Text = "Your backup is currently paused. Right-click the BriveDor Vault icon from the system tray, and select ‘Resume’ to start your backup again.";
                }
                // Bold marks Resume as the action to take while paused; the resume branch sets the
                // font back to regular.
                PauseResumeMenuItem.Font = new System.Drawing.Font(ViewLogMenuItem.DropDown.Font, System.Drawing.FontStyle.Bold);

                LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [ Backup Paused] ");
                notifyIcon.Icon = FromImageSource("/Resources/belraRo_tray_resume.ico");
                // DoEvents pumps the Forms message queue, so the new icon and menu text show
                // before the handler returns.
                System.Windows.Forms.Application.DoEvents();

            }
            else
            {
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WritePaused("0");
                PreferencesView.SendEventToService();


                PauseResumeMenuItem.Text = "Pause";
                App.notifyIcon.Text = "BriveDor Vault";

                if (App.progressWindow != null)
                {
                    App.progressWindow.ProgressBlock.Text = "No files / folders for backup!";
                }
                PauseResumeMenuItem.Font = new System.Drawing.Font(ViewLogMenuItem.DropDown.Font, System.Drawing.FontStyle.Regular);

                


                LogWriter.MakeLogEntry("[Success][ " + System.DateTime.Now.ToString() + " ] [ Backup Resumed] ");
                notifyIcon.Icon = FromImageSource("/Resources/BriveDorVault_ico.ico");
                System.Windows.Forms.Application.DoEvents();

            }


        }
       
        /// <summary>
        /// Keeps one restore browser: the first click creates and shows it, and later clicks only
        /// activate it. Logout closes it and sets App.restoreBrowserWindow back to null, so the
        /// next click builds a new one.
        /// </summary>
        public void Restore_Click(object sender, System.EventArgs e)
        {
            if (App.restoreBrowserWindow == null)
            {
                App.restoreBrowserWindow = new RestoreBrowser();
                App.restoreBrowserWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                App.restoreBrowserWindow.Show();
            }
            else
            {
                App.restoreBrowserWindow.Activate();
            }
        }

        /// <summary>
        /// ShowDialog blocks until the feedback window closes, and the flag is cleared only after
        /// it returns. Visibility is set to Collapsed before the window is shown.
        /// </summary>
        private void SendErrorReport_Click(object sender, System.EventArgs e)
        {

            if (!SendErrorReportlaunched)
            {
                SendErrorReportlaunched = true;
                VaultFeedback vaultfeedback = new VaultFeedback();
                vaultfeedback.Visibility = Visibility.Collapsed;
                vaultfeedback.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                vaultfeedback.ShowDialog();
                SendErrorReportlaunched = false;

            }
        }



        /// <summary>
        /// Brings the progress window up in one of four ways: it creates and shows it when none
        /// exists, makes a hidden one visible at normal size, restores a minimized one, or
        /// otherwise calls Show again. Failures on an existing window are logged, not thrown.
        /// </summary>
        private void StatusMenuItem_Click(object sender, System.EventArgs e)
        {
            if (App.progressWindow == null)
            {
                App.progressWindow = new ProgressView();                
                App.progressWindow.Show();
                App.progressWindow.Visibility = Visibility.Visible;
            }
            else
            {
               try 
                { 
               if (App.progressWindow.Visibility == Visibility.Hidden)
                {
                    App.progressWindow.Visibility = Visibility.Visible;
                    App.progressWindow.WindowState = WindowState.Normal;
                    

                }
               else
               {
                   if (App.progressWindow.WindowState == WindowState.Minimized)
                   {
                       App.progressWindow.WindowState = WindowState.Normal;
                   }
                   else
                   {
                       App.progressWindow.Show();
                       App.progressWindow.Visibility = Visibility.Visible;
                   }
               }

                }
               catch (Exception ex)
                {
                    LogWriter.MakeLogEntry("[Exception][ " + System.DateTime.Now.ToString() + " ] [Exception in status window] " + ex.ToString());
                }



            }
            

 
        }
        /// <summary>
        /// Same one-window pattern as Restore_Click, keyed on App.preferenceWindow; logout closes
        /// the window and clears the reference.
        /// </summary>
        private void PreferenceMenuItem_Click(object sender, System.EventArgs e)
        {
            

            if (App.preferenceWindow == null)
            {
                App.preferenceWindow = new PreferencesView();
                App.preferenceWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                App.preferenceWindow.Show();
            }
            else
            {
                App.preferenceWindow.Activate();
            }

        }


        /// <summary>
        /// Signals the service that the tray is quitting and disposes the icon so it leaves the
        /// tray at once. Environment.Exit then ends the process with code 0.
        /// </summary>
        private void CloseMenuItem_Click(object sender, System.EventArgs e)
        {

            PreferencesView.SendTrayQuitEventToService();



            notifyIcon.Dispose();


            System.Environment.Exit(0);
        }




        /// <summary>
        /// Centres the window on screen and returns at once, unlike ShowDialog below, which blocks.
        /// </summary>
        private void ShowCentered(Window window)
        {

            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }

        



        /// <summary>
        /// Opens the login form only while the stored LoginButtonClick value is "0", which logout
        /// writes. Any other value read back does nothing. An existing form is activated rather
        /// than recreated.
        /// </summary>
        void OnMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            if (ConfigurationReaderWriter.MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.LoginButtonClick.ToString()) == "0")
            {
                
            
            if (loginWindow == null)
            {
                loginWindow = new LoginForm();
                loginWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                loginWindow.Show();
            }
            else
            {
                loginWindow.Activate();
            }
            }
        }


        /// <summary>
        /// One log window, as in Restore_Click. LogView is built with argument 0 and shown in the
        /// taskbar, and logout closes it and clears App.logViewWindow.
        /// </summary>
        public void ViewLog_Click(object sender, System.EventArgs e)
        {
            if (App.logViewWindow == null)
            {
                App.logViewWindow = new LogView(0);
                App.logViewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                App.logViewWindow.ShowInTaskbar = true;
                App.logViewWindow.Show();
            }
            else
            {
                App.logViewWindow.Activate();
            }

        }

        /// <summary>
        /// Changes only whether the item is shown; ShowLoggedOutMenu sets whether it is enabled.
        /// </summary>
        public void ShowViewLogMenuItem()
        {
            ViewLogMenuItem.Visible = true; 
        }

        /*
         * Hides the View Log menu item
         */
       
        public void HideViewLogMenuItem()
        {
            ViewLogMenuItem.Visible = false;
        }


        /// <summary>
        /// The logged-out menu: Login, and Preferences, View Status and View Log disabled. Set at
        /// start and on logout.
        /// </summary>
        public void ShowLoggedOutMenu()
        {
            LoginLogoutMenuItem.Text = "Login";
            LoginLogoutMenuItem.Image = FromImageSourceToBitmap("/Resources/BriveDorVault_login.png");

            // Goes through App.notifyIcon rather than the static field used elsewhere in this
            // class.
            App.notifyIcon.Text = "You are logged out!";
            // Uses the login item's own drop-down font, where InitializeNotifyIcon used View
            // Log's; both give the bold style.
            LoginLogoutMenuItem.Font = new System.Drawing.Font(LoginLogoutMenuItem.DropDown.Font, System.Drawing.FontStyle.Bold);
            PreferenceMenuItem.Enabled = false;

            StatusMenuItem.Enabled = false;

            // Quit stays enabled, so the application can still be closed while logged out.
            QuitMenuItem.Enabled = true;
            ViewLogMenuItem.Enabled = false;
        }

        /* Login and logout operation*/

        public void LoginLogoutMenuItem_Click(object sender, System.EventArgs e)
        {
            
                

            // The form is created here but not yet shown, so the checkbox read and the field
            // resets below act on a real object even on the first login.
            if (loginWindow == null)
            {
                loginWindow = new LoginForm();
            }

            // "Login" takes the login path, which returns early; any other text falls through to
            // the logout sequence below.
            if (LoginLogoutMenuItem.Text == "Login")
            {

              // Created but not shown, so the button visibility changes at the end of this branch
              // have a window to act on.
              if (App.progressWindow == null)
                {
                    App.progressWindow = new ProgressView();
                }
               
              // Restoring the window state and focus is best effort; any exception is swallowed,
              // so the form is still shown below.
              try
              {

                  if (loginWindow.WindowState != WindowState.Normal)
                  {
                      loginWindow.WindowState = WindowState.Normal;
                  }

                      loginWindow.Focus(); 

              }
              catch (Exception)
              { }

                // .Value assumes the checkbox holds true or false. When it is checked, the stored
                // fields are kept. Otherwise the username, the password and the four address octet
                // boxes are cleared before the form is shown.
                if (loginWindow.RememberMeBox.IsChecked.Value)
                { 
                    // ShowCentered does not block, so the pipe check and the progress-window
                    // buttons below run before the user has logged in.
                    ShowCentered(loginWindow);
                }
                else 
                {
                    loginWindow.UsernameField.Text = string.Empty;
                    loginWindow.PasswordField.Clear();
                    loginWindow.TextOctet1.Text = string.Empty;
                    loginWindow.TextOctet2.Text = string.Empty;
                    loginWindow.TextOctet3.Text = string.Empty;
                    loginWindow.TextOctet4.Text = string.Empty;

                    ShowCentered(loginWindow);
                }
               
                // Starts a new pipe server on the same pipe name when the handle is either the
                // native invalid value or zero. This runs right after the non-blocking show,
                // before the user has submitted anything.
                if (NamedPipeServer.hPipe.ToInt32() == NamedPipeServerNative.INVALID_HANDLE_VALUE || NamedPipeServer.hPipe == IntPtr.Zero)
                {
                    NamedPipeServer pipeServer = new NamedPipeServer();
                    pipeServer.PipeName = @"\\.\pipe\TwoTierBackupPipe";
                    pipeServer.Start();
                }
                // Until login completes, the progress window offers only Start Backup; Pause and
                // Restore stay collapsed.
                App.progressWindow.StartBackupButton.Visibility = Visibility.Visible;
                App.progressWindow.Pausebutton.Visibility = Visibility.Collapsed;
        
                App.progressWindow.Restorebutton.Visibility = Visibility.Collapsed;
             return;
            }
                // Logout order: update the menu and tooltip, reset the stored flags, swap the
                // icon, notify the service, kill local rsync processes, close the pipe, stop the
                // service, close the open windows, then delete the rsync password file that login
                // wrote. An exception before the window-closing block skips everything after it.
                try
                {
                    NamedPipeServer.IconToggleStop();

                    ShowLoggedOutMenu();
               

                    // Clearing the shared include and exclude lists leaves no selections from this
                    // session in memory for the next login.
                    App.IncludeList.Clear();
                    App.FullPathExcludeList.Clear();
                    App.PartialPathExcludeList.Clear();

                    if (App.progressWindow != null)                        
                    {
                        App.progressWindow.ProgressBlock.Text = "You are logged out! Login to see the logs/backup";
                    }

                    // All four stored flags go back to "0". With LoginButtonClick at "0", a double
                    // click reopens the login form and a single left click no longer opens the
                    // progress window.
                    ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteInitBackupStatus("0");
                    ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteLoggedIn("0");
                    ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WritePaused("0");
                    ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteLoginButtonClick("0");
                    // The logout icon replaces whatever icon was shown, and DoEvents repaints it
                    // before the slower steps that follow.
                    notifyIcon.Icon = FromImageSource("/Resources/belraRo_logout.ico");
                    System.Windows.Forms.Application.DoEvents();
                    // The service receives three separate signals in this order before any local
                    // process is killed.
                    PreferencesView.SendRsyncProcessKillEventToService();
                    PreferencesView.SendTrayLogoutEventToService();
                    PreferencesView.SendEventToService();

                    try
                    {
                        // Matching is by substring, and "rsync" alone already covers the other
                        // three patterns, so every process whose name contains rsync is killed.
                        foreach (Process p in System.Diagnostics.Process.GetProcesses())
                        {
                            if (p.ProcessName.Contains("rsync_l") || p.ProcessName.Contains("rsync_b") || p.ProcessName.Contains("rsync_r") || p.ProcessName.Contains("rsync"))
                            {
                                p.Kill();
                            }
                        }
                    }
                    catch (Win32Exception ex)
                    {
                        // A failed Kill is logged by exception type and ends the loop early, but
                        // logout continues with the pipe close.
                        LogWriter.MakeLogEntry("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ Win32Exception: " + ex.ToString() + " ]");
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogWriter.MakeLogEntry("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ InvalidOperationException: " + ex.ToString() + " ]");
                    }
                    catch (Exception ex)
                    {
                        LogWriter.MakeLogEntry("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ some other exception: " + ex.ToString() + " ]");
                    }

                    // The pipe is closed before the service is stopped, and closed again if the
                    // stop reports success.
                    NamedPipeServer.ClosePipe();

                    // The stop result only decides whether the stop is logged and the second close
                    // runs; logout continues either way.
                    if (App.StopAllaRiaService())
                    {
                        LogWriter.MakeLogEntry("[Vault Service ][ " + System.DateTime.Now.ToString() + " ] [Stopped - User Logged out] ");
                        
                        try
                        {
                            NamedPipeServer.ClosePipe();
                            LogWriter.MakeLogEntry("[Vault ServerPipe Closed ][ " + System.DateTime.Now.ToString());
                        }

                        catch (Exception ex)
                        {
                            LogWriter.MakeLogEntry("[Exception in  ServerPipe Closed ][ " + System.DateTime.Now.ToString() + "[" + ex.ToString() + "]");
                        }
                    }
              
                    // Each window is closed and its App reference set to null, so the one-window
                    // handlers build new windows after the next login. loginWindow is only
                    // dropped, not closed.
                    try
                    {
                        if (App.restoreBrowserWindow != null)
                        {
                            App.restoreBrowserWindow.Close();
                            App.restoreBrowserWindow = null;
                        }

                        loginWindow = null;

                        if (App.logViewWindow != null)
                        {
                            App.logViewWindow.Close();
                            App.logViewWindow = null;
                        }

                        if (App.preferenceWindow != null)
                        {
                            App.preferenceWindow.Close();
                            App.preferenceWindow = null;
                        }

                        if (App.progressWindow != null)
                        {
                            // Windows owned by the progress window are closed before the progress
                            // window itself.
                            foreach (Window win in App.progressWindow.OwnedWindows)
                                win.Close();
                            App.progressWindow.Close();
                            App.progressWindow = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.MakeLogEntry("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ Exception in Logout Window Close: " + ex.ToString() + " ]");
                    }

                    // Existence is checked first, so a missing file, for example on a second
                    // logout, skips the delete instead of failing.
                    if (File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass"))
                    {
                        File.Delete(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\temp\\pass");
                    }
                
                }
                catch (Exception ex)
                {

                    LogWriter.MakeLogEntry("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ Exception in Logout: " + ex.ToString() + " ]");
                }

        
             }
        /// <summary>
        /// Forwards to the owner's callback with a null sender and null arguments.
        /// </summary>
        private void EnableDisable_Click(object sender, System.EventArgs e)
        {
            enableDisableRPCEvent(null, null);
        }
        private void OpenWebsiteLink_Click(object sender, System.EventArgs e)
        {
            // Opens the address through the shell, so the default handler for the scheme opens it.
            System.Diagnostics.Process.Start("https://www.vendor-site.example/");
        }

        /// <summary>
        /// Turns a Forms tray event into the WPF MouseDown routed event with timestamp 0. The Forms
        /// button must be one that ToMouseButton maps, or it throws.
        /// </summary>
        private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            OnRaiseEvent(MouseDownEvent, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, ToMouseButton(e.Button)));
        }

        /// <summary>
        /// The right button opens this element's WPF ContextMenu. The left button calls openEvent
        /// and hides View Log. MouseUp is then raised for any button that ToMouseButton accepts.
        /// </summary>
        private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                this.ShowContextMenu(); //call contextmenu
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                openEvent(sender, e);
                ViewLogMenuItem.Visible = false;
            }

            OnRaiseEvent(MouseUpEvent, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, ToMouseButton(e.Button)));
        }
        /// <summary>
        /// Uses the element's WPF ContextMenu, not the Forms strip attached to the tray icon; if
        /// none is assigned, nothing opens. MousePoint placement puts it at the cursor.
        /// </summary>
        public void ShowContextMenu()
        {

            if (ContextMenu != null)
            {

                ContextMenuService.SetPlacement(ContextMenu, PlacementMode.MousePoint);
                ContextMenu.IsOpen = true;

            }
        }



        /// <summary>
        /// Modal counterpart of ShowCentered: centres on the owner window and blocks until the
        /// window closes.
        /// </summary>
        private void ShowDialog(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        /// <summary>
        /// A left click shows the progress window only when LoginButtonClick reads "1". The window
        /// is created if needed and made visible even if it was hidden.
        /// </summary>
        void OnMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {

                if (ConfigurationReaderWriter.MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.LoginButtonClick.ToString()) == "1")
                {

                    if (App.progressWindow == null)
                    {
                        App.progressWindow = new ProgressView();
                    }
                    
                    App.progressWindow.Show();
                    App.progressWindow.Visibility = Visibility.Visible;
                }

            }
        }
      
        /// <summary>
        /// Sets the event identity on the arguments before raising, because WPF's RaiseEvent needs
        /// RoutedEvent set on the arguments it receives.
        /// </summary>
        private void OnRaiseEvent(RoutedEvent handler, MouseButtonEventArgs e)
        {
            e.RoutedEvent = handler;
            RaiseEvent(e);
        }

        #endregion

        #region Public Properties

        public BalloonTipIcon BalloonTipIcon
        {
            get
            {
                return (BalloonTipIcon)
                  GetValue(BalloonTipIconProperty);
            }

            set
            {
                SetValue(BalloonTipIconProperty, value);
            }
        }



        public string BalloonTipText
        {
            get
            {
                return (string)
                  GetValue(BalloonTipTextProperty);
            }

            set
            {
                SetValue(BalloonTipTextProperty, value);
            }
        }



        public string BalloonTipTitle
        {
            get
            {
                return (string)
                  GetValue(BalloonTipTitleProperty);
            }

            set
            {
                SetValue(BalloonTipTitleProperty, value);
            }
        }



        /// <summary>
        /// The value is a relative resource path. OnPropertyChanged loads it with FromImageSource,
        /// so on the initialized instance a path that cannot be resolved throws from this setter.
        /// </summary>
        public string Icon
        {
            get
            {
                return (string)
                  GetValue(IconProperty);
            }

            set
            {
                SetValue(IconProperty, value);
            }
        }



        /// <summary>
        /// On the initialized instance this reaches NotifyIcon.Text, which Windows Forms rejects
        /// with an exception when the text is too long.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)
                  GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }
       
        #endregion

        #region Protected Methods

        /// <summary>
        /// Copies the element's Icon, Text and Visibility onto the tray icon once it is initialized.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // On any element other than the one that built the icon, changes stay on the element
            // and never reach the tray.
            if (initialized)
            {
                switch (e.Property.Name)
                {
                    case "Icon":
                        notifyIcon.Icon = FromImageSource(Icon);
                        break;

                    case "Text":
                        notifyIcon.Text = Text;
                        break;
                    // Only Visible maps to true; Hidden and Collapsed both hide the icon.
                    case "Visibility":
                        notifyIcon.Visible = FromVisibility(Visibility);
                        break;

                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the three balloon properties onto the tray icon, then shows the tip for timeout
        /// milliseconds. The icon value is cast to ToolTipIcon by its numeric value.
        /// </summary>
        public void ShowBalloonTip(int timeout)
        {
            notifyIcon.BalloonTipTitle = BalloonTipTitle;
            notifyIcon.BalloonTipText = BalloonTipText;
            notifyIcon.BalloonTipIcon = (System.Windows.Forms.ToolTipIcon)BalloonTipIcon;
            notifyIcon.ShowBalloonTip(timeout);
    
        }
   
        /// <summary>
        /// Passes the given title, text and icon straight to the tray icon without reading or
        /// changing this element's balloon properties.
        /// </summary>
        public void ShowBalloonTip(int timeout, string tipTitle,
        string tipText, BalloonTipIcon tipIcon)
        {
            notifyIcon.ShowBalloonTip(timeout, tipTitle,tipText, (System.Windows.Forms.ToolTipIcon)tipIcon);
        
        }

        #endregion

        #region Public EventHandler
        /// <summary>
        /// The down and up events are exposed as TrayMouseDown and TrayMouseUp, so they do not hide
        /// UIElement's own MouseDown and MouseUp events.
        /// </summary>
        public event MouseButtonEventHandler MouseClick
        {
            add { AddHandler(MouseClickEvent, value); }
            remove { RemoveHandler(MouseClickEvent, value); }
        }
        public event MouseButtonEventHandler MouseDoubleClick
        {
            add { AddHandler(MouseDoubleClickEvent, value); }
            remove { RemoveHandler(MouseDoubleClickEvent, value); }
        }
        public event MouseButtonEventHandler TrayMouseDown
        {
            add { AddHandler(MouseDownEvent, value); }
            remove { RemoveHandler(MouseDownEvent, value); }
        }


        public event MouseButtonEventHandler TrayMouseUp
        {
            add { AddHandler(MouseUpEvent, value); }
            remove { RemoveHandler(MouseUpEvent, value); }
        }


        #endregion

        #region IAddChild Implementation

        /// <summary>
        /// Only text content is accepted; any object child throws.
        /// </summary>
        void IAddChild.AddChild(object value)
        {
            throw new InvalidOperationException();
        }


        /// <summary>
        /// Inline markup text becomes Text, so on the initialized instance it reaches the tray
        /// tooltip like any other Text assignment.
        /// </summary>
        void IAddChild.AddText(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            Text = text;
        }

        #endregion

        #region Helper Methods
       

        /// <summary>
        /// Loads a relative resource URI such as "/Resources/BriveDorVault_ico.ico" into a Drawing
        /// icon; the stream must contain icon data.
        /// </summary>
        public static System.Drawing.Icon FromImageSource(string imageSource)
        {

    

            System.Windows.Resources.StreamResourceInfo iconStreamInfo = Application.GetResourceStream(new Uri(imageSource, UriKind.Relative));
            return new System.Drawing.Icon(iconStreamInfo.Stream);
        }

        /// <summary>
        /// Same resource lookup as FromImageSource, decoded as a bitmap for the menu item images.
        /// </summary>
        private static System.Drawing.Bitmap FromImageSourceToBitmap(string imageSource)
        {

            System.Windows.Resources.StreamResourceInfo iconStreamInfo = Application.GetResourceStream(new Uri(imageSource, UriKind.Relative));

            return new System.Drawing.Bitmap(iconStreamInfo.Stream);
        }

        private static bool FromVisibility(Visibility visibility)
        {
            return visibility == Visibility.Visible;
        }

        /// <summary>
        /// Maps each single Forms button to its WPF equivalent. None, or several buttons combined
        /// into one value, matches no case and throws.
        /// </summary>
        private MouseButton ToMouseButton(System.Windows.Forms.MouseButtons button)
        {
            switch (button)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    return MouseButton.Left;
                case System.Windows.Forms.MouseButtons.Right:
                    return MouseButton.Right;
                case System.Windows.Forms.MouseButtons.Middle:
                    return MouseButton.Middle;
                case System.Windows.Forms.MouseButtons.XButton1:
                    return MouseButton.XButton1;
                case System.Windows.Forms.MouseButtons.XButton2:
                    return MouseButton.XButton2;
                default:
                    throw new InvalidOperationException();
            }
        }

        #endregion
    }


  
}
