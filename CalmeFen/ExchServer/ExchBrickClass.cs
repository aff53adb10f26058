/*
 * Drives Exchange Server brick-level (per-mailbox) backup and restore by detecting the installed
 * Exchange version, loading the mailbox tree, and handing the work to external helper programs.
 * LoadExchBrick must run first: it detects the version and writes "ExchVersion" and
 * "ExchServerName" to brivedor.ini under the IBCOMMON folder. BackupExchBrick and RestoreExchBrick
 * read those keys back rather than detecting again. Each of them flattens a Brick_Value into a
 * settings record, writes status and ini files, and runs the helper executable chosen by version.
 * Errors are traced and swallowed rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AdvanceBackup;

namespace CalmeFen.ExchServer
{
    public class ExchBrickClass
    {
        /// <summary>
        /// Ini file under IBCOMMON that receives the backup destination ("EXCHBRICK_ONLINE") and
        /// the restore settings ("EXCHRESTORE", "SessionLog", "MainSessionLog").
        /// </summary>
        public static string EXCHBRICKINI = "IDExchBrick.ini";
        public static string IBREGEXE = "brivedor_reg.exe";
        /// <summary>
        /// Restore status file, set to "1" just before the restore helpers run; it is resolved
        /// against the application folder, not the local data path.
        /// </summary>
        public const string BRICKRSTSTATUS = "IBExchBrickRestoreStatus.txt";
        public static string BRICKSTATUS = "IDExchBrickStatus.txt";
        public const string BRICKRESTORE = "IBExchBrickRestore.txt";
        /// <summary>
        /// Record file that BackupExchBrick writes for the backup helpers; its full path is also
        /// passed to the 2010/2013 helper as the ClusterBackup argument.
        /// </summary>
        public const string EXCHBRICKBKSET = "ExchBrickBKSet.txt";
        /// <summary>
        /// Record file that RestoreExchBrick writes, using the same field layout as the backup
        /// record plus a three-field footer.
        /// </summary>
        public const string EXCHBRICKRSTSET = "ExchBrickRstSet.txt";

        /// <summary>
        /// Section name used for every ini read and write in this class.
        /// </summary>
        private static string ELMERAIDRIVE = "BriveDor";
        public string IBCOMMON = "IBCOMMON";
        public string IBWINIDRIVEINI = "brivedor.ini";
        /// <summary>
        /// Sub-folder created under the chosen destination to hold the brick backup set; it is also
        /// appended to the 2010/2013 record as its last field.
        /// </summary>
        private string IBIDEXCHBRICKBKSET = "IDExchBrickBkset";

        string g_sExchBrickTmpPath = string.Empty;
        /// <summary>
        /// Exchange version as a year (2003, 2007, 2010, 2013), set by detection in LoadExchBrick
        /// or parsed from the ini in backup and restore; 0 means none was detected or parsed.
        /// </summary>
        private long ExchVersion;
        private AdvanceBackup.ExchangeServer objExchangeServer;

        /// <summary>
        /// Mailbox text chosen for restore; it is quoted into the ClusterRestore command line.
        /// </summary>
        string strRestoreMailBox = string.Empty;
        string strTempBackupLocation = string.Empty;
        /// <summary>
        /// Selects the ClusterRestore command in RestoreExchBrick; set when the 2010 loader finds
        /// more than one server, or forced on for 2010/2013 at restore time, and kept for the life
        /// of the instance.
        /// </summary>
        bool g_bClusterExch;
        string LocalAppPath = string.Empty;
        string EXCHBRICKDATAFILE = string.Empty;

        Util objUtil;
        /// <summary>
        /// Set to true by LoadExchBrick before the 2003/2007 loader runs; the loader clears it when
        /// it finds no data, and LoadExchBrick reads it only after the loader thread has finished.
        /// </summary>
        private bool isEISRunning;
        /// <summary>
        /// Same handshake as isEISRunning, but for the 2010/2013 loader.
        /// </summary>
        private bool isExchInstalled;

        /// <summary>
        /// Settings flattened into a "\b\b"-separated record for the helper programs. The record
        /// order is BackupSetName, ServerName, DomainName, SelectAll, Datawise, MessageWise,
        /// SearchingOption, FromDate, ToDate, Subject, Attachment, Usersname, Foldersname,
        /// lexchversion. This is not the declaration order, so reordering fields here has no effect
        /// on the record.
        /// </summary>
        public struct Brick_Value
        {
            public string sBackupSetName;
            public string sServerName;
            public string sDomainName;
            public string sUsersname;
            public string sFoldersname;
            public string sSelectAll;
            public string sSearchingOption;
            public string sDatawise;
            public string sFromDate;
            public string sToDate;
            public string sMessageWise;
            public string sSubject;
            public string sAttachment;
            /// <summary>
            /// Holds 2003, 2007 or 2010; a 2013 server is written as 2010 so the record carries the
            /// 2010 value.
            /// </summary>
            public int lexchversion;
            public string cpydata;
            public string merdata;
            public string rlcdata;
        }

        public ExchBrickClass()
        {
            // Builds the 2003 detector up front; LoadExchBrick replaces it with a fresh instance
            // before detecting.
            objExchangeServer = new ExchangeServer();

            string sAppPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location).TrimEnd(new[] { '\\' });

            LocalAppPath = Util.GetLocalPath();
            Util objUtil = new Util(LocalAppPath, sAppPath);

            // Data file path under the local data folder's IBCOMMON sub-folder.
            EXCHBRICKDATAFILE = LocalAppPath + @"\IBCOMMON\ExchBrickData.txt";
        }

        /// <summary>
        /// Returns the mailbox tree for the detected version. Returns null after showing a message
        /// when Exchange is missing, CDO is missing, or the loader finds nothing. Returns an empty
        /// table when bLoadDisplay is false, since the loader is then skipped. Also returns the
        /// table as it stands for versions not listed and after a caught exception.
        /// </summary>
        public Hashtable LoadExchBrick(bool bLoadDisplay)
        {
            Hashtable m_Exchdata = new Hashtable();

            try
            {
                string sAppPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location).TrimEnd(new[] { '\\' });

                LocalAppPath = Util.GetLocalPath();
                Util objUtil = new Util(LocalAppPath, sAppPath);

                EXCHBRICKDATAFILE = LocalAppPath + @"\IBCOMMON\ExchBrickData.txt";

                objExchangeServer = new ExchangeServer();
                // Detection fills ExchangeVersion; everything below branches on that year.
                objExchangeServer.GetExchangeVersionInfo();
                ExchVersion = objExchangeServer.ExchangeVersion;

                // Both keys are blanked first, so a failed detection does not leave values from an
                // earlier run for BackupExchBrick or RestoreExchBrick to read.
                objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchServerName", string.Empty);
                objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", string.Empty);

                if (ExchVersion == 0)
                {
                    MessageBox.Show("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.", Util.MsgBoxCaption);
                    Util.VaultPluginTrace("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.");
                    return null;
                }
                else if (ExchVersion == 2003)
                {
                    objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", "2003");
                    // A non-zero result from IsExchange is taken as "Exchange present"; zero falls
                    // to the not-installed message below.
                    if (objExchangeServer.IsExchange() != 0)
                    {
                        isEISRunning = true;
                        if (bLoadDisplay)
                        {
                            // The loader runs on a worker thread while this thread pumps window
                            // messages every 100 ms, so the UI keeps responding. m_Exchdata is
                            // captured by the delegate and replaced by the loader's table, and it
                            // is read only after IsAlive turns false.
                            Thread backgroundThread = new Thread(delegate ()
                            {
                                m_Exchdata = GetExchBrick2003Data();
                            });
                            backgroundThread.Start();
                            while (backgroundThread.IsAlive)
                            {
                                Application.DoEvents();
                                Thread.Sleep(100);
                            }
                        }
                        // The loader sets this to false when its table came back empty, which is
                        // reported here as the store service not running.
                        if (isEISRunning == false)
                        {
                            MessageBox.Show("Exchange Information Store service is not running. Restart the required service.", Util.MsgBoxCaption);
                            Util.VaultPluginTrace("Exchange Information Store service is not running. Restart the required service.");
                            return null;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.", Util.MsgBoxCaption);
                        Util.VaultPluginTrace("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.");
                        return null;
                    }
                }
                else if (ExchVersion == 2007)
                {
                    objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", "2007");
                    ExchangeServer2007 obj2007 = new ExchangeServer2007();
                    if (obj2007.IsExchange() != 0)
                    {
                        // 2007 brick operations need the separate MAPI/CDO component; without it
                        // the method stops before loading anything.
                        if (ExchangeMapicdocheck() == false)
                        {
                            string msg = "Install 'ExchangeMapiCDO' setup to perform the brick level backup / restore operation.\n\n" +
                                "http://www.microsoft.com/en-in/download/details.aspx?id";

                            MessageBox.Show(msg, Util.MsgBoxCaption);
                            Util.VaultPluginTrace(msg);
                            return null;
                        }
                        isEISRunning = true;
                        if (bLoadDisplay)
                        {
                            Thread backgroundThread = new Thread(delegate ()
                            {
                                m_Exchdata = GetExchBrick2007Data();
                            });
                            backgroundThread.Start();
                            while (backgroundThread.IsAlive)
                            {
                                Application.DoEvents();
                                Thread.Sleep(100);
                            }
                        }
                        if (isEISRunning == false)
                        {
                            MessageBox.Show("Exchange Information Store service is not running. Restart the required service.", Util.MsgBoxCaption);
                            Util.VaultPluginTrace("Exchange Information Store service is not running. Restart the required service.");
                            return null;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.", Util.MsgBoxCaption);
                        Util.VaultPluginTrace("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.");
                        return null;
                    }
                }
                else if (ExchVersion == 2010 || ExchVersion == 2013)
                {
                    objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", Convert.ToString(ExchVersion));

                    isExchInstalled = true;
                    if (bLoadDisplay)
                    {
                        Thread backgroundThread = new Thread(delegate ()
                        {
                            m_Exchdata = GetExchBrick2010Data();
                        });
                        backgroundThread.Start();
                        while (backgroundThread.IsAlive)
                        {
                            Application.DoEvents();
                            Thread.Sleep(100);
                        }
                    }

                    // If GetExchBrick2010Data caught an exception it returned null while this flag
                    // stayed true, so the method then returns null with no message.
                    if (isExchInstalled == false)
                    {
                        MessageBox.Show("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.", Util.MsgBoxCaption);
                        Util.VaultPluginTrace("Unable to continue with the Exchange Server backup / restore operation. Ensure that Exchange Server is installed on your computer.");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchBrickClass.LoadExchBrick: " + ex.ToString());
            }
            // For versions other than those tested above, such as a year not listed, no message is
            // shown and the empty table is returned.
            return m_Exchdata;
        }

        /// <summary>
        /// Reports whether CDO.DLL exists under the ExchangeMapi folder of the 32-bit Program Files
        /// path; any exception is traced and the answer is false.
        /// </summary>
        private bool ExchangeMapicdocheck()
        {
            try
            {
                string sCdoPath = Environment.GetEnvironmentVariable("PROGRAMFILES(X86)");

                sCdoPath = sCdoPath + "\\ExchangeMapi\\CDO.DLL";

                if (File.Exists(sCdoPath))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchBrickClass.ExchangeMapicdocheck: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Get the details of Exchange brick backup supported mail data
        /// </summary>
        private Hashtable GetExchBrick2003Data()
        {
            // Loads the 2003 mailbox tree through the shared ExchangeServer instance, recreating
            // it if null. A non-empty table stores the server name in brivedor.ini; an empty one
            // clears isEISRunning for LoadExchBrick to report.
            Hashtable m_Exchdata = new Hashtable();

            try
            {
                string sExchServerName = string.Empty;

                if (objExchangeServer == null)
                {
                    objExchangeServer = new ExchangeServer();
                }

                // Both arguments are filled by reference: the server name and the mailbox table.
                objExchangeServer.FillExchangeview(ref sExchServerName, ref m_Exchdata);

                string sAppPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location).TrimEnd(new[] { '\\' });

                objUtil = new Util(Util.GetLocalPath(), sAppPath);

                if (m_Exchdata.Count > 0)
                {
                    // This call passes the whole local path as the folder and
                    // "\IBCOMMON\brivedor.ini" as the file name, unlike the folder-plus-file form
                    // used elsewhere in the class.
                    objUtil.WriteUserProfile(Util.GetLocalPath(), string.Format("\\{0}\\{1}", IBCOMMON, IBWINIDRIVEINI), ELMERAIDRIVE, "ExchServerName", sExchServerName);
                }
                else
                {
                    isEISRunning = false;
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchBrickClass.GetExchBrick2003Data: " + ex.ToString());
            }
            return m_Exchdata;
        }

        private Hashtable GetExchBrick2007Data()
        {
            // Same pattern as the 2003 loader, but it fills the tree from a fresh
            // ExchangeServer2007 instance.
            Hashtable m_Exchdata = new Hashtable();

            try
            {
                string sExchServerName = string.Empty;
                ExchangeServer2007 obj2007 = new ExchangeServer2007();

                string sAppPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location).TrimEnd(new[] { '\\' });

                objUtil = new Util(Util.GetLocalPath(), sAppPath);

                obj2007.FillExchangeTreefor2007(ref sExchServerName, ref m_Exchdata);

                if (m_Exchdata.Count > 0)
                {
                    objUtil.WriteUserProfile(Util.GetLocalPath(), string.Format("\\{0}\\{1}", IBCOMMON, IBWINIDRIVEINI), ELMERAIDRIVE, "ExchServerName", sExchServerName);
                }
                else
                {
                    // An empty table clears isEISRunning, which LoadExchBrick turns into the
                    // "service is not running" message.
                    isEISRunning = false;
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchBrickClass.GetExchBrick2007Data: " + ex.ToString());
            }
            return m_Exchdata;
        }

        private Hashtable GetExchBrick2010Data()
        {
            // Fills the mailbox table plus the list of server names. More than one server marks
            // the setup as clustered, and the first name is stored as the server name. An empty
            // table clears isExchInstalled. Unlike the other loaders, an exception returns null
            // rather than a table.
            try
            {
                List<string> Servernames = new List<string>();
                string sExchServerName = string.Empty;
                Hashtable m_Exchdata = new Hashtable();
                ExchangeServer2010 obj2010 = new ExchangeServer2010();

                obj2010.FillMailboxfortree(ref Servernames, ref m_Exchdata);

                string sAppPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location).TrimEnd(new[] { '\\' });

                LocalAppPath = Util.GetLocalPath();
                objUtil = new Util(LocalAppPath, sAppPath);

                // For example, two servers found sets g_bClusterExch and writes ClusterEXCH=1; one
                // server leaves both untouched.
                if (Servernames.Count > 1)
                {
                    g_bClusterExch = true;
                    objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ClusterEXCH", "1");
                }

                if (Servernames.Count > 0)
                {
                    // With no servers found the name stays empty, and it is written only if the
                    // table still has entries.
                    sExchServerName = Servernames[0];
                }
                if (m_Exchdata.Count > 0)
                {
                    objUtil.WriteUserProfile(Util.GetLocalPath(), string.Format("\\{0}\\{1}", IBCOMMON, IBWINIDRIVEINI), ELMERAIDRIVE, "ExchServerName", sExchServerName);
                }
                else
                {
                    isExchInstalled = false;
                }
                return m_Exchdata;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchBrickClass.GetExchBrick2010Data: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// backup the Exchange data using Brick Level Backup
        /// </summary>
        /// <param name="sCheckedNodes">Selected mailbox nodes, one per line</param>
        /// <param name="sPath">Backup Path</param>
        public void BackupExchBrick(string sCheckedNodes, string sPath, string sFolderNames)
        {
            // Runs the whole backup in this order. Read the version and server name from the ini,
            // build and write the record, and store the destination. Reset the backup-set folder
            // and register through brivedor_reg.exe. Set the status file to "1", run the version's
            // helper, and mark VaultStatus completed. Set the status back to "0", then copy
            // mailbox failure lines from the service log into the session trace.
            try
            {
                string sExchServerName = string.Empty;
                string sExchVersion = string.Empty;
                string sAppPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location).TrimEnd(new[] { '\\' });
                string sPATH = sAppPath + @"\";

                LocalAppPath = Util.GetLocalPath();
                Util objUtil = new Util(LocalAppPath, sAppPath);

                objUtil.ReadUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", ref sExchVersion);
                objUtil.ReadUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchServerName", ref sExchServerName);
                // If the key is empty or not a number, ExchVersion becomes 0; the record then ends
                // with 0 and the generic id_exchbrick.exe runs.
                long.TryParse(sExchVersion, out ExchVersion);

                DirectoryEntry rootDse;
                rootDse = new DirectoryEntry("LDAP://RootDSE");
                // Reads the domain's naming context from the directory's root entry; with no
                // domain reachable this throws and the outer catch only traces it.
                string defaultNamingContext = (string)rootDse.Properties["defaultNamingContext"][0];
                string sDomainName = string.Empty;
                string[] sValue = null;
                if (string.IsNullOrEmpty(defaultNamingContext) == false)
                {
                    sValue = defaultNamingContext.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    // Each comma part loses its first three characters, so
                    // "DC=corp,DC=example,DC=com" becomes "corp.example.com".
                    sDomainName = string.Join(".", sValue.Select(str => str.Substring(3)).ToArray());
                }

                Brick_Value ev;
                ev = new Brick_Value();

                // New pickers hold the current date and time, so FromDate and ToDate get the same
                // moment in MM/dd/yyyy HH:mm:ss form.
                DateTimePicker fromdt = new DateTimePicker();
                DateTimePicker todt = new DateTimePicker();
                ev.sBackupSetName = "IDExchBrick";
                ev.sServerName = System.Environment.MachineName;
                ev.sDomainName = sDomainName;
                ev.sFromDate = fromdt.Value.ToString("MM/dd/yyyy HH:mm:ss");
                ev.sToDate = todt.Value.ToString("MM/dd/yyyy HH:mm:ss");
                ev.sSubject = string.Empty;
                ev.sAttachment = string.Empty;
                ev.sSearchingOption = "0";

                ev.sMessageWise = "0";
                ev.sDatawise = "0";
                ev.sSelectAll = "1";
                ev.sFoldersname = sFolderNames;

                string UsersNames = string.Empty;

                // One mailbox per line; blank lines from "\r\n" pairs are dropped by
                // RemoveEmptyEntries.
                string[] sUserArrays = sCheckedNodes.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < sUserArrays.Length; i++)
                {
                    // IndexOfAny is -1 with no backslash and 0 with a leading one; both get "\;"
                    // appended. So "alice" gives "alice\;" while "srv\alice" gives "srv\alice;".
                    if (sUserArrays[i].IndexOfAny(new char[] { '\\' }) <= 0)
                    {
                        UsersNames = UsersNames + sUserArrays[i] + @"\;";
                    }
                    else
                    {
                        UsersNames = UsersNames + sUserArrays[i] + @";";
                    }
                }
                // Replaces the machine name set above with the server name stored by the loader.
                ev.sServerName = sExchServerName;
                ev.sUsersname = UsersNames;

                if (ExchVersion == 2013)
                {
                    ev.lexchversion = 2010;
                }
                else
                {
                    ev.lexchversion = (int)ExchVersion;
                }
                string sUpdateString = string.Empty;

                // 2010/2013 records carry a fifteenth field, the backup-set folder under sPath;
                // older versions end at lexchversion.
                if (ExchVersion == 2010 || ExchVersion == 2013)
                {
                    sUpdateString = ev.sBackupSetName + "\b\b" + ev.sServerName + "\b\b" + ev.sDomainName + "\b\b" + ev.sSelectAll + "\b\b" + ev.sDatawise + "\b\b" +
                                   ev.sMessageWise + "\b\b" + ev.sSearchingOption + "\b\b" + ev.sFromDate + "\b\b" + ev.sToDate + "\b\b" +
                            ev.sSubject + "\b\b" + ev.sAttachment + "\b\b" + ev.sUsersname + "\b\b" + ev.sFoldersname + "\b\b" + ev.lexchversion +
                            "\b\b" + sPath + @"\" + IBIDEXCHBRICKBKSET + @"\";
                }
                else
                {
                    sUpdateString = ev.sBackupSetName + "\b\b" + ev.sServerName + "\b\b" + ev.sDomainName + "\b\b" + ev.sSelectAll + "\b\b" + ev.sDatawise + "\b\b" +
                                    ev.sMessageWise + "\b\b" + ev.sSearchingOption + "\b\b" + ev.sFromDate + "\b\b" + ev.sToDate + "\b\b" +
                             ev.sSubject + "\b\b" + ev.sAttachment + "\b\b" + ev.sUsersname + "\b\b" + ev.sFoldersname + "\b\b" + ev.lexchversion;
                }

                // The empty third format argument makes the folder end in a backslash, e.g.
                // "<local>\IBCOMMON\".
                objUtil.WriteFile(string.Format("{0}\\{1}\\{2}", LocalAppPath, IBCOMMON, string.Empty), EXCHBRICKBKSET, sUpdateString, System.Text.Encoding.Default);
                objUtil.WriteUserProfile(string.Format("{0}\\{1}\\{2}", LocalAppPath, IBCOMMON, string.Empty), EXCHBRICKINI, ELMERAIDRIVE, "EXCHBRICK_ONLINE", sPath);

                // Removes the existing backup-set folder under the destination before it is
                // checked and recreated below.
                Util.DeleteBackupsetfolder(sPath.TrimEnd(new[] { '\\' }) + "\\" + IBIDEXCHBRICKBKSET + "\\");

                string sPaths = string.Empty;
                // When this returns true sPath is replaced; the record and ini written above keep
                // the path as it was passed in, while the folder, traces and status below use the
                // new one.
                if (Util.VerifyAndReassignFolderPath(sPath, IBIDEXCHBRICKBKSET, out sPaths) == true)
                {
                    sPath = sPaths;
                }

                string sBacksetData = String.Format(@"{0}{1}\{2}", LocalAppPath, IBCOMMON + @"\", "BacksetData.txt");

                string brickBksetPath = sPath.TrimEnd(new[] { '\\' }) + "\\" + IBIDEXCHBRICKBKSET + "\\";
                if (Directory.Exists(brickBksetPath) == false)
                {
                    Directory.CreateDirectory(brickBksetPath);
                }

                objUtil.Write_Trace("Started Exchange Server brick level backup to '" + sPath.TrimEnd(new[] { '\\' }) + "\\" + IBIDEXCHBRICKBKSET + @"\");
                Util.VaultPluginTrace("Started Exchange Server brick level backup to '" + sPath.TrimEnd(new[] { '\\' }) + "\\" + IBIDEXCHBRICKBKSET + @"\");
                Util.WriteSessionTrace("Started Exchange Server brick level backup to '" + sPath.TrimEnd(new[] { '\\' }) + "\\" + IBIDEXCHBRICKBKSET + @"\");

                // BacksetData.txt holds "IDExchBrick", a single '\b', then the set folder. It
                // exists only around the registration call and is deleted right after it.
                string sUpdateValue = string.Format("{0}{1}{2}", "IDExchBrick", '\b', brickBksetPath);
                Util.WriteExchangeStatus(sBacksetData, sUpdateValue);

                Util.ExecuteShellforSQLExchange(string.Format("\"{0}\\{1}\"", sPATH, "brivedor_reg.exe"), " RegisterRedemption", "Exchange Brick Level");
                Util.Delete(false, sBacksetData);

                string sStatusFile = string.Format("{0}\\{1}\\{2}", LocalAppPath, IBCOMMON, "IDExchBrickStatus.txt");

                Util.Delete(false, sStatusFile);
                // The status file reads "1" while the helper runs and is set to "0" only after it
                // returns; an exception in between leaves "1".
                Util.WriteExchangeStatus(sStatusFile, "1");

                // Formatting "1{0}2" with an empty string gives "12", which is used only when the
                // generic id_exchbrick.exe runs.
                string sCommand = string.Format("1{0}2", "");
                string sBackupId = "";
                Util.CreateTimeStampFile(ref sBackupId);

                string sBrickBkSetFile = EXCHBRICKBKSET;
                // Branches on the ini string rather than ExchVersion, so only the exact text
                // "2010" or "2013" selects these helpers.
                if (sExchVersion == "2010")
                {
                    sCommand = "InitiateBkRs";
                    // Each 2010/2013 helper runs twice: first "InitiateBkRs", then "ClusterBackup"
                    // with the quoted full path of the record file written above.
                    Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sPATH, "id_exchbkp2010.exe"), sCommand, "Exchange Brick Level");

                    string outpath = LocalAppPath + "\\IBCOMMON\\" + sBrickBkSetFile;
                    sCommand = "ClusterBackup " + "\"" + outpath + "\"";

                    Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sPATH, "id_exchbkp2010.exe"), sCommand, "Exchange Brick Level");
                }
                else if (sExchVersion == "2013")
                {
                    sCommand = "InitiateBkRs";
                    Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sPATH, "id_exchbkp2013.exe"), sCommand, "Exchange Brick Level");

                    string outpath = LocalAppPath + "\\IBCOMMON\\" + sBrickBkSetFile;
                    sCommand = "ClusterBackup " + "\"" + outpath + "\"";

                    Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sPATH, "id_exchbkp2013.exe"), sCommand, "Exchange Brick Level");
                }
                else
                {
                    Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sPATH, "id_exchbrick.exe"), sCommand, "Exchange Brick Level");
                }

                // VaultStatus.txt inside the backup-set folder is marked completed once the helper
                // returns.
                Util.VaultStatus("completed", sPath.TrimEnd(new[] { '\\' }) + "\\" + IBIDEXCHBRICKBKSET + @"\VaultStatus.txt");

                Util.WriteExchangeStatus(sStatusFile, "0");

                objUtil.Write_Trace("Completed Exchange Server brick level backup to " + brickBksetPath);
                Util.VaultPluginTrace("Completed Exchange Server brick level backup to " + brickBksetPath);
                // The log scan has its own try, so a read failure here still lets the final
                // "Completed" session trace be written.
                try
                {
                    string sServiceLogFile = "IBWServiceLog.txt";
                    string sLogLine = string.Empty;
                    string sBrickRightsLink = "https://www.vendor.example/online-backup-exchange-server/exchange_brickrights";

                    if (File.Exists(LocalAppPath + "\\" + IBCOMMON + "\\" + sServiceLogFile))
                    {
                        string[] lines1 = File.ReadAllLines(LocalAppPath + "\\" + IBCOMMON + "\\" + sServiceLogFile);

                        if (lines1.Length > 0)
                        {
                            foreach (string line in lines1)
                            {
                                // Every matching line is trimmed to start at the failure text, has
                                // one link text replaced by sBrickRightsLink, and is copied to the
                                // session trace.
                                if (line.Contains("Unable to perform Exchange Brick Level Mailbox backup operation for the mailbox"))
                                {
                                    sLogLine = line.Substring(line.IndexOf("Unable to perform Exchange Brick Level Mailbox backup operation for the mailbox"));
                                    sLogLine = sLogLine.Replace("http://www.vendor.example/online-backup-exchange-server/ibwin_new_ex_brickrights.htm", sBrickRightsLink);
                                    Util.WriteSessionTrace(sLogLine);
                                }
                            }
                        }
                    }
                }
                catch (Exception logEx)
                {
                    Util.VaultPluginTrace("Error in ExchBrickClass.BackupExchBrick: " + logEx.ToString());
                }

                Util.WriteSessionTrace("Completed Exchange Server brick level backup to " + brickBksetPath);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchBrickClass.BackupExchBrick: " + ex.ToString());
            }
        }

        /// <summary>
        /// Restore the Exchange data using Brick Level Restore
        /// </summary>
        /// <param name="sPstFile">exchange brick level restore path</param>
        /// <param name="SelNodeFullPath">Selected user path which be restored</param>
        public void RestoreExchBrick(string sPstFile, string SelNodeFullPath, string SelectedNodeText)
        {
            // Restores one mailbox from a PST file. It reads the version and server from the ini
            // and writes the restore record with a fixed folder list. It stores the PST path and
            // session log locations in IDExchBrick.ini, and resets the restore status and session
            // marker files. It then runs the version's helper and marks VaultRstStatus.txt
            // "completed", or "completed error" from the catch.
            try
            {
                string sExchServerName = string.Empty;
                string sExchVersion = string.Empty;
                string sAppPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location).TrimEnd(new[] { '\\' });

                string sPATH = sAppPath + @"\";

                LocalAppPath = Util.GetLocalPath();
                Util objUtil = new Util(LocalAppPath, sAppPath);

                objUtil.ReadUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", ref sExchVersion);
                objUtil.ReadUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchServerName", ref sExchServerName);
                long.TryParse(sExchVersion, out ExchVersion);

                DirectoryEntry rootDse;
                rootDse = new DirectoryEntry("LDAP://RootDSE");
                string defaultNamingContext = (string)rootDse.Properties["defaultNamingContext"][0];
                string sDomainName = string.Empty;
                string[] sValue = null;
                if (string.IsNullOrEmpty(defaultNamingContext) == false)
                {
                    sValue = defaultNamingContext.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    sDomainName = string.Join(".", sValue.Select(str => str.Substring(3)).ToArray());
                }

                Brick_Value ev;
                ev = new Brick_Value();

                DateTimePicker fromdt = new DateTimePicker();
                DateTimePicker todt = new DateTimePicker();
                ev.sBackupSetName = "IDExchBrick_Now";
                ev.sServerName = System.Environment.MachineName;
                ev.sDomainName = sDomainName;
                ev.sFromDate = fromdt.Value.ToString("MM/dd/yyyy HH:mm:ss");
                ev.sToDate = todt.Value.ToString("MM/dd/yyyy HH:mm:ss");
                ev.sSubject = string.Empty;
                ev.sAttachment = string.Empty;
                ev.sSearchingOption = "0";

                ev.sMessageWise = "0";
                ev.sDatawise = "0";
                ev.sSelectAll = "1";
                // Restore always selects this fixed folder list rather than a caller-supplied one.
                ev.sFoldersname = "Inbox;Outbox;Deleted Items;Sent Items;Calender;Drafts;Contacts;Journals;Tasks;Notes;Folders;";

                // Keeps everything after the first backslash, e.g. "Server\Store\alice" gives
                // "US_Store\alice;".
                ev.sUsersname = "US_" + SelNodeFullPath.Substring(SelNodeFullPath.IndexOf('\\') + 1) + ";";

                strRestoreMailBox = SelectedNodeText;

                // As in backup, a 2013 server is recorded as 2010.
                if (ExchVersion == 2013)
                {
                    ev.lexchversion = 2010;
                }
                else
                {
                    ev.lexchversion = (int)ExchVersion;
                }
                string sUpdateString = "";
                if (ExchVersion == 2010 || ExchVersion == 2013)
                {
                    sUpdateString = ev.sBackupSetName + "\b\b" + ev.sServerName + "\b\b" + ev.sDomainName + "\b\b" + ev.sSelectAll + "\b\b" + ev.sDatawise
                                    + "\b\b" + ev.sMessageWise + "\b\b" + ev.sSearchingOption + "\b\b" + ev.sFromDate + "\b\b" + ev.sToDate + "\b\b" + ev.sSubject
                                    + "\b\b" + ev.sAttachment + "\b\b" + ev.sUsersname + "\b\b" + ev.sFoldersname + "\b\b" + ev.lexchversion + "\b\b" + sPstFile + @"\"
                                    + IBIDEXCHBRICKBKSET + @"\";
                }
                else
                {
                    sUpdateString = ev.sBackupSetName + "\b\b" + ev.sServerName + "\b\b" + ev.sDomainName + "\b\b" + ev.sSelectAll + "\b\b" + ev.sDatawise
                             + "\b\b" + ev.sMessageWise + "\b\b" + ev.sSearchingOption + "\b\b" + ev.sFromDate + "\b\b" + ev.sToDate + "\b\b" + ev.sSubject
                             + "\b\b" + ev.sAttachment + "\b\b" + ev.sUsersname + "\b\b" + ev.sFoldersname + "\b\b" + ev.lexchversion;

                }

                string sFooter = string.Empty;

                // Appends three fields, each preceded by "\b\b", so the record ends with
                // "\b\b1\b\b0\b\b0".
                sFooter = string.Format("{0}{1}{2}", '\b', '\b', "1");
                sFooter = string.Format("{0}{1}{2}{3}", sFooter, '\b', '\b', "0");
                sFooter = string.Format("{0}{1}{2}{3}", sFooter, '\b', '\b', "0");

                sUpdateString = string.Format("{0}{1}", sUpdateString, sFooter);

                objUtil.WriteFile(string.Format("{0}\\{1}\\{2}", LocalAppPath, IBCOMMON, string.Empty), EXCHBRICKRSTSET, sUpdateString, System.Text.Encoding.Default);
                objUtil.WriteUserProfile(string.Format("{0}\\{1}\\{2}", LocalAppPath, IBCOMMON, string.Empty), EXCHBRICKINI, ELMERAIDRIVE, "EXCHRESTORE", sPstFile);

                // The file name after the last backslash, e.g. "D:\Pst\alice.pst" gives
                // "alice.pst".
                int pos = sPstFile.LastIndexOf('\\');
                string sFilename = sPstFile.Substring(pos + 1);

                // Takes the text after the last '/', then after the last '\', e.g.
                // "Server/Store\alice" gives "alice", which is compared with "alice.pst".
                string source = SelNodeFullPath;
                source = source.Substring(source.LastIndexOf('/') + 1);
                int splitlimit = source.LastIndexOf('\\');
                string mailboxname = source.Substring(splitlimit + 1);

                if (!sFilename.Equals(mailboxname + ".pst"))
                {
                    // A name mismatch is only traced; the restore goes on.
                    Util.VaultPluginTrace("PST file and the Mailbox name is not same. Continue restore....");
                }

                DateTime dt = System.DateTime.Now;
                // The timestamp is appended to "IDExchBrick" to name this restore's session log.
                string sStartTime = string.Format("{0:MM-dd-yyyy  HH-mm-ss}", dt);

                objUtil.Write_Trace("Started Exchange Server brick level Restore");

                objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", EXCHBRICKINI, ELMERAIDRIVE, "EXCHRESTORE", sPstFile);
                objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", EXCHBRICKINI, ELMERAIDRIVE, "SessionLog", LocalAppPath + "\\IBCOMMON\\Session\\" + "IDExchBrick" + sStartTime);
                objUtil.WriteUserProfile(LocalAppPath + @"\" + IBCOMMON + @"\", EXCHBRICKINI, ELMERAIDRIVE, "MainSessionLog", LocalAppPath + @"\IBCOMMON\Session\");

                string sRestoreCmdArgs = string.Empty;

                // Only versions other than 2010 and 2013 run the registration helper before
                // restoring.
                if (sExchVersion != "2013" && sExchVersion != "2010")
                {
                    Util.ExecuteShellforSQLExchange('"' + sPATH + IBREGEXE + '"', " RegisterRedemption", string.Empty);
                }
                // Both resets are resolved against the application folder, not the local data
                // path.
                Util.Delete(false, sPATH + IBCOMMON + @"\" + BRICKRSTSTATUS);

                Util.Delete(false, sAppPath + @"\" + IBCOMMON + @"\" + @"Session\restore\" + BRICKRESTORE);

                try
                {
                    // Creates an empty marker file and closes it at once; a failure is traced and
                    // the restore continues.
                    File.CreateText(sAppPath + @"\" + IBCOMMON + @"\" + @"Session\" + BRICKRESTORE).Dispose();
                }
                catch (Exception ex) { Util.VaultPluginTrace("Error in ExchBrickClass.RestoreExchBrick: " + ex.ToString()); }

                // Set to "1" before the helpers run; unlike backup, this method never sets it
                // back.
                Util.WriteExchangeStatus(sPATH + IBCOMMON + @"\" + BRICKRSTSTATUS, "1");

                // 2010/2013 always take the ClusterRestore route, whatever the loader found.
                if (sExchVersion == "2013" || sExchVersion == "2010")
                {
                    g_bClusterExch = true;
                }

                if (g_bClusterExch)
                {
                    // Quotes both values, so mailbox names and paths with spaces reach the helper
                    // as single arguments.
                    sRestoreCmdArgs = "ClusterRestore \"" + strRestoreMailBox + "\" \"" + sPstFile + "\"";

                    if (sExchVersion == "2013")
                    {
                        Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sAppPath + @"\", "id_exchbkp2013.exe"), "InitiateBkRs", string.Empty);
                        // A 10 ms pause separates the "InitiateBkRs" run from the restore run of
                        // the same helper.
                        Thread.Sleep(10);
                        Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sAppPath + @"\", "id_exchbkp2013.exe"), sRestoreCmdArgs, string.Empty);
                    }
                    else if (sExchVersion == "2010")
                    {
                        Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sAppPath + @"\", "id_exchbkp2010.exe"), "InitiateBkRs", string.Empty);
                        Thread.Sleep(10);
                        Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sAppPath + @"\", "id_exchbkp2010.exe"), sRestoreCmdArgs, string.Empty);
                    }
                    else
                    {
                        Util.ExecuteShellforSQLExchange(string.Format("\"{0}{1}\"", sAppPath + @"\", "id_exchbrick.exe"), sRestoreCmdArgs, string.Empty);
                    }
                }
                else
                {
                    // Non-cluster restore runs the generic helper with no arguments; it relies on
                    // the record and ini values written above.
                    Util.ExecuteShellforSQLExchange(sAppPath + @"\" + "id_exchbrick.exe", "", string.Empty);
                }

                // Restore completion is reported in VaultRstStatus.txt; the catch below writes
                // "completed error" to the same file.
                Util.VaultStatus("completed", Util.GetLocalPath() + @"IBCOMMON\" + "VaultRstStatus.txt");
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchBrickClass.RestoreExchBrick: " + ex.ToString());
                Util.VaultStatus("completed error", Util.GetLocalPath() + @"IBCOMMON\" + "VaultRstStatus.txt");
            }
        }
    }
}
