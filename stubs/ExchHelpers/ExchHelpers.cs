// Stand-in for the Exchange helper programs that CalmeFen starts beside CalmeFen.dll. One
// program, built under each name; the name says which helper it is:
//   id_exchbkp2010.exe / id_exchbkp2013.exe  (Exchange 2010 / 2013)
//     0                       list server and databases into <local>\ExchTreeInfo.ini [IBEXCHINFO]
//     4                       list servers, databases and their mailboxes into the same file
//     3 <dest\> <list file>   restore the databases named in the list file from the backup in dest
//     InitiateBkRs            prepare brick-level work (nothing to do here)
//     ClusterBackup <record>  back up the mailboxes named in the brick-level record (ExchBrickBKSet.txt)
//     ClusterRestore <mailbox> <pst>  restore one mailbox from its .pst
//   id_exchbkp.exe / id_exchbkp64.exe  (Exchange 2000-2003 / 2007)
//     0                       list server, storage groups and stores into <local>\ExchTreeInfo.ini
//     1<dest>                 back up the stores in IBCOMMON\TmpExchangeBackupSet.txt to dest\BriveDorExchBackupset\<store>.edb
//     2<ini> <server>         restore the store (or each store of the storage group) named in the backup ini's [EXCHRESTORE] Database
//   id_exchbrick.exe  (brick level before 2010)
//     12                      back up per IBCOMMON\ExchBrickBKSet.txt into IDExchBrick.ini EXCHBRICK_ONLINE\IDExchBrickBkset\
//     ClusterRestore <mailbox> <pst>, or no argument: restore per IBCOMMON\ExchBrickRstSet.txt and IDExchBrick.ini EXCHRESTORE
//   brivedor_reg.exe RegisterRedemption  record the brick-level backup set of IBCOMMON\BacksetData.txt
// "Exchange" itself is the folder EXCHANGE_STANDIN_DIR (see ExchDBBkp\StandInExchange.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExchDBBkp;

static class ExchHelpers
{
    static long version;

    static int Main(string[] args)
    {
        string name = Path.GetFileNameWithoutExtension(typeof(ExchHelpers).Assembly.Location).ToLower();
        version = name == "id_exchbkp2013" ? 2013 : name == "id_exchbkp2010" ? 2010 : name == "id_exchbkp64" ? 2007
            : name == "id_exchbkp" ? 2003 : StandInExchange.RegistryVersion();
        string mode = args.Length > 0 ? args[0].Trim() : string.Empty;
        if (name == "brivedor_reg")
        {
            string set = StandInExchange.Common("BacksetData.txt");
            if (mode == "RegisterRedemption" && File.Exists(set))
            {
                string[] parts = File.ReadAllText(set).Trim().Split('\b');
                StandInExchange.IniWrite(StandInExchange.Common("brivedor_reg.ini"), "RegisterRedemption", parts[0], parts.Length > 1 ? parts[1] : "");
            }
        }
        else if (mode == "0") ListStores();
        else if (mode == "4") ListMailboxes();
        else if (mode == "3") StandInExchange.Restore(File.ReadAllText(StandInExchange.Norm(args[2])).Split('\b'), args[1], null, version, StandInExchange.Common("restorefailure.txt"));
        else if (mode.StartsWith("1") && name != "id_exchbrick")
        {
            string[] set = File.ReadAllText(StandInExchange.Common("TmpExchangeBackupSet.txt")).Split('\r', '\n');
            StandInExchange.Backup(set.Select(s => s.Trim().TrimEnd('\\').Split('\\').Last()), Path.Combine(StandInExchange.Norm(mode.Substring(1)), "BriveDorExchBackupset"), version, null);
        }
        else if (mode.StartsWith("2"))
        {
            string ini = StandInExchange.Norm(mode.Substring(1));
            string database = StandInExchange.IniRead(ini, "EXCHRESTORE", "Database"), stores = StandInExchange.IniRead(ini, "EXCHINFO", database);
            StandInExchange.Restore(stores.Length > 0 ? stores.Split('#') : new[] { database }, Path.GetDirectoryName(ini), args.Length > 1 ? args[1] : null, version, StandInExchange.Common("restorefailure.txt"));
        }
        else if (mode == "ClusterBackup") BrickBackup(File.ReadAllText(StandInExchange.Norm(args[1])), null);
        else if (mode == "12") BrickBackup(File.ReadAllText(StandInExchange.Common("ExchBrickBKSet.txt")),
            Path.Combine(StandInExchange.Norm(StandInExchange.IniRead(StandInExchange.Common("IDExchBrick.ini"), "BriveDor", "EXCHBRICK_ONLINE")), "IDExchBrickBkset"));
        else if (mode == "ClusterRestore") BrickRestore(args[1], args[2]);
        else if (mode == "" && name == "id_exchbrick")
        {
            string[] record = File.ReadAllText(StandInExchange.Common("ExchBrickRstSet.txt")).Split(new[] { "\b\b" }, StringSplitOptions.None);
            BrickRestore(record[11].TrimEnd(';').Substring(3), StandInExchange.IniRead(StandInExchange.Common("IDExchBrick.ini"), "BriveDor", "EXCHRESTORE"));
        }
        return 0;
    }

    static string TreeFile()
    {
        string file = Path.Combine(StandInExchange.LocalPath(), "ExchTreeInfo.ini");
        if (File.Exists(file)) File.Delete(file);
        return file;
    }

    static void ListStores()
    {
        string file = TreeFile();
        string server = StandInExchange.Servers().FirstOrDefault();
        StandInExchange.IniWrite(file, "IBEXCHINFO", "EXCHANGE", server == null ? "0" : "1");
        if (server == null) return;
        StandInExchange.IniWrite(file, "IBEXCHINFO", "EXCHServer", server);
        string serverDir = Path.Combine(StandInExchange.Root, server);
        string[] level1 = StandInExchange.Names(serverDir);
        if (version >= 2010)
        {
            StandInExchange.IniWrite(file, "IBEXCHINFO", "EXCHDatabaseNames", string.Join("\b", level1));
            return;
        }
        StandInExchange.IniWrite(file, "IBEXCHINFO", server, string.Join("", level1.Select(g => g + "#")));
        foreach (string group in level1)
            StandInExchange.IniWrite(file, "IBEXCHINFO", group, string.Join("", StandInExchange.Names(Path.Combine(serverDir, group)).Select(s => s + "#")));
    }

    static void ListMailboxes()
    {
        string file = TreeFile();
        string[] servers = StandInExchange.Servers();
        StandInExchange.IniWrite(file, "IBEXCHINFO", "EXCHANGE", servers.Length > 0 ? "1" : "");
        StandInExchange.IniWrite(file, "IBEXCHINFO", "EXCHServer", string.Join("\b", servers));
        foreach (string server in servers)
        {
            // One server lists under IBEXCHINFO; several each get their own section.
            string section = servers.Length == 1 ? "IBEXCHINFO" : server;
            string[] databases = StandInExchange.Names(Path.Combine(StandInExchange.Root, server));
            StandInExchange.IniWrite(file, section, servers.Length == 1 ? server : "Exchdatabase", string.Join("\b", databases));
            foreach (string db in databases)
                StandInExchange.IniWrite(file, section, db, string.Join("\b", StandInExchange.Names(Path.Combine(StandInExchange.Root, server, db))));
        }
    }

    /// <summary>
    /// The record's fields are separated by "\b\b": 2 domain, 3 select all, 11 users
    /// ("US_db\mailbox;" or "MB_db\;" for all of a database), 12 folders, 14 destination.
    /// Each mailbox becomes dest\db\mailbox.pst; one that cannot be backed up is logged to
    /// IBCOMMON\IBWServiceLog.txt as the callers read it.
    /// </summary>
    static void BrickBackup(string recordText, string dest)
    {
        string[] record = recordText.Split(new[] { "\b\b" }, StringSplitOptions.None);
        dest = StandInExchange.Norm(dest ?? record[14]);
        string[] folders = record[12].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        var failures = new List<string>();
        foreach (string entry in record[11].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = (entry.StartsWith("US_") || entry.StartsWith("MB_") ? entry.Substring(3) : entry).Split('\\');
            string db = StandInExchange.FindDatabase(parts[0], version);
            string[] mailboxes = parts.Length > 1 && parts[1].Length > 0 ? new[] { parts[1] } : db == null ? new string[0] : StandInExchange.Names(db);
            foreach (string mailbox in mailboxes)
            {
                string source = db == null ? null : Path.Combine(db, mailbox);
                // Logging on to a mailbox needs the domain of the directory.
                if (source == null || !Directory.Exists(source) || record[2].Length == 0) { failures.Add(mailbox); continue; }
                string staging = Path.Combine(Path.GetTempPath(), "exchbrick-" + Guid.NewGuid().ToString("N"));
                StandInExchange.CopyTree(source, staging);
                if (record[3] != "1")
                    foreach (string folder in StandInExchange.Names(staging).Where(f => !folders.Contains(f, StringComparer.OrdinalIgnoreCase)))
                        Directory.Delete(Path.Combine(staging, folder), true);
                StandInExchange.Pack(staging, Path.Combine(dest, Path.GetFileName(db), mailbox + ".pst"));
                Directory.Delete(staging, true);
            }
        }
        if (failures.Count > 0)
            File.AppendAllLines(StandInExchange.Common("IBWServiceLog.txt"), failures.Select(m => DateTime.Now + " Unable to perform Exchange Brick Level Mailbox backup operation for the mailbox " + m + "."));
    }

    /// <summary>
    /// Puts the items of pst back into the mailbox (found by name, else created in the database
    /// the .pst was backed up from). A failure leaves IBCOMMON\Restorefailure.txt.
    /// </summary>
    static void BrickRestore(string mailboxPath, string pst)
    {
        pst = StandInExchange.Norm(pst);
        string mailbox = StandInExchange.Norm(mailboxPath).TrimEnd('/').Split('/').Last();
        string target = StandInExchange.Databases(version).Select(d => Path.Combine(d, mailbox)).FirstOrDefault(Directory.Exists);
        string db = StandInExchange.FindDatabase(Path.GetFileName(Path.GetDirectoryName(pst)), version);
        if (target == null && db != null) target = Path.Combine(db, mailbox);
        if (target == null || mailbox.Length == 0 || !File.Exists(pst))
        {
            File.WriteAllText(StandInExchange.Common("Restorefailure.txt"), "Unable to restore mailbox " + mailbox + " from " + pst);
            return;
        }
        StandInExchange.Unpack(pst, target);
    }
}
