using System;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Represents the <see cref="EventArgs"/> of the core's VideoSearchStarted event.
    /// </summary>
    public class VideoSearchStartedEventArgs2 : EventArgs
    {
        /// <summary>
        /// The start time, fixed when the event args are built.
        /// </summary>
        public DateTime StartTime { get; protected set; }

        public VideoSearchStartedEventArgs2()
        {
            this.StartTime = DateTime.Now;
        }
    }
}
