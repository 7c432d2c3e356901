/*
 * Stores a width X and a height Y, raising PropertyChanged on each change, and derives from them a
 * validity check, an HQ flag and "XxY" text. Equality is by value through Equals(Resolution2) and
 * the operators, while Equals(object) and GetHashCode keep object identity.
 */
using System;
using System.ComponentModel;

namespace SolteVan.VideoSites2
{
    public class Resolution2 : INotifyPropertyChanged, IEquatable<Resolution2>
    {
        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string propertyName )
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(
                    this,
                    new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion
        #region variables

        private int _x;

        private int _y;
        #endregion
        #region constructors

        public Resolution2()
        {
            X = 0;
            Y = 0;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so both values are set to 0 and then
        /// overwritten. The parameters shadow the properties, which is why this. is needed.
        /// </summary>
        public Resolution2( int X, int Y ) : this()
        {
            this.X = X;
            this.Y = Y;
        }
        #endregion
        #region properties

        public virtual int X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
                OnPropertyChanged( "X" );
            }
        }

        public virtual int Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
                OnPropertyChanged( "Y" );
            }
        }

        public virtual bool IsValid
        {
            get
            {
                // The default 0x0 is invalid, and so is any negative value.
                return (X > 0) && (Y > 0);
            }
        }

        public virtual bool IsHQResolution
        {
            get
            {
                // Only the height counts: 1280x720 and 1x720 are HQ, while 1920x719 is not.
                // IsValid is not consulted.
                return Y >= 720;
            }
        }

        #endregion
        #region implementation

        public override string ToString()
        {
            // For example, width 1280 and height 720 give "1280x720".
            return string.Format( "{0}x{1}", X, Y );
        }

        public bool Equals( Resolution2 other )
        {
            try
            {
                // A null other throws on member access, and the catch returns false.
                return (this.X == other.X) && (this.Y == other.Y);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Two nulls are equal. A null on one side only is unequal.
        /// </summary>
        public static bool operator == ( Resolution2 res1, Resolution2 res2 )
        {
            // Both null gives true; a null left side with a non-null right side gives false.
            if(ReferenceEquals( res1, null ))
            {
                return ReferenceEquals( res2, null );
            }

            return res1.Equals( res2 );
        }

        public static bool operator != ( Resolution2 res1, Resolution2 res2 )
        {
            return !(res1 == res2);
        }

        public override bool Equals( object obj )
        {
            // Uses reference identity, unlike ==.
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
