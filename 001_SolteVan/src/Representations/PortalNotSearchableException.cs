using System;

namespace SolteVan.Representations
{
    /// <summary>
    /// Exception to return if a Portal is not searchable but a search is requested
    /// </summary>
    public class PortalNotSearchableException : Exception
    {
        /// <summary>
        /// Default message for when a search is requested on a portal whose parser may not search.
        /// </summary>
        public PortalNotSearchableException() : base("The Parser is not allowed to search throug the Portal.")
        {

        }

        public PortalNotSearchableException(string message) : base(message)
        {
            
        }

        public PortalNotSearchableException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
