/*
 * Runs Exchange Server backups and restores for the plugin, choosing each path by the Exchange
 * version. BackupExchange saves the destination as APIEXCHANGE in brivedor.ini and writes the
 * selected set to TmpExchangeBackupSet.txt under the local IBCOMMON folder. It then starts a
 * BackgroundWorker whose DoWork calls DoExchangeBackup, which reads both values back. LoadExchange
 * detects the version and stores it as ExchVersion, which DoExchangeBackup reads to pick an
 * external tool (2000/2003/2007) or an in-process Exch_db backup (2010/2013). Both backup paths
 * poll sch_term.txt for a cancel code of "3" and report through VaultStatus.txt. DoExchangeRestore
 * takes server, version and data from ExchBackupINI.ini in the backup folder and reports in
 * VaultRstStatus.txt.
 */
using AdvanceBackup;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using ExchDBBkp;

namespace CalmeFen.ExchServer
{
    /// <summary>
    /// Drives Exchange backup and restore for the plugin. Shared state lives in files under the
    /// local IBCOMMON folder and in the brivedor.ini profile.
    /// </summary>
    public class ExchClass
    {
        /// <summary>
        /// Name of the backup set file in IBCOMMON, holding the stores or databases to back up.
        /// BackupExchange and SaveBackupSet write it, and SetStoredValues and DoExchangeBackup read
        /// it.
        /// </summary>
        public const string EXCH_BKPSET_FILE = "TmpExchangeBackupSet.txt";
        /// <summary>
        /// Status file in IBCOMMON. DoExchangeBackup deletes it before a run, writes "1" when the
        /// run starts and "2" on cancel. ExecuteShellforSQLExchange writes "3" when it cancels a
        /// run whose type is "Exchange Brick Level".
        /// </summary>
        public const string EXCH_STATUS_FILE = "ExchBackupStatus.txt";
        public const string EXCH_BKSET_FILENAME = "TmpExchangeBackupSet.txt";
        /// <summary>
        /// Ini kept in the backup set folder. DoExchangeBackup reads and clears the VSS_CANCEL and
        /// VSS_NOSPLIT keys of section EXCHDB_BACKUP here. LoadExchange (restore view) and
        /// DoExchangeRestore read the server, version and data from it.
        /// </summary>
        public const string EXCH_BKPINI = "ExchBackupINI.ini";
        private const string IBCOMMON = "IBCOMMON";
        /// <summary>
        /// File in IBCOMMON listing succeeded database names separated by '#'. DoExchangeBackup
        /// deletes it before a 2010/2013 run and matches its names against the backup set
        /// afterwards.
        /// </summary>
        public const string EXCH_SUCC_ERR_FILE = "exchange_bkpstatus.txt";

        /// <summary>
        /// Runs DoExchangeBackup off the calling thread. Its events are wired in the constructor,
        /// and BackupExchange starts it.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgExchangeBackup;
        private ExchangeServer objExchangeServer;
        private ExchangeServer2010 objExchangeServer2010;
        /// <summary>
        /// Exchange version as a year (2000, 2003, 2007, 2010 or 2013), with 0 when detection finds
        /// none. LoadExchange and DoExchangeRestore set it, and SetStoredValues and SaveBackupSet
        /// use it to choose their entry separator.
        /// </summary>
        private long lExchangeVersion;
        /// <summary>
        /// Set true before a store fetch. The Get...Data methods clear it when the fetch returns an
        /// empty table, and LoadExchange then stops with an error message.
        /// </summary>
        private bool isMISrunning;
        private string IBWININI = "brivedor.ini";
        private string ELMERAIDRIVE = "BriveDor";
        private string EXCH_BKPSET = "IDExchangeServerBkset";
        /// <summary>
        /// Tool names per version, resolved against the assembly folder in DoExchangeBackup. For
        /// 2010 and 2013 the name is only traced, because those versions back up in process through
        /// StartExchangeBackup.
        /// </summary>
        public string EXCH_2010_EXE = "id_exchbkp2010.exe";
        public string EXCH_2013_EXE = "id_exchbkp2013.exe";
        public string EXCH_2003_EXE = "id_exchbkp.exe";
        public string EXCH_2007_EXE = "id_exchbkp64.exe";
        /// <summary>
        /// Subfolder under the destination that holds the backup output, VaultStatus.txt and
        /// ExchBackupINI.ini.
        /// </summary>
        private string ELMERAIDRIVEEXCHBACKUPSET = "BriveDorExchBackupset";
        private string ibLocalpath = string.Empty;
        private string strExchBackupExeName = string.Empty;
        /// <summary>
        /// Lets RunWorkerCompleted write its completion trace. BackupExchange sets it true before
        /// each start.
        /// </summary>
        private bool bShowCompletedMsgBox = true;
        /// <summary>
        /// Static, so it is shared by every instance. Holds the output folder of the current run
        /// and is reset by each DoExchangeBackup call.
        /// </summary>
        private static string backUpPath = string.Empty;
        /// <summary>
        /// Cancel signal file in the local path. Content of "3" stops a running backup.
        /// </summary>
        private static string termFile = "sch_term.txt";

        /// <summary>
        /// Wires the worker events once, so each later RunWorkerAsync runs DoExchangeBackup and
        /// then the completion trace on the same instance.
        /// </summary>
        public ExchClass()
        {
            bgExchangeBackup = new System.ComponentModel.BackgroundWorker();
            bgExchangeBackup.DoWork += new System.ComponentModel.DoWorkEventHandler(bgExchangeBackup_DoWork);
            bgExchangeBackup.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgExchangeBackup_RunWorkerCompleted);
        }

        //function addded to backup Exchange data using Plugin.
        public void BackupExchange(string backupSetContent, string path)
        {
            // path is the destination folder and backupSetContent is the selection to back up.
            // Neither value is passed to the worker directly; both go through the profile and the
            // set file.
            try
            {
                AdvanceBackup.Exchange.ExchangeUtil.WriteDestinationAndVersion(path);
                string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);
                // The destination is stored as APIEXCHANGE, because DoExchangeBackup on the worker
                // thread reads it from the profile rather than from a parameter.
                ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, ELMERAIDRIVE, "APIEXCHANGE", path);
                // The set is written as ASCII to the fixed file that the backup tools and
                // DoExchangeBackup read. If the write fails, no backup starts and the vault status
                // says "completed error".
                if (!ObjFileOp.WriteFile(Util.GetLocalPath() + "\\" + IBCOMMON + "\\", EXCH_BKPSET_FILE, backupSetContent, Encoding.ASCII))
                {
                    Util.VaultPluginTrace("Error while writing backupset");
                    Util.VaultPluginTrace("Error while writing backupset");
                    VaultStatusError(path.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\");
                    return;
                }

                bShowCompletedMsgBox = true;
                // If the worker is still busy from an earlier call, RunWorkerAsync throws
                // InvalidOperationException. That lands in the catch below, which marks this set
                // as failed.
                bgExchangeBackup.RunWorkerAsync();

            }
            catch (Exception exp)
            {
                Util.VaultPluginTrace("Error in ExchClass.BackupExchange: " + exp.ToString());
                VaultStatusError(path.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\");
            }
        }

        /// <summary>
        /// Writes "completed error" to VaultStatus.txt in the backup set folder (ending in '\'),
        /// where AdvBackup waits for the end of the backup, when the backup fails before its
        /// "completed". The folder is created first, as the run may have deleted it.
        /// </summary>
        private static void VaultStatusError(string sBackupsetFolder)
        {
            // Any error from creating the folder is ignored, so the status write below is still
            // attempted.
            try
            {
                Directory.CreateDirectory(sBackupsetFolder);
            }
            catch
            {
            }
            Util.VaultStatus("completed error", sBackupsetFolder + "VaultStatus.txt");
        }

        private void bgExchangeBackup_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // True for every run that BackupExchange starts. The trace is written whatever
                // DoExchangeBackup returned, because DoWork does not pass on its result.
                if (bShowCompletedMsgBox)
                {
                    Util.VaultPluginTrace("Exchange Server data backup completed.");
                }
            }
            catch (Exception exp)
            {
                Util.VaultPluginTrace("Error in ExchClass.bgExchangeBackup_RunWorkerCompleted" + exp.ToString());
            }
        }

        private void bgExchangeBackup_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Destination and version come from brivedor.ini, not from these arguments. The
                // bool result is discarded here.
                DoExchangeBackup(string.Empty, "Exchange");
            }
            catch (Exception exp)
            {
                Util.VaultPluginTrace("Error in ExchClass.bgExchangeBackup_DoWork" + exp.ToString());
            }
        }

        /// <summary>
        /// Fills a table of stores for 2000/2003 through ExchangeServer.FillExchangeview and saves
        /// the server name it reports as ExchServerName. Returns the table, which may be empty, or
        /// null on any error.
        /// </summary>
        private System.Collections.Hashtable GetExchangeData()
        {
            Hashtable hasht = new Hashtable();
            try
            {
                string strServerName = string.Empty;
                string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);
                Application.DoEvents();

                if (this.objExchangeServer == null)
                {
                    this.objExchangeServer = new ExchangeServer();
                }

                this.objExchangeServer.FillExchangeview(ref strServerName, ref hasht);

                // A non-empty table means stores were read, so the server name is saved. An empty
                // table clears isMISrunning, which LoadExchange reports as the Information Store
                // service not running.
                if (hasht.Count > 0)
                {
                    try
                    {
                        ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchServerName", strServerName);
                    }
                    catch (Exception exc)
                    {
                        Util.VaultPluginTrace("Error in ExchClass.GetExchangeData: " + exc.ToString());
                        // If the profile write fails, the table is discarded and null becomes
                        // LoadExchange's result data.
                        return null;
                    }
                }
                else
                {
                    this.isMISrunning = false;
                }
                return hasht;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchClass.GetExchangeData" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Does the same as GetExchangeData for Exchange 2007, through FillExchangeTreefor2007.
        /// Returns the table, possibly empty, or null on error.
        /// </summary>
        private Hashtable GetExchange2007Data()
        {
            try
            {
                string strServerName = string.Empty;
                Hashtable htbl = new System.Collections.Hashtable();
                Application.DoEvents();

                // A new ExchangeServer2007 is made on every call; no instance is cached for 2007.
                ExchangeServer2007 objExchangeServer2007 = new ExchangeServer2007();
                objExchangeServer2007.FillExchangeTreefor2007(ref strServerName, ref htbl);


                string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);


                if (htbl.Count > 0)
                {
                    try
                    {
                        ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchServerName", strServerName);
                    }
                    catch (Exception exc)
                    {
                        Util.VaultPluginTrace("Error in ExchClass.GetExchange2007Data: " + exc.ToString());
                        return null;
                    }
                }
                else
                {
                    this.isMISrunning = false;
                }
                return htbl;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchClass.GetExchange2007Data: " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Does the same for 2010/2013 through Fillexchangetreeview. Returns the table, possibly
        /// empty, or null on error.
        /// </summary>
        private Hashtable GetExchange2010Data()
        {
            try
            {
                string strServerName = "";
                Hashtable htbl = new Hashtable();
                string strError = "";
                Application.DoEvents();

                string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);
                // Reuses the instance LoadExchange created with ExchVersion set to the detected
                // version. A new one is made only when none exists.
                if (this.objExchangeServer2010 == null)
                {
                    this.objExchangeServer2010 = new ExchangeServer2010();
                }
                objExchangeServer2010.Fillexchangetreeview(ref strServerName, ref htbl, ref strError);


                if (htbl.Count > 0)
                {
                    try
                    {
                        ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchServerName", strServerName);
                    }
                    catch (Exception exc)
                    {
                        Util.VaultPluginTrace("Error in ExchClass.GetExchange2010Data: " + exc.ToString());
                        return null;

                    }

                }
                else
                {
                    this.isMISrunning = false;
                }
                return htbl;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchClass.GetExchange2010Data: " + ex.ToString());
                return null;
            }

        }


        /// <summary>
        /// Reads the saved backup set file and splits it into entries using the separator for
        /// lExchangeVersion. For 2000/2003/2007, each entry ends with a backslash and CRLF, so
        /// "A\&lt;CR&gt;&lt;LF&gt;B\&lt;CR&gt;&lt;LF&gt;" gives "A" and "B". For 2010/2013, entries
        /// are separated by character code 8. Any other version does no split.
        /// </summary>
        private void SetStoredValues()
        {
            try
            {
                string storedValues = string.Empty;
                string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);
                // If the read leaves storedValues empty, RemoveEmptyEntries makes the split return
                // an empty array.
                ObjFileOp.Read_File_ASCII(Util.GetLocalPath() + "\\" + IBCOMMON + "\\", EXCH_BKPSET_FILE, ref storedValues);
                if (lExchangeVersion == 2003 || lExchangeVersion == 2007 || lExchangeVersion == 2000)
                {
                    string[] splitVal = storedValues.Split(new string[] { "\\\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                }
                else if (lExchangeVersion == 2010 || lExchangeVersion == 2013)
                {
                    string[] splitVal = storedValues.Split(new string[] { "" + (char)8 + "" }, StringSplitOptions.RemoveEmptyEntries);

                }
            }
            catch (Exception exp)
            {
                Util.VaultPluginTrace("Error in ExchClass.SetStoredValues: " + exp.ToString());
            }
        }

        /// <summary>
        /// Writes the backup set XML and then the set file, returning false when the list is empty
        /// or either write fails. For 2000/2003/2007, a CRLF-separated list is rewritten so that
        /// every entry ends with a backslash and CRLF. For example, "A&lt;CR&gt;&lt;LF&gt;B"
        /// becomes "A\&lt;CR&gt;&lt;LF&gt;B\&lt;CR&gt;&lt;LF&gt;", which is the form
        /// SetStoredValues splits.
        /// </summary>
        private bool SaveBackupSet()
        {
            try
            {
                string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);
                string strValues = string.Empty;
                if (lExchangeVersion == 2000 || lExchangeVersion == 2003 || lExchangeVersion == 2007)
                {
                    string[] temp1 = strValues.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    strValues = string.Join("\\\r\n", temp1) + "\\\r\n";
                }

                // An empty list means nothing was selected. No XML or set file is written in that
                // case.
                if (string.IsNullOrEmpty(strValues))
                {
                    Util.VaultPluginTrace("Select the Public Folder Store / Mailbox Stores(s) for backup.");
                    return false;
                }

                // The XML is written first. If it fails, the set file keeps its previous content.
                if (ObjFileOp.WriteBackupSetXML(EXCH_BKPSET, string.Empty, Util.BackupSetType.Exchange))
                {
                    if (!ObjFileOp.WriteFile(Util.GetLocalPath() + "\\" + IBCOMMON + "\\", EXCH_BKPSET_FILE, strValues, Encoding.ASCII))
                    {
                        Util.VaultPluginTrace("Error while writing backupset");
                        return false;
                    }

                }
                else
                {
                    Util.VaultPluginTrace("Error while writing backupset");
                    return false;
                }

            }
            catch (Exception exp)
            {
                Util.VaultPluginTrace("Error in ExchClass.SaveBackupSet: " + exp.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// With bBackup true, detects the installed version and, when bLoadDisplay is set, fetches
        /// the stores from the server. With bBackup false, reads the server name and data saved in
        /// sPath's ExchBackupINI.ini to show a restore view. Returns the table, or null after
        /// tracing (and for most cases showing) an error.
        /// </summary>
        public Hashtable LoadExchange(bool bBackup, string sPath, bool bLoadDisplay)
        {
            try
            {

                string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);
                string storedValues = string.Empty;

                // Both keys are cleared first so that a failed detection leaves no version or
                // server name from an earlier run.
                ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchVersion", string.Empty);
                ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchServerName", string.Empty);
                Hashtable m_Exchdata = null;

                if (this.objExchangeServer == null)
                {
                    this.objExchangeServer = new ExchangeServer();
                }

                // GetExchangeVersionInfo fills ExchangeVersion. Saving it as ExchVersion is what
                // lets DoExchangeBackup later choose the tool and argument format.
                this.objExchangeServer.GetExchangeVersionInfo();
                lExchangeVersion = this.objExchangeServer.ExchangeVersion;
                ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchVersion", Convert.ToString(lExchangeVersion));

                // 0 means no Exchange was found. The 0 has already been written to ExchVersion, so
                // a later DoExchangeBackup matches no version case.
                if (this.lExchangeVersion == 0)
                {
                    MessageBox.Show("Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.", Util.MsgBoxCaption);
                    Util.VaultPluginTrace("Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.");
                    return null;
                }
                // A fresh 2010 object is made on each load so that its ExchVersion matches the
                // value just detected. GetExchange2010Data and DoExchangeRestore reuse this
                // object.
                if (this.lExchangeVersion == 2010 || lExchangeVersion == 2013)
                {
                    this.objExchangeServer2010 = new ExchangeServer2010();
                    this.objExchangeServer2010.ExchVersion = lExchangeVersion;
                }
                if (bBackup)
                {
                    m_Exchdata = new Hashtable();

                    if (this.objExchangeServer == null)
                    {
                        this.objExchangeServer = new ExchangeServer();
                    }
                    this.ibLocalpath = this.objExchangeServer.IBLocalpath;

                    ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);

                    if (lExchangeVersion == 2003)
                    {
                        // For 2003, a zero IsExchange result returns null with a trace only,
                        // without a message box.
                        if (this.objExchangeServer.IsExchange() == 0)
                        {
                            Util.VaultPluginTrace("Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.");
                            return null;
                        }
                        // Set before the fetch so that only an empty result clears it. With
                        // bLoadDisplay false no fetch runs, the check below passes, and an empty
                        // table is returned.
                        isMISrunning = true;
                        if (bLoadDisplay)
                        {
                            // The fetch runs on its own thread while this thread pumps window
                            // messages every 100 ms, keeping the UI responsive. The delegate
                            // assigns m_Exchdata, which is null if the fetch failed.
                            Thread _th = new Thread(delegate() { m_Exchdata = GetExchangeData(); });
                            _th.Start();
                            while (_th.IsAlive)
                            {
                                Application.DoEvents();
                                Thread.Sleep(100);
                            }
                        }

                        if (!isMISrunning)
                        {
                            MessageBox.Show("Exchange Information Store service is not running. Restart the required service.", Util.MsgBoxCaption);
                            Util.VaultPluginTrace("Exchange Information Store service is not running. Restart the required service.");
                            return null;
                        }
                    }


                    else if (lExchangeVersion == 2007)
                    {
                        // A separate ExchangeServer2007 instance is used just for the install
                        // check, apart from the one GetExchange2007Data creates.
                        AdvanceBackup.ExchangeServer2007 ex2007 = new AdvanceBackup.ExchangeServer2007();
                        if (ex2007.IsExchange() == 0)
                        {
                            MessageBox.Show("Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.", Util.MsgBoxCaption);
                            Util.VaultPluginTrace("Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.");
                            return null;
                        }
                        isMISrunning = true;
                        if (bLoadDisplay)
                        {
                            Thread _th = new Thread(delegate() { m_Exchdata = GetExchange2007Data(); });
                            _th.Start();
                            while (_th.IsAlive)
                            {
                                Application.DoEvents();
                                Thread.Sleep(100);
                            }
                        }

                        if (!isMISrunning)
                        {
                            MessageBox.Show("Exchange Information Store service is not running. Restart the required service.", Util.MsgBoxCaption);
                            Util.VaultPluginTrace("Exchange Information Store service is not running. Restart the required service.");
                            return null;
                        }
                    }
                    else if (lExchangeVersion == 2010 || lExchangeVersion == 2013)
                    {
                        // 2010/2013 skip the IsExchange check. An empty fetch shows the
                        // not-installed message here instead of the service message.
                        isMISrunning = true;

                        if (bLoadDisplay)
                        {
                            Thread _th = new Thread(delegate() { m_Exchdata = GetExchange2010Data(); });
                            _th.Start();
                            while (_th.IsAlive)
                            {
                                Application.DoEvents();
                                Thread.Sleep(100);
                            }
                        }
                        if (!isMISrunning)
                        {
                            MessageBox.Show("Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.", Util.MsgBoxCaption);
                            Util.VaultPluginTrace("Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.");
                            return null;
                        }

                    }
                    // Runs after detection because the separator it splits on depends on
                    // lExchangeVersion.
                    this.SetStoredValues();
                }
                else
                {
                    // For a restore view, the data comes from ExchBackupINI.ini in the backup
                    // folder and its server name overwrites ExchServerName. strversion is read but
                    // not copied to lExchangeVersion, which keeps the detected value.
                    string strServer = string.Empty, strversion = string.Empty;
                    string sExchBkpIni = sPath.TrimEnd('\\') + '\\' + EXCH_BKPINI;
                    m_Exchdata = new Hashtable();
                    ExchangeServer eServer = new ExchangeServer();
                    eServer.ReadExchnageBackupIni(sExchBkpIni, ref strServer, ref strversion, ref m_Exchdata);
                    ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchServerName", strServer);
                }

                return m_Exchdata;

            }
            catch (Exception exp)
            {
                Util.VaultPluginTrace("Error in ExchClass.LoadExchange: " + exp.ToString());
                return null;
            }
        }


        /// <summary>
        /// Starts the tool hidden and polls sch_term.txt in the local path once a second until the
        /// process exits. A content of "3" kills the process, and for backupType "Exchange Brick
        /// Level" it first writes "3" to the status file. Errors are only traced, so the caller
        /// gets no sign of a failed start.
        /// </summary>
        public static void ExecuteShellforSQLExchange(string executablepath, string cmdlineargs, string backupType)
        {
            string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
            Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);
            try
            {
                // Quotes are trimmed from the path because DoExchangeBackup passes it wrapped in
                // double quotes.
                using (System.Diagnostics.Process cliProcess = System.Diagnostics.Process.Start(new ProcessStartInfo(executablepath.Trim('"'), cmdlineargs)
                {
                    UseShellExecute = false,
                    ErrorDialog = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = false,
                    Verb = "runas",
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                }))
                {
                    // Each pass sleeps one second before reading, so a cancel is noticed about a
                    // second after it is written.
                    do
                    {
                        Thread.Sleep(1000);
                        string terCode = string.Empty;
                        ObjFileOp.ReadUTF8file(Util.GetLocalPath(), termFile, ref terCode, -1);
                        if (terCode.Trim() == "3")
                        {
                            if (backupType == "Exchange Brick Level")
                            {
                                Util.WriteExchangeStatus(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + EXCH_STATUS_FILE, "3");
                            }
                            cliProcess.Kill();
                        }
                    } while (!cliProcess.HasExited);
                }

            }
            catch (Exception exc)
            {
                Util.VaultPluginTrace("Error in ExchClass.ExecuteShellforSQLExchange: " + exc.ToString());
            }


        }


        /// <summary>
        /// Calls Exch_db.ExchangeDatabaseBackup with the set file and target folder.
        /// DoExchangeBackup runs it on its own thread for 2010/2013, and every exception is caught
        /// and traced so that thread ends quietly.
        /// </summary>
        public static void StartExchangeBackup(string exchBackupFile, string tempLocation)
        {
            try
            {
                Exch_db objdb = new Exch_db();
                if (objdb == null)
                {
                    MessageBox.Show("objdb == null");
                    Util.VaultPluginTrace("Error in AdvanceBackupInterface.StartExchangeBackup: Cannot initialize object.");
                    return;
                }
                Util.VaultPluginTrace("Parameters\n exchBackupFile: " + exchBackupFile + "\ntempLocation: " + tempLocation);
                Util.VaultPluginTrace("Before calling exchange backup");
                objdb.ExchangeDatabaseBackup(exchBackupFile, tempLocation);
                Util.VaultPluginTrace("After calling exchange backup");
            }
            catch (Exception exc)
            {
                Util.VaultPluginTrace("Exception in function: StartExchangeBackup\n" + exc.ToString());
            }
        }

        /// <summary>
        /// Reads the destination (APIEXCHANGE) and version (ExchVersion) from brivedor.ini and
        /// prepares &lt;dest&gt;\BriveDorExchBackupset\. Runs the version's backup, then writes
        /// VaultStatus.txt and, for 2000/2003/2007, exmeta.dat. Returns true when the 2010/2013
        /// success file is non-empty, or when the 2000/2003/2007 output holds an .edb larger than
        /// 10240 bytes. Returns false otherwise and on any error.
        /// </summary>
        public bool DoExchangeBackup(string userName, string backupSetName)
        {
            string tempLocation = string.Empty;
            string strExchverion = string.Empty;
            int exch_version = 0;
            string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
            string strPath = sAppPath;
            Util ObjFileOp = new Util(Util.GetLocalPath(), sAppPath);

            bool clearBackupFolder = false;
            string exchConfigPath = string.Empty;
            bool IsBackupSucceed = false;
            try
            {
                // tempLocation is the destination BackupExchange stored. exchConfigPath, built
                // from it below, is where ExchBackupINI.ini and the error status live.
                ObjFileOp.ReadUserProfile(Util.GetLocalPath() + "\\" + IBCOMMON, "\\" + this.IBWININI, this.ELMERAIDRIVE, "APIEXCHANGE", ref tempLocation);
                Util.VaultPluginTrace("DoExchangeBackup - Deleting folder: " + tempLocation.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\");
                ObjFileOp.Write_Trace("DoExchangeBackup - Deleting folder: " + tempLocation.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\");
                exchConfigPath = tempLocation.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\";
                ObjFileOp.ReadUserProfile(Util.GetLocalPath() + IBCOMMON, "\\" + this.IBWININI, this.ELMERAIDRIVE, "ExchVersion", ref strExchverion);

                if (String.IsNullOrEmpty(EXCH_BKPSET_FILE))
                {
                    return false;
                }

                // Full path of the set file, which StartExchangeBackup receives for 2010/2013.
                string exchBackupFile = String.Format("{0}\\{1}\\{2}", Util.GetLocalPath(), IBCOMMON, EXCH_BKPSET_FILE);


                string _targetlogpath = string.Format("{0}\\{1}\\{2}", Util.GetLocalPath(), IBCOMMON, "logs");
                if (!Directory.Exists(_targetlogpath))
                {
                    Directory.CreateDirectory(_targetlogpath);
                }


                // The folder is cleared when VSS_CANCEL is "yes" (a cancelled 2010/2013 run sets
                // this), or when VSS_NOSPLIT is anything other than "yes". Only VSS_NOSPLIT "yes"
                // without a cancel keeps the contents. Example: VSS_CANCEL empty and VSS_NOSPLIT
                // "Yes " trims and lowers to "yes", so the folder is kept.
                string vssOption = string.Empty;
                ObjFileOp.ReadUserProfile(exchConfigPath, EXCH_BKPINI, "EXCHDB_BACKUP", "VSS_CANCEL", ref vssOption);
                if (vssOption.Trim().ToLower() == "yes")
                {
                    clearBackupFolder = true;
                }
                else
                {
                    vssOption = string.Empty;
                    ObjFileOp.ReadUserProfile(exchConfigPath, EXCH_BKPINI, "EXCHDB_BACKUP", "VSS_NOSPLIT", ref vssOption);
                    if (vssOption.Trim().ToLower() == "yes")
                    {
                        clearBackupFolder = false;
                    }
                    else
                    {
                        clearBackupFolder = true;
                    }
                }

                if (clearBackupFolder)
                {
                    // Root guard applied before anything is deleted, matching the check made after
                    // the switch.
                    if ((tempLocation.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\").Length <= 3)
                    {
                        Util.VaultPluginTrace("Caution: Exchange backup path is - " + tempLocation.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\" + " which is at the root of drive. Returning without starting backup.");
                        ObjFileOp.Write_Trace("Caution: Exchange backup path is - " + tempLocation.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\" + " which is at the root of drive. Returning without starting backup.");
                        return false;
                    }
                    Util.DeleteBackupsetfolder(tempLocation.TrimEnd('\\') + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\");
                    string newBackupPath;
                    // When VerifyAndReassignFolderPath returns true, its path replaces
                    // tempLocation and is saved as APIEXCHANGE. Otherwise the current destination
                    // is written back.
                    if (Util.VerifyAndReassignFolderPath(tempLocation, this.ELMERAIDRIVEEXCHBACKUPSET, out newBackupPath))
                    {
                        tempLocation = newBackupPath;
                        ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "APIEXCHANGE", newBackupPath);
                    }
                    else
                    {
                        ObjFileOp.WriteUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + this.IBWININI, this.ELMERAIDRIVE, "APIEXCHANGE", tempLocation);
                    }
                }
                try
                {
                    // Old status and cancel files are removed so a "3" left by an earlier cancel
                    // does not stop this run at once. Delete errors are ignored.
                    if (File.Exists(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + EXCH_STATUS_FILE))
                    {
                        File.Delete(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + EXCH_STATUS_FILE);
                    }
                    if (File.Exists(Util.GetLocalPath() + termFile))
                    {
                        File.Delete(Util.GetLocalPath() + termFile);
                    }
                }
                catch
                {
                }

                // TryParse leaves exch_version at 0 for an empty or non-numeric ExchVersion. That
                // matches no case, leaves backUpPath empty, and stops the run at the root guard.
                int.TryParse(strExchverion, out exch_version);
                string elmeraexchname = string.Empty;
                string cmdlinearg = string.Empty;
                backUpPath = string.Empty;

                switch (exch_version)
                {
                    case 2003:
                    case 2000:
                    case 2007:
                        // backUpPath is static, so it is shared by every ExchClass instance; it is
                        // emptied before the switch, so a version matching no case stops the run.
                        backUpPath = tempLocation + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\";

                        // 2007 uses EXCH_2007_EXE, while 2000 and 2003 share EXCH_2003_EXE.
                        string exchBackupFilename = exch_version == 2007 ? EXCH_2007_EXE : (exch_version == 2003 || exch_version == 2000) ? EXCH_2003_EXE : string.Empty;

                        this.strExchBackupExeName = exchBackupFilename;
                        // The tool path is wrapped in quotes here and unwrapped in
                        // ExecuteShellforSQLExchange. The argument is " 1" followed directly by
                        // the destination with no space, so D:\Bk gives " 1D:\Bk".
                        elmeraexchname = String.Format("\"{0}\\{1}\"", strPath, exchBackupFilename);
                        cmdlinearg = String.Format(" 1{0}", tempLocation.Trim());


                        break;

                    case 2010:
                    case 2013:
                        // For 2010/2013, tempLocation itself becomes the set folder because
                        // StartExchangeBackup receives it as the target. For example, D:\Bk
                        // becomes D:\Bk\BriveDorExchBackupset\.
                        tempLocation = tempLocation + "\\" + this.ELMERAIDRIVEEXCHBACKUPSET + "\\";
                        backUpPath = tempLocation;
                        exchBackupFilename = exch_version == 2013 ? EXCH_2013_EXE : exch_version == 2010 ? EXCH_2010_EXE : string.Empty;
                        this.strExchBackupExeName = exchBackupFilename;
                        elmeraexchname = String.Format("\"{0}\\{1}\"", strPath, exchBackupFilename);
                        // Backslashes in the argument are doubled. For these versions the string
                        // only reaches the traces, since the backup runs through
                        // StartExchangeBackup.
                        cmdlinearg = String.Format(" 1 \"{0}\" \"{1}\"", exchBackupFile, tempLocation);
                        cmdlinearg = cmdlinearg.Replace("\\", "\\\\");
                        break;
                }

                // A path of three characters or fewer is a drive root such as "C:\", or empty when
                // the version matched no case. The backup folder must never be created or written
                // there, so the run stops instead and is marked failed in the backup set folder.
                if (backUpPath.Length <= 3)
                {
                    Util.VaultPluginTrace("Exchange backup path is - " + backUpPath + " which is at the root of drive. Hence returning.");
                    VaultStatusError(exchConfigPath);
                    return false;
                }
                try
                {
                    // Errors creating the folder are ignored; the backup itself then reports any
                    // failure.
                    if (!Directory.Exists(backUpPath))
                    {
                        Directory.CreateDirectory(backUpPath);
                    }
                }
                catch
                {
                }


                ObjFileOp.Write_Trace("Started Exchange Server Backup to " + backUpPath.Trim());
                Util.VaultPluginTrace("Started Exchange Server Backup to " + backUpPath.Trim());
                // "1" marks the run as started. A 2010/2013 cancel below overwrites it with "2".
                Util.WriteExchangeStatus(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + EXCH_STATUS_FILE, "1");
                Util.VaultPluginTrace("elmeraexchname :" + elmeraexchname);
                Util.VaultPluginTrace("cmdlinearg :" + cmdlinearg);

                Util.VaultPluginTrace("Exchange Backup - elmeraexchname: " + elmeraexchname);
                Util.VaultPluginTrace("Exchange Backup - cmdlinearg: " + cmdlinearg);



                // VSS_CANCEL is cleared before the run. It is left at "yes" only when this run is
                // cancelled, so the next run clears its folder.
                if (exch_version == 2010 || exch_version == 2013)
                {
                    //write the VSS option
                    ObjFileOp.WriteUserProfile(exchConfigPath, "\\ExchBackupINI.ini", "EXCHDB_BACKUP", "VSS_CANCEL", string.Empty);
                    try
                    {
                        if (File.Exists(Util.GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\" + EXCH_SUCC_ERR_FILE))
                        {
                            File.Delete(Util.GetLocalPath().TrimEnd('\\') + "\\IBCOMMON\\" + EXCH_SUCC_ERR_FILE);
                        }
                    }
                    catch
                    {
                    }
                    // The backup runs on its own thread while this thread polls the cancel file
                    // every 5 seconds. The first check comes after 5 seconds.
                    Thread _thdo = new Thread(delegate() { StartExchangeBackup(exchBackupFile, tempLocation); });
                    _thdo.Start();
                    do
                    {
                        Thread.Sleep(5000);
                        string terCode = string.Empty;
                        ObjFileOp.ReadUTF8file(Util.GetLocalPath(), termFile, ref terCode, -1);
                        // On "3", the status becomes "2", VSS_CANCEL is set to "yes" and
                        // sch_term_exch.txt gets "3". After a 2-second pause the loop stops
                        // waiting, and the backup thread is neither joined nor stopped here.
                        if (terCode.Trim() == "3")
                        {
                            Util.WriteExchangeStatus(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + EXCH_STATUS_FILE, "2");
                            ObjFileOp.WriteUserProfile(exchConfigPath, "\\ExchBackupINI.ini", "EXCHDB_BACKUP", "VSS_CANCEL", "yes");
                            ObjFileOp.WriteFile(Util.GetLocalPath() + "\\", "sch_term_exch.txt", "3", Encoding.ASCII);
                            ObjFileOp.Write_Trace("Exchange backup operation cancelled by user.");
                            Thread.Sleep(2000);
                            break;
                        }
                    }
                    while (_thdo.IsAlive);

                    try
                    {
                        string backupSuccessFile = string.Empty;
                        // Any non-empty content sets the result true. Each set entry is then
                        // traced as Success or Error by trimmed, case-insensitive match. Example:
                        // success file "DB1#DB2" and set "DB1", "DB3" (separated by code 8) trace
                        // DB1 Success and DB3 Error.
                        if ((ObjFileOp.Read_File_ASCII(Util.GetLocalPath() + "IBCOMMON\\", EXCH_SUCC_ERR_FILE, ref backupSuccessFile)) && (!String.IsNullOrEmpty(backupSuccessFile)))
                        {
                            IsBackupSucceed = true;
                            string[] backupSuccessDatabases = backupSuccessFile.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);

                            string bkpDatabases = string.Empty;
                            if ((ObjFileOp.Read_File_ASCII(Util.GetLocalPath() + "IBCOMMON\\", "TmpExchangeBackupSet.txt", ref bkpDatabases)) && (!String.IsNullOrEmpty(bkpDatabases)))
                            {
                                string[] backupDatabases = bkpDatabases.Split(new char[] { Convert.ToChar(8) }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string _databaseName in backupDatabases)
                                {
                                    bool databaseSucceeded = false;
                                    foreach (string _dbstatusname in backupSuccessDatabases)
                                    {
                                        if (_dbstatusname.ToLower().Trim() == _databaseName.ToLower().Trim())
                                        {
                                            databaseSucceeded = true;
                                            Util.VaultPluginTrace("Exchange local backup status of database: " + _databaseName.Trim() + " -> Success");
                                            ObjFileOp.Write_Trace("Exchange local backup status of database: " + _databaseName.Trim() + " -> Success");
                                        }
                                    }
                                    if (!databaseSucceeded)
                                    {
                                        Util.VaultPluginTrace("Exchange local backup status of database: " + _databaseName.Trim() + " -> Error");
                                        ObjFileOp.Write_Trace("Exchange local backup status of database: " + _databaseName.Trim() + " -> Error");
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // 2000/2003/2007 run the external tool, blocking until it exits or is killed
                    // on cancel.
                    ExecuteShellforSQLExchange(elmeraexchname, cmdlinearg, "Exchange Server");
                }

                // "completed" is written here after a cancel or a failed tool run as well. Success
                // is carried only by the return value.
                Util.VaultStatus("completed", backUpPath.Trim() + "\\" + "VaultStatus.txt");
                Util.VaultPluginTrace("Completed Exchange Server Backup to " + tempLocation.Trim());
                List<string> result = new List<string>();
                if (!tempLocation.EndsWith("\\"))
                {
                    tempLocation += "\\";
                }
                // Collects one entry per file under backUpPath. Each entry starts with the file
                // path and then ">>"-separated fields, and is copied line by line to exmeta.dat.
                Util.GetFolderSizeItemsWithDate(backUpPath, "*.*", false, ref result);

                if (exch_version == 2003 || exch_version == 2000 || exch_version == 2007)
                {
                    using (StreamWriter _wr = new StreamWriter(backUpPath + "\\exmeta.dat", false))
                    {

                        foreach (string entry in result)
                        {


                            string[] fields = entry.Split(new string[] { ">>" }, StringSplitOptions.RemoveEmptyEntries);
                            FileInfo fileInfo = new FileInfo(fields[0]);
                            // An .edb larger than 10240 bytes is taken as proof that the
                            // 2000/2003/2007 backup produced a database.
                            if (fileInfo.Extension == ".edb" && fileInfo.Length > 10240)
                            {
                                IsBackupSucceed = true;
                            }
                            _wr.WriteLine(entry);

                        }
                        _wr.Close();
                    }

                }
                return IsBackupSucceed;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ExchClass.DoExchangeBackup: " + ex.ToString());
                VaultStatusError(exchConfigPath);
                return false;
            }
        }


        /// <summary>
        /// args[0] is the backup folder holding ExchBackupINI.ini. For 2000/2003/2007, args[1] goes
        /// to ExchSrvrRestore as text and args[2] is a string[] of databases. For 2010/2013,
        /// args[1] is a List&lt;string&gt; of items. The result is written to VaultRstStatus.txt
        /// and returned, with false after any exception.
        /// </summary>
        public bool DoExchangeRestore(object[] args)
        {

            string strExchSrvName = string.Empty;
            string exchVersion = string.Empty;
            int InformationStore = 0;
            int executeRestore = 0;
            bool Successfull = false;
            System.Collections.Hashtable m_Exchdata = new System.Collections.Hashtable();
            try
            {

                if (args != null && args != null)
                {
                    if (this.objExchangeServer == null)
                    {
                        this.objExchangeServer = new ExchangeServer();
                    }
                    // The version comes from the ini in the backup folder and replaces any
                    // detected value. If the version is missing or not a number, TryParse sets 0.
                    this.objExchangeServer.ReadExchnageBackupIni(args[0].ToString() + "\\" + EXCH_BKPINI, ref strExchSrvName, ref exchVersion, ref m_Exchdata);
                    long.TryParse(exchVersion, out lExchangeVersion);

                    // Builds one "key, value" line per entry, used only for the trace.
                    System.Collections.IDictionaryEnumerator iEn = m_Exchdata.GetEnumerator();
                    string strDataCollection = string.Empty;
                    while (iEn.MoveNext())
                    {
                        strDataCollection = strDataCollection + iEn.Key + ", ";
                        strDataCollection = strDataCollection + iEn.Value + "\n";
                    }
                    Util.VaultPluginTrace("args[0].ToString() + @\\ + EXCH_BKPINI" + args[0].ToString() + @"\" + EXCH_BKPINI);
                    Util.VaultPluginTrace("Servername: " + strExchSrvName + " sExchver: " + exchVersion + " objtable: " + strDataCollection);

                    Util.VaultPluginTrace("Started ExchangeServer restore operation.");
                    // Uses the version read from the ini. If it is missing, no restore runs and
                    // the result is false.
                    if (lExchangeVersion == 2007 || lExchangeVersion == 2000 || lExchangeVersion == 2003)
                    {
                        string[] selectedDatabases = args[2] as string[];
                        if (selectedDatabases != null)
                        {
                            foreach (string exchData in selectedDatabases)
                            {
                                // Databases are restored one by one. The profile write fills
                                // executeRestore and InformationStore, which are reset to 0 after
                                // each. Successfull holds only the last database's result.
                                this.objExchangeServer.WriteExchangeProfile(ref m_Exchdata, args[0].ToString() + "\\", exchData, (int)this.lExchangeVersion, ref executeRestore, ref InformationStore);
                                Util.VaultPluginTrace("args[1].ToString(): " + args[1].ToString() + " args[0].ToString(): " + args[0].ToString() + " EXCH_BKPINI: " + EXCH_BKPINI + " sExchangeVersion: " + lExchangeVersion + " database: " + exchData);
                                Successfull = this.objExchangeServer.ExchSrvrRestore(args[1].ToString(), args[0].ToString() + "\\" + EXCH_BKPINI, this.lExchangeVersion);
                                executeRestore = 0;
                                InformationStore = 0;
                            }
                        }
                    }
                    else if (lExchangeVersion == 2010 || lExchangeVersion == 2013)
                    {
                        // If args[1] is not a List<string>, items is null and is passed on as
                        // null.
                        List<string> items = args[1] as List<string>;

                        if (this.objExchangeServer2010 == null)
                        {
                            this.objExchangeServer2010 = new ExchangeServer2010();
                        }
                        Successfull = this.objExchangeServer2010.ExchangeRestore(items, string.Empty, args[0].ToString());
                    }
                    // VaultRstStatus.txt tells the waiting side that the restore ended, with
                    // "completed error" when Successfull is false.
                    if (Successfull)
                    {
                        Util.VaultStatus("completed", Util.GetLocalPath() + @"IBCOMMON\" + "VaultRstStatus.txt");
                    }
                    else
                    {
                        Util.VaultStatus("completed error", Util.GetLocalPath() + @"IBCOMMON\" + "VaultRstStatus.txt");
                    }
                    Util.VaultPluginTrace("Completed ExchangeServer restore operation.");
                }
                else
                {
                    Util.VaultPluginTrace("Null arguments for DoExchangeRestore.");
                }
            }
            catch (Exception exc)
            {
                Util.VaultPluginTrace("Error in ExchClass.DoExchangeRestore: " + exc.ToString());
            }
            return Successfull;
        }
    }

}
