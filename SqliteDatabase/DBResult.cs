namespace SqliteDatabase
{
    /// <summary>
    /// For the Error Code 
    /// 0    - All Ok
    /// 1    - SQLITE Exceptions
    /// 100  - No Disk space for temp files. Some operations such as sorts or creating indexes may require up to twice the size of the table in the database.
    /// 101  - DataBase Read - only. Program attempts to write to a read - only database.
    /// 102  - Auxiliary database format error. The database scheme was changed.
    /// 103 - Database Or Disk Full.
    /// 111 - ALERT. DataBase Disk Image is Malformed, Problem has been detected with the disk Image
    /// SQLITE_PROTOCOL        -- 15 : database lock protocol error 
    /// SQLITE_EMPTY           -- 16 : (Internal Only) Database table is empty 
    /// </summary>
    public class DBResult
    {
        /// <summary>
        /// Fields are set only in the constructors, so an instance never changes after creation.
        /// </summary>
        private int nErrorCode = 0;
        private string strMessage = null;
        private SqliteQueryResult udtResult = null;
        private bool bIsSuccess = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">Code to the error</param>
        /// <param name="messsage">Error Message to the code</param>
        /// <param name="isSuccess">Error occured or Not</param>
        /// <param name="result">Query Result</param>
        public DBResult(int errorCode, string messsage, bool isSuccess, SqliteQueryResult result)
        {
            nErrorCode = errorCode;
            strMessage = messsage;
            udtResult = result;
            bIsSuccess = isSuccess;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">Code to the error</param>
        /// <param name="messsage">Error Message to the code</param>
        /// <param name="isSuccess">Error occured or Not</param>
        public DBResult(int errorCode, string messsage, bool isSuccess)
        {
            // This overload leaves Result null, so callers must check Result before reading it.
            nErrorCode = errorCode;
            strMessage = messsage;
            bIsSuccess = isSuccess;
        }

        /// <summary>
        /// Error Code
        /// </summary>
        public int ErrorCode
        {
            // Not always an error: on success ExecuteDML stores the changed-row count here, e.g. 3
            // after updating three rows.
            get { return nErrorCode; }
        }

        /// <summary>
        /// Error Message
        /// </summary>
        public string Message
        {
            get { return strMessage; }
        }

        /// <summary>
        /// Query Excution Result
        /// </summary>
        public SqliteQueryResult Result
        {
            get { return udtResult; }
        }

        /// <summary>
        /// Is Success or not
        /// </summary>
        public bool IsSuccess
        {
            // Read this rather than ErrorCode, since a successful result can carry a non-zero
            // code.
            get { return bIsSuccess; }
        }
    }
}
