// Part of the stand-in portal web (stubs/PortalWeb): it plays the ZDF Mediathek for the ZDF parser,
// because no real portal can be reached here. Every page is rendered from the catalogue.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PortalWeb
{
    /// <summary>
    /// Session answer, search list (item offset, 2 a page), video page, beitragsDetails XML and the
    /// .meta file a format points to. The video id in the addresses is numeric, derived from the
    /// catalogue id.
    /// </summary>
    public sealed class ZDFPortal : Portal
    {
        private const string Host = "www.zdf.de";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "ZDF"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.zdf.de", "zdf.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            string path = request.Path;
            if (path == "/ZDFmediathek/survey/Session")
            {
                return PortalResponse.Xml("<session>" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "</session>");
            }
            if (path == "/ZDFmediathek/suche")
            {
                return Search(request, catalogue);
            }
            Match page = Regex.Match(path, @"^/ZDFmediathek/beitrag/video/(\d+)/");
            if (page.Success)
            {
                Video v = Find(catalogue, page.Groups[1].Value);
                // The video page carries only the title, far less than a Mediathek page holds.
                return v == null ? null : PortalResponse.Html("<html><head><title>" + Esc(v.Title) + "</title></head><body><h1>" + Esc(v.Title) + "</h1></body></html>");
            }
            if (path == "/ZDFmediathek/xmlservice/web/beitragsDetails")
            {
                Video v = Find(catalogue, request.Query["id"]);
                return v == null ? null : PortalResponse.Xml(Details(v));
            }
            Match meta = Regex.Match(path, @"^/ZDFmediathek/meta/(\d+)\.meta$");
            if (meta.Success)
            {
                Video v = Find(catalogue, meta.Groups[1].Value);
                return v == null ? null : PortalResponse.Xml(new XElement("meta", new XElement("default-stream-url", MediaUrl(Host, Name, v, ".flv"))).ToString(SaveOptions.DisableFormatting));
            }
            // Any other path gives null, while the real Mediathek serves many more pages.
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            int offset = QueryNumber(request, "offset", 0);
            StringBuilder html = new StringBuilder("<html><body><ul class=\"results\">\n");
            foreach (Video v in catalogue.Search(Name, request.Query["sucheText"]).Skip(Math.Max(offset, 0)).Take(PageSize))
            {
                int n = Number(v);
                html.Append("<li><div><a href=\"/ZDFmediathek/beitrag/video/").Append(n).Append('/').Append(AsciiSlug(v.Title, false)).Append("?bc=sts\">")
                    .Append("<img src=\"http://").Append(Host).Append("/ZDFmediathek/img/").Append(n).Append(".jpg\"></a></div>")
                    .Append("<div><p><a href=\"#\">Video</a></p><p><b><a href=\"#\">").Append(Esc(v.Title)).Append("<br />").Append(Esc(v.Uploader)).Append("</a></b></p>")
                    .Append("<p><a href=\"#\">VIDEO, ").Append(v.DurationText).Append("</a></p></div></li>\n");
            }
            html.Append("</ul></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string Details(Video v)
        {
            int n = Number(v);
            XElement response = new XElement("response",
                new XElement("video",
                    new XElement("information", new XElement("title", v.Title), new XElement("detail", v.Description)),
                    new XElement("formitaeten",
                        Format("h264_aac_mp4_http_na_na", 1024, 576, MediaUrl(Host, Name, v, ".mp4")),
                        Format("h264_aac_mp4_rtmp_zdfmeta_http", 640, 360, "http://" + Host + "/ZDFmediathek/meta/" + n + ".meta"))));
            return response.ToString(SaveOptions.DisableFormatting);
        }

        private static XElement Format(string baseType, int width, int height, string url)
        {
            return new XElement("formitaet", new XAttribute("basetype", baseType),
                new XElement("width", width), new XElement("height", height), new XElement("url", url));
        }
    }
}
