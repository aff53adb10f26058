/*
 * Runs a Windows named-pipe server and turns each text message it receives into updates of the WPF
 * progress window and tray icon. A loop on its own thread builds one message-mode pipe instance at
 * a time through native calls, waits for a client and hands the handle to a reader thread; the
 * static hPipe tells the loop whether an instance is live. The reader rejoins message parts,
 * decodes them as UTF-16 and passes each to a dispatcher-run handler that picks a branch from the
 * first '|' field and the text and starts or stops the tray icon animation timer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using RSyncTray;
using System.Windows.Media;
using VelveMex.Advanced_Backup;
namespace RSyncTray
{
    /// <summary>
    /// Most of the pipe and tray state is static: hPipe, the icon timer, currentIconName and
    /// totalTimeRemaining. So ClosePipe and the icon methods act on that shared state whichever
    /// instance, if any, calls them. PipeName has to be set before Start is called.
    /// </summary>
    class NamedPipeServer
    {
        /// <summary>
        /// Property for user name (pipe name)
        /// </summary>
        public string PipeName { get; set; }

        /// <summary>
        /// Used three ways: as the in and out buffer sizes given to CreateNamedPipe, as the chunk
        /// size of each ReadFile, and as the 1024 divisor in Convert. Changing it changes all
        /// three, so Convert would then no longer step in powers of 1024.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

        /// <summary>
        /// Runs PInvokeNativePipeServer. It is created in Start and is neither joined nor stopped
        /// anywhere in this class, so it lives until that loop breaks out.
        /// </summary>
        private Thread ServerThread;
        /// <summary>
        /// Handle of the pipe instance that is listening or connected, or IntPtr.Zero when there is
        /// none. The accept loop builds a new instance only while this is zero. A reader thread
        /// resets it when it ends, and ClosePipe resets it after disconnecting. Being static, it is
        /// shared by every NamedPipeServer object.
        /// </summary>
        public static IntPtr hPipe = IntPtr.Zero;
        private List<Client> clients;
        public static bool bReadfailed = false;
        /// <summary>
        /// Last remaining-time piece cut out of a "Time Remaining:" message by
        /// ProcessThePipeMessage, written on the UI thread. It keeps its old value when a message
        /// has too few ':' pieces, because the Split index then throws before the assignment.
        /// </summary>
        public static string totalTimeRemaining = "0";
        System.Windows.Threading.DispatcherTimer backupTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Constructor for named pipe server
        /// </summary>
        public NamedPipeServer()
        {
            clients = new List<Client>();
        }

        /// <summary>
        /// Start the named pipe server
        /// </summary>
        public void Start()
        {
            // The new thread runs the accept loop, so Start returns at once. PipeName must already
            // be set, because the loop passes it to CreateNamedPipe on its first pass.
            this.ServerThread = new Thread(PInvokeNativePipeServer);
            this.ServerThread.Start();
        }

        /// <summary>
        /// Defines communication between named pipe client and its single instance of named pipe server
        /// Also here several handles are created from the same named pipe (as mentioned above)
        /// </summary>
        private void PInvokeNativePipeServer()
        {
            // Leaves only through the break taken when CreateNamedPipe fails. Each pass either
            // builds and connects a new instance (when hPipe is zero) or sleeps five seconds and
            // checks again. So only one instance exists at a time. A second client can be taken
            // only after hPipe has been cleared, and then up to five seconds later.
            while (true)
            {
                // Any exception while building or connecting is logged by the catch below and the
                // loop goes round again. hPipe keeps whatever value it had, so a failure before
                // CreateNamedPipe returns leaves it zero and the build is tried again at once.
                try
                {
                    if (hPipe == IntPtr.Zero)
                    {
                        IntPtr ptr = IntPtr.Zero;
                        // The attributes and the descriptor are filled as managed structs first
                        // and copied into unmanaged memory afterwards, because CreateNamedPipe
                        // takes them by pointer.
                        SECURITY_ATTRIBUTES securityAttributes = new SECURITY_ATTRIBUTES();
                        SECURITY_DESCRIPTOR securityDescriptor;
                        // 1 is SECURITY_DESCRIPTOR_REVISION, the revision the Win32 call expects.
                        // The descriptor starts with no DACL and gets one a few steps below.
                        SecurityNative.InitializeSecurityDescriptor(out securityDescriptor, 1);
                        // Only SYSTEM (the backup service), the Administrators and the signed-in user
                        // may open the pipe.
                        RawAcl dacl = new RawSecurityDescriptor("D:(A;;GA;;;SY)(A;;GA;;;BA)(A;;GA;;;" + WindowsIdentity.GetCurrent().User.Value + ")").DiscretionaryAcl;
                        // The ACL built from the SDDL text lives in managed memory, so its binary
                        // form is copied into unmanaged memory that the descriptor can point to.
                        // daclPtr must stay allocated until CreateNamedPipe has run.
                        byte[] daclBytes = new byte[dacl.BinaryLength];
                        dacl.GetBinaryForm(daclBytes, 0);
                        // AllocHGlobal memory is neither moved nor collected by the runtime, so
                        // the pointer stays valid through the native calls. It has to be freed by
                        // hand.
                        IntPtr daclPtr = Marshal.AllocHGlobal(daclBytes.Length);
                        Marshal.Copy(daclBytes, 0, daclPtr, daclBytes.Length);
                        // true marks the DACL as present, and the last false says it was set on
                        // purpose and not by a default mechanism. The descriptor records daclPtr
                        // itself, not a copy of the ACL.
                        SecurityNative.SetSecurityDescriptorDacl(ref securityDescriptor, true, daclPtr, false);

                        // SECURITY_ATTRIBUTES needs a pointer to the descriptor, so the filled
                        // descriptor struct is marshalled into its own block. That block and the
                        // one for the attributes are separate allocations, each freed once
                        // CreateNamedPipe has returned.
                        securityAttributes.lpSecurityDescriptor = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SECURITY_DESCRIPTOR)));
                        // fDeleteOld is false because the block was just allocated and holds no
                        // earlier structure whose members would need freeing.
                        Marshal.StructureToPtr(securityDescriptor, securityAttributes.lpSecurityDescriptor, false);
                        // The pipe handle is not inherited by child processes.
                        securityAttributes.bInheritHandle = false;
                        // nLength must be the marshalled size of SECURITY_ATTRIBUTES. It is set
                        // before ptr is allocated because that allocation uses the same value.
                        securityAttributes.nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
                        ptr = Marshal.AllocHGlobal(securityAttributes.nLength);

                        // Copies the attributes, whose lpSecurityDescriptor already points at the
                        // unmanaged descriptor, into ptr for the native call.
                        Marshal.StructureToPtr(securityAttributes, ptr, false);

                        // The flags make the pipe duplex, message-typed in both reading and
                        // writing, and blocking (PIPE_WAIT), with unlimited instances and
                        // 1024-byte buffers. The 0 timeout picks the default wait for clients that
                        // call WaitNamedPipe. Message mode is what lets ReadData find message ends
                        // through ERROR_MORE_DATA.
                        hPipe = NamedPipeServerNative.CreateNamedPipe(PipeName, PipeOpenMode.PIPE_ACCESS_DUPLEX, PipeMode.PIPE_READMODE_MESSAGE | PipeMode.PIPE_TYPE_MESSAGE | PipeMode.PIPE_WAIT, NamedPipeServerNative.PIPE_UNLIMITED_INSTANCES, BUFFER_SIZE, BUFFER_SIZE, 0U, ptr);
                        // The pipe keeps its own copy of the security, so the buffers are freed here.
                        Marshal.FreeHGlobal(ptr);
                        Marshal.FreeHGlobal(securityAttributes.lpSecurityDescriptor);
                        Marshal.FreeHGlobal(daclPtr);

                        // ToInt32 compares the handle with INVALID_HANDLE_VALUE. On that failure
                        // the loop breaks, the thread ends and no further instance is created, and
                        // hPipe keeps the invalid value rather than zero.
                        if (hPipe.ToInt32() == NamedPipeServerNative.INVALID_HANDLE_VALUE)
                        {
                            RSyncTray.LogWriter.MakeLogEntry("[ERROR] [ " + DateTime.Now.ToString() + " ] [  Unable to create named pipe"
                                                             + NamedPipeServerNative.GetLastError() + " ]");
                            break;
                        }
                        else
                        {
                            RSyncTray.LogWriter.MakeLogEntry("The named pipe is created successfully.");
                        }

                        // This should only return false if a client connected between the Create and Connect calls; let's allow that, and go straight to reading/writing
                        if (!NamedPipeServerNative.ConnectNamedPipe(hPipe, IntPtr.Zero) && NamedPipeServerNative.GetLastError() != NamedPipeServerNative.ERROR_PIPE_CONNECTED)
                        {
                            // Reached only when ConnectNamedPipe failed for a reason other than a
                            // client having connected early. The handle is closed, and the
                            // continue goes straight back to build a new instance without the
                            // five-second sleep.
                            RSyncTray.LogWriter.MakeLogEntry("[ERROR] [ " + DateTime.Now.ToString() + " ] [  Error occurred while connecting to the client  ]");
                            NamedPipeServerNative.CloseHandle(hPipe);
                            // A new pipe instance is made for the next client.
                            hPipe = IntPtr.Zero;
                            continue;
                        }

                        // Each connected instance gets its own reader thread. The handle is passed
                        // as the thread argument, so the reader works on a fixed value even after
                        // ClosePipe or a later instance changes hPipe.
                        Thread ClientThread = new Thread(ReadData);

                        ClientThread.Start(hPipe);
                    }

                    else
                    {
                        // Polling interval while an instance is live. After a reader or ClosePipe
                        // sets hPipe to zero, the next instance is created at most about five
                        // seconds later.
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, not its stack, and the loop then goes
                    // round again.
                    RSyncTray.LogWriter.MakeLogEntry("[ERROR] [ " + DateTime.Now.ToString() + " ] [ " + ex.Message + " ]");
                }
            }
        }

        /// <summary>
        /// Define named pipe interaction
        /// </summary>
        private void ReadData(object pipe)
        {
            // This reader's own pipe instance: hPipe may already name a newer one when it ends.
            IntPtr hReadPipe = (IntPtr)pipe;
            // Reads one client's messages until the client disconnects, a read fails or a
            // zero-byte read comes back, and passes each complete message to
            // ProcessThePipeMessage. That call waits on the UI dispatcher, so messages are handled
            // strictly in order, and the next ReadFile is issued only once the previous message
            // has been fully handled.
            try
            {
                String pipeText;

                // One buffer of BUFFER_SIZE bytes is reused for every read. A message of up to
                // 1024 bytes arrives in one ReadFile and a longer one in several.
                byte[] inBuffer = new byte[BUFFER_SIZE];
                // Collects the parts of a message longer than the buffer until its last part is read.
                MemoryStream message = new MemoryStream();
                while (true)
                {
                    // ReadFile sets bytesRead to zero before doing any work, so the zero test
                    // below always sees this call's count, even after a failed call.
                    uint bytesRead;
                    uint bufferSize = BUFFER_SIZE;
                    // In message mode ReadFile returns true when the rest of the current message
                    // fit in the buffer. It returns false with ERROR_MORE_DATA when more of that
                    // message is waiting, and bytesRead still counts the bytes copied. Example: a
                    // 3000-byte message comes back as 1024 (false), 1024 (false), then 952 (true).
                    bool bWholeMessage = NamedPipeServerNative.ReadFile(hReadPipe, inBuffer, bufferSize,
                        out bytesRead, IntPtr.Zero);
                    // Stops on any failure other than ERROR_MORE_DATA, which includes the client
                    // closing its end. It also stops on a zero-byte read, so an empty message ends
                    // the session just as a disconnect does.
                    if ((!bWholeMessage && Marshal.GetLastWin32Error() != (int)NamedPipeServerNative.ERROR_MORE_DATA) || bytesRead == 0)
                    {
                        break;
                    }
                    // Parts are appended as raw bytes and decoded only once the message is whole,
                    // so a UTF-16 character split between two reads is rejoined before decoding.
                    message.Write(inBuffer, 0, (int)bytesRead);
                    // A part that is not the last goes straight back to ReadFile for the next
                    // part, without calling the handler.
                    if (!bWholeMessage)
                        continue;

                    // Encoding.Unicode is UTF-16 little-endian, two bytes per character, so the
                    // 3000-byte example above becomes 1500 characters. ToArray copies only the
                    // bytes written, not the stream's spare capacity.
                    pipeText = Encoding.Unicode.GetString(message.ToArray());
                    // Empties the stream for the next message but keeps its allocated capacity.
                    message.SetLength(0);
                    // Strips NUL characters at both ends, such as a terminator sent with the text.
                    // A NUL inside the text is left for ProcessThePipeMessage to cut at.
                    pipeText = pipeText.Trim('\0');
                    ProcessThePipeMessage(pipeText);
                }
            }
            catch (Exception exp)
            {
                // Logs the full exception text. The finally block below still tears this instance
                // down.
                RSyncTray.LogWriter.MakeLogEntry("[PIPEMESSAGE] [ " + DateTime.Now.ToString() + " ] [ Exception in ReadData ]" + "[" + exp.ToString() + "]");
            }
            finally
            {
                try
                {
                    // Teardown order is flush, disconnect the client, close the handle, then clear
                    // hPipe. Each step uses this reader's own handle, so it acts on the right
                    // instance even when hPipe no longer names it.
                    NamedPipeServerNative.FlushFileBuffers(hReadPipe);
                    // Disconnecting drops the client's end of this instance, so a client still
                    // holding its handle gets errors on further use.
                    NamedPipeServerNative.DisconnectNamedPipe(hReadPipe);
                    NamedPipeServerNative.CloseHandle(hReadPipe);
                    // Atomically sets hPipe to zero only if it still holds this reader's handle.
                    // If ClosePipe already cleared it, or a newer instance has been stored, hPipe
                    // is left alone, so a reader that ends late does not make the accept loop
                    // treat a live instance as gone.
                    Interlocked.CompareExchange(ref hPipe, IntPtr.Zero, hReadPipe);
                }
                catch (Exception exp)
                {
                    // Exceptions from the native teardown calls are logged here so that none
                    // escapes the thread.
                    RSyncTray.LogWriter.MakeLogEntry("[PIPEMESSAGE] [ " + DateTime.Now.ToString() + " ] [ Exception in ReadData Finally ]" + "[" + exp.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Closing the pipe after receiving the server.
        /// </summary>
        public static void ClosePipe()
        {
            // Acts on the shared static handle, not on a reader's copy. The callers in this class
            // first check hPipe against zero, because a zero handle passes this
            // INVALID_HANDLE_VALUE test.
            if (hPipe.ToInt32() != NamedPipeServerNative.INVALID_HANDLE_VALUE)
            {
                try
                {
                    // Disconnecting ends the reader's ReadFile, and the reader then closes the handle.
                    NamedPipeServerNative.DisconnectNamedPipe(hPipe);
                    // Clearing hPipe lets the accept loop build a fresh instance on its next poll.
                    // The reader's CompareExchange then finds hPipe no longer equal to its handle
                    // and leaves it as it is.
                    hPipe = IntPtr.Zero;
                }
                catch (Exception)
                {
                    RSyncTray.LogWriter.MakeLogEntry("[PIPEMESSAGE] [ " + DateTime.Now.ToString() + " ] [ Exception in ClosePipe ]");
                }
            }
            // Logged whether or not a handle was disconnected, including after the catch has run.
            RSyncTray.LogWriter.MakeLogEntry("[PIPEMESSAGE] [ " + DateTime.Now.ToString() + " ] [ PipeClosed Successfully ]");
        }

        /// <summary>
        /// Rsync backup progress to Tray
        /// </summary>
        /// <param name="strMessage"></param>
        private void ProcessThePipeMessage(string strMessage)
        {
            // Parses one message and updates the UI. Fields are separated by '|'. Field 0 picks
            // the kind of job: "1" or "2" regular, and "3", "4" and "5" the three advanced kinds
            // named by the regions below. For keys 3 to 5, field 1 is the backup set name. The
            // rest of the text is matched by substring to pick a state, and any unknown key goes
            // to the default branch.
            try
            {
                // Invoke runs the handler on the UI thread and blocks the calling reader thread
                // until it returns. So every access to App.progressWindow and the other UI objects
                // happens on the dispatcher thread, and messages are applied in the order they
                // arrive.
                App.Current.Dispatcher.Invoke(new Action
                (
                    () =>
                    {
                        string str = string.Empty;
                        // Each message is logged raw before any parsing, so the log shows the
                        // input even for messages that later throw.
                        RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                              + " ] [" + strMessage + "] ");
                        // Repeats ReadData's NUL trim, so text coming from ReadData passes through
                        // unchanged.
                        str = strMessage.Trim('\0');

                        // An empty message skips the inner-NUL cut and reaches the switch with key
                        // "", which goes to default.
                        if (str != string.Empty)
                        {
                            // Cuts the text at the first NUL left inside it; for example
                            // "1|a\0junk" becomes "1|a". strMessage is updated as well, because
                            // later steps split strMessage while the state tests read str.
                            int index = str.IndexOf('\0'); //0 indicates \0 
                            if (index != (-1))
                            {
                                str = str.Substring(0, index);
                                strMessage = str;
                            }
                        }

                        #region "Regular Backup & Restore"
                        try
                        {
                            // Blue used for normal status text. Each kind of message first sets
                            // its status text back to this colour, which undoes the red left
                            // behind by the failure, abort and storage-full paths.
                            System.Windows.Media.Color colorToUse = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#5aadf6");
                            // Text with no '|' gives a one-element array, so keyName is then the
                            // whole text. A keyed message with no second field makes any
                            // Messages[1] access throw, and the catch around the switch logs it.
                            string[] Messages = strMessage.Split('|');
                            string keyName = Messages[0];
                            // String switch: the key must be exactly "1" to "5", so " 1" or "01"
                            // go to default.
                            switch (keyName)
                            {
                                #region "Backup"
                                // Keys "1" and "2" share the regular handling. The else-if chain
                                // below tests str with Contains in a fixed order and takes only
                                // the first match. For example, a text holding both "No space" and
                                // "Completed" is treated as storage full.
                                case "1":
                                case "2":
                                    {
                                        // Every regular message first resets the status colour and
                                        // shows the detail block in black, before the chain
                                        // decides what to write.
                                        App.progressWindow.IntializeTB.Foreground = new SolidColorBrush(colorToUse);
                                        App.progressWindow.ProgressBlock.Visibility = Visibility.Visible;
                                        App.progressWindow.ProgressBlock.Foreground = new SolidColorBrush(Colors.Black);
                                        // Start of a regular run: Pause replaces Start, and
                                        // Restore moves to its right-aligned spot with that
                                        // margin. The status and tray texts are set and the icon
                                        // animation starts.
                                        if (str.Contains("Initiating Backup"))
                                        {
                                            App.progressWindow.StartBackupButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.Pausebutton.Visibility = Visibility.Visible;
                                            App.progressWindow.Restorebutton.Margin = new Thickness(0, 27, 70, 40);
                                            App.progressWindow.Restorebutton.HorizontalAlignment = HorizontalAlignment.Right;
                                            App.progressWindow.Restorebutton.VerticalAlignment = VerticalAlignment.Center;
                                            App.notifyIcon.Text = "Initializing Backup";
                                            App.progressWindow.IntializeTB.Text = "Initializing Backup";
                                            App.progressWindow.ProgressBlock.Visibility = Visibility.Visible;
                                            App.progressWindow.ProgressBlock.Text = "This might take from a few minutes";
                                            // Forces the window to Visible only when it is not
                                            // Hidden. A window the user hid stays hidden, while a
                                            // collapsed one is shown again.
                                            if (App.progressWindow.Visibility != Visibility.Hidden)
                                                App.progressWindow.Visibility = Visibility.Visible;
                                            // Within this case, the animation started here is
                                            // stopped only by the storage-full, Completed and
                                            // Backup Failed states.
                                            IconToggleStart();
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                              + " ] [Tray toggle start event received] ");
                                        }
                                        else if (str.Contains("Time Remaining:"))
                                        {
                                            // Takes the fourth ':'-separated piece of the whole
                                            // text; keys 4 and 5 take the third. With fewer than
                                            // three ':' characters this throws, the catch logs it
                                            // and totalTimeRemaining keeps its old value.
                                            totalTimeRemaining = str.Split(':')[3];
                                        }
                                        else if (str.Contains("No space") || str.Contains("Disc quota"))
                                        {
                                            // Storage full during a regular run. Both the regular
                                            // and the advanced panels show the storage-full state,
                                            // and the animation stops before the service is
                                            // stopped.
                                            StorageFullActionForRegular();
                                            StorageFullAction();
                                            IconToggleStop();
                                            // This wait runs on the UI thread inside the
                                            // dispatcher call, so the window and the waiting
                                            // reader thread are both held for ten seconds before
                                            // App.StopAllaRiaService is called.
                                            Thread.Sleep(10000);
                                            // The pipe is disconnected only when
                                            // App.StopAllaRiaService returns true. ClosePipe runs
                                            // while the reader thread is still waiting in
                                            // Dispatcher.Invoke, so that reader's next ReadFile
                                            // fails on the disconnected handle and its loop ends.
                                            if (App.StopAllaRiaService())
                                            {
                                                RSyncTray.LogWriter.MakeLogEntry("[Vault Service][ " + DateTime.Now.ToString()
                                                                + " ] [Stopped because No space in server] ");
                                                // This guard is needed because ClosePipe would
                                                // otherwise pass a zero handle to
                                                // DisconnectNamedPipe.
                                                if (hPipe != IntPtr.Zero)
                                                    ClosePipe();
                                            }
                                            // Kills every process whose name contains "rsync_b",
                                            // whether or not the service stop above succeeded. A
                                            // process that cannot be killed is logged, and the
                                            // loop moves on to the next one.
                                            foreach (var process in Process.GetProcesses())
                                            {
                                                if (process.ProcessName.Contains("rsync_b"))
                                                {
                                                    try
                                                    {
                                                        // Kill throws for a process that cannot be ended,
                                                        // for example one that has already exited or one it
                                                        // has no rights to; that is logged below.
                                                        process.Kill();
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        RSyncTray.LogWriter.MakeLogEntry("[Error][ " + DateTime.Now.ToString()
                                                                           + " ] [killing process execption] [" + exp.ToString() + "]");
                                                    }
                                                }
                                            }
                                            // Logged after the kill loop, whatever its outcome.
                                            RSyncTray.LogWriter.MakeLogEntry("[Quota exceeded][ " + DateTime.Now.ToString()
                                                           + " ] [Tray toggle Stop event received] ");
                                        }
                                        else if (str.Contains("rsync: failed") || str.Contains("failed:"))
                                        {
                                        }
                                        else if (str.Contains("Completed"))
                                        {
                                            // A regular run finished: the status shows success,
                                            // the upload size and file count kept on App are
                                            // cleared for the next run, and the animation stops.
                                            App.progressWindow.StartBackupButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.IntializeTB.Text = "Backup completed";
                                            App.notifyIcon.Text = "Backup completed";
                                            App.progressWindow.ProgressBlock.Text = "Success!"
                                                                  + Environment.NewLine + "You have successfully backed up all your files / folders";
                                            if (App.progressWindow.Visibility != Visibility.Hidden)
                                                App.progressWindow.Visibility = Visibility.Visible;

                                            App.UploadedSize = string.Empty;
                                            App.CompletedFileCount = string.Empty;
                                            IconToggleStop();
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle stop event received for Backup Completed] ");
                                        }
                                        else if (str.Contains("Backup Failed"))
                                        {
                                            // A regular run failed: the status and tray show the
                                            // failure, the detail text is emptied and the
                                            // animation stops. The status colour stays the blue
                                            // set at the top of this case.
                                            App.progressWindow.StartBackupButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.IntializeTB.Text = "Backup Failed";
                                            App.notifyIcon.Text = "Backup Failed";
                                            App.progressWindow.ProgressBlock.Text = "";
                                            if (App.progressWindow.Visibility != Visibility.Hidden)
                                                App.progressWindow.Visibility = Visibility.Visible;
                                            IconToggleStop();
                                            LogWriter.MakeLogEntry("[Backup Failed][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle stop event received for Backup Failed] ");
                                        }

                                        else if (str.Contains("File name too long") || str.Contains("No such file or directory"))
                                        {
                                            //Skip the files and continue rsync process.For any other errors, stop the rsync process.
                                            App.progressWindow.ProgressBlock.Text = str;
                                            // The detail block keeps the offending line, while the
                                            // tray tooltip gets a fixed text rather than that
                                            // line.
                                            App.notifyIcon.Text = "BriveDorVault";
                                        }
                                        else
                                        {
                                            // Progress line: any text with a '|' that matched none
                                            // of the tests above. Nothing is updated while the
                                            // status contains "Backup is paused", so a late
                                            // progress line cannot overwrite the paused state.
                                            if (str.Contains("|"))
                                            {
                                                if (!App.progressWindow.IntializeTB.Text.Contains("Backup is paused"))
                                                {
                                                    try
                                                    {
                                                        // A progress line marks the run as in progress and
                                                        // hides Start, even when no start message was seen.
                                                        App.progressWindow.IntializeTB.Text = "Backup is in progress...";
                                                        App.progressWindow.StartBackupButton.Visibility = Visibility.Collapsed;
                                                        // Fields 2, 3 and 4 are files pending, size
                                                        // remaining and file path. This case does not check
                                                        // the field count, so a line with fewer than five
                                                        // fields throws here and the catch below logs it
                                                        // before the detail block is touched.
                                                        string[] ProcessMessage = strMessage.Split('|');
                                                        // Each field is NUL-trimmed on its own, so padding
                                                        // around any single field is dropped.
                                                        string FilesPendingCount = ProcessMessage[2].Trim('\0');
                                                        string TotalBackupRemaining = ProcessMessage[3].Trim('\0');
                                                        string locationOfFile = ProcessMessage[4].Trim('\0');
                                                        // Keeps only the part after the last '/'. With no
                                                        // '/', LastIndexOf gives -1, so the whole string is
                                                        // kept. For example, "data/docs/report.txt" becomes
                                                        // "report.txt".
                                                        locationOfFile = locationOfFile.Substring(locationOfFile.LastIndexOf('/') + 1);
                                                        string CurrentFile = string.Empty;
                                                        try
                                                        {
                                                            // Names longer than 40 characters are shortened to
                                                            // exactly 40: the first 3, then "...", then the last
                                                            // 34. Example: a 50-character name gives cnt 16,
                                                            // Substring(16) is 34 characters, and 3 + 3 + 34 =
                                                            // 40. Names of 40 or fewer are shown unchanged.
                                                            if (locationOfFile.Length > 40)
                                                            {
                                                                int cnt = locationOfFile.Length - 34;//Get 34 char from last
                                                                string FileNameOnly = locationOfFile.Substring(cnt);
                                                                CurrentFile = locationOfFile.Substring(0, 3) + "..." + FileNameOnly;//get 3 char from first
                                                            }
                                                            else
                                                                CurrentFile = locationOfFile;
                                                        }
                                                        catch (Exception) { CurrentFile = locationOfFile; }
                                                        if (App.progressWindow.IntializeTB.Text != "Backup is paused")
                                                        {
                                                            // Detail layout: files pending, current file and
                                                            // size remaining on three lines. The values are
                                                            // shown as received, with no unit conversion.
                                                            str = "Files Remaining:  " + FilesPendingCount + Environment.NewLine + "Current File:     " + CurrentFile + Environment.NewLine + "Backup Size remaining:  " + TotalBackupRemaining;
                                                            App.progressWindow.ProgressBlock.Visibility = Visibility.Visible;
                                                            App.progressWindow.ProgressBlock.Text = str.Trim('\0');
                                                            App.notifyIcon.Text = "Backup is in progress";
                                                        }

                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                                           + " ] [Exception while parsing process pipe message] " + exp.Message);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                #endregion
                                #region "SQL"

                                // Key 3 messages. The layout block below runs for every key 3
                                // message, whatever its state. It restores the advanced panel's
                                // colour, size and margins from any failure layout, hides the
                                // regular Restart button and RBMore, and shows RBMore1 and the
                                // server backup grid. It also sets the regular grid to a height of
                                // 200.
                                case "3":
                                    {
                                        App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(colorToUse);
                                        App.progressWindow.AdvancedIntializeTB.FontSize = 13;
                                        App.progressWindow.AlertImage.Visibility = Visibility.Collapsed;
                                        App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Visible;
                                        // These are the normal positions. The failure layouts move
                                        // the status text to a left margin of 104 and push View
                                        // Log down, and this block moves them back.
                                        App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(84, 89, 0, 0);
                                        App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 5, 58, 0);

                                        //hide regular backup restart button
                                        App.progressWindow.RestartBackupButton.Visibility = Visibility.Collapsed;
                                        App.progressWindow.RBMore.Visibility = Visibility.Collapsed;
                                        App.progressWindow.RBMore1.Visibility = Visibility.Visible;
                                        App.progressWindow.RegularBackupGrid.Height = 200;
                                        App.progressWindow.ServerBackupGrid.Visibility = Visibility.Visible;
                                        App.progressWindow.ServerBackupExpandGrid.Visibility = Visibility.Collapsed;
                                        //Enabling Restore Tab
                                        if (App.progressWindow.StartBackupButton.Visibility == Visibility.Collapsed)
                                            App.progressWindow.Restorebutton.Visibility = Visibility.Visible;

                                        // Start of a key 3 job: Abort replaces View Log, and the
                                        // set name from field 1 is put in brackets under the
                                        // status. The name is stored in
                                        // App.strInprogressSQLBackupsetname. The animation does
                                        // not start here; the copying message below starts it.
                                        if (str.Contains("Initiating SQL Server Backup"))
                                        {
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedIntializeTB.Text = "Initializing SQL Server Backup" + Environment.NewLine + "(" + Messages[1] + ")";
                                            // App.strInprogressSQLBackupsetname is separate from
                                            // App.strInprogressBackupsetname, which keys 4 and 5
                                            // use.
                                            App.strInprogressSQLBackupsetname = Messages[1];
                                            string strschtype = string.Empty;
                                            // Only sets with a non-empty entry in
                                            // App.SQLScheduleInfo get their row rewritten to the
                                            // "Interactive backup in progress" look. Other rows
                                            // are left as they are, and nothing happens while
                                            // App.sqlBackupSetView is null.
                                            App.SQLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype) && App.sqlBackupSetView != null)
                                            {
                                                // Where selects every row whose BackupSetname equals
                                                // field 1, so rows sharing a name all change. ToList
                                                // is needed because ForEach is a List method.
                                                App.sqlBackupSetView.SQlbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                {
                                                    s.BkpScheduleTime = "Interactive backup in progress";
                                                    s.BkpScheduleTimeWithState = string.Empty;
                                                    s.ListHeight = 30;
                                                    s.ScheduleTextForground = "#1b781b";
                                                    s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                    s.ScheduleIconVisibility = Visibility.Collapsed;
                                                });
                                                // Setting ItemsSource to null before assigning the
                                                // same list again makes the list view drop and
                                                // rebuild its items, so the changed row fields are
                                                // shown. Assigning the same reference alone would
                                                // not change the property.
                                                App.sqlBackupSetView.SQLBackupSetListView.ItemsSource = null;
                                                App.sqlBackupSetView.SQLBackupSetListView.ItemsSource = App.sqlBackupSetView.SQlbkpList;
                                            }
                                            App.notifyIcon.Text = "Initializing SQL Server Backup";

                                            // The detail block stays empty until the first
                                            // progress line fills it.
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle start event received for SQL Server Backup] ");
                                        }
                                        else if (str.Contains("Copying SQL Server data to local folder"))
                                        {
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;
                                            // Second key 3 stage: the same set bookkeeping and row
                                            // update as the start message, plus the new status
                                            // text and the start of the tray animation.
                                            App.strInprogressSQLBackupsetname = Messages[1];
                                            string strschtype = string.Empty;
                                            App.SQLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype) && App.sqlBackupSetView != null)
                                            {
                                                App.sqlBackupSetView.SQlbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                {
                                                    s.BkpScheduleTime = "Interactive backup in progress";
                                                    s.BkpScheduleTimeWithState = string.Empty;
                                                    s.ListHeight = 30;
                                                    s.ScheduleTextForground = "#1b781b";
                                                    s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                    s.ScheduleIconVisibility = Visibility.Collapsed;
                                                });
                                                App.sqlBackupSetView.SQLBackupSetListView.ItemsSource = null;
                                                App.sqlBackupSetView.SQLBackupSetListView.ItemsSource = App.sqlBackupSetView.SQlbkpList;
                                            }
                                            App.progressWindow.AdvancedIntializeTB.Text = "Copying SQL Server data to local folder" + Environment.NewLine + "(" + Messages[1] + ")";
                                            App.notifyIcon.Text = "Copying SQL Server data to local folder";

                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;

                                            IconToggleStart();

                                        }
                                        else if (str.Contains("Time Remaining:"))
                                        {
                                            // The same cut as in the regular case: the fourth
                                            // ':'-separated piece.
                                            totalTimeRemaining = str.Split(':')[3];
                                        }
                                        else if (str.Contains("No space") || str.Contains("Disc quota"))
                                        {
                                            // Storage full during a key 3 job. Both panels show
                                            // the storage-full state, and after the ten-second
                                            // wait the set's schedule entry is dropped and the set
                                            // list is refreshed. Then the service is stopped, the
                                            // pipe closed, and every process whose name contains
                                            // "rsync_a" is killed.
                                            StorageFullAction();
                                            StorageFullActionForRegular();
                                            Thread.Sleep(10000);

                                            string strschtype = string.Empty;
                                            // The IsNullOrEmpty test treats an empty schedule
                                            // entry the same as having no entry at all.
                                            App.SQLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                // Removing the entry means the later row updates for
                                                // this set, which check SQLScheduleInfo first, skip
                                                // it. The list is refreshed only when an entry was
                                                // removed and the view exists.
                                                App.SQLScheduleInfo.Remove(Messages[1]);
                                                if (App.sqlBackupSetView != null)
                                                {
                                                    App.sqlBackupSetView.RefreshSQLBackupsetStatusView(false);
                                                }
                                            }
                                            IconToggleStop();
                                            // App.bAborted is set back to false here, as it is on
                                            // the abort path.
                                            App.bAborted = false;
                                            RSyncTray.LogWriter.MakeLogEntry("[Quota exceeded][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle Stop event received at SQL Server backup time.] ");
                                            if (App.StopAllaRiaService())
                                            {
                                                RSyncTray.LogWriter.MakeLogEntry("[Vault Service][ " + DateTime.Now.ToString()
                                                                + " ] [Service Stopped - No space in Server] ");
                                                if (hPipe != IntPtr.Zero)
                                                    ClosePipe();
                                            }
                                            foreach (var process in Process.GetProcesses())
                                            {
                                                if (process.ProcessName.Contains("rsync_a"))
                                                {
                                                    try
                                                    {
                                                        process.Kill();
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        RSyncTray.LogWriter.MakeLogEntry("[Error][ " + DateTime.Now.ToString()
                                                                           + " ] [killing rsync_a process execption] [" + exp.ToString() + "]");
                                                    }
                                                }
                                            }
                                        }
                                        else if (str.Contains("rsync: failed") || str.Contains("failed:"))
                                        {
                                        }
                                        else if (str.Contains("Completed"))
                                        {
                                            // Key 3 job completed. The in-progress SQL name is
                                            // cleared and any schedule entry for the set is
                                            // removed, and the set list is refreshed even when no
                                            // entry existed. View Log replaces Abort, and the
                                            // upload counters on App are cleared.
                                            App.strInprogressSQLBackupsetname = string.Empty;
                                            string strschtype = string.Empty;
                                            App.SQLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.SQLScheduleInfo.Remove(Messages[1]);
                                            }
                                            if (App.sqlBackupSetView != null)
                                            {
                                                App.sqlBackupSetView.RefreshSQLBackupsetStatusView(false);
                                            }
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;
                                            App.notifyIcon.Text = "SQL Backup completed";
                                            App.progressWindow.AdvancedIntializeTB.Text = "SQL Backup completed" + Environment.NewLine + "(" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.UploadedSize = string.Empty;
                                            App.CompletedFileCount = string.Empty;
                                            IconToggleStop();
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle stop event received for SQL server Backup Completed] ");
                                        }
                                        else if (str.Contains("Backup Aborted"))
                                        {
                                            // Key 3 abort: View Log replaces Abort, the schedule
                                            // entry is removed, and the list is refreshed only
                                            // when an entry existed.
                                            App.notifyIcon.Text = "SQL Backup aborted";

                                            // Unlike the start and completion texts, the abort
                                            // text puts the set name in brackets on the same line.
                                            App.progressWindow.AdvancedIntializeTB.Text = "SQL Backup aborted (" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Collapsed;
                                            App.strInprogressSQLBackupsetname = string.Empty;
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;
                                            // The 11-point text, the alert image and the shifted
                                            // margins make up the layout that every failure, abort
                                            // and storage-full state of the advanced panel uses.
                                            // The 13-point blue layout returns with the next
                                            // message for keys 3 to 5.
                                            App.progressWindow.AdvancedIntializeTB.FontSize = 11;
                                            App.progressWindow.AlertImage.Visibility = Visibility.Visible;
                                            App.progressWindow.AlertImage.Margin = new Thickness(85, 40, 0, 42);
                                            App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(104, 89, 0, 0);
                                            App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 80, 340, 0);

                                            App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(Colors.Red);
                                            string strschtype = string.Empty;
                                            App.SQLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.SQLScheduleInfo.Remove(Messages[1]);
                                                if (App.sqlBackupSetView != null)
                                                {
                                                    App.sqlBackupSetView.RefreshSQLBackupsetStatusView(false);
                                                }
                                            }
                                            IconToggleStop();
                                            App.bAborted = false;
                                        }
                                        else if (str.Contains("Backup Failed"))
                                        {
                                            // Key 3 failure uses the same red alert layout as the
                                            // abort, but leaves App.bAborted as it is.
                                            App.notifyIcon.Text = "SQL backup failed";
                                            App.progressWindow.AdvancedIntializeTB.Text = "SQL backup failed (" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.strInprogressSQLBackupsetname = string.Empty;
                                            App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;
                                            App.progressWindow.AdvancedIntializeTB.FontSize = 11;
                                            App.progressWindow.AlertImage.Visibility = Visibility.Visible;
                                            App.progressWindow.AlertImage.Margin = new Thickness(85, 40, 0, 42);
                                            App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(104, 89, 0, 0);
                                            App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 80, 340, 0);
                                            App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(Colors.Red);
                                            string strschtype = string.Empty;
                                            App.SQLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.SQLScheduleInfo.Remove(Messages[1]);
                                                if (App.sqlBackupSetView != null)
                                                {
                                                    App.sqlBackupSetView.RefreshSQLBackupsetStatusView(false);
                                                }
                                            }
                                            IconToggleStop();
                                        }

                                        else if (str.Contains("File name too long") || str.Contains("No such file or directory"))
                                        {
                                            //Skip the files and continue rsync process.For any other errors, stop the rsync process.
                                            App.progressWindow.AdvancedProgressBlock.Text = str;
                                            App.notifyIcon.Text = "BriveDorVault";
                                        }
                                        else
                                        {
                                            // Key 3 progress line. Abort is shown on every
                                            // progress line. The detail block is rewritten only
                                            // when the text splits into exactly five fields, and
                                            // any other count still updates the set name, tray
                                            // text and status line.
                                            if (str.Contains("|"))
                                            {
                                                try
                                                {
                                                    // Showing Abort and hiding View Log here switches
                                                    // back a panel left in its completed state by an
                                                    // earlier job.
                                                    App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                                    App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;
                                                    string[] ProcessMessage = strMessage.Split('|');
                                                    string FilesPendingCount = string.Empty;
                                                    string TotalBackupRemaining = string.Empty;
                                                    string locationOfFile = string.Empty;
                                                    string CurrentFile = string.Empty;
                                                    // Five fields are key, set name, files pending, size
                                                    // remaining and file path, in the order they are
                                                    // read just below.
                                                    if (ProcessMessage.Count() == 5)
                                                    {
                                                        FilesPendingCount = ProcessMessage[2].Trim('\0');
                                                        TotalBackupRemaining = ProcessMessage[3].Trim('\0');
                                                        locationOfFile = ProcessMessage[4].Trim('\0');
                                                        // The same last-'/' cut and 40-character shortening
                                                        // as in the regular case.
                                                        locationOfFile = locationOfFile.Substring(locationOfFile.LastIndexOf('/') + 1);
                                                        try
                                                        {
                                                            if (locationOfFile.Length > 40)
                                                            {
                                                                int cnt = locationOfFile.Length - 34;//Get 34 char from last
                                                                string FileNameOnly = locationOfFile.Substring(cnt);
                                                                CurrentFile = locationOfFile.Substring(0, 3) + "..." + FileNameOnly;//get 3 char from first
                                                            }
                                                            else
                                                                CurrentFile = locationOfFile;

                                                        }
                                                        catch (Exception) { CurrentFile = locationOfFile; }
                                                        // Unlike the regular layout, the first two labels
                                                        // here are followed by a single space.
                                                        str = "Files Remaining: " + FilesPendingCount + Environment.NewLine + "Current File: " + CurrentFile + Environment.NewLine + "Backup Size remaining:  " + TotalBackupRemaining;
                                                        App.progressWindow.AdvancedProgressBlock.Text = str.Trim('\0');
                                                    }

                                                    // The set name is stored again on every progress
                                                    // line, so the in-progress name is set even when the
                                                    // start message was not seen.
                                                    App.strInprogressSQLBackupsetname = Messages[1];
                                                    App.notifyIcon.Text = "SQL Backup is in progress";
                                                    App.progressWindow.AdvancedIntializeTB.Text = "SQL Backup is in progress" + Environment.NewLine + "(" + Messages[1] + ")";
                                                    //Scheduled info if value is there, update to current status
                                                    string strschtype = string.Empty;
                                                    // Scheduled rows are rewritten on every progress
                                                    // line, not only at the start, using the same
                                                    // null-then-list rebinding.
                                                    App.SQLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                                    if (!string.IsNullOrEmpty(strschtype) && App.sqlBackupSetView != null)
                                                    {
                                                        App.sqlBackupSetView.SQlbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                        {
                                                            s.BkpScheduleTime = "Interactive backup in progress";
                                                            s.BkpScheduleTimeWithState = string.Empty;
                                                            s.ListHeight = 30;
                                                            s.ScheduleTextForground = "#1b781b";
                                                            s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                            s.ScheduleIconVisibility = Visibility.Collapsed;
                                                        });
                                                        App.sqlBackupSetView.SQLBackupSetListView.ItemsSource = null;
                                                        App.sqlBackupSetView.SQLBackupSetListView.ItemsSource = App.sqlBackupSetView.SQlbkpList;
                                                    }
                                                }
                                                catch (Exception exp)
                                                {
                                                    RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                                       + " ] [Exception while parsing process pipe sql message] " + exp.Message);
                                                }
                                            }
                                        }
                                    }
                                    break;
                                #endregion
                                #region "Exchange"
                                // Key 4 messages. The layout block is the same as for key 3, with
                                // the extra Pause handling below.
                                case "4":
                                    {
                                        App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(colorToUse);
                                        App.progressWindow.AdvancedIntializeTB.FontSize = 13;
                                        App.progressWindow.AlertImage.Visibility = Visibility.Collapsed;
                                        App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Visible;
                                        App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(84, 89, 0, 0);
                                        App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 5, 58, 0);

                                        //hide regular backup restart button
                                        App.progressWindow.RestartBackupButton.Visibility = Visibility.Collapsed;
                                        App.progressWindow.RBMore.Visibility = Visibility.Collapsed;
                                        App.progressWindow.RBMore1.Visibility = Visibility.Visible;
                                        App.progressWindow.RegularBackupGrid.Height = 200;
                                        App.progressWindow.ServerBackupGrid.Visibility = Visibility.Visible;
                                        App.progressWindow.ServerBackupExpandGrid.Visibility = Visibility.Collapsed;
                                        //Enabling Restore Tab
                                        if (App.progressWindow.StartBackupButton.Visibility == Visibility.Collapsed)
                                        {
                                            App.progressWindow.Restorebutton.Visibility = Visibility.Visible;

                                            // When the regular status reads in progress or paused,
                                            // the Pause button is shown again, so a running or
                                            // paused regular backup keeps it while a key 4 or 5
                                            // job reports.
                                            if (App.progressWindow.IntializeTB.Text == "Backup is in progress..." || App.progressWindow.IntializeTB.Text == "Backup is paused")
                                                App.progressWindow.Pausebutton.Visibility = Visibility.Visible;
                                        }

                                        // Start of a key 4 job: the status and tray texts are set,
                                        // the set name is stored, Abort is shown and the scheduled
                                        // row is updated. The animation starts with the copying
                                        // message.
                                        if (str.Contains("Initiating Exchange Server Backup"))
                                        {
                                            App.notifyIcon.Text = "Initiating Exchange Server Backup";
                                            App.progressWindow.AdvancedIntializeTB.Text = " Initiating Exchange Server Backup" + Environment.NewLine + "(" + Messages[1] + ")";
                                            // Keys 4 and 5 share App.strInprogressBackupsetname,
                                            // so a key 5 message replaces a key 4 name stored
                                            // here, and the reverse.
                                            App.strInprogressBackupsetname = Messages[1];
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;

                                            string strschtype = string.Empty;
                                            // Key 4 sets are looked up in App.ESScheduleInfo, and
                                            // only ExServerbkpList rows are rewritten, although
                                            // the combined list is rebound.
                                            App.ESScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype) && App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.ExServerbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                {
                                                    s.BkpScheduleTime = "Interactive backup in progress";
                                                    s.BkpScheduleTimeWithState = string.Empty;
                                                    s.ListHeight = 30;
                                                    s.ScheduleTextForground = "#1b781b";
                                                    s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                    s.ScheduleIconVisibility = Visibility.Collapsed;
                                                });
                                                // Keys 4 and 5 share one list view. Both lists are
                                                // joined and sorted newest first by
                                                // BackupSetCreationTime, and the view gets that new
                                                // sorted list, so its order follows neither source
                                                // list.
                                                List<ExchangeBackupSetListData> SortedData = new List<ExchangeBackupSetListData>();
                                                SortedData.AddRange(App.esBackupSetView.ExServerbkpList);
                                                SortedData.AddRange(App.esBackupSetView.BrickLevelbkpList);
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = null;
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = SortedData.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                                            }
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle start event received for Exchange Server Backup] ");
                                        }
                                        else if (str.Contains("Copying Exchange Server data to local folder"))
                                        {
                                            App.notifyIcon.Text = "Copying Exchange Server data to local folder";
                                            App.progressWindow.AdvancedIntializeTB.Text = " Copying Exchange Server data to local folder" + Environment.NewLine + "(" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;

                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                            App.strInprogressBackupsetname = Messages[1];
                                            string strschtype = string.Empty;
                                            App.ESScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype) && App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.ExServerbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                {
                                                    s.BkpScheduleTime = "Interactive backup in progress";
                                                    s.BkpScheduleTimeWithState = string.Empty;
                                                    s.ListHeight = 30;
                                                    s.ScheduleTextForground = "#1b781b";
                                                    s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                    s.ScheduleIconVisibility = Visibility.Collapsed;
                                                });

                                                List<ExchangeBackupSetListData> SortedData = new List<ExchangeBackupSetListData>();
                                                SortedData.AddRange(App.esBackupSetView.ExServerbkpList);
                                                SortedData.AddRange(App.esBackupSetView.BrickLevelbkpList);
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = null;
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = SortedData.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                                            }
                                            // For key 4 the animation starts at the copy stage, as
                                            // for key 3.
                                            IconToggleStart();

                                        }
                                        else if (str.Contains("Time Remaining:"))
                                        {
                                            // Keys 4 and 5 take the third ':'-separated piece,
                                            // where the regular and key 3 cases take the fourth.
                                            totalTimeRemaining = str.Split(':')[2];
                                        }
                                        else if (str.Contains("No space") || str.Contains("Disc quota"))
                                        {
                                            // Storage full during a key 4 job: the same steps as
                                            // for key 3, except that the set list is refreshed
                                            // whether or not a schedule entry was removed.
                                            StorageFullAction();
                                            StorageFullActionForRegular();
                                            Thread.Sleep(10000);
                                            string strschtype = string.Empty;
                                            App.ESScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.ESScheduleInfo.Remove(Messages[1]);

                                            }
                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }
                                            IconToggleStop();
                                            App.bAborted = false;
                                            RSyncTray.LogWriter.MakeLogEntry("[Quota exceeded][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle Stop event received at Exchange Server backup time.] ");
                                            if (App.StopAllaRiaService())
                                            {
                                                RSyncTray.LogWriter.MakeLogEntry("[Vault Service][ " + DateTime.Now.ToString()
                                                                + " ] [Service Stopped - No space in Server] ");
                                                if (hPipe != IntPtr.Zero)
                                                    ClosePipe();
                                            }
                                            foreach (var process in Process.GetProcesses())
                                            {
                                                if (process.ProcessName.Contains("rsync_a"))
                                                {
                                                    try
                                                    {
                                                        process.Kill();
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        RSyncTray.LogWriter.MakeLogEntry("[Error][ " + DateTime.Now.ToString()
                                                                           + " ] [killing rsync_a process execption exchange server backup time] [" + exp.ToString() + "]");
                                                    }
                                                }
                                            }
                                        }
                                        else if (str.Contains("rsync: failed") || str.Contains("failed:"))
                                        {
                                        }
                                        else if (str.Contains("Completed"))
                                        {
                                            // Key 4 completed. The schedule lookup happens before
                                            // the in-progress name is cleared. Remove has its own
                                            // try, so a failure there is logged without skipping
                                            // the UI updates below, and a missing entry is only
                                            // logged.
                                            string strschtype = string.Empty;
                                            App.ESScheduleInfo.TryGetValue(Messages[1], out strschtype);

                                            App.strInprogressBackupsetname = string.Empty;
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                try
                                                {
                                                    App.ESScheduleInfo.Remove(Messages[1]);
                                                    RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                                  + " ] [Removed value in ESScheduleInfo ] ");
                                                }
                                                catch (Exception)
                                                {
                                                    RSyncTray.LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString()
                                                                  + " ] [While removeing from ESScheduleInfo] ");
                                                }
                                            }
                                            else
                                            {
                                                RSyncTray.LogWriter.MakeLogEntry("[Failed][ " + DateTime.Now.ToString()
                                                             + " ] [Not Found value in ESScheduleInfo] ");
                                            }
                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }

                                            App.notifyIcon.Text = "Exchange Server Backup completed";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Exchange Server Backup completed" + Environment.NewLine + "(" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;
                                            App.UploadedSize = string.Empty;
                                            App.CompletedFileCount = string.Empty;
                                            IconToggleStop();
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle stop event received for Exchange server Backup Completed] ");
                                        }
                                        else if (str.Contains("Backup Aborted"))
                                        {
                                            // Key 4 abort: the same red alert layout as the key 3
                                            // abort, with the set list refreshed in every case.
                                            App.notifyIcon.Text = "Aborted Exchange Server backup";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Aborted Exchange Server backup (" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Collapsed;
                                            App.strInprogressBackupsetname = string.Empty;
                                            App.progressWindow.AdvancedIntializeTB.FontSize = 11;
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;
                                            App.progressWindow.AlertImage.Visibility = Visibility.Visible;
                                            App.progressWindow.AlertImage.Margin = new Thickness(85, 40, 0, 42);
                                            App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(104, 89, 0, 0);
                                            App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 80, 340, 0);
                                            App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(Colors.Red);
                                            string strschtype = string.Empty;
                                            App.ESScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.ESScheduleInfo.Remove(Messages[1]);
                                            }
                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }
                                            IconToggleStop();
                                            App.bAborted = false;
                                        }

                                        else if (str.Contains("Backup Failed"))
                                        {
                                            // Key 4 failure: the same red layout, with
                                            // App.bAborted left as it is.
                                            App.notifyIcon.Text = "Exchange Server backup failed";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Exchange Server backup failed (" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Collapsed;
                                            App.strInprogressBackupsetname = string.Empty;
                                            App.progressWindow.AdvancedIntializeTB.FontSize = 11;
                                            App.progressWindow.AlertImage.Visibility = Visibility.Visible;
                                            App.progressWindow.AlertImage.Margin = new Thickness(85, 40, 0, 42);
                                            App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(104, 89, 0, 0);
                                            App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 80, 340, 0);
                                            App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(Colors.Red);
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;
                                            string strschtype = string.Empty;
                                            App.ESScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.ESScheduleInfo.Remove(Messages[1]);
                                            }

                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }
                                            IconToggleStop();
                                        }

                                        else if (str.Contains("File name too long") || str.Contains("No such file or directory"))
                                        {
                                            //Skip the files and continue rsync process.For any other errors, stop the rsync process.
                                            App.progressWindow.AdvancedProgressBlock.Text = str;
                                            App.notifyIcon.Text = "BriveDorVault";
                                        }
                                        else
                                        {
                                            // Key 4 progress line. It follows the same five-field
                                            // rule as key 3, but Abort and View Log are set after
                                            // the texts, and the scheduled row update runs on
                                            // every progress line.
                                            if (str.Contains("|"))
                                            {
                                                try
                                                {
                                                    string[] ProcessMessage = strMessage.Split('|');
                                                    string FilesPendingCount = string.Empty;
                                                    string TotalBackupRemaining = string.Empty;
                                                    string locationOfFile = string.Empty;
                                                    string CurrentFile = string.Empty;
                                                    if (ProcessMessage.Count() == 5)
                                                    {
                                                        FilesPendingCount = ProcessMessage[2].Trim('\0');
                                                        TotalBackupRemaining = ProcessMessage[3].Trim('\0');
                                                        locationOfFile = ProcessMessage[4].Trim('\0');
                                                        locationOfFile = locationOfFile.Substring(locationOfFile.LastIndexOf('/') + 1);
                                                        try
                                                        {
                                                            if (locationOfFile.Length > 40)
                                                            {
                                                                int cnt = locationOfFile.Length - 34;//Get 34 char from last
                                                                string FileNameOnly = locationOfFile.Substring(cnt);
                                                                CurrentFile = locationOfFile.Substring(0, 3) + "..." + FileNameOnly;//get 3 char from first
                                                            }
                                                            else
                                                                CurrentFile = locationOfFile;

                                                        }
                                                        catch (Exception) { CurrentFile = locationOfFile; }
                                                        str = "Files Remaining: " + FilesPendingCount + Environment.NewLine + "Current File: " + CurrentFile + Environment.NewLine + "Backup Size remaining:  " + TotalBackupRemaining;
                                                        App.progressWindow.AdvancedProgressBlock.Text = str.Trim('\0');
                                                    }

                                                    App.strInprogressBackupsetname = Messages[1];
                                                    App.notifyIcon.Text = "Exchange Server Backup is in progress";
                                                    App.progressWindow.AdvancedIntializeTB.Text = "Exchange Server Backup is in progress" + Environment.NewLine + "(" + Messages[1] + ")";
                                                    App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                                    App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;

                                                    string strschtype = string.Empty;
                                                    App.ESScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                                    if (!string.IsNullOrEmpty(strschtype) && App.esBackupSetView != null)
                                                    {
                                                        App.esBackupSetView.ExServerbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                        {
                                                            s.BkpScheduleTime = "Interactive backup in progress";
                                                            s.BkpScheduleTimeWithState = string.Empty;
                                                            s.ListHeight = 30;
                                                            s.ScheduleTextForground = "#1b781b";
                                                            s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                            s.ScheduleIconVisibility = Visibility.Collapsed;
                                                        });

                                                        List<ExchangeBackupSetListData> SortedData = new List<ExchangeBackupSetListData>();
                                                        SortedData.AddRange(App.esBackupSetView.ExServerbkpList);
                                                        SortedData.AddRange(App.esBackupSetView.BrickLevelbkpList);
                                                        App.esBackupSetView.ExchangeServerListView.ItemsSource = null;
                                                        App.esBackupSetView.ExchangeServerListView.ItemsSource = SortedData.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                                                    }
                                                }
                                                catch (Exception exp)
                                                {
                                                    RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                                       + " ] [Exception while parsing process pipe exchange message] " + exp.Message);
                                                }
                                            }
                                        }

                                    }
                                    break;
                                #endregion
                                #region "Brick level"
                                // Key 5 messages. On top of the shared layout block, the detail
                                // text is emptied at the top of every key 5 message, so states
                                // that do not write it again, such as Time Remaining, leave it
                                // blank.
                                case "5":
                                    {
                                        App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(colorToUse);
                                        App.progressWindow.AdvancedIntializeTB.FontSize = 13;
                                        App.progressWindow.AlertImage.Visibility = Visibility.Collapsed;

                                        App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Visible;
                                        App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(84, 89, 0, 0);
                                        App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 5, 58, 0);

                                        //hide regular backup restart button
                                        App.progressWindow.RestartBackupButton.Visibility = Visibility.Collapsed;
                                        App.progressWindow.RBMore.Visibility = Visibility.Collapsed;
                                        App.progressWindow.RBMore1.Visibility = Visibility.Visible;
                                        App.progressWindow.RegularBackupGrid.Height = 200;
                                        App.progressWindow.ServerBackupGrid.Visibility = Visibility.Visible;
                                        App.progressWindow.ServerBackupExpandGrid.Visibility = Visibility.Collapsed;
                                        App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                        //Enabling Restore Tab
                                        if (App.progressWindow.StartBackupButton.Visibility == Visibility.Collapsed)
                                        {
                                            App.progressWindow.Restorebutton.Visibility = Visibility.Visible;

                                            if (App.progressWindow.IntializeTB.Text == "Backup is in progress..." || App.progressWindow.IntializeTB.Text == "Backup is paused")
                                                App.progressWindow.Pausebutton.Visibility = Visibility.Visible;
                                        }

                                        // Start of a key 5 job. Unlike the key 3 and 4 start
                                        // messages, this one starts the tray animation at once.
                                        // Schedule lookups use App.BLScheduleInfo, and only
                                        // BrickLevelbkpList rows are rewritten.
                                        if (str.Contains("Initiating Brick level Backup"))
                                        {
                                            App.notifyIcon.Text = "Initiating Brick level Backup";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Initiating Brick level Backup" + Environment.NewLine + "(" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.strInprogressBackupsetname = Messages[1];
                                            IconToggleStart();
                                            string strschtype = string.Empty;
                                            App.BLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype) && App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.BrickLevelbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                {
                                                    s.BkpScheduleTime = "Interactive backup in progress";
                                                    s.BkpScheduleTimeWithState = string.Empty;
                                                    s.ListHeight = 30;
                                                    s.ScheduleTextForground = "#1b781b";
                                                    s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                    s.ScheduleIconVisibility = Visibility.Collapsed;
                                                });
                                                // The same combined, newest-first rebinding as for
                                                // key 4, because both kinds share
                                                // ExchangeServerListView.
                                                List<ExchangeBackupSetListData> SortedData = new List<ExchangeBackupSetListData>();
                                                SortedData.AddRange(App.esBackupSetView.ExServerbkpList);
                                                SortedData.AddRange(App.esBackupSetView.BrickLevelbkpList);
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = null;
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = SortedData.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                                            }

                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle start event received for Brick level Backup] ");
                                        }
                                        else if (str.Contains("Copying Brick level data to local folder"))
                                        {
                                            App.notifyIcon.Text = " Copying Brick level data to local folder";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Copying Brick level data to local folder." + Environment.NewLine + "(" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;

                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;

                                            App.strInprogressBackupsetname = Messages[1];
                                            string strschtype = string.Empty;
                                            App.BLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype) && App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.BrickLevelbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                {
                                                    s.BkpScheduleTime = "Interactive backup in progress";
                                                    s.BkpScheduleTimeWithState = string.Empty;
                                                    s.ListHeight = 30;
                                                    s.ScheduleTextForground = "#1b781b";
                                                    s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                    s.ScheduleIconVisibility = Visibility.Collapsed;
                                                });
                                                List<ExchangeBackupSetListData> SortedData = new List<ExchangeBackupSetListData>();
                                                SortedData.AddRange(App.esBackupSetView.ExServerbkpList);
                                                SortedData.AddRange(App.esBackupSetView.BrickLevelbkpList);
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = null;
                                                App.esBackupSetView.ExchangeServerListView.ItemsSource = SortedData.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                                            }
                                            // The animation may already be running from the start
                                            // message; IconToggleStart then does nothing.
                                            IconToggleStart();
                                        }
                                        else if (str.Contains("Time Remaining:"))
                                        {
                                            totalTimeRemaining = str.Split(':')[2];
                                        }
                                        else if (str.Contains("No space") || str.Contains("Disc quota"))
                                        {
                                            // Storage full during a key 5 job mirrors the key 4
                                            // case, with App.BLScheduleInfo in place of
                                            // App.ESScheduleInfo.
                                            StorageFullAction();
                                            StorageFullActionForRegular();
                                            Thread.Sleep(10000);

                                            string strschtype = string.Empty;
                                            App.BLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.BLScheduleInfo.Remove(Messages[1]);

                                            }
                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }
                                            IconToggleStop();
                                            App.bAborted = false;
                                            RSyncTray.LogWriter.MakeLogEntry("[Quota exceeded][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle Stop event received at brick level backup time.] ");
                                            if (App.StopAllaRiaService())
                                            {
                                                RSyncTray.LogWriter.MakeLogEntry("[Vault Service][ " + DateTime.Now.ToString()
                                                                + " ] [Service Stopped - No space in Server] ");
                                                if (hPipe != IntPtr.Zero)
                                                    ClosePipe();
                                            }
                                            foreach (var process in Process.GetProcesses())
                                            {
                                                if (process.ProcessName.Contains("rsync_a"))
                                                {
                                                    try
                                                    {
                                                        process.Kill();
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        RSyncTray.LogWriter.MakeLogEntry("[Error][ " + DateTime.Now.ToString()
                                                                           + " ] [killing rsync_a process execption brick level backup time] [" + exp.ToString() + "]");
                                                    }
                                                }
                                            }
                                        }
                                        else if (str.Contains("rsync: failed") || str.Contains("failed:"))
                                        {
                                        }
                                        else if (str.Contains("Completed"))
                                        {
                                            // Key 5 completed: the same steps as the key 4
                                            // completion, without the logging of whether a
                                            // schedule entry was found.
                                            App.strInprogressBackupsetname = string.Empty;

                                            string strschtype = string.Empty;
                                            App.BLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.BLScheduleInfo.Remove(Messages[1]);

                                            }
                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }

                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;

                                            App.notifyIcon.Text = "Brick Level backup completed";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Brick Level backup completed" + Environment.NewLine + "(" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.UploadedSize = string.Empty;
                                            App.CompletedFileCount = string.Empty;
                                            IconToggleStop();
                                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                               + " ] [Tray toggle stop event received for Brick level Backup Completed] ");
                                        }
                                        else if (str.Contains("Backup Aborted"))
                                        {
                                            // Key 5 abort: red alert layout, schedule entry
                                            // removed, list refreshed in every case, and
                                            // App.bAborted reset.
                                            App.notifyIcon.Text = "Brick level Backup aborted";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Brick level Backup aborted (" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Collapsed;
                                            App.strInprogressBackupsetname = string.Empty;
                                            App.progressWindow.AdvancedIntializeTB.FontSize = 11;
                                            App.progressWindow.AlertImage.Visibility = Visibility.Visible;
                                            App.progressWindow.AlertImage.Margin = new Thickness(85, 40, 0, 42);
                                            App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(104, 89, 0, 0);
                                            App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 80, 340, 0);
                                            App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(Colors.Red);

                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;

                                            string strschtype = string.Empty;
                                            App.BLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.BLScheduleInfo.Remove(Messages[1]);
                                            }
                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }
                                            IconToggleStop();
                                            App.bAborted = false;
                                        }

                                        else if (str.Contains("Backup Failed"))
                                        {

                                            // Key 5 failure: the same as the abort, but
                                            // App.bAborted is left as it is.
                                            App.notifyIcon.Text = "Brick level backup failed";
                                            App.progressWindow.AdvancedIntializeTB.Text = "Brick level backup failed (" + Messages[1] + ")";
                                            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
                                            App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Collapsed;
                                            App.strInprogressBackupsetname = string.Empty;
                                            App.progressWindow.AdvancedIntializeTB.FontSize = 11;
                                            App.progressWindow.AlertImage.Visibility = Visibility.Visible;
                                            App.progressWindow.AlertImage.Margin = new Thickness(85, 40, 0, 42);
                                            App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(104, 89, 0, 0);
                                            App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 80, 340, 0);
                                            App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(Colors.Red);
                                            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
                                            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;

                                            string strschtype = string.Empty;
                                            App.BLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                            if (!string.IsNullOrEmpty(strschtype))
                                            {
                                                App.BLScheduleInfo.Remove(Messages[1]);
                                            }
                                            if (App.esBackupSetView != null)
                                            {
                                                App.esBackupSetView.RefreshESBackupView();
                                            }
                                            IconToggleStop();
                                        }

                                        else if (str.Contains("File name too long") || str.Contains("No such file or directory"))
                                        {
                                            //Skip the files and continue rsync process.For any other errors, stop the rsync process.
                                            App.progressWindow.AdvancedProgressBlock.Text = str;
                                            App.notifyIcon.Text = "BriveDorVault";
                                        }
                                        else
                                        {
                                            // Key 5 progress line. The scheduled row update sits
                                            // inside the five-field block, so it runs only for
                                            // five-field lines, while the set name and status
                                            // texts update for any line with a '|'.
                                            if (str.Contains("|"))
                                            {
                                                try
                                                {
                                                    App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Visible;
                                                    App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Collapsed;
                                                    string[] ProcessMessage = strMessage.Split('|');
                                                    string FilesPendingCount = string.Empty;
                                                    string TotalBackupRemaining = string.Empty;
                                                    string locationOfFile = string.Empty;
                                                    string CurrentFile = string.Empty;
                                                    if (ProcessMessage.Count() == 5)
                                                    {
                                                        FilesPendingCount = ProcessMessage[2].Trim('\0');
                                                        TotalBackupRemaining = ProcessMessage[3].Trim('\0');
                                                        locationOfFile = ProcessMessage[4].Trim('\0');
                                                        locationOfFile = locationOfFile.Substring(locationOfFile.LastIndexOf('/') + 1);
                                                        try
                                                        {
                                                            if (locationOfFile.Length > 40)
                                                            {
                                                                int cnt = locationOfFile.Length - 34;//Get 34 char from last
                                                                string FileNameOnly = locationOfFile.Substring(cnt);
                                                                CurrentFile = locationOfFile.Substring(0, 3) + "..." + FileNameOnly;//get 3 char from first
                                                            }
                                                            else
                                                                CurrentFile = locationOfFile;
                                                        }
                                                        catch (Exception) { CurrentFile = locationOfFile; }
                                                        str = "Files Remaining: " + FilesPendingCount + Environment.NewLine + "Current File: " + CurrentFile + Environment.NewLine + "Backup Size remaining:  " + TotalBackupRemaining;
                                                        App.progressWindow.AdvancedProgressBlock.Text = str.Trim('\0');

                                                        string strschtype = string.Empty;
                                                        App.BLScheduleInfo.TryGetValue(Messages[1], out strschtype);
                                                        if (!string.IsNullOrEmpty(strschtype) && App.esBackupSetView != null)
                                                        {
                                                            App.esBackupSetView.BrickLevelbkpList.Where(aa => aa.BackupSetname == Messages[1]).ToList().ForEach(s =>
                                                            {
                                                                s.BkpScheduleTime = "Interactive backup in progress";
                                                                s.BkpScheduleTimeWithState = string.Empty;
                                                                s.ListHeight = 30;
                                                                s.ScheduleTextForground = "#1b781b";
                                                                s.ScheduleTextMargin = new Thickness(0, 0, 0, 0);
                                                                s.ScheduleIconVisibility = Visibility.Collapsed;
                                                            });
                                                            List<ExchangeBackupSetListData> SortedData = new List<ExchangeBackupSetListData>();
                                                            SortedData.AddRange(App.esBackupSetView.ExServerbkpList);
                                                            SortedData.AddRange(App.esBackupSetView.BrickLevelbkpList);
                                                            App.esBackupSetView.ExchangeServerListView.ItemsSource = null;
                                                            App.esBackupSetView.ExchangeServerListView.ItemsSource = SortedData.OrderByDescending(o => o.BackupSetCreationTime).ToList();
                                                        }
                                                    }

                                                    App.strInprogressBackupsetname = Messages[1];
                                                    App.notifyIcon.Text = "Brick level Backup is in progress";
                                                    App.progressWindow.AdvancedIntializeTB.Text = "Brick level Backup is in progress" + Environment.NewLine + "(" + Messages[1] + ")";
                                                }
                                                catch (Exception exp)
                                                {
                                                    RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                                       + " ] [Exception while parsing process pipe brick level message] " + exp.Message);
                                                }
                                            }

                                        }
                                    }
                                    break;
                                #endregion
                                // Any key other than "1" to "5", including a text with no '|' at
                                // all, is logged, and its whole text becomes the tray tooltip.
                                default:
                                    RSyncTray.LogWriter.MakeLogEntry("[WithOutPipeSymbol][ " + DateTime.Now.ToString()
                                                                       + " ] [Recieved Without Pipesymbol] " + strMessage);
                                    // The raw text is used as the tooltip as received; no length
                                    // limit is applied here.
                                    RSyncTray.App.notifyIcon.Text = strMessage;
                                    break;
                            }
                        }
                        catch (Exception exp)
                        {
                            // Catches parsing and indexing errors from every case. Only the
                            // message is logged, and the rest of that case is skipped.
                            RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                               + " ] [Exception while parsing pipe inner message] " + exp.Message);
                        }
                        #endregion
                    }
                ));
            }
            catch (Exception exp)
            {
                // Dispatcher.Invoke rethrows on the calling thread any exception the handler lets
                // escape, such as one from the log write ahead of the inner try. It is logged
                // here, so ReadData goes on to its next read.
                RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                  + " ] [Exception while parsing pipe message] " + exp.Message);
            }
        }

        /// <summary>
        /// Puts the regular panel into its storage-full state: red status text, the detail block
        /// emptied and collapsed, and the tray tooltip changed. The button changes run only when
        /// the window is not Hidden; a hidden window keeps its buttons until a later message
        /// changes them. It touches WPF controls, so it must run on the UI thread.
        /// </summary>
        private static void StorageFullActionForRegular()
        {
            App.progressWindow.IntializeTB.Text = "Storage full! Clear storage and click 'Start Backup Now' to continue.";
            App.notifyIcon.Text = "Storage is full!";
            App.progressWindow.ProgressBlock.Text = string.Empty;
            App.progressWindow.ProgressBlock.Visibility = Visibility.Collapsed;
            App.progressWindow.IntializeTB.Foreground = new SolidColorBrush(Colors.Red);
            if (App.progressWindow.Visibility != Visibility.Hidden)
            {
                App.progressWindow.Visibility = Visibility.Visible;
                App.progressWindow.StartBackupButton.Visibility = Visibility.Visible;
                App.progressWindow.Pausebutton.Visibility = Visibility.Collapsed;
                App.progressWindow.Restorebutton.Visibility = Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Puts the advanced panel into the red alert layout used by failures, with the Restart
        /// button shown. It clears App.strInprogressBackupsetname, the name used by keys 4 and 5,
        /// but not the SQL one. Like StorageFullActionForRegular, it must run on the UI thread.
        /// </summary>
        private static void StorageFullAction()
        {
            App.notifyIcon.Text = "Storage is full!";
            App.progressWindow.AdvancedIntializeTB.Text = "Storage full! Clear storage and click 'Restart Backup' to continue.";
            App.progressWindow.AdvancedProgressBlock.Text = string.Empty;
            App.progressWindow.AdvancedProgressBlock.Visibility = Visibility.Collapsed;

            App.progressWindow.RestartBackupButton.Visibility = Visibility.Visible;
            App.strInprogressBackupsetname = string.Empty;
            App.progressWindow.AdvancedIntializeTB.FontSize = 11;
            App.progressWindow.AlertImage.Visibility = Visibility.Visible;
            App.progressWindow.AlertImage.Margin = new Thickness(85, 40, 0, 42);
            App.progressWindow.AdvancedIntializeTB.Margin = new Thickness(104, 89, 0, 0);
            App.progressWindow.AdvancedViewLogButton.Margin = new Thickness(72, 80, 340, 0);
            App.progressWindow.AdvancedIntializeTB.Foreground = new SolidColorBrush(Colors.Red);
            App.progressWindow.AdvancedAbortButton.Visibility = Visibility.Collapsed;
            App.progressWindow.AdvancedViewLogButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Backup progress to Tray
        /// </summary>
        /// <param name="strMessage"></param>
        private void ProcessThePipeMessage_backup(string strMessage)
        {
            // Handles messages in a layout with no key field. Progress lines carry files pending,
            // size remaining and file path as fields 0, 1 and 2, and status texts are matched by
            // substring. It uses the same dispatcher hand-off and NUL cut as
            // ProcessThePipeMessage.
            try
            {
                App.Current.Dispatcher.Invoke(new Action
                    (
                    () =>
                    {
                        string str = strMessage.Trim('\0');

                        if (str != string.Empty)
                        {
                            int index = str.IndexOf('\0'); //0 indicates \0 
                            if (index != (-1))
                            {
                                str = str.Substring(0, index);
                                strMessage = str;
                            }
                        }


                        // Tests run in this order, and the first matching one wins, as in the
                        // keyed handler.
                        if (str.Contains("Initiating Backup"))
                        {
                            App.notifyIcon.Text = "Initializing Backup";
                            App.progressWindow.ProgressBlock.Visibility = Visibility.Visible;
                            App.progressWindow.ProgressBlock.Text = "Initializing backup. This might take from a few minutes.";
                            if (App.progressWindow.Visibility != Visibility.Hidden)
                                App.progressWindow.Visibility = Visibility.Visible;
                            IconToggleStart();
                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                                              + " ] [Tray toggle start event received] ");
                        }
                        else if (str.Contains("Time Remaining:"))
                        {
                            // Takes the second ':'-separated piece, where the keyed handler takes
                            // the third or fourth.
                            totalTimeRemaining = str.Split(':')[1];
                        }
                        else if (str.Contains("No space") || str.Contains("Disc quota"))
                        {
                            // In this layout, the service stop, pipe close and rsync_b kills come
                            // before the UI update, and there is no ten-second wait.
                            if (App.StopAllaRiaService())
                            {
                                LogWriter.MakeLogEntry("[Vault Service ][ " + DateTime.Now.ToString()
                                                + " ] [Stopped because no space in server] ");
                                if (hPipe != IntPtr.Zero)
                                    ClosePipe();
                            }

                            foreach (var process in Process.GetProcesses())
                            {
                                if (process.ProcessName.Contains("rsync_b"))
                                {
                                    try
                                    {
                                        process.Kill();
                                    }
                                    catch (Exception exp)
                                    {
                                        RSyncTray.LogWriter.MakeLogEntry("[Error][ " + DateTime.Now.ToString()
                                                                           + " ] [killing process execption] [" + exp.ToString() + "]");
                                    }
                                }
                            }

                            // The detail block here tells the user to contact an admin, instead of
                            // showing the restart hint that StorageFullActionForRegular writes.
                            App.notifyIcon.Text = "Storage is full!";
                            App.progressWindow.ProgressBlock.Text = "Storage is full!"
                                                     + Environment.NewLine + "You have used all of your storage space." + Environment.NewLine + "Contact your admin.";

                            if (App.progressWindow.Visibility != Visibility.Hidden)
                            {
                                App.progressWindow.Visibility = Visibility.Visible;
                                App.progressWindow.StartBackupButton.Visibility = Visibility.Visible;
                                App.progressWindow.Pausebutton.Visibility = Visibility.Collapsed;
                                App.progressWindow.Restorebutton.Visibility = Visibility.Collapsed;
                            }
                            IconToggleStop();
                            RSyncTray.LogWriter.MakeLogEntry("[Quota exceeded][ " + DateTime.Now.ToString()
                                                            + " ] [Tray toggle Stop event received] ");
                        }
                        else if (str.Contains("rsync: failed") || str.Contains("failed:"))
                        {
                        }
                        else if (str.Contains("Completed"))
                        {
                            App.notifyIcon.Text = "Backup completed.";
                            App.progressWindow.ProgressBlock.Text = "Success!"
                                                     + Environment.NewLine + "You have successfully backed up all your files / folders";
                            if (App.progressWindow.Visibility != Visibility.Hidden)
                                App.progressWindow.Visibility = Visibility.Visible;
                            App.UploadedSize = string.Empty;
                            App.CompletedFileCount = string.Empty;
                            IconToggleStop();
                            RSyncTray.LogWriter.MakeLogEntry("[Success][ " + DateTime.Now.ToString()
                                               + " ] [Tray toggle stop event received for Backup Completed] ");
                        }
                        else if (str.Contains("File name too long") || str.Contains("No such file or directory"))
                        {
                            //Skip the files and continue rsync process.For any other errors, stop the rsync process.
                            App.progressWindow.ProgressBlock.Text = str;
                            App.notifyIcon.Text = "BriveDorVault";
                        }
                        else
                        {
                            // A progress line here needs at least three fields; a shorter one
                            // throws on the index, and the catch logs it.
                            if (str.Contains("|"))
                            {
                                try
                                {
                                    // Each progress line shows Pause and resets the detail colour
                                    // to black.
                                    App.progressWindow.Pausebutton.Visibility = Visibility.Visible;
                                    App.progressWindow.ProgressBlock.Foreground = new SolidColorBrush(Colors.Black);
                                    string[] ProcessMessage = strMessage.Split('|');
                                    string FilesPendingCount = ProcessMessage[0].Trim('\0');
                                    string TotalBackupRemaining = ProcessMessage[1].Trim('\0');
                                    string locationOfFile = ProcessMessage[2].Trim('\0');
                                    // The same last-'/' cut as the keyed handler, but without the
                                    // 40-character shortening.
                                    locationOfFile = locationOfFile.Substring(locationOfFile.LastIndexOf('/') + 1);
                                    str = "Files Remaining: " + FilesPendingCount + Environment.NewLine + "Current File: " + locationOfFile + Environment.NewLine + "Backup Size remaining:  " + TotalBackupRemaining;
                                    App.progressWindow.ProgressBlock.Text = str.Trim('\0');
                                    App.notifyIcon.Text = "Backup is in progress";
                                }
                                catch (Exception exp)
                                {
                                    RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                                       + " ] [Exception while parsing process pipe message] " + exp.Message);
                                }
                            }
                            else
                            {
                                // Texts with no '|' only set the tray tooltip and start the
                                // animation, and only for the stage texts of the advanced jobs
                                // listed here. Any other such text changes nothing.
                                if (str.Contains("Copying SQL Server data to local folder"))
                                {
                                    IconToggleStart();
                                    App.notifyIcon.Text = "SQL Local Backup is in progress";
                                    RSyncTray.LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString()
                                                  + " ] [Recieved Copying SQL Server data to local folder message from service] ");
                                }
                                else if (str.Contains("Copying Exchange Server data to local folder"))
                                {
                                    IconToggleStart();
                                    App.notifyIcon.Text = "Exchange Server Local Backup is in progress";
                                    RSyncTray.LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString()
                                                  + " ] [Recieved Copying Exchange Server data to local folder message from service] ");
                                }
                                else if (str.Contains("Copying Brick level data to local folder"))
                                {
                                    IconToggleStart();
                                    App.notifyIcon.Text = "Exchange Brick Level Local Backup is in progress";
                                    RSyncTray.LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString()
                                                  + " ] [Recieved Copying Brick level data to local folder message from service] ");
                                }
                                else if (str.Contains("Initiating SQL Server Backup"))
                                {
                                    App.notifyIcon.Text = "SQL Backup is in progress";
                                    IconToggleStart();
                                    RSyncTray.LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString()
                                                + " ] [Recieved SQL Backup started message from service] ");
                                }
                                else if (str.Contains("Initiating Exchange Server Backup"))
                                {
                                    App.notifyIcon.Text = "Exchange Server Backup is in progress";
                                    IconToggleStart();
                                    RSyncTray.LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString()
                                        + " ] [Recieved Exchange Server Backup Started message from service] ");
                                }
                                else if (str.Contains("Initiating Brick level Backup"))
                                {
                                    App.notifyIcon.Text = "Exchange Brick Level Backup is in progress";
                                    IconToggleStart();
                                    RSyncTray.LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString()
                                        + " ] [Recieved Exchange Brick Level Backup Started message from service] ");
                                }
                            }

                        }
                    }
                ));
            }
            catch (Exception exp)
            {
                RSyncTray.LogWriter.MakeLogEntry("[ERROR][ " + DateTime.Now.ToString()
                                                  + " ] [Exception while parsing pipe message] " + exp.Message);
            }
        }

        /// <summary>
        /// Convert Time
        /// </summary>
        /// <param name="totalTimeRemaining"></param>
        /// <returns></returns>
        private string ConvertTime(string totalTimeRemaining)
        {
            // Turns a seconds count in text form into a rounded reading with a unit: seconds below
            // 60, then minutes until the minute value passes 59, then hours. Examples: "45" gives
            // "45 sec", "90" gives "1.5 min", "3540" gives "59 min" and "7200" gives "2 hours".
            // Null or empty input gives an empty string, and a non-numeric text makes ToDecimal
            // throw. The decimal separator follows the current culture.
            string strTimeConverted = string.Empty;
            if (!string.IsNullOrEmpty(totalTimeRemaining))
            {
                decimal ConvertedToDecimal = System.Convert.ToDecimal(totalTimeRemaining);
                if (ConvertedToDecimal < 60)
                {
                    strTimeConverted = Math.Round(ConvertedToDecimal, 2).ToString() + " sec";
                }
                else if ((ConvertedToDecimal / 60) > 59)
                {
                    strTimeConverted = Math.Round(((ConvertedToDecimal / 60) / 60), 2).ToString() + " hours";
                }
                else
                {
                    strTimeConverted = Math.Round((ConvertedToDecimal / 60), 2).ToString() + " min";
                }
            }
            return strTimeConverted;
        }

        /// <summary>
        /// Define behavior for backup timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backupTimer_Tick(object sender, EventArgs e)
        {
            // Hides the progress window and leaves a "nothing to back up" text behind. As a
            // handler of the DispatcherTimer backupTimer, it would run on the UI thread.
            App.progressWindow.Hide();
            App.progressWindow.ProgressBlock.Text = "No files / folders for backup!";
            App.notifyIcon.Text = "Files up to date";
        }

        #region Icon Toggle
        /// <summary>
        /// Starting timer
        /// </summary>
        public static void IconToggleStart()
        {
            // Starts the tray animation unless it is already running. The handler is attached only
            // while the timer is disabled, and IconToggleStop swaps in a new timer with no
            // handlers. So, as long as the timer is stopped only through IconToggleStop, each
            // timer gets the handler once and frames are not doubled.
            if (!timerForIconToggle.Enabled)
            {
                currentIconName = "BriveDorVault";
                timerForIconToggle.Elapsed += new System.Timers.ElapsedEventHandler(timerForIconToggle_Elapsed);
                timerForIconToggle.Interval = 300;
                // Enabling starts the timer, and the first frame appears one interval, 300 ms,
                // later. With eight frames, one full loop takes 2.4 seconds.
                timerForIconToggle.Enabled = true;
            }
        }

        /// <summary>
        /// Define time events for timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void timerForIconToggle_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Shows one frame per tick; currentIconName names the next one. The first tick after a
            // start shows an8 and moves on to an1, and later ticks show an1, an2 and so on to an8,
            // then back to an1. System.Timers.Timer raises Elapsed on a thread-pool thread, so
            // this handler does not run on the UI thread.
            switch (currentIconName)
            {
                case "BriveDorVault":
                    // Each tick loads its frame from the resources again. A frame that fails to
                    // load comes back as null from FromImageSource and is assigned as null.
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an8.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an1";
                    break;
                case "an1":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an1.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an2";
                    break;
                case "an2":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an2.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an3";
                    break;
                case "an3":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an3.ico");
                    currentIconName = "an4";
                    break;
                case "an4":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an4.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an5";
                    break;
                case "an5":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an5.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an6";
                    break;
                case "an6":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an6.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an7";
                    break;
                case "an7":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an7.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an8";
                    break;
                case "an8":
                    RSyncTray.NotifyIcon.notifyIcon.Icon = FromImageSource("/Resources/an8.ico");
                    System.Windows.Forms.Application.DoEvents();
                    currentIconName = "an1";
                    break;
            }
        }

        /// <summary>
        /// Stop timer event
        /// </summary>
        public static void IconToggleStop()
        {
            // Stops the animation only if it is running. The old timer is disposed and replaced,
            // which drops its Elapsed handler, and currentIconName returns to its start value so
            // the next run begins from the first frame. The tray icon keeps whichever frame was
            // shown last.
            if (timerForIconToggle.Enabled == true)
            {
                timerForIconToggle.Enabled = false;
                // Close and Dispose both release the old timer; that instance is not used again.
                timerForIconToggle.Close();
                timerForIconToggle.Dispose();
                timerForIconToggle = new System.Timers.Timer();
                // The new timer has the same 300 ms interval but no Elapsed handler, and it stays
                // disabled until IconToggleStart runs.
                timerForIconToggle.Interval = 300;
                currentIconName = "BriveDorVault";
            }
        }

        /// <summary>
        /// Import image from source and display with icon
        /// </summary>
        /// <param name="imageSource"></param>
        /// <returns></returns>
        private static System.Drawing.Icon FromImageSource(string imageSource)
        {
            // Loads an icon from an application resource path relative to the app, such as
            // "/Resources/an1.ico". A missing or unreadable resource gives null instead of an
            // exception.
            try
            {
                return new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri(imageSource, UriKind.Relative)).Stream);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region convert bytes

        /// <summary>
        /// Convert Bytes for User behavior
        /// </summary>
        /// <param name="valueInBytes"></param>
        public string Convert(string valueInBytes)
        {
            // Turns a byte count in text form into B, KB or MB, rounded to two decimals, dividing
            // by BUFFER_SIZE (1024). Values below 1024 stay in bytes, KB values of 1023 or less
            // stay in KB, and anything larger is shown in MB, even at gigabyte sizes. Examples:
            // "500" gives "500 B", "2048" gives "2 KB" and "5000000" gives "4.77 MB". Null or
            // empty input gives an empty string.
            string strConverted = string.Empty;
            if (!string.IsNullOrEmpty(valueInBytes))
            {
                // ToDecimal parses with the current culture, so how a value such as "1.5" is read
                // depends on that culture's decimal separator.
                decimal ConvertedToDecimal = System.Convert.ToDecimal(valueInBytes);
                if (ConvertedToDecimal < BUFFER_SIZE)
                {
                    strConverted = Math.Round(ConvertedToDecimal, 2).ToString() + " B";
                }
                else if ((ConvertedToDecimal / BUFFER_SIZE) > 1023)
                {
                    strConverted = Math.Round(((ConvertedToDecimal / BUFFER_SIZE) / BUFFER_SIZE), 2).ToString() + " MB";
                }
                else
                {
                    strConverted = Math.Round((ConvertedToDecimal / BUFFER_SIZE), 2).ToString() + " KB";
                }
            }
            return strConverted;
        }
        #endregion

        /// <summary>
        /// Set up System.IO.Pipes pipe server
        /// </summary>
        private static void BCLSystemIOPipeServer()
        {
            // A pipe server built on NamedPipeServerStream. It creates one message-mode instance,
            // waits for one client, answers each read with a fixed reply, then disconnects and
            // closes. Its fixed pipe name and console output are separate from PipeName and the
            // native loop above.
            NamedPipeServerStream pipeServer = null;
            try
            {
                string pipeName = "HelloWorld";
                PipeSecurity pipeSecurity = new PipeSecurity();
                pipeSecurity.SetAccessRule(new PipeAccessRule("Everyone", PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

                // Message transmission mode, as many instances as the system allows, and
                // PipeOptions.None, so reads and writes block.
                pipeServer = new NamedPipeServerStream(
                        pipeName,           // The unique pipe name.
                        PipeDirection.InOut, // The pipe is duplex
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Message,
                        PipeOptions.None,     // No additional parameters
                        BUFFER_SIZE,          // Input buffer size
                        BUFFER_SIZE,          // Output buffer size
                       pipeSecurity,
                       HandleInheritability.None);
                Console.WriteLine("The named pipe, {0}, is created", pipeName);

                // Wait for the client to connect.
                Console.WriteLine("Waiting for the client's connection...");
                pipeServer.WaitForConnection();
                string strMessage = string.Empty;

                byte[] messageBytes = new byte[BUFFER_SIZE];
                // Receive the message from the client.
                do
                {
                    int cb;
                    int BufferSize = BUFFER_SIZE;
                    // Reads at most 1024 bytes. In message mode, a longer message leaves
                    // IsMessageComplete false, so the do-while reads the next part, and each part
                    // gets its own reply.
                    cb = pipeServer.Read(messageBytes, 0, BufferSize);
                    strMessage = System.Text.Encoding.Unicode.GetString(messageBytes).TrimEnd('\0');
                    Console.WriteLine("Receives {0} bytes; Message: \"{1}\"", cb, strMessage);

                    // The reply ends with '\0', which Encoding.Unicode writes as two zero bytes,
                    // so the client receives a NUL-terminated UTF-16 string.
                    strMessage = "Default response from server" + '\0';

                    int bytesRead;

                    byte[] messageBytes1 = System.Text.Encoding.Unicode.GetBytes(strMessage);
                    int BufferSize2 = messageBytes1.Length;

                    pipeServer.Write(messageBytes1, 0, BufferSize2);
                    bytesRead = BufferSize2;
                    Console.WriteLine("Replies {0} bytes; Message: \"{1}\"", bytesRead, strMessage.TrimEnd('\0'));
                }
                while (!pipeServer.IsMessageComplete);

                // Flush waits until the client has read the replies, before Disconnect drops the
                // connection.
                pipeServer.Flush();
                pipeServer.Disconnect();


                // Returning from the try still runs the finally block, which closes the stream.
                return;

            }
            catch (Exception exp)
            {
                // Only the message is printed, and the finally block still closes the stream.
                Console.WriteLine("The server throws the error: {0}", exp.Message);
            }
            finally
            {
                if (pipeServer != null)
                {
                    pipeServer.Close();
                }
            }
        }

        /// <summary>
        /// Shared animation timer. IconToggleStop replaces this instance, so code should read the
        /// field each time rather than keep a reference to an earlier timer.
        /// </summary>
        public static System.Timers.Timer timerForIconToggle = new System.Timers.Timer();
        public static System.Timers.Timer timerForTimeRemaining = new System.Timers.Timer();
        /// <summary>
        /// Name of the next animation frame. "BriveDorVault" is the start state, which shows the
        /// an8 frame first; IconToggleStart and IconToggleStop both set it back to that value.
        /// </summary>
        public static string currentIconName = "BriveDorVault";
    }
}
