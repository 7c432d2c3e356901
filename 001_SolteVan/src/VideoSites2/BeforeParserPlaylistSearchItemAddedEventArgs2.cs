/*
 * Lets a handler set Cancel before a playlist item is added, given the current playlist and the
 * count collected so far; ParserInformation starts empty.
 */
namespace SolteVan.VideoSites2 {
    public class BeforeParserPlaylistSearchItemAddedEventArgs2 : SearchCancelEventArgs2 {
        public int ResultCount { get; protected set; }
        public PlaylistResult2 CurrentPlaylist { get; protected set; }
        public BeforeParserPlaylistSearchItemAddedEventArgs2(PlaylistResult2 currentPlaylist, int resultCount) {
            CurrentPlaylist = currentPlaylist;
            ResultCount = resultCount;
            Cancel = false;
            ParserInformation = new ParserInformation2();
        }
    }
}
