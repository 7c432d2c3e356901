namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Adds no data of its own; it only gives video search start a separate event type.
    /// </summary>
    public class ParserVideoSearchStartedEventArgs2 : ParserSearchEventArgs2
    {
        public ParserVideoSearchStartedEventArgs2() : base()
        {
        }

        public ParserVideoSearchStartedEventArgs2(ParserInformation2 parserInformation) : base(parserInformation)
        {
        }
    }
}
