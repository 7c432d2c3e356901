/*
 * Event data for the end of a playlist search; the constructor stamps Time with the local creation
 * time, and Duration is left for the caller to set.
 */
using System;

namespace SolteVan.VideoSites2
{
    public class PlaylistSearchEndedEventArgs2 : EventArgs
    {
        #region Public Properties

        public DateTime Time
        {
            get;
            set;
        }

        public TimeSpan Duration
        {
            get;
            set;
        }

        #endregion

        #region Public Constructors

        public PlaylistSearchEndedEventArgs2() : base()
        {
            Time = DateTime.Now;
        }

        #endregion
    }
}
