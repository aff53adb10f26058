/*
 * Holds one database's name and size as text, parsed by SQLInstance.GetDatabaseList.
 */
namespace CalmeFen.SQLServer
{
    public class DatabaseDetail
    {
        public string Name { get; set; }
        public string Size { get; set; }
    }
}
