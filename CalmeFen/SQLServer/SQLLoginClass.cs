/*
 * Checks a SQL Server login and lists its databases. LoadSQLLogin lists local instances.
 * ConnectToSQLServer validates input, sets up a fresh SQLInstance with fixed log file names, calls
 * the native lister and parses its output into DatabaseDetail records. The current SQLInstance,
 * the error text and the error-file path persist between calls, and ConnectToServer reuses them.
 * Failure paths write a message to SQLLoginError.txt in the local path and return null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CalmeFen.SQLServer
{
    public class SQLLoginClass
    {
        #region Fields
        /// <summary>
        /// Holds the sql instance details.
        /// </summary>
        private AdvanceBackup.SQLInstance objSqlInst;

        /// <summary>
        /// Holds the Error Description.
        /// </summary>
        private string sError = string.Empty;

        /// <summary>
        /// Holds the path of the error file.
        /// </summary>
        private string errorFile = string.Empty;
        #endregion Fields
        #region Constructor
        public SQLLoginClass()
        {
        }
        #endregion Constructor

        /// <summary>
        /// To load the SQlServer login.
        /// </summary>
        public string[] LoadSQLLogin()
        {
            try
            {
                // Replaces any instance from an earlier call, so afterwards the SQLInstance
                // property refers to this new, unconfigured object.
                objSqlInst = new AdvanceBackup.SQLInstance();
                String AppPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                Util IDUtil = new Util(Util.GetLocalPath(), AppPath); ;
                // Returns the local instances listed in the registry. Null comes back only if
                // building the instance or resolving the assembly path throws.
                return objSqlInst.GetSQLInstances();
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLLoginClass.LoadSQLLogin: " + ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// This would connect to the specified server and retrieves the database which is in that particular server.
        /// </summary>
        private void ConnectToServer()
        {
            try
            {
                // Reuses the instance set up by ConnectToSQLServer when there is one. A fresh
                // instance has no server, credentials or file names set.
                if (objSqlInst == null)
                {
                    objSqlInst = new AdvanceBackup.SQLInstance();
                }
                objSqlInst.GetDatabaseFromDLL();
                if (string.IsNullOrEmpty(objSqlInst.Error))
                {

                    // A leftover error file wins: its text goes into sError and the database list
                    // is not read. errorFile is set only by ConnectToSQLServer; while it is empty
                    // the file check is false.
                    if (System.IO.File.Exists(errorFile))
                    {
                        System.IO.StreamReader objErrorReader = new System.IO.StreamReader(this.errorFile);
                        if (objErrorReader != null)
                        {
                            sError = objErrorReader.ReadToEnd();
                            objErrorReader.Close();
                        }
                    }
                    else
                    {
                        // get the database list.
                        Databases = objSqlInst.GetDatabaseList();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLLoginClass.ConnectToServer: " + ex.ToString());
            }
        }

        /// <summary>
        /// Holds the Datbases.
        /// </summary>
        private List<DatabaseDetail> Databases { get; set; }

        /// <summary>
        /// Null until LoadSQLLogin or ConnectToSQLServer creates an instance, then the one created
        /// last.
        /// </summary>
        public AdvanceBackup.SQLInstance SQLInstance
        {
            get
            {
                return this.objSqlInst;
            }
        }

        /// <summary>
        /// Returns the parsed database list. It returns null for an empty server name, missing SQL
        /// credentials, a failed native call or an empty result. With bSQLAuth false, the user and
        /// password are not checked and are passed on as given.
        /// </summary>
        public List<DatabaseDetail> ConnectToSQLServer(string sServerName, bool bSQLAuth, string sUsername, string sPassword)
        {
            try
            {
                if (string.IsNullOrEmpty(sServerName))
                {
                    Util.VaultPluginTrace("SQL Server name should not be empty.");
                    return null;
                }
                if (bSQLAuth)
                {
                    if (string.IsNullOrEmpty(sUsername))
                    {
                        Util.VaultPluginTrace("Username should not be empty.");
                        return null;
                    }
                    if (string.IsNullOrEmpty(sPassword))
                    {
                        Util.VaultPluginTrace("Password should not be empty.");
                        return null;
                    }
                }
                // State from any earlier call is cleared and a new instance is created, so each
                // call starts fresh.
                sError = string.Empty;
                Databases = null;
                objSqlInst = new AdvanceBackup.SQLInstance();
                objSqlInst.ServerName = sServerName;
                objSqlInst.Username = sUsername;
                objSqlInst.Password = sPassword;
                objSqlInst.TraceFile = "SQLTraceFile.txt";
                objSqlInst.ErrorLog = "SQLError.txt";
                objSqlInst.OutputLog = "SQLDBList.txt";
                objSqlInst.Error = sError;
                // AppPath ends in a backslash because GetDatabaseList appends OutputLog to it
                // directly.
                objSqlInst.AppPath = objSqlInst.LocalAppPath + "\\";
                errorFile = string.Format("{0}{1}", objSqlInst.AppPath, objSqlInst.ErrorLog);
                string tracefile = string.Format("{0}{1}", objSqlInst.AppPath, objSqlInst.TraceFile);
                string outputlogfile = string.Format("{0}{1}", objSqlInst.AppPath, objSqlInst.OutputLog);
                // Deleting these three files first stops output left by an earlier run from being
                // parsed as this run's result.
                Util.Delete(false, errorFile);
                Util.Delete(false, tracefile);
                Util.Delete(false, outputlogfile);

                bool isSucceeded = objSqlInst.GetDatabaseFromDLL();

                if (!string.IsNullOrEmpty(sError))
                {
                    try
                    {
                        // Each failure path deletes and then rewrites SQLLoginError.txt, so the
                        // file holds only the latest message. A failed delete is ignored and the
                        // write is still tried.
                        if (System.IO.File.Exists(Util.GetLocalPath() + "SQLLoginError.txt"))
                        {
                            System.IO.File.Delete(Util.GetLocalPath() + "SQLLoginError.txt");
                        }
                    }
                    catch
                    {
                    }
                    Util IDUtil = new Util("", "");
                    IDUtil.WriteFile(Util.GetLocalPath(), "SQLLoginError.txt", sError, Encoding.ASCII);
                    Util.VaultPluginTrace(sError);
                    return null;
                }

                if (!isSucceeded)
                {
                    // A fixed message is written here because the native call reports only true or
                    // false.
                    string sSQLError = "[Microsoft][ODBC SQL Server Driver][Shared Memory] SQL Server does not exist or access denied.";
                    try
                    {
                        if (System.IO.File.Exists(Util.GetLocalPath() + "SQLLoginError.txt"))
                        {
                            System.IO.File.Delete(Util.GetLocalPath() + "SQLLoginError.txt");
                        }
                    }
                    catch
                    {
                    }

                    Util IDUtil = new Util("", "");
                    IDUtil.WriteFile(Util.GetLocalPath(), "SQLLoginError.txt", sSQLError, Encoding.ASCII);
                    return null;
                }

                if (string.IsNullOrEmpty(objSqlInst.Error))
                {
                    // If the native lister left an error file, its text replaces sError and
                    // Databases stays null, which leads to the generic message below.
                    if (System.IO.File.Exists(errorFile))
                    {
                        System.IO.StreamReader objErrorReader = new System.IO.StreamReader(this.errorFile);
                        if (objErrorReader != null)
                        {
                            sError = objErrorReader.ReadToEnd();
                            objErrorReader.Close();
                        }
                    }
                    else
                    {
                        // get the database list.
                        Databases = objSqlInst.GetDatabaseList();
                    }
                }

                // Both a null list and an empty one end up here. This message is traced as well as
                // written, unlike the path for a false return.
                if (Databases == null || Databases.Count <= 0)
                {
                    string sSQLError = "Unable to retrieve the database details. Ensure that you have given 'sysadmin' role to the NT AUTHORITY\\SYSTEM or the BUILTIN\\Administrators group in your SQL Server.";
                    Util.VaultPluginTrace(sSQLError);
                    try
                    {
                        if (System.IO.File.Exists(Util.GetLocalPath() + "SQLLoginError.txt"))
                        {
                            System.IO.File.Delete(Util.GetLocalPath() + "SQLLoginError.txt");
                        }
                    }
                    catch
                    {
                    }
                    Util IDUtil = new Util("", "");
                    IDUtil.WriteFile(Util.GetLocalPath(), "SQLLoginError.txt", sSQLError, Encoding.ASCII);
                    return null;
                }
                return Databases;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in SQLLoginClass.ConnectToServer: " + ex.ToString());
                return null;
            }
        }
    }
}
