/*
 * Stores the tray application's settings as string entries in the appSettings section of .config
 * files. Each public call goes from CommonSettingsConfigurationReaderWriter to a matching method
 * in ConfigurationWhereandWhat, which picks the file and key text, and then to
 * MainReaderWriterofConfigurationFiles, which opens that file through a file map. Every key lives
 * in the user config file except the Username pair that targets the common file. Nothing is
 * cached: each Get reopens and parses the file, and each Write reopens, edits and saves it. Reads
 * give null and writes give false on any failure; the password is the only value encrypted, and
 * GetSchTime is the only getter with a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace RSyncTray
{
/// <summary>
/// Groups the config access layers: CommonSettingsConfigurationReaderWriter is the public facade, ConfigurationWhereandWhat
/// decides which file and key, and MainReaderWriterofConfigurationFiles does the file I/O.
/// </summary>
class ConfigurationReaderWriter
{
    // Reads and Writes to config files like username,password are those configurations
    public class CommonSettingsConfigurationReaderWriter
    { 
        // Writes Username to Config file
        public static bool WriteUsername(string Username)
        {
            // Returns false when the save failed; the value goes to the user file, apart from the
            // copy kept by WriteUsernameToCommonConfig.
            return ConfigurationWhereandWhat.WriteUsername(Username);
        }

        // Reads Username from Config file
        public static string GetUsername()
        {
            // Null when the user file or the key is missing, or when the read threw.
            return ConfigurationWhereandWhat.GetUsername();
        }

        // Writes modulename to Config file
        public static bool WritemoduleName(string moduleName)
        {
            return ConfigurationWhereandWhat.WritemoduleName(moduleName);
        }

        public static string GetmoduleName()
        {
            // Null when not stored; no default is supplied here, unlike GetSchTime.
            return ConfigurationWhereandWhat.GetmoduleName();
        }

        public static bool WriteportNumber(string portNumber)
        {
            // The port is stored as given text; nothing parses it or checks its range on the way
            // in.
            return ConfigurationWhereandWhat.WriteportNumber(portNumber);
        }

        public static string GetportNumber()
        {
            return ConfigurationWhereandWhat.GetportNumber();
        }

        public static bool WriteipAddress(string ipAddress)
        {
            // Stored verbatim; no address format is checked.
            return ConfigurationWhereandWhat.WriteipAddress(ipAddress);
        }

        public static string GetipAddress()
        {
            return ConfigurationWhereandWhat.GetipAddress();
        }

        // Writes Password to Config file
        public static bool WritePassword(string Password)
        {
           // Callers pass plain text; encryption happens in ConfigurationWhereandWhat before the
           // value reaches the file.
           return ConfigurationWhereandWhat.WritePassword(Password);
        }

        // Reads Password from Config file
        public static string GetPassword()
        {
            // Returns the plain text through the matching decrypt step; a missing key still
            // reaches Decrypt as null.
            return ConfigurationWhereandWhat.GetPassword();
        }

        public static bool WriteInitBackupStatus(string status)
        {
            // Status flags like this one are free-form strings; nothing here enforces values such
            // as true or false, so readers must compare against the exact text the writers used.
            return ConfigurationWhereandWhat.WriteInitBackupStatus(status);
        }

        public static string GetInitBackupStatus()
        {
            return ConfigurationWhereandWhat.GetInitBackupStatus();
        }

        public static bool WriteBackupInProgress(string BackupInProgress)
        {
            // Shares the user file with every other flag, so each write reopens and saves that
            // whole file.
            return ConfigurationWhereandWhat.WriteBackupInProgress(BackupInProgress);
        }

        public static string GetBackupInProgress()
        {
            return ConfigurationWhereandWhat.GetBackupInProgress();
        }

        public static bool WriteRestoreInProgress(string RestoreInProgress)
        {
            return ConfigurationWhereandWhat.WriteRestoreInProgress(RestoreInProgress);
        }

        public static string GetRestoreInProgress()
        {
            return ConfigurationWhereandWhat.GetRestoreInProgress();
        }

        public static bool WritePaused(string Paused)
        {
            return ConfigurationWhereandWhat.WritePaused(Paused);
        }

        public static string GetPaused()
        {
            return ConfigurationWhereandWhat.GetPaused();
        }

        public static bool WriteincListChanged(string status)
        {
            // The include and exclude change flags are separate keys, so setting one leaves the
            // other untouched.
            return ConfigurationWhereandWhat.WriteincListChanged(status);
        }

        public static string GetincListChanged()
        {
            return ConfigurationWhereandWhat.GetincListChanged();
        }

        public static bool WriteexcListChanged(string status)
        {
            return ConfigurationWhereandWhat.WriteexcListChanged(status);
        }

        public static string GetexcListChanged()
        {
            return ConfigurationWhereandWhat.GetexcListChanged();
        }

        public static bool WriteLoggedIn(string status)
        {
            return ConfigurationWhereandWhat.WriteLoggedIn(status);
        }

        public static string GetLoggedIn()
        {
            return ConfigurationWhereandWhat.GetLoggedIn();
        }

        public static bool WriteUsernameToCommonConfig(string username)
        {
            // Same key text as WriteUsername but in the common config file, so the two username
            // values can differ.
            return ConfigurationWhereandWhat.WriteUsernameToCommonConfig(username);
        }

        public static string GetUsernameFromCommonConfig()
        {
            return ConfigurationWhereandWhat.GetUsernameFromCommonConfig();
        }

        // Writes ScheduleTime to Config file
        public static bool WriteSchTime(string strSchTime)
        {
            // Stored under the key schPrevious.
            return ConfigurationWhereandWhat.WriteSchTime(strSchTime);
        }

        // Reads ScheduleTime from Config file
        public static string GetSchTime()
        {
            // The raw value is null when the key or file is missing, and empty when stored blank.
            string strValue = ConfigurationWhereandWhat.GetSchTime();
            if (String.IsNullOrEmpty(strValue))
            {
                // Both cases fall back to "0"; for example a user file with no schPrevious key
                // yields "0", while a stored "15" comes back unchanged.
                strValue = "0";
            }
            return strValue;
        }

        
        public static bool WriteStartIntBackup(string strData)
        {
            return ConfigurationWhereandWhat.WriteStartIntBackup(strData);
        }

        public static string GetStartIntBackup()
        {
            return ConfigurationWhereandWhat.GetStartIntBackup();
        }

        public static bool WriteEnableSchBackup(string strData)
        {
            return ConfigurationWhereandWhat.WriteEnableSchBackup(strData);
        }

        public static string GetEnableSchBackup()
        {
            return ConfigurationWhereandWhat.GetEnableSchBackup();
        }

        public static bool WriteScheduleBackup(string strData)
        {
            return ConfigurationWhereandWhat.WriteScheduleBackup(strData);
        }

        public static string GetScheduleBackup()
        {
            return ConfigurationWhereandWhat.GetScheduleBackup();
        }

        public static bool WriteRememberMeChecked(string strChecked)
        {
            return ConfigurationWhereandWhat.WriteRememberMeChecked(strChecked);
        }

        public static string GetRememberMeChecked()
        {
            return ConfigurationWhereandWhat.GetRememberMeChecked();
        }

        /// <summary>
        /// Write-only through this facade; no getter for LoginButtonClick is offered here.
        /// </summary>
        public static bool WriteLoginButtonClick(string status)
        {
            return ConfigurationWhereandWhat.WriteLoginButtonClick(status);
        }

        public static bool WriteUserSelectedRestorePath(string strPath)
        {
            // The path is stored as text and not checked for existence.
            return ConfigurationWhereandWhat.WriteUserSelectedRestorePath(strPath);
        }

        public static string GetUserSelectedRestorePath()
        {
            return ConfigurationWhereandWhat.GetUserSelectedRestorePath();
        }
    }

    // read/write from/to .config for C# applications
    public class MainReaderWriterofConfigurationFiles
    {
        // Returns the value stored under a key inside a .config file
        //Input : 1. Configurationfilepath
        //        2. keyTobeRead : This is the key stored inside the .config file
        public static string Read(string Configurationfilepath, string keyTobeRead)
        {
            //ExeConfigurationFileMap = maps logical config sections to specific configuration file on disk.
            try
            {
                Configuration config;
                // The map points the configuration system at this exact file instead of the
                // running executable's own config.
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = Configurationfilepath;
                // ConfigurationUserLevel.None opens the file without layering roaming or local
                // user configuration over it.
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                //Each file has a name/value pair and uses this key to get the value
                if ((config.HasFile) && (config.AppSettings.Settings[keyTobeRead] != null))
                {
                    // Reached only when the file exists and holds the key; a blank stored value
                    // comes back as an empty string, not null.
                    string strMessageValue = config.AppSettings.Settings[keyTobeRead].Value;
                    fileMap = null;
                    config = null;
                    return strMessageValue;
                }
                else
                {
                    // A missing file and a missing key both return null, so callers cannot tell
                    // which it was.
                    fileMap = null;
                    config = null;
                    return null;
                }
            }

            catch (Exception Ex)
            {
                // Any exception, such as malformed XML or denied access, also becomes null and its
                // details are dropped.
                return null;
            }
        }

        // Writes to .config  for C# applications
        //Returns false when the file could not be saved (locked, read-only, bad path), so the value was not stored
        public static bool Write(string Configurationfilepath, string keyTobeModified, string valueOftheKey)
        {
            //ExeConfigurationFileMap = maps logical config sections to specific configuration file on disk.
            try
            {
                Configuration config;
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = Configurationfilepath;
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                //Remove and add the key with new value -  To replace the exiting value;
                config.AppSettings.Settings.Remove(keyTobeModified);
                // The Remove comes first because Add on an existing key joins old and new values
                // with a comma instead of replacing; removing an absent key does nothing.
                config.AppSettings.Settings.Add(keyTobeModified, valueOftheKey);
                // Modified mode saves only the changed settings back to the mapped file.
                config.Save(ConfigurationSaveMode.Modified);

                //To Refresh the configuration Immediately
                ConfigurationManager.RefreshSection("AppSettings");

                fileMap = null;
                config = null;
                return true;
            }

            catch (Exception Ex)
            {
                // Failures while opening, editing or saving all become false, with the exception
                // details discarded.
                return false;
            }
        }
    }

    // Gets and writes configuration values in the user and common config files
    private class ConfigurationWhereandWhat
    {
        // Writes Username to the user config file
        public static bool WriteUsername(string Username)
        {
              // Most keys live in the per-user config file and are named by the ConfigurationKeys
              // member's text, so renaming an enum member orphans the values already stored.
              return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(),ConfigurationKeys.Username.ToString() , Username);
        }


        // Gets Username from the user config file
        public static string GetUsername()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.Username.ToString());
        }

        public static bool WritemoduleName(string moduleName)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.moduleName.ToString(), moduleName);
        }

        public static string GetmoduleName()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.moduleName.ToString());
        }

        public static bool WriteportNumber(string portNumber)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.portNumber.ToString(), portNumber);
        }

        public static string GetportNumber()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.portNumber.ToString());
        }

        public static bool WriteipAddress(string ipAddress)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.ipAddress.ToString(), ipAddress);
        }

        public static string GetipAddress()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.ipAddress.ToString());
        }

        public static bool WriteBackupInProgress(string BackupInProgress)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.BackupInProgress.ToString(), BackupInProgress);
        }

        // Gets BackupInProgress from the user config file
        public static string GetBackupInProgress()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.BackupInProgress.ToString());
        }

        // Encrypts and Writes Password to the user config file
        public static bool WritePassword(string Password)
        {
            // The file holds Encrypt's output, so reading it back works only through the matching
            // Decrypt in GetPassword, and a value edited by hand must already be in that form.
            return MainReaderWriterofConfigurationFiles.Write(
                               PathOfConfigFiles.UserConfigurationFilePath(),
                               ConfigurationKeys.Password.ToString(),
                               EncryptionDecryption.Encrypt(Password));
               
        }


        // Decrypts and Gets Password from the user config file
        public static string GetPassword()
        {
            // Read's null for a missing key or failed read is handed to Decrypt as is.
            return EncryptionDecryption.Decrypt(MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.Password.ToString()));
        }

        public static bool WritePaused(string Paused)
        {
            // Paused is one key in the user config file; each write replaces the previous value.
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.Paused.ToString(), Paused);
        }

        public static string  GetPaused()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.Paused.ToString());
        }

        public static bool WriteInitBackupStatus(string status)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.InitBackupStatus.ToString(), status);
        }

        public static string GetInitBackupStatus()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.InitBackupStatus.ToString());
        }



        public static bool WriteRestoreInProgress(string RestoreInProgress)
        {
            // Restore and backup progress are separate keys, so both can be set at once; this
            // layer does not check them against each other.
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.RestoreInProgress.ToString(), RestoreInProgress);
        }

        public static string GetRestoreInProgress()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.RestoreInProgress.ToString());
        }

        public static bool WriteincListChanged(string status)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.incListChanged.ToString(), status);
        }

        public static string GetincListChanged()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.incListChanged.ToString());
        }

        public static bool WriteexcListChanged(string status)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.excListChanged.ToString(), status);
        }

        public static string GetexcListChanged()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.excListChanged.ToString());
        }

        /// <summary>
        /// LoggedIn, LoginButtonClick and RememberMeChecked are separate keys, each written
        /// independently.
        /// </summary>
        public static bool WriteLoggedIn(string status)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.LoggedIn.ToString(), status);
        }

        public static string GetLoggedIn()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.LoggedIn.ToString());
        }

        public static bool WriteUsernameToCommonConfig(string Username)
        {
            // Targets the common file instead of the user file; the key text is still Username.
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.CommonConfigurationFilePath(), ConfigurationKeys.Username.ToString(), Username);
        }

        public static string GetUsernameFromCommonConfig()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.CommonConfigurationFilePath(), ConfigurationKeys.Username.ToString());
        }

        // Writes Scheduletime to the user config file
        public static bool WriteSchTime(string strSchTime)
        {
            // Schedule time is kept under the key schPrevious, not under a key matching the method
            // name.
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.schPrevious.ToString() , strSchTime);
        }

        // Gets Scheduletime from the user config file
        public static string GetSchTime()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.schPrevious.ToString());
        }

        public static bool WriteStartIntBackup(string strSchTime)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.StartIntBackup.ToString(), strSchTime);
        }

        public static string GetStartIntBackup()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.StartIntBackup.ToString());
        }

        public static bool WriteEnableSchBackup(string strData)
        {
            // EnableSchBackup and ScheduleBackup are separate keys; nothing here keeps them
            // consistent.
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.EnableSchBackup.ToString(), strData);
        }

        public static string GetEnableSchBackup()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.EnableSchBackup.ToString());
        }

        public static bool WriteScheduleBackup(string strStatus)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.ScheduleBackup.ToString(), strStatus);
        }

        public static string GetScheduleBackup()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.ScheduleBackup.ToString());
        }

        public static bool WriteRememberMeChecked(string strChecked)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.RememberMeChecked.ToString(), strChecked);
        }

        public static string GetRememberMeChecked()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.RememberMeChecked.ToString());
        }

        public static bool WriteLoginButtonClick(string status)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.LoginButtonClick.ToString(), status);
        }

        public static bool WriteUserSelectedRestorePath(string strPath)
        {
            return MainReaderWriterofConfigurationFiles.Write(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.UserSelectedRestorePath.ToString(), strPath);
        }

        public static string GetUserSelectedRestorePath()
        {
            return MainReaderWriterofConfigurationFiles.Read(PathOfConfigFiles.UserConfigurationFilePath(), ConfigurationKeys.UserSelectedRestorePath.ToString());
        }
    }
}

    /// <summary>
    /// Only member names matter: numeric values are never written, so reordering or adding members
    /// leaves stored settings readable.
    /// </summary>
    public enum ConfigurationKeys
    {
        /// <summary>
        /// Used as the key text in both the user and the common config file.
        /// </summary>
        Username,
        moduleName,
        portNumber,
        ipAddress,
        Password,
        InitBackupStatus,
        LoggedIn,
        excListChanged,
        incListChanged,
        Paused,
        RestoreInProgress,
        BackupInProgress,
        /// <summary>
        /// Key for the value handled by WriteSchTime and GetSchTime.
        /// </summary>
        schPrevious,
        StartIntBackup,
        EnableSchBackup,
        ScheduleBackup,
        RememberMeChecked,
        LoginButtonClick,
        UserSelectedRestorePath
    }
}
