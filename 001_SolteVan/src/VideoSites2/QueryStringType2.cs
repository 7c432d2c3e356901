/*
 * Classifies a query string as video, playlist or unknown, stored as int.
 */
namespace SolteVan.VideoSites2
{
    public enum QueryStringType2 : int
    {
        Video = 0,
        Playlist = 1,
        Unknown = 2,
    }
}
