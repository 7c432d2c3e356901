/*
 * Tests for the library core, run one after another in the shared "Library" collection. The first
 * test checks searches that end without a request. They must still report an end time and a
 * duration that includes the time spent in VideoSearchStarted handlers. The duration must appear
 * in both the returned result and the VideoSearchEnded event. The second test writes a developer
 * definitions file, reinitialises, and expects the core and ParserSettings to return that text
 * verbatim.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SolteVan.VideoSites2;
using VideoSites;
using Xunit;

namespace SolteVan.Tests
{
    [Collection("Library")]
    public class SlipTests
    {
        [Fact]
        public void CoreSearchesEndWithTheirEndTimeAndDuration()
        {
            VideoSites2Core core = new VideoSites2Core();
            Assert.True(core.Init());
            List<VideoSearchEndedEventArgs2> ended = new List<VideoSearchEndedEventArgs2>();
            // The 20 ms sleep in the start handler gives both durations a lower bound to assert
            // against.
            core.VideoSearchStarted += (sender, e) => Thread.Sleep(20);
            core.VideoSearchEnded += (sender, e) => ended.Add(e);
            DateTime before = DateTime.Now;

            // No portal types and an unknown portal id: both end without a request.
            VideoSearchByTypeResult2 byType = core.SearchVideosByType("cat", 10, false);
            core.SearchVideosByPortal(-1, "cat", 10, false);

            Assert.Equal(2, ended.Count);
            Assert.True(byType.Duration >= TimeSpan.FromMilliseconds(20));
            // The by-type search runs first, so ended[0] is its event and must match its result's
            // duration.
            Assert.Equal(byType.Duration, ended[0].Duration);
            Assert.True(ended[1].Duration >= TimeSpan.FromMilliseconds(20));
            foreach (VideoSearchEndedEventArgs2 e in ended)
            {
                Assert.InRange(e.EndTime, before, DateTime.Now);
            }
        }

        [Fact]
        public void WorkingDefinitionsAreTheDeveloperFileWhenItIsLoaded()
        {
            VideoSites2Core core = new VideoSites2Core();
            Assert.True(core.Init());
            string devPath = Path.Combine(TestEnvironment.DefinitionsFolder, "PortalDefinitions.devxml");
            string devXml = "<PortalDefinitionList category=\"Dev\"><Portal id=\"77\" parser=\"Vimeo\" displayName=\"Dev\" baseHostAddress=\"http://dev.vimeo.example\" canSearch=\"true\" canDownload=\"true\" active=\"true\" supportsPlaylists=\"false\" maxParallelDownloads=\"1\" charSet=\"UTF-8\">" +
                "<HostAddresses><Host url=\"dev.vimeo.example\"/></HostAddresses><SupportedProtocols><Protocol name=\"HTTP\"/></SupportedProtocols><SupportedContent><Content type=\"Video\"/></SupportedContent></Portal></PortalDefinitionList>";
            File.WriteAllText(devPath, devXml);
            try
            {
                // Init runs again after the file is written so the core picks up the developer
                // definitions.
                Assert.True(core.Init());
                ParserSettings settings = new ParserSettings();
                Assert.True(settings.LoadSettings());

                Assert.Equal(devXml, core.GetVideoSitesPortalDefinitionsXML());
                Assert.Equal(devXml, settings.GetWorkingPortalDefinitionXml());
            }
            finally
            {
                File.Delete(devPath);
                // Deleting the file and reinitialising brings back the normal definitions for
                // later tests.
                core.Init();
            }
        }
    }
}
