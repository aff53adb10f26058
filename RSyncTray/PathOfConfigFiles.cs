using System;
using System.Resources;
namespace RSyncTray
{
    public class PathOfConfigFiles
    {

        /// <summary>
        /// Computed once when the class is first used; ApplicationdataFolderWithOutUsername builds
        /// the same text on every call.
        /// </summary>
        public static string ApplicationdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\";
        
        public static string UserConfigurationFilePath()
        { 
            string filePath = ApplicationdataFolderWithUsername() + "\\UserDetails.config";
            return filePath;
        }
        public static string UserScheduleFilePath()
        {
            string filePath = ApplicationdataFolderWithUsername() + "\\Schedule.xml";
            return filePath;
        }
       
        //SQL Server Variables
        public static string UserSQLScheduleFilePath()
        {
            string filePath = ApplicationdataFolderWithUsername() + "\\SQLSchedule.xml";
            return filePath;
        }
        /// <summary>
        /// The SQL, Exchange and brick-level "next schedule" paths all resolve to the same
        /// NextSchDat.xml.
        /// </summary>
        public static string UserSQLNextScheduleFilePath()
        {
            string filePath = ApplicationdataFolderWithUsername() + "\\NextSchDat.xml";
            return filePath;
        }

        #region "Exchange Server Vriable"
        public static string UserExServerScheduleFilePath()
        {
            string filePath = ApplicationdataFolderWithUsername() + "\\ExServerSchedule.xml";
            return filePath;
        }
        public static string UserExServerNextScheduleFilePath()
        {
            string filePath = ApplicationdataFolderWithUsername() + "\\NextSchDat.xml";
            return filePath;
        }

        public static string UserExServerBrickLevelScheduleFilePath()
        {
            string filePath = ApplicationdataFolderWithUsername() + "\\ExChangeBrickSchedule.xml";
            return filePath;
        }
        public static string UserExServerBrickLevelNextScheduleFilePath()
        {
            string filePath = ApplicationdataFolderWithUsername() + "\\NextSchDat.xml";
            return filePath;
        }               
         #endregion

        public static string CommonConfigurationFilePath()
        {
            string filePath = ApplicationdataFolderWithOutUsername() + "\\CommonDetails.config";
            return filePath;
        }
     
        public enum ConfigFileNames
        {
            Settings,
            Authorization,
            Common
        }

        public static string ApplicationdataFolderWithOutUsername()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\";
        }

        /// <summary>
        /// The folder that holds one folder per user (the same text as
        /// ApplicationdataFolderWithOutUsername, with its trailing separator).
        /// </summary>
        public static string UserFolderPath()
        {
            return ApplicationdataFolderWithOutUsername();
        }

        public static string ApplicationdataFolderWithUsername()
        {
            // App.user itself must be non-null here; only its username is checked.
            if (!string.IsNullOrEmpty(App.user.username))
            {
                // The username is appended straight after the trailing separator, and each file
                // path adds its own separator, giving e.g.
                // ...\BriveDorVault\alice\UserDetails.config.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\" + App.user.username;
            }
            // With no signed-in username, every per-user file lands in the shared folder beside
            // CommonDetails.config.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\";
        }
    }
}
