using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RSyncTray;
using Xunit;

// The tray's set and schedule files, written and read back through XMLINFO as its windows do, and its
// settings file.
public class TrayTests : InstallFolderTest
{
    public TrayTests() : base("tray")
    {
    }

    [Fact]
    public void SqlBackupSet_ReadsBackItsLocalPathAndDatabases()
    {
        // As ScheduleBackup writes it: Windows authentication (no user name or password), databases joined with a leading '|'.
        string file = Path.Combine(local, "Set1_Backupset.xml"), localPath, databases;
        Assert.True(XMLINFO.CreateSQLBackupXML(file, "PC\\SQL1", "", "", "C:\\BriveDorVaultCache\\", "|Sales|Hr"));
        XMLINFO.SQLBackusetXMLRead(file, out localPath, out databases);
        Assert.Equal("C:\\BriveDorVaultCache\\", localPath);
        Assert.Equal("|Sales|Hr", databases);
    }

    [Fact]
    public void Schedule_ReadsBackItsDaysAndTimes()
    {
        string file = Path.Combine(local, "Set1_Schedule.xml");
        List<string> days = new List<string> { "1", "0", "1", "0", "0", "0", "1" }, readDays, times;
        Assert.True(XMLINFO.XMLWrite(file, days, "2026:12:14:09:30:00", "-1:-1:-1"));
        XMLINFO.XMLRead(file, out readDays, out times);
        Assert.Equal(days, readDays);
        Assert.Equal(new List<string> { "2026:12:14:09:30:00", "-1:-1:-1" }, times);
    }

    [Fact]
    public void ConfigWrite_ReportsWhetherTheValueWasStored()
    {
        // The settings writer is internal to the tray: reached as its facade reaches it.
        MethodInfo write = typeof(XMLINFO).Assembly.GetType("RSyncTray.ConfigurationReaderWriter+MainReaderWriterofConfigurationFiles").GetMethod("Write");
        string file = Path.Combine(local, "UserDetails.config");
        Assert.Equal(true, write.Invoke(null, new object[] { file, "Paused", "1" }));
        // While another program holds the file, the value cannot be saved.
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.Equal(false, write.Invoke(null, new object[] { file, "Paused", "0" }));
    }
}
