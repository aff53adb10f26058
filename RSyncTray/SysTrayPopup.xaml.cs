/*
 * Drives a WPF popup that shows two lines of status text, a host description over a message.
 * GetPipeData records both values in static fields and queues UpdatePopupContent on the popup's
 * dispatcher, which puts a new TextBlock coloured from the static Pipe_Color in place of the old
 * content. The static fields are shared by every popup instance and keep the last values received.
 * LaunchNotifyIconForTray logs a line and stores a new NotifyIcon in App.notifyIcon.
 */
using System.IO.Pipes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Application = System.Windows.Application;
using Panel = System.Windows.Controls.Panel;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using Point = System.Drawing.Point;
using Application1 = System.Windows.Forms.Application;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using FontWeight = System.Windows.FontWeight;
using Mouse = System.Windows.Input.Mouse;

namespace RSyncTray
{
    /// <summary>
    /// This class defines the content of the screen that open up as soon as
    /// user clicks on Teldetia try link.
    /// </summary>
    public partial class SysTrayPopup : Popup
    {
        private System.Windows.Forms.ContextMenuStrip TrayIconContextMenu;
        private ToolStripMenuItem CloseMenuItem;
        private ToolStripMenuItem OpenMenuItem;
        private ToolStripMenuItem SettingsMenuItem;
        private ToolStripMenuItem EnbleDisableMenuItem;
        // static data to be displayed in popup screen.
        public static string Pipe_HostDesc = "";
        public static string Pipe_Message = "Connecting...";
        public static string Pipe_Color = "#f65a5a";


        public SysTrayPopup()
        {
            InitializeComponent();
            // The delegate has to be set here, before any GetPipeData call, because that field is
            // what BeginInvoke is handed.
            updateCon = UpdatePopupContent;
        }
        public void GetPipeData(string HostDesc, string Msg)
        {
            Pipe_HostDesc = HostDesc;
            Pipe_Message = Msg;
            // BeginInvoke queues the update and returns without waiting, so this can be called
            // from any thread while the TextBlock is built on the dispatcher's thread.
            Dispatcher.BeginInvoke(updateCon, Pipe_HostDesc, Pipe_Message);
        }
        // to update contents of popup window
        private delegate void UpdateContent(string strStatusId, string strMsg);
        UpdateContent updateCon;
        /// <summary>
        /// Shows the host description over the message, in the status colour.
        /// </summary>
        private void UpdatePopupContent(string strStatusId, string strMsg)
        {
            TextBlock content = new TextBlock();
            content.Text = strStatusId + "\n" + strMsg;
            // Pipe_Color is read when the queued update runs, not when GetPipeData was called; a
            // string ColorConverter cannot parse makes this throw on the dispatcher thread, not in
            // the caller.
            content.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Pipe_Color));
            content.Background = Brushes.White;
            Child = content;
        }
        public  void LaunchNotifyIconForTray()
        {
            LogWriter.MakeLogEntry("LaunchNotifyIconForTray");
            App.notifyIcon = new NotifyIcon();
        }
    }
}
