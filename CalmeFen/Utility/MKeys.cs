namespace CalmeFen.Utility
{
    /// <summary>
    /// The class holds all the common used and fixed messages and strings
    /// to raise a alert and information to the user based on the response
    /// from the underlying sub/modules.
    /// </summary>
    public class MKeys
    {
        #region Constants

        #region "Button"
        /// <summary>
        /// Key: Cancel
        /// </summary>
        public const string CANCEL = "Cancel";

        /// <summary>
        /// Key: No
        /// </summary>
        public const string NO = "No";

        /// <summary>
        /// Key: Yes
        /// </summary>
        public const string YES = "Yes";

        /// <summary>
        /// Key: View Log
        /// </summary>
        public const string VIEWLOG = "View Log";
        /// <summary>
        /// Key: Locate
        /// </summary>
        public const string LOCATE = "Locate";
        /// <summary>
        /// Key: Rest_OpSummary
        /// </summary>
        public const string REST_OPSUMMARY = "Restore operation summary";

        /// <summary>
        /// Key: Bkp_OpSummary
        /// </summary>
        public const string BKP_OPSUMMARY = "Backup operation summary";
        /// <summary>
        /// Key: OK
        /// </summary>
        public const string OK = "Ok";

        /// <summary>
        /// Key: Continue
        /// </summary>
        public const string CONTINUE = "Continue";

        /// <summary>
        /// Key: Upgrade
        /// </summary>
        public const string UPGRADE = "Upgrade";

        /// <summary>
        /// Key: Authenticate
        /// </summary>
        public const string AUTHENTICATE = "Authenticate";
        
        /// <summary>
        /// Key: View
        /// </summary>
        public const string VIEW = "View";

        /// <summary>
        /// Key: Close
        /// </summary>
        public const string TT_CLOSE = "Close";
        #endregion

        #region "Message SQL"
        /// <summary>
        /// Key: Username should not be empty.
        /// </summary>
        public const string MSG_SQL_USR_EMPTY = "Username should not be empty.";
        /// <summary>
        /// Key: SQL Server name should not be empty.
        /// </summary>
        public const string MSG_SQL_SRV_EMPTY = "SQL Server name should not be empty.";
        /// <summary>
        /// Key: Password should not be empty.
        /// </summary>
        public const string MSG_SQL_PSWD_EMPTY = "Password should not be empty.";
        /// <summary>
        /// Key: Database name should not be empty.
        /// </summary>
        public const string MSG_SQL_DB_EMPTY = "Database name should not be empty.";

        #endregion

        #region "Message Drive"
        /// <summary>
        /// Key: Drive letters
        /// </summary>
        public const string MSG_DRIVE_LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Key: My Computer
        /// </summary>
        public const string MSG_MYCOMP = "My Computer";
        #endregion

        #region "Message SQL"
        /// <summary>
        /// Key: Select a location for the SQL Server data transfer.
        /// Ensure sufficient disk space at this location.
        /// </summary>
        public const string MSG_BROWSE_SQL_TEMP = "Select a location for the SQL Server data transfer. Ensure sufficient disk space at this location.";

        /// <summary>
        /// Key: Select a database for data transfer.
        /// </summary>
        public const string MSG_SQL_LISTVW_EMPTY = "Select a database for data transfer.";
        #endregion

        #region "Message Exchange"
        /// <summary>
        /// C# inlines const strings into every assembly that reads them, so changing a value here
        /// takes effect elsewhere only after those assemblies are rebuilt.
        /// </summary>
        public const string MSG_EXCH_NOTINSTALLED = "Unable to continue with the Exchange Server backup operation. Ensure that Exchange Server is installed on your computer.";

        /// <summary>
        /// The message tells the user to restart the service; it names the store service needed for
        /// brick level operations.
        /// </summary>
        public const string MSG_BRICK_EIS_NOTRUNNING = "Exchange Information Store service is not running. Restart the required service.";

        /// <summary>
        /// Key: Select a location for Exchange Server backup.
        /// </summary>
        public const string MSG_EXCH_SELECTTEMPLOC = "Select a location for Exchange Server backup.";

        /// <summary>
        /// Key: Select the Public Folder Store / Mailbox Stores(s) for backup.
        /// </summary>
        public const string MSG_EXCH_SELECTPUBFOLDER_BKP = "Select the Public Folder Store / Mailbox Stores(s) for backup.";

        /// <summary>
        /// Key: Exchange Server brick level restore has completed.
        /// </summary>
        public const string MSG_BRICK_RESTORECOMPLETE = "Exchange Server brick level restore has completed.";

        /// <summary>
        /// Key: Error while writing backupset
        /// </summary>
        public const string MSG_BKPSET_ERROR = "Error while writing backupset";
        /// <summary>
        /// Key: Error while writing backup set.
        /// </summary>
        public const string MSG_SQL_ERR_BKSET = "Error while writing backup set.";
        #endregion

        #region "Message SharePoint"
        /// <summary>
        /// Key: Select the website(s) that you want to backup.
        /// </summary>
        public const string MSG_SHP_BKP_TITLE = "Select the website(s) that you want to backup.";

        /// <summary>
        /// Key: Unable to continue with the SharePoint server backup operation.
        /// Ensure that SharePoint server is installed on your computer.
        /// </summary>
        public const string MSG_SHP_INSTLD = "Unable to continue with the SharePoint server backup operation. Ensure that SharePoint server is installed on your computer.";

        /// <summary>
        /// This is a folder-browser prompt for the local backup location.
        /// </summary>
        public const string MSG_SEL_LOCAL_DIR = "Select the local backup location";

        /// <summary>
        /// Key: Select location for the SharePoint Server backup operation.
        /// </summary>
        public const string MSG_SHP_SEL_TMP_LOC = "Select location for the SharePoint Server backup operation.";

        /// <summary>
        /// Key: Select the websites for backup operation.
        /// </summary>
        public const string MSG_SHP_SEL_WEBSITE_RST = "Select the websites for backup operation.";

        /// <summary>
        /// This short caption is used when a chosen file is rejected.
        /// </summary>
        public const string MSG_INVALID_FL = "Invalid File";

        /// <summary>
        /// This prompt is used when a file selection is empty.
        /// </summary>
        public const string MSG_SEL_ONE_FL = "Select atleast one file.";
        #endregion

        #region "Feedback"
        /// <summary>
        /// Key: "Enter your email address"
        /// </summary>
        public const string MSG_ENTER_EMAIL = "Enter your email address";

        /// <summary>
        /// Key: "Enter a valid email address."
        /// </summary>
        public const string MSG_VALID_EMAIL = "Enter a valid email address.";

        /// <summary>
        /// Key: LogFile
        /// </summary>
	    public const string MSG_IB_LOG = "\n\n----------{0}LogFile----------------";

        /// <summary>
        /// Key: ServiceTraceFile
        /// </summary>
	    public const string MSG_SERVR_TRACE = "\n\n----------ServiceTraceFile--------------";

        /// <summary>
        /// Key :TraceFile
        /// </summary>
	    public const string MSG_IB_TRACE = "\n\n----------{0}TraceFile--------------";

        /// <summary>
        /// Key : ScheduleDataFile
        /// </summary>
	    public const string MSG_SCH_DATA_FILE = "\n\n----------ScheduleDataFile--------------";

        /// <summary>
        /// Key: Open file Backup Trace
        /// </summary>
	    public const string MSG_OPEN_FL_BKP_TRACE = "\n\n----------Open file Backup Trace--------------";

        /// <summary>
        /// Key: Listing Trace
        /// </summary>
	    public const string MSG_LISTNG_TRACE = "\n\n----------Listing Trace--------------";

        /// <summary>
        /// Key: ExchangeVSSTrace
        /// </summary>
	    public const string MSG_EXCH_VSS_TRACE = "\n\n----------ExchangeVSSTrace--------------";
	
        /// <summary>
        /// Key: SQLBackupTraceFile
        /// </summary>
	    public const string MSG_SQLBKP_TRACE = "\n\n----------SQLBackupTraceFile--------------";

        /// <summary>
        /// Key: OracleBackupLog
        /// </summary>
	    public const string MSG_ORACLEBKP_TRACE = "\n\n----------OracleBackupLog--------------";

        /// <summary>
        /// Key: StandardsAndFormatDetails
        /// </summary>
	    public const string MSG_STANDARDS_FORMAT = "\nStandards and format details:";

        /// <summary>
        /// Key: LanguageForNonUnicodePrograms
        /// </summary>
	    public const string MSG_LANG_NON_UNICODE = "\n\nLanguage for non-Unicode programs:";

        /// <summary>
        /// Key: SystemStateBackupTrace
        /// </summary>
	    public const string MSG_SHAREBKP_TRACE = "\n\n----------SystemStateBackupTrace--------------";

        /// <summary>
        /// Key: user feedback
        /// </summary>
	    public const string MSG_USER_FEEDBACK = " user feedback";

        /// <summary>
        /// Key: Ticket
        /// </summary>
        public const string MSG_TICKET = " Ticket :";

	    /// <summary>
	    /// The trailing ellipsis suggests a progress text shown while the report is being sent, not
	    /// a final result.
	    /// </summary>
	    public const string MSG_SEND_FEDBK_RPT = "Sending the feedback report ...";

	    /// <summary>
	    /// The trailing space is part of the prompt text.
	    /// </summary>
	    public const string MSG_ENTER_FEED_BACK = "Enter your feedback / query. ";

        /// <summary>
        /// Key: Country
        /// </summary>
	    public const string MSG_COUNTRY = "Country: ";
        /// <summary>
        /// Key: Language
        /// </summary>
        public const string MSG_LANG = "Language: ";
        /// <summary>
        /// Key: Decimal
        /// </summary>
	    public const string MSG_DECI = "Decimal: ";
        /// <summary>
        /// Key: Thousands
        /// </summary>
	    public const string MSG_THOUSAND = "Thousands: ";
        /// <summary>
        /// Key: Time Format
        /// </summary>
	    public const string MSG_TIME_FORMAT = "Time Format: ";
        /// <summary>
        /// Shortt Date
        /// </summary>
	    public const string MSG_SHORT_DATE = "Short Date: ";

	    //Server constants
	    public const string MSG_WORKSTATION = "workstation";
	    /// <summary>
	    /// "domaincontroller" is contained in this value. Any substring or StartsWith test against
	    /// these role strings must check the SBS form first, or an SBS domain controller also
	    /// matches the plain domain controller.
	    /// </summary>
	    public const string MSG_SBSDOMAIN = "sbsdomaincontroller";
	    public const string MSG_DOMAIN = "domaincontroller";
	    /// <summary>
	    /// "server" is contained in this value, so as with the domain controller pair, a substring
	    /// test must check the SBS form before the plain one.
	    /// </summary>
	    public const string MSG_SBSSERVER = "sbsserver";
	    public const string MSG_SERVER = "server";
	    /// <summary>
	    /// The operating-system names are compared or shown as exact text, so changing spelling or
	    /// spacing alters any match made against them.
	    /// </summary>
	    public const string MSG_WINXP = "Microsoft Windows XP";
	    public const string MSG_WIN2003 = "Microsoft Windows 2003";
	    public const string MSG_WINVISTA = "Microsoft Windows Vista";
	    /// <summary>
	    /// "Windows Server 2008" is a prefix of MSG_WIN2008_R2SERVER. A Contains or StartsWith
	    /// match on this value also accepts the R2 name unless R2 is tested first.
	    /// </summary>
	    public const string MSG_WIN2008_SERVER = "Windows Server 2008";
	    public const string MSG_WIN2008 = "Microsoft Windows 2008";
	    public const string MSG_WIN7 = "Microsoft Windows 7";
	    public const string MSG_WIN2011SBS_SERVER = "Windows Server 2011 SBS";
	    public const string MSG_WIN2008_R2SERVER = "Windows Server 2008 R2";
	    public const string MSG_WIN8 = "Microsoft Windows 8";
	    public const string MSG_WIN2012 = "Windows Server 2012";
	    /// <summary>
	    /// The trailing space keeps the appended locale number apart from the label.
	    /// </summary>
	    public const string MSG_LOCID = "Locale ID: ";
	    /// <summary>
	    /// The leading "&lt;&lt;&lt; " and trailing space frame the sender text that is appended to
	    /// build the feedback heading.
	    /// </summary>
	    public const string MSG_FEED_FORM = "<<< Feedback from ";
	    /// <summary>
	    /// The leading and trailing spaces let this sit between a name and a version number when
	    /// concatenated.
	    /// </summary>
	    public const string MSG_VER = " - version: ";
	    /// <summary>
	    /// Two trailing spaces are kept so the appended operating-system name is set apart from the
	    /// label in the report.
	    /// </summary>
	    public const string MSG_OS = "Operating system:  ";
	    public const string MSG_PRXY_SERVER = "Proxy server? ";
	    /// <summary>
	    /// The trailing spaces are part of the label and separate it from the version number
	    /// appended after it.
	    /// </summary>
	    public const string MSG_BROW_VER = "Browser: Internet Explorer version  ";
	    /// <summary>
	    /// The {0} placeholder takes a name prefix and is followed by a space, so an empty argument
	    /// yields " Username" with a leading space.
	    /// </summary>
	    public const string MSG_IB_USRNAME = "{0} Username";
	    /// <summary>
	    /// The {0} placeholder takes the e-mail address, and the text ends in a newline so the next
	    /// report line starts fresh. It pairs with MSG_CPHONE, whose {1} expects the same argument
	    /// list.
	    /// </summary>
	    public const string MSG_EMAIL = "E-mail address: {0}\n";
	    /// <summary>
	    /// This format string uses placeholder {1}, not {0}, so string.Format must get at least two
	    /// arguments or it throws a FormatException. The {1} index lines up with using this text
	    /// together with MSG_EMAIL, whose {0} takes the address, in one format call.
	    /// </summary>
	    public const string MSG_CPHONE = "Contact phone number: {1}\n";
	    /// <summary>
	    /// This ends in two newlines, which leave a blank line between the heading and the
	    /// free-text feedback that follows.
	    /// </summary>
	    public const string MSG_TECH_ISSUES = "Technical issues/comments/suggestions:\n\n";

	    /// <summary>
	    /// The trailing space separates the label from the quota value appended to it. The same
	    /// holds for the used-space label.
	    /// </summary>
	    public const string MSG_TOT_QUOTA = "Total Quota: ";
	    public const string MSG_USED_SPACE = "Used space: ";

        /// <summary>
        /// This is a shorter wording than MSG_EXCH_NOTINSTALLED for the same condition. Each caller
        /// picks one, so editing one does not change the other.
        /// </summary>
        public const string EXCH_SRV_NOT_INSTALLED = "Exchange Server is not installed.";

        #endregion

        #endregion "Constants"
    }
}
