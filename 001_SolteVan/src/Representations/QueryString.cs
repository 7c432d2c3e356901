using System;

namespace SolteVan.Representations
{
    /// <summary>
    /// A QueryString contains an HTTP address and 
    /// the data for the bundle to requests a web resource 
    /// by POST and GET.
    /// </summary>
    public class QueryString
    {
        #region Data Members

        /// <summary>
        /// Hidden from the debugger because the Address property shows it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _address;

        /// <summary>
        /// The HTTP address of the web resource without a '?' at the end.
        /// </summary>
        public virtual string Address
        {
            get
            {
                return _address;
            }
            set
            {
                // string.Replace returns a new string and leaves the original unchanged. Its
                // result is discarded here, so an address that contains '?' is stored unchanged.
                if (value != null && value.Contains("?"))
                {
                    value.Replace("?", string.Empty);
                }
                _address = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _data;

        /// <summary>
        /// The request data for POST or GET. If this data is
        /// defined, the '?' will be automatically inserted between
        /// Address and Data in ToString-Method. E.g. Look at the 
        /// ToString-Method for this behavior.
        /// </summary>
        public virtual string Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Data is stored without encoding. Callers must encode the values themselves, as
                // the search query does for the search term.
                _data = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Query object.
        /// </summary>
        public QueryString()
        {
            // Both parts start as empty strings, so ToString on a new instance gives an empty
            // string.
            this.Address = string.Empty;
            this.Data = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the Query object.
        /// </summary>
        /// <param name="Address">The address of the web resource.</param>
        /// <param name="Data">The request data of the web resource, if this data is
        /// defined, the '?' will be automatically inserted between
        /// Address and Data in ToString-Method. E.g. Look at the 
        /// ToString-Method for this behavior.</param>
        public QueryString(string Address, string Data)
            : this()
        {
            // Goes through the Address setter. The chained default constructor has already set
            // both parts to empty strings.
            this.Address = Address;
            this.Data = Data;
        }

        #endregion

        #region Overloads (ToString)

        /// <summary>
        /// The query string split token, like for HTTP GET: ?.
        /// </summary>
        public override string ToString()
        {            
            return string.Format("{0}{1}", this.Address, (!string.IsNullOrEmpty(this.Data) ? "?" + this.Data : string.Empty)); ;
        }

        #endregion
    }
}
