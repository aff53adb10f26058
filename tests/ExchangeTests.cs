using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalmeFen;
using CalmeFen.ExchServer;
using Microsoft.Win32;
using Xunit;

// Exchange work of CalmeFen on the stand-in "Exchange" (stubs/ExchDBBkp, stubs/ExchHelpers): a folder
// SRV1\DB1 (mailboxes alice, bob) and SRV1\DB2, version 2010 by its setup key in the (Mono) registry.
// Needs an X display (WinForms) and the local slapd of stubs/ldap for the brick-level test; it is
// started here (as .ci/run does) when it does not answer.
public class ExchangeTests : InstallFolderTest
{
    const string SetupKey2010 = @"SOFTWARE\Microsoft\ExchangeServer\v14\Setup";
    readonly string exchange, ini;

    /// <summary>
    /// Runs once, before any test of the class, and starts slapd only when ldapsearch prints no
    /// defaultNamingContext.
    /// </summary>
    static ExchangeTests()
    {
        ProcessStartInfo search = new ProcessStartInfo("ldapsearch", "-x -H ldap://RootDSE -b \"\" -s base defaultNamingContext") { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process p = Process.Start(search))
            if (p.StandardOutput.ReadToEnd().Contains("defaultNamingContext:")) return;
        // slapd.conf names its files relative to the repository root, the folder above out/.
        ProcessStartInfo slapd = new ProcessStartInfo("/usr/sbin/slapd", "-h ldap://127.0.0.1:389/ -f stubs/ldap/slapd.conf") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(install) };
        using (Process p = Process.Start(slapd)) p.WaitForExit();
    }

    public ExchangeTests() : base("exchange")
    {
        exchange = Path.Combine(root, "exchange");
        ini = Path.Combine(local, "IBCOMMON", "brivedor.ini");
        // Each file holds its own relative path as text, so an assert can tell which file was
        // copied back.
        foreach (string mail in new[] { "DB1/alice/Inbox/m1.eml", "DB1/bob/Inbox/m2.eml", "DB1/DB1.edb", "DB2/DB2.edb" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(exchange, "SRV1", mail)));
            File.WriteAllText(Path.Combine(exchange, "SRV1", mail), mail);
        }
        // Process-wide, but set again for every test, so the 2007 test's override does not carry
        // into the next one.
        Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_DIR", exchange);
        // MsiProductMajor 14 under the v14 key is what makes the installed Exchange read as 2010.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SetupKey2010))
            key.SetValue("MsiProductMajor", 14);
    }

    public override void Dispose()
    {
        // throwOnMissingSubKey is false, so tests that already deleted the key still dispose
        // cleanly.
        Registry.LocalMachine.DeleteSubKeyTree(SetupKey2010, false);
        base.Dispose();
    }

    static string ReadIni(string file, string key)
    {
        string value = "";
        // The folder argument is empty because file already holds the full path.
        new Util("", "").ReadUserProfile("", file, "BriveDor", key, ref value);
        return value;
    }

    // As the tray leaves it: ExchVersion from LoadExchangeServer, the set's databases separated by '\b'.
    string Backup(string dest, string version = "2010", string databases = "DB1\bDB2")
    {
        new Util("", "").WriteUserProfile("", ini, "BriveDor", "ExchVersion", version);
        string set = Path.Combine(root, "set.txt");
        File.WriteAllText(set, databases);
        new AdvBackupInterfaces().BackupExchangeServer(dest, set);
        string folder = Path.Combine(dest, "BriveDorExchBackupset");
        // Polls for "completed", so a backup that finishes after the call returns is still seen.
        WaitFor(Path.Combine(folder, "VaultStatus.txt"), "completed");
        return folder;
    }

    [Fact]
    public void BackupExchangeServer_CopiesBothDatabasesAndCompletes()
    {
        string folder = Backup(Path.Combine(root, "dest"));
        Assert.Equal("DB1/DB1.edb", File.ReadAllText(Path.Combine(folder, "DB1", "DB1.edb")));
        Assert.True(File.Exists(Path.Combine(folder, "DB2", "DB2.edb")));
        // Each database of the set is followed by '#', in set order.
        Assert.Equal("DB1#DB2#", File.ReadAllText(Path.Combine(local, "IBCOMMON", "exchange_bkpstatus.txt")));
    }

    [Fact]
    public void BackupExchangeServer_2007_LeavesTheStoreAsAnEdbInTheBackupFolder()
    {
        string store = Path.Combine(root, "exchange2007", "SRV1", "SG1", "STORE1");
        Directory.CreateDirectory(store);
        // 20000 bytes is over the 10240-byte size checked below.
        byte[] data = new byte[20000];
        new Random().NextBytes(data);
        File.WriteAllBytes(Path.Combine(store, "priv1.edb"), data);
        Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_DIR", Path.Combine(root, "exchange2007"));
        string folder = Backup(Path.Combine(root, "dest"), "2007", "SRV1\\SG1\\STORE1");
        // Before 2010 DoExchangeBackup counts an .edb over 10 KB in the backup folder (listed in exmeta.dat) as success.
        WaitFor(Path.Combine(folder, "exmeta.dat"), "STORE1.edb>>");
        Assert.True(new FileInfo(Path.Combine(folder, "STORE1.edb")).Length > 10240);
    }

    [Fact]
    public void DoExchangeRestore_PutsTheBackedUpDatabaseBackAndCompletes()
    {
        string folder = Backup(Path.Combine(root, "dest"));
        // Only DB1 is removed, so its file can only come back from the backup.
        File.Delete(Path.Combine(exchange, "SRV1", "DB1", "DB1.edb"));
        // A fresh object, as the restore is started: the version comes from the backup, not a Load.
        Assert.True(new ExchClass().DoExchangeRestore(new object[] { folder, new List<string> { "DB1" } }));
        Assert.Equal("completed", File.ReadAllText(Path.Combine(local, "IBCOMMON", "VaultRstStatus.txt")));
        Assert.True(File.Exists(Path.Combine(exchange, "SRV1", "DB1", "DB1.edb")));
    }

    [Fact]
    public void LoadExchangeServer_ListsStoresAndRecordsVersionAndServer()
    {
        Hashtable stores = new AdvBackupInterfaces().LoadExchangeServer(true, string.Empty);
        // Names are separated by '\b', the same separator as the set file.
        Assert.Equal(new[] { "DB1", "DB2" }, stores["EXCHDatabaseNames"].ToString().Split('\b'));
        Assert.Equal("2010", ReadIni(ini, "ExchVersion"));
        Assert.Equal("SRV1", ReadIni(ini, "ExchServerName"));
    }

    [Fact]
    public void LoadExchBrickServer_ListsTheMailboxes()
    {
        Hashtable data = new AdvBackupInterfaces().LoadExchBrickServer();
        // The table maps a server to its databases and a database to its mailboxes.
        Assert.Equal("DB1\bDB2", data["SRV1"]);
        Assert.Equal(new[] { "alice", "bob" }, data["DB1"].ToString().Split('\b'));
    }

    [Fact]
    public void BrickLevelBackupAndRestoreOfOneMailbox()
    {
        string dest = Path.Combine(root, "brick");
        new Util("", "").WriteUserProfile("", ini, "BriveDor", "ExchVersion", "2010");
        new Util("", "").WriteUserProfile("", ini, "BriveDor", "ExchServerName", "SRV1");
        new ExchBrickClass().BackupExchBrick("US_DB1\\alice", dest, "Inbox;");
        Assert.Equal("completed", File.ReadAllText(Path.Combine(dest, "IDExchBrickBkset", "VaultStatus.txt")));
        // Status "0" and the absence of IBWServiceLog.txt are the success signals of the brick
        // backup.
        Assert.Equal("0", File.ReadAllText(Path.Combine(local, "IBCOMMON", "IDExchBrickStatus.txt")));
        Assert.False(File.Exists(Path.Combine(local, "IBCOMMON", "IBWServiceLog.txt")));

        // Only the Inbox is removed, so m1.eml must come back from the .pst.
        Directory.Delete(Path.Combine(exchange, "SRV1", "DB1", "alice", "Inbox"), true);
        // As ExServerBrickLevelRestore passes the mailbox's vault path.
        new AdvBackupInterfaces().RestoreExchBrickServer(Path.Combine(dest, "IDExchBrickBkset", "DB1", "alice.pst"), "IDExchBrickBkset\\DB1\\alice", "IDExchBrickBkset/DB1/alice");
        Assert.Equal("completed", File.ReadAllText(Path.Combine(local, "IBCOMMON", "VaultRstStatus.txt")));
        Assert.False(File.Exists(Path.Combine(local, "IBCOMMON", "Restorefailure.txt")));
        Assert.True(File.Exists(Path.Combine(exchange, "SRV1", "DB1", "alice", "Inbox", "m1.eml")));
    }

    [Fact]
    public void BrickLevelBefore2010_RestoresTheMailboxNamedInTheRestoreRecord()
    {
        // No setup key: Exchange 2003, mailboxes under server\storage group\store.
        Registry.LocalMachine.DeleteSubKeyTree(SetupKey2010, false);
        // Dispose deletes the setup key again with throwOnMissingSubKey false, so deleting it here
        // does no harm.
        string mailbox = Path.Combine(exchange, "SRV1", "SG1", "STORE1", "carol"), dest = Path.Combine(root, "brick");
        Directory.CreateDirectory(Path.Combine(mailbox, "Inbox"));
        File.WriteAllText(Path.Combine(mailbox, "Inbox", "m3.eml"), "m3");
        new Util("", "").WriteUserProfile("", ini, "BriveDor", "ExchVersion", "2003");
        new ExchBrickClass().BackupExchBrick("US_STORE1\\carol", dest, "Inbox;");

        Directory.Delete(Path.Combine(mailbox, "Inbox"), true);
        new AdvBackupInterfaces().RestoreExchBrickServer(Path.Combine(dest, "IDExchBrickBkset", "STORE1", "carol.pst"), "IDExchBrickBkset\\STORE1\\carol", "IDExchBrickBkset/STORE1/carol");
        Assert.Equal("completed", File.ReadAllText(Path.Combine(local, "IBCOMMON", "VaultRstStatus.txt")));
        Assert.True(File.Exists(Path.Combine(mailbox, "Inbox", "m3.eml")));
    }

    [Fact]
    public void LoadExchangeServer_WithoutExchangeReturnsNull()
    {
        Registry.LocalMachine.DeleteSubKeyTree(SetupKey2010, false);
        // The "not installed" message box is closed as a user would.
        Thread closer = new Thread(() =>
        {
            // Waits up to 30 s (300 × 100 ms) for the message box to appear.
            for (int i = 0; i < 300 && Application.OpenForms.Count == 0; i++) Thread.Sleep(100);
            // A copy of OpenForms is taken because closing changes the collection; BeginInvoke
            // closes each form on its own UI thread.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.BeginInvoke(new Action(form.Close));
        });
        // Background, so a closer still waiting does not keep the test host alive.
        closer.IsBackground = true;
        closer.Start();
        Assert.Null(new AdvBackupInterfaces().LoadExchangeServer(true, string.Empty));
        // "0" is what LoadExchangeServer leaves when it finds no Exchange; ProgramTests relies on
        // the same value.
        Assert.Equal("0", ReadIni(ini, "ExchVersion"));
    }
}
