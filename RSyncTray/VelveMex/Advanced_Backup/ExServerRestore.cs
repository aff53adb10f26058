namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// The full-server Exchange restore. It is the restore view of SQLRestore.xaml (whose
    /// backup location, Exchange database list and restore location were made for it) in its
    /// Exchange form; see SQLRestore.
    /// </summary>
    public class ExServerRestore : SQLRestore
    {
        public ExServerRestore(bool IsEdit, string Backupsetname) : base(IsEdit, Backupsetname)
        {
        }
    }
}
