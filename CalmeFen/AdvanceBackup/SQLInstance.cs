/*
 * Gives a backup tool three ways to reach SQL Server: a native library called through P/Invoke,
 * helper executables run as child processes, and direct ADO.NET queries. Callers set the public
 * connection properties before calling the native wrappers, or BackuptodiskCmdline loads them from
 * an ini file. The native calls leave their results in text files under AppPath, and
 * GetDatabaseList, RespthtoStruct and Localpathtostruct parse those files. Dump file details
 * gathered by GetFilelistfromfile and FillStructure pile up in m_Dmplist. Most methods catch their
 * own exceptions, trace them, and return an empty, null or partial result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;
using CalmeFen;

namespace AdvanceBackup
{
    public class SQLInstance
    {
        /// <summary>
        /// GetFilelistfromfile calls this twice, with iType 3 and then 4, and parses the file named
        /// by sAppPath and sOutputLog after each call.
        /// </summary>
        [DllImport("SQLSrvBackup.dll", EntryPoint = "GetFilePaths")]
        private static extern bool GetFilePaths(string sServerName, string sDataBase, string sUsername, string sPassword, string sError, string sAppPath, string sOutputLog, string sErrorLog, string sTraceFile, int iType);

        /// <summary>
        /// Takes the connection values and file names from GetDatabaseFromDLL. ConnectToSQLServer
        /// then reads the database list from the output log named by AppPath and OutputLog.
        /// </summary>
        [DllImport("SQLSrvBackup.dll", EntryPoint = "GetDatabaseList")]
        private static extern bool GetDatabaseList(string sServerName, string sUsername, string sPassword, string sError, string sAppPath, string sOutputLog, string sErrorLog, string sTraceFile);
        /// <summary>
        /// Name of the ini file that BackuptodiskCmdline reads the server, credentials and temp
        /// folder from, under LocalAppPath.
        /// </summary>
        private string IBWININI = "brivedor.ini";
        private const int MAXINS = 1024;
        /// <summary>
        /// GetFilelistfromfile adds one entry on each call, and FillStructure adds one on each
        /// successful call. Nothing in this class removes entries.
        /// </summary>
        public List<DMPDetails> m_Dmplist;
        /// <summary>
        /// Helper executable that both GetFilelistforVista overloads start from the folder passed
        /// to them.
        /// </summary>
        private static string IB_ID_SQLDBLISTEXE = "id_sqldblist.exe";
        /// <summary>
        /// Helper executable that heads the command line built by BackuptodiskCmdline, resolved in
        /// this assembly's folder.
        /// </summary>
        private static string IB_ID_SQLBACKUPEXE = "id_sqlbackup.exe";
        /// <summary>
        /// Folder under the assembly directory used as the backup temp folder when the ini file
        /// names none. It is created on demand.
        /// </summary>
        public static string SQL_BKP_FOLDER = "IDSQLBackup";
        /// <summary>
        /// Win32 ini reader used by IniReadValue. It returns the given default when the file,
        /// section or key is missing, and cuts values to the buffer size.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// A failure here is traced and swallowed, so a constructed instance may still have
        /// LocalAppPath unset.
        /// </summary>
        public SQLInstance()
        {
            try
            {
                m_Dmplist = new List<DMPDetails>();
                LocalAppPath = Util.GetLocalPath();
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.SQLInstance: " + ex.ToString());
            }
        }
        
       /// <summary>
       /// Minimal IAsyncResult whose state and completion flag are fixed when it is built.
       /// AsyncWaitHandle is null, so a caller can only check IsCompleted and cannot wait on a
       /// handle.
       /// </summary>
       public  class SqlProgress : IAsyncResult
       {
           bool isCompleted;
           object asyncState;
           public SqlProgress(object asyncstate, bool iscompleted)
           {
               asyncState = asyncstate;
               isCompleted = iscompleted;

           }
           public object AsyncState
           {
               get
               {
                   return asyncState;
               }
           }

           public System.Threading.WaitHandle AsyncWaitHandle
           {
               get { return null; }
           }

           public bool CompletedSynchronously
           {
               get { return false; }
           }

           public bool IsCompleted
           {
               get
               {
                   return isCompleted;
               }
           }
        }
        
        /// <summary>
        /// Set by callers or loaded from the ini file by BackuptodiskCmdline, then passed to each
        /// native call.
        /// </summary>
        public string ServerName
        {
            get;
            set;
        }
        public string Username
        {
            get;
            set;
        }
        public string Database
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }
        public string Error
        {
            get;
            set;
        }
        public string AppPath
        {
            get;
            set;
        }
        public string OutputLog
        {
            get;
            set;
        }
        public string ErrorLog
        {
            get;
            set;
        }
        public string TraceFile
        {
            get;
            set;
        }
        public string ExePath
        {
            get;
            set;
        }
        /// <summary>
        /// Filled once by the constructor from Util.GetLocalPath. BackuptodiskCmdline and
        /// SQLLoginClass build AppPath from it.
        /// </summary>
        public string LocalAppPath
        {
            get;
            set;
        }
        /// <summary>
        /// Ini section read by BackuptodiskCmdline for the SerNM, SqlUN and SqlPS keys and for the
        /// per-server SQLTEMP key.
        /// </summary>
        private static string ELMERAIDRIVE = "BriveDor";
        /// <summary>
        /// Builds the id_sqlbackup.exe command line from the connection values stored in the
        /// "BriveDor" section of brivedor.ini. If anything throws, an empty string is returned.
        /// </summary>
        public string BackuptodiskCmdline()
        {
            string cmdline = "";
            try
            {
                string outputFileName = "";
                string sTempHome = "";
                string sHome = "";
                // Directory of this assembly with no trailing backslash. The helper executable and
                // the default temp folder are resolved against it.
                string sAssemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util objUtil = new Util(LocalAppPath, sAssemblyPath);
                string inival = "";
                // Server, user and password are read in turn from the ini section. Database is not
                // set here, so the caller must assign it first, because it goes into both the
                // command line and the log message.
                objUtil.ReadUserProfile(LocalAppPath, IBWININI, ELMERAIDRIVE, "SerNM", ref inival);
                ServerName = inival;
                objUtil.ReadUserProfile(LocalAppPath, IBWININI, ELMERAIDRIVE, "SqlUN", ref inival);
                Username = inival;
                objUtil.ReadUserProfile(LocalAppPath, IBWININI, ELMERAIDRIVE, "SqlPS", ref inival);
                Password = inival;
                TraceFile = "SQLBackupTraceFile.txt";
                ErrorLog = "SQLErrorBackupFile.txt";
                OutputLog = "SQLBackupLog.txt";
                outputFileName = "sqlserverstatus.txt";
                // Status and log files for the helper go under the IBCOMMON folder. The trailing
                // backslash matters because file names are appended to this path directly.
                AppPath = LocalAppPath + @"\IBCOMMON\";
                // An empty server name falls back to the local default instance.
                if (ServerName == "")
                    ServerName = "(local)";
                // Removes launch status and command files left by an earlier run before the new
                // command is built.
                Util.Delete(false, AppPath + "SqlLaunchStatus.txt");
                Util.Delete(false, AppPath + "SqlLaunchCmd.txt");
                Util.Delete(false, AppPath + "SqlLaunchStatus.txt");

                // An empty user name or password becomes a literal pair of double quotes, so its
                // positional argument still appears on the command line.
                if (Username == "") Username = @"""""";
                if (Password == "") Password = @"""""";
                inival = "";
                // The ini file can name a per-server temp folder under SQLTEMP followed by the
                // server name, for example SQLTEMP(local). Without one, the IDSQLBackup folder
                // beside the assembly is used.
                objUtil.ReadUserProfile(LocalAppPath, IBWININI, ELMERAIDRIVE, "SQLTEMP" + ServerName, ref inival);
                sTempHome = inival;
                if (sTempHome == "")
                {
                    sTempHome = sAssemblyPath + @"\" + SQLInstance.SQL_BKP_FOLDER;
                }
                if (!System.IO.Directory.Exists(sTempHome))
                {
                    System.IO.Directory.CreateDirectory(sTempHome);
                }
                sTempHome = Util.GetShortPath(sTempHome);
                sHome = Util.GetShortPath(sAssemblyPath + @"\");
                // After the executable come: mode 1, the quoted server, the database in square
                // brackets and quotes, user, password, the quoted temp folder, the quoted AppPath,
                // then the output log, error log, status file and trace file names, and finally
                // three empty quoted arguments.
                cmdline = @"""" + sHome + IB_ID_SQLBACKUPEXE + " " + @"""" + "1 " + @"""" + ServerName + @"""" + " " + @"""" + "[" + Database + "]" + @"""" + " " + Username + " " + Password + " " + @"""" + sTempHome + @"""" + " " + @"""" + AppPath + @"""" + " " + OutputLog + " " + ErrorLog + " " + outputFileName + " " + TraceFile + "  " + @"""""" + " " + @"""""" + " " + @"""""";
                // The password is replaced with asterisks in the trace. When the password is null
                // or empty, the command line is traced unchanged.
                objUtil.Write_Trace("SQL Cmdline : " + (string.IsNullOrEmpty(Password) ? cmdline : cmdline.Replace(Password, "*****")));
                string szLogFile = "";
                // CreateTimeStampFile fills szLogFile by ref with the log file that the start
                // message is written to.
                Util.CreateTimeStampFile(ref szLogFile);
                objUtil.Write_Log(szLogFile, "Started backup of database '" + Database + "' to '" + sTempHome + "' ", 0);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.BackuptodiskCmdline: " + ex.ToString());
            }
            return cmdline;
        }

        
        /// <summary>
        /// Passes the current property values straight to the native GetDatabaseList, so
        /// ServerName, the credentials, AppPath and the log file names must be set first. A failure
        /// to load the library or find the entry point is traced and returned as false.
        /// </summary>
        public bool GetDatabaseFromDLL()
        {
            try
            {
                return GetDatabaseList(ServerName, Username, Password, Error, AppPath, OutputLog, ErrorLog, TraceFile);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetDatabaseFromDLL: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Updates every entry whose sDMPName equals DMPNamepath, so duplicate entries all change
        /// and others are left alone. An empty-string argument keeps the old field value. A null
        /// argument is not equal to "" and is written through.
        /// </summary>
        public void Savedatabasedetails(ref List<DMPDetails> DmpStructure, string DMPNamepath, string dbname, string Datapath, string LogPath)
        {
            try
            {
                for (int iPos = 0; iPos < DmpStructure.Count; iPos++)
                {
                    DMPDetails tempDmp = DmpStructure[iPos];
                    if (DmpStructure[iPos].sDMPName == DMPNamepath)
                    {
                        if (dbname != "")
                            tempDmp.sRstDataBaseName = dbname;
                        if (Datapath != "")
                            tempDmp.sRstDataPath = Datapath;
                        if (LogPath != "")
                            tempDmp.sRstLogPath = LogPath;
                    }
                    DmpStructure[iPos] = tempDmp;
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.Savedatabasedetails: " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the type 3 file-list output only when its first line contains -RestoreFileList.
        /// Each line is split on the backspace character, and only lines with exactly three fields
        /// are used: name, path, type. Type D fills the dump data name and path, type L the log
        /// name and path, and a later matching line overwrites an earlier one. A missing file
        /// changes nothing.
        /// </summary>
        public void RespthtoStruct(string Filepath, ref DMPDetails tmpDmp)
        {
            try
            {
                if (File.Exists(Filepath))
                {
                    StreamReader fp;
                    fp = new StreamReader(Filepath);
                    if (fp != null)
                    {
                        string contents = fp.ReadToEnd();
                        fp.Close();
                        string[] file = contents.Split('\n');
                        for (int i = 0; i < file.Length; i++)
                        {
                            if (file[0].Contains("-RestoreFileList"))
                            {
                                string[] ss = file[i].Split('\b');
                                if (ss.Length == 3)
                                {
                                    // The trim drops the carriage return left when CRLF text is
                                    // split on line feed alone.
                                    if (ss[2].Trim('\r') == "D")
                                    {
                                        tmpDmp.sDMPDataName = ss[0];
                                        tmpDmp.sDMPDataPath = ss[1];
                                    }
                                    if (ss[2].Trim('\r') == "L")
                                    {
                                        tmpDmp.sDMPLogName = ss[0];
                                        tmpDmp.sDMPLogPath = ss[1];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.RespthtoStruct: " + ex.ToString());
            }
        }
        /// <summary>
        /// Same line format as RespthtoStruct, but it requires -LocalFileList in the first line.
        /// Type values data only and log only fill the restore-side data and log fields instead of
        /// the dump-side ones.
        /// </summary>
        public void Localpathtostruct(string Filepath, ref DMPDetails tmpDmp)
        {
            try
            {
                if (File.Exists(Filepath))
                {
                    StreamReader fp;
                    fp = new StreamReader(Filepath);
                    if (fp != null)
                    {
                        string contents = fp.ReadToEnd();
                        fp.Close();
                        string[] file = contents.Split('\n');
                        for (int i = 0; i < file.Length; i++)
                        {
                           
                            if (file[0].Contains("-LocalFileList"))
                            {
                                string[] ss = file[i].Split('\b');
                                if (ss.Length == 3)
                                {

                                    if (ss[2].Trim('\r') == "data only")
                                    {
                                        tmpDmp.sRstDataName = ss[0];
                                        tmpDmp.sRstDataPath = ss[1];
                                    }
                                    if (ss[2].Trim('\r') == "log only")
                                    {
                                        tmpDmp.sRstLogName = ss[0];
                                        tmpDmp.sRstLogPath = ss[1];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.Localpathtostruct: " + ex.ToString());
            }
        }
        /// <summary>
        /// Fills both sides of a dump's details. The type 3 call, given Database as a full path, is
        /// parsed into the dump-side fields. The type 4 call, given the bare name, is parsed into
        /// the restore-side fields. Both results land in the same AppPath\OutputLog file, so each
        /// must be parsed before the next call. The entry is appended to m_Dmplist and returned;
        /// null is returned only if an exception escapes.
        /// </summary>
        public DMPDetails GetFilelistfromfile()
        {
            try
            {
                GetFileListfromDmp(ServerName, Database, Username, Password, Error, AppPath, OutputLog, ErrorLog, TraceFile, 3);
                DMPDetails tmpDmp = new DMPDetails();
                if (Error == "")
                {
                    RespthtoStruct(AppPath + "\\" + OutputLog, ref tmpDmp);
                }
                //save only the database name
                int pos = Database.LastIndexOf('\\');
                // Strips the folder: for C:\dumps\Sales.dmp, pos is the last backslash and the
                // result is Sales after .dmp is removed. With no backslash, pos is -1 and
                // Substring(0) keeps the whole name. Replace removes every .dmp occurrence and is
                // case-sensitive.
                string DBname = Database.Substring(pos + 1);
                DBname = DBname.Replace(".dmp", "");

                GetFileListfromDmp(ServerName, DBname, Username, Password, Error, AppPath, OutputLog, ErrorLog, TraceFile, 4);
                if (Error == "")
                {
                    Localpathtostruct(AppPath + "\\" + OutputLog, ref tmpDmp);
                }
                tmpDmp.sDMPName = Database;
                tmpDmp.sRstDataBaseName = DBname;
                m_Dmplist.Add(tmpDmp);
                return tmpDmp;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetFilelistfromfile: " + ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Reads one value through a 1055-character buffer. A missing file, section or key yields
        /// an empty string through the empty default, and longer values are cut to fit.
        /// </summary>
        public string IniReadValue(string Section, string Key, string path)
        {
            try
            {
                StringBuilder temp = new StringBuilder(1055);
                GetPrivateProfileString(Section, Key, "", temp, 1055, path);
                return temp.ToString();
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.IniReadValue: " + ex.ToString());
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds a DMPDetails from saved restore settings instead of the native listing. The
        /// section is the bare dump name, stripped as in GetFilelistfromfile. The keys DMPName,
        /// DMPLog, RstData and RstLog each hold a name and a path joined by a backspace character.
        /// A missing key leaves both of its fields as empty strings. Nothing is added when the
        /// settings file does not exist.
        /// </summary>
        public void FillStructure()
        {
            try
            {
                int pos = Database.LastIndexOf('\\');
                string DBname = Database.Substring(pos + 1);
                DBname = DBname.Replace(".dmp", "");
                DMPDetails tmpDmp = new DMPDetails();
                string Pathstr = "";
                if (File.Exists(AppPath + "\\IBCOMMON\\IBSQLRestoreDetails.ini"))
                {
                    Pathstr = IniReadValue(DBname, "DMPName", AppPath + "\\IBCOMMON\\IBSQLRestoreDetails.ini");
                    if (Pathstr != "")
                    {
                        // A value with no backspace splits into one element, so reading s1[1]
                        // throws. The exception is traced and nothing is added to m_Dmplist.
                        string[] s1 = Pathstr.Split('\b');
                        tmpDmp.sDMPDataName = s1[0];
                        tmpDmp.sDMPDataPath = s1[1];
                    }
                    else
                    {
                        tmpDmp.sDMPDataName = "";
                        tmpDmp.sDMPDataPath = "";
                    }
                    Pathstr = IniReadValue(DBname, "DMPLog", AppPath + "\\IBCOMMON\\IBSQLRestoreDetails.ini");
                    if (Pathstr != "")
                    {
                        string[] s1 = Pathstr.Split('\b');
                        tmpDmp.sDMPLogName = s1[0];
                        tmpDmp.sDMPLogPath = s1[1];
                    }
                    else
                    {
                        tmpDmp.sDMPLogName = "";
                        tmpDmp.sDMPLogPath = "";
                    }
                    Pathstr = IniReadValue(DBname, "RstData", AppPath + "\\IBCOMMON\\IBSQLRestoreDetails.ini");
                    if (Pathstr != "")
                    {
                        string[] s1 = Pathstr.Split('\b');
                        tmpDmp.sRstDataName = s1[0];
                        tmpDmp.sRstDataPath = s1[1];
                    }
                    else
                    {
                        tmpDmp.sRstDataName = "";
                        tmpDmp.sRstDataPath = "";
                    }
                    Pathstr = IniReadValue(DBname, "RstLog", AppPath + "\\IBCOMMON\\IBSQLRestoreDetails.ini");
                    if (Pathstr != "")
                    {
                        string[] s1 = Pathstr.Split('\b');
                        tmpDmp.sRstLogName = s1[0];
                        tmpDmp.sRstLogPath = s1[1];
                    }
                    else
                    {
                        tmpDmp.sRstLogName = "";
                        tmpDmp.sRstLogPath = "";
                    }
                    tmpDmp.sRstDataBaseName = DBname;
                    m_Dmplist.Add(tmpDmp);
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.FillStructure: " + ex.ToString());
            }
        }
        /// <summary>
        /// Runs the database-list helper with the current ServerName and credentials, takes the
        /// executable's folder from AppPath, and blocks until the helper exits.
        /// </summary>
        public void GetFilelistfromIni()
        {
            try
            {
                GetFilelistforVista(ServerName, Username, Password, AppPath);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetFilelistfromIni: " + ex.ToString());
            }
        }
        /// <summary>
        /// Hands the work to GetFilelistfromfile. The returned entry is dropped here but stays in
        /// m_Dmplist.
        /// </summary>
        public void LoadintoStructure()
        {
            try
            {
                OperatingSystem osv = Environment.OSVersion;
                string vi = osv.Version.ToString();
               int temp= Convert.ToInt32(vi.Substring(0, 1));
                GetFilelistfromfile();
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.LoadintoStructure: " + ex.ToString());
            }
        }
        /// <summary>
        /// This blocks the calling thread until the process exits, polling every millisecond, with
        /// no timeout. Standard output is redirected and read to its end, so a full pipe cannot
        /// stall the process.
        /// </summary>
        public void ShellExecuteforSQlExchange(string Executepath, string sCmdLine)
        {
            try
            {
                // UseShellExecute must be false for output redirection. Executepath runs directly
                // with sCmdLine as its argument string, and standard error is not redirected.
                ProcessStartInfo cmdSI = new ProcessStartInfo(Executepath, sCmdLine);
                cmdSI.UseShellExecute = false;
                cmdSI.ErrorDialog = false;
                cmdSI.CreateNoWindow = true;
                cmdSI.RedirectStandardOutput = true;
                Process cmdP = Process.Start(cmdSI);
                StreamReader strOut = cmdP.StandardOutput;
                strOut.ReadToEnd();
                do
                {
                    System.Threading.Thread.Sleep(1);
                }
                while (!cmdP.HasExited);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.ShellExecuteforSQlExchange: " + ex.ToString());
            }
        }
        /// <summary>
        /// Starts the database-list helper with one argument string: 3, then server, user and
        /// password joined by &lt;&lt;. For example, server HOST, user u and password p give
        /// 3HOST&lt;&lt;u&lt;&lt;p. It blocks until exit like ShellExecuteforSQlExchange, and a
        /// start failure is traced.
        /// </summary>
        public void GetFilelistforVista(string sServerName, string sUsername, string sPassword,string Exepath)
        {
            try
            {
                string cmdline="3" + sServerName + "<<" + sUsername + "<<" + sPassword;
                ProcessStartInfo cmdSI = new ProcessStartInfo(Exepath + "\\" + IB_ID_SQLDBLISTEXE ,cmdline);
                cmdSI.UseShellExecute = false;
                cmdSI.ErrorDialog = false;
                cmdSI.CreateNoWindow = true;
                cmdSI.RedirectStandardOutput = true;
                Process cmdP = Process.Start(cmdSI);
                StreamReader strOut = cmdP.StandardOutput;
                strOut.ReadToEnd();
                do
                {
                    System.Threading.Thread.Sleep(1);
                }
                while (!cmdP.HasExited);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetFilelistforVista: " + ex.ToString());
            }
        }
        /// <summary>
        /// Same as the string overload, but server and credentials come from the given instance.
        /// The ref parameter is only read, never reassigned.
        /// </summary>
        public void GetFilelistforVista(ref SQLInstance Objinstance, string Exepath)
        {
            try
            {
                string cmdline = "3" + Objinstance.ServerName + "<<" + Objinstance.Username + "<<" + Objinstance.Password;
                ProcessStartInfo cmdSI = new ProcessStartInfo(Exepath + "\\" + IB_ID_SQLDBLISTEXE, cmdline);
                cmdSI.UseShellExecute = false;
                cmdSI.ErrorDialog = false;
                cmdSI.CreateNoWindow = true;
                cmdSI.RedirectStandardOutput = true;
                Process cmdP = Process.Start(cmdSI);
                StreamReader strOut = cmdP.StandardOutput;
                strOut.ReadToEnd();
                do
                {
                    System.Threading.Thread.Sleep(1);
                }
                while (!cmdP.HasExited);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetFilelistforVista: " + ex.ToString());
            }
        }
        /// <summary>
        /// Thin wrapper over the native GetFilePaths. Its bool result is dropped, and exceptions
        /// from loading the library or finding the entry point are traced.
        /// </summary>
        public void GetFileListfromDmp(string sServerName, string sDataBase, string sUsername, string sPassword, string sError, string sAppPath, string sOutputLog, string sErrorLog, string sTraceFile, int iType)
        {
            try
            {
                GetFilePaths(sServerName, sDataBase, sUsername, sPassword, sError, sAppPath, sOutputLog, sErrorLog, sTraceFile, iType);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetFileListfromDmp: " + ex.ToString());
            }
        }
        /// <summary>
        /// Finds instances through the SqlDataSourceEnumerator network browse but keeps only rows
        /// whose ServerName equals this machine's name. The default instance (InstanceName
        /// MSSQLSERVER or empty) is listed as the bare machine name, and others as
        /// MACHINE\INSTANCE. Rows gathered before an exception are still returned.
        /// </summary>
        public string[] GetSQLInsfrmEnm()
        {
            List<string> SQLInstanceList = new List<string>();
            try
            {
                SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
                DataTable table = instance.GetDataSources();
                // Nicely populate the list
                foreach (DataRow row in table.Rows)
                {
                    string ss = row["ServerName"].ToString();
                    string sInstanceName = string.Empty;
                    if (row["ServerName"] != System.DBNull.Value && row["ServerName"].ToString() == Environment.MachineName)
                    {
                        sInstanceName = row["InstanceName"].ToString();
                        if (sInstanceName == "MSSQLSERVER")
                        {
                            SQLInstanceList.Add(Environment.MachineName);
                        }
                        else if (sInstanceName == "")
                        {
                            SQLInstanceList.Add(Environment.MachineName);
                        }
                        else
                        {
                            SQLInstanceList.Add(Environment.MachineName + "\\" + sInstanceName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetSQLInsfrmEnm: " + ex.ToString());
            }
            return SQLInstanceList.ToArray();
        }
        /// <summary>
        /// Lists local instances from the InstalledInstances registry value instead of a network
        /// browse. For example, values MSSQLSERVER and INST1 on machine PC1 give PC1 and PC1\INST1.
        /// A missing key or an empty value still returns the bare machine name.
        /// </summary>
        public string[] GetSQLInstances()
        {
            List<string> SQLInstanceList = new List<string>();
            try
            {
                string MSServer = "";
                string proc = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                MSServer = @"SOFTWARE\Microsoft\Microsoft SQL Server";
                // On 64-bit Windows, a 32-bit process opening this key is redirected to the
                // WOW6432Node view, so the instances found depend on the process bitness.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(MSServer);
                string[] instanceNames;
                if (key != null)
                {
                    instanceNames = (string[])key.GetValue("InstalledInstances");
                    key.Close();
                }
                else
                {
                    instanceNames = null;
                }
                if (instanceNames != null && instanceNames.Length > 0)
                {
                    foreach (string instanceName in instanceNames)
                    {
                        if (instanceName == "MSSQLSERVER")
                        {
                            SQLInstanceList.Add(Environment.MachineName);
                        }
                        else
                        {
                            SQLInstanceList.Add(Environment.MachineName + "\\" + instanceName);
                        }
                    }
                }
                else
                {
                    SQLInstanceList.Add(Environment.MachineName);
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetSQLInstances: " + ex.ToString());
            }
            return SQLInstanceList.ToArray();
        }
        /// <summary>
        /// Runs sys.sp_databases over a direct connection and returns each row as the name and size
        /// joined by a backspace character, the separator other methods here split on. With WinAuth
        /// the user and password are ignored, and null arguments become empty strings. Connection
        /// or query errors are traced, and the rows read so far are returned.
        /// </summary>
        public string[] GetDatabases(string Servername, string username, string Password, bool WinAuth)
        {
            SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
            connectionBuilder.DataSource = Servername ?? string.Empty;
            connectionBuilder.IntegratedSecurity = WinAuth;
            if (!WinAuth)
            {
                connectionBuilder.UserID = username ?? string.Empty;
                connectionBuilder.Password = Password ?? string.Empty;
            }
            string ConnectionString = connectionBuilder.ConnectionString;
            List<string> DBNameList = new List<string>();
            try
            {
                using (SqlConnection sqlconnection = new SqlConnection(ConnectionString))
                {
                    sqlconnection.Open();
                    using (SqlCommand command = new SqlCommand() 
                    { 
                        Connection = sqlconnection, 
                        CommandType = CommandType.StoredProcedure,
                        CommandText = "sys.sp_databases"
                    })
                    { 
                        using(SqlDataReader dbReader=command.ExecuteReader())
                        {
                            while (dbReader.Read() == true)
                            {
                                DBNameList.Add(dbReader["DATABASE_NAME"].ToString() + '\b' + dbReader["DATABASE_SIZE"].ToString());
                            }
                        }
                    }
                   sqlconnection.Close();
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetDatabases: " + ex.ToString());
            }
            return DBNameList.ToArray();
        }

        /// <summary>
        /// Reads the file at AppPath followed directly by OutputLog, so AppPath must end with a
        /// separator. Empty lines are dropped and the rest are taken in pairs, name then size:
        /// A\r\n10\r\nB\r\n20 gives A/10 and B/20. A missing file gives an empty list, and an
        /// exception gives null.
        /// </summary>
        public List<CalmeFen.SQLServer.DatabaseDetail> GetDatabaseList()
        {
            try
            {
                List<CalmeFen.SQLServer.DatabaseDetail> Databases = new List<CalmeFen.SQLServer.DatabaseDetail>();

                if (File.Exists(AppPath + OutputLog))
                {
                    StreamReader fp = new StreamReader(AppPath + OutputLog);
                    if (fp != null)
                    {
                        string data = fp.ReadToEnd();
                        fp.Close();
                        fp.Dispose();
                        char[] Lineterm = new char[] { '\n', '\r' };
                        string[] sDatabases = data.Split(Lineterm, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < sDatabases.Length; i++)
                        {
                            CalmeFen.SQLServer.DatabaseDetail objDB = new CalmeFen.SQLServer.DatabaseDetail();
                            objDB.Name = sDatabases[i];
                            i++;
                            objDB.Size = sDatabases[i];
                            Databases.Add(objDB);
                        }
                    }
                }
                return Databases;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLInstance.GetDatabaseList: " + ex.ToString());
                return null;
            }
        }
    }
}
