/*
 * Backs up and restores SQL Server databases by launching the helper id_sqlbackup.exe from the
 * executing assembly's folder with positional command-line arguments. BackupSQLServer first saves
 * a backup set (an XML entry plus a UTF-16 text file holding Server, Username, encrypted Password,
 * LocalPath and one database name per line). It then runs DoSQLBackup on a BackgroundWorker, which
 * reads the set back by name, prepares the IDSQLBackup folder and runs the helper once per
 * database, judging each by whether its .dmp file appears. ParseSQLDMP reads a dump file's details
 * through an SQLInstance, and RestoreDB pairs the chosen dump files with such details, running the
 * helper and recording a status for each pair. SaveBackupSet and LoadSelectedDMPFiles both replace
 * the shared objSqlInst field.
 */
#region Class Imports

using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

#endregion

namespace CalmeFen.SQLServer
{
    public class SQLServerClass
    {
        #region Private Members
        /// <summary>
        /// Name of the helper program; backup and restore both prefix it with the folder of the
        /// executing assembly.
        /// </summary>
        private static string IB_ID_SQLBACKUPEXE = "id_sqlbackup.exe";
        private BackgroundWorker bgSQLBackup = null;
		/// <summary>
		/// Last instance made by SaveBackupSet or LoadSelectedDMPFiles; BackupSQLServer hands it to
		/// the worker as its argument.
		/// </summary>
		private AdvanceBackup.SQLInstance objSqlInst = null;
        private Util objUtil = null;
        /// <summary>
        /// Only gates the completion trace; BackupSQLServer sets it to true before each run.
        /// </summary>
        private bool bShowCompletedMsgBox = true;
        #endregion

        #region Public Members

        /// <summary>
        /// Subfolder made under the backup path to hold the dump files.
        /// </summary>
        public static string SQL_BKP_FOLDER = "IDSQLBackup";
        /// <summary>
        /// Prefix of every SQL backup set name; the server name follows in parentheses.
        /// </summary>
        public static string SQL_BKPSET = "IDSQLServerBkset";
        public static string IBWINIDRIVEINI = "brivedor.ini";
        public static string ELMERAIDRIVE = "BriveDor";
        #endregion

        #region Constructor
        /*******************************************************
		*	Method Name:SQLServerClass
		*	Method Details: Constructor of the class SQLServerClass
		*	Parameters: null
		*	Returns: Nothing
		********************************************************/
        public SQLServerClass()
        {
            string sBriveDorInstallationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
            // Carries the local path and install folder, and is used to read and write the backup
            // set and to write trace and log lines.
            objUtil = new Util(Util.GetLocalPath(), sBriveDorInstallationPath);
            bgSQLBackup = new BackgroundWorker();
            // The worker is created once, so only one backup can run at a time per SQLServerClass
            // object.
            bgSQLBackup.DoWork += new System.ComponentModel.DoWorkEventHandler(bgSQLBackup_DoWork);
            bgSQLBackup.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgSQLBackup_RunWorkerCompleted);
        }
        #endregion

        #region Events

        /*******************************************************
		*	Method Name:bgSQLBackup_RunWorkerCompleted
		*	Method Details:Event handles after sql server backup completed
		*	Parameters: None
		*	Returns: NIL
		********************************************************/
        private void bgSQLBackup_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // DoWork catches its own errors and drops DoSQLBackup's result, so this trace is
                // written whether or not any database was backed up.
                if (bShowCompletedMsgBox)
                {
                    Util.VaultPluginTrace("SQL Server data backup completed.");
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLServerClass.bgSQLBackup_RunWorkerCompleted: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Runs on the worker thread with the instance saved when the backup started, so a later
        /// ParseSQLDMP on this object does not change its server. If none was passed, a fresh
        /// SQLInstance is made, so the set name is built from whatever ServerName that object holds.
        /// </summary>
        private void bgSQLBackup_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                AdvanceBackup.SQLInstance objSqlInst = e.Argument as AdvanceBackup.SQLInstance;
                if (objSqlInst == null)
                {
                    objSqlInst = new AdvanceBackup.SQLInstance();
                }

                // Backslashes in the server name become "##", so "HOST\SQLEXPRESS" gives
                // "IDSQLServerBkset(HOST##SQLEXPRESS)", the same name SaveBackupSet writes the set
                // under.
                string sBackupSetName = string.Format("{0}({1})", SQL_BKPSET, objSqlInst.ServerName.Replace("\\", "##"));
                DoSQLBackup(string.Empty,sBackupSetName);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLServerClass.bgSQLBackup_DoWork: " + ex.ToString());
                return;
            }
        }

        #endregion

        #region Private Methods
        /**************************************************************************
		Method         :  DoSQLBackup
		Description    :  This method gets the databases details from database 
                          and backs up them into required path
		Parameter	   :  userName -> User name
                          backupSetName -> Backup set name
		Return         :  bool
		***************************************************************************/
        private bool DoSQLBackup(string userName, string backupSetName)
        {
            string sServerName = string.Empty;
            string sUserName = string.Empty;
            string sPassword = string.Empty;
            string sBackupPath = string.Empty;
            string strlogname = "SQLServerBackupLog.txt";
            string sBriveDorInstallationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');

            string sOnlineServicePath = string.Empty;
            string sStatusFile = string.Empty;
            string sOnlinePackagePath = string.Empty;

            // Returns false only when the set is missing or incomplete or an exception escapes; a
            // failed database dump is logged but does not change the result.
            try
            {
                Hashtable hashBackupSet = objUtil.GetSQLBackupsetContent(userName, backupSetName);
                // A missing or empty set ends the run with false and nothing traced.
                if (hashBackupSet == null || hashBackupSet.Count <= 0)
                {
                    return false;
                }

                // All four keys must be present; an empty LocalPath is still accepted and handled
                // below.
                if (hashBackupSet["Server"] == null || hashBackupSet["Username"] == null ||
                    hashBackupSet["Password"] == null || hashBackupSet["LocalPath"] == null)
                {
                    return false;
                }

                sServerName = hashBackupSet["Server"].ToString();
                sUserName = hashBackupSet["Username"].ToString();
                sPassword = hashBackupSet["Password"].ToString();
                sBackupPath = hashBackupSet["LocalPath"].ToString();

                // Without a Databases entry, nothing is backed up and the method still returns
                // true.
                if (hashBackupSet["Databases"] != null)
                {
                    // The value must be a string array; any other type throws
                    // InvalidCastException, which the outer catch turns into false.
                    string[] arrDatabase = (string[])hashBackupSet["Databases"];

                    if (string.IsNullOrEmpty(sBackupPath))
                    {
                        // An empty LocalPath falls back to the install folder.
                        sBackupPath = sBriveDorInstallationPath;
                    }

                    //Cleanup the existing backup set folder.
                    Util.DeleteBackupsetfolder(sBackupPath.TrimEnd('\\') + "\\" + SQL_BKP_FOLDER + "\\");

                    string sModifiedPath = string.Empty;
                    //this is to take care in any case the drive letter is invalid coming from mobdm
                    //and moving data to the drive which is there instead of failing the backup
                    if (Util.VerifyAndReassignFolderPath(sBackupPath, SQL_BKP_FOLDER, out sModifiedPath))
                    {
                        sBackupPath = sModifiedPath;
                    }

                    // Appends the working subfolder, so "D:\Bak" becomes "D:\Bak\IDSQLBackup".
                    sBackupPath = string.Format("{0}\\{1}", sBackupPath, SQL_BKP_FOLDER);
                    Util.Delete(true, sBackupPath);
                    // A failure to create the folder is ignored here; it surfaces only through the
                    // per-database .dmp check below.
                    if (!Directory.Exists(sBackupPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(sBackupPath);
                        }
                        catch { }
                    }

                    objUtil.Write_Trace("Started SQLBackup to " + sBackupPath);
                    Util.VaultPluginTrace("Started SQLBackup to " + sBackupPath);
                    // Keeps the long form of the folder, because sBackupPath is rewritten with
                    // Util.GetShortPath inside the loop; the .dmp check, traces and log lines use
                    // this copy.
                    string sBackupDataPath = sBackupPath;

                    foreach (string sDbName in arrDatabase)
                    {
                        string sCmdArgs = string.Empty;
                        string strTraceFile = "SQLBackupTraceFile.txt";
                        string strErrLog = "SQLErrorBackupFile.txt";
                        string strLogName = "SQLBackupLog.txt";
                        sStatusFile = "sqlserverstatus.txt";

                        // Rebuilt on each pass because the shortening below overwrites it, so
                        // every database starts from the long IBCOMMON path, with the trailing
                        // backslash the deletes below rely on.
                        sOnlineServicePath = string.Format("{0}\\{1}\\", Util.GetLocalPath(), "IBCOMMON");

                        if (string.IsNullOrEmpty(sServerName))
                        {
                            // Only the helper's server argument defaults to "(local)"; the backup
                            // set name was fixed before this method ran.
                            sServerName = "(local)";
                        }

                        // Status files from an earlier run are removed before the helper is
                        // launched.
                        Util.Delete(false, sOnlineServicePath + "SqlLaunchStatus.txt");
                        //Below file is no more in use
                        Util.Delete(false, sOnlineServicePath + "SqlLaunchCmd.txt");

                        // Trailing backslashes are trimmed after shortening, so the quoted folder
                        // arguments end on a name.
                        sBackupPath = Util.GetShortPath(sBackupPath).TrimEnd('\\');
                        sOnlineServicePath = Util.GetShortPath(sOnlineServicePath).TrimEnd('\\');
                        // Keeps a trailing backslash so the executable name can be appended
                        // directly.
                        sOnlinePackagePath = Util.GetShortPath(sBriveDorInstallationPath + "\\");
                        string outputCmd = string.Format("\"{0}{1}\"", sOnlinePackagePath, IB_ID_SQLBACKUPEXE);
                        // Positional layout: mode "1", server, database name in square brackets,
                        // user, password, backup folder, IBCOMMON folder, then the log, error log,
                        // status and trace file names, then three empty quoted arguments. For
                        // database Sales, the third argument is "[Sales]" in quotes.
                        sCmdArgs = string.Format(" {0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10}  \"\" \"\" \"\"", "1", QuoteArgument(sServerName), QuoteArgument("[" + sDbName + "]"), QuoteArgument(sUserName), QuoteArgument(sPassword), QuoteArgument(sBackupPath), QuoteArgument(sOnlineServicePath), strLogName, strErrLog, sStatusFile, strTraceFile);

                        // The password is masked by replacing its quoted form, the exact text
                        // placed in the argument string.
                        objUtil.Write_Trace("SQL Cmdline : " + sCmdArgs.Replace(QuoteArgument(sPassword), "****"));

                        //get the localized time
                        string curjobname = string.Empty;
                        Util.CreateTimeStampFile(ref curjobname);

                        objUtil.Write_Trace("Started backup of database '" + sDbName + "' to '" + sBackupDataPath + "' ");
                        Util.VaultPluginTrace("Started backup of database '" + sDbName + "' to '" + sBackupDataPath + "' ");
                        // In this method, log level 0 marks a start, 1 a completed dump and 2 a
                        // failed one.
                        objUtil.Write_Log(strlogname, "Started backup of database '" + sDbName + "' to '" + sBackupDataPath + "' ", 0);
                        Util.WriteSessionTrace("Started backup of database '" + sDbName + "' to '" + sBackupDataPath + "' ");
                        Util.ExecuteShellforSQLExchange(outputCmd, sCmdArgs, "SQL Server");
                        //a missing dump file is treated as an error
                        if (File.Exists(sBackupDataPath + "\\[" + sDbName + "].dmp"))
                        {
                            // Success is judged only by the dump file in the long-form folder,
                            // such as "D:\Bak\IDSQLBackup\[Sales].dmp" for database Sales.
                            objUtil.Write_Log(strlogname, "Completed backup of database '" + sDbName, 1);
                        }
                        else
                        {
                            objUtil.Write_Log(strlogname, "Error in backup of database '" + sDbName, 2);
                        }
                        // The completion traces are written for failed databases too; only the log
                        // line above differs.
                        objUtil.Write_Trace("Completed backup of database '" + sDbName + "' to '" + sBackupDataPath + "' ");
                        Util.VaultPluginTrace("Completed backup of database '" + sDbName + "' to '" + sBackupDataPath + "' ");
                        Util.WriteSessionTrace("Completed backup of database '" + sDbName + "' to '" + sBackupDataPath + "' ");
                    }
                    //update the vault path with completed status
                    Util.VaultStatus("completed", sBackupPath.Trim() + "\\VaultStatus.txt");
                }
            }
            catch (Exception excp)
            {
                // Any exception stops the loop, so later databases are not attempted, and the
                // method returns false.
                Util.VaultPluginTrace("Error in SQLServerClass.DoSQLBackup: " + excp.ToString());
                return false;
            }
            // Also reached when some dumps failed; those failures are recorded only in the log
            // file.
            return true;
        }

        /// <summary>
        /// Wraps a value in double quotes under the usual Windows argv parsing rules. A run of n
        /// backslashes is copied as n before an ordinary character, becomes 2n+1 before a quote so
        /// the quote stays literal, and becomes 2n at the end so the closing quote is not escaped.
        /// Examples: a"b becomes "a\"b", C:\My Dir\ becomes "C:\My Dir\\", and null or empty
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are held back until the next character decides how many to emit.
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
        #endregion

        #region Public Methods
        /*******************************************************
		*	Method Name:BackupSQLServer
		*	Method Details: User can backup SQL server
		*	Parameters: sServerName
        *               sUserName
        *               sPassword
        *               sBackupPath
        *               lstDataBases
		*	Returns: Nothing
		********************************************************/
        public void BackupSQLServer(string sServerName, string sUserName, string sPassword, string sBackupPath, List<string> lstDataBases)
        {
            try
            {
                // The set is saved before the worker starts, because the worker reads it back by
                // name rather than taking the values directly.
                if (SaveBackupSet(sServerName, sUserName, sPassword, sBackupPath, lstDataBases))
                {
                    // Returns without waiting; completion is only traced. Starting while a
                    // previous backup still runs makes RunWorkerAsync throw
                    // InvalidOperationException, which the catch traces, though the set has
                    // already been saved by then.
                    bShowCompletedMsgBox = true;

                    // Start Backup now
                    bgSQLBackup.RunWorkerAsync(objSqlInst);
                }
            }
            catch (Exception excp)
            {
                Util.VaultPluginTrace("Error in SQLServerClass.BackupSQLServer: " + excp.ToString());
            }
        }

        /*******************************************************
		*	Method Name:SaveBackupSet
		*	Method Details: Saves the SQL server backup set
		*	Parameters: sServerName
        *               sUserName
        *               sPassword
        *               sBackupPath
        *               lstDataBases
		*	Returns: bool
		********************************************************/
        private bool SaveBackupSet(string sServerName, string sUserName, string sPassword, string sBackupPath, List<string> lstDataBases)
        {
            // A null lstDataBases or any other exception makes the method return false.
            try
            {
                // Create SQL Instance
                objSqlInst = new AdvanceBackup.SQLInstance();
                objSqlInst.ServerName = sServerName;
                objSqlInst.Username = sUserName;
                objSqlInst.Password = sPassword;


                // Built exactly as in bgSQLBackup_DoWork so the worker finds this set.
                string sBackupSetName = string.Format("{0}({1})", SQL_BKPSET, objSqlInst.ServerName.Replace("\\", "##"));

                // Write backup setting to XML file
                if (objUtil.WriteBackupSetXML(sBackupSetName, "", Util.BackupSetType.SQL))
                {
                    // Lines are joined with CRLF. For server HOST, user sa, path D:\Bak and
                    // databases Sales and HR, the content is six lines: Server=HOST, Username=sa,
                    // Password= followed by the encrypted text, LocalPath=D:\Bak, Sales and HR,
                    // with the database names carrying no key.
                    string sBackupSetContent = string.Format("Server={0}", objSqlInst.ServerName);
                    sBackupSetContent = string.Format("{0}\r\n{1}", sBackupSetContent, "Username=" + objSqlInst.Username);
                    sBackupSetContent = string.Format("{0}\r\n{1}", sBackupSetContent, "Password=" + Util.EncryptPwd(objSqlInst.Password));
                    sBackupSetContent = string.Format("{0}\r\n{1}", sBackupSetContent, "LocalPath=" + sBackupPath);
                    sBackupSetContent = string.Format("{0}\r\n{1}", sBackupSetContent, string.Join(Environment.NewLine, lstDataBases.ToArray()));

                    // The file goes to the IBCOMMON folder under the local path, named after the
                    // set with "_bkpdata.txt" appended, in UTF-16.
                    string sFileName = objUtil.GetBackupsetFilename(sBackupSetName, "", false);
                    if (!objUtil.WriteFile(string.Format("{0}\\{1}\\{2}\\", Util.GetLocalPath(), "IBCOMMON", ""), sFileName + "_bkpdata.txt", sBackupSetContent, Encoding.Unicode))
                    {
                        Util.VaultPluginTrace("Error while writing backup set.");
                        return false;
                    }
                }
                else
                {
                    Util.VaultPluginTrace("Error while writing backup set.");
                    return false;
                }
            }
            catch (Exception excp)
            {
                Util.VaultPluginTrace("Error in SQLServerClass.SaveBackupSet: " + excp.ToString());
                return false;
            }
            return true;
        }

        /*******************************************************
		*	Method Name:LoadSelectedDMPFiles
		*	Method Details:Loads the selected DMP Files 
		*	Parameters: dmpFile
        *               Servername
        *               Username
        *               Password
		*	Returns: DMPDetails
		********************************************************/
		private AdvanceBackup.DMPDetails LoadSelectedDMPFiles(string dmpFile,string Servername,string Username,string Password)
		{
			// This replaces the shared objSqlInst; a background backup already started keeps the
			// instance it was given.
			try
			{
				objSqlInst = new AdvanceBackup.SQLInstance();
				objSqlInst.ServerName = Servername;
				objSqlInst.Username = Username;
				objSqlInst.Password = Password;

				string Error = string.Empty;
				
				//this concatenation is done becaz we need to find the dmp header details.
                objSqlInst.AppPath = System.Windows.Forms.Application.StartupPath;
				objSqlInst.TraceFile = "SQLAttachTraceFile.txt";
				objSqlInst.OutputLog = "SQLAttachLog.txt";
				objSqlInst.ErrorLog = "SQLErrorAttachFile.txt"; 

				objSqlInst.Error = Error;
				// Database holds the dump file path here, not a database name.
				objSqlInst.Database = dmpFile;
				
                // Any exception, including one from GetFilelistfromfile, yields null.
                return objSqlInst.GetFilelistfromfile();
				
			}
			catch(Exception ex)
			{
                Util.VaultPluginTrace("Error in SQLServerClass.LoadSelectedDMPFiles: " + ex.ToString());
				return null;
			}
		}

        /*******************************************************
		*	Method Name:ParseSQLDMP
		*	Method Details: User can parse SQL dmp file
		*	Parameters: strPath
        *               Servername
        *               Username
        *               Password
		*	Returns: DMPDetails
		********************************************************/
        public AdvanceBackup.DMPDetails ParseSQLDMP(string strPath,string Servername,string Username,string Password)
        {
            // LoadSelectedDMPFiles already catches its own errors, so null here means the dump
            // details could not be read.
            try
            {
                // Get and Display DMP file Details
                return LoadSelectedDMPFiles(strPath,Servername,Username,Password);
            }
            catch (Exception excp)
            {
                Util.VaultPluginTrace("Error in SQLServerClass.ParseSQLDMP: " + excp.ToString());
                return null;
            }
        }

		  /*******************************************************
		  *	Method Name   :  ReadErrorfile
		  *	Method Details:  To read the error present in the sql error log file.
		  *	Parameters    :  path
		  *	Returns       :  bool
		  ********************************************************/
        private bool ReadErrorfile(string path)
        {
            // Starts as success and stays true if reading the file throws, because the catch only
            // traces.
            bool blnIsSuccess = true;
            try
            {
                string SSrcFilePath = "\\SQLRestoreError.txt";
                string strLog = string.Empty;

                using (StreamReader SrErrorfile = new StreamReader(path))
                {
                    strLog = SrErrorfile.ReadToEnd();
                    SrErrorfile.Close();
                }

                // More than one character counts as an error, so an empty or one-character file
                // counts as success. The text is appended to SQLRestoreError.txt in IBCOMMON,
                // where errors from every database in one RestoreDB run collect.
                if (strLog.Length > 1)
                {
                    blnIsSuccess = false;
                    using (StreamWriter SwErrorfile = new StreamWriter(Util.GetLocalPath() + "\\IBCOMMON\\" + SSrcFilePath, true))
                    {
                        SwErrorfile.Write(strLog);
                        SwErrorfile.Close();
                    }
                }
            }

            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLServerClass.ReadErrorfile: " + ex.ToString());
            }
            return blnIsSuccess;
        }

        /*******************************************************
		*	Method Name   :  RestoreDB
		*	Method Details:  User can restore SQL db
		*	Parameters    :  sServerName
        *                    sUserName
        *                    sPassword
        *                    dmpDetailsList
        *                    DbCollection
		*	Returns       :  List of restore status
		********************************************************/
        public List<AdvanceBackup.SQLRestoreStatus> RestoreDB(string sServerName,
                                                                 string sUserName, string sPassword, 
                                                                 List<AdvanceBackup.DMPDetails> dmpDetailsList, List<string> DbCollection)
        {
            try
            {
                string sPath = string.Empty;
                string sOnlyCmdArgs = string.Empty;
                string strstatus = "SQLAttachStatus.txt";
                string SSrcFilePath = "\\SQLRestoreError.txt";
                string strTrace = "SQLAttachTraceFile.txt";
                string strlogname = "SQLAttachLog.txt";
                string strErrLog = "SQLErrorAttachFile.txt";

                List<AdvanceBackup.SQLRestoreStatus> oSQlStatus = new List<AdvanceBackup.SQLRestoreStatus>();

                string strFolder = Util.GetLocalPath() + "IBCOMMON";

                // Clears the collected error text and the helper's error log left by an earlier
                // restore.
                Util.Delete(false, strFolder + "\\" + SSrcFilePath);
                Util.Delete(false, strFolder + "\\" + strErrLog);

                string sBriveDorInstallationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                string exePath = sBriveDorInstallationPath + "\\";

                int k = 0;
                // For every selected file, all details are scanned. Each case-insensitive match on
                // the full dump path adds one status, so a file with no matching details gets no
                // entry and a duplicated detail gets two.
                for (k = 0; k < DbCollection.Count; k++)
                {
                    string dbFile = DbCollection[k];

                    for (int j = 0; j < dmpDetailsList.Count; j++)
                    {
                        AdvanceBackup.DMPDetails dmpDetails;
                        dmpDetails = dmpDetailsList[j];
                        if (dbFile.ToLower() == dmpDetails.sDMPName.ToLower())
                        {
                            int intIndex = 0;
                            string sDumpDbName = string.Empty;
                            string sRstLogPath = string.Empty, sRstDataPath = string.Empty;
                            string sDMPDataPath = string.Empty, sDMPLogPath = string.Empty;

                            // Splits the dump path: "D:\Bak\IDSQLBackup\[Sales].dmp" gives folder
                            // "D:\Bak\IDSQLBackup" and name "[Sales]". A path without a backslash
                            // makes Substring throw, and the outer catch then returns null for the
                            // whole call.
                            intIndex = dbFile.LastIndexOf('\\');
                            sPath = dbFile.Substring(0, intIndex);
                            sDumpDbName = dbFile.Substring(intIndex + 1);
                            sDumpDbName = sDumpDbName.Replace(".dmp", "");

                            //Generate different command line arugument based on different condition
                            if (!string.IsNullOrEmpty(dmpDetails.sRstLogPath))
                                sRstLogPath = dmpDetails.sRstLogPath.Substring(0, dmpDetails.sRstLogPath.LastIndexOf('\\'));

                            if (!string.IsNullOrEmpty(dmpDetails.sRstDataPath))
                                sRstDataPath = dmpDetails.sRstDataPath.Substring(0, dmpDetails.sRstDataPath.LastIndexOf('\\'));

                            if (!string.IsNullOrEmpty(dmpDetails.sDMPDataPath))
                                sDMPDataPath = dmpDetails.sDMPDataPath.Substring(0, dmpDetails.sDMPDataPath.LastIndexOf('\\'));

                            if (!string.IsNullOrEmpty(dmpDetails.sDMPLogPath))
                                sDMPLogPath = dmpDetails.sDMPLogPath.Substring(0, dmpDetails.sDMPLogPath.LastIndexOf('\\'));

                            //check the destination db file is same as in the db file, then no need to create a new short dump file
                            if ((sDumpDbName.ToLower() == dmpDetails.sRstDataBaseName.ToLower()) && (sDMPDataPath.ToLower() == sRstDataPath.ToLower()) && (sDMPLogPath.ToLower() == sRstLogPath.ToLower()) || (string.IsNullOrEmpty(sDMPDataPath)) || (string.IsNullOrEmpty(sDMPLogPath)))
                            {
                                sOnlyCmdArgs = "2 " + QuoteArgument(sServerName) + " " + QuoteArgument(dmpDetails.sRstDataBaseName) + " " + QuoteArgument(sUserName) + " " + QuoteArgument(sPassword) + " " + QuoteArgument(sPath) + " " + QuoteArgument(strFolder) + " " + strlogname + " " + strErrLog + " " + strstatus + " " + strTrace + " " + '"' + '"' + " " + '"' + '"' + " " + '"' + '"';
                            }
                            else
                            {
                                if (sRstDataPath.EndsWith("\\"))
                                    sRstDataPath = sRstDataPath.Substring(0, sRstDataPath.LastIndexOf("\\"));

                                if (sRstLogPath.EndsWith("\\"))
                                    sRstLogPath = sRstLogPath.Substring(0, sRstLogPath.LastIndexOf("\\"));

                                sOnlyCmdArgs = "5 " + QuoteArgument(sServerName) + " " + QuoteArgument(sDumpDbName) + " " + QuoteArgument(sUserName) + " " + QuoteArgument(sPassword) + " " + QuoteArgument(sPath) + " " + QuoteArgument(strFolder) + " " + strlogname + " " + strErrLog + " " + strstatus + " " + strTrace + " " + QuoteArgument(dmpDetails.sRstDataBaseName) + " " + QuoteArgument(sRstDataPath) + " " + QuoteArgument(sRstLogPath);
                            }

                            string strRestoreErrorFile = "";
                            strRestoreErrorFile = strFolder + "\\SQLErrorAttachFile.txt";
                            // Deleted before each helper run so its presence afterwards belongs to
                            // this database only; it is the same file named by strErrLog.
                            Util.Delete(false, strRestoreErrorFile);

                            // An empty password is not masked, because its quoted form "" would
                            // also match the three empty trailing arguments of mode 2.
                            Util.VaultPluginTrace("SQL Restore cmd args: " + (string.IsNullOrEmpty(sPassword) ? sOnlyCmdArgs : sOnlyCmdArgs.Replace(QuoteArgument(sPassword), "\"****\"")));
                            // A local instance shadowing the field, so restoring leaves objSqlInst
                            // as it was.
                            AdvanceBackup.SQLInstance objSqlInst = new AdvanceBackup.SQLInstance();
                            // Lets pending window messages be handled before the helper is
                            // launched.
                            System.Windows.Forms.Application.DoEvents();
                            objSqlInst.ShellExecuteforSQlExchange(exePath + IB_ID_SQLBACKUPEXE, sOnlyCmdArgs);

                            bool blnExeSucess = true;
                            if (File.Exists(strRestoreErrorFile))
                            {
                                blnExeSucess = ReadErrorfile(strRestoreErrorFile);
                            }
                            //update status for each db
                            AdvanceBackup.SQLRestoreStatus stSQLStatus = new AdvanceBackup.SQLRestoreStatus();
                            // The status reports the full dump path, not the database name.
                            stSQLStatus.DBName = dbFile;
                            // Failed only when the error file existed and held more than one
                            // character.
                            if (blnExeSucess == true)
                            {
                                stSQLStatus.Status = "Completed";
                            }
                            else
                            {
                                stSQLStatus.Status = "Failed";
                            }

                            oSQlStatus.Add(stSQLStatus);
                            
                        }
                    }

                }

                // Statuses come in selection order; on any exception null is returned and the
                // entries gathered so far are lost.
                return oSQlStatus;
            }
            catch (Exception excp)
            {
                Util.VaultPluginTrace("Error in SQLServerClass.RestoreDB: " + excp.ToString());
                return null;
            }
        }

        #endregion
    }
}
