using System.Collections;
using System.Collections.Generic;
using System.IO;
using CalmeFen.ExchServer;
using CalmeFen.SQLServer;

namespace CalmeFen
{
    /// <summary>
    /// The front class the tray, AdvBackup and EvteTec call: each member hands over to the SQL
    /// Server or Exchange class that does the work.
    /// </summary>
    public class AdvBackupInterfaces
    {
        // LoadSQLServer and ConnectToSQLServer share one login object.
        private SQLLoginClass objSQLLogin = new SQLLoginClass();

        public string[] LoadSQLServer()
        {
            return objSQLLogin.LoadSQLLogin();
        }

        public List<DatabaseDetail> ConnectToSQLServer(string sServerName, bool bSQLAuth, string sUsername, string sPassword)
        {
            return objSQLLogin.ConnectToSQLServer(sServerName, bSQLAuth, sUsername, sPassword);
        }

        /// <summary>The callers show the store list, so it is loaded for display.</summary>
        public Hashtable LoadExchangeServer(bool bBackup, string sPath)
        {
            return new ExchClass().LoadExchange(bBackup, sPath, true);
        }

        public Hashtable LoadExchBrickServer()
        {
            return new ExchBrickClass().LoadExchBrick(true);
        }

        public void RestoreExchBrickServer(string sPstFile, string SelNodeFullPath, string SelectedNodeText)
        {
            new ExchBrickClass().RestoreExchBrick(sPstFile, SelNodeFullPath, SelectedNodeText);
        }

        /// <summary>
        /// Backs up the Exchange stores listed in sRefFile (the backup set text) to sPath. The
        /// backup runs in the background and ends by writing "completed" ("completed error" when it
        /// fails) to sPath\BriveDorExchBackupset\VaultStatus.txt (2010/2013; the 2000-2007 tools
        /// get their own subfolder the same way).
        /// </summary>
        public void BackupExchangeServer(string sPath, string sRefFile)
        {
            new ExchClass().BackupExchange(File.ReadAllText(sRefFile), sPath);
        }
    }
}
