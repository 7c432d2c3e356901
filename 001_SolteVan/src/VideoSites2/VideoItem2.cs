/*
 * Holds the scraped data of one video as bindable properties, each setter raising PropertyChanged.
 * String setters turn null or empty input into a default: most use a fixed not-found marker,
 * ThumbnailUrl a fixed default image address, and EmbeddedCode whatever
 * VideoSiteParserBase2.GenerateEmbeddedCode returns for null. Because the constructor routes
 * String.Empty through every string setter, the marker-backed properties never hold null.
 * Collections start empty, but their setters accept null. IEquatable and the == operator compare
 * all fields, while Equals(object) and GetHashCode keep object's reference-based behaviour.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using SolteVan.Common;
using SolteVan.VideoSites2;

namespace SolteVan.VideoSites2 {
    /// <summary>
    /// The debugger shows Title, which reads as the marker while no title was found.
    /// </summary>
    [DebuggerDisplay("{Title}")]
    public class VideoItem2 : INotifyPropertyChanged, IEquatable<VideoItem2> {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _Title;
        public virtual String Title {
            get {
                return _Title;
            }
            set {
                // Null and empty both become the marker, so an empty value from a parser is stored
                // as the marker, never as an empty string.
                if (String.IsNullOrEmpty(value))
                    _Title = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _Title = value;
                // The event fires even when the new value equals the old one.
                OnPropertyChanged("Title");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _Description;
        public virtual String Description {
            get {
                return _Description;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    _Description = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _Description = value;
                OnPropertyChanged("Description");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _Views;
        public virtual String Views {
            get {
                return _Views;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    _Views = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _Views = value;
                OnPropertyChanged("Views");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _Publisher;
        public virtual String Publisher {
            get {
                return _Publisher;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    _Publisher = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _Publisher = value;
                OnPropertyChanged("Publisher");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _VideoPageUrl;
        public virtual String VideoPageUrl {
            get {
                return _VideoPageUrl;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    _VideoPageUrl = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _VideoPageUrl = value;
                OnPropertyChanged("VideoPageUrl");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _ThumbnailUrl;
        public virtual String ThumbnailUrl {
            get {
                return _ThumbnailUrl;
            }
            set {
                // Unlike the text properties, a missing thumbnail falls back to a fixed default
                // image address instead of the marker.
                if (String.IsNullOrEmpty(value))
                    _ThumbnailUrl = "http://www.videoportal.example/no-preview.png";
                else
                    _ThumbnailUrl = value;
                OnPropertyChanged("ThumbnailUrl");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _Rating;
        public virtual String Rating {
            get {
                return _Rating;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    _Rating = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _Rating = value;
                OnPropertyChanged("Rating");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _PublishDate;
        public virtual String PublishDate {
            get {
                return _PublishDate;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    _PublishDate = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                else
                    _PublishDate = value;
                OnPropertyChanged("PublishDate");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ComparableBindingList<ProtocolType2> _Protocols;
        public virtual ComparableBindingList<ProtocolType2> Protocols {
            get {
                return _Protocols;
            }
            set {
                // Collection setters store the reference as given, including null. A null
                // collection later makes Equals throw internally, which it reports as false.
                _Protocols = value;
                OnPropertyChanged("Protocols");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ComparableBindingList<VideoInfo2> _Videos;
        /// <summary>
        /// Gibt die direkten Adressen der Videodatei zurück.
        /// </summary>
        public virtual ComparableBindingList<VideoInfo2> Videos {
            get {
                return _Videos;
            }
            set {
                // Parsers such as getVideoItem add to the list returned here, so assigning a new
                // list drops entries added earlier.
                _Videos = value;
                OnPropertyChanged("Videos");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ComparableBindingList<String> _Tags;
        public virtual ComparableBindingList<String> Tags {
            get {
                return _Tags;
            }
            set {
                _Tags = value;
                OnPropertyChanged("Tags");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _EmbeddedCode;
        /// <summary>
        /// Gibt einen String mit dem Embedded-Code zurück.
        /// </summary>
        /// <returns>String, der den Embedded-Code enthält</returns>
        public virtual String EmbeddedCode {
            get {
                return _EmbeddedCode;
            }
            set {
                // An empty value is replaced by the base parser's embedded code generated for a
                // null argument.
                if (String.IsNullOrEmpty(value))
                    _EmbeddedCode = VideoSiteParserBase2.GenerateEmbeddedCode(null);
                else
                    _EmbeddedCode = value;
                OnPropertyChanged("EmbeddedCode");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ComparableBindingList<FreezeFrame2> _FreezeFrames;
        public virtual ComparableBindingList<FreezeFrame2> FreezeFrames {
            get {
                return _FreezeFrames;
            }
            set {
                _FreezeFrames = value;
                OnPropertyChanged("FreezeFrames");
            }
        }

        /// <summary>
        /// Every assignment goes through its setter, so string properties start at their defaults
        /// rather than at empty strings. No handler is attached yet, so the events raised here
        /// reach nobody.
        /// </summary>
        public VideoItem2() {
            PublishDate = String.Empty;
            Publisher = String.Empty;
            Description = String.Empty;
            EmbeddedCode = String.Empty;
            Protocols = new ComparableBindingList<ProtocolType2>();
            FreezeFrames = new ComparableBindingList<FreezeFrame2>();
            Rating = String.Empty;
            Tags = new ComparableBindingList<String>();
            ThumbnailUrl = String.Empty;
            Title = String.Empty;
            VideoPageUrl = String.Empty;
            Videos = new ComparableBindingList<VideoInfo2>();
            Views = String.Empty;
        }

        /// <summary>
        /// Gibt True/False zurück, je nachdem, ob das Video in Hochauflösung vorliegt.
        /// </summary>
        public bool HasHQVideo {
            get {
                // A null collection counts as having no HQ video. The first video whose resolution
                // reports HQ ends the scan with true.
                if (_Videos == null) {
                    return false;
                }
                foreach (VideoInfo2 vi in Videos) {
                    if (vi.Resolution.IsHQResolution) {
                        return true;
                    }
                }
                return false;
            }
        }

        #region INotifyPropertyChanged-Member

        // event declaration
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                // make a copy to prevent any potential race condition
                PropertyChangedEventHandler handler = PropertyChanged.Clone() as PropertyChangedEventHandler;

                // fire event
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region IEquatable<VideoItem2> Members

        /// <summary>
        /// Compares every property, with collections compared through their own Equals. Any
        /// exception during the comparison, such as one from a null collection, yields false. Two
        /// freshly constructed items share the same string defaults, so their equality then rests
        /// on the collections.
        /// </summary>
        public bool Equals(VideoItem2 other) {
            if (other == null) {
                return false;
            }

            try {
                return Description == other.Description
                    && EmbeddedCode == other.EmbeddedCode
                    && FreezeFrames.Equals(other.FreezeFrames)
                    && Protocols.Equals(other.Protocols)
                    && PublishDate == other.PublishDate
                    && Publisher == other.Publisher
                    && Rating == other.Rating
                    && Tags.Equals(other.Tags)
                    && ThumbnailUrl == other.ThumbnailUrl
                    && Title == other.Title
                    && VideoPageUrl == other.VideoPageUrl
                    && Videos.Equals(other.Videos)
                    && Views == other.Views;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Casting to Object keeps the null checks from recursing into this operator. A null left
        /// side equals only a null right side; otherwise Equals decides and returns false for a
        /// null right side.
        /// </summary>
        public static bool operator ==(VideoItem2 i1, VideoItem2 i2) {
            if ((Object)i1 == null && (Object)i2 == null) {
                return true;
            }
            if ((Object)i1 == null) {
                return false;
            }
            return i1.Equals(i2);
        }

        public static bool operator !=(VideoItem2 i1, VideoItem2 i2) {
            return !(i1 == i2);
        }

        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
        #endregion

    }
}
