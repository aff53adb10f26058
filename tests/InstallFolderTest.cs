using System;
using System.IO;
using System.Text;
using System.Threading;
using CalmeFen;
using Xunit;

// Tests run from the install folder (out/), whose IBLocalAppPath.txt names the per-user data folder.
// Each test gets a temporary folder root with the data folder root/local (IBCOMMON in it), written
// there as the tray writes it (UTF-16, trailing backslash); the old file comes back afterwards.
public abstract class InstallFolderTest : IDisposable
{
    protected static readonly string install = Path.GetDirectoryName(typeof(Util).Assembly.Location);
    protected static readonly string localAppPathFile = install + "/IBLocalAppPath.txt";
    readonly string oldLocalAppPath;
    protected readonly string root, local;

    protected InstallFolderTest(string name)
    {
        root = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
        local = Path.Combine(root, "local");
        Directory.CreateDirectory(Path.Combine(local, "IBCOMMON"));
        oldLocalAppPath = File.Exists(localAppPathFile) ? File.ReadAllText(localAppPathFile, Encoding.Unicode) : null;
        File.WriteAllText(localAppPathFile, local + "\\", Encoding.Unicode);
    }

    public virtual void Dispose()
    {
        if (oldLocalAppPath != null) File.WriteAllText(localAppPathFile, oldLocalAppPath, Encoding.Unicode);
        else File.Delete(localAppPathFile);
        Directory.Delete(root, true);
    }

    // Waits up to a minute for the file to hold the text.
    protected static void WaitFor(string file, string text)
    {
        for (int i = 0; i < 600 && !(File.Exists(file) && File.ReadAllText(file).Contains(text)); i++) Thread.Sleep(100);
        Assert.Contains(text, File.ReadAllText(file));
    }
}
