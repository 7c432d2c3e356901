/*
 * Event data for a search halted by cancellation, carrying the partial result and the time the
 * object was created, which serves as the stop time.
 */
using System;
using SolteVan.VideoSites2;

namespace SolteVan.VideoSites2
{
    public class ParserVideoSearchStoppedEventArgs2 : ParserSearchEventArgs2
    {
        public DateTime StopTime { get; set; }

        public virtual VideoSearchResult2 Result { get; protected set; }

        public ParserVideoSearchStoppedEventArgs2()
        {
            StopTime = DateTime.Now;
        }

        public ParserVideoSearchStoppedEventArgs2(VideoSearchResult2 result)
        {
            StopTime = DateTime.Now;
            this.Result = result;
        }
    }
}
