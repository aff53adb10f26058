using System;

namespace SqliteDatabase
{
    /// <summary>
    /// For getting the Querywise result
    /// </summary>
    /// <remarks>
    /// You may not intentionally create a QueryResult, rather use ExecuteQuery/ExecuteScalar to get a SQLiteQueryResult.
    /// </remarks>
    public class SqliteQueryResult 
    {
        //pointer to virtual machine interpreter
        private IntPtr virtualMachinePtr;

        //pointer to database
        private IntPtr databasePtr;

        //if last return value was SQLITE_DONE,is will be TRUE
        private bool isEof;

        //the number of columns the last query produced
        private int nColumnsCount;

        //indicates if the virtual machine associated with this object is owned by this object so the destructor can free it
        private bool isOwnVM;


        /// <summary>
        /// Constructor
        /// </summary>
        public SqliteQueryResult()
        {
            // Models an empty or failed query: EOF, no columns, and no statement to finalize.
            isEof = true;
            nColumnsCount = 0;
            isOwnVM = false;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="rQuery">Query result</param>
        public SqliteQueryResult(SqliteQueryResult rQuery)
        {
            // The copy shares the same statement handle and ownership flag, so only one of the two
            // may call FinalizeStmt.
            virtualMachinePtr = rQuery.virtualMachinePtr;
            isEof = rQuery.isEof;
            nColumnsCount = rQuery.nColumnsCount;
            isOwnVM = rQuery.isOwnVM;
        }

        /// <summary>
        /// Create a result
        /// </summary>
        /// <param name="pDB">DB Pointer</param>
        /// <param name="pVM">Virtual Machine Pointer</param>
        /// <param name="bEof">EOF of the result</param>
        public SqliteQueryResult(IntPtr pDB, IntPtr pVM, bool bEof)
        {
            // Takes ownership of pVM, so the caller must not finalize it separately.
            isOwnVM = true;
            databasePtr = pDB;
            virtualMachinePtr = pVM;
            isEof = bEof;
            // The column count is fixed when the statement is compiled, so it is valid even when
            // the first step gave no row.
            nColumnsCount = SqliteDefinitions.sqlite3_column_count(virtualMachinePtr);
        }

        /// <summary>
        /// Get the number of fields
        /// </summary>
        public int FieldsCount
        {
            get
            {
                CheckVM();
                return nColumnsCount;
            }
        }

        /// <summary>
        /// Get a given fields index from it's name
        /// </summary>
        /// <param name="field">Field Name</param>
        /// <returns>Returns the field index</returns>
        public int GetFieldIndex(string field)
        {
            int n;
            CheckVM();
            // An empty name returns -1 without scanning.
            if (field.Length > 0)
            {
                for (n = 0; n < nColumnsCount; n++)
                {
                    // Matches the source table column, so aliases and expressions such as count(*)
                    // have no origin name and never match.
                    IntPtr ptrRes = SqliteDefinitions.sqlite3_column_origin_name(virtualMachinePtr, n);
                    string fieldName = CSSqliteDatabase.PointerToString(ptrRes);

                    // CompareTo is case-sensitive and uses the current culture.
                    if (field.CompareTo(fieldName) == 0)
                    {
                        return n;
                    }
                }
            }
            // -1 means no column matched.
            return -1;
        }

        /// <summary>
        ///returns the name of the given field
        /// </summary>
        /// <param name="nCol">Column index</param>
        /// <returns>Field Name</returns>
        public string GetFieldName(int nCol)
        {
            CheckVM();

            IntPtr ptrRes = SqliteDefinitions.sqlite3_column_origin_name(virtualMachinePtr, nCol);

            return CSSqliteDatabase.PointerToString(ptrRes);
        }

        /// <summary>
        /// Returns the name of the declared type of the given field
        /// </summary>
        /// <param name="nCol">Column index</param>
        /// <returns>Field Delcared Name</returns>
        public string GetFieldDeclType(int nCol)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the type of the given field, for a non typed column returns the first 
        /// fetched row type
        /// </summary>
        /// <param name="nCol">Column index</param>
        /// <returns>Type of the field</returns>
        public int GetFieldDataType(int nCol)
        {
            CheckVM();
            if (nCol >= 0 && nCol <= (nColumnsCount - 1))
            {
                // The type reflects the current row, so one column can differ between rows. 1
                // integer, 2 float, 3 text, 4 blob, 5 NULL.
                return SqliteDefinitions.sqlite3_column_type(virtualMachinePtr, nCol);
            }
            else
            {
                return SqliteDefinitions.sqlite3_column_type(virtualMachinePtr, nCol);
            }
        }

        /// <summary>
        /// gets a given field as a string
        /// </summary>
        /// <param name="fieldIndex">Field column</param>
        /// <returns>Field text value</returns>
        public string GetFieldValue(int fieldIndex)
        {
            CheckVM();
            int nFieldDataType = SqliteDefinitions.sqlite3_column_type(virtualMachinePtr, fieldIndex);
            object[] obj = new object[1];

            switch (nFieldDataType)
            {
                case 1:
                    // Read as 64-bit, so values outside the 32-bit range, e.g. 4294967297, come back whole.
                    obj[0] = SqliteDefinitions.sqlite3_column_int64(virtualMachinePtr, fieldIndex);
                    return Convert.ToString(obj[0]);

                case 2:
                    // Convert.ToString uses the current culture, so 2.5 may read as "2,5".
                    obj[0] = SqliteDefinitions.sqlite3_column_double(virtualMachinePtr, fieldIndex);
                    return Convert.ToString(obj[0]);

                case 3:
                    IntPtr ptrRes = SqliteDefinitions.sqlite3_column_text(virtualMachinePtr, fieldIndex);
                    return CSSqliteDatabase.PointerToString(ptrRes);

                // Blob and NULL both read as "", so NULL cannot be told from empty text here.
                default:
                    obj[0] = "NA";
                    return "";
            }
        }

        /// <summary>
        /// gets a given field as a string
        /// </summary>
        /// <param name="fieldName">Field Name</param>
        /// <returns>Field Value</returns>
        public string GetFieldValue(string fieldName)
        {
            int fieldIndex = GetFieldIndex(fieldName);
            // Any type is converted to text by SQLite, e.g. integer 7 reads as "7". NULL gives
            // null, unlike the index overload, which returns "".
            IntPtr ptrRes = SqliteDefinitions.sqlite3_column_text(virtualMachinePtr, fieldIndex);
            return CSSqliteDatabase.PointerToString(ptrRes);
        }

        /// <summary>
        /// gets a given field as an Int
        /// </summary>
        /// <param name="fieldIndex">Field index</param>
        /// <param name="nullValue">null value</param>
        /// <returns>NULL or Value of the field</returns>
        public int GetIntField(int fieldIndex, int nullValue)
        {
            // 5 is SQLite's NULL type. Other types are converted by SQLite, e.g. text "42" reads
            // as 42.
            if (GetFieldDataType(fieldIndex) == 5)
            {
                return nullValue;
            }

            return SqliteDefinitions.sqlite3_column_int(virtualMachinePtr, fieldIndex);
        }

        /// <summary>
        /// gets a given field as an Int
        /// </summary>
        /// <param name="fieldName">Field Name</param>
        /// <param name="nNullValue">NUll value</param>
        /// <returns>NULL or Value the field</returns>
        public int GetIntField(string fieldName, int nNullValue)
        {
            int fieldIndex = GetFieldIndex(fieldName);
            return GetIntField(fieldIndex, nNullValue);
        }

        /// <summary>
        /// gets a given field as a Float
        /// </summary>
        /// <param name="fieldIndex">Column Index</param>
        /// <param name="fNullValue">Null Value</param>
        /// <returns>NULL or Value the field</returns>
        public double GetFloatField(int fieldIndex, double fNullValue)
        {
            // Only a NULL value returns fNullValue. Integers and numeric text are converted to
            // double.
            if (GetFieldDataType(fieldIndex) == 5)
            {
                return fNullValue;
            }

            return SqliteDefinitions.sqlite3_column_double(virtualMachinePtr, fieldIndex);
        }

        /// <summary>
        /// gets a given field as a Float
        /// </summary>
        /// <param name="fieldName">Column Name</param>
        /// <param name="fNullValue">Null Value</param>
        /// <returns>NULL or Value the field</returns>
        public double GetFloatField(string fieldName, double fNullValue)
        {
            int fieldIndex = GetFieldIndex(fieldName);
            return GetFloatField(fieldIndex, fNullValue);
        }

        /// <summary>
        /// gets a given field as a String
        /// </summary>
        /// <param name="nField">Field index</param>
        /// <param name="szNullValue">null value</param>
        /// <returns>NULL or the value</returns>
        public string GetStringField(int nField, string szNullValue)
        {
            // Only NULL maps to szNullValue. Every other type, blobs included, comes back as text.
            if (GetFieldDataType(nField) == 5)
            {
                return szNullValue;
            }

            IntPtr ptrRes = SqliteDefinitions.sqlite3_column_text(virtualMachinePtr, nField);

            return CSSqliteDatabase.PointerToString(ptrRes);

        }

        /// <summary>
        /// gets a given field as a String
        /// </summary>
        /// <param name="fieldName">Field Name</param>
        /// <param name="szNullValue">null value</param>
        /// <returns>NULL or the value</returns>
        public string GetStringField(string fieldName, string szNullValue)
        {
            int fieldIndex = GetFieldIndex(fieldName);
            return GetStringField(fieldIndex, szNullValue);
        }

        /// <summary>
        ///gets a given field as a block of any type
        /// </summary>
        /// <param name="nField">Field Index</param>
        /// <param name="nLen">Length of the field</param>
        /// <returns>Blob field</returns>
        public string getBlobField(int nField, int nLen)
        {
            return "";
        }

        /// <summary>
        ///gets a given field as a block of any type
        /// </summary>
        /// <param name="fieldName">Field Name</param>
        /// <param name="nLen">Lenth of the field</param>
        /// <returns>Blob field</returns>
        public string GetBlobField(string fieldName, int nLen)
        {
            return "";
        }

        /// <summary>
        ///gets a given field as a block of any type
        /// </summary>
        /// <param name="fieldIndex">Field index</param>
        /// <returns>True if null OR False if not null</returns>
        public bool IsFieldNull(int fieldIndex)
        {
            return (GetFieldDataType(fieldIndex) == 5);
        }

        /// <summary>
        /// gets a given field as a block of any type
        /// </summary>
        /// <param name="fieldName">Field Name</param>
        /// <returns>True if null OR False if not null</returns>
        public bool IsFieldNull(string fieldName)
        {
            int n;
            CheckVM();
            if (fieldName != null)
            {
                for (n = 0; n < nColumnsCount; n++)
                {
                    IntPtr ptrRes = SqliteDefinitions.sqlite3_column_origin_name(virtualMachinePtr, n);
                    string szField = CSSqliteDatabase.PointerToString(ptrRes);

                    if (fieldName.CompareTo(szField) == 0)
                    {
                        return IsFieldNull(n);
                    }
                }
            }
            // An unknown name reads as NULL, as in the other by-name getters.
            return (true);
        }

        #region Private Methods
        //Check for eof
        public bool EOF()
        {
            // True means there is no current row, so read fields only while it is false.
            CheckVM();
            return (isEof);
        }

        // Get next Row
        public void NextRow()
        {
            CheckVM();
            int result = SqliteDefinitions.sqlite3_step(virtualMachinePtr);
            // 101 is SQLite's done code: no current row remains.
            if (result == 101)
            {
                /* no more rows */
                isEof = true;
                return;
            }
            else if (result == 100)
            {
                //There is row available
                return;
            }
            else if (result == 11)
            {
                result = SqliteDefinitions.sqlite3_finalize(virtualMachinePtr);
                isEof = true;
                virtualMachinePtr = IntPtr.Zero;
                return;
            }
            else
            {
                /* error */
                result = SqliteDefinitions.sqlite3_finalize(virtualMachinePtr);
                IntPtr ptrRes = SqliteDefinitions.sqlite3_errmsg(databasePtr);
                string strLog = CSSqliteDatabase.PointerToString(ptrRes);
                RSyncTray.LogWriter.MakeLogEntry("[Exception- NextRow][ " + System.DateTime.Now.ToString() + " ] [" + strLog + "]");
                // The statement is gone: end the caller's row loop, and leave FinalizeStmt a no-op.
                isEof = true;
                virtualMachinePtr = IntPtr.Zero;
                return;
            }
        }

        //Finalize the statement result
        public void FinalizeStmt()
        {
            // Only owned statements are finalized. Default and failed results hold none.
            if (isOwnVM)
            {
                if (SqliteDefinitions.sqlite3_finalize(virtualMachinePtr) != 0)
                {
                    //Alert Error
                    IntPtr ptrRes = SqliteDefinitions.sqlite3_errmsg(databasePtr);
                    string strLog = CSSqliteDatabase.PointerToString(ptrRes);
                    // The statement is freed even when finalize reports an error.
                    virtualMachinePtr = IntPtr.Zero;
                    return;
                }

                // Zeroing makes a repeated call pass a null handle, which sqlite3_finalize treats
                // as a no-op.
                virtualMachinePtr = IntPtr.Zero;
            }
        }

        //Reads the virtual machine handle before the ececution
        private void CheckVM()
        {
            IntPtr ptr = virtualMachinePtr;
        }
        #endregion
    };
}
