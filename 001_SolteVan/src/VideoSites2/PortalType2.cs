/*
 * A named portal type that raises PropertyChanged whenever Name is set and compares instances by
 * Name through IEquatable and the == and != operators. Equals(object) and GetHashCode keep
 * reference identity, so only the typed Equals and the operators compare names.
 */
#region Usings

using System;
using System.ComponentModel;

#endregion

namespace SolteVan.VideoSites2
{
    public class PortalType2 : INotifyPropertyChanged, IEquatable<PortalType2>
    {
        #region Members

        private String _name;

        #endregion

        #region Properties

        public virtual String Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        #endregion

        #region Constructors
        
        public PortalType2()
        {
            // The default name is an empty string, not null.
            Name = String.Empty;
        }

        public PortalType2(String name)
        {
            Name = name;
        }

        #endregion

        #region Equation

        public bool Equals(PortalType2 other)
        {
            // The cast to object avoids calling the overloaded == operator, which would call this
            // method again.
            if ((object)other == null) return false;
            try
            {
                // String == compares ordinally and is case-sensitive, so "Video" and "video"
                // differ.
                return (this.Name == other.Name);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region INotifyPropertyChanged Member

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            // No handler attached means no event is raised.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Operator Overloading

        public static bool operator ==(PortalType2 contentType1, PortalType2 contentType2)
        {
            // Both null gives true; a null left side with a non-null right side gives false; a
            // non-null left side goes to Equals, which handles a null right side, so new
            // PortalType2("A") == new PortalType2("A") is true.
            if (((object)contentType1 == null) && ((object)contentType2 == null))
                return true;
            if ((object)contentType1 == null)
                return false;
            return contentType1.Equals(contentType2);
        }

        public static bool operator !=(PortalType2 contentType1, PortalType2 contentType2)
        {
            return !(contentType1 == contentType2);
        }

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
