using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;


namespace AdvanceBackup
{
    /// <summary>
    /// Detects the installed mail server version from its setup keys in the registry, and lists and
    /// restores the pre-2010 stores by running a helper program, then reads back the files it
    /// writes under the local path.
    /// </summary>
    class ExchangeServer
    {
        public long ExchangeVersion;
        public string IBLocalpath = CalmeFen.Util.GetLocalPath();
        private static string IB_ID_EXCHBKPEXE = "id_exchbkp.exe";
        private static string IB_ID_EXCHBKP64EXE = "id_exchbkp64.exe";
        private const string EXCHINFO = "EXCHINFO";

        private static RegistryKey OpenLocalMachine(string subKey)
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);
            return hklm.OpenSubKey(subKey);
        }

        private static bool KeyExists(string subKey)
        {
            using (RegistryKey key = OpenLocalMachine(subKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Sets ExchangeVersion from the setup keys: v15 is 2013, v14 is 2010, v8.0 is 2007, and
        /// the older setup key's "Services Version" 65 is 2003 and 60 is 2000. 0 when none is found.
        /// </summary>
        public void GetExchangeVersionInfo()
        {
            ExchangeVersion = 0;
            try
            {
                if (KeyExists(@"SOFTWARE\Microsoft\ExchangeServer\v15\Setup"))
                    ExchangeVersion = 2013;
                else if (KeyExists(@"SOFTWARE\Microsoft\ExchangeServer\v14\Setup"))
                    ExchangeVersion = 2010;
                else if (KeyExists(@"SOFTWARE\Microsoft\Exchange\v8.0\Setup"))
                    ExchangeVersion = 2007;
                else
                {
                    using (RegistryKey key = OpenLocalMachine(@"SOFTWARE\Microsoft\Exchange\Setup"))
                    {
                        int servicesVersion = key == null ? 0 : Convert.ToInt32(key.GetValue("Services Version", 0));
                        ExchangeVersion = servicesVersion == 65 ? 2003 : servicesVersion == 60 ? 2000 : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer.GetExchangeVersionInfo: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns 1 when the Information Store service is installed, else 0.
        /// </summary>
        public long IsExchange()
        {
            try
            {
                return KeyExists(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS") ? 1 : 0;
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer.IsExchange: " + ex.ToString());
            }
            return 0;
        }

        /// <summary>The helper beside the program: id_exchbkp64.exe for 2007, else id_exchbkp.exe.</summary>
        internal static string HelperPath(long version)
        {
            string appPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
            return appPath + "\\" + (version == 2007 ? IB_ID_EXCHBKP64EXE : IB_ID_EXCHBKPEXE);
        }

        /// <summary>
        /// Runs the helper with "0" and reads ExchTreeInfo.ini: the server maps to its
        /// '#'-separated storage groups, each storage group to its '#'-separated stores.
        /// </summary>
        public void FillExchangeview(ref string ServerName, ref Hashtable m_ExchangeDB)
        {
            FillStoreTree(HelperPath(2003), ref ServerName, ref m_ExchangeDB);
        }

        internal void FillStoreTree(string helperPath, ref string ServerName, ref Hashtable m_ExchangeDB)
        {
            try
            {
                CalmeFen.Util oUtility = new CalmeFen.Util("", "");
                AdvanceBackup.Exchange.ExchangeUtil.ShellExecuteforSQlExchange(helperPath, "0");
                if (!File.Exists(IBLocalpath + "\\ExchTreeInfo.ini"))
                {
                    return;
                }
                string ExchInfo = "";
                oUtility.ReadUserProfile(IBLocalpath, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHANGE", ref ExchInfo);
                if (ExchInfo != "1")
                {
                    return;
                }
                ExchInfo = "";
                oUtility.ReadUserProfile(IBLocalpath, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", ref ExchInfo);
                ServerName = ExchInfo;
                ReadStoreTree(oUtility, IBLocalpath, "ExchTreeInfo.ini", "IBEXCHINFO", ServerName, m_ExchangeDB);
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer.FillStoreTree: " + ex.ToString());
            }
        }

        private static void ReadStoreTree(CalmeFen.Util oUtility, string folder, string file, string section, string ServerName, Hashtable m_ExchangeDB)
        {
            string groups = "";
            oUtility.ReadUserProfile(folder, file, section, ServerName, ref groups);
            if (string.IsNullOrEmpty(groups))
            {
                return;
            }
            m_ExchangeDB[ServerName] = groups;
            foreach (string group in groups.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string stores = "";
                oUtility.ReadUserProfile(folder, file, section, group, ref stores);
                m_ExchangeDB[group] = stores;
            }
        }

        /// <summary>
        /// Reads the server, version and store list that the backup saved in its ini
        /// (section EXCHINFO). 2010/2013 give "EXCHDatabaseNames" (names separated by '\b'), older
        /// versions the server/storage group tree of FillExchangeview.
        /// </summary>
        public void ReadExchnageBackupIni(string sIniFile, ref string sServerName, ref string sVersion, ref Hashtable m_Exchdata)
        {
            try
            {
                CalmeFen.Util oUtility = new CalmeFen.Util("", "");
                int pos = sIniFile.LastIndexOfAny(new char[] { '\\', '/' });
                string folder = sIniFile.Substring(0, pos + 1), file = sIniFile.Substring(pos + 1);
                oUtility.ReadUserProfile(folder, file, EXCHINFO, "ExchServer", ref sServerName);
                oUtility.ReadUserProfile(folder, file, EXCHINFO, "ExchVersion", ref sVersion);
                if (sVersion == "2010" || sVersion == "2013")
                {
                    string names = "";
                    oUtility.ReadUserProfile(folder, file, EXCHINFO, "EXCHDatabaseNames", ref names);
                    m_Exchdata["EXCHDatabaseNames"] = names;
                }
                else
                {
                    ReadStoreTree(oUtility, folder, file, EXCHINFO, sServerName, m_Exchdata);
                }
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer.ReadExchnageBackupIni: " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the store to restore into the backup's ini (section EXCHRESTORE). executeRestore
        /// becomes 1 when the backup holds it; InformationStore becomes 1 when it names a whole
        /// storage group.
        /// </summary>
        public void WriteExchangeProfile(ref Hashtable m_Exchdata, string sBackupFolder, string sDatabase, int lVersion, ref int executeRestore, ref int InformationStore)
        {
            try
            {
                CalmeFen.Util oUtility = new CalmeFen.Util("", "");
                InformationStore = m_Exchdata.ContainsKey(sDatabase) ? 1 : 0;
                foreach (DictionaryEntry entry in m_Exchdata)
                {
                    if (InformationStore == 1 || Array.IndexOf(entry.Value.ToString().Split('#'), sDatabase) >= 0)
                    {
                        executeRestore = 1;
                    }
                }
                oUtility.WriteUserProfile(sBackupFolder, "ExchBackupINI.ini", "EXCHRESTORE", "Database", executeRestore == 1 ? sDatabase : string.Empty);
                oUtility.WriteUserProfile(sBackupFolder, "ExchBackupINI.ini", "EXCHRESTORE", "Version", Convert.ToString(lVersion));
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer.WriteExchangeProfile: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs the helper with "2" on the backup's ini to put the profiled store back on
        /// sServer (the backed-up server when empty). False if it leaves a restore failure file.
        /// </summary>
        public bool ExchSrvrRestore(string sServer, string sIniFile, long lVersion)
        {
            try
            {
                CalmeFen.Util.Delete(false, IBLocalpath + "\\IBCOMMON\\restorefailure.txt");
                AdvanceBackup.Exchange.ExchangeUtil.ShellExecuteforSQlExchange(HelperPath(lVersion), " 2\"" + sIniFile + "\" \"" + sServer + "\"");
                return !File.Exists(IBLocalpath + "\\IBCOMMON\\restorefailure.txt");
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeServer.ExchSrvrRestore: " + ex.ToString());
            }
            return false;
        }
    }
}
