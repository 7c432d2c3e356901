/*
 * Adds the high-quality-only search flag to the shared result state; changing it raises
 * PropertyChanged like the inherited properties, and it starts false.
 */
namespace SolteVan.VideoSites2 {
    public abstract class VideoSearchResultBase2 : SearchResultBase2 {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _searchHQOnly;
        public virtual bool SearchHQOnly {
            get {
                return _searchHQOnly;
            }
            set {
                _searchHQOnly = value;
                OnPropertyChanged("SearchHQOnly");
            }
        }
        public VideoSearchResultBase2() {
            SearchHQOnly = false;
        }
    }
}
