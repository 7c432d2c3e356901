using System;
using SolteVan.Common;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// The PlaylistSearchResult holds the playlist search results that has its foundation 
    /// in a particular SearchTerm that has been provided during a search call.
    /// </summary>
    public class PlaylistSearchResult2 : SearchResultBase2, IEquatable<PlaylistSearchResult2>
    {
        #region Data Members

        /// <summary>
        /// The complete list of resolved playlist items that has been retrieved
        /// during the search. It is supposed to hold all results in one list regardless of how
        /// many pages the search process required.
        /// </summary>
        public ComparableBindingList<PlaylistResult2> Playlists
        {
            // The getter returns the list itself, so callers can change its contents even though
            // the setter is protected.
            get;
            protected set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the PlaylistSearchResult object.
        /// </summary>
        public PlaylistSearchResult2()
            : base()
        {
            // The list is created in the constructor so Playlists is never null on a new instance.
            // That is the only place the list is assigned.
            Playlists = new ComparableBindingList<PlaylistResult2>();
        }

        #endregion

        #region IEquatable Members

        /// <summary>
        /// Indicates whether the current search result is equal to another search result.
        /// </summary>
        /// <param name="other">A search result to compare with this object.</param>
        /// <returns>True if the current search result is equal to the passed search result.</returns>
        public bool Equals(PlaylistSearchResult2 other)
        {
            // Compares duration, exception, the playlist list and the search term. How the list
            // comparison behaves depends on ComparableBindingList.Equals.
            if (Object.ReferenceEquals(other, null)) { return false; }

            //If, for some reason, possible, the comparison fails, we return simply
            //false. This might suggest that the resulting list can contain duplicated
            //items, but this shall not be a problem.
            try
            {
                return (this.Duration == other.Duration)
                    && (this.Exception == other.Exception)
                    && (this.Playlists.Equals(other.Playlists))
                    && (this.SearchTerm == other.SearchTerm);
            }
            catch
            {
                // Any exception during the comparison, such as a null Playlists after a subclass
                // sets it, counts as not equal.
                return false;
            }
        }

        #endregion

        #region Overloads (==, !=, Equals, GetHashCode)

        /// <summary>
        /// Both null gives true. If only the right side is null, Equals returns false. If the left
        /// side is null and the right is not, the result is false.
        /// </summary>
        public static bool operator ==(PlaylistSearchResult2 result1, PlaylistSearchResult2 result2)
        {
            // If both are null, or both are same instance, return true.
            if (Object.ReferenceEquals(result1, null) && Object.ReferenceEquals(result2, null)) { return true; }
            if (Object.ReferenceEquals(result1, null)) { return false; }

            return result1.Equals(result2);
        }
        public static bool operator !=(PlaylistSearchResult2 result1, PlaylistSearchResult2 result2)
        {
            return !(result1 == result2);
        }
        /// <summary>
        /// The object overloads use the base class, so Equals(object) and GetHashCode do not follow
        /// the typed Equals. Hash-based collections will see two instances as different even when
        /// the typed Equals says they are equal.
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
