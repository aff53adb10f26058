/*
 * A WPF feedback window gathers a username, an optional contact and an optional message, and
 * builds one plain-text report from them, the OS version and the tail of each of a fixed list of
 * log files. Send_Click validates the form and calls SendFeedbackMail, which calls FetchLogs once
 * per file, saves the report, then calls PostFeedback to send it as a URL-encoded form body over
 * HTTPS. These methods share state through two fields: defaultPath tells FetchLogs which folder to
 * read, and m_fullData carries the body to PostFeedback. The other handlers close the window, swap
 * the close icon on hover and show or hide the blocks beside the text fields.
 */
using Microsoft.Win32;
using System;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RSyncTray;
using System.Net;
using System.IO;
using System.Text;

namespace VelveMex
{
    /// <summary>
    /// Interaction logic for VaultFeedback.xaml
    /// </summary>
    public partial class VaultFeedback : Window
    {
        /// <summary>
        /// Folder that FetchLogs reads from. It must end with a backslash because file names are
        /// appended to it directly, and SendFeedbackMail points it at two different folders in
        /// turn.
        /// </summary>
        private string defaultPath = string.Empty;
        /// <summary>
        /// Form-encoded body built by SendFeedbackMail and sent by PostFeedback.
        /// </summary>
        private string m_fullData = string.Empty;

        public VaultFeedback()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu item, the close button and the mouse-down handler further down all just close
        /// the window; nothing typed is kept.
        /// </summary>
        private void CloseMenuStripItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            base.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty field is rejected, and it is caught before any folder or file is
            // touched. The window stays open with the message in ErrorText.
            if(String.IsNullOrEmpty(UsernameText.Text))
            {
                ErrorText.Text = "Username cannot be empty";
                return;
            }

            // Sending runs synchronously on the UI thread. The wait cursor covers the time spent
            // reading files and posting, and the window closes only after that finishes. A report
            // that can't be written (a username that is no folder name, an I/O error) is shown
            // here and the window stays open.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                SendFeedbackMail();
            }
            catch (Exception ex)
            {
                // Failures while posting never reach this catch, because PostFeedback logs and
                // swallows its own exceptions. Only errors from building or saving the report show
                // up here.
                ErrorText.Text = ex.Message;
                return;
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            // Reached only when no exception occurred. The return in the catch skips it, but the
            // finally block still restores the cursor.
            base.Close();
        }

        //Fetch log files
        private void SendFeedbackMail()
        {
            // First source folder, under the roaming application data folder. CreateDirectory
            // returns without error when the folder already exists, so repeated sends are fine,
            // and a missing folder just leaves every section empty.
            defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            defaultPath += @"\BriveDorVault\Log\";
            System.IO.Directory.CreateDirectory(defaultPath);

            string mailContent = "";

            // These header lines are fixed text, and each ends in "\n" so the next line starts on
            // a new row.
            string vaultReleaseInfo = "BriveDor Vault Release Date : 28/04/2016\n";
            mailContent += vaultReleaseInfo;

            string osVersion = "Operating System : ";
            osVersion += Environment.OSVersion.ToString();
            osVersion += "\n";
            mailContent += osVersion;

            string version = "Version : ";
            version += "1.0";
            version += "\n";
            mailContent += version;

            string username = "Username : ";
            username += UsernameText.Text;
            // With a contact the text becomes "Username : x\nUser Contact : y"; without one it is
            // just "Username : x" with no newline. The message part supplies its own leading "\n"
            // and the tray header starts with "\n\n", so a blank line comes before the logs either
            // way.
            if (!String.IsNullOrEmpty(ContactNumberText.Text))
            {
                username += "\n";
                mailContent += username;
                string contact = "User Contact : ";
                contact += ContactNumberText.Text;
                mailContent += contact;
            }
            else
            {
                mailContent += username;
            }
            
            if (!String.IsNullOrEmpty(MessageText.Text))
            {
                string suggestionIssue = "\n";
                suggestionIssue += "Suggestion/Issue : ";
                suggestionIssue += MessageText.Text;
                mailContent += suggestionIssue;
            }
            
            // Tray Log
            string header = "\n\n";
            // Each section is a marker line, the file's tail and an end marker. A missing or
            // unreadable file leaves nothing between the two markers.
            header += "************Tray Log Starts************\n";
            mailContent += header;

            string trayLog = "";
            // Up to about 20 KB (20480 bytes) from the end of each file in the first folder; see
            // FetchLogs for how the start is chosen.
            FetchLogs(ref trayLog, "VaultTrayTrace.txt", 20);
            mailContent += trayLog;

            string footer = "\n";
            footer += "************Trace Log Ends************\n\n";
            mailContent += footer;


            // ADVBackup
            string advBackupHeader = "\n";
            advBackupHeader += "************AdvBackup.txt Starts************\n";
            mailContent += advBackupHeader;

            string advBackupLog = "";
            FetchLogs(ref advBackupLog, "AdvBackup.txt", 20);
            mailContent += advBackupLog;

            string advBackupFooter = "\n";
            advBackupFooter += "************AdvBackup.txt Ends************\n\n";
            mailContent += advBackupFooter;

            // Sch Log
            string schLogHeader = "\n";
            schLogHeader += "************SchLog.txt Starts************\n";
            mailContent += schLogHeader;

            string schLog = "";
            FetchLogs(ref schLog, "SchLog.txt", 20);
            mailContent += schLog;

            string schLogFooter = "\n";
            schLogFooter += "************SchLog.txt Ends************\n\n";
            mailContent += schLogFooter;

            // Log
            string logHeader = "\n";
            logHeader += "************log.txt Starts************\n";
            mailContent += logHeader;

            string logFile = "";
            FetchLogs(ref logFile, "log.txt", 20);
            mailContent += logFile;

            string logFooter = "\n";
            logFooter += "************log.txt Ends************\n";
            mailContent += logFooter;

            // Adv Log
            string advLogHeader = "\n";
            advLogHeader += "************Advlog.txt Starts************\n";
            mailContent += advLogHeader;

            string advlog = "";
            FetchLogs(ref advlog, "Advlog.txt", 20);
            mailContent += advlog;

            string advLogFooter = "\n";
            advLogFooter += "************Advlog.txt Ends************\n";
            mailContent += advLogFooter;

            // Vault
            string vaultHeader = "\n";
            vaultHeader += "************BriveDorVault.txt Starts************\n";
            mailContent += vaultHeader;

            string vault = "";
            FetchLogs(ref vault, "BriveDorVault.txt", 20);
            mailContent += vault;

            string vaultFooter = "\n";
            vaultFooter += "************BriveDorVault.txt Ends************\n\n";
            mailContent += vaultFooter;

            // Error Log
            string errLogHeader = "\n";
            errLogHeader += "************error_log.txt Starts************\n";
            mailContent += errLogHeader;

            string errLogFile = "";
            FetchLogs(ref errLogFile, "error_log.txt", 20);
            mailContent += errLogFile;

            string errLogFooter = "\n";
            errLogFooter += "************error_log.txt Ends************\n\n";
            mailContent += errLogFooter;

            // Event Log Sequence
            string eventSeqHeader = "\n";
            eventSeqHeader += "************WinEvtSeqLog.txt Starts************\n";
            mailContent += eventSeqHeader;

            string eventSeqFile = "";
            FetchLogs(ref eventSeqFile, "WinEvtSeqLog.txt", 20);
            mailContent += eventSeqFile;

            string eventSeqFooter = "\n";
            eventSeqFooter += "************WinEvtSeqLog.txt Ends************\n\n";
            mailContent += eventSeqFooter;


            // From here on defaultPath names the per-user folder, so every FetchLogs call below
            // reads from it and the report is saved there. Moving any of the later calls above
            // this switch would make it look in the Log folder instead.
            defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The username is trimmed before it becomes one folder segment of the path.
            defaultPath = defaultPath + @"\BriveDorVault\" + UsernameText.Text.Trim() + @"\IBCOMMON\";
            System.IO.Directory.CreateDirectory(defaultPath);

            // Advanced Backup Log Header
            string advBackupLogHeader = "\n";
            // Outer marker around the ten per-user sections that follow; its closing marker comes
            // after the mount failure section.
            advBackupLogHeader += "************Advanced Backup Log Starts************\n\n";
            mailContent += advBackupLogHeader;

            // Cluster Mail Trace
            string clusterMailTraceHeader = "\n";
            clusterMailTraceHeader += "************clusterMailTrace.txt Starts************\n";
            mailContent += clusterMailTraceHeader;

            string clusterMailTrace = "";
            // The per-user files pass 10, so their sections keep about the last 10240 bytes.
            FetchLogs(ref clusterMailTrace, "clusterMailTrace.txt", 10);
            mailContent += clusterMailTrace;

            string clusterMailTraceFooter = "\n";
            clusterMailTraceFooter += "************clusterMailTrace.txt Ends************\n\n";
            mailContent += clusterMailTraceFooter;

            // Exchange VSS Trace
            string exchangeVSSTraceHeader = "\n";
            exchangeVSSTraceHeader += "************ExchangeVSS_Trace.txt Starts************\n";
            mailContent += exchangeVSSTraceHeader;

            string exchangeVSSTrace = "";
            FetchLogs(ref exchangeVSSTrace, "ExchangeVSS_Trace.txt", 10);
            mailContent += exchangeVSSTrace;

            string exchangeVSSTraceFooter = "\n";
            exchangeVSSTraceFooter += "************ExchangeVSS_Trace.txt Ends************\n\n";
            mailContent += exchangeVSSTraceFooter;

            // IBWServiceLog Header
            string ibwServiceLogHeader = "\n";
            ibwServiceLogHeader += "************IBWServiceLog.txt Starts************\n";
            mailContent += ibwServiceLogHeader;

            string ibwServiceLog = "";
            FetchLogs(ref ibwServiceLog, "IBWServiceLog.txt", 10);
            mailContent += ibwServiceLog;

            string ibwServiceLogFooter = "\n";
            ibwServiceLogFooter += "************IBWServiceLog.txt Ends************\n\n";
            mailContent += ibwServiceLogFooter;

            // Sql Backup Log
            string sqlBackupLogHeader = "\n";
            sqlBackupLogHeader += "************SQLBackupLog.txt Starts************\n";
            mailContent += sqlBackupLogHeader;

            string sqlBackupLog = "";
            FetchLogs(ref sqlBackupLog, "SQLBackupLog.txt", 10);
            mailContent += sqlBackupLog;

            string sqlBackupLogFooter = "\n";
            sqlBackupLogFooter += "************SQLBackupLog.txt Ends************\n\n";
            mailContent += sqlBackupLogFooter;

            // Sql Backup Trace Fie
            string sqlBackupTraceFileHeader = "\n";
            sqlBackupTraceFileHeader += "************SQLBackupTraceFile.txt Starts************\n";
            mailContent += sqlBackupTraceFileHeader;

            string sqlBackupTraceFile = "";
            FetchLogs(ref sqlBackupTraceFile, "SQLBackupTraceFile.txt", 10);
            mailContent += sqlBackupTraceFile;

            string sqlBackupTraceFileFooter = "\n";
            sqlBackupTraceFileFooter += "************SQLBackupTraceFile.txt Ends************\n\n";
            mailContent += sqlBackupTraceFileFooter;

            // Sql Error Backup Fie
            string sqlErrorBackupFileHeader = "\n";
            sqlErrorBackupFileHeader += "************SQLErrorBackupFile.txt Starts************\n";
            mailContent += sqlErrorBackupFileHeader;

            string sqlErrorBackupFile = "";
            FetchLogs(ref sqlErrorBackupFile, "SQLErrorBackupFile.txt", 10);
            mailContent += sqlErrorBackupFile;

            string sqlErrorBackupFileFooter = "\n";
            sqlErrorBackupFileFooter += "************SQLErrorBackupFile.txt Ends************\n\n";
            mailContent += sqlErrorBackupFileFooter;

            // Sql Server Backup Log

            string sqlServerBackupLogHeader = "\n";
            sqlServerBackupLogHeader += "************SQLServerBackupLog.txt Starts************\n";
            mailContent += sqlServerBackupLogHeader;

            string sqlServerBackupLog = "";
            FetchLogs(ref sqlServerBackupLog, "SQLServerBackupLog.txt", 10);
            mailContent += sqlServerBackupLog;

            string sqlServerBackupLogFooter = "\n";
            sqlServerBackupLogFooter += "************SQLServerBackupLog.txt Ends************\n\n";
            mailContent += sqlServerBackupLogFooter;

            // Tracefile.txt

            string tracefileHeader = "\n";
            tracefileHeader += "************Tracefile.txt Starts************\n";
            mailContent += tracefileHeader;

            string tracefile = "";
            FetchLogs(ref tracefile, "Tracefile.txt", 10);
            mailContent += tracefile;

            string tracefileFooter = "\n";
            tracefileFooter += "************Tracefile.txt Ends************\n\n";
            mailContent += tracefileFooter;

            // VaultPluginTrace.txt
            string vaultPluginTraceHeader = "\n";
            vaultPluginTraceHeader += "************VaultPluginTrace.txt Starts************\n";
            mailContent += vaultPluginTraceHeader;

            string vaultPluginTrace = "";
            FetchLogs(ref vaultPluginTrace, "VaultPluginTrace.txt", 10);
            mailContent += vaultPluginTrace;

            string vaultPluginTraceFooter = "\n";
            vaultPluginTraceFooter += "************VaultPluginTrace.txt Ends************\n\n";
            mailContent += vaultPluginTraceFooter;

            // SQLErrorAttachFile.txt

            string sqlErrorAttachFileHeader = "\n";
            sqlErrorAttachFileHeader += "************SQLErrorAttachFile.txt Starts************\n";
            mailContent += sqlErrorAttachFileHeader;

            string sqlErrorAttachFile = "";
            FetchLogs(ref sqlErrorAttachFile, "SQLErrorAttachFile.txt", 10);
            mailContent += sqlErrorAttachFile;

            string sqlErrorAttachFileFooter = "\n";
            sqlErrorAttachFileFooter += "************SQLErrorAttachFile.txt Ends************\n\n";
            mailContent += sqlErrorAttachFileFooter;

            // restorefailure

            string restorefailureHeader = "\n";
            restorefailureHeader += "************restorefailure.txt Starts************\n";
            mailContent += restorefailureHeader;

            string restorefailure = "";
            FetchLogs(ref restorefailure, "restorefailure.txt", 10);
            mailContent += restorefailure;

            string restorefailureFooter = "\n";
            restorefailureFooter += "************restorefailure.txt Ends************\n\n";
            mailContent += restorefailureFooter;

            // mountfailure

            string mountfailureHeader = "\n";
            mountfailureHeader += "************mountfailure.txt Starts************\n";
            mailContent += mountfailureHeader;

            string mountfailure = "";
            FetchLogs(ref mountfailure, "mountfailure.txt", 10);
            mailContent += mountfailure;

            string mountfailureFooter = "\n";
            mountfailureFooter += "************mountfailure.txt Ends************\n\n";
            mailContent += mountfailureFooter;

            // Advanced Backup Log Footer
            string advbackupLogfooter = "\n\n";
            advbackupLogfooter += "************Advanced Backup Log Ends************\n\n";
            mailContent += advbackupLogfooter;

            //Write File
            if (System.IO.File.Exists(defaultPath + "SentErrorReport.txt"))
            {
                System.IO.File.Delete(defaultPath + "SentErrorReport.txt");
            }

            using (System.IO.FileStream fs = System.IO.File.Create(defaultPath + "SentErrorReport.txt"))
            {
                // The report text is saved as UTF-8.
                Byte[] info = new System.Text.UTF8Encoding(true).GetBytes(mailContent);
                fs.Write(info, 0, info.Length);
            }

            // The body holds three key=value pairs with URL-encoded values, joined by "\r\n&". The
            // same separator also follows the CONTENT value.
            string postData = "EMAIL=";
            postData += HttpUtility.UrlEncode("support@feedback.example");
            postData += "\r\n&";
            postData += "SUBJECT=";
            postData += HttpUtility.UrlEncode("BriveDor Vault : User Feedback");
            postData += "\r\n&";
            postData += "CONTENT=";
            // UrlEncode turns newlines, spaces and non-ASCII characters of the report into
            // escapes, so the whole body is ASCII.
            postData += HttpUtility.UrlEncode(mailContent);
            postData += "\r\n&";

            // The encoded body is kept in a field because PostFeedback takes no arguments and
            // reads it from here.
            m_fullData = postData;

            // A failed post is only logged, so SendFeedbackMail still returns normally and
            // Send_Click closes the window.
            PostFeedback();
        }

        /// <summary>
        /// Sends m_fullData in one POST and records the outcome through LogWriter. Every failure is
        /// caught here, and the user is never told of it.
        /// </summary>
        private void PostFeedback()
        {
            try
            {
                /* Setting for Http Request Start */
                HttpWebRequest HttpRequest = (HttpWebRequest)WebRequest.Create(@"https://notify.example/cgi-bin/Notify_unicode");

                if (HttpRequest != null)
                {
                    HttpRequest.Method = "POST"; // Post method
                    // The length is counted in characters. It equals the byte count sent because
                    // ASCII encoding gives one byte per character.
                    HttpRequest.ContentLength = m_fullData.Length; // Content length of message
                    HttpRequest.ContentType = "application/x-www-form-urlencoded"; // content type
                    // The body has to be written and the stream closed before GetResponse is
                    // called, otherwise the request is not complete.
                    Stream PostStream = HttpRequest.GetRequestStream();
                    byte[] PostBytes = System.Text.Encoding.ASCII.GetBytes(m_fullData);
                    PostStream.Write(PostBytes, 0, PostBytes.Length); // Push out the stream
                    PostStream.Close();
                    // For 4xx and 5xx status codes GetResponse throws WebException, so those cases
                    // end in the catch. The else branch handles any response that returns without
                    // throwing but is not 200.
                    HttpWebResponse HttpResponse = (HttpWebResponse)HttpRequest.GetResponse();
                    if (HttpResponse != null && HttpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string ResponseValue = HttpResponse.StatusDescription;
                        // Reads the response body to the end before closing the response and the
                        // reader.
                        StreamReader ReadResponseStream = new StreamReader(HttpResponse.GetResponseStream());
                        String finalRespStr = ReadResponseStream.ReadToEnd();
                        HttpResponse.Close();
                        ReadResponseStream.Close();
                        LogWriter.MakeLogEntry(DateTime.Now + "[Send Error Report] - Success");
                    }
                    else
                    {
                        LogWriter.MakeLogEntry(DateTime.Now + "[Send Error Report] - Failed due to null response from server");
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is logged with a timestamp prefix; nothing is rethrown.
                LogWriter.MakeLogEntry(DateTime.Now + "[Send Error Report] - exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Prefills the username from App.user when one is set. Hidden, unlike Collapsed, keeps the
        /// block's layout space, so the form does not shift when it appears.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!String.IsNullOrEmpty(App.user.username))
            {
                UsernameText.Text = App.user.username;
                UsernameBlock.Visibility = Visibility.Visible;
            }
            else
            {
                UsernameText.Text = String.Empty;
                UsernameBlock.Visibility = Visibility.Hidden;
            }           
        }

        //To fetch exact log data from the log file
        private void FetchLogs(ref string logsData, string fileName, int readLenInKB = 20)
        {
            string logs_path = defaultPath + fileName;
            System.IO.FileStream MyFile = null;

            try
            {
                // FileShare.ReadWrite lets the file open even while another process holds it open
                // for writing. A missing file throws here and the catch returns an empty string.
                MyFile = new System.IO.FileStream(logs_path, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
                if (MyFile != null)
                {
                    long fileSize = MyFile.Length;
                    long offSet = 0;
                    // The test is strictly greater than, so a file of exactly 20480 bytes with 20
                    // is read whole, starting at offset 0.
                    if ((fileSize - (readLenInKB * 1024L)) > 0)
                    {
                        offSet = fileSize - (readLenInKB * 1024L);

                        // The position is now fileSize minus the window size, the first byte of
                        // the window.
                        MyFile.Seek(-(readLenInKB * 1024), System.IO.SeekOrigin.End);

                        // If the window's first byte is already a line break, the loop below is
                        // skipped and the read starts one byte after it.
                        char a = Convert.ToChar(MyFile.ReadByte());
                        MyFile.Seek(-1, SeekOrigin.Current);

                        // Walks backward one byte at a time. Each pass seeks back over the byte
                        // just read, so the position stays on the byte read (the first one too)
                        // and moves toward the start of the file until a '\n' or '\r' is found.
                        while (a != '\n' && a != '\r')
                        {
                            MyFile.Seek(-1, SeekOrigin.Current);
                            a = Convert.ToChar(MyFile.ReadByte());
                            MyFile.Seek(-1, SeekOrigin.Current);
                        }

                        // Steps past the break found. The new position becomes offSet, the first
                        // byte of the returned text.
                        offSet = MyFile.Seek(1, SeekOrigin.Current);
                    }

                    // Starting just after '\n' or '\r' also means decoding starts on a character
                    // boundary, because those bytes never occur inside a multi-byte UTF-8
                    // sequence.
                    byte[] myarr = new byte[fileSize - offSet];

                    if (myarr != null)
                    {
                        // Reads from the current position to the end. When offSet is 0 no seek
                        // happened, so the position is still at the start.
                        MyFile.Read(myarr, 0, (int)(fileSize - offSet));
                        logsData = System.Text.Encoding.UTF8.GetString(myarr);
                    }

                    MyFile.Close();
                }
            }
            catch (Exception ex)
            {
                // A missing file, a read error, or a window with no line break before it (the scan
                // then seeks before the start of the file and Seek throws) all give an empty
                // section. The stream is closed if it was opened.
                logsData = "";
                if (MyFile != null)
                    MyFile.Close();
            }
        }

        /// <summary>
        /// Each field's block is shown while the field has focus. When focus leaves, the block
        /// stays only if the trimmed text is non-empty; the contact and message fields below follow
        /// the same rule.
        /// </summary>
        private void UsernameText_GotFocus(object sender, RoutedEventArgs e)
        {
            UsernameBlock.Visibility = Visibility.Visible;
        }

        private void UsernameText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(UsernameText.Text.Trim()))
                UsernameBlock.Visibility = Visibility.Hidden;
            else
                UsernameBlock.Visibility = Visibility.Visible;
        }

        private void ContactNumberText_GotFocus(object sender, RoutedEventArgs e)
        {
            ContactNumberBlock.Visibility = Visibility.Visible;
        }

        private void ContactNumberText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(ContactNumberText.Text.Trim()))
                ContactNumberBlock.Visibility = Visibility.Hidden;
            else
                ContactNumberBlock.Visibility = Visibility.Visible;
        }

        private void MessageText_GotFocus(object sender, RoutedEventArgs e)
        {
            MessageBlock.Visibility = Visibility.Visible;
        }

        private void MessageText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(MessageText.Text.Trim()))
                MessageBlock.Visibility = Visibility.Hidden;
            else
                MessageBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hovering swaps the close icon. The relative URIs resolve against the application's
        /// resources.
        /// </summary>
        private void CloseWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseWindow.Source = new BitmapImage(new Uri("/Resources/close-icon_Mover.png", UriKind.Relative));
        }

        private void CloseWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseWindow.Source = new BitmapImage(new Uri("/Resources/BriveDorVault_status_close.png", UriKind.Relative));
        }

        /// <summary>
        /// Pressing a mouse button on this element closes the window, the same as the close
        /// handlers above.
        /// </summary>
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }
    }
}
