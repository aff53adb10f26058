// Stand-in for id_sqlbackup.exe, the SQL Server backup helper that CalmeFen's SQLServerClass runs
// beside the program. A "SQL Server" is the folder %SQLSERVER_STANDIN_ROOT%\<server name>; database
// <db> is the file <db>.mdf in it, with its log <db>_log.ldf when present (the same setting and
// layout as stubs/SQLSrvBackup). Credentials are not checked.
//   1 server [db] user pwd backupDir statusDir log errlog status trace "" "" ""  -> backupDir\[db].dmp
//   2 server name user pwd dumpDir statusDir log errlog status trace "" "" ""    -> restores dumpDir\name.dmp as name
//   5 server dump user pwd dumpDir statusDir log errlog status trace new dataDir logDir -> restores dumpDir\dump.dmp as new
// A dump is a text header ("SQLSTANDIN DUMP", one "D|L<TAB>name<TAB>path<TAB>length" line per file,
// an empty line) followed by the files' bytes; stubs/SQLSrvBackup reads the header for GetFilePaths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IdSqlBackup
{
    static class Program
    {
        const string Magic = "SQLSTANDIN DUMP";

        static int Main(string[] a)
        {
            if (a.Length < 11)
            {
                Console.Error.WriteLine("usage: id_sqlbackup 1|2|5 server database user password folder statusFolder log errlog status trace [newName dataFolder logFolder]");
                return 1;
            }
            string status = a[6], what = (a[0] == "1" ? "Backup" : "Restore") + " of database " + (a[0] == "5" ? a[11] : a[2]);
            try
            {
                string server = ServerFolder(a[1]);
                if (a[0] == "1")
                    Backup(server, Unbracket(a[2]), a[5] + "\\" + a[2] + ".dmp");
                else if (a[0] == "2")
                    Restore(a[5] + "\\" + a[2] + ".dmp", Unbracket(a[2]), server, server);
                else if (a[0] == "5" && a.Length >= 14)
                    Restore(a[5] + "\\" + a[2] + ".dmp", Unbracket(a[11]), a[12] == "" ? server : a[12], a[13] == "" ? server : a[13]);
                else
                    throw new ArgumentException("Unknown mode " + a[0]);
                Write(status, a[7], what + " completed.\r\n", true);
                Write(status, a[9], "Completed", false);
                Write(status, a[10], what + " completed.\r\n", true);
                return 0;
            }
            catch (Exception ex)
            {
                Write(status, a[7], what + " failed.\r\n", true);
                Write(status, a[8], what + " failed: " + ex.Message + "\r\n", true);
                Write(status, a[9], "Failed", false);
                Write(status, a[10], what + " failed: " + ex + "\r\n", true);
                return 1;
            }
        }

        // The callers build Windows paths; the file system here wants slashes.
        static string Fs(string path)
        {
            return path.Replace('\\', '/');
        }

        static string ServerFolder(string server)
        {
            string root = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_ROOT");
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(server))
                throw new IOException("SQL Server '" + server + "' does not exist or access denied.");
            string folder = root.TrimEnd('/', '\\') + "\\" + server;
            if (!Directory.Exists(Fs(folder)))
                throw new IOException("SQL Server '" + server + "' does not exist or access denied.");
            return folder;
        }

        static string Unbracket(string name)
        {
            return name.Length >= 2 && name.StartsWith("[") && name.EndsWith("]") ? name.Substring(1, name.Length - 2) : name;
        }

        static void Write(string folder, string name, string text, bool append)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(folder))
                return;
            string path = Fs(folder + "\\" + name);
            if (append) File.AppendAllText(path, text); else File.WriteAllText(path, text);
        }

        static void Backup(string server, string db, string dump)
        {
            string data = server + "\\" + db + ".mdf", log = server + "\\" + db + "_log.ldf";
            if (!File.Exists(Fs(data)))
                throw new IOException("Database '" + db + "' does not exist.");
            var files = new List<string[]> { new[] { "D", db, data } };
            if (File.Exists(Fs(log)))
                files.Add(new[] { "L", db + "_log", log });
            var header = new StringBuilder(Magic + "\n");
            var contents = new List<byte[]>();
            foreach (string[] f in files)
            {
                byte[] bytes = File.ReadAllBytes(Fs(f[2]));
                contents.Add(bytes);
                header.Append(f[0] + "\t" + f[1] + "\t" + f[2] + "\t" + bytes.Length + "\n");
            }
            header.Append("\n");
            using (var s = File.Create(Fs(dump)))
            {
                byte[] h = Encoding.UTF8.GetBytes(header.ToString());
                s.Write(h, 0, h.Length);
                foreach (byte[] b in contents)
                    s.Write(b, 0, b.Length);
            }
        }

        static void Restore(string dump, string db, string dataFolder, string logFolder)
        {
            if (!File.Exists(Fs(dump)))
                throw new IOException("Cannot open backup device '" + dump + "'.");
            byte[] all = File.ReadAllBytes(Fs(dump));
            int pos = 0;
            Func<string> line = () =>
            {
                int end = Array.IndexOf(all, (byte)'\n', pos);
                if (end < 0) throw new IOException("'" + dump + "' is not a database dump.");
                string s = Encoding.UTF8.GetString(all, pos, end - pos);
                pos = end + 1;
                return s;
            };
            if (line() != Magic)
                throw new IOException("'" + dump + "' is not a database dump.");
            var files = new List<string[]>();
            for (string l = line(); l != ""; l = line())
                files.Add(l.Split('\t'));
            foreach (string[] f in files)
            {
                int length = int.Parse(f[3]);
                string target = f[0] == "L" ? logFolder + "\\" + db + "_log.ldf" : dataFolder + "\\" + db + ".mdf";
                using (var s = File.Create(Fs(target)))
                    s.Write(all, pos, length);
                pos += length;
            }
        }
    }
}
