/*
 * A bindable row describing one log file: its display name, full path, date text, icon path,
 * status and foreground colour. Each setter stores the value and then raises PropertyChanged with
 * the property's name, so bound list columns refresh. Logs fills in the name, path, date and icon,
 * and leaves Status and ForegroundColour at their defaults.
 */
using System.Resources;
using System.ComponentModel;

namespace VelveMex.Advanced_Backup
{
    public class LogsListData : INotifyPropertyChanged
    {
        public LogsListData()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // Copying the delegate to a local first keeps a handler removed between the check and
            // the call from causing a NullReferenceException.
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// The icon a row shows until a caller sets another; Logs replaces it with the backup-log
        /// icon.
        /// </summary>
        private string _logIcon = "/Resources/error_windows.png";
        public string LogIcon
        {
            get { return _logIcon; }
            set
            {
                _logIcon = value;
                OnPropertyChanged("LogIcon");
            }
        }

        private string _logFilename = string.Empty;
        public string LogFilename
        {
            get { return _logFilename; }
            set
            {
                _logFilename = value;
                OnPropertyChanged("LogFilename");
            }
        }

        private string _logFilePath = string.Empty;
        public string LogFilePath
        {
            get { return _logFilePath; }
            set
            {
                _logFilePath = value;
                OnPropertyChanged("LogFilePath");
            }
        }
        private string _date = string.Empty;
        /// <summary>
        /// Kept as already-formatted text, so sorting rows by it compares strings, not dates.
        /// </summary>
        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }
        private string _status = string.Empty;
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// A hex colour string that a binding converts to a brush.
        /// </summary>
        private string _foregroundColour = "#f0f4f6";
        public string ForegroundColour
        {
            get { return _foregroundColour; }
            set
            {
                _foregroundColour = value;
                OnPropertyChanged("ForegroundColour");
            }
        }
    }
}
