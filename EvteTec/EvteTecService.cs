/*
 * At service start, reads a folder path from a text file beside the executable and loads SQL
 * Server connection settings from SQLAuthInput.xml in that folder. It then lists the server's
 * databases through AdvBackupInterfaces and writes each database's name and size to sqlOutput.txt
 * in the same folder. All the work runs once inside OnStart, and any exception is caught, so the
 * service still starts. OnStop does nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using CalmeFen;
using CalmeFen.SQLServer;

namespace EvteTec
{
    public partial class EvteTecService : ServiceBase
    {
        public EvteTecService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                string localPath = GetLocalPath();
                // Trailing backslashes are trimmed so the appended file names do not get a doubled
                // separator. An empty local path yields "\SQLAuthInput.xml".
                string localPartPath = localPath.TrimEnd('\\');
                string filePath = localPartPath + "\\SQLAuthInput.xml";

                DataSet ds = new DataSet();
                ds.ReadXml(filePath);

                string serverName = string.Empty;
                string authtype = string.Empty;
                string username = string.Empty;
                string password = string.Empty;

                // Only the first row of the first table is read. Columns are matched by exact
                // name, and any missing setting stays an empty string.
                for (int cnt = 0; cnt < ds.Tables[0].Columns.Count; cnt++)
                {
                    if (ds.Tables[0].Columns[cnt].ToString() == "Servername")
                    {
                        serverName = ds.Tables[0].Rows[0][cnt].ToString();
                    }
                    else if(ds.Tables[0].Columns[cnt].ToString() == "Authtype") 
                    {
                        authtype = ds.Tables[0].Rows[0][cnt].ToString();
                    }
                    else if (ds.Tables[0].Columns[cnt].ToString() == "Username")
                    {
                        username = ds.Tables[0].Rows[0][cnt].ToString();
                    }
                    else if (ds.Tables[0].Columns[cnt].ToString() == "Password")
                    {
                        password = ds.Tables[0].Rows[0][cnt].ToString();
                    }
                }

                // A value of "0" means no value, so a username of "0" is sent as "".
                if (username == "0")
                {
                    username = "";
                }
                if (password == "0")
                {
                    password = "";
                }

                // Any Authtype other than "0" selects SSO authentication, including an empty value
                // from a missing column.
                bool isSSOAuth = authtype != "0";

                //Retrieving databases
                AdvBackupInterfaces advInterfaces = new AdvBackupInterfaces();
                advInterfaces.LoadSQLServer();

                List<DatabaseDetail> dbList = advInterfaces.ConnectToSQLServer(serverName, isSSOAuth, username, password);
                // A null or empty list writes nothing, so an earlier sqlOutput.txt is left as it
                // was.
                if (dbList != null && dbList.Count > 0)
                {
                    string tmpPath = localPartPath + "\\sqlOutput.txt";
                    StringBuilder strBuilder = new StringBuilder(200);
                    // Databases A (size 10) and B (size 20) give "A|10|B|20|", with a trailing
                    // separator and no newlines.
                    foreach (DatabaseDetail db in dbList)
                    {
                        strBuilder.Append(db.Name);
                        strBuilder.Append("|");
                        strBuilder.Append(db.Size);
                        strBuilder.Append("|");
                    }

                    try
                    {
                        File.WriteAllText(tmpPath, strBuilder.ToString());
                    }
                    catch (Exception)
                    {
                        //do nothing
                    }
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        protected override void OnStop()
        {
        }

        /// <summary>
        /// Returns the whole text of IBLocalAppPath.txt, used as-is. If the file is missing or
        /// can't be read, it returns an empty string.
        /// </summary>
        private string GetLocalPath()
        {
            string localAppDataDir = string.Empty;
            string appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\IBLocalAppPath.txt";

            try
            {
                if (File.Exists(appPath))
                {
                    localAppDataDir = File.ReadAllText(appPath);
                }
            }
            catch
            {
                localAppDataDir = string.Empty;
            }
            return localAppDataDir;
        }
    }
}
