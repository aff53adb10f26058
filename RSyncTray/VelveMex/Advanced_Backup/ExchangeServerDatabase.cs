/*
 * Holds one bindable Exchange database entry: a Databases string, a WeekDay string and the bCheck
 * flag. Each setter stores the value and then raises PropertyChanged with the property's name, so
 * WPF bindings refresh.
 */
using System.Security.Cryptography;
using System.ComponentModel;
using RSyncTray;

namespace VelveMex.Advanced_Backup
{
    public class ExchangeServerDatabase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied to a local before the null check so that a handler removed
            // between the check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private string _databases = string.Empty;
        public string Databases
        {
            get { return _databases; }
            set
            {
                _databases = value;
                OnPropertyChanged("Databases");
            }
        }

        private string _weekDay = string.Empty;
        public string WeekDay
        {
            get { return _weekDay; }
            set
            {
                _weekDay = value;
                OnPropertyChanged("WeekDay");
            }
        }

        private bool _bCheck;
        public bool bCheck
        {
            get { return _bCheck; }
            set
            {
                _bCheck = value;
                OnPropertyChanged("bCheck");
            }
        }
    }
}
