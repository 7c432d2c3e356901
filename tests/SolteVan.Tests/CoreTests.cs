using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolteVan.VideoSites2;
using Xunit;

namespace SolteVan.Tests
{
    /// <summary>
    /// The core's jobs (VideoSites2Core) against the stand-in portal web.
    /// </summary>
    [Collection("Library")]
    public class CoreTests
    {
        /// <summary>
        /// Init must return true, or the test fails before any search is made.
        /// </summary>
        private static VideoSites2Core StartCore()
        {
            VideoSites2Core core = new VideoSites2Core();
            Assert.True(core.Init());
            return core;
        }

        /// <summary>
        /// These are the catalogue's own matches for the portal and term, in catalogue order. A
        /// core search must give these titles, or their first n when only n results are asked for.
        /// </summary>
        private static string[] CatalogueTitles(string portal, string term)
        {
            return TestEnvironment.Catalogue.Search(portal, term).Select(v => v.Title).ToArray();
        }

        [Fact]
        public void SearchByParserNameAndByPortalIdPageThroughTheMatchingEntries()
        {
            VideoSites2Core core = StartCore();
            string[] expected = CatalogueTitles("YouTube", "cat");

            VideoSearchResult2 byName = core.SearchVideosByPortal("YouTube", "cat", 3, false);
            // The same portal is reached through the PortalID its parser information reports, not
            // through its name.
            VideoSearchResult2 byId = core.SearchVideosByPortal(core.GetParserInformation("YouTube").PortalID, "cat", 10, false);

            Assert.Null(byName.Exception);
            Assert.Equal(expected.Take(3), byName.Videos.Select(v => v.Title));
            Assert.Null(byId.Exception);
            Assert.Equal(expected, byId.Videos.Select(v => v.Title));
        }

        [Fact]
        public void SearchByContentTypeSearchesThePortalsOfThatType()
        {
            VideoSites2Core core = StartCore();
            // The first content type YouTube lists is used as the video type. MyVideo and
            // Sevenload are expected to list it too, and ARD is not.
            PortalType2 video = core.GetParserInformation("YouTube").PortalTypes[0];

            VideoSearchByTypeResult2 result = core.SearchVideosByType("cat", 2, false, video);

            Assert.Null(result.Exception);
            foreach (string parser in new[] { "YouTube", "MyVideo", "Sevenload" })
            {
                Assert.Equal(CatalogueTitles(parser, "cat").Take(2), result.Results[parser].Videos.Select(v => v.Title));
            }
            // Every portal that answered must list the searched type, so no portal of another type
            // gets into Results.
            Assert.True(result.Results.Keys.All(name => core.GetParserInformation(name).PortalTypes.Contains(video)));
            Assert.DoesNotContain("ARD", result.Results.Keys);
        }

        /// <summary>
        /// A portal that lists both requested types is searched once, and the search goes on.
        /// </summary>
        [Fact]
        public void SearchByTwoTypesSearchesAPortalOfBothOnce()
        {
            // This dev definition repeats YouTube with both Video and TV content. A search by the
            // two types therefore meets that portal under each type.
            string devPath = Path.Combine(TestEnvironment.DefinitionsFolder, "PortalDefinitions.devxml");
            File.WriteAllText(devPath,
                "<PortalDefinitionList category=\"Dev\"><Portal id=\"1\" parser=\"YouTube\" displayName=\"YouTube\" baseHostAddress=\"http://www.youtube.com\" canSearch=\"true\" canDownload=\"true\" active=\"true\" supportsPlaylists=\"true\" maxParallelDownloads=\"2\" charSet=\"UTF-8\">" +
                "<HostAddresses><Host url=\"www.youtube.com\"/></HostAddresses><SupportedProtocols><Protocol name=\"HTTP\"/></SupportedProtocols><SupportedContent><Content type=\"Video\"/><Content type=\"TV\"/></SupportedContent></Portal></PortalDefinitionList>");
            try
            {
                VideoSites2Core core = StartCore();

                VideoSearchByTypeResult2 result = core.SearchVideosByType("cat", 2, false, new PortalType2("Video"), new PortalType2("TV"));

                Assert.Null(result.Exception);
                // Results is keyed by parser name. The YouTube entry must hold just the first two
                // catalogue titles. Exception must stay null, so the search goes on past this
                // portal without failing.
                Assert.Equal(CatalogueTitles("YouTube", "cat").Take(2), result.Results["YouTube"].Videos.Select(v => v.Title));
            }
            finally
            {
                // The file is removed even when an assertion fails. A core is then started again,
                // so it reads the definitions without the dev entry.
                File.Delete(devPath);
                StartCore();
            }
        }

        [Fact]
        public void ResolvingAnItemOrAnAddressGivesTheEntryAndItsStreams()
        {
            VideoSites2Core core = StartCore();
            // Single requires exactly one YouTube catalogue entry to match "piano", so the
            // one-result search below is bound to return that entry.
            PortalWeb.Video entry = TestEnvironment.Catalogue.Search("YouTube", "piano").Single();
            VideoSearchResultItem2 hit = core.SearchVideosByPortal("YouTube", "piano", 1, false).Videos.Single();

            VideoItemResult2 byItem = core.GetVideoItemResult(hit);
            VideoItemResult2 byAddress = core.GetVideoItemResult(hit.VideoPageURL);
            // No definition names this host, so no parser can take the address.
            VideoItemResult2 unknown = core.GetVideoItemResult("http://www.unknown.example/watch?v=1");

            Assert.Equal(VideoItemExtractionResult2.ContentFound, byItem.ExtractionResult);
            Assert.Equal(entry.Title, byItem.VideoItem.Title);
            Assert.Equal(entry.Uploader, byItem.VideoItem.Publisher);
            Assert.Equal(entry.Tags, byItem.VideoItem.Tags);
            // The watch page offers .mp4, .mp4, .webm and .flv in that order. The resolved item
            // must list .mp4, .mp4 and .flv, so the .webm stream is not among them.
            Assert.Equal(new[] { ".mp4", ".mp4", ".flv" }, byItem.VideoItem.Videos.Select(v => v.Extension));
            // Resolving the hit and resolving its page address must give equal items.
            Assert.Equal(byItem.VideoItem, byAddress.VideoItem);
            // An unknown address comes back as UnknownError with Exception set, not as a null
            // result.
            Assert.Equal(VideoItemExtractionResult2.UnknownError, unknown.ExtractionResult);
            Assert.NotNull(unknown.Exception);
        }

        [Fact]
        public void AnalyzeQueryStringTellsVideoFromPlaylistAddresses()
        {
            VideoSites2Core core = StartCore();

            // YouTube ids are "vid" plus the catalogue id padded to 8 digits, so "1001" becomes
            // vid00001001. A playlist id is "PL" plus the letters and digits of the name, so "Cat
            // Classics" becomes PLCatClassics.
            Dictionary<string, string> expected = new Dictionary<string, string>
            {
                { "http://www.youtube.com/watch?v=vid00001001", "YouTube Video" },
                { "http://www.youtube.com/playlist?p=PLCatClassics", "YouTube Playlist" },
                { "http://www.myvideo.de/watch/1001/cat-plays-piano", "MyVideo Video" },
                { "http://www.myvideo.de/playlist/cat-classics", "MyVideo Playlist" },
                { "http://de.sevenload.com/videos/1001-cat-plays-piano", "Sevenload Video" },
                { "http://de.sevenload.com/playlists/catclassics", "Sevenload Playlist" },
            };

            foreach (KeyValuePair<string, string> address in expected)
            {
                QueryStringTypeInformation info = core.AnalyzeQueryString(address.Key);
                // ParserName and Type are joined by one space, for example "MyVideo Video".
                Assert.Equal(address.Value, info.ParserName + " " + info.Type);
            }
            // Here an unknown address gives null, unlike GetVideoItemResult, which returns a
            // result carrying the error.
            Assert.Null(core.AnalyzeQueryString("http://www.unknown.example/watch?v=1"));
        }

        [Theory]
        [InlineData("YouTube")]
        [InlineData("MyVideo")]
        [InlineData("Sevenload")]
        public void PlaylistSearchAndGetPlaylistListThePlaylistEntries(string parser)
        {
            VideoSites2Core core = StartCore();
            string[] entries = TestEnvironment.Catalogue.Playlist(parser, "Cat Classics").Select(v => v.Title).ToArray();

            PlaylistSearchResult2 found = core.SearchPlaylistsByPortal(parser, "cat", 5);
            // The playlist address comes from the search hit, so search and GetPlaylist must agree
            // on the playlist's address form for each parser.
            PlaylistResult2 playlist = core.GetPlaylist(found.Playlists.Single().PlaylistUrl);

            Assert.Null(found.Exception);
            Assert.Equal("Cat Classics", found.Playlists.Single().Title);
            Assert.Equal(entries, found.Playlists.Single().Videos.Select(v => v.Title));
            Assert.Equal("Cat Classics", playlist.Title);
            Assert.Equal(entries, playlist.Videos.Select(v => v.Title));
        }

        [Theory]
        [InlineData("YouTube")]
        [InlineData("MyVideo")]
        [InlineData("Sevenload")]
        public void PlaylistSearchAfterACancelledOneFindsThePlaylistsAgain(string parser)
        {
            VideoSites2Core core = StartCore();
            // The cancel is called before any search. The first search must come back empty, and
            // the one after it must find the playlist again, so the cancel only affects one
            // search.
            ParserManager.Instance[parser].cancelPlaylistSearch();

            PlaylistSearchResult2 cancelled = core.SearchPlaylistsByPortal(parser, "cat", 5);
            PlaylistSearchResult2 next = core.SearchPlaylistsByPortal(parser, "cat", 5);

            Assert.Empty(cancelled.Playlists);
            Assert.Equal("Cat Classics", next.Playlists.Single().Title);
        }

        [Theory]
        [InlineData("YouTube")]
        [InlineData("MyVideo")]
        [InlineData("Sevenload")]
        public void ResolvedPlaylistsResolveEveryEntry(string parser)
        {
            VideoSites2Core core = StartCore();
            string[] entries = TestEnvironment.Catalogue.Playlist(parser, "Dog Days").Select(v => v.Title).ToArray();
            PlaylistSearchResult2 found = core.SearchPlaylistsByPortal(parser, "dog", 5);

            ResolvedPlaylistResult2 byAddress = core.GetResolvedPlaylist(found.Playlists.Single().PlaylistUrl);
            // GetResolvedPlaylists resolves every playlist in the search result. "dog" finds only
            // Dog Days, so the list holds exactly one entry.
            List<ResolvedPlaylistResult2> all = core.GetResolvedPlaylists(found);

            Assert.Equal("Dog Days", byAddress.Title);
            Assert.Equal(entries, byAddress.VideoItems.Select(i => i.VideoItem.Title));
            Assert.All(byAddress.VideoItems, i => Assert.Equal(VideoItemExtractionResult2.ContentFound, i.ExtractionResult));
            Assert.All(byAddress.VideoItems, i => Assert.NotEmpty(i.VideoItem.Videos));
            Assert.Equal(entries, all.Single().VideoItems.Select(i => i.VideoItem.Title));
        }

        [Fact]
        public void TermMatchingNothingGivesEmptyResultsNotErrors()
        {
            VideoSites2Core core = StartCore();

            // "zebra" matches no catalogue entry. Both searches must give empty lists with
            // Exception null, not an error.
            VideoSearchResult2 videos = core.SearchVideosByPortal("MyVideo", "zebra", 3, false);
            PlaylistSearchResult2 playlists = core.SearchPlaylistsByPortal("Sevenload", "zebra", 3);

            Assert.Null(videos.Exception);
            Assert.Empty(videos.Videos);
            Assert.Null(playlists.Exception);
            Assert.Empty(playlists.Playlists);
        }

        [Fact]
        public void ResultCountZeroComesBackAsTheParsersError()
        {
            VideoSites2Core core = StartCore();

            // A count of zero is refused with the parser's own message. The message arrives in
            // Exception and the lists stay empty; nothing is thrown to the caller.
            VideoSearchResult2 videos = core.SearchVideosByPortal("Sevenload", "cat", 0, false);
            PlaylistSearchResult2 playlists = core.SearchPlaylistsByPortal("YouTube", "cat", 0);

            Assert.Equal("The amount of results must be greater than 0.", videos.Exception.Message);
            Assert.Empty(videos.Videos);
            Assert.Equal("The amount of results must be greater than 0.", playlists.Exception.Message);
            Assert.Empty(playlists.Playlists);
        }
    }
}
