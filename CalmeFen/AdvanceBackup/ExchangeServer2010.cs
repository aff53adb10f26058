/*
 * Drives an external backup helper, either the 2010 or the 2013 executable as chosen by ExeName,
 * to list databases and to restore them. The class and the helper exchange data through files
 * rather than return values. A restore writes the names to a per-user RestoresetExch2010.txt under
 * IBCOMMON, passes its path on the command line, and then judges success by the absence of failure
 * files. Listing runs the helper with "0" or "4" and then reads ExchTreeInfo.ini from Applocation.
 * The constructor must run first so that IBLocalpath and Applocation hold the local path read from
 * IBLocalAppPath.txt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace AdvanceBackup
{
    class ExchangeServer2010
    {
        /// <summary>
        /// Directory searched for ExchTreeInfo.ini; after construction it equals IBLocalpath, not
        /// the assembly directory.
        /// </summary>
        private string Applocation = "";
        private static string IB_ID_EXCHBKP2010EXE = "id_exchbkp2010.exe";
        private static string IB_ID_EXCHBKP2013EXE = "id_exchbkp2013.exe";
        /// <summary>
        /// Root under which the IBCOMMON folder is used. It is empty when GetLocalpath fails, and
        /// null if the constructor throws before assigning it.
        /// </summary>
        public string IBLocalpath;

        public ExchangeServer2010()
        {
            try
            {
                Applocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                IBLocalpath = GetLocalpath();
                // Overrides the assembly directory set above. If GetLocalpath returned "",
                // Applocation becomes "" as well.
                Applocation = IBLocalpath;
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer2010.ExchangeServer2010: " + ex.ToString());
            }
        }
        /// <summary>
        /// Reads IBLocalAppPath.txt beside the executing assembly into local_Path through
        /// Read_File_Line_ASCII. On any exception the error is traced and "" is returned.
        /// </summary>
        public string GetLocalpath()
        {
            CalmeFen.Util oUtility;
            string local_Path = "";
            try
            {
                oUtility = new CalmeFen.Util("", "");
                string dbPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                oUtility.Read_File_Line_ASCII(dbPath, "\\IBLocalAppPath.txt", ref local_Path);
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer2010.GetLocalpath: " + ex.ToString());
            }
            return local_Path;
        }

        /// <summary>
        /// Removes every double quote so that a value placed between quotes cannot end its argument
        /// early; for example a"b becomes ab. Null is returned unchanged.
        /// </summary>
        private static string QuoteSafe(string value)
        {
            return value == null ? value : value.Replace("\"", "");
        }

        /// <summary>
        /// Returns false if an exception was caught. Otherwise it returns true only when neither
        /// restorefailure.txt nor mountfailure.txt exists under IBCOMMON after the restore has run.
        /// Deleting them first keeps a previous run's files from failing this one.
        /// </summary>
        public bool ExchangeRestore(List<string> Db_List, string Sch_Username, string ExchDest)
        {
            bool blnSuccess = true;
            try
            {
                string local_Path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                CalmeFen.Util oUtility = new CalmeFen.Util(IBLocalpath, local_Path);
                String ExePath;
                String CmdLine;
                String strDbNames = "";

                // The helper is expected beside the executing assembly. Reading ExeName may detect
                // the installed version on first use.
                ExePath = CalmeFen.Util.GetShortPath(local_Path) + "\\" + ExeName;
                CmdLine = "";

                // remove the restore failure file if it exists
                CalmeFen.Util.Delete(false, IBLocalpath + "\\IBCOMMON\\restorefailure.txt");
                // remove the mount failure file if it exists
                CalmeFen.Util.Delete(false, IBLocalpath + "\\IBCOMMON\\mountfailure.txt");

                // The mount, trace and status files are cleared too, so the run starts without
                // leftovers; this method does not read them afterwards.
                CalmeFen.Util.Delete(false, IBLocalpath + "\\IBCOMMON\\mount.txt");

                CalmeFen.Util.Delete(false, IBLocalpath + "\\IBCOMMON\\ExchangeVSS_Trace.txt");

                CalmeFen.Util.Delete(false, IBLocalpath + "\\IBCOMMON\\VSS_status.txt");

                // Each name is followed by a backspace character, the last one included. For
                // example DB1 and DB2 give "DB1\bDB2\b", and an empty list gives "".
                for (int index = 0; index < Db_List.Count; index++)
                {
                    strDbNames += Db_List[index] + "\b";
                }

                // strPath names the same file that WriteFile creates on the next line; it is
                // passed to the helper as the info file.
                String strPath = IBLocalpath + "\\IBCOMMON" + "\\" + Sch_Username + "\\" + "RestoresetExch2010.txt";
                oUtility.WriteFile(IBLocalpath + "\\IBCOMMON" + "\\" + Sch_Username, "\\RestoresetExch2010.txt", strDbNames, System.Text.Encoding.ASCII);
                // Builds "3" "dest\" "info". With ExchDest C:\R this yields "3" "C:\R\" followed
                // by the quoted info path.
                CmdLine += "\"" + 3 + "\"" + " " + "\"" + QuoteSafe(ExchDest) + "\\" + "\"";//Restore Destination
                CmdLine += " " + "\"" + QuoteSafe(strPath) + "\"";//Info File

                // Every backslash is doubled, so "C:\R\" becomes "C:\\R\\". The trailing pair
                // before the closing quote then reads as a literal backslash under the usual
                // Windows argument rules, instead of escaping the quote.
                CmdLine = CmdLine.Replace("\\", "\\\\");

                string Exch_Spl_Backup = string.Empty;
                // VSS_NOSPLIT is read from ExchBackupINI.ini in the restore destination, section
                // EXCHDB_BACKUP.
                oUtility.ReadUserProfile(ExchDest + "\\", "ExchBackupINI.ini", "EXCHDB_BACKUP", "VSS_NOSPLIT", ref Exch_Spl_Backup);
                // Only "yes", in any letter case and with surrounding spaces ignored, selects the
                // in-process restore. Any other value, empty included, runs the external helper.
                if (Exch_Spl_Backup.Trim().ToLower() == "yes")
                {
                    ExchDBBkp.Exch_db EDRestore = new ExchDBBkp.Exch_db();
                    // This path receives the destination with a trailing backslash and the info
                    // file path, not the quoted command line built above.
                    EDRestore.ExchangeRestore(ExchDest + "\\", strPath);
                }
                else
                {
                    AdvanceBackup.Exchange.ExchangeUtil.ShellExecuteforSQlExchange(ExePath, CmdLine);
                }

                //check if restore failure file is created
                blnSuccess = !File.Exists(IBLocalpath + "\\IBCOMMON\\restorefailure.txt");
                blnSuccess = blnSuccess && !File.Exists(IBLocalpath + "\\IBCOMMON\\mountfailure.txt");
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer2010.ExchangeRestore: " + ex.ToString());
                return false;
            }
            return blnSuccess;
        }

        /// <summary>
        /// Runs the helper with "0" and then, if ExchTreeInfo.ini exists under Applocation, reads
        /// section IBEXCHINFO. When the ini is missing nothing is changed, and sError is left as
        /// the caller passed it.
        /// </summary>
        public void Fillexchangetreeview(ref string ServerName, ref Hashtable m_ExchangeDB, ref string sError)
        {
            try
            {
                string local_Path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                CalmeFen.Util oUtility = new CalmeFen.Util("", "");
                // The executable is started from the plain assembly directory. Launch failures are
                // traced inside the call, so the reads below still run against whatever ini is
                // present.
                AdvanceBackup.Exchange.ExchangeUtil.ShellExecuteforSQlExchange(local_Path + "\\" + ExeName, "0");
                String ExchInfo;
                if (File.Exists(Applocation + "\\ExchTreeInfo.ini"))
                {
                    ExchInfo = "";
                    oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHANGE", ref   ExchInfo);

                    // Only the exact value "1" counts as installed; FillMailboxfortree accepts any
                    // non-empty value.
                    if (ExchInfo == "1")
                    {
                        ExchInfo = "";
                        oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", ref   ExchInfo);
                        ServerName = ExchInfo;
                        ExchInfo = "";
                        // The database names are stored as read, separators included, and are not
                        // split.
                        oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHDatabaseNames", ref   ExchInfo);
                        // Hashtable.Add throws on a duplicate key. That exception is caught, traced
                        // and put in sError, so a table that already holds this key stays unchanged.
                        m_ExchangeDB.Add("EXCHDatabaseNames", ExchInfo);
                    }
                    else
                    {
                        sError = "Exchange Server is not installed.";
                    }
                }
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer2010.Fillexchangetreeview: " + ex.ToString());
                // sError receives only the message, while the trace gets the full exception text.
                sError = ex.Message;
            }
        }

        /// <summary>
        /// Runs the helper with "4" and fills server names plus each server's database entries. It
        /// returns false when an exception was caught.
        /// </summary>
        public bool FillMailboxfortree(ref List<string> SRName, ref Hashtable m_ExchangeInfo)
        {
            try
            {
                String ExchInfo = string.Empty;
                CalmeFen.Util oUtility = new CalmeFen.Util("", "");
                String local_Path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                AdvanceBackup.Exchange.ExchangeUtil.ShellExecuteforSQlExchange(local_Path + "\\" + ExeName, "4");
                // If the ini is absent, or EXCHANGE is empty, nothing is added and the method
                // still returns true.
                if (File.Exists(Applocation + "\\ExchTreeInfo.ini"))
                {
                    oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHANGE", ref   ExchInfo);
                    if (string.IsNullOrEmpty(ExchInfo) == false)
                    {
                        ExchInfo = string.Empty;
                        oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", ref   ExchInfo);
                        // EXCHServer holds names separated by backspace characters. "S1\b" splits
                        // into two entries and takes the multi-server branch. "S1", or an empty
                        // value, splits into one entry and takes the single-server branch.
                        string[] Values = ExchInfo.Split('\b');
                        if (Values.Length >= 2)
                        {
                            foreach (string Value in Values)
                            {
                                if (string.IsNullOrEmpty(Value) == false)
                                {
                                    SRName.Add(Value);

                                    ExchInfo = string.Empty;
                                    // Each server has its own section, named after it, whose
                                    // Exchdatabase key lists that server's database keys.
                                    oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", Value, "Exchdatabase", ref   ExchInfo);
                                    // Server names and database keys share one Hashtable, so a
                                    // repeated key makes Add throw. The catch then returns false,
                                    // leaving SRName and m_ExchangeInfo holding whatever was added
                                    // before.
                                    m_ExchangeInfo.Add(Value, ExchInfo);

                                    if (string.IsNullOrEmpty(ExchInfo) == false)
                                    {
                                        string[] InfoKeys = ExchInfo.Split('\b');
                                        for (int iInc = 0; iInc < InfoKeys.Length; iInc++)
                                        {
                                            // Empty pieces, such as the one after a trailing
                                            // separator, are skipped.
                                            if (InfoKeys[iInc] != string.Empty)
                                            {
                                                ExchInfo = string.Empty;
                                                oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", Value, InfoKeys[iInc], ref   ExchInfo);
                                                if (string.IsNullOrEmpty(ExchInfo) == false)
                                                {
                                                        // A database key is stored only when its own value
                                                        // in the server's section is non-empty.
                                                        m_ExchangeInfo.Add(InfoKeys[iInc], ExchInfo);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With a single server, its database list is read from IBEXCHINFO
                            // under a key named after the server, not from a section of its own.
                            string Value = ExchInfo;
                            SRName.Add(ExchInfo);
                            ExchInfo = string.Empty;
                            oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", "IBEXCHINFO", Value, ref   ExchInfo);
                            m_ExchangeInfo.Add(Value, ExchInfo);

                            if (string.IsNullOrEmpty(ExchInfo) == false)
                            {
                                string[] InfoKeys = ExchInfo.Split('\b');
                                for (int iInc = 0; iInc < InfoKeys.Length; iInc++)
                                {
                                    if (InfoKeys[iInc] != string.Empty)
                                    {
                                        ExchInfo = string.Empty;
                                        // Each database value is first looked up in IBEXCHINFO;
                                        // the server's own section is tried only when that lookup
                                        // comes back empty.
                                        oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", "IBEXCHINFO", InfoKeys[iInc], ref   ExchInfo);

                                        if (string.IsNullOrEmpty(ExchInfo) == false)
                                        {
                                            m_ExchangeInfo.Add(InfoKeys[iInc], ExchInfo);
                                        }
                                        else
                                        {
                                            oUtility.ReadUserProfile(Applocation, "ExchTreeInfo.ini", Value, InfoKeys[iInc], ref   ExchInfo);

                                            if (string.IsNullOrEmpty(ExchInfo) == false)
                                            {
                                                m_ExchangeInfo.Add(InfoKeys[iInc], ExchInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer2010.FillMailboxfortree: " + ex.ToString());
            }



            return false;
        }

        /// <summary>
        /// A value of 0 means not yet determined; setting it beforehand skips detection in ExeName.
        /// </summary>
        public long ExchVersion { get; set; }
        public string ExeName
        {
            get
            {
                // Detection goes through ExchangeServer.GetExchangeVersionInfo. If it still yields
                // 0, detection runs again on every later read.
                if (ExchVersion == 0)
                {
                    ExchangeServer objExchangeServer = new ExchangeServer();
                    objExchangeServer.GetExchangeVersionInfo();
                    ExchVersion = objExchangeServer.ExchangeVersion;
                }
                // Only exactly 2013 selects the 2013 executable; every other value, including 0,
                // falls back to the 2010 one.
                if(ExchVersion == 2013)
                    return IB_ID_EXCHBKP2013EXE;

                return IB_ID_EXCHBKP2010EXE;
            }
        }
    }
}
