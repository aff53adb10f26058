using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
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
    public void ScheduleDate_IsTodayUnderAnyCulture()
    {
        // Every day ticked: the next run is today, whatever language the system shows day names in.
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            DateTime today = DateTime.Now;
            Assert.Equal(today.Year + ":" + today.Month + ":" + today.Day, XMLINFO.CurrentScheduleDate(new List<string> { "1", "1", "1", "1", "1", "1", "1" }));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void UserInfoSection_ReadsItsValuesFromTheConfigurationFile()
    {
        string file = Path.Combine(local, "tray.config");
        File.WriteAllText(file, "<configuration><configSections><section name=\"userInfo\" type=\"RSyncTray.UserInfo, RSyncTray\"/></configSections>"
            + "<userInfo username=\"ann\" password=\"pw\" moduleName=\"backup/ann\" ipAddress=\"127.0.0.1\" portNumber=\"873\"/></configuration>");
        UserInfo user = (UserInfo)ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None).GetSection("userInfo");
        Assert.Equal(new[] { "ann", "pw", "backup/ann", "127.0.0.1", "873" }, new[] { user.username, user.password, user.moduleName, user.ipAddress, user.portNumber });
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
