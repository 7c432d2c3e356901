// Part of the stand-in portal web (stubs/PortalWeb): it plays kabel eins's video pages for the
// KabelEins parser, because no real portal can be reached here. Every page is rendered from the
// catalogue.
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Search list (page number p from 1, 2 a page) and clip page. The parser builds the stream
    /// address itself from the page's downloadFilename and geoblocking token (an rtmpte host of
    /// its own); the page's &lt;source&gt; names the stand-in's file, which the parser does not read.
    /// </summary>
    public sealed class KabelEinsPortal : Portal
    {
        private const string Host = "www.kabeleins.de";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "KabelEins"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.kabeleins.de", "kabeleins.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/suche")
            {
                return Search(request, catalogue);
            }
            Match page = Regex.Match(request.Path, @"^/tv/[^/]+/videos/clip/(\d+)-[^/]*$");
            if (page.Success)
            {
                Video v = Find(catalogue, page.Groups[1].Value);
                return v == null ? null : PortalResponse.Html(ClipPage(v));
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            int page = QueryNumber(request, "p", 0);
            StringBuilder html = new StringBuilder("<html><body><div class=\"search-results\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, request.Query["s"]), page - 1, PageSize))
            {
                int n = Number(v);
                html.Append("<div class=\"teaser\"><div class=\"text\"><p class=\"title\"><a href=\"").Append(ClipUrl(v)).Append("\" title=\"").Append(Esc(v.Title)).Append("\">").Append(Esc(v.Title)).Append("</a></p>")
                    .Append("<p class=\"description\">").Append(Esc(v.Description)).Append("</p><p class=\"show\"><a href=\"/tv/").Append(Slug(v.Uploader)).Append("\">").Append(Esc(v.Uploader)).Append("</a></p></div>")
                    .Append("<div class=\"image\"><img src=\"http://").Append(Host).Append("/images/clip-").Append(n).Append(".jpg\" alt=\"\"><div class=\"info\"><p>").Append(v.Date.ToString("dd.MM.yyyy")).Append("</p>")
                    .Append("<p>").Append(v.DurationText).Append("</p></div><a class=\"play\" href=\"").Append(ClipUrl(v)).Append("\"></a></div></div>\n");
            }
            html.Append("</div></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string ClipPage(Video v)
        {
            int n = Number(v);
            return "<html><head><meta name=\"title\" content=\"" + Esc(v.Title) + "\"/><meta name=\"description\" content=\"" + Esc(v.Description) + "\"/>"
                + "<meta name=\"video_duration\" content=\"" + v.Duration + "\"/><meta name=\"video_broadcast_date\" content=\"" + v.Date.ToString("dd.MM.yyyy") + " 20:15\"/>"
                + "<link rel=\"image_src\" href=\"http://" + Host + "/images/clip-" + n + "-big.jpg\"/></head><body>\n"
                + "<video><source src=\"" + MediaUrl(Host, Name, v, ".mp4") + "\" type=\"video/mp4\" /></video>\n"
                + "<script>var clip={\"id\":" + n + ",\"downloadFilename\":\"" + Slug(v.Title).Replace('-', '_') + "_" + n + "\",\"geoblocking\":\"de\",\"duration\":" + v.Duration + "};</script>\n"
                + "</body></html>";
        }

        private string ClipUrl(Video v)
        {
            return "http://" + Host + "/tv/" + Slug(v.Uploader) + "/videos/clip/" + Number(v) + "-" + Slug(v.Title);
        }

        private static string Slug(string text)
        {
            string slug = AsciiSlug(text, true);
            return slug.Length == 0 ? "video" : slug;
        }
    }
}
