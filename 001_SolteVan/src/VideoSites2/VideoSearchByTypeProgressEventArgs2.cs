/*
 * Cancelable progress event data that records its creation time, starts NextParserName as an empty
 * string rather than null, and leaves PastTime at zero for the raiser to fill in; the second
 * constructor sets Cancel from its argument.
 */
using System;

namespace SolteVan.VideoSites2
{
    public class VideoSearchByTypeProgressEventArgs2 : System.ComponentModel.CancelEventArgs
    {
        public DateTime Time { get; set; }
        public TimeSpan PastTime { get; set; }
        public string NextParserName { get; set; }

        public VideoSearchByTypeProgressEventArgs2()
        {
            Time = DateTime.Now;
            NextParserName = string.Empty;
        }

        public VideoSearchByTypeProgressEventArgs2(bool cancel) : base(cancel)
        {
            Time = DateTime.Now;
            NextParserName = string.Empty;
        }
    }
}
