// Stand-in for Microsoft Exchange Server itself, shared by the ExchDBBkp.dll stand-in and the
// helper program stand-ins (id_exchbkp*.exe, id_exchbrick.exe, brivedor_reg.exe).
// The "Exchange" is the folder named by the environment variable EXCHANGE_STANDIN_DIR:
//   <dir>\<Server>\<Database>\            a 2010/2013 mailbox database; its files are the store files,
//   <dir>\<Server>\<Database>\<Mailbox>\  each subfolder is a mailbox holding its items.
//   Before 2010 a storage group level sits between: <dir>\<Server>\<StorageGroup>\<Store>\<Mailbox>\.
// A mailbox backup (".pst") is a zip of the mailbox folder; before 2010 a store's backup is
// "<store>.edb", the store folder packed the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace ExchDBBkp
{
    internal static class StandInExchange
    {
        public static string Root
        {
            get { return Norm(Environment.GetEnvironmentVariable("EXCHANGE_STANDIN_DIR") ?? "").TrimEnd('\\', '/'); }
        }

        /// <summary>Callers build paths with backslashes; on Unix they become '/'.</summary>
        public static string Norm(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        /// <summary>The per-user data folder, as IBLocalAppPath.txt beside the program gives it, without a trailing separator.</summary>
        public static string LocalPath()
        {
            string dir = Path.GetDirectoryName(typeof(StandInExchange).Assembly.Location);
            return Norm(File.ReadAllText(Path.Combine(dir, "IBLocalAppPath.txt")).Trim('\0', ' ', '\r', '\n')).TrimEnd('\\', '/');
        }

        public static string Common(string file) { return Path.Combine(LocalPath(), "IBCOMMON", file); }

        /// <summary>The version the setup keys in the registry give (2013, 2010, 2007, else 2003).</summary>
        public static long RegistryVersion()
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);
            foreach (var v in new[] { Tuple.Create(@"SOFTWARE\Microsoft\ExchangeServer\v15\Setup", 2013L), Tuple.Create(@"SOFTWARE\Microsoft\ExchangeServer\v14\Setup", 2010L), Tuple.Create(@"SOFTWARE\Microsoft\Exchange\v8.0\Setup", 2007L) })
                using (RegistryKey k = hklm.OpenSubKey(v.Item1))
                    if (k != null) return v.Item2;
            return 2003;
        }

        public static string[] Names(string parent)
        {
            return Directory.Exists(parent) ? Directory.GetDirectories(parent).Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray() : new string[0];
        }

        public static string[] Servers() { return Names(Root); }

        /// <summary>Database (or pre-2010 store) folders: two levels down for 2010/2013, three before.</summary>
        public static IEnumerable<string> Databases(long version)
        {
            foreach (string server in Servers())
                foreach (string level1 in Directory.GetDirectories(Path.Combine(Root, server)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
                    if (version >= 2010) yield return level1;
                    else foreach (string store in Directory.GetDirectories(level1).OrderBy(n => n, StringComparer.OrdinalIgnoreCase)) yield return store;
        }

        public static string FindDatabase(string name, long version)
        {
            return Databases(version).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string ServerOf(string database, long version)
        {
            string dir = Path.GetDirectoryName(database);
            return Path.GetFileName(version >= 2010 ? dir : Path.GetDirectoryName(dir));
        }

        public static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from)) CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static bool Cancelled(string cancelFile)
        {
            return cancelFile != null && File.Exists(cancelFile) && File.ReadAllText(cancelFile).Trim() == "3";
        }

        /// <summary>
        /// Copies each named database into dest\name\ (before 2010: packs each store into
        /// dest\name.edb) until the cancel file reads "3", records the
        /// server, version and databases in dest\ExchBackupINI.ini and returns the names backed up.
        /// </summary>
        public static List<string> Backup(IEnumerable<string> names, string dest, long version, string cancelFile)
        {
            var done = new List<string>();
            dest = Norm(dest);
            string server = string.Empty;
            var groups = new Dictionary<string, List<string>>();
            foreach (string name in names.Select(n => n.Trim().TrimEnd('\\')).Where(n => n.Length > 0))
            {
                if (Cancelled(cancelFile)) break;
                string db = FindDatabase(name, version);
                if (db == null) continue;
                if (version >= 2010) CopyTree(db, Path.Combine(dest, Path.GetFileName(db)));
                else Pack(db, Path.Combine(dest, Path.GetFileName(db) + ".edb"));
                done.Add(Path.GetFileName(db));
                server = ServerOf(db, version);
                string group = Path.GetFileName(Path.GetDirectoryName(db));
                if (!groups.ContainsKey(group)) groups[group] = new List<string>();
                groups[group].Add(Path.GetFileName(db));
            }
            string ini = Path.Combine(dest, "ExchBackupINI.ini");
            IniWrite(ini, "EXCHINFO", "ExchServer", server);
            IniWrite(ini, "EXCHINFO", "ExchVersion", version.ToString());
            if (version >= 2010)
                IniWrite(ini, "EXCHINFO", "EXCHDatabaseNames", string.Join("\b", done));
            else
            {
                IniWrite(ini, "EXCHINFO", server, string.Join("", groups.Keys.Select(g => g + "#")));
                foreach (var g in groups) IniWrite(ini, "EXCHINFO", g.Key, string.Join("", g.Value.Select(s => s + "#")));
            }
            return done;
        }

        /// <summary>
        /// Puts each named database of the backup in backupFolder back into the Exchange folder (on
        /// server, or the server the backup names). Writes failureFile when one cannot be restored.
        /// </summary>
        public static void Restore(IEnumerable<string> names, string backupFolder, string server, long version, string failureFile)
        {
            backupFolder = Norm(backupFolder);
            if (string.IsNullOrEmpty(server)) server = IniRead(Path.Combine(backupFolder, "ExchBackupINI.ini"), "EXCHINFO", "ExchServer");
            var failed = new List<string>();
            foreach (string name in names.Select(n => n.Trim()).Where(n => n.Length > 0))
            {
                string source = Path.Combine(backupFolder, version >= 2010 ? name : name + ".edb");
                string target = FindDatabase(name, version);
                if (target == null && version >= 2010 && server.Length > 0 && Directory.Exists(Path.Combine(Root, server)))
                    target = Path.Combine(Root, server, name);
                if (!(Directory.Exists(source) || File.Exists(source)) || target == null) { failed.Add(name); continue; }
                if (version >= 2010) CopyTree(source, target); else Unpack(source, target);
            }
            if (failed.Count > 0)
                File.WriteAllText(failureFile, "Unable to restore: " + string.Join(", ", failed));
        }

        /// <summary>Packs the folder (a mailbox, or a store before 2010) into pst (a zip of its items).</summary>
        public static void Pack(string mailbox, string pst)
        {
            pst = Norm(pst);
            Directory.CreateDirectory(Path.GetDirectoryName(pst));
            if (File.Exists(pst)) File.Delete(pst);
            ZipFile.CreateFromDirectory(mailbox, pst);
        }

        /// <summary>Unpacks pst into the folder, replacing items of the same name.</summary>
        public static void Unpack(string pst, string mailbox)
        {
            using (ZipArchive zip = ZipFile.OpenRead(Norm(pst)))
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string path = Path.Combine(mailbox, entry.FullName.Replace('\\', '/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name.Length > 0) entry.ExtractToFile(path, true);
                }
        }

        /// <summary>Minimal INI write that keeps every other section and key of the file.</summary>
        public static void IniWrite(string path, string section, string key, string value)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            int start = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (start < 0) { lines.Add("[" + section + "]"); start = lines.Count - 1; }
            int end = start + 1;
            while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
            int at = lines.FindIndex(start + 1, end - start - 1, l => l.Split('=')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
            if (at >= 0) lines[at] = key + "=" + value; else lines.Insert(end, key + "=" + value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines, Encoding.ASCII);
        }

        public static string IniRead(string path, string section, string key)
        {
            if (!File.Exists(path)) return string.Empty;
            bool inSection = false;
            foreach (string line in File.ReadAllLines(path))
            {
                string t = line.Trim();
                if (t.StartsWith("[")) inSection = t.Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase);
                else if (inSection && t.Split('=')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase)) return t.Substring(t.IndexOf('=') + 1).Trim();
            }
            return string.Empty;
        }
    }
}
