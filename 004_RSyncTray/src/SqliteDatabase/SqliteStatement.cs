using System;

namespace SqliteDatabase
{
    /// <summary>
    /// Used by SQLiteDatabase.CompileStatement to rewrite the values of a pre-compiled SQLite VM
    /// </summary>
    public class SqliteStatement
    {
        /// <summary>
        /// Pointer to the virtual machine
        /// </summary>
        private IntPtr virtualMachinePtr;
        private IntPtr databasePtr;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="database">Database</param>
        /// <param name="virtualMachineHandle">VM Handle</param>
        public SqliteStatement(IntPtr database, IntPtr virtualMachineHandle)
        {
            // Handles are kept as given. A failed compile arrives as a zero statement pointer.
            databasePtr = database;
            virtualMachinePtr = virtualMachineHandle;
        }

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Get number of parameters in this statement
        /// </summary>
        public int ParamCount
        {
            // This is the largest index used, e.g. "?1, ?3" gives 3, not 2.
            get { return SqliteDefinitions.bind_parameter_count(virtualMachinePtr); }
        }

        /// <summary>
        /// Get the name of a given parameter (eg: ?000,:foo)
        /// </summary>
        /// <param name="paramIndex">Parameter index</param>
        /// <returns>Returns the param name</returns>
        public string GetParamName(int paramIndex)
        {
            // Indexes start at 1. Nameless "?" parameters and out-of-range indexes give null.
            IntPtr ptrName = SqliteDefinitions.bind_parameter_name(virtualMachinePtr, paramIndex);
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
            // The loop runs from 1 to the count inclusive, because SQLite parameter indexes are
            // 1-based.
            for (int i = 1; i <= nParam; ++i)
            {
                IntPtr ptrParam = SqliteDefinitions.bind_parameter_name(virtualMachinePtr, i);
                string szParam = CSSqliteDatabase.PointerToString(ptrParam);
                // Names keep their prefix character, so look up ":foo", not "foo".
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
            // Sets every parameter to NULL but leaves the statement position unchanged. Rewinding
            // needs sqlite3reset.
            SqliteDefinitions.clear_bindings(virtualMachinePtr);
        }
    }
}
