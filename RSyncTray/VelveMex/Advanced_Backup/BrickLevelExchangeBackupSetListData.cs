/*
 * Holds the display state for one row in a backup-set list, so that WPF bindings can show its
 * icon, names, schedule text, colours and visibility. Each property setter stores the new value
 * and then calls OnPropertyChanged with the property's own name, which tells bound controls to
 * read it again. The setters do no validation and no equality check. Until a caller assigns
 * values, the defaults apply: an error icon, empty text, a 30-unit height and a collapsed success
 * area.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace VelveMex.Advanced_Backup
{
    public class BrickLevelExchangeBackupSetListData : INotifyPropertyChanged
    {
        public BrickLevelExchangeBackupSetListData()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate into a local first means that a subscriber removing itself between
        /// the null check and the call cannot cause a null invocation. With no subscribers, the
        /// method does nothing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // The name passed in must match the property name exactly. A mismatched string raises
            // the event, but bindings to the real property will not refresh.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// A new row shows the error icon until a caller assigns a different resource path.
        /// </summary>
        private string _bkpSetIcon = "/Resources/error_windows.png";
        public string BkpSetIcon
        { 
            get {
                return _bkpSetIcon;
            }  
            set{
                // The event is raised on every assignment, even when the value is the same as
                // before.
                _bkpSetIcon = value;
                OnPropertyChanged("BkpSetIcon");
            }
        }

        private string _exchangeServerName = string.Empty;
        public string ExchangeServerName
        {
            get
            {
                return _exchangeServerName;
            }
            set
            {
                _exchangeServerName = value;
                OnPropertyChanged("ExchangeServerName");
            }
        }

        private string _backupSetname = string.Empty;

        public string BackupSetname
        {
            get 
            {
                return _backupSetname;
            }
            set
            {
                _backupSetname = value;
                OnPropertyChanged("BackupSetname");
            }
        }

        private string _bkpSchIcon = string.Empty;
        public string BkpSchIcon
        {

            get
            {
                return _bkpSchIcon;
            }
            set 
            {
                _bkpSchIcon = value;
                OnPropertyChanged("BkpSchIcon");
            }
        }

 
        /// <summary>
        /// The backing field is named _height, but the event carries "ListHeight", because bindings
        /// watch the property name and not the field.
        /// </summary>
        private int _height = 30;
        public int ListHeight
        {

            get
            {
                return _height;
            }
            set
            {
                _height = value;
                OnPropertyChanged("ListHeight");
            }
        }

        private string _bkpScheduleTime = string.Empty;
        public string BkpScheduleTime
        {

            get
            {
                return _bkpScheduleTime;
            }
            set
            {
                _bkpScheduleTime = value;
                OnPropertyChanged("BkpScheduleTime");
            }
        }

        private string _bkpScheduleTimeWithState = string.Empty;
        public string BkpScheduleTimeWithState
        {
            get
            {
                return _bkpScheduleTimeWithState;
            }
            set
            {
                _bkpScheduleTimeWithState = value;
                OnPropertyChanged("BkpScheduleTimeWithState");
            }
        }



        /// <summary>
        /// Collapsed hides the success area and also removes the space it would take in the layout.
        /// </summary>
        private Visibility _successInfoVisibility = Visibility.Collapsed;
        public Visibility SuccessInfoVisibility
        {
            get
            {
                return _successInfoVisibility;
            }
            set
            {
                _successInfoVisibility = value;
                OnPropertyChanged("SuccessInfoVisibility");
            }
        }

        /// <summary>
        /// Colours are kept as hex strings rather than brushes. Any conversion to a brush happens
        /// on the binding side.
        /// </summary>
        private string _gridColour = "#f0f4f6";
        public string GridBgColour
        { 
            get
            {
                return _gridColour;
            }
            set
            {
                _gridColour = value;
                OnPropertyChanged("GridBgColour");
            }
        }

        private string _scheduleTextForground = "#5aadf6";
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

        /// <summary>
        /// The Thickness order is left, top, right, bottom, so this gives 10 units on each side and
        /// none above or below.
        /// </summary>
        private Thickness _scheduleTextMargin = new Thickness(10, 0, 10, 0);

        public Thickness ScheduleTextMargin
        {
            get 
            {
                return _scheduleTextMargin;
            }
            set
            {
                _scheduleTextMargin = value;
                OnPropertyChanged("ScheduleTextMargin");
            }
        
        }

        /// <summary>
        /// There is no initializer, so this starts at the enum's zero value, Visibility.Visible.
        /// The success area, by contrast, starts collapsed.
        /// </summary>
        private Visibility _scheduleIconVisibility;
        public Visibility ScheduleIconVisibility
        {
            get
            {
                return _scheduleIconVisibility;
            }
            set
            {
                _scheduleIconVisibility = value;
                OnPropertyChanged("ScheduleIconVisibility");
            }
        }
    }
}
