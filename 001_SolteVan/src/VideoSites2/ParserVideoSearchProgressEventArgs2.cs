namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Reported before each search match is processed; setting Cancel stops the search and returns
    /// the results so far.
    /// </summary>
    public class ParserVideoSearchProgressEventArgs2 : SearchCancelEventArgs2
    {
        /// <summary>
        /// Gets or sets the result count.
        /// </summary>
        /// <value>The result count.</value>
        public int ResultCount { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParserVideoSearchProgressEventArgs2"/> class.
        /// </summary>
        /// <param name="ResultCount">The result count.</param>
        public ParserVideoSearchProgressEventArgs2(int ResultCount)
        {
            // ResultCount is the number of items already added, not the number wanted.
            this.ResultCount = ResultCount;
            Cancel = false;
        }
    }
}
