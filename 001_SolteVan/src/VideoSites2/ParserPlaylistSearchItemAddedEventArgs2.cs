namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Carries one playlist found during a playlist search.
    /// </summary>
    public class ParserPlaylistSearchItemAddedEventArgs2 : ParserSearchEventArgs2
    {
        /// <summary>
        /// Gets the playlist.
        /// </summary>
        /// <value>The playlist.</value>
        public PlaylistResult2 Playlist { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParserPlaylistSearchItemAddedEventArgs2 "/> class.
        /// </summary>
        /// <param name="playlist">The playlist.</param>
        public ParserPlaylistSearchItemAddedEventArgs2(PlaylistResult2 playlist)
        {
            Playlist = playlist;
        }
    }
}
