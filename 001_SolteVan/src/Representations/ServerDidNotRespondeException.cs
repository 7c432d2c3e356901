using System;

namespace SolteVan.Representations
{
    /// <summary>
    /// Thrown when the server does not respond to a request.
    /// </summary>
    class ServerDidNotRespondeException : Exception
    {
        /// <summary>
        /// The server did not respond to the request.
        /// </summary>
        public ServerDidNotRespondeException(string message) : base(message)
        {
        }
    }
}
