using System.Windows.Controls.Primitives;

namespace RSyncTray
{
    /// <summary>One row of the log list (LogView.xaml binds BkpSetIcon, Filename and ModifiedDate).</summary>
    public class FileFolderItem
    {
        public string BkpSetIcon { get; set; }
        public string Filename { get; set; }
        public string ModifiedDate { get; set; }
        public string Path { get; set; }
    }

    /// <summary>Balloon icons of the tray icon; the values are those of WinForms ToolTipIcon, to which they are cast.</summary>
    public enum BalloonTipIcon
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }

    /// <summary>The help balloon of the restore browser.</summary>
    public class HelpPopup : Popup
    {
    }
}
