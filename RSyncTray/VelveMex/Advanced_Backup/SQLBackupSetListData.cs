namespace VelveMex.Advanced_Backup
{
    /// <summary>
    /// Row model for one SQL Server backup set in SQLBackupSetView. The Exchange set rows already
    /// carry exactly the members the SQL list binds and sets, so the SQL row is that class by its
    /// own name.
    /// </summary>
    public class SQLBackupSetListData : ExchangeBackupSetListData
    {
    }
}
