using System;
using System.Diagnostics;
using System.IO;
using CalmeFen;
using Microsoft.Win32;
using Xunit;

// The two programs started as their users start them, from the install folder (out/, with its
// IBLocalAppPath.txt): AdvBackup.exe under mono, the EvteTec service under mono-service.
public class ProgramTests : InstallFolderTest
{
    readonly string baseFolder;

    public ProgramTests() : base("programs")
    {
        baseFolder = Path.Combine(root, "base");
        Directory.CreateDirectory(Path.Combine(baseFolder, "Log"));
    }

    // Starts a program with the install folder on PATH (for diskshadow) and the given settings.
    static Process Start(string program, string args, params string[] settings)
    {
        ProcessStartInfo start = new ProcessStartInfo(program, args) { UseShellExecute = false };
        // MONO_IOMAP=all lets Mono resolve the programs' backslash paths and names in another case
        // on a case-sensitive file system.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        // ':' is the Unix PATH separator; install comes first, so its diskshadow is found before
        // any other.
        start.EnvironmentVariables["PATH"] = install + ":" + Environment.GetEnvironmentVariable("PATH");
        // Settings come as name/value pairs; an odd count throws on the missing value.
        for (int i = 0; i < settings.Length; i += 2)
            start.EnvironmentVariables[settings[i]] = settings[i + 1];
        return Process.Start(start);
    }

    static void RunAdvBackup(string args, params string[] settings)
    {
        using (Process p = Start("mono", "\"" + install + "/AdvBackup.exe\" " + args, settings))
        {
            // Two minutes at most; a hung program is killed so it does not outlive the test, and
            // the assert then fails.
            bool exited = p.WaitForExit(120000);
            if (!exited) p.Kill();
            Assert.True(exited);
            Assert.Equal(0, p.ExitCode);
        }
    }

    // Runs the service on SQLAuthInput.xml written by the tray's writer, as SQLLoginView writes it, until waitFile holds waitText.
    void RunEvteTec(string serverName, string waitFile, string waitText)
    {
        Assert.True(RSyncTray.XMLINFO.CreateSQLInputXML(Path.Combine(local, "SQLAuthInput.xml"), serverName, false, "", ""));
        Directory.CreateDirectory(Path.Combine(root, "servers", "TESTSQL"));
        // Sales has data and log (4000 bytes together), Hr only data (1024 bytes), which the
        // expected "Hr|1|Sales|4|" output reflects.
        File.WriteAllBytes(Path.Combine(root, "servers", "TESTSQL", "Sales.mdf"), new byte[3000]);
        File.WriteAllBytes(Path.Combine(root, "servers", "TESTSQL", "Sales_log.ldf"), new byte[1000]);
        File.WriteAllBytes(Path.Combine(root, "servers", "TESTSQL", "Hr.mdf"), new byte[1024]);
        // --no-daemon keeps the service in the foreground so Kill ends it; the lock file lies
        // under root, which Dispose removes; -d makes install its working folder.
        using (Process service = Start("mono-service", "--no-daemon -l:" + root + "/EvteTec.lock -d:" + install + " " + install + "/EvteTec.exe",
            "SQLSERVER_STANDIN_ROOT", Path.Combine(root, "servers")))
        {
            try { WaitFor(waitFile, waitText); }
            finally { service.Kill(); service.WaitForExit(); }
        }
    }

    [Fact]
    public void AdvBackup0_BacksUpExchangeAndWaitsForCompleted()
    {
        const string setupKey2010 = @"SOFTWARE\Microsoft\ExchangeServer\v14\Setup";
        string exchange = Path.Combine(root, "exchange"), dest = Path.Combine(root, "dest"), set = Path.Combine(root, "set.txt");
        foreach (string db in new[] { "DB1", "DB2" })
        {
            Directory.CreateDirectory(Path.Combine(exchange, "SRV1", db));
            File.WriteAllText(Path.Combine(exchange, "SRV1", db, db + ".edb"), db);
        }
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(setupKey2010))
            key.SetValue("MsiProductMajor", 14);
        try
        {
            // As the tray leaves it: ExchVersion from LoadExchangeServer, the set's databases separated by '\b'.
            new Util("", "").WriteUserProfile("", Path.Combine(local, "IBCOMMON", "brivedor.ini"), "BriveDor", "ExchVersion", "2010");
            File.WriteAllText(set, "DB1\bDB2");
            // Mode 0 takes the destination, the set file, the status file and the base folder for
            // its log; the status path is written with backslashes.
            RunAdvBackup("0 \"" + dest + "\" \"" + set + "\" \"" + dest + "\\BriveDorExchBackupset\\VaultStatus.txt\" \"" + baseFolder + "\"",
                "EXCHANGE_STANDIN_DIR", exchange);
        }
        finally
        {
            // In finally, so a failing run still leaves no setup key for the next test.
            Registry.LocalMachine.DeleteSubKeyTree(setupKey2010, false);
        }
        string[] log = File.ReadAllLines(Path.Combine(baseFolder, "Log", "AdvBackup.txt"));
        Assert.Contains(log, l => l.EndsWith(": After calling  BackupExchangeServer."));
        // ": End..." as the last log line shows the program ran to its end.
        Assert.EndsWith(": End...", log[log.Length - 1]);
    }

    [Fact]
    public void AdvBackup0_WithNoExchangeFound_EndsAndMarksTheBackupFailed()
    {
        string dest = Path.Combine(root, "dest"), set = Path.Combine(root, "set.txt");
        // As LoadExchangeServer leaves it when no Exchange is installed.
        new Util("", "").WriteUserProfile("", Path.Combine(local, "IBCOMMON", "brivedor.ini"), "BriveDor", "ExchVersion", "0");
        File.WriteAllText(set, "DB1");
        RunAdvBackup("0 \"" + dest + "\" \"" + set + "\" \"" + dest + "\\BriveDorExchBackupset\\VaultStatus.txt\" \"" + baseFolder + "\"");
        // With ExchVersion 0 the program marks the set "completed error" rather than waiting for a
        // backup.
        Assert.Equal("completed error", File.ReadAllText(Path.Combine(dest, "BriveDorExchBackupset", "VaultStatus.txt")));
    }

    [Fact]
    public void AdvBackup1_LogsWhatDiskshadowDidForEachCommand()
    {
        string[] commands = { "set context persistent", "begin backup", "add volume c: alias SysVol", "create", "end backup" };
        string script = Path.Combine(root, "shadow.dsh");
        File.WriteAllLines(script, commands);
        // diskshadow is found through the install folder put first on PATH.
        RunAdvBackup("1 \"" + baseFolder + "\" \"" + script + "\"");
        string log = File.ReadAllText(Path.Combine(baseFolder, "Log", "Log.txt"));
        foreach (string command in commands)
            Assert.Contains("-> " + command, log);
    }

    [Fact]
    public void AdvBackup_WithTooFewArguments_LogsNothing()
    {
        // Mode 1 needs a script after the base folder; without it the program still exits 0 but
        // writes no log.
        RunAdvBackup("1 \"" + baseFolder + "\"");
        Assert.Empty(Directory.GetFiles(Path.Combine(baseFolder, "Log")));
    }

    [Fact]
    public void EvteTec_WritesTheServersDatabasesOnStart()
    {
        string output = Path.Combine(local, "sqlOutput.txt");
        RunEvteTec("TESTSQL", output, "|");
        Assert.Equal("Hr|1|Sales|4|", File.ReadAllText(output));
    }
}
