/*
 * Lets the user pick a SQL Server instance and an authentication mode, then exchanges the login
 * request and its results with a separate SQL service through files in the per-user application
 * data folder. On connect it deletes the old result files, writes an input XML with the server,
 * mode and credentials, starts or restarts the service, and then reads the error files. A
 * non-empty error, or an empty database list, shows a message, closes the window and stops the
 * service. Otherwise it polls for the output file, stops the service, closes itself and opens the
 * backup scheduling dialog or the restore dialog, as chosen by the constructor flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using CalmeFen.SQLServer;
using CalmeFen;


namespace VelveMex
{
    /// <summary>
    /// Interaction logic for SQLLoginView.xaml
    /// </summary>
    public partial class SQLLoginView : Window
    {
        #region Variables

        public ObservableCollection<String> list = new ObservableCollection<String>();

        /// <summary>
        /// When true, a successful connect opens the backup scheduling dialog; it is tested before
        /// IsRestore, so backup wins if both are set.
        /// </summary>
        public bool Isbackup = false;

        /// <summary>
        /// Selects the restore dialog when Isbackup is false, and also makes the connect handler
        /// set isRestoreProceed before the window closes.
        /// </summary>
        public bool IsRestore = false;

        /// <summary>
        /// Passed through to the backup scheduling dialog as its edit flag.
        /// </summary>
        public bool IsBackupSetedit = false;

        /// <summary>
        /// Passed to both the backup scheduling dialog and the restore dialog.
        /// </summary>
        public string CurrentBackupsetname = string.Empty;

        /// <summary>
        /// Passed only to the backup scheduling dialog.
        /// </summary>
        public string CurrentBackupsetTime = string.Empty;
        #endregion

        #region Contructor
        /// <summary>
        /// Only stores the mode flags and backup set values; the server list is filled later by
        /// Window_Loaded. With the defaults, the window opens for a new backup set with an empty
        /// name and time.
        /// </summary>
        public SQLLoginView(bool bBackup,bool bRestore, bool isEdit = false,string Backupsetname = "",string BackupsetTime="")
        {
            this.Isbackup = bBackup;
            this.IsRestore = bRestore;
            this.IsBackupSetedit = isEdit;
            this.CurrentBackupsetname = Backupsetname;
            this.CurrentBackupsetTime = BackupsetTime;
            InitializeComponent();
        }
        #endregion

        #region Events

        #region Close button events

        /// <summary>
        /// Closing here also raises Window_Closed, which decides whether the restore-open flag is
        /// cleared.
        /// </summary>
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Lets the user move the window by dragging it; DragMove needs the left button held, which
        /// this event ensures.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        #region Window Load

        /// <summary>
        /// Asks AdvBackupInterfaces for the instance names, replaces the combo items with them and
        /// selects the first. This way SqlServerCB.Text holds a server when the user connects
        /// without choosing one. Exceptions are only logged, so the list may be left empty.
        /// </summary>
        private void GetSQLServerNames()
        {
            try
            {
                CalmeFen.AdvBackupInterfaces advInterface = new CalmeFen.AdvBackupInterfaces();
                string[] instanceNames = advInterface.LoadSQLServer();
                // Clearing first keeps a refresh from adding the same names twice.
                SqlServerCB.Items.Clear();

                foreach (string sql in instanceNames)
                {
                    SqlServerCB.Items.Add(sql);
                }
                // With no instances found, nothing is selected and the server text is whatever the
                // user types.
                if (SqlServerCB.Items.Count > 0)
                {
                    SqlServerCB.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                RSyncTray.LogWriter.MakeLogEntry("[SQL-INFO][ " + System.DateTime.Now.ToString() + " ] [GetSQLServerNames] [ " + ex.ToString() + " ]");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetSQLServerNames();
        }
        #endregion

        #region Password events

        /// <summary>
        /// Shows the caption as soon as a key is pressed, the same as on focus.
        /// </summary>
        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            PasswordFieldLabel.Visibility = System.Windows.Visibility.Visible;
        }

        private void UsernameField_GotFocus(object sender, RoutedEventArgs e)
        {
            UsernameFieldLabel.Visibility = System.Windows.Visibility.Visible;
        }

        private void UsernameField_LostFocus(object sender, RoutedEventArgs e)
        {
            // The caption is hidden only when the field is empty, so any typed name keeps its
            // label.
            if (UsernameField.Text == String.Empty)
            {
                UsernameFieldLabel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Password_GotFocus(object sender, RoutedEventArgs e)
        {
            PasswordFieldLabel.Visibility = System.Windows.Visibility.Visible;
        }

        private void Password_LostFocus(object sender, RoutedEventArgs e)
        {
            // A PasswordBox exposes its text through Password rather than Text.
            if (String.IsNullOrEmpty(Password.Password))
            {
                PasswordFieldLabel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        #endregion

        #region Connect to SQLServer
        /// <summary>
        /// Runs the whole login exchange on the thread that raised the click. It clears old result
        /// files, writes the request, (re)starts the service and checks the error files in a fixed
        /// order. blnsqlLoginError ensures that at most one error message is shown. blnServiceCrash
        /// switches the backup path to a direct query when the service reports a crash.
        /// </summary>
        private void ConnectToSQLServerButton_Click(object sender, RoutedEventArgs e)
        {
            bool blnsqlLoginError = false;
            bool blnServiceCrash = false;
            // The wait cursor stays until one of the branches below resets it.
            Mouse.OverrideCursor = Cursors.Wait;

            #region Fields for Connect to SQL Server
            // True means SQL Server authentication with the typed user name and password; false
            // means Windows authentication.
            bool blSAUserSelected = (bool)SQLServerAuthentication.IsChecked;
            #endregion

            // Four files in the same per-user folder: the output holding the database list XML,
            // two error files, and a database list file.
            string strSQLOutputPath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\sqlOutput.txt";
            string strSQLErrorConnectionPath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\SQLLoginError.txt";
            string strSQLDBListPath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\SQLDBList.txt";
            string strSQLErrorPath = RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\SQLError.txt";

            // Each result file is deleted first, so the checks below only see files written after
            // this click.
            if (File.Exists(strSQLDBListPath))
            {
                File.Delete(strSQLDBListPath);
            }

            if (File.Exists(strSQLErrorPath))
            {
                File.Delete(strSQLErrorPath);
            }

            if (File.Exists(strSQLErrorConnectionPath))
            {
                File.Delete(strSQLErrorConnectionPath);
            }

            if (File.Exists(strSQLOutputPath))
            {
                File.Delete(strSQLOutputPath);
            }

            // The request is written before the service is started or restarted below. User name
            // and password are included even under Windows authentication.
            RSyncTray.XMLINFO.CreateSQLInputXML(RSyncTray.PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\SQLAuthInput.xml", SqlServerCB.Text.Trim(),
            blSAUserSelected, UsernameField.Text.Trim(), Password.Password.Trim());
            try
            {
                // A service that is not running is started; a running one is stopped and started
                // again. Failures are logged and the file checks still run.
                if (RSyncTray.App.IsSQLServiceRunning() == false)
                {
                    RSyncTray.App.StartAllaRiaSQLservice();
                    RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service][ " + System.DateTime.Now.ToString() + " ] [Service Started - ConnectToSQLServerButton_Click] ");
                }
                else
                {
                    RSyncTray.App.StopAllaRiaSQLService();
                    RSyncTray.App.StartAllaRiaSQLservice();
                    RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service][ " + System.DateTime.Now.ToString() + " ] [Service Restarted - ConnectToSQLServerButton_Click] ");
                }
            }
            catch (Exception ex)
            {
                RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service - Exception in Start Service][ " + System.DateTime.Now.ToString() + " ] [" + ex.ToString() + "] ");
            }
            // First error source: non-empty text is shown to the user, the window closes and the
            // service is stopped. Setting blnsqlLoginError makes every later branch skip.
            if (File.Exists(strSQLErrorPath))
            {
                string strSQLOutput = File.ReadAllText(strSQLErrorPath);
                if (!string.IsNullOrEmpty(strSQLOutput))
                {
                    RSyncTray.LogWriter.MakeLogEntry("[Vault SQL - SQLLoginError.txt][ " + System.DateTime.Now.ToString() + " ] [ Error in SQLLogin] ");
                    MessageBox.Show(strSQLOutput, "IDrive Vault", MessageBoxButton.OK);
                    base.Close();
                    Mouse.OverrideCursor = Cursors.Arrow;
                    blnsqlLoginError = true;
                    try
                    {
                        if (RSyncTray.App.IsSQLServiceRunning() == true)
                        {
                            RSyncTray.App.StopAllaRiaSQLService();
                            RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service][ " + System.DateTime.Now.ToString() + " ] [Service Stopped - ConnectToSQLServerButton_Click] ");
                        }
                    }
                    catch (Exception ex)
                    {
                        RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service - Exception in Stop Service][ " + System.DateTime.Now.ToString() + " ] [" + ex.ToString() + "] ");
                    }
                }
            }
            // The connection error file is read only if no earlier error was shown, so the user
            // sees one message at most.
            if (File.Exists(strSQLErrorConnectionPath))
            {
                if (blnsqlLoginError == false)
                {
                    string strSQLOutput = File.ReadAllText(strSQLErrorConnectionPath);
                    if (!string.IsNullOrEmpty(strSQLOutput))
                    {
                        RSyncTray.LogWriter.MakeLogEntry("[Vault SQL - SQLLoginError.txt][ " + System.DateTime.Now.ToString() + " ] [ Error in SQLLogin] ");
                        MessageBox.Show(strSQLOutput, "IDrive Vault", MessageBoxButton.OK);
                        base.Close();
                        Mouse.OverrideCursor = Cursors.Arrow;
                        blnsqlLoginError = true;
                        try
                        {
                            if (RSyncTray.App.IsSQLServiceRunning() == true)
                            {
                                RSyncTray.App.StopAllaRiaSQLService();
                                RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service][ " + System.DateTime.Now.ToString() + " ] [Service Stopped - ConnectToSQLServerButton_Click] ");
                            }
                        }
                        catch (Exception ex)
                        {
                            RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service - Exception in Stop Service][ " + System.DateTime.Now.ToString() + " ] [" + ex.ToString() + "] ");
                        }
                    }
                }
            }
            // A list file that exists but is empty is reported as a permissions problem, with
            // advice on the server role to grant.
            if (File.Exists(strSQLDBListPath))
            {
                if (blnsqlLoginError == false && string.IsNullOrEmpty(File.ReadAllText(strSQLDBListPath)))
                {
                    MessageBox.Show("Unable to retrieve the database details.Ensure that you" + Environment.NewLine + " have given 'sysadmin' role to the NT AUTHORITY\\SYSTEM" + Environment.NewLine + " or the BUILTIN\\Administrators group in your SQL Server.", "IDrive Vault", MessageBoxButton.OK);
                    base.Close();
                    Mouse.OverrideCursor = Cursors.Arrow;
                    blnsqlLoginError = true;
                    try
                    {
                        if (RSyncTray.App.IsSQLServiceRunning() == true)
                        {
                            RSyncTray.App.StopAllaRiaSQLService();
                            RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service][ " + System.DateTime.Now.ToString() + " ] [Service Stopped - ConnectToSQLServerButton_Click] ");
                        }
                    }
                    catch (Exception ex)
                    {
                        RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service - Exception in Stop Service][ " + System.DateTime.Now.ToString() + " ] [" + ex.ToString() + "] ");
                    }
                }
            }

            // No error was found, so the handler waits for the service output.
            if (blnsqlLoginError == false)
            {
                bool IsOutputsave = false;
                string DatabaseListInputXml = string.Empty;
                // Polls every two seconds until the output file appears or App reports a crash.
                // For example, if the file appears at 5 s, checks at 0, 2 and 4 s find nothing and
                // sleep; the check at 6 s finds it, then sleeps again and reads at 8 s.
                do
                {
                    if (File.Exists(strSQLOutputPath) == true)
                    {
                        Thread.Sleep(2000);
                        DatabaseListInputXml = File.ReadAllText(strSQLOutputPath);
                        IsOutputsave = true;
                    }
                    else
                    {
                        if (RSyncTray.App.IsSQLServiceCrashed == true)
                        {
                            // The crash flag is reset so that the next connect starts with it
                            // clear.
                            RSyncTray.App.IsSQLServiceCrashed = false;
                            blnServiceCrash = true;
                            RSyncTray.LogWriter.MakeLogEntry("[SQL Login][ " + System.DateTime.Now.ToString() + " ] [Service Crashed - Break the do while loop] ");
                            break;
                        }
                        else
                        {
                            Thread.Sleep(2000);
                        }
                    }
                }
                while (IsOutputsave == false);
                // Set before base.Close below, because Close raises Window_Closed, which checks
                // this flag to keep App.isSQLRestoreOpen true.
                if (IsRestore)
                {
                    isRestoreProceed = true;
                }
              
                try
                {
                    if (RSyncTray.App.IsSQLServiceRunning()==true)
                    {
                        RSyncTray.App.StopAllaRiaSQLService();
                        RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service][ " + System.DateTime.Now.ToString() + " ] [Service Stopped - ConnectToSQLServerButton_Click] ");
                    }
                }
                catch (Exception ex)
                {
                    RSyncTray.LogWriter.MakeLogEntry("[Vault SQL Service - Exception in Stop Service][ " + System.DateTime.Now.ToString() + " ] [" + ex.ToString() + "] ");
                }
                // The window closes before the next dialog opens, but its controls are still read
                // below for the server and credentials.
                base.Close();
                // Keeps the wait cursor while the next dialog is built.
                Mouse.OverrideCursor = Cursors.Wait;
                if (Isbackup)
                {

                    // After a crash, the database details come from AdvBackupInterfaces directly
                    // instead of the output XML, and the dialog is told about the crash.
                    if (blnServiceCrash == true)
                    {
                        RSyncTray.LogWriter.MakeLogEntry("[SQL Login][ " + System.DateTime.Now.ToString() + " ] [Service Crashed - Going to Old method] ");
                        CalmeFen.AdvBackupInterfaces advInterface = new CalmeFen.AdvBackupInterfaces();
                        advInterface.LoadSQLServer();
                        List<DatabaseDetail> dbaseDetails = advInterface.ConnectToSQLServer(SqlServerCB.Text.Trim(),
                            blSAUserSelected, UsernameField.Text.Trim(), Password.Password.Trim());
                        Mouse.OverrideCursor = Cursors.Arrow;
                        VelveMex.Advanced_Backup.ScheduleBackup objschedule = new VelveMex.Advanced_Backup.ScheduleBackup(dbaseDetails,
                            SqlServerCB.Text.Trim(), UsernameField.Text.Trim(), Password.Password.Trim(), IsBackupSetedit, CurrentBackupsetname,
                            CurrentBackupsetTime, blnServiceCrash);
                        objschedule.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // When a progress window exists, it owns the dialog and the dialog is kept
                        // off the taskbar.
                        if (RSyncTray.App.progressWindow != null)
                        {
                            objschedule.Owner = RSyncTray.App.progressWindow;
                            objschedule.ShowInTaskbar = false;
                        }
                        objschedule.ShowDialog();
                    }
                    else
                    {
                        // Normal path: the dialog gets the XML text read from the output file,
                        // with the crash flag false.
                        if (DatabaseListInputXml != null)
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            VelveMex.Advanced_Backup.ScheduleBackup objschedule = new VelveMex.Advanced_Backup.ScheduleBackup(DatabaseListInputXml,
                            SqlServerCB.Text.Trim(), UsernameField.Text.Trim(), Password.Password.Trim(), IsBackupSetedit, CurrentBackupsetname, CurrentBackupsetTime, false);
                            objschedule.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            if (RSyncTray.App.progressWindow != null)
                            {
                                objschedule.Owner = RSyncTray.App.progressWindow;
                                objschedule.ShowInTaskbar = false;
                            }
                            objschedule.ShowDialog();
                        }
                    }

                }
                else if (IsRestore)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // The restore dialog gets the server, credentials and backup set name; the
                    // database XML is not passed to it.
                    if (DatabaseListInputXml != null)
                    {
                        VelveMex.Advanced_Backup.SQLRestore objSQLRestore = new VelveMex.Advanced_Backup.SQLRestore(SqlServerCB.Text.Trim(),
                            UsernameField.Text.Trim(), Password.Password.Trim(), CurrentBackupsetname);
                        objSQLRestore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (RSyncTray.App.progressWindow != null)
                        {
                            objSQLRestore.Owner = RSyncTray.App.progressWindow;
                            objSQLRestore.ShowInTaskbar = false;
                        }
                        objSQLRestore.ShowDialog();
                    }
                }
                // Runs after the modal dialog returns.
                Mouse.OverrideCursor = Cursors.Arrow;
            }

        }
        #endregion

        #region Refresh button
        /// <summary>
        /// Reloads the instance list under a wait cursor, since the lookup can take a while.
        /// </summary>
        private void Refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            GetSQLServerNames();
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        #endregion

        /// <summary>
        /// Swaps in the hover image; Close_MouseLeave puts the normal image back.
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
        /// SQL Server authentication needs a user name and password, so both fields are enabled.
        /// </summary>
        private void SQLServerAuthentication_Click(object sender, RoutedEventArgs e)
        {
            UsernameField.IsEnabled = true;
            Password.IsEnabled = true;
        }

        /// <summary>
        /// Disabling the fields does not clear them; their text is still written to the request
        /// XML.
        /// </summary>
        private void WindowsAuthentication_Click(object sender, RoutedEventArgs e)
        {
            UsernameField.IsEnabled = false;
            Password.IsEnabled = false;
        }
        /// <summary>
        /// Set only on the restore path of a successful connect. It tells Window_Closed that the
        /// restore dialog has taken over.
        /// </summary>
        public bool isRestoreProceed = false;
        private void Window_Closed(object sender, EventArgs e)
        {
            // If the user closed the window or an error closed it, App.isSQLRestoreOpen is
            // cleared; after a successful restore connect it is left as it was.
            if (!isRestoreProceed)
            {
                RSyncTray.App.isSQLRestoreOpen = false;
            }
        }

        #endregion




    }
}
