using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace SqliteDatabase
{
    /// <summary>
    /// Internal Use Only
    /// </summary>
    internal class CSSqliteDatabase
    {
        //current error string
        private string strLastError;

        //handle to database
        private IntPtr m_DB;

        //internal function to compile statement
        private IntPtr Compile(string query)
        {
            // Only the first SQL statement in query is compiled; remainder points at any text
            // after it and is not used.
            IntPtr remainder = IntPtr.Zero;
            IntPtr stmt = IntPtr.Zero;
            // The length passed is the UTF-8 byte count, not string.Length, e.g. 5 for "café". If
            // compilation fails, stmt is left as a zero pointer.
            IntPtr ptrQuery = StringToPointer(query);
            SqliteDefinitions.sqlite3_prepare_v2(m_DB, ptrQuery, GetPointerLength(ptrQuery), out stmt, out remainder);
            // The statement keeps its own copy of the text, so the native copy is freed here.
            Marshal.FreeHGlobal(ptrQuery);
            return stmt;
        }

        /// <summary>
        /// Check table and DataBase Schema
        /// returns -1 if the sqlite_master table is corrupt or the table cannot be read
        /// returns the number of matching tables for the existence check
        /// </summary>
        /// <param name="tableName">Table name to check</param>
        /// <param name="nCheckExtraColumn">1 for table existence check, 2 for number of columns check</param>
        /// <returns>-1, the table count or 1</returns>
        public int TableExists(string tableName, int nCheckExtraColumn)
        {
            string strSql = string.Empty;
            int nColCntofTableInSchema = -1;
            SqliteQueryResult sqlResult = null;

            // Mode 1 counts the sqlite_master rows naming this table: 0 means absent, 1 means
            // present.
            if (nCheckExtraColumn == 1)
            {
                // Single quotes are doubled so a name like a'b stays inside the string literal. A
                // null name is searched as an empty name.
                strSql = "select count(*) from sqlite_master where type ='table' and name ='" + (tableName ?? string.Empty).Replace("'", "''") + "';";
                sqlResult = ExecuteQuery(strSql);

                // count(*) always yields one row, so no row and no columns can only mean the query
                // failed. That case is treated as a damaged schema.
                if ((sqlResult.EOF()) && (sqlResult.FieldsCount < 1))
                {
                    sqlResult.FinalizeStmt();
                    return -1;//Corrupt the DB and delete it
                }

                // Read before FinalizeStmt, because column text is no longer valid once the
                // statement is finalized.
                string strCount = sqlResult.GetFieldValue(0);

                sqlResult.FinalizeStmt();

                return Convert.ToInt32(strCount);
            }
            else if (nCheckExtraColumn == 2)
            {
                // Double quotes are doubled to form one quoted identifier, e.g. my"tab becomes
                // "my""tab".
                string quotedName = "\"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
                // The select is run only to learn the column count. Its rows are never read.
                strSql = "select * from " + quotedName + ";";
                sqlResult = ExecuteQuery(strSql);

                // Zero columns means the table is missing or the select failed to compile.
                if (sqlResult.FieldsCount < 1)
                {
                    sqlResult.FinalizeStmt();
                    return -1;
                }

                // A table with exactly this many columns lacks BKSET_LMD and SYNC_DATE, and both
                // are then appended.
                if (tableName.CompareTo("FILE_TABLE_TEMP") == 0)
                    nColCntofTableInSchema = 7;
                else
                    nColCntofTableInSchema = 6;

                // After the two columns are added, the count no longer matches (6 becomes 8), so
                // the upgrade runs at most once per table.
                if (sqlResult.FieldsCount == nColCntofTableInSchema)
                {
                    sqlResult.FinalizeStmt();
                    // DEFAULT 'NA' also fills every existing row. ALTER returns no rows, so
                    // ExecuteQuery reports done and gives back an owned statement.
                    strSql = string.Format("ALTER TABLE {0} ADD COLUMN BKSET_LMD char(50) DEFAULT 'NA';", quotedName);
                    sqlResult = ExecuteQuery(strSql);
                    sqlResult.FinalizeStmt();

                    strSql = string.Format("ALTER TABLE {0} ADD COLUMN SYNC_DATE char(50) DEFAULT 'NA';", quotedName);
                    sqlResult = ExecuteQuery(strSql);
                    sqlResult.FinalizeStmt();

                    return 1;
                }
                sqlResult.FinalizeStmt();
            }
            // Mode 2, and any mode other than 1 or 2, reports 1 when nothing failed.
            return 1;
        }

        /// <summary>
        /// Execute all DMLs commands to db with out the result
        /// </summary>
        /// <param name="query">Query string to be executed</param>
        /// <returns>Returns the DBResult instance</returns>
        public DBResult ExecuteDML(string query)
        {
            IntPtr ptrError = IntPtr.Zero;
            int nErrorCode = -1;
            DBResult dbResult = null;
            bool bIsSuccess = false;
            try
            {
                // A zero handle means no open database. It is reported as 21, SQLite's misuse
                // code, without calling into the library.
                if (m_DB != IntPtr.Zero)
                {
                    //execute the update command
                    IntPtr ptrQuery = StringToPointer(query);
                    nErrorCode = SqliteDefinitions.sqlite3_exec(m_DB, ptrQuery, IntPtr.Zero, IntPtr.Zero,
                        out ptrError);
                    Marshal.FreeHGlobal(ptrQuery);

                    //check for errors
                    if (nErrorCode == 0)
                    {
                        bIsSuccess = true;
                        // On success the code field carries the rows changed by the last INSERT,
                        // UPDATE or DELETE, not a status.
                        nErrorCode = SqliteDefinitions.sqlite3_changes(m_DB);
                    }
                    else
                    {
                        //error occurred
                        bIsSuccess = false;
                        // The error text is allocated by SQLite and is not read here.
                        SqliteDefinitions.sqlite3_free(ptrError);
                        // Every SQLite failure collapses to 1, the generic exception code, and the
                        // message is left empty.
                        nErrorCode = 1;
                    }
                }
                else
                {
                    nErrorCode = 21;
                    bIsSuccess = false;
                }

                dbResult = new DBResult(nErrorCode, string.Empty, bIsSuccess);
            }
            catch (Exception e)
            {
                // Failures in the call itself, such as a missing native library, also come back as
                // code 1 with the exception text.
                dbResult = new DBResult(1, e.Message, false);
            }
            return dbResult;
        }

        /// <summary>
        /// Returns the first row of the SQL query
        /// </summary>
        /// <param name="query">Query string to be executed</param>
        /// <returns>Returns the DB Result</returns>
        public SqliteQueryResult ExecuteQuery(string query)
        {
            int result = -1;
            //compile the statemnet into a VM
            IntPtr stmt = Compile(query);

            //execute the SQL statement
            result = SqliteDefinitions.sqlite3_step(stmt);

            // The statement is stepped once here, so the first row is already current on return.
            // 100 means a row is available and 101 means no rows.
            bool eof = (result == 101 ? true : (result == 100 ? false : true));//EOF = Done
            // Only these two codes keep the statement alive. Ownership passes to
            // SqliteQueryResult, which must have FinalizeStmt called.
            if (result == 101 || result == 100)//nResult == 100 - row avialable
            {
                return new SqliteQueryResult(m_DB, stmt, eof);
            }
            else
            {
                //an error occured while executing the SQL
                result = SqliteDefinitions.sqlite3_finalize(stmt);
                IntPtr pError = SqliteDefinitions.sqlite3_errmsg(m_DB);
                RSyncTray.LogWriter.MakeLogEntry("[Exception- ExecuteQuery][ " + System.DateTime.Now.ToString() + " ] [" + PointerToString(pError) + "]");
                // After any other code the statement is already finalized, and callers see EOF
                // true with FieldsCount 0.
                return new SqliteQueryResult();
            }
        }

        /// <summary>
        /// execute given query and return the integer value
        /// </summary>
        /// <param name="query">Query</param>
        /// <returns>Integer value</returns>
        public int ExecuteScalar(string query)
        {
            SqliteQueryResult queryResult = ExecuteQuery(query);

            // An empty result returns 0, so a stored 0 cannot be told apart from no row.
            if (!queryResult.EOF())
            {
                // Read before FinalizeStmt, because column text is no longer valid once the
                // statement is finalized.
                string strValue = queryResult.GetFieldValue(0);
                queryResult.FinalizeStmt();
                // int.Parse throws for NULL, which reads as "", and for non-integer text, e.g.
                // "2.5".
                return int.Parse(strValue);
            }
            queryResult.FinalizeStmt();
            return 0;
        }

        /// <summary>
        /// Must call to close the database object
        /// </summary>
        /// <returns>Close function result</returns>
        public int CloseDataBase()
        {
            try
            {
                // sqlite3_close fails with busy while statements remain unfinalized. In that case
                // the handle is kept so the close can be retried.
                int nResult = SqliteDefinitions.sqlite3_close(m_DB);
                if (nResult == 0)
                {
                    // Zeroing the handle makes ExecuteDML report 21 instead of using a closed
                    // connection.
                    m_DB = IntPtr.Zero;
                }
                else
                {
                    LastError = PointerToString(SqliteDefinitions.sqlite3_errmsg(m_DB));
                }
                return nResult;
            }
            catch(Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// GetLastError will return the last error; if none then NULL
        /// </summary>
        /// <returns>Last Error</returns>
        public string GetLastError()
        {
            if (strLastError != null)
                return strLastError;

            return null;
        }

        /// <summary>
        /// LastError accepts a string value
        /// </summary>
        public string LastError
        {
            get { return strLastError; }
            set
            {
                strLastError = value;
            }
        }


        /// <summary>
        /// LastError accepts a string value
        /// </summary>
        public int SetLastError(string lastErr)
        {
            strLastError = lastErr;
            return 1;
        }

        /// <summary>
        /// Open the Database
        /// </summary>
        /// <param name="databasePath">Database Path</param>
        /// <returns>Open result OK(0)/NOT_OK</returns>
        public int OpenDataBase(string databasePath)
        {
            int result = 0;
            try
            {
                // sqlite3_open usually hands back a handle even on failure, which is used here
                // only to read the error text.
                IntPtr ptrPath = StringToPointer(databasePath);
                result = SqliteDefinitions.sqlite3_open(ptrPath, out m_DB);
                // The connection keeps its own copy of the path, so the native copy is freed here.
                Marshal.FreeHGlobal(ptrPath);
                if (result != 0)
                {
                    LastError = PointerToString(SqliteDefinitions.sqlite3_errmsg(m_DB));
                }
            }
            catch (Exception excp)
            {
                RSyncTray.LogWriter.MakeLogEntry("[Exception- OpenDataBase][ " + System.DateTime.Now.ToString() + " ] [" + excp.ToString() + "]");
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// specifies whether or not the class is ready for commands
        /// </summary>
        public int Initialised
        {
            get { return initialised; }
            set { initialised = value; }
        }

        /// <summary>
        /// Do not increment nor decrement
        /// </summary>
        private int initialised = 0;

        /// <summary>
        /// Create a statement
        /// </summary>
        /// <param name="query">Query string to be excuted</param>
        /// <returns>Returns statement result</returns>
        public SqliteStatement CompileStatement(string query)
        {
            CheckDB();

            // A failed compile is wrapped as a zero statement pointer without an error.
            IntPtr statement = Compile(query);

            return new SqliteStatement(m_DB, statement);
        }

        /// <summary>
        /// Reads the database handle before DB oprations
        /// </summary>
        public void CheckDB()
        {
            IntPtr dataBasePtr = m_DB;
        }

        /// <summary>
        /// Converts a C# string to a null terminated UTF-8 C string.
        /// </summary>
        /// <param name="stringToConvert">String to convert to pointer</param>
        /// <returns>Pointer of the string</returns>
        public static IntPtr StringToPointer(string stringToConvert)
        {
            // Null maps to a zero pointer, which GetPointerLength reports as length 0.
            if (stringToConvert == null)
                return IntPtr.Zero;
            
            byte[] tmpbytes = Encoding.UTF8.GetBytes(stringToConvert);
            // One extra byte holds the terminator, e.g. "abc" needs 4 bytes. Non-ASCII characters
            // take 2 to 4 bytes each.
            int memsize = tmpbytes.Length + 1;
            // AllocHGlobal does not zero the memory, so the terminator must be written
            // explicitly.
            IntPtr ptrQuery = Marshal.AllocHGlobal(memsize);
            Marshal.Copy(tmpbytes, 0, ptrQuery, tmpbytes.Length);
            Marshal.WriteByte(ptrQuery, tmpbytes.Length, (byte)0);
            return ptrQuery;
        }

        /// <summary>
        /// Returns length of pointer
        /// </summary>
        /// <param name="ptr">Pointer to be retrive for the length</param>
        /// <returns>Length of the pointer</returns>
        private static int GetPointerLength(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return 0;

            // Counts the bytes before the first zero byte, which is the UTF-8 length SQLite
            // expects.
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0) length++;
            return length;
        }

        /// <summary>
        /// Fimction to convert pointer to string
        /// </summary>
        /// <param name="pointerToConvert">Pointer to be converted</param>
        /// <returns>Converted string</returns>
        public static string PointerToString(IntPtr pointerToConvert)
        {
            // A zero pointer gives null, as sqlite3_column_text returns for a NULL value.
            if (pointerToConvert == IntPtr.Zero)
                return null;
            int length = GetPointerLength(pointerToConvert);
            byte[] temp = new byte[length];
            Marshal.Copy(pointerToConvert, temp, 0, length);
            // Decoded as UTF-8, the encoding SQLite uses for column text and error messages.
            return (Encoding.UTF8.GetString(temp, 0, length));
        }
    }


    /// <summary>
    /// Contain all Sqlite definitions
    /// </summary>
    public class SqliteDefinitions
    {
        // Destructor value telling SQLite to copy bound data before the call returns.
        public const int SQLITE_TRANSIENT = -1;

        //open a new database connection
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_open(IntPtr filename, out IntPtr db);

        //close an open database connection
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_close(IntPtr db);

        //compile an SQL statement into a VM
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_prepare_v2(IntPtr db, string zSql, int nByte, out IntPtr ppStmpt, IntPtr pzTail);

        //execute one step on the compiled VM
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_step(IntPtr stmHandle);

        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_clear_bindings", CallingConvention = CallingConvention.Cdecl)]
        public static extern int clear_bindings(IntPtr hStm);

        //Send stmHandle to finalize OPERATION
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_finalize(IntPtr stmHandle);

        //return the number of columns in the result set returned by the compiled SQL statement. 
        //This routine returns 0 if stmHandle is an SQL statement that does not return data (for 
        //example an UPDATE).
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_column_count(IntPtr stmHandle);
       
        //i.e. the original table column name of the column
        [DllImport("sqlite2.dll")]
        public static extern IntPtr sqlite3_column_origin_name(IntPtr stmHandle, int iCol);
        
        //return the data type of the column.
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_column_type(IntPtr stmHandle, int iCol);
        
        //Return the contents of the iCol column in the result set for integer value type
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_column_int(IntPtr stmHandle, int iCol);

        [DllImport("sqlite2.dll")]
        public static extern long sqlite3_column_int64(IntPtr stmHandle, int iCol);
        
        //Return the contents of the iCol column in the result set for text type InPointer
        [DllImport("sqlite2.dll")]
        public static extern IntPtr sqlite3_column_text(IntPtr stmHandle, int iCol);
        
        //Return the contents of the iCol column in the result set for double type
        [DllImport("sqlite2.dll")]
        public static extern double sqlite3_column_double(IntPtr stmHandle, int iCol);

        /// <summary>
        /// Returns the largest parameter index, not the number of distinct names.
        /// </summary>
        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_parameter_count")]
        public static extern int bind_parameter_count(IntPtr hStm);

        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_parameter_name")]
        public static extern IntPtr bind_parameter_name(IntPtr hStm, int n);

        /// <summary>
        /// A managed array is pinned only during the call. Pass new IntPtr(-1) as freetype
        /// (SQLITE_TRANSIENT) so SQLite copies the data; zero tells it not to.
        /// </summary>
        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_blob")]
        public static extern int bind_blob(
          IntPtr hStm,
          int n,
          byte[] blob,
          int length,
          IntPtr freetype);

        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_double")]
        public static extern int bind_double(
          IntPtr hStm,
          int n,
          double value);

        /// <summary>
        /// Parameter index n starts at 1, not 0.
        /// </summary>
        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_int")]
        public static extern int bind_int(IntPtr hStm, int n, int value);

        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_int64")]
        public static extern int bind_int64(IntPtr hStm, int n, long value);

        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_null")]
        public static extern int bind_null(IntPtr hStm, int n);

        /// <summary>
        /// length is in bytes of the array, not characters. A negative length reads up to the first
        /// zero byte.
        /// </summary>
        [DllImport("sqlite2.dll", EntryPoint = "sqlite3_bind_text")]
        public static extern int bind_text(IntPtr hStm, int n, byte[] value, int length, IntPtr freetype);


        //Return the number of rows modified by the most recently executed INSERT, UPDATE or DELETE status
        [DllImport("sqlite2.dll")]
        public static extern int sqlite3_changes(IntPtr i);

        [DllImport("sqlite2", CharSet = CharSet.Unicode)]
        public static extern IntPtr sqlite3_free(IntPtr error);

        /// <summary>
        /// Rewinds a statement so it can run again. Bound values stay until clear_bindings is
        /// called.
        /// </summary>
        [DllImport("Sqlite2.Dll", EntryPoint = "sqlite3_reset", CharSet = CharSet.Unicode)]
        public static extern int sqlite3reset(IntPtr statementhandle);

        [DllImport("kernel32.dll")]
        public static extern int GetLongPathName([MarshalAs(UnmanagedType.LPTStr)]string
           path, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder longPath, int longPathLength);

        /// <summary>
        /// Returns a zero pointer on failure rather than throwing.
        /// </summary>
        [DllImport("kernel32")]
        public static extern IntPtr HeapAlloc(IntPtr heap, uint flags, uint bytes);

        [DllImport("kernel32")]
        public static extern IntPtr GetProcessHeap();

        [DllImport("kernel32")]
        public static extern int lstrlen(IntPtr str);


        //execute *arguments to all Querys in query
        [DllImport("sqlite2")]
        public static extern int sqlite3_exec(
          IntPtr database,
          IntPtr query,
          IntPtr callback,
          IntPtr arguments,
          out IntPtr error);

        //Get current error
        [DllImport("sqlite2")]
        public static extern IntPtr sqlite3_errmsg(IntPtr database);

        //compile a given sql query into a virtual machine
        [DllImport("sqlite2")]
        public static extern int sqlite3_prepare_v2(IntPtr database,
          IntPtr query, int length, out IntPtr statement, out IntPtr tail);

        // get the column name of a field in a result
        [DllImport("sqlite2")]
        static extern IntPtr sqlite3_column_name(IntPtr statement, int columnNumber);

        //get the database table column name of a field in a result
        [DllImport("sqlite2")]
        static extern IntPtr sqlite3_column_table_name(IntPtr statement, int columnNumber);

        [DllImport("kernel32.dll")]
        public static extern int WritePrivateProfileString(string ApplicationName,
                  string KeyName, string StrValue, string FileName);
    }

    /// <summary>
    /// SQLite result codes the statement wrapper checks.
    /// </summary>
    public enum SqliteErrorCode
    {
        Ok = 0,
        Error = 1,
        Done = 101
    }
}

namespace RSyncTray
{
    /// <summary>
    /// The tray's log (RSyncTray.LogWriter) is in the RSyncTray program, which references this
    /// library; entries are passed to it when the tray is running and dropped otherwise.
    /// </summary>
    internal static class LogWriter
    {
        public static void MakeLogEntry(string Message)
        {
            try
            {
                Type.GetType("RSyncTray.LogWriter, RSyncTray").GetMethod("MakeLogEntry").Invoke(null, new object[] { Message });
            }
            catch (Exception)
            { }
        }
    }
}
