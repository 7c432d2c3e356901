/*
 * Event data for a finished playlist search; the parameterless constructor leaves Result null.
 */
namespace SolteVan.VideoSites2 {
    public class ParserPlaylistSearchSuccessfullEndedEventArgs2 : ParserSearchEventArgs2 {
        public virtual PlaylistSearchResult2 Result { get; protected set; }
        public ParserPlaylistSearchSuccessfullEndedEventArgs2() { }
        public ParserPlaylistSearchSuccessfullEndedEventArgs2(PlaylistSearchResult2 result) {
            Result = result;
        }
    }
}
