using System;

namespace SolteVan.VideoSites2
{
    public class ParserVideoSearchErrorEventArgs2 : ParserSearchEventArgs2
    {
        /// <summary>
        /// Gets or sets the error time.
        /// </summary>
        /// <value>The error time.</value>
        public DateTime ErrorTime { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParserVideoSearchErrorEventArgs2"/> class.
        /// </summary>
        /// <param name="Exception">The exception.</param>
        public ParserVideoSearchErrorEventArgs2(Exception Exception)
        {
            this.Exception = Exception;
            // Time is taken when the event data is built, which is when the error is reported
            // rather than when it was thrown.
            this.ErrorTime = DateTime.Now;
        }
    }
}
