/*
 * Extends the media record with a resolution, a duration and the cookies a download needs, and
 * each value setter raises PropertyChanged through the base class helper. A missing duration is
 * never stored as null or empty: the setter replaces it with a fixed marker string, and the
 * constructor triggers this by assigning the empty string. Value equality covers duration,
 * extension, resolution and URL, while the Cookie property takes no part in it.
 */
using System;
using System.Diagnostics;

namespace SolteVan.VideoSites2
{
    public class VideoInfo2 : MediaInfo2, IEquatable<VideoInfo2>
    {
        #region Property: Resolution
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Resolution2 _Resultion;
        public virtual Resolution2 Resolution
        {
            get { return _Resultion; }
            set { _Resultion = value; this.OnPropertyChanged("Resolution"); }
        }
        #endregion Property: Resolution
        #region Property: Duration

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Duration;
        public virtual string Duration
        {
            get { return _Duration; }
            set
            {
                // Null and empty input both become the same marker, so two videos whose durations
                // were set to null and to "" store equal values and compare equal on Duration.
                if (string.IsNullOrEmpty(value))
                {
                    _Duration = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
                }
                else
                {
                    _Duration = value;
                }
                this.OnPropertyChanged("Duration");
            }
        }

        #endregion Property: Duration
        #region Property: Cookie
        /// <summary>
        /// The session cookies the download of this video needs; null when it needs none.
        /// </summary>
        public virtual System.Net.CookieContainer Cookie { get; set; }
        #endregion Property: Cookie

        #region Public Methods

        public VideoInfo2()
        {
            // Starts at 0 by 0, so Resolution is not null unless a caller assigns null.
            Resolution = new Resolution2(0,0);
            Duration = string.Empty;
        }

        #endregion Public Methods

        #region Interface Implementation

        #region IEquatable

        /// <see cref="IEquatable{T}.Equals"/>for details
        public bool Equals(VideoInfo2 other)
        {
            if ((object)other == null)
            {
                return false;
            }

            try
            {
                // Resolution is compared with Resolution2's own == operator, and Cookie is left
                // out.
                return this.Duration == other.Duration && this.Extension == other.Extension && this.Resolution == other.Resolution && this.Url == other.Url;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Hides the base operator only when both operands are typed as VideoInfo2; with i2 null
        /// and i1 not, Equals returns false.
        /// </summary>
        public static bool operator ==(VideoInfo2 i1, VideoInfo2 i2)
        {
            if (ReferenceEquals(i1, null) && ReferenceEquals(i2, null))
            {
                return true;
            }

            if (ReferenceEquals(i1, null))
            {
                return false;
            }

            return i1.Equals(i2);
        }

        public static bool operator !=(VideoInfo2 i1, VideoInfo2 i2)
        {
            return (i1 == i2) == false;
        }

        /// <see cref="Object.Equals"/>for details
        public override bool Equals(object obj)
        {
            // Falls back to reference identity like the base class, so object.Equals and
            // hash-based collections ignore the compared fields.
            return base.Equals(obj);
        }

        /// <see cref="Object.GetHashCode"/>for details
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion IEquatable

        #endregion Interface Implementation
}
}
