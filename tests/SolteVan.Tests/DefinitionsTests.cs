using System;
using System.IO;
using SolteVan.VideoSites2;
using VideoSites;
using Xunit;

namespace SolteVan.Tests
{
    /// <summary>
    /// The xUnit collection keeps these tests from running in parallel with other tests that touch
    /// the shared definitions file and parser registry.
    /// </summary>
    [Collection("Library")]
    public class DefinitionsTests
    {
        /// <summary>
        /// Parser names the fallback definitions must register; a name added to the definitions but
        /// not here goes unchecked.
        /// </summary>
        private static readonly string[] ParserNames =
        {
            "YouTube", "Vimeo", "Dailymotion", "MyVideo", "Clipfish", "Sevenload", "Metacafe", "MySpace",
            "BlipTV", "GoogleVideo", "YahooVideo", "NicoVideo", "FC2", "Spike", "MTV", "ARD", "Arte",
            "DasErste", "DreiSat", "HausgemachtTV", "KabelEins", "MDR", "NTV", "SF", "SWR",
            "SpiegelOnline", "WDR", "ZDF"
        };

        [Fact]
        public void CoreInitLoadsEveryParserFromTheFallbackDefinitions()
        {
            VideoSites2Core core = new VideoSites2Core();

            Assert.True(core.Init());
            foreach (string name in ParserNames)
            {
                Assert.True(ParserManager.Instance.ContainsKey(name), name);
            }
            // Init also leaves a definitions file on disk, which the later tests read and alter.
            Assert.True(File.Exists(Path.Combine(TestEnvironment.DefinitionsFolder, "PortalDefinitions.xml")));
        }

        /// <summary>
        /// A stale definitions file that is newer than the built-in copy stays when the update server
        /// can't be reached (the stand-in answers 404), for the core and for the settings alike.
        /// </summary>
        [Fact]
        public void NewerDefinitionsStayWhenTheServerCannotBeReached()
        {
            VideoSites2Core core = new VideoSites2Core();
            Assert.True(core.Init());
            string path = Path.Combine(TestEnvironment.DefinitionsFolder, "PortalDefinitions.xml");
            // Adding a second youtube host makes the file's text differ from what Init wrote, so
            // any overwrite shows up in the equality check below.
            string newer = File.ReadAllText(path).Replace("<Host url=\"youtube.com\"/>", "<Host url=\"youtube.com\"/><Host url=\"m.youtube.com\"/>");
            try
            {
                foreach (Func<bool> load in new Func<bool>[] { core.Init, new ParserSettings().LoadSettings })
                {
                    // The file is rewritten for each loader, so the second loader's check does not
                    // depend on what the first one did.
                    File.WriteAllText(path, newer);
                    File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-10));
                    // Loading still succeeds while the update server gives no new definitions, and
                    // the altered text must survive unchanged.
                    Assert.True(load());
                    Assert.Equal(newer, File.ReadAllText(path));
                }
            }
            finally
            {
                // Deleting the altered file and calling Init again leaves the folder in the state
                // Init alone produces, as in the first test.
                File.Delete(path);
                core.Init();
            }
        }

        /// <summary>
        /// Both loaders ask the update servers for new definitions over HTTPS only, so what they save
        /// and load can't be altered on the way.
        /// </summary>
        [Fact]
        public void DefinitionsUpdatesAreAskedForOverHttps()
        {
            StringWriter log = new StringWriter();
            TestEnvironment.Server.Log = log;
            string path = Path.Combine(TestEnvironment.DefinitionsFolder, "PortalDefinitions.xml");
            try
            {
                foreach (Func<bool> load in new Func<bool>[] { new VideoSites2Core().Init, new ParserSettings().LoadSettings })
                {
                    // With the file deleted before each loader, each load starts with no
                    // definitions file on disk.
                    File.Delete(path);
                    Assert.True(load());
                }
                Func<string> requests = () => { lock (log) { return log.ToString(); } };
                // Waits up to 5 seconds for the second update host to appear in the log before the
                // assertions read it.
                System.Threading.SpinWait.SpinUntil(() => requests().Contains("https://www.portal-updates.example/"), 5000);
                Assert.Contains("GET https://www.updates.example/PortalDefinitions.xml", requests());
                Assert.Contains("GET https://www.portal-updates.example/PortalDefinitions.xml", requests());
                // Any plain-http GET in the whole log fails the test, not just requests to the
                // update hosts.
                Assert.DoesNotContain("GET http://", requests());
            }
            finally
            {
                // Detaching the log stops later tests from writing into this writer.
                TestEnvironment.Server.Log = null;
            }
        }

        [Fact]
        public void PortalIsResolvedByItsUrl()
        {
            Assert.Equal("YouTube", ParserSettings.Instance.GetParserInformationByUrl("http://www.youtube.com/watch?v=abc").ParserName);
            Assert.Equal(string.Empty, ParserSettings.Instance.GetParserInformationByUrl("http://www.unknown.example/").ParserName);

            Assert.Equal("2.0.0.0", new CFlvFinder().Version);
            Assert.Equal("2.0.0.0", new CLookUpSite("http://www.youtube.com").Version);
            Assert.Equal("YouTubeParser", VideoSiteParserBase2.CreateParserInstance(ParserSettings.Instance.GetParserInformationByUrl("http://www.youtube.com")).GetType().Name);
            // A URL with no matching host resolves to an empty parser name, and that yields an
            // UnknownParser rather than an error.
            Assert.Equal("UnknownParser", VideoSiteParserBase2.CreateParserInstance(ParserSettings.Instance.GetParserInformationByUrl("http://www.unknown.example")).GetType().Name);
        }

        [Fact]
        public void DeveloperDefinitionsBesideTheFileAreUsedInstead()
        {
            ParserSettings settings = new ParserSettings();
            Assert.True(settings.LoadSettings());
            string devPath = Path.Combine(TestEnvironment.DefinitionsFolder, "PortalDefinitions.devxml");
            File.WriteAllText(devPath,
                "<PortalDefinitionList category=\"Dev\"><Portal id=\"77\" parser=\"Vimeo\" displayName=\"Dev\" baseHostAddress=\"http://dev.vimeo.example\" canSearch=\"true\" canDownload=\"true\" active=\"true\" supportsPlaylists=\"false\" maxParallelDownloads=\"1\" charSet=\"UTF-8\">" +
                "<HostAddresses><Host url=\"dev.vimeo.example\"/></HostAddresses><SupportedProtocols><Protocol name=\"HTTP\"/></SupportedProtocols><SupportedContent><Content type=\"Video\"/></SupportedContent></Portal></PortalDefinitionList>");
            try
            {
                Assert.True(settings.LoadSettings());
                Assert.Equal("Vimeo", settings.GetParserInformationByUrl("http://dev.vimeo.example/1").ParserName);
                // youtube no longer resolves while the devxml file exists, so the developer
                // definitions replace the normal ones instead of being merged with them.
                Assert.Equal(string.Empty, settings.GetParserInformationByUrl("http://www.youtube.com/").ParserName);
            }
            finally
            {
                File.Delete(devPath);
            }
        }
    }
}
