// Part of the stand-in portal web (stubs/PortalWeb): it plays the WDR Mediathek for the WDR parser,
// because no real portal can be reached here. Every page is rendered from the catalogue.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Search list (item offset, 2 a page) and video page with the embedded player object and its
    /// flashvars. Every block matches the parser's pattern whole: its description pattern backtracks
    /// without end on a block that almost matches.
    /// </summary>
    public sealed class WDRPortal : Portal
    {
        private const string Host = "www.wdr.de";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "WDR"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.wdr.de", "wdr.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/mediathek/html/regional/suche/index.xml")
            {
                return Search(request, catalogue);
            }
            Match page = Regex.Match(request.Path, @"^/mediathek/html/regional/\d{4}/\d{2}/\d{2}/[^/.]*-(\d+)\.xml$");
            if (page.Success)
            {
                Video v = Find(catalogue, page.Groups[1].Value);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            int offset = QueryNumber(request, "offset", 0);
            offset = offset < 0 ? 0 : offset;
            StringBuilder html = new StringBuilder("<html><body><div class=\"wsSuchergebnis\">\n");
            int position = offset;
            foreach (Video v in catalogue.Search(Name, request.Query["wsSucheBegriff"]).Skip(offset).Take(PageSize))
            {
                int n = Number(v);
                position++;
                html.Append("<div class=\"wsNummer\">").Append(position).Append(".</div><div class=\"wsEintrag\"><h3><a href=\"/mediathek/html/regional/").Append(v.Date.ToString("yyyy/MM/dd"))
                    .Append('/').Append(AsciiSlug(v.Title, true)).Append('-').Append(n).Append(".xml\"><span class=\"wsTyp\">Video<span>:</span></span>").Append(Esc(v.Title)).Append("</a></h3>")
                    .Append("<p>").Append(Esc(v.Description)).Append("</p><p>").Append(Esc(v.Uploader).Replace(",", " ")).Append(", ").Append(v.Date.ToString("dd.MM.yyyy")).Append("</p>")
                    .Append("<img src=\"/mediathek/img/").Append(n).Append(".jpg\" alt=\"\"></div>\n");
            }
            html.Append("</div></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string VideoPage(Video v)
        {
            int n = Number(v);
            return "<html><body><div class=\"wsPlayerTitel\"><h1>" + Esc(v.Title) + "</h1></div>\n"
                + "<object class=\"wsPlayer\"><object width=\"512\" height=\"288\" type=\"video/mp4\" data=\"" + MediaUrl(Host, Name, v, ".mp4") + "\" id=\"wsPlayer" + n + "\">\n"
                + "<param name=\"flashvars\" value=\"dslSrc=" + MediaUrl(Host, Name, v, ".flv") + "&startPicture=/mediathek/img/" + n + "-big.jpg&mediaDuration=" + v.Duration + "\">\n"
                + "</object></object>\n</body></html>";
        }
    }
}
