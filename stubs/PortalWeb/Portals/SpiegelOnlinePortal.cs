// Part of the stand-in portal web (stubs/PortalWeb): it plays SPIEGEL ONLINE's video pages for the
// SpiegelOnline parser, because no real portal can be reached here. Every page is rendered from the
// catalogue.
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Search list (pageNumber from 1, 2 a page; offsets is constant and ignored), video page, and
    /// on the media server named in the page's "var server" the asset XML. The streams are the
    /// server address plus a file name, so the server is the folder of the stand-in's media address.
    /// </summary>
    public sealed class SpiegelOnlinePortal : Portal
    {
        private const string Host = "www.spiegel.de";
        private const string MediaHost = "video.spiegel.de";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "SpiegelOnline"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.spiegel.de", "spiegel.de", "video.spiegel.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Host == MediaHost)
            {
                Match asset = Regex.Match(request.Path, "^/media/" + Name + @"/(\d+)\.xml$");
                Video v = asset.Success ? Find(catalogue, asset.Groups[1].Value) : null;
                return v == null ? null : PortalResponse.Xml(Asset(v));
            }
            if (request.Path == "/video/suche/index.html")
            {
                return Search(request, catalogue);
            }
            Match page = Regex.Match(request.Path, @"^/video/video-(\d+)\.html$");
            if (page.Success)
            {
                Video v = Find(catalogue, page.Groups[1].Value);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            int page = QueryNumber(request, "pageNumber", 0);
            StringBuilder html = new StringBuilder("<html><body><ul class=\"video-list\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, request.Query["suchbegriff"]), page - 1, PageSize))
            {
                int n = Number(v);
                html.Append("<li class=\"item\"><a class=\"video-link\" href=\"/video/video-").Append(n).Append(".html\" onclick=\"play(").Append(n).Append(")\" title=\"").Append(Esc(v.Title)).Append("\">")
                    .Append("<img class=\"thumb\" src=\"http://").Append(Host).Append("/images/video-").Append(n).Append(".jpg\"/>")
                    .Append("<span class=\"duration\"><br/>").Append(v.DurationText).Append("</span><span class=\"date\"><b>").Append(v.Date.ToString("dd.MM.yyyy")).Append("</b></span>")
                    .Append("<span class=\"show\"><span>").Append(Esc(v.Uploader)).Append("</span></span><span class=\"text\">").Append(Esc(v.Description)).Append("</span><span></span></a></li>\n");
            }
            html.Append("</ul></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string VideoPage(Video v)
        {
            int n = Number(v);
            return "<html><body><div class=\"module-title\">" + Esc(v.Title) + "</div><p>" + Esc(v.Description) + "</p>\n"
                + "<script>var spMetadataAssetId ='" + n + "'; var poster = \"http://" + Host + "/images/video-" + n + "-big.jpg\"; var server = \"" + Server(v) + "\";</script>\n"
                + "</body></html>";
        }

        /// <summary>One &lt;type&gt; per file, children in the order the parser's pattern reads them.</summary>
        private string Asset(Video v)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><video>\n");
            xml.Append(Type(MediaFile(v, ".mp4"), "H264", 640, 360, v.Duration)).Append('\n');
            xml.Append(Type(MediaFile(v, ".flv"), "VP6", 480, 270, v.Duration)).Append('\n');
            xml.Append("</video>");
            return xml.ToString();
        }

        private static string Type(string file, string codec, int width, int height, int duration)
        {
            return "<type><filename>" + file + "</filename><fileitem>1</fileitem><codec>" + codec + "</codec><totalbitrate>900</totalbitrate>"
                + "<averagebitrate>900</averagebitrate><videobitrate>800</videobitrate><audiobitrate>100</audiobitrate><width>" + width + "</width>"
                + "<height>" + height + "</height><ratio><w>16</w><h>9</h></ratio><duration>" + duration + "</duration><framerate>25</framerate></type>";
        }

        private string Server(Video v)
        {
            string media = MediaUrl(MediaHost, Name, v, ".mp4");
            return media.Substring(0, media.LastIndexOf('/') + 1);
        }

        private string MediaFile(Video v, string extension)
        {
            string media = MediaUrl(MediaHost, Name, v, extension);
            return media.Substring(media.LastIndexOf('/') + 1);
        }
    }
}
