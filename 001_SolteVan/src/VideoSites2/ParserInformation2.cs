/*
 * Holds the settings of one portal parser: search and download permissions, addresses, protocols,
 * portal types, text encoding, activation and version data. Each property setter stores its
 * backing field and then raises PropertyChanged with the property's name, so bound views can
 * follow edits. The constructor sets defaults through those setters. Value comparison goes through
 * Equals(ParserInformation2) and the ==/!= operators, whereas Equals(object) and GetHashCode keep
 * object identity, so hash-based collections treat two equal-valued instances as different keys.
 */
using System;
using System.ComponentModel;
using System.Text;

using SolteVan.Common;

namespace SolteVan.VideoSites2
{
    public class ParserInformation2 : INotifyPropertyChanged, IEquatable<ParserInformation2>
    {
        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string propertyName )
        {
            // With no subscriber the event is null and the call is skipped. Otherwise handlers run
            // synchronously on the thread that set the property.
            if (PropertyChanged != null)
            {
                PropertyChanged(
                    this,
                    new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion
        #region variables

        private int _portalID;

        private bool _canSearch;

        private bool _canDownload;

        private int _maxParallelDownloads;

        private string _displayName;

        private DateTime _fixDate;

        private string _baseAddress;

        private ComparableBindingList<string> _addresses;

        private string _parserName;

        private ComparableBindingList<ProtocolType2> _protocols;

        private ComparableBindingList<PortalType2> _portalTypes;

        private Encoding _encoding;

        private bool _active;

        private bool _supportsPlaylists;

        private string _minVersion;

        #endregion
        #region constructors

        public ParserInformation2()
        {
            PortalID = 0;
            CanSearch = true;
            CanDownload = true;
            MaxParallelDownloads = 1;
            DisplayName = string.Empty;
            FixDate = DateTime.MinValue;
            BaseAddress = string.Empty;
            Addresses = new ComparableBindingList<string>();
            Protocols = new ComparableBindingList<ProtocolType2>();
            ParserName = string.Empty;
            PortalTypes = new ComparableBindingList<PortalType2>();
            // Encoding.Default depends on the platform: the system ANSI code page on .NET
            // Framework, and UTF-8 on .NET Core and later.
            Encoding = Encoding.Default;
            Active = true;
            SupportsPlaylists = false;
            MinVersion = "0.0.0.0";
        }

        #endregion
        #region properties

        public virtual int PortalID
        {
            get
            {
                return _portalID;
            }
            set
            {
                _portalID = value;
                OnPropertyChanged( "PortalID" );
            }
        }

        public virtual bool CanSearch
        {
            get
            {
                return _canSearch;
            }
            set
            {
                _canSearch = value;
                OnPropertyChanged( "CanSearch" );
            }
        }

        public virtual bool CanDownload
        {
            get
            {
                return _canDownload;
            }
            set
            {
                _canDownload = value;
                OnPropertyChanged( "CanDownload" );
            }
        }

        public virtual int MaxParallelDownloads
        {
            get
            {
                return _maxParallelDownloads;
            }
            set
            {
                _maxParallelDownloads = value;
                OnPropertyChanged( "MaxParallelDownloads" );
            }
        }

        public virtual string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
                OnPropertyChanged( "DisplayName" );
            }
        }

        public virtual DateTime FixDate
        {
            get
            {
                return _fixDate;
            }
            set
            {
                _fixDate = value;
                OnPropertyChanged( "FixDate" );
            }
        }

        public virtual string BaseAddress
        {
            get
            {
                return _baseAddress;
            }
            set
            {
                _baseAddress = value;
                OnPropertyChanged( "BaseAddress" );
            }
        }

        public virtual ComparableBindingList<string> Addresses
        {
            get
            {
                return _addresses;
            }
            // The list is stored by reference. Later additions or removals through the caller's
            // reference show up here without a PropertyChanged event, since this setter is not
            // called again.
            set
            {
                _addresses = value;
                OnPropertyChanged( "Addresses" );
            }
        }

        public virtual string ParserName
        {
            get
            {
                return _parserName;
            }
            set
            {
                _parserName = value;
                OnPropertyChanged( "ParserName" );
            }
        }

        public virtual ComparableBindingList<ProtocolType2> Protocols
        {
            get
            {
                return _protocols;
            }
            set
            {
                _protocols = value;
                OnPropertyChanged( "Protocols" );
            }
        }

        public virtual ComparableBindingList<PortalType2> PortalTypes
        {
            get
            {
                return _portalTypes;
            }
            set
            {
                _portalTypes = value;
                OnPropertyChanged( "Contents" );
            }
        }

        public virtual Encoding Encoding
        {
            get
            {
                return _encoding;
            }
            set
            {
                _encoding = value;
                OnPropertyChanged( "Encoding" );
            }
        }

        public virtual bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
                OnPropertyChanged( "Active" );
            }
        }

        public virtual bool SupportsPlaylists
        {
            get
            {
                return _supportsPlaylists;
            }
            set
            {
                _supportsPlaylists = value;
                OnPropertyChanged( "SupportsPlaylists" );
            }
        }

        public virtual string MinVersion
        {
            get
            {
                return _minVersion;
            }
            set
            {
                _minVersion = value;
                OnPropertyChanged( "MinVersion" );
            }
        }
        #endregion
        #region implementation

        /// <summary>
        /// Compares every property except MinVersion. Lists are compared with
        /// ComparableBindingList's Equals, and Encoding with ==, which for Encoding is a reference
        /// comparison because the class defines no such operator.
        /// </summary>
        public bool Equals( ParserInformation2 other )
        {
            if( ReferenceEquals( other, null ) )
            {
                return false;
            }

            // If this instance's Addresses, PortalTypes or Protocols is null, the call on it
            // throws. The catch turns that, and any exception from the list comparisons, into
            // false.
            try
            {
                return ( Active == other.Active )
                    && ( Addresses.Equals( other.Addresses ) )
                    && ( BaseAddress == other.BaseAddress )
                    && ( CanDownload == other.CanDownload )
                    && ( CanSearch == other.CanSearch )
                    && ( PortalTypes.Equals( other.PortalTypes ) )
                    && ( DisplayName == other.DisplayName )
                    && ( Encoding == other.Encoding )
                    && ( FixDate == other.FixDate )
                    && ( MaxParallelDownloads == other.MaxParallelDownloads )
                    && ( ParserName == other.ParserName )
                    && ( PortalID == other.PortalID )
                    && ( Protocols.Equals( other.Protocols ) )
                    && ( SupportsPlaylists == other.SupportsPlaylists );
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Two nulls are equal. A null on one side only is unequal.
        /// </summary>
        public static bool operator == ( ParserInformation2 info1, ParserInformation2 info2 )
        {
            if( ReferenceEquals( info1, null ) && ReferenceEquals( info2, null ) )
            {
                return true;
            }

            // A null info1 with a non-null info2 gives false here. Otherwise the value comparison
            // decides, and it returns false for a null info2.
            return !ReferenceEquals( info1, null ) && info1.Equals( info2 );
        }

        public static bool operator != ( ParserInformation2 info1, ParserInformation2 info2 )
        {
            return ( info1 == info2 ) == false;
        }

        public override bool Equals( object obj )
        {
            // Uses plain object equality, that is reference identity, so Equals(object) can be
            // false where == is true.
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            // The hash is identity-based, so it is consistent with Equals(object) but not with ==.
            return base.GetHashCode();
        }
        #endregion
    }
}
