/*
 * Wraps one prepared SQLite statement together with the connection it came from, so parameters can
 * be bound by 1-based index and the statement run repeatedly. The usual cycle is Bind or BindNull
 * for each parameter, then ExecuteDML, which steps once and, on SQLITE_DONE, resets the statement
 * and clears its bindings for the next set; FinalizeStatement ends it. Bind, Reset and
 * FinalizeStatement report no failure, so ExecuteDML's return value is the only error signal. The
 * connection handle is only read here and never closed.
 */
using System;
using System.Data;
using System.Text;

namespace SqliteDatabase
{
    /// <summary>
    /// Used by SQLiteDatabase.CompileStatement to rewrite the values of a pre-compiled SQLite VM
    /// Wraps a prepared statement handle and the connection handle it belongs to. Native failures
    /// are caught here and never thrown to callers.
    /// </summary>
    public class SqliteStatement
    {
        private IntPtr mDatabasePtr;
        /// <summary>
        /// Pointer to the virtual machine
        /// </summary>
        private IntPtr mVirtualMachinePtr;
        #region Constructors
        /// <summary>
        /// Both objects then hold the same statement handle, so after one finalizes it the other
        /// still holds the freed pointer.
        /// </summary>
        public SqliteStatement(SqliteStatement statement)
        {
            this.mDatabasePtr = statement.mDatabasePtr;
            this.mVirtualMachinePtr = statement.mVirtualMachinePtr;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="databasePtr">Database</param>
        /// <param name="virtualMachinePtr">VM Handle</param>
        public SqliteStatement(IntPtr databasePtr, IntPtr virtualMachinePtr)
        {
            this.mDatabasePtr = databasePtr;
            this.mVirtualMachinePtr = virtualMachinePtr;
        }
        #endregion Constructors

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Get number of parameters in this statement
        /// </summary>
        public int ParamCount
        {
            // sqlite3_bind_parameter_count returns the largest parameter index, which exceeds the
            // number of distinct parameters when ?NNN numbering skips values, e.g. a lone ?3 gives
            // 3.
            get { return SqliteDefinitions.bind_parameter_count(mVirtualMachinePtr); }
        }

        /// <summary>
        /// Get the name of a given parameter (eg: ?000,:foo)
        /// </summary>
        /// <param name="paramIndex">Parameter index</param>
        /// <returns>Returns the param name</returns>
        public string GetParamName(int paramIndex)
        {
            // Indexes start at 1; an out-of-range index or a nameless "?" parameter yields a zero
            // pointer, and names keep their prefix, such as ":foo" or "?2".
            IntPtr ptrName = SqliteDefinitions.bind_parameter_name(mVirtualMachinePtr, paramIndex);
            if (ptrName == IntPtr.Zero)
                return null;

           return (CSSqliteDatabase.PointerToString(ptrName)); 
        }


        /// <summary>
        /// Check if this statement expects a parameter by name
        /// </summary>
        /// <param name="paramName">Parameter Name</param>
        /// <returns>True if parameter is expected or False if not</returns>
        public bool IsParamNeeded(string paramName)
        {
            int nParam = ParamCount;
            for (int i = 1; i <= nParam; ++i)
            {
                IntPtr ptrParam = SqliteDefinitions.bind_parameter_name(mVirtualMachinePtr, i);
                string szParam = CSSqliteDatabase.PointerToString(ptrParam);
                // The comparison is case-sensitive and includes the prefix, so ":foo" matches but
                // "foo" does not; nameless parameters give null, which never matches, and a null
                // paramName throws NullReferenceException.
                if (paramName.CompareTo(szParam) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reset all parameters to their default value.
        /// This will also reset the statement so that it can be immediatly used to
        /// execute a Query and serve Results.
        /// </summary>
        public void ClearParams()
        {
            // Only sqlite3_clear_bindings runs, setting every parameter to NULL; the statement is
            // not rewound, so call Reset when it has already been stepped.
            SqliteDefinitions.clear_bindings(mVirtualMachinePtr);
        }
        #region Methods
        public int ExecuteDML()
        {
            // Starts as SQLITE_ERROR (1), which is what an exception before the step returns.
            int result = Convert.ToInt32(SqliteErrorCode.Error);

            try
            {
                this.CheckDB();
                this.CheckVM();
                result = SqliteDefinitions.sqlite3_step(this.mVirtualMachinePtr);
                // After SQLITE_DONE the statement has finished; e.g. an UPDATE touching 3 rows
                // makes rowCount 3, and 3 is returned whatever the reset result.
                if (result == Convert.ToInt32(SqliteErrorCode.Done))
                {
                    int rowCount = SqliteDefinitions.sqlite3_changes(this.mDatabasePtr);
                    result = SqliteDefinitions.sqlite3reset(this.mVirtualMachinePtr);
                    if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                    {
                        string errMsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));
                    }
                    // Clearing here means that any parameter not bound again before the next
                    // ExecuteDML runs as NULL.
                    SqliteDefinitions.clear_bindings(this.mVirtualMachinePtr);
                    return rowCount;
                }
                else
                {
                    // Reached for any step result other than SQLITE_DONE, including SQLITE_ROW
                    // (100) from a query; after a failed step, sqlite3_reset returns that step's
                    // error code, e.g. 19 for a constraint violation, which becomes the return
                    // value.
                    result = SqliteDefinitions.sqlite3reset(this.mVirtualMachinePtr);

                    string errmsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));

                    // Only this exact message text maps to -2; any other failure returns the code
                    // from reset, so a positive return can be either a changed-row count or an
                    // SQLite error code.
                    if (errmsg.CompareTo("ibfile.DIRID may not be NULL") == 0)
                    {
                     return -2;
                    }
                    return result;
                }
            }
            catch (Exception)
            {
                // An exception after the step, such as a null message reaching CompareTo, returns
                // the last code stored in result instead of 1.
                return result;
            }
        }
        //---------------------------------------------------------------------------------------
        public void Bind(int param, string text)
        {
            // Encoding happens before the try, so a null text throws ArgumentNullException to the
            // caller; BindNull binds SQL NULL.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(text);

            // The length is in bytes, not characters: "héllo" gives 6.
            int blengh = System.Text.Encoding.UTF8.GetByteCount(text);

            try
            {
                this.CheckVM();
                // SQLITE_TRANSIENT (-1) makes SQLite copy the bytes before bind_text returns, so
                // the managed buffer need not outlive this call.
                int result = SqliteDefinitions.bind_text(this.mVirtualMachinePtr, param, buffer, blengh, new IntPtr(SqliteDefinitions.SQLITE_TRANSIENT));
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    // The throw is caught just below, so a failed bind, such as SQLITE_RANGE (25)
                    // for index 0 or one past ParamCount, leaves the parameter unchanged and the
                    // caller unaware.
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
                // The byte count comes from blobValue's UTF-8 encoding, e.g. "abc" binds 3 bytes;
                // GetBytes adds no byte-order mark, so it matches the array passed. A null
                // blobValue throws inside the try and binds nothing.
                int blengh = System.Text.Encoding.UTF8.GetByteCount(blobValue);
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
                // After a failed step, sqlite3_reset returns that error; the throw then skips
                // clear_bindings, so the old bindings stay after such a reset.
                int result = SqliteDefinitions.sqlite3reset(this.mVirtualMachinePtr);
                if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                {
                    string errmsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));
                    throw new SqliteException(result, errmsg, false);
                }
                // Runs only after a clean reset; every parameter is then NULL until bound again.
                SqliteDefinitions.clear_bindings(this.mVirtualMachinePtr);
            }
            catch (Exception) { }
        }
        //---------------------------------------------------------------------------------------
        public void FinalizeStatement()
        {
            try
            {
                // A zero pointer takes the throw below, which is caught, so a second
                // FinalizeStatement call does nothing.
                if (this.mVirtualMachinePtr != IntPtr.Zero)
                {
                    // sqlite3_finalize frees the statement even when it returns an error, which is
                    // why the pointer is cleared either way.
                    int result = SqliteDefinitions.sqlite3_finalize(this.mVirtualMachinePtr);
                    if (result != Convert.ToInt32(SqliteErrorCode.Ok))
                    {
                        string errmsg = CSSqliteDatabase.PointerToString(SqliteDefinitions.sqlite3_errmsg(this.mDatabasePtr));
                    }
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
