/*
 * Shared limits, error codes and string tags for the database layer; the class holds constants
 * only, and DBWrapper compares LDB_NOERROR with the result of opening a database.
 */
namespace SqliteDatabase
{
    public class DBConstants
    {
        public const int ID_PORTABLE            = 2;
        public const int MAX_UNI_PATH           = 1024;
        public const int LDB_NOERROR            = 0;
        public const int CRC_OFFSET_INFO_MAX_SIZE = 40;
        /// <summary>
        /// An MD4 digest is 16 bytes (128 bits).
        /// </summary>
        public const int MD4_SUM_LENGTH         = 16;

        //Error Code
        public const int MASTER_DATABASE_DOESNOT_EXITS = -1001;
        /// <summary>
        /// Both error codes are negative, so they cannot clash with SQLite result codes, which are
        /// zero or positive.
        /// </summary>
        public const int MASTER_DATABASE_SCHEMA_DOESNOT_EXITS = -1002;

        //For Unique Constrint
        public const int SQLITE_CONSTRAINT = 19;


        //Sync For small file
        public const string SMALL_FILE_HEADER           = "IB_SMALL:";

        //GroupID file
        public const string HEAD_TAG = "IB_HEAD";

        //.chk file
        public const string POSTFIX_BACKUP_CHK              = ".chk";
        /// <summary>
        /// Differs from POSTFIX_BACKUP_CHK only by the leading underscore.
        /// </summary>
        public const string POSTFIX_BACKUP_CHK_FILE         = "_.chk";


        //Thumbnail Postfix
        public const string INTERMEDIATE_THUMB_STRING       = "_THINT";
        public const string SMALL_THUMB_STRING              = "_THSML";
        public const string TINY_THUMB_STRING               = "_THTIN";
        public const string VIDEO_THUMB_STRING              = "_THVID";

        //version string
        public const string VER_HEAD                        = ":IBVER";
        public const string IB_VERSION                      = ".ibvn";
    }
}
