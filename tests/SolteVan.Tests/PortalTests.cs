using System.Linq;
using System.Net;
using System.Text;
using PortalWeb;
using SolteVan.VideoSites2;
using VideoSites;
using Xunit;

namespace SolteVan.Tests
{
    /// <summary>
    /// Every portal against the stand-in portal web: one row per portal in each theory.
    /// </summary>
    [Collection("Library")]
    public class PortalTests
    {
        /// <summary>
        /// The app's search (ctrlMediaSearch.ParseVideoSites): CLookUpSite with the site the app passes,
        /// AnalyzeResults, then CFlvFinder on the first link gives a URL whose bytes the stand-in serves.
        /// </summary>
        [Theory]
        [InlineData("http://www.youtube.com", "YouTube", "cat")]
        [InlineData("http://www.myvideo.de", "MyVideo", "cat")]
        [InlineData("http://de.sevenload.com", "Sevenload", "cat")]
        [InlineData("http://www.vimeo.com", "Vimeo", "cat")]
        [InlineData("http://www.dailymotion.com", "Dailymotion", "cat")]
        [InlineData("http://www.clipfish.de", "Clipfish", "cat")]
        [InlineData("http://www.metacafe.com", "Metacafe", "cat")]
        [InlineData("http://www.blip.tv", "BlipTV", "cat")]
        [InlineData("http://video.google.de", "GoogleVideo", "cat")]
        [InlineData("http://video.yahoo.com", "YahooVideo", "cat")]
        [InlineData("http://www.ifilm.com", "Spike", "cat")]
        public void AppSearchListsTheMatchingEntriesAndTheFirstLinkDownloads(string site, string portal, string term)
        {
            string[] expected = TestEnvironment.Catalogue.Search(portal, term).Select(v => v.Title).ToArray();
            CLookUpSite lookUp = new CLookUpSite(site);

            lookUp.AnalyzeResults(term, 3);

            Assert.Equal(3, lookUp.titles.Distinct().Count());
            Assert.All(lookUp.titles, title => Assert.Contains(title, expected));
            Assert.Equal(3, lookUp.links.Length);
            CFlvFinder finder = new CFlvFinder();
            Assert.Equal(CFlvFinder.QueryResult.LinkFound, finder.GetVideoUrl(lookUp.links[0]));
            Assert.Equal(lookUp.titles[0], finder.FlashVideoTitle);
            byte[] bytes = new WebClient().DownloadData(finder.FlashVideoUrl);
            Assert.Contains(lookUp.titles[0], Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Through the core: search by parser name, resolve the first hit; every hit's title and the
        /// resolved title come from the catalogue, and it has at least one download link.
        /// </summary>
        [Theory]
        [InlineData("YouTube", "cat")]
        [InlineData("MyVideo", "cat")]
        [InlineData("Sevenload", "cat")]
        [InlineData("Vimeo", "cat")]
        [InlineData("Dailymotion", "cat")]
        [InlineData("Clipfish", "cat")]
        [InlineData("Metacafe", "cat")]
        [InlineData("BlipTV", "cat")]
        [InlineData("GoogleVideo", "cat")]
        [InlineData("YahooVideo", "cat")]
        [InlineData("Spike", "cat")]
        [InlineData("MySpace", "cat")]
        [InlineData("NicoVideo", "cat")]
        [InlineData("FC2", "cat")]
        [InlineData("MTV", "cat")]
        [InlineData("ARD", "cat")]
        [InlineData("Arte", "cat")]
        [InlineData("DasErste", "cat")]
        [InlineData("DreiSat", "cat")]
        [InlineData("HausgemachtTV", "cat")]
        [InlineData("KabelEins", "cat")]
        [InlineData("MDR", "cat")]
        [InlineData("NTV", "cat")]
        [InlineData("SF", "cat")]
        [InlineData("SWR", "cat")]
        [InlineData("SpiegelOnline", "cat")]
        [InlineData("WDR", "cat")]
        [InlineData("ZDF", "cat")]
        public void CoreSearchesByParserNameAndResolvesTheFirstHit(string parser, string term)
        {
            VideoSites2Core core = new VideoSites2Core();
            Assert.True(core.Init());
            string[] titles = TestEnvironment.Catalogue.Search(parser, term).Select(v => v.Title).ToArray();

            VideoSearchResult2 result = core.SearchVideosByPortal(parser, term, 2, false);

            Assert.Null(result.Exception);
            Assert.NotEmpty(result.Videos);
            Assert.All(result.Videos, hit => Assert.Contains(hit.Title, titles));
            VideoItemResult2 item = core.GetVideoItemResult(result.Videos[0]);
            Assert.Equal(VideoItemExtractionResult2.ContentFound, item.ExtractionResult);
            Assert.Contains(item.VideoItem.Title, titles);
            Assert.NotEmpty(item.VideoItem.Videos);
        }

        /// <summary>Arte's hits embed the player of their own video, /v/{id} with the id from the page address.</summary>
        [Fact]
        public void ArteSearchHitsEmbedTheirOwnVideo()
        {
            VideoSites2Core core = new VideoSites2Core();
            Assert.True(core.Init());

            VideoSearchResult2 result = core.SearchVideosByPortal("Arte", "sleepy", 2, false);

            Assert.Equal("Sleepy Cat", Assert.Single(result.Videos).Title);
            Assert.Contains("src=\"http://videos.arte.tv/v/1003\"", result.Videos[0].EmbeddedCode);
        }

        /// <summary>
        /// The term reaches the portal whole: an '&amp;' in it must not cut it short to "dog ", which
        /// would list the dog entries, as no catalogue entry holds the whole term.
        /// </summary>
        [Theory]
        [InlineData("ARD")]
        [InlineData("Arte")]
        [InlineData("BlipTV")]
        [InlineData("DasErste")]
        [InlineData("FC2")]
        [InlineData("GoogleVideo")]
        [InlineData("HausgemachtTV")]
        [InlineData("KabelEins")]
        [InlineData("MDR")]
        [InlineData("MTV")]
        [InlineData("NTV")]
        [InlineData("SF")]
        [InlineData("SWR")]
        [InlineData("SpiegelOnline")]
        [InlineData("WDR")]
        [InlineData("ZDF")]
        public void CoreSearchSendsATermWithAnAmpersandWhole(string parser)
        {
            VideoSites2Core core = new VideoSites2Core();
            Assert.True(core.Init());

            VideoSearchResult2 result = core.SearchVideosByPortal(parser, "dog & cat", 2, false);

            Assert.Null(result.Exception);
            Assert.Equal(TestEnvironment.Catalogue.Search(parser, "dog & cat").Select(v => v.Title), result.Videos.Select(v => v.Title));
        }
    }
}
