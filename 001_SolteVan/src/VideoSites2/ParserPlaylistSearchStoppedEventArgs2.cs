/*
 * Event arguments carrying the PlaylistSearchResult2 of a stopped playlist search. Result is only
 * set by the second constructor or a subclass; otherwise it stays null.
 */
namespace SolteVan.VideoSites2
{
    public class ParserPlaylistSearchStoppedEventArgs2 : ParserSearchEventArgs2
    {
        public virtual PlaylistSearchResult2 Result { get; protected set; }

        public ParserPlaylistSearchStoppedEventArgs2()
            : base()
        {

        }

        public ParserPlaylistSearchStoppedEventArgs2(PlaylistSearchResult2 result)
            : this()
        {
            this.Result = result;
        }
    }
}
