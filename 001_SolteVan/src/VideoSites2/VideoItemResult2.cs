/*
 * Bundles the outcome of extracting one video: the search hit it came from, the parser name, the
 * filled VideoItem2, an ExtractionResult and any caught exception, each raising PropertyChanged
 * when set. A new instance starts with ExtractionResult at Count and both item references null.
 * getVideoItem treats Count as no outcome chosen yet and replaces it before returning.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SolteVan.VideoSites2 { 
    /// <summary>
    /// Containerklasse für Methodenrückgabewerten.
    /// </summary>
    public class VideoItemResult2 : INotifyPropertyChanged, IEquatable<VideoItemResult2> {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VideoItemExtractionResult2 _extractionResult;
        public virtual VideoItemExtractionResult2 ExtractionResult {
            get {
                return _extractionResult;
            }
            set {
                // Any enum value is accepted without checks. getVideoItem may assign several
                // times, and only the last assignment counts.
                _extractionResult = value;                
                OnPropertyChanged("ExtractionResult");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VideoItem2 _videoItem;
        public virtual VideoItem2 VideoItem {
            get {
                return _videoItem;
            }
            set {
                // getVideoItem reads a null VideoItem as failure, whatever ExtractionResult said
                // before.
                _videoItem = value;
                OnPropertyChanged("VideoItem");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VideoSearchResultItem2 _searchResultItem;
        public virtual VideoSearchResultItem2 SearchResultItem {
            get {
                return _searchResultItem;
            }
            set {
                _searchResultItem = value;
                OnPropertyChanged("SearchResultItem");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _parserName;
        public virtual String ParserName {
            get {
                return _parserName;
            }
            set {
                _parserName = value;
                OnPropertyChanged("ParserName");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception _exception;
        public virtual Exception Exception {
            get {
                return _exception;
            }
            set {
                _exception = value;
                OnPropertyChanged("Exception");
            }
        }
      
        public VideoItemResult2() {
            ExtractionResult = VideoItemExtractionResult2.Count;
            VideoItem = null;
            SearchResultItem = null;
        }

        #region INotifyPropertyChanged-Member

        // event declaration
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers nothing is raised, which is the case for the assignments in the
        /// constructor.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                // make a copy to prevent any potential race condition
                PropertyChangedEventHandler handler = PropertyChanged.Clone() as PropertyChangedEventHandler;

                // fire event
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region IEquatable<VideoItemResult2> Members

        /// <summary>
        /// Exception is compared by reference, and SearchResultItem by whatever == its type
        /// defines. VideoItem uses VideoItem2's overloaded ==, so items with equal fields count as
        /// equal even when they are different objects. An exception during comparison yields false.
        /// </summary>
        public bool Equals(VideoItemResult2 other) {
            if (other == null) {
                return false;
            }
            try {
                return Exception == other.Exception
                    && ExtractionResult == other.ExtractionResult
                    && ParserName == other.ParserName
                    && SearchResultItem == other.SearchResultItem
                    && VideoItem == other.VideoItem;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Follows the same null rules as VideoItem2's operator: both null is true, only the left
        /// null is false, otherwise Equals decides.
        /// </summary>
        public static bool operator ==(VideoItemResult2 itemResult1, VideoItemResult2 itemResult2) {
            if ((Object)itemResult1 == null && (Object)itemResult2 == null) {
                return true;
            }
            if ((Object)itemResult1 == null) {
                return false;
            }
            return itemResult1.Equals(itemResult2);
        }

        public static bool operator !=(VideoItemResult2 itemResult1, VideoItemResult2 itemResult2) {
            return !(itemResult1 == itemResult2);
        }      

        /// <summary>
        /// Object-typed Equals and GetHashCode stay reference-based, unlike the field comparison
        /// above.
        /// </summary>
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
        #endregion

    }
}
