/*
 * A bindable record of display state for one Exchange backup set entry, built on WPF types such as
 * Visibility and Thickness. Every property setter stores its value in a private field and then
 * raises PropertyChanged with the property's own name, so bound controls reread it. Nothing is
 * validated and no property depends on another, so callers can assign properties in any order.
 */
using System.ComponentModel;
using System.Windows;

namespace VelveMex.Advanced_Backup
{
    public class ExchangeBackupSetListData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber detaching between the null
            // check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The name must match the property name exactly, or bound targets will not
                // refresh. The names are string literals, so renaming a property means editing its
                // string too.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region variable
        /// <summary>
        /// Holds the error icon path until BkpSetIcon is assigned.
        /// </summary>
        private string _bkpSetIcon = "/Resources/error_windows.png";
        private string _backupSetname = string.Empty;
        private string _exchangeServerName = string.Empty;
        /// <summary>
        /// Backing field for ListHeight, not for a property called Height.
        /// </summary>
        private int _height = 30;
        private string _bkpScheduleTime = string.Empty;
        private string _bkpScheduleTimeWithState = string.Empty;
        private Visibility _successInfoVisibility = Visibility.Collapsed;
        private string _bkpSchIcon = string.Empty;
        private string _bkpRestoreIcon = string.Empty;
        /// <summary>
        /// Stored as a hex colour string rather than a brush, so whatever consumes it has to
        /// convert it.
        /// </summary>
        private string _scheduleTextForground = "#5aadf6";
        /// <summary>
        /// Thickness takes left, top, right, bottom, giving 10 on each side and 0 above and below.
        /// </summary>
        private Thickness _scheduleTextMargin = new Thickness(10, 0, 10, 0);
        /// <summary>
        /// Has no initializer, so it starts as Visibility.Visible, the enum's zero value, unlike
        /// SuccessInfoVisibility, which starts Collapsed.
        /// </summary>
        private Visibility _scheduleIconVisibility;
        #endregion

        #region property
        public string BkpSetIcon
        {
            get { return _bkpSetIcon; }
            set
            {
                _bkpSetIcon = value;
                // Raised even when the new value equals the old one, so repeated assignments still
                // notify listeners.
                OnPropertyChanged("BkpSetIcon");
            }
        }

        public string BackupSetname
        {
            get { return _backupSetname; }
            set
            {
                _backupSetname = value;
                OnPropertyChanged("BackupSetname");
            }
        }

        public string ExchangeServerName
        {
            get { return _exchangeServerName; }
            set
            {
                _exchangeServerName = value;
                OnPropertyChanged("ExchangeServerName");
            }
        }

        public int ListHeight
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged("ListHeight");
            }
        }

        public string BkpScheduleTime
        {
            get { return _bkpScheduleTime; }
            set
            {
              _bkpScheduleTime = value;
              OnPropertyChanged("BkpScheduleTime");
            }
        }

        public string BkpScheduleTimeWithState
        {
            get { return _bkpScheduleTimeWithState; }
            set
            {
                _bkpScheduleTimeWithState = value;
                OnPropertyChanged("BkpScheduleTimeWithState");
            }
        }
        public Visibility SuccessInfoVisibility
        {
            get { return _successInfoVisibility; }
            set
            {
                _successInfoVisibility = value;
                OnPropertyChanged("SuccessInfoVisibility");
            }
        }
        public string BkpSchIcon
        {
            get { return _bkpSchIcon; }
            set
            {
                _bkpSchIcon = value;
                OnPropertyChanged("BkpSchIcon");
            }
        }
        public string BkpRestoreIcon
        {
            get { return _bkpRestoreIcon; }
            set
            {
                _bkpRestoreIcon = value;
                OnPropertyChanged("BkpRestoreIcon");
            }
        }

        public string ScheduleTextForground
        {
            get
            {
                return _scheduleTextForground;
            }
            set
            {
                _scheduleTextForground = value;
                OnPropertyChanged("ScheduleTextForground");
            }
        }

        public Thickness ScheduleTextMargin
        {
            get
            {
                // Thickness is a struct, so this returns a copy. Changing a side on the copy
                // neither updates the field nor notifies listeners, so assign a whole new
                // Thickness.
                return _scheduleTextMargin;
            }
            set
            {
                _scheduleTextMargin = value;
                OnPropertyChanged("ScheduleTextMargin");
            }
        }

        public string OperationType
        {
            get { return _operationType; }
            set
            {
                _operationType = value;
                OnPropertyChanged("OperationType");
            }
        }
        /// <summary>
        /// Declared after its property, which C# allows. It starts empty rather than null.
        /// </summary>
        private string _operationType = string.Empty;

        public Visibility ScheduleIconVisibility
        {
            get { return _scheduleIconVisibility; }
            set
            {
                _scheduleIconVisibility = value;
                OnPropertyChanged("ScheduleIconVisibility");
            }
        }
        /// <summary>
        /// Starts at 0. No unit or epoch for this number is set anywhere in this class.
        /// </summary>
        private double _backupSetCreationTime = 0;
        public double BackupSetCreationTime
        {
            get { return _backupSetCreationTime; }
            set
            {
                _backupSetCreationTime = value;
                OnPropertyChanged("BackupSetCreationTime");
            }
        }
        #endregion
    }
}
