/*
 * Lists the log files in the per-user SQLLogs folder and shows the selected file's text. The list
 * can be limited to the last 7 or 30 days. A double-click opens a file, and the delete icon sends
 * it to the Recycle Bin. FillLogFileList rebuilds the list from disk each time the filter changes,
 * and selection changes and key presses reload the content pane through FillRichText. Failures in
 * listing, reading, opening and deleting are logged through LogWriter.MakeLogEntry rather than
 * shown to the user.
 */
using Microsoft.VisualBasic.FileIO;
using RSyncTray;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Interaction logic for Logs.xaml
    /// </summary>
    public partial class Logs : Window
    {
        List<LogsListData> LogsList = new List<LogsListData>();
        public Logs()
        {
            InitializeComponent();
            FillLogFileList();
            // FillLogFileList does nothing while LogFilter has no selected item, so choosing a
            // filter here is what fills the list; index 2 lists every visible file.
            LogFilter.SelectedIndex = 2;
            if (LogListView.Items.Count > 0)
            {
                // The list is sorted newest first, so this selects the most recently created log.
                LogListView.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Rebuilds LogListView for the current filter index: 0 keeps files created within 7 days,
        /// 1 within 30 days, and 2 keeps all. Hidden files are skipped, and rows are added newest
        /// creation time first.
        /// </summary>
        private void FillLogFileList()
        {
            try
            {
                if (LogFilter.SelectedItem != null)
                {
                    // The folder path is built on every refresh. If the folder is missing,
                    // GetFiles throws after the list has been cleared, so the list stays empty and
                    // the error is logged.
                    var d = new DirectoryInfo(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\SQLLogs\\");

                    switch (LogFilter.SelectedIndex)
                    {
                        case 0: LogListView.Items.Clear();
                            // Calendar dates are compared, not times. For example, on the 10th a
                            // file created on the 4th is 6 days old and is shown, while one
                            // created on the 3rd is 7 days old and is left out.
                            foreach (var file in d.GetFiles().Where(file => (file.Attributes & FileAttributes.Hidden) == 0 && (DateTime.Now.Date - file.CreationTime.Date).TotalDays < 7).OrderByDescending(f => f.CreationTime))
                            {

                                LogsListData LLD = new LogsListData();
                                LLD.LogFilename = Path.GetFileNameWithoutExtension(file.FullName);
                                // The shown date is the last write time, while rows are ordered by
                                // creation time, so the dates need not appear in order.
                                LLD.Date = File.GetLastWriteTime(file.FullName).ToString();
                                LLD.LogFilePath = file.FullName;
                                // Overrides LogsListData's default error icon.
                                LLD.LogIcon = @"\Resources\ideVault_ico_backuplog.png";

                                LogListView.Items.Add(LLD);
                                // Overwritten on every pass, so after the loop it holds the name
                                // of the last row added, the oldest file.
                                Summary.Text = Path.GetFileNameWithoutExtension(file.FullName);
                            }
                            break;

                        case 1: LogListView.Items.Clear();
                            // Same test as the 7-day case with a 30-day limit: a file is kept
                            // while fewer than 30 whole calendar days separate its creation date
                            // from today.
                            foreach (var file in d.GetFiles().Where(file => (file.Attributes & FileAttributes.Hidden) == 0 && (DateTime.Now.Date - file.CreationTime.Date).TotalDays < 30).OrderByDescending(f => f.CreationTime))
                            {
                                LogsListData LLD = new LogsListData();
                                LLD.LogFilename = Path.GetFileNameWithoutExtension(file.FullName);
                                LLD.Date = File.GetLastWriteTime(file.FullName).ToString();
                                LLD.LogFilePath = file.FullName;
                                LLD.LogIcon = @"\Resources\ideVault_ico_backuplog.png";

                                LogListView.Items.Add(LLD);
                                Summary.Text = Path.GetFileNameWithoutExtension(file.FullName);
                            }
                            break;

                        case 2:
                            LogListView.Items.Clear();
                            foreach (var file in d.GetFiles().Where(file => (file.Attributes & FileAttributes.Hidden) == 0).OrderByDescending(f => f.CreationTime))
                            {
                                LogsListData LLD = new LogsListData();
                                LLD.LogFilename = Path.GetFileNameWithoutExtension(file.FullName);
                                LLD.Date = File.GetLastWriteTime(file.FullName).ToString();
                                LLD.LogFilePath = file.FullName;
                                LLD.LogIcon = @"\Resources\ideVault_ico_backuplog.png";

                                LogListView.Items.Add(LLD);
                                Summary.Text = Path.GetFileNameWithoutExtension(file.FullName);
                            }
                            break;




                    }

                }
            }
            catch (Exception ex)
            {
                // The list may be partly filled when an exception stops the loop.
                LogWriter.MakeLogEntry("[ERROR][ " + (DateTime.Now.ToString() + " ] [Exception while filling log list] " + ex.Message));
            }
        }

        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem LVI = sender as ListViewItem;
            if (LVI != null)
            {
                bool IsSelected = LVI.IsSelected;
            }
        }


        private void LogFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock Temp = sender as TextBlock;
            int Index = LogsList.FindIndex(x => x.LogFilename == Temp.Text);
        }

        private void LMD_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock Temp = sender as TextBlock;
            int Index = LogsList.FindIndex(x => x.Date == Temp.Text);
        }

        private void Delete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The row whose delete icon was clicked becomes the selected row.
                LogListView.SelectedItem = (sender as FrameworkElement).DataContext;
                if (LogListView.SelectedItem != null)
                {
                    // Shows the shell's confirmation and progress dialogs. If this throws, as it
                    // does when the user cancels, the row below is not removed.
                    FileSystem.DeleteFile((LogListView.SelectedItem as LogsListData).LogFilePath, UIOption.AllDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                    LogListView.Items.Remove(LogListView.SelectedItem);
                    // The content pane showed the deleted file, so it is emptied.
                    LogFileContent.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + (DateTime.Now.ToString() + " ] [Exception while deleting log file] " + ex.Message));
            }
        }

        private void LogListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (LogListView.SelectedItem != null)
                {
                    // Starting the process with a file path opens the file in the program
                    // associated with its extension.
                    Process.Start((LogListView.SelectedItem as LogsListData).LogFilePath);
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + (DateTime.Now.ToString() + " ] [Exception while launching SQL Logfile] " + ex.Message));
            }
        }

        private void LogListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LogListView.SelectedItem != null)
            {
                // Re-reads the whole file from disk on each selection, so the pane shows its
                // current text.
                FillRichText((LogListView.SelectedItem as LogsListData).LogFilePath);
                Summary.Text = (LogListView.SelectedItem as LogsListData).LogFilename;
            }

        }

        private void LogListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (LogListView.SelectedItem != null)
            {
                // Lets a key press reload the selected file, picking up text written to it since
                // it was last shown.
                FillRichText((LogListView.SelectedItem as LogsListData).LogFilePath);
            }
        }

        public void FillRichText(string aPath)
        {
            try
            {
                // The whole file is read at once. If the read fails, for example because the file
                // is locked or gone, the previous text stays and the error is logged.
                LogFileContent.Text = File.ReadAllText(aPath);

            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + (DateTime.Now.ToString() + " ] [Exception while reading log file] " + ex.Message));
            }
        }

        private void LogFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Emptied first because the shown file may not be in the new listing.
            LogFileContent.Text = string.Empty;
            FillLogFileList();
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void CloseTB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left button is down, which holds in this handler.
            this.DragMove();
        }
    }
}
