// Part of the stand-in portal web (stubs/PortalWeb): it plays the MDR Mediathek for the MDR parser,
// because no real portal can be reached here. Every page is rendered from the catalogue.
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PortalWeb
{
    /// <summary>
    /// Search list (page number from 1, 2 a page, one item per line: the parser's greedy
    /// "&lt;img.*src" would merge items on one line), video page and the avCustom XML.
    /// </summary>
    public sealed class MDRPortal : Portal
    {
        private const string Host = "www.mdr.de";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "MDR"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.mdr.de", "mdr.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            string path = request.Path;
            if (path == "/mediathek/suche/mediatheksuche102.html")
            {
                return Search(request, catalogue);
            }
            Match page = Regex.Match(path, @"^/mediathek/suche/video(\d+)_[^/]*\.html$");
            if (page.Success)
            {
                Video v = Find(catalogue, page.Groups[1].Value);
                return v == null ? null : PortalResponse.Html("<html><head><title>" + Esc(v.Title) + "</title></head><body><h1>" + Esc(v.Title) + "</h1></body></html>");
            }
            Match xml = Regex.Match(path, @"^/mediathek/suche/video(\d+)-avCustom\.xml$");
            if (xml.Success)
            {
                Video v = Find(catalogue, xml.Groups[1].Value);
                return v == null ? null : PortalResponse.Xml(AvCustom(v));
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["q"];
            int page = QueryNumber(request, "page", 0);
            StringBuilder html = new StringBuilder("<html><body><ul class=\"results\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize))
            {
                int n = Number(v);
                html.Append("<li><div><span>Video</span><div><h3><a href=\"/mediathek/suche/video").Append(n).Append('_').Append(AsciiSlug(v.Title, true)).Append(".html\">")
                    .Append(Esc(v.Title)).Append("</a></h3><div><a href=\"#\"><img src=\"/mediathek/suche/img/").Append(n).Append(".jpg\"/></a></div>")
                    .Append("<p>").Append(v.Date.ToString("dd.MM.yyyy")).Append(" | <span>").Append(v.DurationText).Append(" min</span><br/><span>")
                    .Append(Esc(v.Uploader)).Append("</span></p></div></div></li>\n");
            }
            html.Append("</ul></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string AvCustom(Video v)
        {
            // The stream is application URL + "/" + stream path: split the stand-in's media address there.
            string media = MediaUrl(Host, Name, v, ".mp4");
            int slash = media.LastIndexOf('/');
            XElement doc = new XElement("avDocument",
                new XElement("title", v.Title),
                new XElement("teaserText", v.Description),
                new XElement("assets",
                    new XElement("asset",
                        new XElement("frameWidth", 512),
                        new XElement("frameHeight", 288),
                        new XElement("flashMediaServerApplicationURL", media.Substring(0, slash)),
                        new XElement("flashMediaServerURL", media.Substring(slash + 1)))));
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
