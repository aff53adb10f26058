/*
 * Wraps one CSSqliteDatabase and the path it was opened from. OpenDB checks that the file exists
 * first, so sqlite3_open cannot create a new empty database at a wrong path, and keeps the path
 * only if opening returns LDB_NOERROR. ExecuteQuery runs only while that file still exists.
 */
using SqliteDatabase;
namespace SqliteDatabase
{
    public class DBWrapper
    {
        private CSSqliteDatabase mDB;
        private string mDBPath;
        public DBWrapper()
        {
            mDB = new CSSqliteDatabase();
            mDBPath = string.Empty;
        }
        
        public bool IsDBExists(string strDbPath)
        {
            if (System.IO.File.Exists(strDbPath))
                return true;
            else
                return false;
        }

        public bool OpenDB(string strDbPath)
        {
            if (IsDBExists(strDbPath))
            {
                if (mDB.OpenDataBase(strDbPath) == DBConstants.LDB_NOERROR)
                {
                    mDBPath = strDbPath;
                    return true;
                }
            }
            return false;
        }

        public SqliteQueryResult ExecuteQuery(string strQuery)
        {
            if (IsDBExists(mDBPath))
                return mDB.ExecuteQuery(strQuery);

            // Returns null, not an empty result, when no database file was opened or the file has
            // gone.
            return null;
        }

        public void CloseDB()
        {
            mDB.CloseDataBase();
        }
    }
}
