/*
 * Builds the current user's settings and list file paths into static fields from
 * PathOfConfigFiles.UserFolderPath() and UserInfo.userName. InitialiseClass must run after
 * userName is set, and again whenever it changes, because the paths are fixed when it runs.
 */
using System.Collections.Generic;
using RSyncTray;
class XMLProcessor
{
// This method initializes the class
public static void InitialiseClass()
{
    userInfoFile = PathOfConfigFiles.UserFolderPath() + UserInfo.userName + "\\UserSettings.xml";
    ExcludeListFile = PathOfConfigFiles.UserFolderPath() + UserInfo.userName + "\\PathListXMLFile.xml";
    ExcludePatternFile = PathOfConfigFiles.UserFolderPath() + UserInfo.userName + "\\ExcludePatternsList.txt";
    BackupListFile = PathOfConfigFiles.UserFolderPath() + UserInfo.userName + "\\BackupListFile1.txt";
    AdvanceBackupListFile = PathOfConfigFiles.UserFolderPath() + UserInfo.userName + "\\AdvanceBackupListFile.txt";
    RestoreListFile = PathOfConfigFiles.UserFolderPath() + UserInfo.userName + "\\RestoreListFile.txt";
}        
    public static string userInfoFile;
public static string ExcludeListFile;
public static string ExcludePatternFile;
public static string RestoreListFile;
/// <summary>
/// These lists are not assigned here and stay null until other code fills them.
/// </summary>
public static List<IncludeExcludeItem> FullPathExcludeList;
public static List<IncludeExcludeItem> PartialPathExcludeList;
public static List<IncludeExcludeItem> IncludeList;
public static string BackupListFile;
public static string AdvanceBackupListFile;
}
