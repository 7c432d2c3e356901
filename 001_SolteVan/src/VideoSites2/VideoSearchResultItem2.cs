/*
 * Holds the display fields of one search hit and reports each change through PropertyChanged. Most
 * string setters replace null or empty input with a fallback: a fixed not-found marker for text
 * fields, a fixed image address for ThumbnailUrl, and generated embed code for EmbeddedCode.
 * ParserName and IsHQ are stored as given. The typed Equals and the == and != operators compare
 * all eleven public values, while Equals(object) and GetHashCode keep the identity-based behaviour
 * inherited from object.
 */
using System;
using System.ComponentModel;
using SolteVan.Common;
using SolteVan.VideoSites1;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Represents one item in a search result.
    /// </summary>
    public class VideoSearchResultItem2 : INotifyPropertyChanged, IEquatable<VideoSearchResultItem2>
    {
        #region Member Variables
        
        /// <summary>
        /// Hides the backing fields in the debugger so that only the properties appear.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _publisher;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _Title;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _Duration;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _VideoPageUrl;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _Description;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _Rating;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _Views;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _ThumbnailUrl;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _EmbeddedCode;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _ParserName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        bool _isHQ;
        
        #endregion

        #region Properties

        
        /// <summary>
        /// Contains the publisher
        /// </summary>
        public virtual string Publisher
        {
            get { return _publisher; }
            set
            {
                // Null and empty both become the fixed marker string, so this getter never returns
                // null or empty. Title, Duration, VideoPageURL, Description, Rating and Views
                // follow the same rule.
                if (string.IsNullOrEmpty(value))
                {
                    _publisher = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _publisher = value;
                }
                // Raised on every set, even when the stored value does not change.
                OnPropertyChanged("Publisher");
            }
        }

        /// <summary>
        /// Containst the video title
        /// </summary>
        public virtual string Title
        {
            get { return _Title; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _Title = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _Title = value;
                }
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Contains the video duration
        /// </summary>
        public virtual string Duration
        {
            get { return _Duration; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _Duration = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _Duration = value;
                }
                OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Contains the video page url
        /// </summary>
        public virtual string VideoPageURL
        {
            get { return _VideoPageUrl; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _VideoPageUrl = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _VideoPageUrl = value;
                }
                // The notification uses the name "VideoPageUrl", which differs in letter case from
                // the property name VideoPageURL.
                OnPropertyChanged("VideoPageUrl");
            }
        }


        /// <summary>
        /// Contains video description
        /// </summary>
        public virtual string Description
        {
            get { return _Description; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _Description = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _Description = value;
                }
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Contains video rating
        /// </summary>
        public virtual string Rating
        {
            get { return _Rating; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _Rating = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _Rating = value;
                }
                OnPropertyChanged("Rating");
            }
        }

        /// <summary>
        /// Contains the amount of video views.
        /// </summary>
        public virtual string Views
        {
            get { return _Views; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _Views = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _Views = value;
                }
                OnPropertyChanged("Views");
            }
        }

        /// <summary>
        /// Gets or sets the thumb url of the media item
        /// </summary>
        public virtual string ThumbnailUrl
        {
            get { return _ThumbnailUrl; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty thumbnail falls back to a fixed preview image address rather than
                    // to the not-found marker.
                    _ThumbnailUrl = "http://www.ralbevel-media.eu/no-preview.png";
                }
                else
                {
                    _ThumbnailUrl = value;
                }
                OnPropertyChanged("ThumbnailUrl");
            }
        }

        public virtual string EmbeddedCode
        {
            get { return _EmbeddedCode; }
            set
            { 
                if (string.IsNullOrEmpty(value))
                {
                    // Empty input is replaced by whatever GenerateEmbeddedCode produces for a null
                    // address, so a new item already holds embed code.
                    _EmbeddedCode = VideoSiteParserBase2.GenerateEmbeddedCode(null);
                }
                else
                {
                    _EmbeddedCode = value; 
                }
                OnPropertyChanged("EmbeddedCode"); 
            }
        }

        public virtual string ParserName
        {
            get { return this._ParserName; }
            set
            {
                // No fallback here: null and empty are stored as given.
                this._ParserName = value;
                OnPropertyChanged("ParserName");
            }
        }

        public virtual bool IsHQ
        {
            get { return this._isHQ; }
            set
            {
                this._isHQ = value;
                OnPropertyChanged("IsHQ");
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of <see cref="VideoSearchResultItem2"/>.
        /// </summary>
        public VideoSearchResultItem2()
        {
            // Each assignment goes through its setter, so the text fields start as the not-found
            // marker, ThumbnailUrl as the fallback image, and EmbeddedCode as the generated
            // default, while ParserName stays empty. PropertyChanged has no subscribers yet at
            // this point.
            Publisher = string.Empty;
            Description = string.Empty;
            Duration = string.Empty;
            EmbeddedCode = string.Empty;
            Rating = string.Empty;
            ThumbnailUrl = string.Empty;
            Title = string.Empty;
            VideoPageURL = string.Empty;
            ParserName = string.Empty;
            Views = string.Empty;
            IsHQ = false;
        }

        #endregion

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }




        /// <summary>
        /// Compares all eleven values, with ordinal equality for the strings. Two distinct objects
        /// built from the same search entry compare equal, and a null argument gives false.
        /// </summary>
        public bool Equals(VideoSearchResultItem2 other) {
            if ((object)other == null)
            {
                return false;
            }
            
            try {
                return
                    Description == other.Description &&
                    Duration == other.Duration &&
                    EmbeddedCode == other.EmbeddedCode &&
                    ParserName == other.ParserName &&
                    Publisher == other.Publisher &&
                    Rating == other.Rating &&
                    ThumbnailUrl == other.ThumbnailUrl &&
                    Title == other.Title &&
                    VideoPageURL == other.VideoPageURL &&
                    Views == other.Views &&
                    IsHQ == other.IsHQ;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Both null gives true, and a null left side alone gives false. Otherwise the typed Equals
        /// decides, which returns false for a null right side. The casts to object keep the null
        /// checks from calling this operator recursively.
        /// </summary>
        public static bool operator == (VideoSearchResultItem2 i1, VideoSearchResultItem2 i2) {
            if ((object)i1 == null && (object)i2 == null)
            {
                return true;
            }
            if ((object)i1 == null)
            {
                return false;
            }
            return i1.Equals(i2);
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators always give opposite answers.
        /// </summary>
        public static bool operator != (VideoSearchResultItem2 i1, VideoSearchResultItem2 i2) {
            return !(i1 == i2);
        }

        /// <summary>
        /// Keeps reference equality, so this overload and the typed Equals can disagree about two
        /// distinct items that hold the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Derived from object identity, so two value-equal items usually get different hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

    }
}
