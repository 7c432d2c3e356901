using System;
using System.ComponentModel;
using SolteVan.Common;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// A ProtocolType defines the nature of the protocol that is used when
    /// setting up a connection with the portal server, e.g. for retrieving
    /// the video streams.
    /// </summary>
    public class ProtocolType2 : INotifyPropertyChanged, IEquatable<ProtocolType2>
    {
        #region Data Members

        /// <summary>
        /// Hidden from the debugger because the Name property shows the same value.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _name;

        /// <summary>
        ///  The name of the protocol.
        /// </summary>
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ProtocolType object.
        /// </summary>
        public ProtocolType2()
        {
            // The default name is an empty string, so a new instance never has a null Name unless
            // the other constructor is given one.
            this.Name = string.Empty;
        }      
        
        /// <summary>
        /// Initializes a new instance of the ProtocolType object.
        /// </summary>
        public ProtocolType2(string name)
        {
            // null is accepted as a name. Equals then compares it as a normal string value.
            this.Name = name;
        }

        #endregion

        #region IEquatable Members

        /// <summary>
        /// Types compare equal when their names are equal, using an ordinal, case-sensitive string
        /// comparison. A null other throws NullReferenceException, which the catch turns into
        /// false.
        /// </summary>
        public bool Equals(ProtocolType2 other)
        {
            try
            {
                return Name == other.Name;
            }
            catch
            {
                return false;
            }        
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // The delegate is copied before it is called so that one read is used for the call
                // itself.
                PropertyChangedEventHandler handler = PropertyChanged;
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        
        #region Overloads (==, !=, Equals, GetHashCode)

        /// <summary>
        /// Both null gives true. A null left side with a non-null right side gives false.
        /// </summary>
        public static bool operator ==(ProtocolType2 type1, ProtocolType2 type2)
        {
            // If both are null, or both are same instance, return true.
            if (Object.ReferenceEquals(type1, null) && Object.ReferenceEquals(type2, null)) { return true; }
            if (Object.ReferenceEquals(type1, null)) { return false; }

            return type1.Equals(type2);
        }
        public static bool operator !=(ProtocolType2 contentType1, ProtocolType2 contentType2)
        {
            return !(contentType1 == contentType2);
        }
        /// <summary>
        /// Equals(object) and GetHashCode keep reference identity, so collections that use them
        /// will not treat two types with the same name as equal.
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
