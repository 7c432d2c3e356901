using System;

namespace SolteVan.Representations
{
    /// <summary>
    /// Thrown when the requested Vimeo video cannot be found.
    /// </summary>
    public class VimeoVideoNotFoundException : Exception 
    {
        /// <summary>
        /// The specified Vimeo video could not be found.
        /// </summary>
        public VimeoVideoNotFoundException(string message) : base(message)
        {
        }
    }
}
