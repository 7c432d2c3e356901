/*
 * Groups several VideoSearchResult2 objects under string keys, with term, duration, exception and
 * HQ flag inherited. The typed Equals and == compare those fields, but Results and Exception only
 * by reference, so equal contents in two dictionaries still differ; Equals(object) and GetHashCode
 * keep the inherited object identity.
 */
namespace SolteVan.VideoSites2 {
    public class VideoSearchByTypeResult2 : VideoSearchResultBase2, System.IEquatable<VideoSearchByTypeResult2> {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Collections.Generic.Dictionary<string, VideoSearchResult2> _results;
        public virtual System.Collections.Generic.Dictionary<string, VideoSearchResult2> Results {
            get {
                return _results;
            }
            set {
                _results = value;
                OnPropertyChanged("Results");
            }
        }
        public VideoSearchByTypeResult2() {
            Results = new System.Collections.Generic.Dictionary<string, VideoSearchResult2>();
        }
        public bool Equals(VideoSearchByTypeResult2 other) {
            if ((object)other == null)
                return false;
            try {
                return (Duration == other.Duration && Exception == other.Exception && Results.Equals(other.Results) && SearchHQOnly == other.SearchHQOnly && SearchTerm == other.SearchTerm);
            } catch {
                return false;
            }
        }
        public static bool operator ==(VideoSearchByTypeResult2 result1, VideoSearchByTypeResult2 result2) {
            // Two null references are equal; a null left operand never reaches Equals.
            if ((object)result1 == null)
                return (object)result2 == null;
            return result1.Equals (result2);
        }
        public static bool operator !=(VideoSearchByTypeResult2 result1, VideoSearchByTypeResult2 result2) {
            return !(result1 == result2);
        }
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
