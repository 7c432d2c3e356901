using System;
using System.ComponentModel;
using SolteVan.Common;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// A Playlist represents a resolved playlist with all its resolved playlist result items.
    /// </summary>
    public class ResolvedPlaylistResult2 : INotifyPropertyChanged, IEquatable<ResolvedPlaylistResult2>
    {
        #region Data Members
        
        /// <summary>
        /// These backing fields are hidden from the debugger so that only the properties show,
        /// which also raise change notifications.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _parserName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _title;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _playlistUrl;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ComparableBindingList<VideoItemResult2> _videoItems;

        /// <summary>
        /// The name of the portal parser that has been used to perform the command.
        /// </summary>
        public virtual string ParserName
        {
            get { return _parserName; }
            // Every assignment raises PropertyChanged, even when the value has not changed.
            set { _parserName = value; OnPropertyChanged("ParserName"); }
        }

        /// <summary>
        /// The title of the resolved playlist.
        /// </summary>
        public virtual string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        /// <summary>
        ///  The playlist URL of the resolved playlist.
        /// </summary>
        public string PlaylistUrl
        {
            get { return _playlistUrl; }
            set { _playlistUrl = value; OnPropertyChanged("PlaylistUrl"); }
        }

        /// <summary>
        /// The resolved playlist items.
        /// </summary>
        public virtual ComparableBindingList<VideoItemResult2> VideoItems
        {
            get { return _videoItems; }
            // Replacing the list raises a notification. Adding to or removing from the existing
            // list is not reported by this class.
            set { _videoItems = value; OnPropertyChanged("VideoItems"); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Playlist object.
        /// </summary>
        public ResolvedPlaylistResult2()
            : base()
        {
            // Name and title start as empty strings, not null. PlaylistUrl is not set and stays
            // null until it is assigned.
            this.ParserName = string.Empty;
            this.Title = string.Empty;
            // The property setters are used, so the constructor already raises PropertyChanged. No
            // handler can be attached yet at that point.
            this.VideoItems = new ComparableBindingList<VideoItemResult2>();
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local before it is called. The null check, though, reads the
        /// event field itself, so a handler removed between the check and the copy can still leave
        /// a null here.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IEquatable Members

        /// <summary>
        /// Indicates whether the current playlist is equal to another playlist.
        /// </summary>
        /// <param name="other">A playlist to compare with this object.</param>
        /// <returns>True if the current playlist is equal to the passed playlist.</returns>
        public bool Equals(ResolvedPlaylistResult2 other)
        {
            // Equality covers parser name, title and the item list. PlaylistUrl is not compared,
            // so two playlists from different URLs can be equal.
            if (Object.ReferenceEquals(other, null)) { return false; }

            //If, for some reason, possible, the comparison fails, we return simply
            //false. This might suggest that the resulting list can contain duplicated
            //items, but this shall not be a problem.
            try
            {
                return (this.ParserName == other.ParserName)
                    && (this.Title == other.Title)
                    && ((this.VideoItems.Equals(other.VideoItems)));
            }
            catch
            {
                // An exception during the comparison, for example from a null VideoItems, counts
                // as not equal.
                return false;
            }
        }

        #endregion

        #region Overloads (==, !=, Equals, GetHashCode)

        /// <summary>
        /// Both null gives true. If the left side is null and the right is not, the result is false.
        /// </summary>
        public static bool operator ==(ResolvedPlaylistResult2 result1, ResolvedPlaylistResult2 result2)
        {
            // If both are null, or both are same instance, return true.
            if (Object.ReferenceEquals(result1, null) && Object.ReferenceEquals(result2, null)) { return true; }
            if (Object.ReferenceEquals(result1, null)) { return false; }

            return result1.Equals(result2);
        }
        public static bool operator !=(ResolvedPlaylistResult2 result1, ResolvedPlaylistResult2 result2)
        {
            return !(result1 == result2);
        }
        /// <summary>
        /// Equals(object) and GetHashCode keep reference semantics from the base class, so they
        /// disagree with the typed Equals.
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
