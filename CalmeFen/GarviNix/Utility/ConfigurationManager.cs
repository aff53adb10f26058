/*
 * Keeps one process-wide copy of two INI-style key/value tables and a schedule text, read from
 * files under the IBCOMMON folder of the local application path. The user profile table loads
 * lazily on first lookup. The server profile table lives in a subfolder named by the user
 * profile's UserName value, so it can only load after the user profile has. A FileSystemWatcher on
 * IBCOMMON and its subfolders reloads whichever table or schedule text matches a changed file, and
 * sets ShowDesktopNotification when a particular job-name file appears. Failures are traced and
 * turned into empty results rather than thrown.
 */
namespace GarviNix.Utility
{
    #region Class Imports

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;
    using System.Security.Cryptography;
    using System.Configuration;
    using CalmeFen;


    #endregion

    public class ConfigurationManager
    {
        #region Private Members
        /// <summary>
        /// Built by the static initializer the first time the type is used, so the constructor's
        /// folder creation and watcher start happen once per process.
        /// </summary>
        private static ConfigurationManager instance = new ConfigurationManager();
        private Dictionary<string, string> userProfileValues;
        private Dictionary<string, string> serverProfileValues;

        private string IBWINIDRIVEINI = "brivedor.ini";
        private string IBWINSERVERINI = "idriveserver.ini";
        private string IBCOMMON = "IBCOMMON";
        private string SCHDATAFILE = string.Empty;
        /// <summary>
        /// Field initializers run before the constructor body, so this path is already set when the
        /// constructor builds the IBCOMMON folder path.
        /// </summary>
        private string APPPATH = CalmeFen.Util.GetLocalPath();
        private string m_SchedulerData = string.Empty;
        private FileSystemWatcher fileWatcher = null;
        #endregion

        #region Public Properties
        /// <summary>
        /// Set to true by the watcher when the job-name file is created; nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool ShowDesktopNotification { get; set; }
        #endregion

        #region Public Static Properties

        public static ConfigurationManager Instance
        {
            get
            {
                return instance;
            }
        }


        public string ScheduleData
        {
            get { return m_SchedulerData; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Any failure here, including folder creation or watcher setup, is traced and swallowed,
        /// so the instance still exists with empty tables and possibly no watcher.
        /// </summary>
        private ConfigurationManager()
        {
            try
            {
                userProfileValues = new Dictionary<string, string>();
                serverProfileValues = new Dictionary<string, string>();

                if (!Directory.Exists(APPPATH + "\\" + IBCOMMON))
                    Directory.CreateDirectory(APPPATH + "\\" + IBCOMMON);

                fileWatcher = new FileSystemWatcher(APPPATH + "\\" + IBCOMMON);
                // Subfolders are watched so that the per-user server INI, which sits one level
                // down, also triggers reloads.
                fileWatcher.IncludeSubdirectories = true;

                fileWatcher.Changed += new FileSystemEventHandler(fileWatcher_Changed);
                fileWatcher.Created += new FileSystemEventHandler(fileWatcher_Created);
                fileWatcher.Deleted += new FileSystemEventHandler(fileWatcher_Deleted);

                // Enabled only after all three handlers are attached, so no event is raised before
                // its handler is in place.
                fileWatcher.EnableRaisingEvents = true;

                LoadScheduleData();
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.ConfigurationManager: " + ex.ToString());
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Reads ini file data to dictionary.
        /// </summary>
        /// <param name="inifile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetINIValues(string inifile)
        {
            // Stays empty if the read fails, so a missing or locked file yields an empty
            // dictionary instead of an exception.
            string fileContent = string.Empty;
            try
            {
                using (StreamReader reader = new StreamReader(inifile, Encoding.ASCII))
                {
                    fileContent = reader.ReadToEnd();
                    reader.Close();
                }


            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.GetINIValues: " + ex.ToString());
            }

            // Splitting on both CR and LF leaves empty strings between CRLF pairs; the '=' filter
            // below drops them, along with any other line lacking '='.
            IEnumerable<string> strValues = fileContent.Split(new char[] { '\r', '\n' });
            {
                // The key is the text before the first '=' and the value the text between the
                // first and second '=', both untrimmed: "UserName=bob" gives ("UserName","bob"),
                // "A=b=c" gives ("A","b"), and "Key = v" gives ("Key "," v"). A repeated key makes
                // ToDictionary throw ArgumentException, which this method does not catch; the
                // callers' catch blocks handle it.
                Dictionary<string, string> dict = strValues.Where(keyvalue => keyvalue.Contains("="))
                                                          .ToList()
                                                          .ToDictionary(k => k.Split('=')[0], k => k.Split('=')[1]);
                return dict;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Gets the value from UserProfile from Dictionary
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetUserProfileValue(string key)
        {
            try
            {
                // Reload happens whenever the table is empty, so an INI file with no key=value
                // lines is re-read on every call.
                if (userProfileValues == null || userProfileValues.Count == 0)
                    userProfileValues = GetINIValues(APPPATH + "\\IBCOMMON\\" + IBWINIDRIVEINI);

                if (userProfileValues.ContainsKey(key))
                    return userProfileValues[key];

                return string.Empty;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.GetUserProfileValue: " + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the values from ServerProfile from dictionary.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetServerProfileValue(string key)
        {
            try
            {
                if (serverProfileValues == null || serverProfileValues.Count == 0)
                {
                    // Needs userProfileValues to hold UserName, which only happens after the user
                    // profile has loaded through GetUserProfileValue or the watcher; otherwise the
                    // indexer throws KeyNotFoundException and the catch returns an empty string.
                    serverProfileValues = GetINIValues(APPPATH + "\\IBCOMMON\\" + userProfileValues["UserName"] + "\\" + IBWINSERVERINI);
                }
                if (serverProfileValues.ContainsKey(key))
                    return serverProfileValues[key];

                return string.Empty;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.GetServerProfileValue: " + ex.ToString());
                return string.Empty;
            }
        }
        #endregion

        #region File Watch Events
        void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                // e.Name is relative to the watched folder, so the user INI matches only when it
                // sits directly in IBCOMMON, while the server INI is matched by full path under
                // the UserName subfolder. Exceptions here, such as a missing UserName, are
                // discarded without a trace.
                if (e.Name == IBWINIDRIVEINI)
                    userProfileValues = GetINIValues(e.FullPath);
                else if (e.FullPath == APPPATH + "\\" + IBCOMMON + "\\" + userProfileValues["UserName"] + "\\" + IBWINSERVERINI)
                    serverProfileValues = GetINIValues(e.FullPath);
                else if (e.Name == SCHDATAFILE)
                    LoadScheduleData();
            }
            catch (Exception)
            {
            }
        }
        void fileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (e.Name == SCHDATAFILE)
                    LoadScheduleData();
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.fileWatcher_Deleted: " + ex.ToString());
            }
        }
        void fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                // The job-name test ignores case; the schedule file test that follows is
                // case-sensitive.
                if (string.Compare(e.Name, "ibwincurjobname.txt", true) == 0)
                    ShowDesktopNotification = true;
                else if (e.Name == SCHDATAFILE)
                    LoadScheduleData();
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.fileWatcher_Created: " + ex.ToString());
            }
        }
        /// <summary>
        /// Inserts or overwrites in the in-memory user profile only; the INI file itself is not
        /// written.
        /// </summary>
        private void AddKeyValue(string key, string value)
        {
            try
            {
                if (userProfileValues.ContainsKey(key))
                    userProfileValues[key] = value;
                else
                    userProfileValues.Add(key, value);
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.AddKeyValue: " + ex.ToString());
            }
        }

        private void LoadScheduleData()
        {
            try
            {
                // The schedule text is read as UTF-16 (Encoding.Unicode). When the file is absent,
                // the cached text is cleared, while a read error leaves the previous text in
                // place.
                if (File.Exists(APPPATH + IBCOMMON + "\\" + SCHDATAFILE))
                {
                    using (StreamReader reader = new StreamReader(APPPATH + IBCOMMON + "\\" + SCHDATAFILE, Encoding.Unicode))
                    {
                        m_SchedulerData = reader.ReadToEnd();
                        reader.Close();
                    }
                }
                else
                    m_SchedulerData = string.Empty;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ConfigurationManager.LoadScheduleData: " + ex.ToString());
            }
        }
        #endregion
    }
}
