using System.IO;
using System.Text;
using CalmeFen;
using CalmeFen.Utility;
using Xunit;

/// <summary>
/// The base class points IBLocalAppPath.txt in the install folder at this test's own data folder,
/// so the Util reads below see only files made here.
/// </summary>
public class CalmeFenTests : InstallFolderTest
{
    public CalmeFenTests() : base("calmefen")
    {
    }

    [Fact]
    public void GetLocalPath_ReadsWhatTheTrayWritesBesideTheProgram()
    {
        // As LoginForm.xaml.cs writes it: UTF-16, ending in a backslash.
        File.WriteAllText(localAppPathFile, "C:\\Users\\Ärni\\AppData\\BriveDorVault\\ärni\\", Encoding.Unicode);
        Assert.Equal("C:\\Users\\Ärni\\AppData\\BriveDorVault\\ärni\\", Util.GetLocalPath());
        File.Delete(localAppPathFile);
        // Once the file is gone, GetLocalPath gives an empty string rather than throwing.
        Assert.Equal(string.Empty, Util.GetLocalPath());
    }

    [Fact]
    public void WriteUserProfile_ReplacesInPlaceAndAddsToItsOwnSection()
    {
        string sFolder = root + Path.DirectorySeparatorChar;
        File.WriteAllText(sFolder + "brivedor.ini", "[BriveDor]\r\nExchVersion=2007\r\nUserName=a\r\n\r\n[Other]\r\nExchServerName=keep\r\n");
        Util util = new Util(sFolder, sFolder);

        // Section and key match without case, and the replaced line takes the caller's spelling,
        // as "exchversion" in the expected text shows.
        util.WriteUserProfile(sFolder, "brivedor.ini", "BriveDor", "exchversion", "2010");
        util.WriteUserProfile(sFolder, "brivedor.ini", "briveDOR", "ExchServerName", "MAIL01");
        // A section not yet in the file is appended at its end.
        util.WriteUserProfile(sFolder, "brivedor.ini", "New", "APIEXCHANGE", "D:\\Bk");

        Assert.Equal("[BriveDor]\r\nexchversion=2010\r\nUserName=a\r\nExchServerName=MAIL01\r\n\r\n[Other]\r\nExchServerName=keep\r\n[New]\r\nAPIEXCHANGE=D:\\Bk\r\n",
            File.ReadAllText(sFolder + "brivedor.ini"));
        // The first byte is '[', so the file is written without a byte order mark.
        Assert.Equal((byte)'[', File.ReadAllBytes(sFolder + "brivedor.ini")[0]);
    }

    [Fact]
    public void ReadUserProfile_MatchesWithoutCaseTrimsAndEmptiesWhenMissing()
    {
        string sFolder = root + Path.DirectorySeparatorChar;
        // The EXCHANGE of [Other] must not be taken; the value in [IBEXCHINFO] is trimmed of
        // spaces and quotes.
        File.WriteAllText(sFolder + "ExchTreeInfo.ini", "[Other]\r\nEXCHANGE=0\r\n[IBEXCHINFO]\r\n  exchange =  \"1\" \r\n[Next]\r\nEXCHServer=S1\r\n");
        Util util = new Util(string.Empty, string.Empty);
        string sValue = "old";

        util.ReadUserProfile(sFolder, "ExchTreeInfo.ini", "ibexchinfo", "EXCHANGE", ref sValue);
        Assert.Equal("1", sValue);

        // EXCHServer exists only under [Next], so this read clears the old value to empty.
        util.ReadUserProfile(sFolder, "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", ref sValue);
        Assert.Equal(string.Empty, sValue);

        sValue = "old";
        util.ReadUserProfile(sFolder, "missing.ini", "IBEXCHINFO", "EXCHANGE", ref sValue);
        Assert.Equal(string.Empty, sValue);
    }

    [Fact]
    public void ResourceIndexer_KeyNotLoadedGivesEmptyString()
    {
        Assert.Equal(string.Empty, ResourceDictionary.Resources["NoSuchResourceKey"]);
    }
}
