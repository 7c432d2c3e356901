/*
 * Exception raised by a parser for playlist operations its portal lacks; the parameterless
 * constructor supplies a default message, and the others pass a message, an inner exception or
 * serialization data to Exception.
 */
using System;

namespace SolteVan.Representations
{
    public class PlaylistNotSupportException : Exception
    {
        public PlaylistNotSupportException()
            : base("Playlists are not supported for this portal.")
        {
        }

        public PlaylistNotSupportException(string Message)
            : base(Message)
        {
        }

        public PlaylistNotSupportException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }
        /// <summary>
        /// Lets the exception be rebuilt from SerializationInfo when deserialized.
        /// </summary>
        public PlaylistNotSupportException(System.Runtime.Serialization.SerializationInfo Info, System.Runtime.Serialization.StreamingContext Context)
            : base(Info, Context)
        {
        }
    }
}
