// Part of the stand-in portal web (stubs/PortalWeb): it plays the n-tv Mediathek for the NTV parser,
// because no real portal can be reached here. Every page is rendered from the catalogue.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Search list (item offset s, 2 a page) and video page. The parser builds the stream address
    /// itself (rtmp://fms.n-tv.de/ntv/ntv + the settings' video path); the page names that path.
    /// </summary>
    public sealed class NTVPortal : Portal
    {
        private const string Host = "www.n-tv.de";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "NTV"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.n-tv.de", "n-tv.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/suche/")
            {
                return Search(request, catalogue);
            }
            Match page = Regex.Match(request.Path, @"^/mediathek/videos/(\d+)-[^/]*\.html$");
            if (page.Success)
            {
                Video v = Find(catalogue, page.Groups[1].Value);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            int offset = QueryNumber(request, "s", 0);
            StringBuilder html = new StringBuilder("<html><body><div class=\"results\">\n");
            foreach (Video v in catalogue.Search(Name, request.Query["q"]).Skip(offset < 0 ? 0 : offset).Take(PageSize))
            {
                html.Append("<div class=\"teaser\"><div class=\"date\"><a href=\"http://").Append(Host).Append("/mediathek/videos/").Append(Number(v)).Append('-').Append(AsciiSlug(v.Title, false)).Append(".html\" title=\"")
                    .Append(Esc(v.Title)).Append("\">").Append(v.Date.ToString("dd.MM.yyyy")).Append("</a></div>")
                    .Append("<div class=\"text\"><h4><a href=\"#\"><em>").Append(Esc(v.Tags.FirstOrDefault() ?? "Video")).Append("</em> ").Append(Esc(v.Title)).Append("</a></h4>")
                    .Append("<h5><a href=\"#\">").Append(Esc(v.Description)).Append("</a></h5><p></p></div></div>\n");
            }
            html.Append("</div></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private static string VideoPage(Video v)
        {
            int n = Number(v);
            return "<html><head><meta property=\"og:title\" content=\"" + Esc(v.Title) + "\"/>"
                + "<meta property=\"og:image\" content=\"http://" + Host + "/img/" + n + ".jpg\"/>"
                + "<meta name=\"description\" content=\"" + Esc(v.Description) + "\"/>"
                + "<meta name=\"author\" content=\"" + Esc(v.Uploader) + "\"/></head><body>\n"
                + "<script></script><span class=\"date\">" + v.Date.ToString("dd.MM.yyyy") + "&nbsp;" + v.DurationText + "</span><h1>" + Esc(v.Title) + "</h1>\n"
                + "<script>var settings = { modus: \"vod\", video: \"/mediathek/" + n + ".flv\", width: \"512\", height: \"288\", autoplay: true };</script>\n"
                + "</body></html>";
        }
    }
}
