using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;

namespace RSyncTray
{
    /// <summary>
    /// Edits the user's backup lists that login loads into App: the folders to back up, the folders
    /// to exclude and the name patterns to exclude. Save writes them back to the same files, flags
    /// the changed lists and tells the engine service. Its static Send* calls are the tray's channel
    /// to that service: one custom service command per event.
    /// </summary>
    public partial class PreferencesView : Window
    {
        #region Service commands
        // Custom commands of the engine service AllaRiaService (a service's own commands are
        // numbered 128 to 255).
        public const int SERVICE_CONTROL_SETTINGS_CHANGED = 128;
        public const int SERVICE_CONTROL_ADVANCED_BACKUP_START = 129;
        public const int SERVICE_CONTROL_TRAY_QUIT = 130;
        public const int SERVICE_CONTROL_RSYNC_PROCESS_KILL = 131;
        public const int SERVICE_CONTROL_TRAY_LOGOUT = 132;

        /// <summary>The settings flags (pause, login, list changes) were written; reread them.</summary>
        public static void SendEventToService()
        {
            SendCommandToService(SERVICE_CONTROL_SETTINGS_CHANGED);
        }

        /// <summary>An advanced backup set or its schedule changed, or a run was asked for.</summary>
        public static void SendAdvancedBackupStartEventToService()
        {
            SendCommandToService(SERVICE_CONTROL_ADVANCED_BACKUP_START);
        }

        public static void SendTrayQuitEventToService()
        {
            SendCommandToService(SERVICE_CONTROL_TRAY_QUIT);
        }

        public static void SendRsyncProcessKillEventToService()
        {
            SendCommandToService(SERVICE_CONTROL_RSYNC_PROCESS_KILL);
        }

        public static void SendTrayLogoutEventToService()
        {
            SendCommandToService(SERVICE_CONTROL_TRAY_LOGOUT);
        }

        /// <summary>
        /// Sends the command only while the service is running; a stopped or missing service gets
        /// nothing.
        /// </summary>
        private static void SendCommandToService(int command)
        {
            try
            {
                if (App.IsServiceRunning())
                {
                    using (ServiceController service = new ServiceController(App.ServiceName))
                    {
                        service.ExecuteCommand(command);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Service command " + command + " not sent] [ " + ex.Message + " ]");
            }
        }
        #endregion

        // Working copies: App's lists change only on Save.
        private readonly List<ExcludeList> includeList = new List<ExcludeList>(App.IncludeList);
        private readonly List<ExcludeList> excludeList = new List<ExcludeList>(App.FullPathExcludeList);
        private readonly List<ExcludeList> patternList = new List<ExcludeList>(App.PartialPathExcludeList);

        public PreferencesView()
        {
            InitializeComponent();
            IncludeListBox.ItemsSource = includeList;
            ExcludeListBox.ItemsSource = excludeList;
            PatternListBox.ItemsSource = patternList;
        }

        private List<ExcludeList> ListFor(object tag)
        {
            return (string)tag == "Include" ? includeList : (string)tag == "Exclude" ? excludeList : patternList;
        }

        private ListBox BoxFor(object tag)
        {
            return (string)tag == "Include" ? IncludeListBox : (string)tag == "Exclude" ? ExcludeListBox : PatternListBox;
        }

        private static void AddEntry(List<ExcludeList> list, ListBox box, string name)
        {
            if (!string.IsNullOrEmpty(name) && !list.Exists(p => p.FullName == name))
            {
                list.Add(new ExcludeList { FullName = name });
                box.Items.Refresh();
            }
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            object tag = ((Button)sender).Tag;
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                AddEntry(ListFor(tag), BoxFor(tag), dialog.SelectedPath);
            }
        }

        private void AddPattern_Click(object sender, RoutedEventArgs e)
        {
            AddEntry(patternList, PatternListBox, PatternTB.Text.Trim());
            PatternTB.Text = string.Empty;
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            object tag = ((Button)sender).Tag;
            ExcludeList item = BoxFor(tag).SelectedItem as ExcludeList;
            if (item != null)
            {
                ListFor(tag).Remove(item);
                BoxFor(tag).Items.Refresh();
            }
        }

        private static bool SameNames(List<ExcludeList> a, List<ExcludeList> b)
        {
            return a.Select(p => p.FullName).SequenceEqual(b.Select(p => p.FullName));
        }

        private static void Replace(List<ExcludeList> target, List<ExcludeList> source)
        {
            target.Clear();
            target.AddRange(source);
        }

        /// <summary>
        /// Writes the lists where login reads them (PathListXMLFile.xml and the pattern file), sets
        /// the include/exclude changed flags for what changed and then tells the service, which
        /// reads the flags.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool includeChanged = !SameNames(includeList, App.IncludeList);
            bool excludeChanged = !SameNames(excludeList, App.FullPathExcludeList) || !SameNames(patternList, App.PartialPathExcludeList);

            Replace(App.IncludeList, includeList);
            Replace(App.FullPathExcludeList, excludeList);
            Replace(App.PartialPathExcludeList, patternList);
            try
            {
                UserInfoXMLProcessor.writeExcludeListInXML(App.FullPathExcludeList, App.IncludeList, App.PartialPathExcludeList);
                UserInfoXMLProcessor.writeExcludePatternList(App.PartialPathExcludeList);
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Preferences not saved] [ " + ex.Message + " ]");
            }

            if (includeChanged)
            {
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteincListChanged("1");
            }
            if (excludeChanged)
            {
                ConfigurationReaderWriter.CommonSettingsConfigurationReaderWriter.WriteexcListChanged("1");
            }
            SendEventToService();
            base.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>The tray keeps one preferences window; once closed, the menu makes a new one.</summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            App.preferenceWindow = null;
        }
    }
}
