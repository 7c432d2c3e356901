using System;
using System.ComponentModel;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// A frame url and time pair that notifies bound views when either value changes.
    /// </summary>
    public class FreezeFrame2 : INotifyPropertyChanged, IEquatable<FreezeFrame2>
    {
        #region Members

        private string _url;
        /// <summary>
        /// Gets or sets the freeze frame url.
        /// </summary>
        /// <value>The freeze frame url.</value>
        public virtual string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }

        private string _time;
        /// <summary>
        /// Gets or sets the time of the freeze frame.
        /// </summary>
        /// <value>The time of the freeze frame.</value>
        public virtual string Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FreezeFrame2"/> class.
        /// </summary>
        public FreezeFrame2()
        {
            Url = string.Empty;
            // Time is held as text; a new frame starts at "0" with an empty url.
            Time = "0";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FreezeFrame2"/> class.
        /// </summary>
        /// <param name="Url">The URL.</param>
        /// <param name="Time">The time.</param>
        public FreezeFrame2(string Url, string Time) : this()
        {
            // Chaining to the default constructor raises PropertyChanged twice per property,
            // though no handler can be attached yet.
            this.Url = Url;
            this.Time = Time;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call this method if a property value has been changed.
        /// </summary>
        /// <param name="propertyName">Name of the changed property as string.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Invoking a copy keeps a handler that unsubscribes during the call from changing
                // the list being run.
                PropertyChangedEventHandler eventHandler = (PropertyChangedEventHandler)PropertyChanged.Clone();
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IEquatable Members

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// 	<c>true</c> if the current object is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(FreezeFrame2 other)
        {
            // The cast to object avoids calling the overloaded == and recursing.
            if ((object)other == null)
                return false;

            try
            {
                // Two frames are equal when both time and url text match exactly, case included.
                return
                    this.Time == other.Time &&
                    this.Url == other.Url;
            }
            catch { return false; }
        }

        /// <summary>
        /// Equals the specified i1.
        /// </summary>
        /// <param name="i1">The i1.</param>
        /// <param name="i2">The i2.</param>
        /// <returns></returns>
        public static bool operator ==(FreezeFrame2 i1, FreezeFrame2 i2)
        {
            // Two nulls are equal; a null left side against a non-null right is not.
            if ((object)i1 == null && (object)i2 == null)
                return true;

            if ((object)i1 == null)
                return false;

            return i1.Equals(i2);
        }


        /// <summary>
        /// Negates the equal operator.
        /// </summary>
        /// <param name="i1">The i1.</param>
        /// <param name="i2">The i2.</param>
        /// <returns></returns>
        public static bool operator !=(FreezeFrame2 i1, FreezeFrame2 i2)
        {
            return !(i1 == i2);
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equals(object) and GetHashCode keep reference identity, so hash collections and
            // object comparisons do not use the value equality defined above.
            return base.Equals(obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
