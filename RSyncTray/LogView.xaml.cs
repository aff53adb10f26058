using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using Microsoft.VisualBasic.FileIO;

namespace RSyncTray
{
    /// <summary>
    /// Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView : Window
    {
        /// <summary>
        /// Tab index requested by the caller; it is applied to ViewLogTab in the constructor after
        /// the filter is set.
        /// </summary>
        int nTabIndex;
        /// <summary>
        /// ViewLogTabIndex picks the tab to open on: 0 is the regular logs and 1 is the advanced
        /// logs.
        /// </summary>
        public LogView(int ViewLogTabIndex = 0)
        {
            InitializeComponent();
            
            nTabIndex = ViewLogTabIndex;

            // The filter is set before the tab so that LogFilter.SelectedItem is not null when the
            // tab change fills the list. If the tab is already 0, setting it does not raise
            // SelectionChanged, so this filter change is what fills the list.
            LogFilter.SelectedIndex = 0;

            ViewLogTab.SelectedIndex = nTabIndex;

        }

        /// <summary>
        /// Lists files in the user's Log folder that match the chosen filter, newest write first.
        /// Nothing is listed until a filter item is selected.
        /// </summary>
        private void FillRegularLogFileList()
        {
            try
            {
                if (LogFilter.SelectedItem != null)
                {
                    DirectoryInfo currentUserDirectory = new DirectoryInfo(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\Log\\");
                    LogFileList.Items.Clear();
                    LogFileContent.Text = string.Empty;
                    if (currentUserDirectory.Exists)
                    {
                        // The three cases differ only in the age limit: 0 means under 7 days, 1
                        // means under 30 days and 2 means no limit. The age is the whole number of
                        // calendar days between today and the creation date, so a file created
                        // yesterday at 23:59 counts as 1 day old.
                        switch (this.LogFilter.SelectedIndex)
                        {
                            case 0:
                                LogFileList.Items.Clear();
                                foreach (FileInfo file in from file in currentUserDirectory.GetFiles()
                                                          where (file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                                                               && (DateTime.Now.Date - file.CreationTime.Date).TotalDays < 7
                                                          orderby file.LastWriteTime descending
                                                          select file)
                                {
                                    FileFolderItem item = new FileFolderItem();
                                    // Split(null) splits on any whitespace, so "Backup 2020" gives
                                    // {"Backup", "2020"}. Names with no whitespace give a single
                                    // part and are skipped. Any text after the second part is not
                                    // shown.
                                    string[] fileparts = System.IO.Path.GetFileNameWithoutExtension(file.FullName).Split(null);
                                    if (fileparts.Count() > 1)
                                    {
                                        // Only "backup" and "restore", in any case, get an icon.
                                        // Any other first word still lists the file, but with no
                                        // icon.
                                        if (fileparts[0].ToLower() == "backup")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_backuplog.png";
                                        }
                                        else if (fileparts[0].ToLower() == "restore")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_restorelog.png";
                                        }
                                        item.Filename = fileparts[1];
                                        item.ModifiedDate = File.GetLastWriteTime(file.FullName).ToString();
                                        item.Path = file.FullName;
                                        LogFileList.Items.Add(item);
                                    }

                                }
                                break;

                            case 1:
                                LogFileList.Items.Clear();
                                foreach (FileInfo file in from file in currentUserDirectory.GetFiles()
                                                          where (file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                                                               && (DateTime.Now.Date - file.CreationTime.Date).TotalDays < 30
                                                          orderby file.LastWriteTime descending
                                                          select file)
                                {
                                    FileFolderItem item = new FileFolderItem();
                                    string[] fileparts = System.IO.Path.GetFileNameWithoutExtension(file.FullName).Split(null);
                                    if (fileparts.Count() > 1)
                                    {
                                        if (fileparts[0].ToLower() == "backup")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_backuplog.png";
                                        }
                                        else if (fileparts[0].ToLower() == "restore")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_restorelog.png";
                                        }
                                        item.Filename = fileparts[1];
                                        item.ModifiedDate = File.GetLastWriteTime(file.FullName).ToString();
                                        item.Path = file.FullName;
                                        LogFileList.Items.Add(item);
                                    }

                                }
                                break;

                            case 2:
                                LogFileList.Items.Clear();
                                foreach (FileInfo file in from file in currentUserDirectory.GetFiles()
                                                          where (file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                                                          orderby file.LastWriteTime descending
                                                          select file)
                                {
                                    FileFolderItem item = new FileFolderItem();
                                    string[] fileparts = System.IO.Path.GetFileNameWithoutExtension(file.FullName).Split(null);
                                    if (fileparts.Count() > 1)
                                    {
                                        if (fileparts[0].ToLower() == "backup")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_backuplog.png";
                                        }
                                        else if (fileparts[0].ToLower() == "restore")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_restorelog.png";
                                        }
                                        item.Filename = fileparts[1];
                                        item.ModifiedDate = File.GetLastWriteTime(file.FullName).ToString();
                                        item.Path = file.FullName;
                                        LogFileList.Items.Add(item);
                                    }
                                }
                                break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while filling log list] " + ex.Message);
            }

        }
        /// <summary>
        /// Same as FillRegularLogFileList, but reads the "Adv Log" folder instead of "Log".
        /// </summary>
        private void FillAdvancedLogFileList()
        {
           
            try
            {
                if (LogFilter.SelectedItem != null)
                {
                    DirectoryInfo currentUserDirectory = new DirectoryInfo(PathOfConfigFiles.ApplicationdataFolderWithUsername()+"\\Adv Log\\");
                    LogFileList.Items.Clear();
                    LogFileContent.Text = string.Empty;
                    if (currentUserDirectory.Exists)
                    {
                        switch (this.LogFilter.SelectedIndex)
                        {
                            case 0:
                                LogFileList.Items.Clear();
                                foreach (FileInfo file in from file in currentUserDirectory.GetFiles()
                                                          where (file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                                                               && (DateTime.Now.Date - file.CreationTime.Date).TotalDays < 7
                                                          orderby file.LastWriteTime descending
                                                          select file)
                                {
                                    FileFolderItem item = new FileFolderItem();
                                    string[] fileparts = System.IO.Path.GetFileNameWithoutExtension(file.FullName).Split(null);
                                    if (fileparts.Count() > 1)
                                    {
                                        if (fileparts[0].ToLower() == "backup")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_backuplog.png";
                                        }
                                        else if (fileparts[0].ToLower() == "restore")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_restorelog.png";
                                        }
                                        item.Filename = fileparts[1];
                                        item.ModifiedDate = File.GetLastWriteTime(file.FullName).ToString();
                                        item.Path = file.FullName;
                                        LogFileList.Items.Add(item);
                                    }

                                }
                                break;

                            case 1:
                                LogFileList.Items.Clear();
                                foreach (FileInfo file in from file in currentUserDirectory.GetFiles()
                                                          where (file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                                                               && (DateTime.Now.Date - file.CreationTime.Date).TotalDays < 30
                                                          orderby file.LastWriteTime descending
                                                          select file)
                                {
                                    FileFolderItem item = new FileFolderItem();
                                    string[] fileparts = System.IO.Path.GetFileNameWithoutExtension(file.FullName).Split(null);
                                    if (fileparts.Count() > 1)
                                    {
                                        if (fileparts[0].ToLower() == "backup")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_backuplog.png";
                                        }
                                        else if (fileparts[0].ToLower() == "restore")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_restorelog.png";
                                        }
                                        item.Filename = fileparts[1];
                                        item.ModifiedDate = File.GetLastWriteTime(file.FullName).ToString();
                                        item.Path = file.FullName;
                                        LogFileList.Items.Add(item);
                                    }

                                }
                                break;

                            case 2:
                                LogFileList.Items.Clear();
                                foreach (FileInfo file in from file in currentUserDirectory.GetFiles()
                                                          where (file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                                                          orderby file.LastWriteTime descending
                                                          select file)
                                {
                                    FileFolderItem item = new FileFolderItem();
                                    string[] fileparts = System.IO.Path.GetFileNameWithoutExtension(file.FullName).Split(null);
                                    if (fileparts.Count() > 1)
                                    {
                                        if (fileparts[0].ToLower() == "backup")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_backuplog.png";
                                        }
                                        else if (fileparts[0].ToLower() == "restore")
                                        {
                                            item.BkpSetIcon = "/Resources/belraRo_ico_restorelog.png";
                                        }
                                        item.Filename = fileparts[1];
                                        item.ModifiedDate = File.GetLastWriteTime(file.FullName).ToString();
                                        item.Path = file.FullName;
                                        LogFileList.Items.Add(item);
                                    }
                                }
                                break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while filling Advanced log list] " + ex.Message);
            }
        }

        private void CloseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
                // Clearing the App reference lets the next open request create a new LogView. This
                // happens only after Close returns without an exception.
                App.logViewWindow = null;
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while Close] " + ex.Message);
            }
        }

        /// <summary>
        /// A key press reloads the content of the current selection. Arrow keys that move the
        /// selection are also handled by LogFileList_SelectionChanged.
        /// </summary>
        private void LogFileList_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (LogFileList.SelectedItem != null)
                {
                    FillRichText((LogFileList.SelectedItem as FileFolderItem).Path);
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception LogFileList_KeyDown] " + ex.Message);
            }
        }

        /// <summary>
        /// Fills log content in textarea
        /// </summary>
        /// <param name="aPath"></param>
        public void FillRichText(string aPath)
        {
            try
            {
                string strLogContent = string.Empty;
                // On any read failure FetchLogs sets the string to empty, so a missing or locked
                // file clears the pane and raises no error.
                FetchLogs(ref strLogContent, aPath);
                LogFileContent.Text = strLogContent;

            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while reading log file] " + ex.Message);
            }
            
        }

        /// <summary>
        /// Read Log file contentents
        /// </summary>
        /// <param name="logsData"></param>
        /// <param name="fileName"></param>
        /// <param name="readLenInKB"></param>
        private void FetchLogs(ref string logsData, string fileName, int readLenInKB = 20) 
        { 
            FileStream fs = null;
    
            try 
            { 
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); 
                if (fs != null) 
                { 
                    // Getting the length of file
                    long fileLen = fs.Length;
                    long startOfContentToRead = 0;

                    // Files of 20 KB or less are read whole, from offset 0.
                    if ((fileLen - (readLenInKB*1024)) > 0) 
                    {
                        startOfContentToRead = Convert.ToInt32(fileLen - (readLenInKB*1024));                        // setting Seek position to read from last 20KB
                        fs.Seek(((readLenInKB*1024))*(-1), SeekOrigin.End); 
                        // Reading nearest new line from last 20KB
                        char readChar = Convert.ToChar((fs.ReadByte())); 
                        fs.Seek(-1L, SeekOrigin.Current);
                        // The loop steps back one byte at a time, so reading a byte and seeking
                        // back leaves the position on that byte (the first one too, through the
                        // seek above). If no line break exists before the window, seeking before
                        // offset 0 throws an IOException and the catch returns empty content.
                        while ((readChar != '\n') && (readChar != '\r')) 
                        { 
                            fs.Seek(-1L, SeekOrigin.Current); 
                            readChar = Convert.ToChar(fs.ReadByte()); 
                            fs.Seek(-1L, SeekOrigin.Current); 
                        }
                        // increment by 1 due to readChar=='\n' 
                        startOfContentToRead = fs.Seek(1L, SeekOrigin.Current);
                    }
                        
                    // The buffer covers everything from the start point to the end of the file.
                    // Because it is decoded as UTF-8, starting at a line break avoids splitting a
                    // multi-byte character.
                    byte[] bytes = new byte[(fileLen - (startOfContentToRead))]; 
                    if (bytes != null) 
                    { 
                        // read the content from [newlineAt, fileLen] only 
                        fs.Read(bytes, 0, Convert.ToInt32(fileLen - (startOfContentToRead))); 
                        logsData = Encoding.UTF8.GetString(bytes);
                    } 
                    fs.Close(); 
                } 
            } 
            catch (Exception) 
            { 
                logsData = ""; 
                if (fs != null)
                    fs.Close();
            } 
        }

        private void LogFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Reselecting the first row below reloads the content for the new list.
                LogFileContent.Text = "";
                if (ViewLogTab.SelectedIndex == 0)
                {
                    FillRegularLogFileList();
                }
                else if (ViewLogTab.SelectedIndex == 1)
                {
                    FillAdvancedLogFileList();
                }

                // Selecting row 0 shows the newest log. When the list is empty, SelectedIndex is
                // -1 and setting 0 selects nothing.
                if (LogFileList.SelectedIndex != 0)
                {
                    LogFileList.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while LogFilter_SelectionChanged] " + ex.Message);
            }
        }

        private void LogFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The wait cursor covers the file read. Resetting the override to null afterwards
            // lets each element show its own cursor again.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                if (LogFileList.SelectedItem != null)
                {
                    FillRichText((LogFileList.SelectedItem as FileFolderItem).Path);
                }

            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while LogFileList_SelectionChanged] " + ex.Message);
            }
            Mouse.OverrideCursor=null;
        }

        /// <summary>
        /// The delete image runs this handler. It first selects the row whose icon was clicked,
        /// then acts on the selected row.
        /// </summary>
        private void Delete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                LogFileList.SelectedItem = (sender as FrameworkElement).DataContext;
                if (LogFileList.SelectedItem != null)
                {
                    // Shows the shell's confirm and progress dialogs and sends the file to the
                    // recycle bin. If the user cancels, ThrowException ends here in the catch, so
                    // the row stays in the list with its file.
                    FileSystem.DeleteFile((LogFileList.SelectedItem as FileFolderItem).Path, UIOption.AllDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);

                    LogFileList.Items.Remove(LogFileList.SelectedItem);
                    LogFileContent.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while deleting log file] " + ex.Message);
            }
        }

        private void LogFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (LogFileList.SelectedItem != null)
                {
                    // Opens the log with whatever program the shell associates with its extension.
                    System.Diagnostics.Process.Start((LogFileList.SelectedItem as FileFolderItem).Path);
                }

            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while launching lof file] " + ex.Message);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The window has no title bar, so a drag anywhere on it moves it. DragMove throws
                // if the left button is already released, and the catch only logs that.
                this.DragMove();
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while Window_MouseLeftButtonDown] " + ex.Message);
            }
        }

        private void ViewLogTab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Switching tabs reloads the list for that folder with the current filter and then selects
        /// the newest entry.
        /// </summary>
        private void ViewLogTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ViewLogTab.SelectedIndex == 0)
                {
                    FillRegularLogFileList();
                }
                else if (ViewLogTab.SelectedIndex == 1)
                {
                    FillAdvancedLogFileList();
                }

                if (LogFileList.SelectedIndex != 0)
                {
                    LogFileList.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while ViewLogTab_SelectionChanged] " + ex.Message);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();

                App.logViewWindow = null;
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString() + " ] [Exception while CloseButton] " + ex.Message);
            }
        }

        private void CloseWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover image for the close button. CloseWindow_MouseLeave puts back the image set in
            // the XAML.
            CloseWindow.Source = new BitmapImage(new Uri("/Resources/close-icon_Mover.png", UriKind.Relative));
        }

        private void CloseWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseWindow.Source = new BitmapImage(new Uri("/Resources/BriveDorVault_status_close.png", UriKind.Relative));
        }
      
    }
}
