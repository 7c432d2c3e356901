/*
 * Scrapes a regional video portal's media library. getVideoSearchResult pages through the site's
 * full-text search and turns each HTML block matched by getVideoSearchRegexPattern into a
 * VideoSearchResultItem2, with its URLs prefixed by ParserInformation.BaseAddress. getVideoItem
 * later loads one such page to collect the title, thumbnail and stream URLs. Both paths read the
 * shared ParserInformation (base address, encoding, active and search flags) and the IsCheckMode
 * switch, which lets a check run work on a deactivated portal. Search progress, cancellation and
 * per-item veto run through the base class's event hooks, and playlists are not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    [Parser( Name = "WDR" )]
    class WDRParser : VideoSiteParserBase2
    {
        #region constants

        /// <summary>
        /// Matches an outer object element followed directly by a nested object whose attributes
        /// appear exactly in the order width, height, type, data, id. The data value is captured as
        /// the direct HTTP video URL.
        /// </summary>
        private const string videoItemHttpUrlFromHtmlPattern = @"<object[^>]*>\s*<object\s*width=""[^""]*""\s*height=""[^""]*""\s*type=""[^""]*""\s*data=""(?<HttpUrl>[^""]*)""\s*id=""[^""]*"">";
        /// <summary>
        /// Captures a dslSrc= value up to the next '&amp;', so it matches only when another
        /// parameter follows in the same parameter string.
        /// </summary>
        private const string videoItemStreamDSLUrlFromHtmlPattern = @"dslSrc=(?<DSLUrl>[^&]*)&";
        /// <summary>
        /// Works like the DSL pattern, for the isdnSrc= parameter.
        /// </summary>
        private const string videoItemStreamISDNUrlFromHtmlPattern = @"isdnSrc=(?<ISDNUrl>[^&]*)&";
        /// <summary>
        /// Reads the inline script call that registers the player: MID is the id sent to player.jsp
        /// and Duration is the text after mediaDuration=. Urls uses greedy .*, and '.' does not
        /// cross line breaks, so it runs to the last mediaDuration= on that line.
        /// </summary>
        private const string videoItemStreamUrlsFromHtmlPattern = @"videoObjArr.push\(\{\s*mid:\s*'(?<MID>[^']*)',\s*startPicture:\s*'(?<ThumbnailUrl>[^']*)',\s*dslSrc:\s*'dslSrc=(?<Urls>.*)mediaDuration=(?<Duration>[^']*)',";
        /// <summary>
        /// Accepts two heading shapes: an h element inside a div with a span after the title text,
        /// or an h element alone in a div. Both branches fill the same Title group, and only one
        /// branch takes part in a given match.
        /// </summary>
        private const string videoItemTitleFromHtmlPattern = @"(<div[^>]*>\s*<h[\d]*[^>]*>(?<Title>[^<]*)<span[^>]*>[^<]*</span>\s*</h[\d]*>|<div[^>]*>\s*<h[\d]*[^>]*>(?<Title>[^<]*)</h[\d]*>\s*</div>)";
        /// <summary>
        /// The captured value is relative; getVideoItem prefixes it with BaseAddress.
        /// </summary>
        private const string videoItemThumbnailUrlFromHtmlPattern = @"startPicture=(?<ThumbnailUrl>[^&]*)&";
        /// <summary>
        /// Captures only the digits inside the span with class wsAnzTreffer.
        /// </summary>
        private const string searchItemCountPattern = @"<span\s*class=""wsAnzTreffer"">(?<Items>[\d]*)</span>";

        #endregion
        #region constructors

        public WDRParser()
        {
        }

        /// <summary>
        /// Passes the portal settings to the base class, which exposes them as ParserInformation.
        /// </summary>
        public WDRParser( ParserInformation2 ParserInfo )
            : base( ParserInfo )
        {
        }

        #endregion
        #region overrides

        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> regs = new List<string>();

            // One pattern per result block, capturing VideoPageUrl, Title, Description,
            // PublishDate and ThumbnailUrl. Title and Description use [^<]*, so they match only
            // after getVideoSearchResult strips strong tags. Description also allows spans whose
            // class starts with wsLang.
            regs.Add( @"<div[^>]*>[^<]*</div>\s*<div[^>]*>\s*(<\![^>]*>\s*)?<h[\d]*[^>]*>\s*<a\s*href?=""(?<VideoPageUrl>[^""]*)""[^>]*>\s*<span[^>]*>[^<]*<span[^>]*>[^<]*</span>\s*</span>(?<Title>[^<]*)</a>\s*</h[\d]*>\s*<p[^>]*>(?<Description>((<span\s*class=""wsLang[^""]*""[^>]*>)?[^<]*(</span>[^<]*)?[^<]*)*)</p>\s*<p[^>]*>[^,]*,\s*(?<PublishDate>[^<]*)</p>\s*<img\s*src=""(?<ThumbnailUrl>[^""]*)""[^>]*>\s*</div>" );

            return regs.ToArray();
        }

        protected override string[] getPlaylistSearchRegexPattern()
        {
            List<string> regs = new List<string>();
            // Returns an empty list because playlist search is not supported.
            return regs.ToArray();
        }

        protected override QueryString getVideoSearchQueryString( string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly )
        {
            QueryString qs = new QueryString();
            // pageNumberOrOffset is the running count of matched blocks on earlier pages, as
            // supplied by getVideoSearchResult, and it is sent as the offset.
            qs.Address = string.Format( @"{0}/mediathek/html/regional/suche/index.xml", ParserInformation.BaseAddress );
            // The search term is URL-encoded before it is inserted. The results count and
            // SearchHDOnly arguments do not affect the query.
            qs.Data = string.Format( @"wsSucheAusgabe=liste&wsSucheSuchart=volltext&wsSucheBegriff={0}&wsSucheMedium=av&rankingvisible=newest&offset={1}&suche_submit=5", Uri.EscapeDataString( searchTerm ), pageNumberOrOffset.ToString() );
            return qs;
        }

        protected override QueryString getPlaylistSearchQueryString( string searchTerm, int pageNumberOrOffset, int results )
        {
            throw new PlaylistNotSupportException();
        }

        public override VideoItemResult2 getVideoItem( VideoSearchResultItem2 searchResult )
        {
            VideoItemResult2 result = new VideoItemResult2();

            result.SearchResultItem = searchResult;
            result.ParserName = ParserInformation.ParserName;

            try
            {
                // A deactivated portal is refused unless IsCheckMode is set. The exception is
                // caught below like any other and is returned inside the result rather than
                // thrown.
                if( ( ParserInformation.Active == false ) && ( IsCheckMode == false ) )
                {
                    throw new PortalDeactivatedException();
                }

                VideoItem2 videoItem = new VideoItem2();
                videoItem.VideoPageUrl = searchResult.VideoPageURL;
                videoItem.Protocols = ParserInformation.Protocols;

                // The item is attached before any request, so if a later step throws, the caller
                // still gets the partly filled item together with the exception.
                result.VideoItem = videoItem;

                string html = MakeRequestAndGetResponseText( searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding );

                // Only the first matching heading is used; if none matches, Title keeps its
                // default.
                Match m = Regex.Match( html, videoItemTitleFromHtmlPattern );

                if( m.Success )
                {
                    videoItem.Title = m.Groups[ "Title" ].Value;
                }

                // The thumbnail is read from the first page only, even when the stream data later
                // comes from player.jsp.
                m = Regex.Match( html, videoItemThumbnailUrlFromHtmlPattern );

                if( m.Success )
                {
                    videoItem.ThumbnailUrl = string.Format( "{0}{1}", ParserInformation.BaseAddress, m.Groups[ "ThumbnailUrl" ].Value );
                }

                // Duration stays empty unless the fallback below runs, because only the script
                // block carries it.
                string duration = string.Empty;
                m = Regex.Match( html, videoItemHttpUrlFromHtmlPattern );

                // When the page has no embedded HTTP player object, the stream data is fetched
                // from a separate player page: the script's MID is sent to player.jsp and the
                // response replaces html. If the script pattern also fails, its groups return
                // empty strings, so mid and duration are empty.
                if( !m.Success )
                {
                    Match m2 = Regex.Match( html, videoItemStreamUrlsFromHtmlPattern );
                    string mid = m2.Groups[ "MID" ].Value;
                    duration = m2.Groups[ "Duration" ].Value;

                    QueryString qs = new QueryString();
                    qs.Address = string.Format( @"{0}/mediathek/codebase/intern/player.jsp", ParserInformation.BaseAddress );
                    qs.Data = string.Format( @"mid={0}&size=big&offset=0", mid );

                    html = MakeRequestAndGetResponseText( qs, "Get", "	text/html", ParserInformation.Encoding );
                }

                // All three patterns run on whichever html is current: the original page when it
                // had the object, otherwise the player.jsp response.
                m = Regex.Match( html, videoItemHttpUrlFromHtmlPattern );
                Match m3 = Regex.Match( html, videoItemStreamDSLUrlFromHtmlPattern );
                Match m4 = Regex.Match( html, videoItemStreamISDNUrlFromHtmlPattern );

                // Each successful pattern adds one VideoInfo2, so an item gets from zero to three
                // video entries. Path.GetExtension gives, for example, ".mp4" for ".../clip.mp4",
                // or an empty string when the last segment has no dot.
                if( ( m.Success ) || ( m3.Success ) || ( m4.Success ) )
                {
                    if( m.Success )
                    {
                        VideoInfo2 vi = new VideoInfo2();
                        vi.Url = m.Groups[ "HttpUrl" ].Value;
                        vi.Extension = Path.GetExtension( vi.Url );
                        vi.Duration = duration;
                        videoItem.Videos.Add( vi );
                    }

                    if( m3.Success )
                    {
                        VideoInfo2 vi = new VideoInfo2();
                        vi.Url = m3.Groups[ "DSLUrl" ].Value;
                        vi.Extension = Path.GetExtension( vi.Url );
                        vi.Duration = duration;
                        videoItem.Videos.Add( vi );
                    }

                    if( m4.Success )
                    {
                        VideoInfo2 vi = new VideoInfo2();
                        vi.Url = m4.Groups[ "ISDNUrl" ].Value;
                        vi.Extension = Path.GetExtension( vi.Url );
                        vi.Duration = duration;
                        videoItem.Videos.Add( vi );
                    }
                }

            }
            catch( Exception ex )
            {
                // Any failure, including the deactivation check, is recorded as UnknownError and
                // the exception is kept.
                result.Exception = ex;
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // VideoItem stays unassigned only when a step before its assignment throws. Otherwise
            // a result whose ExtractionResult still equals Count becomes ContentFound, while an
            // UnknownError set by the catch is kept.
            if( result.VideoItem == null )
            {
                result.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if( result.ExtractionResult == VideoItemExtractionResult2.Count )
            {
                result.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }

            return result;
        }

        public override VideoSearchResult2 getVideoSearchResult( string searchTerm, int wantedResultCount, bool SearchHDOnly )
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            result.SearchTerm = searchTerm;
            result.SearchHQOnly = SearchHDOnly;

            // Duration is measured from here and refreshed before the events.
            DateTime startTime = DateTime.Now;

            try
            {
                // These checks run inside the try, so a deactivated or non-searchable portal, or a
                // non-positive count, does not throw to the caller. Instead, result.Exception is
                // set and the error event is raised.
                if( ( ParserInformation.Active == false ) && ( IsCheckMode == false ) )
                {
                    throw new PortalDeactivatedException();
                }

                if( ( ParserInformation.CanSearch == false ) && ( IsCheckMode == false ) )
                {
                    throw new PortalNotSearchableException();
                }

                if( wantedResultCount <= 0 )
                {
                    throw new Exception( "The amount of results must be greater than 0." );
                }

                // resultSet is the offset sent to the site and grows by the number of matched
                // blocks per page; restResults is how many items are still wanted. Example: with
                // 25 wanted and 10 blocks per page, the offsets are 0, 10, 20 and restResults goes
                // 25, 15, 5. On the third page, the sixth match finds 25 items collected and
                // returns.
                int resultSet = 0;
                int restResults = wantedResultCount;
                string[] regs = getVideoSearchRegexPattern();

                OnVideoSearchStarted( new ParserVideoSearchStartedEventArgs2() );

                do
                {
                    int foundResults = 0;
                    int totalResults = 0;

                    QueryString queryString = getVideoSearchQueryString( searchTerm, resultSet, wantedResultCount, SearchHDOnly );
                    string html = MakeRequestAndGetResponseText( queryString, "Get", "text/html", ParserInformation.Encoding );
                    // Strong tags are removed first, because the result pattern's Title and
                    // Description groups use [^<]* and would not match across them.
                    html = System.Text.RegularExpressions.Regex.Replace( html, @"<strong[^>]*>", "" );
                    html = System.Text.RegularExpressions.Regex.Replace( html, @"</strong>", "" );

                    foreach( string reg in regs )
                    {
                        MatchCollection matches = Regex.Matches( html, reg );
                        // totalResults is the match count of the last pattern tried. With the
                        // single pattern, it is the number of result blocks on this page.
                        totalResults = matches.Count;

                        if( totalResults == 0 )
                        {
                            continue;
                        }

                        for( int counter = 0; counter < matches.Count; counter++ )
                        {
                            // Update time
                            result.Duration = DateTime.Now - startTime;

                            // Check if the wanted amound of results are found
                            if( result.Videos.Count == wantedResultCount )
                            {
                                // The count is checked before each add, so reaching it exactly on
                                // a page's last match is caught instead by restResults falling to
                                // 0 and the normal end below.
                                OnVideoSearchSuccessfullEnded( new ParserVideoSearchSuccessfullEndedEventArgs2( result ) );
                                return result;
                            }

                            // allow progress update
                            ParserVideoSearchProgressEventArgs2 searchProgressNotifier = new ParserVideoSearchProgressEventArgs2( result.Videos.Count );
                            OnVideoSearchProgress( searchProgressNotifier );

                            // break search on CancelProcess-Flag
                            if( ( CancelVideoSearch == true ) || ( searchProgressNotifier.Cancel == true ) )
                            {
                                // reset flag
                                CancelVideoSearch = false;

                                // Either the CancelVideoSearch flag or a progress handler setting
                                // Cancel ends the search, and the items gathered so far are
                                // returned with the stopped event.
                                OnVideoSearchStopped( new ParserVideoSearchStoppedEventArgs2( result ) );
                                return result;
                            }

                            // build a new SearchResultItem to handover
                            VideoSearchResultItem2 searchResult = new VideoSearchResultItem2();
                            searchResult.ParserName = this.ParserInformation.ParserName;
                            // Page and thumbnail URLs from the match are relative, so BaseAddress
                            // is prefixed to them.
                            searchResult.VideoPageURL = string.Format( "{0}{1}", ParserInformation.BaseAddress, matches[ counter ].Groups[ "VideoPageUrl" ].Value );
                            searchResult.Title = prepareString( matches[ counter ].Groups[ "Title" ].Value );                            
                            searchResult.Description = prepareString( matches[ counter ].Groups[ "Description" ].Value );                            
                            searchResult.Publisher = prepareString( matches[ counter ].Groups[ "Show" ].Value );
                            searchResult.ThumbnailUrl = string.Format( "{0}{1}", ParserInformation.BaseAddress, matches[ counter ].Groups[ "ThumbnailUrl" ].Value );

                            // if the SearchResulList contains this new item, then stop the search
                            if( result.Videos.Contains( searchResult ) )
                            {
                                // An item already in the list ends the search as a success.
                                // Contains relies on VideoSearchResultItem2's equality.
                                result.Duration = DateTime.Now - startTime;
                                OnVideoSearchSuccessfullEnded( new ParserVideoSearchSuccessfullEndedEventArgs2( result ) );
                                return result;
                            }

                            // allow adding decission
                            BeforeParserVideoSearchItemAddedEventArgs2 beforeArgs = new BeforeParserVideoSearchItemAddedEventArgs2( searchResult, result.Videos.Count );
                            OnBeforeVideoSearchItemAdded( beforeArgs );

                            // dont add the result if the cancel flag is set
                            if( beforeArgs.Cancel == true )
                            {
                                // A vetoed item is neither added nor counted in foundResults, but
                                // the offset still advances by the whole page, so the page is not
                                // fetched again.
                                continue;
                            }

                            // add the SearchResultItem to the result
                            result.Videos.Add( searchResult );

                            // notify OnVideoSearchItemAdded
                            OnVideoSearchItemAdded( new ParserVideoSearchItemAddedEventArgs2( searchResult ) );

                            foundResults++;
                        }

                        // Example: 10 matches with one vetoed leave foundResults at 9, so
                        // restResults drops by 9 while the next offset is 10 higher.
                        restResults = restResults - foundResults;
                        resultSet = resultSet + totalResults;
                    }

                    // Portal hat gar keine Ergebnisse gefunden
                    if( totalResults == 0 )
                    {
                        // A page with no matches ends the loop, because restResults 0 fails the
                        // while condition; paging stops at the first empty page.
                        restResults = 0;
                        continue;
                    }

                }
                while( restResults > 0 );
            }
            catch( Exception ex )
            {
                // The exception is not rethrown; callers see it in result.Exception and through
                // OnVideoSearchError.
                result.Exception = ex;
            }

            result.Duration = DateTime.Now - startTime;

            // This normal exit raises exactly one of these two events. The early returns above
            // have already raised their own event.
            if( result.Exception == null )
            {
                OnVideoSearchSuccessfullEnded( new ParserVideoSearchSuccessfullEndedEventArgs2( result ) );
            }
            else
            {
                OnVideoSearchError( new ParserVideoSearchErrorEventArgs2( result.Exception ) );
            }

            return result;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult( string searchTerm, int resultCount )
        {
            // The deactivation check comes first, so an inactive portal reports
            // PortalDeactivatedException rather than missing playlist support. Unlike the search
            // method, both exceptions propagate to the caller.
            if( ( ParserInformation.Active == false ) && ( IsCheckMode == false ) )
            {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        public override PlaylistResult2 getPlaylist( string playlistUrl )
        {
            if( ( ParserInformation.Active == false ) && ( IsCheckMode == false ) )
            {
                throw new PortalDeactivatedException();
            }

            throw new PlaylistNotSupportException();
        }

        public override bool IsPlaylistQueryString( string url )
        {

            // Playlist URLs are never recognised.
            return false;
        }

        public override bool IsVideoQueryString( string queryString )
        {
            try
            {
                // The Uri constructor throws for relative or malformed strings, and the catch
                // turns that into false.
                Uri uri = new Uri( queryString );

                // The host must be in Addresses, and the path must have /html/ followed by four
                // segments and an .xml file, for example /html/a/b/c/d/page.xml. The search page
                // /html/regional/suche/index.xml has too few segments and is rejected.
                return ( ParserInformation.Addresses.Contains( uri.Host ) )
                    && ( Regex.IsMatch( queryString, @"/html/[^/]*/[^/]*/[^/]*/[^/]*/[^\.]*.xml" ) );
            }
            catch( Exception )
            {
                return false;
            }
        }

        #endregion
    }
}
