using System;
using System.Diagnostics;
using SolteVan.Common;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Represents the result of the video search.
    /// </summary>
    public class VideoSearchResult2 : VideoSearchResultBase2, IEquatable<VideoSearchResult2>
    {
        /// <summary>
        /// The Results' storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ComparableBindingList<VideoSearchResultItem2> _videos;

        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        /// <value>
        ///	The results.
        /// </value>
        public virtual ComparableBindingList<VideoSearchResultItem2> Videos
        {
            get { return _videos; }
            set
            {
                _videos = value;
                // The notification uses the property name, so
                // bindings to "Videos" receive the change notice.
                OnPropertyChanged("Videos");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSearchResult2" /> class.
        /// </summary>
        public VideoSearchResult2()
        {
            Videos = new ComparableBindingList<VideoSearchResultItem2>();
        }

        #region IEquatable<VideoSearchResult> Member

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        public bool Equals(VideoSearchResult2 other)
        {
            if ((object)other == null)
            {
                return false;
            }
            try
            {
                // Exception is compared by reference and Videos with the list's own Equals, so two
                // results with equal contents may still compare unequal.
                return Duration == other.Duration &&
                       Exception == other.Exception &&
                       SearchHQOnly == other.SearchHQOnly &&
                       SearchTerm == other.SearchTerm &&
                       Videos.Equals(other.Videos) &&
                       true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Operator

        /// <summary>
        /// Handles the is equal operator.
        /// </summary>
        public static bool operator ==(VideoSearchResult2 result1, VideoSearchResult2 result2)
        {
            // The casts to object avoid calling this operator again, which would recurse without
            // end.
            if ((object)result1 == null)
            {
                return (object)result2 == null;
            }
            return result1.Equals(result2);
        }

        /// <summary>
        /// Handles the is not equal operator.
        /// </summary>
        public static bool operator !=(VideoSearchResult2 result1, VideoSearchResult2 result2)
        {
            return !(result1 == result2);
        }

        #endregion

        #region overrides

        /// <summary>
        /// Equals(object) and GetHashCode defer to the base class, so they do not use the typed
        /// Equals above; == and Equals(object) can therefore give different answers.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
