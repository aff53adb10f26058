using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CalmeFen
{
    /// <summary>
    /// File, profile (INI) and trace helpers shared by the SQL Server and Exchange classes. Static
    /// members work on the per-user data folder from GetLocalPath; an instance carries the data
    /// folder and install folder it was made with.
    /// </summary>
    public class Util
    {
        public enum BackupSetType { SQL, Exchange }

        public const string MsgBoxCaption = "BriveDor Vault";
        private const string IBCOMMON = "IBCOMMON";
        private static readonly object fileLock = new object();
        private static readonly byte[] pwdKey = new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes("CalmeFen.Util.EncryptPwd"));

        private string m_sLocalAppPath;

        /// <summary>sLocalAppPath is the data folder the traces and logs go to; callers also pass the install folder.</summary>
        public Util(string sLocalAppPath, string sInstallPath)
        {
            m_sLocalAppPath = sLocalAppPath;
        }

        #region Static members

        /// <summary>
        /// The per-user data folder as the tray stores it in IBLocalAppPath.txt beside the program
        /// (UTF-16, ending in a backslash). A missing or unreadable file gives an empty string.
        /// </summary>
        public static string GetLocalPath()
        {
            string sLocalPath = string.Empty;
            try
            {
                string sFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\IBLocalAppPath.txt";
                if (File.Exists(sFile))
                {
                    sLocalPath = File.ReadAllText(sFile, Encoding.Unicode);
                }
            }
            catch
            {
                sLocalPath = string.Empty;
            }
            return sLocalPath;
        }

        /// <summary>Appends a timestamped line to IBCOMMON\VaultPluginTrace.txt; never throws.</summary>
        public static void VaultPluginTrace(string sMessage)
        {
            AppendLine(GetLocalPath() + IBCOMMON + "\\VaultPluginTrace.txt", sMessage);
        }

        /// <summary>Appends a timestamped line to the session trace IBCOMMON\Session\SessionTrace.txt.</summary>
        public static void WriteSessionTrace(string sMessage)
        {
            try
            {
                Directory.CreateDirectory(GetLocalPath() + IBCOMMON + "\\Session");
            }
            catch
            {
            }
            AppendLine(GetLocalPath() + IBCOMMON + "\\Session\\SessionTrace.txt", sMessage);
        }

        /// <summary>Replaces the text of a status file with the given value.</summary>
        public static void WriteExchangeStatus(string sFile, string sStatus)
        {
            try
            {
                File.WriteAllText(sFile, sStatus);
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.WriteExchangeStatus: " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the job state ("completed", "completed error") as the whole text of the vault
        /// status file that AdvBackup and the tray poll.
        /// </summary>
        public static void VaultStatus(string sStatus, string sFile)
        {
            WriteExchangeStatus(sFile, sStatus);
        }

        /// <summary>Deletes a folder with its contents (bFolder) or a file; a missing one is skipped.</summary>
        public static void Delete(bool bFolder, string sPath)
        {
            try
            {
                if (bFolder && Directory.Exists(sPath))
                {
                    Directory.Delete(sPath, true);
                }
                else if (!bFolder && File.Exists(sPath))
                {
                    File.Delete(sPath);
                }
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.Delete: " + ex.ToString());
            }
        }

        /// <summary>Removes a backup set folder and everything in it.</summary>
        public static void DeleteBackupsetfolder(string sFolder)
        {
            Delete(true, sFolder);
        }

        /// <summary>
        /// When the drive of sPath is missing, moves the path to the first ready fixed drive and
        /// returns true with the new path; otherwise returns false and sNewPath is sPath.
        /// </summary>
        public static bool VerifyAndReassignFolderPath(string sPath, string sFolderName, out string sNewPath)
        {
            sNewPath = sPath;
            try
            {
                string sRoot = Path.GetPathRoot(sPath);
                if (string.IsNullOrEmpty(sRoot) || Directory.Exists(sRoot))
                {
                    return false;
                }
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                    {
                        sNewPath = drive.RootDirectory.FullName.TrimEnd('\\') + "\\" + sPath.Substring(sRoot.Length).TrimStart('\\');
                        VaultPluginTrace("Drive of " + sPath + " not found; " + sFolderName + " goes to " + sNewPath);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.VerifyAndReassignFolderPath: " + ex.ToString());
            }
            return false;
        }

        /// <summary>Sets sFileName to a timestamp file name and creates that empty file in IBCOMMON.</summary>
        public static void CreateTimeStampFile(ref string sFileName)
        {
            sFileName = DateTime.Now.ToString("MM-dd-yyyy HH-mm-ss") + ".txt";
            try
            {
                string sFile = GetLocalPath() + IBCOMMON + "\\" + sFileName;
                if (!File.Exists(sFile))
                {
                    File.WriteAllText(sFile, string.Empty);
                }
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.CreateTimeStampFile: " + ex.ToString());
            }
        }

        /// <summary>Encrypts a password for a backup set file (AES, Base64); empty stays empty.</summary>
        public static string EncryptPwd(string sPassword)
        {
            if (string.IsNullOrEmpty(sPassword))
                return string.Empty;
            using (Aes aes = Aes.Create())
            {
                aes.Key = pwdKey;
                aes.IV = new byte[16];
                byte[] plain = Encoding.UTF8.GetBytes(sPassword);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        private static string DecryptPwd(string sEncrypted)
        {
            if (string.IsNullOrEmpty(sEncrypted))
                return string.Empty;
            using (Aes aes = Aes.Create())
            {
                aes.Key = pwdKey;
                aes.IV = new byte[16];
                byte[] cipher = Convert.FromBase64String(sEncrypted);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>The one place that starts the SQL Server / Exchange helper programs.</summary>
        public static void ExecuteShellforSQLExchange(string sExecutablePath, string sCmdLineArgs, string sBackupType)
        {
            ExchServer.ExchClass.ExecuteShellforSQLExchange(sExecutablePath, sCmdLineArgs, sBackupType);
        }

        /// <summary>
        /// Adds "path>>size>>last write time" for each file matching sPattern in sFolder (and its
        /// subfolders when bRecursive) to lstItems; returns the total size in bytes.
        /// </summary>
        public static long GetFolderSizeItemsWithDate(string sFolder, string sPattern, bool bRecursive, ref List<string> lstItems)
        {
            long lTotal = 0;
            try
            {
                foreach (string sFile in Directory.GetFiles(sFolder, sPattern, bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    FileInfo info = new FileInfo(sFile);
                    lTotal += info.Length;
                    lstItems.Add(sFile + ">>" + info.Length + ">>" + info.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss"));
                }
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.GetFolderSizeItemsWithDate: " + ex.ToString());
            }
            return lTotal;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

        /// <summary>The 8.3 form of an existing path on Windows; elsewhere, or on failure, the path itself.</summary>
        public static string GetShortPath(string sPath)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return sPath;
            StringBuilder sbShort = new StringBuilder(1024);
            return GetShortPathName(sPath, sbShort, sbShort.Capacity) > 0 ? sbShort.ToString() : sPath;
        }

        private static void AppendLine(string sFile, string sMessage)
        {
            try
            {
                lock (fileLock)
                {
                    File.AppendAllText(sFile, "[" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "] " + sMessage + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Instance members

        /// <summary>Appends a timestamped line to IBCOMMON\Tracefile.txt under this object's data folder.</summary>
        public void Write_Trace(string sMessage)
        {
            AppendLine(m_sLocalAppPath + "\\" + IBCOMMON + "\\Tracefile.txt", sMessage);
        }

        /// <summary>Appends "status: message" to the named log file in IBCOMMON (0 started, 1 done, 2 error).</summary>
        public void Write_Log(string sLogFile, string sMessage, int iStatus)
        {
            AppendLine(m_sLocalAppPath + "\\" + IBCOMMON + "\\" + sLogFile, iStatus + ": " + sMessage);
        }

        /// <summary>Writes sContent as the whole of sPath + sFile in the given encoding.</summary>
        public bool WriteFile(string sPath, string sFile, string sContent, Encoding encoding)
        {
            try
            {
                File.WriteAllText(sPath + sFile, sContent, encoding);
                return true;
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.WriteFile: " + ex.ToString());
                return false;
            }
        }

        /// <summary>Reads the whole of sPath + sFile as ASCII (a byte order mark wins); false when it can't.</summary>
        public bool Read_File_ASCII(string sPath, string sFile, ref string sContent)
        {
            return ReadASCII(sPath + sFile, false, ref sContent);
        }

        /// <summary>Reads the first line of sPath + sFile as ASCII (a byte order mark wins).</summary>
        public bool Read_File_Line_ASCII(string sPath, string sFile, ref string sLine)
        {
            return ReadASCII(sPath + sFile, true, ref sLine);
        }

        private static bool ReadASCII(string sFile, bool bFirstLine, ref string sText)
        {
            try
            {
                using (StreamReader reader = new StreamReader(sFile, Encoding.ASCII, true))
                {
                    sText = bFirstLine ? reader.ReadLine() ?? string.Empty : reader.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.ReadASCII: " + ex.ToString());
                return false;
            }
        }

        /// <summary>Reads sPath + sFile as UTF-8: the whole text for iLine -1, else that line. A missing file leaves sContent.</summary>
        public bool ReadUTF8file(string sPath, string sFile, ref string sContent, int iLine)
        {
            try
            {
                if (!File.Exists(sPath + sFile))
                    return false;
                if (iLine < 0)
                    sContent = File.ReadAllText(sPath + sFile, Encoding.UTF8);
                else
                {
                    string[] lines = File.ReadAllLines(sPath + sFile, Encoding.UTF8);
                    sContent = iLine < lines.Length ? lines[iLine] : string.Empty;
                }
                return true;
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.ReadUTF8file: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads sKey from [sSection] of the INI file sPath + sFile the way GetPrivateProfileString
        /// does: names match without regard to case, the value is trimmed and loses one pair of
        /// enclosing quotes, and a missing file, section or key gives an empty string.
        /// </summary>
        public void ReadUserProfile(string sPath, string sFile, string sSection, string sKey, ref string sValue)
        {
            sValue = string.Empty;
            try
            {
                Encoding encoding;
                List<string> lines;
                lock (fileLock)
                    lines = ReadIniLines(sPath + sFile, out encoding);
                int iEnd;
                int iLine = FindIniKey(lines, sSection, sKey, out iEnd);
                if (iLine >= 0)
                {
                    string sText = lines[iLine].Substring(lines[iLine].IndexOf('=') + 1).Trim();
                    if (sText.Length > 1 && (sText[0] == '"' || sText[0] == '\'') && sText[sText.Length - 1] == sText[0])
                        sText = sText.Substring(1, sText.Length - 2);
                    sValue = sText;
                }
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.ReadUserProfile: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets sKey=sValue in [sSection] of the INI file sPath + sFile the way
        /// WritePrivateProfileString does: an existing key is replaced in place, a new key goes at
        /// the end of its section, a new section at the end of the file, and the file keeps its
        /// encoding (a new file gets the system default). Other lines are left as they are.
        /// </summary>
        public bool WriteUserProfile(string sPath, string sFile, string sSection, string sKey, string sValue)
        {
            try
            {
                lock (fileLock)
                {
                    Encoding encoding;
                    List<string> lines = ReadIniLines(sPath + sFile, out encoding);
                    int iEnd;
                    int iLine = FindIniKey(lines, sSection, sKey, out iEnd);
                    string sEntry = sKey + "=" + sValue;
                    if (iLine >= 0)
                        lines[iLine] = sEntry;
                    else if (iEnd < 0)
                    {
                        lines.Add("[" + sSection + "]");
                        lines.Add(sEntry);
                    }
                    else
                    {
                        // After the section's last non-blank line.
                        while (lines[iEnd - 1].Trim().Length == 0)
                            iEnd--;
                        lines.Insert(iEnd, sEntry);
                    }
                    File.WriteAllText(sPath + sFile, string.Join("\r\n", lines.ToArray()) + "\r\n", encoding);
                }
                return true;
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.WriteUserProfile: " + ex.ToString());
                return false;
            }
        }

        private static List<string> ReadIniLines(string sFile, out Encoding encoding)
        {
            // The system code page without a byte order mark (Mono's default UTF-8 would add one).
            encoding = Encoding.Default.CodePage == 65001 ? new UTF8Encoding(false) : Encoding.Default;
            List<string> lines = new List<string>();
            if (!File.Exists(sFile))
                return lines;
            using (StreamReader reader = new StreamReader(sFile, encoding, true))
            {
                string sText = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
                lines.AddRange(sText.Replace("\r\n", "\n").Split('\n'));
            }
            // A final line break leaves one empty entry; it is written back by the join.
            if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);
            return lines;
        }

        private static bool IsIniSection(string sLine)
        {
            string sTrim = sLine.Trim();
            return sTrim.StartsWith("[") && sTrim.IndexOf(']') > 0;
        }

        /// <summary>
        /// Returns the line of sKey in [sSection] or -1; iEnd is the index after the section's
        /// last line, or -1 when the section is missing.
        /// </summary>
        private static int FindIniKey(List<string> lines, string sSection, string sKey, out int iEnd)
        {
            iEnd = -1;
            int iFound = -1;
            bool bInSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                if (IsIniSection(lines[i]))
                {
                    if (bInSection)
                        return iFound;
                    string sTrim = lines[i].Trim();
                    bInSection = string.Equals(sTrim.Substring(1, sTrim.IndexOf(']') - 1).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                        iEnd = i + 1;
                    continue;
                }
                if (!bInSection)
                    continue;
                iEnd = i + 1;
                int iEq = lines[i].IndexOf('=');
                if (iFound < 0 && iEq > 0 && string.Equals(lines[i].Substring(0, iEq).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    iFound = i;
            }
            return iFound;
        }

        /// <summary>
        /// File name of a backup set's data (the set name with characters not allowed in file
        /// names replaced by '_'); with bFullPath, its path in IBCOMMON (or IBCOMMON\user).
        /// </summary>
        public string GetBackupsetFilename(string sBackupSetName, string sUserName, bool bFullPath)
        {
            string sName = sBackupSetName;
            foreach (char c in Path.GetInvalidFileNameChars())
                sName = sName.Replace(c, '_');
            if (!bFullPath)
                return sName;
            return GetLocalPath() + IBCOMMON + "\\" + (string.IsNullOrEmpty(sUserName) ? string.Empty : sUserName + "\\") + sName;
        }

        /// <summary>
        /// Records a backup set (name, type, data file) in IBCOMMON\[user\]BackupSets.xml, replacing
        /// an earlier entry of the same name. False when the file can't be written.
        /// </summary>
        public bool WriteBackupSetXML(string sBackupSetName, string sUserName, BackupSetType type)
        {
            try
            {
                string sFile = GetLocalPath() + IBCOMMON + "\\" + (string.IsNullOrEmpty(sUserName) ? string.Empty : sUserName + "\\") + "BackupSets.xml";
                XmlDocument doc = new XmlDocument();
                if (File.Exists(sFile))
                    doc.Load(sFile);
                else
                    doc.AppendChild(doc.CreateElement("BackupSets"));
                XmlElement set = null;
                foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("BackupSet"))
                    if (e.GetAttribute("Name") == sBackupSetName)
                        set = e;
                if (set == null)
                    set = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("BackupSet"));
                set.SetAttribute("Name", sBackupSetName);
                set.SetAttribute("Type", type.ToString());
                set.SetAttribute("File", GetBackupsetFilename(sBackupSetName, sUserName, false));
                doc.Save(sFile);
                return true;
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.WriteBackupSetXML: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads a SQL Server backup set as SQLServerClass.SaveBackupSet writes it
        /// (&lt;set file&gt;_bkpdata.txt, UTF-16): Server, Username, Password (decrypted) and LocalPath
        /// from their key=value lines, and "Databases" (string[]) from the other non-empty lines.
        /// Null when the file can't be read.
        /// </summary>
        public Hashtable GetSQLBackupsetContent(string sUserName, string sBackupSetName)
        {
            try
            {
                string sFile = GetBackupsetFilename(sBackupSetName, sUserName, true) + "_bkpdata.txt";
                if (!File.Exists(sFile))
                    return null;
                Hashtable hashContent = new Hashtable();
                List<string> lstDatabases = new List<string>();
                foreach (string sLine in File.ReadAllLines(sFile, Encoding.Unicode))
                {
                    int iEq = sLine.IndexOf('=');
                    string sKey = iEq > 0 ? sLine.Substring(0, iEq) : string.Empty;
                    if (lstDatabases.Count == 0 && (sKey == "Server" || sKey == "Username" || sKey == "Password" || sKey == "LocalPath"))
                        hashContent[sKey] = sKey == "Password" ? DecryptPwd(sLine.Substring(iEq + 1)) : sLine.Substring(iEq + 1);
                    else if (sLine.Trim().Length > 0)
                        lstDatabases.Add(sLine);
                }
                if (lstDatabases.Count > 0)
                    hashContent["Databases"] = lstDatabases.ToArray();
                return hashContent;
            }
            catch (Exception ex)
            {
                VaultPluginTrace("Error in Util.GetSQLBackupsetContent: " + ex.ToString());
                return null;
            }
        }

        #endregion
    }
}
