using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdvanceBackup;
using CalmeFen;
using CalmeFen.SQLServer;
using Xunit;

// SQL Server work of CalmeFen on the stand-in "SQL Server" (stubs/SQLSrvBackup, stubs/id_sqlbackup):
// the folder $SQLSERVER_STANDIN_ROOT/TESTSQL holding the databases Sales (data and log) and Hr.
// RestoreDB calls Application.DoEvents, so the restore tests need an X display (xvfb-run in CI).
public class SqlServerTests : InstallFolderTest
{
    readonly string server;

    public SqlServerTests() : base("sqlserver")
    {
        server = Path.Combine(root, "servers", "TESTSQL");
        Directory.CreateDirectory(server);
        File.WriteAllText(Path.Combine(server, "Sales.mdf"), "sales data");
        File.WriteAllText(Path.Combine(server, "Sales_log.ldf"), "sales log");
        File.WriteAllText(Path.Combine(server, "Hr.mdf"), "hr data");
        // Process-wide; set again for every test, so each one sees only its own servers folder.
        Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_ROOT", Path.Combine(root, "servers"));
    }

    // Backs up the databases as the engine does and waits for the set's "completed"; returns the dump folder.
    string Backup(params string[] databases)
    {
        string dest = Path.Combine(root, "backup");
        new SQLServerClass().BackupSQLServer("TESTSQL", "", "", dest, databases.ToList());
        string status = Path.Combine(dest, SQLServerClass.SQL_BKP_FOLDER, "VaultStatus.txt");
        WaitFor(status, "completed");
        return dest + "\\" + SQLServerClass.SQL_BKP_FOLDER;
    }

    static string Restore(DMPDetails dump)
    {
        // The dumps and the names to restore are parallel lists; the dump's own name selects it.
        List<SQLRestoreStatus> status = new SQLServerClass().RestoreDB("TESTSQL", "", "", new List<DMPDetails> { dump }, new List<string> { dump.sDMPName });
        // One status per restored database.
        return Assert.Single(status).Status;
    }

    [Fact]
    public void BackupSQLServer_DumpsEachDatabase()
    {
        string folder = Backup("Sales", "Hr");
        Assert.True(File.Exists(folder + "\\[Sales].dmp"));
        Assert.True(File.Exists(folder + "\\[Hr].dmp"));
    }

    [Fact]
    public void ParseSQLDMP_ReadsTheDumpsFilesAndTheServersOwn()
    {
        DMPDetails dump = new SQLServerClass().ParseSQLDMP(Backup("Sales") + "\\[Sales].dmp", "TESTSQL", "", "");
        Assert.Equal("Sales_log", dump.sDMPLogName);
        Assert.EndsWith("TESTSQL\\Sales.mdf", dump.sDMPDataPath);
        // Restore paths start out as the dumped ones, and the database name keeps the brackets of
        // the dump file name.
        Assert.Equal(dump.sDMPDataPath, dump.sRstDataPath);
        Assert.Equal("[Sales]", dump.sRstDataBaseName);
    }

    [Fact]
    public void RestoreDB_UnderItsOwnName_PutsTheDumpedDataBack()
    {
        DMPDetails dump = new SQLServerClass().ParseSQLDMP(Backup("Sales") + "\\[Sales].dmp", "TESTSQL", "", "");
        File.WriteAllText(Path.Combine(server, "Sales.mdf"), "damaged");
        Assert.Equal("Completed", Restore(dump));
        Assert.Equal("sales data", File.ReadAllText(Path.Combine(server, "Sales.mdf")));
    }

    [Fact]
    public void RestoreDB_UnderANewName_AddsTheDatabaseToTheServer()
    {
        DMPDetails dump = new SQLServerClass().ParseSQLDMP(Backup("Sales") + "\\[Sales].dmp", "TESTSQL", "", "");
        // Only the name changes; the restored log file then takes it too (SalesCopy_log.ldf).
        dump.sRstDataBaseName = "SalesCopy";
        Assert.Equal("Completed", Restore(dump));
        List<DatabaseDetail> databases = new AdvBackupInterfaces().ConnectToSQLServer("TESTSQL", false, "", "");
        // The list comes back sorted by name, with the copy alongside the original.
        Assert.Equal(new[] { "Hr", "Sales", "SalesCopy" }, databases.Select(d => d.Name));
        Assert.Equal("sales log", File.ReadAllText(Path.Combine(server, "SalesCopy_log.ldf")));
    }

    [Fact]
    public void RestoreDB_OfAMissingDump_Fails()
    {
        Directory.CreateDirectory(Path.Combine(root, "backup"));
        // Parsing a dump that does not exist does not throw; the failure shows only at restore and
        // is written to SQLRestoreError.txt.
        DMPDetails dump = new SQLServerClass().ParseSQLDMP(root + "\\backup\\[Gone].dmp", "TESTSQL", "", "");
        Assert.Equal("Failed", Restore(dump));
        Assert.Contains("[Gone].dmp", File.ReadAllText(Path.Combine(local, "IBCOMMON", "SQLRestoreError.txt")));
    }

    [Fact]
    public void ConnectToSQLServer_UnknownOrEmptyServer_ReportsIt()
    {
        Assert.Null(new AdvBackupInterfaces().ConnectToSQLServer("NOSUCHSQL", false, "", ""));
        // An unknown server is reported in SQLLoginError.txt in the data folder, an empty name in
        // VaultPluginTrace.txt under IBCOMMON.
        Assert.Contains("does not exist or access denied", File.ReadAllText(Path.Combine(local, "SQLLoginError.txt")));
        // SQLLoginView passes the server box as it is, empty too.
        Assert.Null(new AdvBackupInterfaces().ConnectToSQLServer("", false, "", ""));
        Assert.Contains("SQL Server name should not be empty.", File.ReadAllText(Path.Combine(local, "IBCOMMON", "VaultPluginTrace.txt")));
    }
}
