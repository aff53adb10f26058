/*
 * Holds three strings and raises PropertyChanged after each setter runs, so bound observers can
 * refresh. Setters don't compare old and new values, so assigning an unchanged value still raises
 * the event.
 */
using System.ComponentModel;

namespace VelveMex
{
    class ExSData:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // can't leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Backing fields start empty, so getters never return null unless null is assigned.
        /// </summary>
        private string _actualPath = string.Empty;
        public string ActualPath
        {
            get { return _actualPath; }
            set
            {
                _actualPath = value;
                OnPropertyChanged("ActualPath");
            }
        }

        private string _displayPath = string.Empty;
        public string DisplayPath
        {
            get { return _displayPath; }
            set
            {
                _displayPath = value;
                OnPropertyChanged("DisplayPath");
            }
        }

        private string _snapshot = string.Empty;
        public string Snapshot
        {
            get { return _snapshot; }
            set
            {
                _snapshot = value;
                OnPropertyChanged("Snapshot");
            }
        }

    }
}
