/*
 * Plain data holders. DMPDetails pairs a dump's recorded data and log file names and paths with
 * the names and paths chosen for restoring it. SQLRestoreStatus pairs a database name with a
 * status text.
 */
namespace AdvanceBackup
{
    public class DMPDetails
    {
        public string sDMPName;
        public string sDMPDataName;
        public string sDMPLogName;
        public string sDMPDataPath;
        public string sDMPLogPath;
        public string sRstDataName;
        public string sRstLogName;
        public string sRstDataPath;
        public string sRstLogPath;
        public string sRstDataBaseName;
    }
     public class SQLRestoreStatus
    {
        public string DBName;
        public string Status;
    }
}
