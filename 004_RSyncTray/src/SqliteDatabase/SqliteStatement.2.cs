using System;
using System.Data;
using System.Text;

namespace SqliteDatabase
{
    /// <summary>
    /// Wraps a prepared statement handle and the connection handle it belongs to. Native failures
    /// are caught here and never thrown to callers.
    /// </summary>
    internal class SqliteStatement
    {
        private IntPtr mDatabasePtr;
        private IntPtr mVirtualMachinePtr;
        #region Constructors
        /// <summary>
        /// The copy shares the same native handles as the source, so only one of the two may
        /// finalize the statement.
        /// </summary>
        public SqliteStatement(SqliteStatement statement)
        {
            this.mDatabasePtr = statement.mDatabasePtr;
            this.mVirtualMachinePtr = statement.mVirtualMachinePtr;
        }
        public SqliteStatement(IntPtr databasePtr, IntPtr virtualMachinePtr)
        {
            this.mDatabasePtr = databasePtr;
            this.mVirtualMachinePtr = virtualMachinePtr;
        }
        #endregion Constructors
        #region Methods
        /// <summary>
        /// Runs the statement once. On completion it returns the affected row count. It returns -2
        /// when SQLite reports the DIRID not-null message, and otherwise the code returned by
        /// reset.
        /// </summary>
        public int ExecuteDML()
        {
            int result = Convert.ToInt32(SqliteErrorCode.Error);

            try
            {
                this.CheckDB();
                this.CheckVM();
                result = SqliteDefinitions.sqlite3_step(this.mVirtualMachinePtr);
                if (result == Convert.ToInt32(SqliteErrorCode.Done))
                {
                    // Read the change count straight after the step, before any later statement on
                    // this connection replaces it.
                    int rowCount = SqliteDefinitions.sqlite3_changes(this.mDatabasePtr);
                    result = SqliteDefinitions.sqlite3reset(this.mVirtualMachinePtr);
                    if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                    {
                        string errMsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));
                    }
                    // Clears the values so the next run starts with every parameter NULL instead
                    // of reusing these ones.
                    SqliteDefinitions.clear_bindings(this.mVirtualMachinePtr);
                    return rowCount;
                }
                else
                {
                    // After a failed step, SQLite's reset returns that step's error code, so this
                    // is what callers get back.
                    result = SqliteDefinitions.sqlite3reset(this.mVirtualMachinePtr);

                    string errmsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));

                    // This is an exact text match. If the native message wording differs at all,
                    // the reset code is returned instead of -2.
                    if (errmsg.CompareTo("ibfile.DIRID may not be NULL") == 0)
                    {
                     return -2;
                    }
                    return result;
                }
            }
            catch (Exception)
            {
                return result;
            }
        }
        //---------------------------------------------------------------------------------------
        public void Bind(int param, string text)
        {
            // The length is counted in UTF-8 bytes, not characters. For example, "é" is one
            // character but two bytes. Parameter indexes start at 1.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(text);

            int blengh = System.Text.Encoding.UTF8.GetByteCount(text);

            try
            {
                this.CheckVM();
                // SQLITE_TRANSIENT makes SQLite take its own copy, so the managed buffer need not
                // outlive this call.
                int result = SqliteDefinitions.bind_text(this.mVirtualMachinePtr, param, buffer, blengh, new IntPtr(SqliteDefinitions.SQLITE_TRANSIENT));
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    throw new SqliteException(result, "Error binding text param", false);
                }
            }
            catch (Exception)
            { }
        }
        //---------------------------------------------------------------------------------------
        public void Bind(int param, int number)
        {
            try
            {
                this.CheckVM();
                int result = SqliteDefinitions.bind_int(this.mVirtualMachinePtr, param, number);
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    throw new SqliteException(result, "Error binding int param", false);
                }
            }
            catch (Exception)
            { }
        }
        //---------------------------------------------------------------------------------------
        public void Bind(int param, double doubleValue)
        {
            try
            {
                this.CheckVM();
                int result = SqliteDefinitions.bind_double(this.mVirtualMachinePtr, param, doubleValue);
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    throw new SqliteException(result, "Error binding double param", false);
                }
            }
            catch (Exception) { }
        }
        //---------------------------------------------------------------------------------------
        public void Bind(int param, ref string blobValue, int length)
        {
            try
            {
                this.CheckVM();
                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                int blengh = System.Text.Encoding.UTF8.GetByteCount(blobValue);
                // The blob bytes are the UTF-8 encoding of the string, and the byte count is taken
                // from that same encoding.
                int result = SqliteDefinitions.bind_blob(this.mVirtualMachinePtr, param, encoding.GetBytes(blobValue), blengh, new IntPtr(SqliteDefinitions.SQLITE_TRANSIENT));
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    throw new SqliteException(result, "Error binding blob param", false);
                }
            }
            catch { }
        }
        //---------------------------------------------------------------------------------------
        public void BindNull(int param)
        {
            try
            {
                this.CheckVM();
                int result = SqliteDefinitions.bind_null(this.mVirtualMachinePtr, param);
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    throw new SqliteException(result, "Error binding NULL param", false);
                }
            }
            catch (Exception) { }
        }
        //---------------------------------------------------------------------------------------
        public void Reset()
        {
            try
            {
                this.CheckVM();
                int result = SqliteDefinitions.sqlite3reset(this.mVirtualMachinePtr);
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    string errmsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));
                    throw new SqliteException(result, errmsg, false);
                }
                SqliteDefinitions.clear_bindings(this.mVirtualMachinePtr);
            }
            catch (Exception) { }
        }
        //---------------------------------------------------------------------------------------
        public void FinalizeStatement()
        {
            try
            {
                if (this.mVirtualMachinePtr != IntPtr.Zero)
                {
                    int result = SqliteDefinitions.sqlite3_finalize(this.mVirtualMachinePtr);
                    if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                    {
                        string errmsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));
                    }
                    // Zeroing the pointer makes a second call take the else branch instead of
                    // finalizing the same handle again.
                    this.mVirtualMachinePtr = IntPtr.Zero;
                }
                else
                {
                    throw new SqliteException(1, "Null Virtual Machine pointer", false);
                }
            }
            catch (Exception) { }
        }
        //---------------------------------------------------------------------------------------
        private void CheckDB()
        {
            if (this.mDatabasePtr == IntPtr.Zero)
            {
                string err = "Null database pointer";
            }
        }
        //---------------------------------------------------------------------------------------
        private void CheckVM()
        {
            if (this.mVirtualMachinePtr == IntPtr.Zero)
            {
                string err = "Null Virtual Machine pointer";
            }
        }
        //---------------------------------------------------------------------------------------
        #endregion Methods
    }
}
