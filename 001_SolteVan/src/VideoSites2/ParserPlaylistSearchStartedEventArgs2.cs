/*
 * Event data for a started playlist search, optionally passing parser information to
 * ParserSearchEventArgs2.
 */
namespace SolteVan.VideoSites2 { 
    public class ParserPlaylistSearchStartedEventArgs2 : ParserSearchEventArgs2 {
        public ParserPlaylistSearchStartedEventArgs2() : base() { 
        
        }

        public ParserPlaylistSearchStartedEventArgs2(ParserInformation2 parserInformation) : base(parserInformation) {

        }
    }
}
