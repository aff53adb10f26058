/*
 * Builds file paths under a BriveDorVault folder in the roaming application data folder, either
 * shared or inside a subfolder named after App.user.username. Per-user paths go through
 * ApplicationdataFolderWithUsername, which falls back to the shared folder when no username is
 * set, so those files then sit beside CommonDetails.config. Each call recomputes its path, so
 * results follow later changes to the username.
 */
using System;
using System.Resources;
namespace RSyncTray
{
    public class PathOfConfigFiles
    {

        /// <summary>
        /// Evaluated once when the type is first used and holds the same text as
        /// ApplicationdataFolderWithOutUsername, but unlike the methods it can be reassigned.
        /// </summary>
        public static string ApplicationdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\";
        
        public static string UserConfigurationFilePath()
        { 
            // With no username the folder already ends in a separator, so this yields two
            // separators in a row before the file name.
            return ApplicationdataFolderWithUsername() + "\\UserDetails.config";
        }
        public static string UserScheduleFilePath()
        {
            return ApplicationdataFolderWithUsername() + "\\Schedule.xml";
        }
       
        //SQL Server Variables
        public static string UserSQLScheduleFilePath()
        {
            return ApplicationdataFolderWithUsername() + "\\SQLSchedule.xml";
        }
        public static string UserSQLNextScheduleFilePath()
        {
            // Returns the same path as the two Exchange next-schedule methods below, so all three
            // name one NextSchDat.xml file.
            return ApplicationdataFolderWithUsername() + "\\NextSchDat.xml";
        }

        #region "Exchange Server Vriable"
        public static string UserExServerScheduleFilePath()
        {
            return ApplicationdataFolderWithUsername() + "\\ExServerSchedule.xml";
        }
        public static string UserExServerNextScheduleFilePath()
        {
            return ApplicationdataFolderWithUsername() + "\\NextSchDat.xml";
        }

        public static string UserExServerBrickLevelScheduleFilePath()
        {
            return ApplicationdataFolderWithUsername() + "\\ExChangeBrickSchedule.xml";
        }
        public static string UserExServerBrickLevelNextScheduleFilePath()
        {
            return ApplicationdataFolderWithUsername() + "\\NextSchDat.xml";
        }               
         #endregion

        public static string CommonConfigurationFilePath()
        {
            return ApplicationdataFolderWithOutUsername() + "\\CommonDetails.config";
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
            // App.user itself must be non-null here; a null or empty username selects the shared
            // folder, while a whitespace-only one is still used as a subfolder name.
            if (!string.IsNullOrEmpty(App.user.username))
            {
                // The username is appended straight after the trailing separator, and each file
                // path adds its own separator, giving e.g.
                // ...\BriveDorVault\alice\UserDetails.config.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\" + App.user.username;
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BriveDorVault\\";
        }
    }
}
