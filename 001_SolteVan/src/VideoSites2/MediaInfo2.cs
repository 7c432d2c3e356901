/*
 * Holds a media item's file extension and URL, and each setter raises PropertyChanged with the
 * property's name so that bound views can refresh. Both properties start as empty strings. The
 * static equality operators compare instances by those two values, while Equals(object) and
 * GetHashCode keep the inherited identity-based behaviour.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;


namespace SolteVan.VideoSites2
{
    public class MediaInfo2 : INotifyPropertyChanged, IEquatable<MediaInfo2>
    {
        #region Property: Extension

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string  _extension;
        public virtual string Extension
        {
            get { return _extension; }
            set 
            { 
                // The event fires on every assignment, even when the new value matches the old
                // one.
                _extension = value;
                this.OnPropertyChanged("Extension");
            }
        }

        #endregion Property: Extension

        #region Property: Url

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _url;
        public virtual string Url
        {
            get { return _url; }
            set 
            {
                _url = value;
                this.OnPropertyChanged("Url");
            }
        }

        #endregion Property: Url
        #region Public Methods

        /// <summary>
        /// Assigning through the properties rather than the fields raises PropertyChanged, though
        /// nothing can be subscribed yet during construction; a new instance never holds null here
        /// until a caller assigns it.
        /// </summary>
        public MediaInfo2()
        {
            Extension = string.Empty;
            Url = string.Empty;
        }

        #endregion Public Methods
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Methods

        /// <summary>
        /// Invokes a copy of the current handler list with the given name and does nothing when
        /// there are no subscribers; subclasses call it from their own setters.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventHandler handler = (PropertyChangedEventHandler)PropertyChanged.Clone();
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Methods

        #region Interface Implementation

        #region IEquatable

        /// <summary>
        /// <see cref="IEquatable{T}.Equals"/>for more details
        /// </summary>
        /// <param name="other"><see cref="IEquatable{T}.Equals"/>for more details</param>
        /// <returns><see cref="IEquatable{T}.Equals"/>for more details</returns>
        public bool Equals(MediaInfo2 other)
        {
            if ((object)other == null)
            {
                return false;
            }

            // Extension and Url are virtual, so a subclass getter may throw; any exception is
            // reported as not equal instead of propagating.
            try
            {
                return this.Extension == other.Extension && this.Url == other.Url;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Operators are chosen from the operands' static types, so two VideoInfo2 objects held in
        /// MediaInfo2 variables are compared only on Extension and Url.
        /// </summary>
        public static bool operator ==(MediaInfo2 i1, MediaInfo2 i2)
        {
            if (ReferenceEquals(i1, null) && ReferenceEquals(i2, null))
            {
                return true;
            }

            // Here i1 is null and i2 is not; when only i2 is null, Equals(MediaInfo2) returns
            // false.
            if (ReferenceEquals(i1, null))
            {
                return false;
            }

            return i1.Equals(i2);  
        }

        public static bool operator !=(MediaInfo2 i1, MediaInfo2 i2)
        {
            return (i1 == i2) == false;
        }

        /// <see cref="Object.Equals"/>for details
        public override bool Equals(object obj)
        {
            // Uses reference identity, unlike the == operator, and GetHashCode below matches it.
            return base.Equals(obj);
        }

        /// <see cref="Object.GetHashCode"/>for details
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
            #endregion Interface Implementation
    }
}
