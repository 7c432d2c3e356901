/*
 * Stands in as a parser that finds nothing. Both pattern lists are empty, the video search query
 * is a blank QueryString, and video search and item lookups return new empty result objects. Both
 * query-string checks always answer false. Every playlist entry point throws
 * PlaylistNotSupportException, so callers must treat playlists as unsupported for this parser.
 */
using System.Collections.Generic;

using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    [Parser(Name = "")]
    public class UnknownParser : VideoSiteParserBase2
    {

        public UnknownParser()
        { }

        public UnknownParser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        { }

        protected override string[] getVideoSearchRegexPattern()
        {
            return new string[0];
        }

        protected override string[] getPlaylistSearchRegexPattern()
        {
            // Built as an empty list, so the returned array is empty rather than null.
            List<string> pattern = new List<string>();

            
            return pattern.ToArray();
        }

        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            return new QueryString();
        }

        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            throw new PlaylistNotSupportException();
        }

        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            // No fields are set, so the caller gets a result holding only the defaults of
            // VideoItemResult2.
            return new VideoItemResult2();
        }

        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 res = new VideoSearchResult2();
            // The success event is still raised, so listeners see the empty search finish the same
            // way a real one does.
            OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(res));
            return res;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist(string playlistUrl)
        {
            throw new PlaylistNotSupportException();
        }


        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }


        public override bool IsVideoQueryString(string queryString)
        {
            return false;
        }
    }
}
