using System;
using System.IO;
using System.Reflection;
using System.Text;
using CalmeFen;
using Xunit;

public class CalmeFenTests
{
    private static string NewFolder()
    {
        string sFolder = Path.Combine(Path.GetTempPath(), "calmefen-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sFolder);
        return sFolder + Path.DirectorySeparatorChar;
    }

    [Fact]
    public void GetLocalPath_ReadsWhatTheTrayWritesBesideTheProgram()
    {
        string sFile = Path.GetDirectoryName(typeof(Util).Assembly.Location) + "/IBLocalAppPath.txt";
        string sOld = File.Exists(sFile) ? File.ReadAllText(sFile, Encoding.Unicode) : null;
        try
        {
            // As loginform.xaml.cs writes it: UTF-16, ending in a backslash.
            File.WriteAllText(sFile, "C:\\Users\\Ärni\\AppData\\BriveDorVault\\ärni\\", Encoding.Unicode);
            Assert.Equal("C:\\Users\\Ärni\\AppData\\BriveDorVault\\ärni\\", Util.GetLocalPath());
            File.Delete(sFile);
            Assert.Equal(string.Empty, Util.GetLocalPath());
        }
        finally
        {
            if (sOld != null)
                File.WriteAllText(sFile, sOld, Encoding.Unicode);
        }
    }

    [Fact]
    public void WriteUserProfile_ReplacesInPlaceAndAddsToItsOwnSection()
    {
        string sFolder = NewFolder();
        File.WriteAllText(sFolder + "brivedor.ini", "[BriveDor]\r\nExchVersion=2007\r\nUserName=a\r\n\r\n[Other]\r\nExchServerName=keep\r\n");
        Util util = new Util(sFolder, sFolder);

        util.WriteUserProfile(sFolder, "brivedor.ini", "BriveDor", "exchversion", "2010");
        util.WriteUserProfile(sFolder, "brivedor.ini", "briveDOR", "ExchServerName", "MAIL01");
        util.WriteUserProfile(sFolder, "brivedor.ini", "New", "APIEXCHANGE", "D:\\Bk");

        Assert.Equal("[BriveDor]\r\nexchversion=2010\r\nUserName=a\r\nExchServerName=MAIL01\r\n\r\n[Other]\r\nExchServerName=keep\r\n[New]\r\nAPIEXCHANGE=D:\\Bk\r\n",
            File.ReadAllText(sFolder + "brivedor.ini"));
        Assert.Equal((byte)'[', File.ReadAllBytes(sFolder + "brivedor.ini")[0]);
    }

    [Fact]
    public void ReadUserProfile_MatchesWithoutCaseTrimsAndEmptiesWhenMissing()
    {
        string sFolder = NewFolder();
        File.WriteAllText(sFolder + "ExchTreeInfo.ini", "[Other]\r\nEXCHANGE=0\r\n[IBEXCHINFO]\r\n  exchange =  \"1\" \r\n[Next]\r\nEXCHServer=S1\r\n");
        Util util = new Util(string.Empty, string.Empty);
        string sValue = "old";

        util.ReadUserProfile(sFolder, "ExchTreeInfo.ini", "ibexchinfo", "EXCHANGE", ref sValue);
        Assert.Equal("1", sValue);

        util.ReadUserProfile(sFolder, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", ref sValue);
        Assert.Equal(string.Empty, sValue);

        sValue = "old";
        util.ReadUserProfile(sFolder, "missing.ini", "IBEXCHINFO", "EXCHANGE", ref sValue);
        Assert.Equal(string.Empty, sValue);
    }
}
