/*
 * Observable data holder for one playlist found on a video portal; each property setter stores the
 * value and then raises PropertyChanged with the property's name. Title, Description and Publisher
 * replace a null or empty value with a fixed marker string, and ThumbnailUrl with a fixed
 * placeholder image URL, so a new instance already holds those values. The typed Equals and the ==
 * and != operators compare content, while Equals(object) and GetHashCode keep the base Object
 * behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SolteVan.Common;
using System.Diagnostics;

namespace SolteVan.VideoSites2
{
    public class PlaylistResult2 : INotifyPropertyChanged, IEquatable<PlaylistResult2>
    {
        #region fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _thumbnailUrl;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _parserName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _title;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _description;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _publisher;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ComparableBindingList<VideoSearchResultItem2> _videos;


        #endregion

        #region members

        public virtual string ParserName
        {
            get { return _parserName; }
            set
            {
                _parserName = value;
                OnPropertyChanged("ParserName");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _playlistUrl;

        public virtual string Title
        {
            get { return _title; }
            set {
                // Readers never see a null or empty title here; the constructor relies on this to
                // start Title with the marker string.
                if (string.IsNullOrEmpty(value))
                    _title = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _title = value;
                OnPropertyChanged("Title");
            }
        }

        public virtual string Description
        { get { return _description; }
            set {
                if (string.IsNullOrEmpty(value))
                    _description = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _description = value;
                OnPropertyChanged("Description");
            }
        }

        public virtual string Publisher
        {
            get { return _publisher; }
            set {
                if (string.IsNullOrEmpty(value))
                    _publisher = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _publisher = value;
                OnPropertyChanged("Publisher");
            }
        }

        public virtual ComparableBindingList<VideoSearchResultItem2> Videos
        {
            get { return _videos; }
            // Only this class or a subclass can replace the list. Adding items to it raises the
            // list's own ListChanged, not this PropertyChanged.
            protected set
            {
                _videos = value;
                OnPropertyChanged("Videos");
            }
        }

        public virtual string ThumbnailUrl
        {
            get { return _thumbnailUrl; }
            set {
                if (string.IsNullOrEmpty(value))
                    _thumbnailUrl = "http://www.images.example/no-preview.png";
                else
                    _thumbnailUrl = value;
                OnPropertyChanged("ThumbnailUrl");

            }
        }

        private PropertyChangedEventHandler propertyChanged;

        #endregion

        #region Constructor


        /// <summary>
        /// Routes each start value through the setters, so ParserName starts empty and the other
        /// strings start as the marker or placeholder. PlaylistUrl is not set and stays null. No
        /// handler can be subscribed yet, so these calls notify nobody.
        /// </summary>
        public PlaylistResult2()
        {
            ParserName = string.Empty;
            Title = string.Empty;
            ThumbnailUrl = string.Empty;
            Description = string.Empty;
            Publisher = string.Empty;
            Videos = new ComparableBindingList<VideoSearchResultItem2>();

        }

        #endregion
        #region Event handling

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscription: builds the combined delegate from the value last read and
            // stores it only if the field still holds that value. If another thread changed it
            // meanwhile, CompareExchange returns the newer delegate and the loop retries with it.
            add
            {
                PropertyChangedEventHandler eventHandler = this.propertyChanged;
                PropertyChangedEventHandler prevHandler;
                do
                {
                    prevHandler = eventHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(prevHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, prevHandler);
                }
                while (eventHandler != prevHandler);
            }
            remove
            {
                PropertyChangedEventHandler eventHandler = this.propertyChanged;
                PropertyChangedEventHandler prevHandler;
                do
                {
                    prevHandler = eventHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(prevHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, prevHandler);
                }
                while (eventHandler != prevHandler);
            }
        }

        /// <summary>
        /// Invokes a clone of the current delegate, so each subscriber receives this instance as
        /// sender and the changed property's name.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
            {
                PropertyChangedEventHandler clone = (PropertyChangedEventHandler)this.propertyChanged.Clone();
                clone(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Determines whether the specified playlist result is equal to this instance.
        /// </summary>
        /// <param name="other">The playlist result.</param>
        /// <returns>
        ///   <c>true</c> if the specified playlist result is equal; otherwise, <c>false</c>.
        /// </returns>
        /// 
        public bool Equals(PlaylistResult2 other)
        {
            // Compares the five string properties with ordinal string equality, and Videos element
            // by element through ComparableBindingList.Equals; PlaylistUrl is not compared. A null
            // other, or any exception during the comparison such as one from a null Videos, gives
            // false.
            if (other == null)
                return false;
            try
            {
                return this.Description == other.Description &&
                    this.ParserName == other.ParserName &&
                    this.Publisher == other.Publisher &&
                    this.ThumbnailUrl == other.ThumbnailUrl &&
                    this.Title == other.Title &&
 
                    this.Videos.Equals(other.Videos);
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Casts to Object so the null checks don't call this operator again. Both null is equal,
        /// and a null left side is unequal. Otherwise the typed Equals decides, which also returns
        /// false for a null right side.
        /// </summary>
        public static bool operator ==(PlaylistResult2 i1, PlaylistResult2 i2)
        {
            if ((Object)i1 == null && (Object)i2 == null)
                return true;
            if ((Object)i1 == null)
                return false;
            return i1.Equals(i2);
        }

        public static bool operator !=(PlaylistResult2 i1, PlaylistResult2 i2)
        {
            return !(i1 == i2);
        }

        /// <summary>
        /// Uses Object's reference equality, unlike the typed Equals and ==, so an object-typed
        /// comparison or a hash-based collection treats two instances with equal content as
        /// different.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string PlaylistUrl
        {
            get { return _playlistUrl; }
            set
            {
                _playlistUrl = value;
                OnPropertyChanged("PlaylistUrl");
            }
        }

    }
}
