// Part of the stand-in portal web (stubs/PortalWeb): it plays hausgemacht.tv for the HausgemachtTV
// parser, because no real portal can be reached here. Every page is rendered from the catalogue.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Search table (npos is the page index from 0, count the page size), video page and the
    /// playlist XML its script names.
    /// </summary>
    public sealed class HausgemachtTVPortal : Portal
    {
        private const string Host = "www.hausgemacht.tv";

        public override string Name
        {
            get { return "HausgemachtTV"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.hausgemacht.tv", "hausgemacht.tv" }; }
        }

        /// <summary>
        /// Only the search page, index.php and the xml playlist path are answered here, and any
        /// other path gets null, while the real site also serves its other pages.
        /// </summary>
        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/showSearchResult.php")
            {
                return Search(request, catalogue);
            }
            if (request.Path == "/index.php")
            {
                Video v = Find(catalogue, request.Query["node_id"]);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            Match xml = Regex.Match(request.Path, @"^/xml/(\d+)\.xml$");
            if (xml.Success)
            {
                Video v = Find(catalogue, xml.Groups[1].Value);
                return v == null ? null : PortalResponse.Xml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><playlist><trackList><track><location>"
                    + MediaUrl(Host, Name, v, ".flv") + "</location><image>../thumbs/" + Number(v) + "b.jpg</image></track></trackList></playlist>");
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            int page = QueryNumber(request, "npos", 0);
            int count = QueryNumber(request, "count", 12);
            StringBuilder html = new StringBuilder("<html><body><table class=\"results\"><tr>\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, request.Query["searchtext"]), page, count))
            {
                int n = Number(v);
                string url = "http://" + Host + "/index.php?node_id=" + n;
                html.Append("<td class=\"result\"><a href=\"").Append(url).Append("\"><img src=\"thumbs/").Append(n).Append(".jpg\" alt=\"\"></a><br>")
                    .Append("<a href=\"").Append(url).Append("\" class=\"title\"><strong>").Append(Esc(v.Title)).Append("</strong></a><br>")
                    .Append("<img src=\"images/user.gif\" alt=\"\"><a href=\"/profile.php?user=").Append(Uri.EscapeDataString(v.Uploader ?? string.Empty)).Append("\"><span class=\"user\">").Append(Esc(v.Uploader)).Append("</span></a><br>")
                    .Append("<img src=\"images/stars.gif\" alt=\"\"><br>");
                foreach (string tag in v.Tags)
                {
                    html.Append("<a href=\"/showSearchResult.php?searchtext=").Append(Uri.EscapeDataString(tag)).Append("\">").Append(Esc(tag)).Append("</a> ");
                }
                html.Append("</td>\n");
            }
            html.Append("</tr></table></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string VideoPage(Video v)
        {
            return "<html><head><meta name=\"description\" content=\"" + Esc(v.Description) + "\"></head><body><table>\n"
                + "<tr><td height=\"20\" class=\"hdl\">" + Esc(v.Title) + "</td></tr>\n"
                + "<tr><td class=\"user\">von <a href=\"/profile.php?user=" + Uri.EscapeDataString(v.Uploader ?? string.Empty) + "\">" + Esc(v.Uploader) + "</a></td></tr>\n"
                + "<tr><td><div class=\"player\"></div></td><td><span class=\"views\">" + v.Views + " Aufrufe</span></td></tr><tr><td></td></tr>\n"
                + "</table><script type=\"text/javascript\">var playlist_file = \"" + Uri.EscapeDataString("xml/" + Number(v) + ".xml") + "\";</script>\n"
                + "</body></html>";
        }
    }
}
