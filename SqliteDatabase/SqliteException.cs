using System;

namespace SqliteDatabase
{
    /// <summary>
    /// The base Exception message is never set, so read ErrorMessage for the text.
    /// </summary>
    internal class SqliteException : Exception
    {
        private int nErrCode;
        private string strErrMess;

        public SqliteException(int errorCode, string errorMess, bool deleteMsg)
        {
            nErrCode = errorCode;
            // Formatted as "[code]: text", e.g. "[19]: constraint failed"; a null message leaves
            // "[19]: ".
            strErrMess = "[" + errorCode + "]: " + (errorMess != null ? errorMess : string.Empty);
            // errorMess is already a managed copy, so deleteMsg frees nothing here: the native
            // message it was read from is freed by its owner with sqlite3_free.
        }

        public SqliteException(int errorCode, string errorMessage)
        {
            nErrCode = errorCode;
            // Unlike the other constructor, the message is kept without the code prefix.
            strErrMess = !string.IsNullOrEmpty(errorMessage) ? errorMessage : string.Empty;
        }

        /// <summary>
        ///	  Returns the error code of the exception
        /// </summary>
        /// <returns>An integer value for the given error code</returns>
        public int ErrorCode
        {
            get
            {
                return nErrCode;
            }
        }

        /// <summary>
        ///	  Returns the user error string for this error code
        /// </summary>
        /// <returns>A string that describes the error code</returns>
        public string ErrorMessage
        {
            get
            {
                return strErrMess;
            }
        }

        /// <summary>
        ///	  Returns the error code of the exception
        /// </summary>
        /// <returns>An integer value for the given error code</returns>
        public static string ErrorCodeAsString(int nErrCode)
        {
            // Returns null for every code, so callers must handle null.
            return null;
        }
    }
}
