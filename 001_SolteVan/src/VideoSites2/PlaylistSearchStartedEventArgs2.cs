using System;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Repräsentiert die <see cref="EventArgs"/> eines SearchStarted-Events für die VideoSearch-Klassen.
    /// </summary>
    public class PlaylistSearchStartedEventArgs2 : EventArgs
    {
        public DateTime Time { get; protected set; }
        /// <summary>
        /// Time is fixed when the event args are built, not when a handler reads it.
        /// </summary>
        public PlaylistSearchStartedEventArgs2()
        {
            this.Time = DateTime.Now;
        }
    }
}
