/*
 * Holds the state every search result shares: the search term, how long the search took and the
 * exception that ended it, if any. Each setter stores the value and raises PropertyChanged with
 * the property's name; derived classes call the protected OnPropertyChanged for their own
 * properties. The constructor starts with an empty term, zero duration and no exception.
 */
namespace SolteVan.VideoSites2 {
    public abstract class SearchResultBase2 : System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _searchTerm;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.TimeSpan _duration;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Exception _exception;
        public virtual string SearchTerm {
            get {
                return _searchTerm;
            }
            set {
                _searchTerm = value;
                OnPropertyChanged("SearchTerm");
            }
        }
        public virtual System.TimeSpan Duration {
            get {
                return _duration;
            }
            set {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }
        public virtual System.Exception Exception {
            get {
                return _exception;
            }
            set {
                _exception = value;
                OnPropertyChanged("Exception");
            }
        }
        public SearchResultBase2() {
            SearchTerm = string.Empty;
            Duration = System.TimeSpan.Zero;
            Exception = null;
        }
        /// <summary>
        /// Does nothing while no handler is attached, which is the case during construction.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
