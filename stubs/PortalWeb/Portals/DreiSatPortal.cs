// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for the 3sat
// Mediathek: the search pages, video pages and ASX stream redirectors of www.3sat.de, rendered from
// the catalogue in the shapes DreiSatParser reads.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class DreiSatPortal : Portal
    {
        private const string BaseHost = "www.3sat.de";
        /// <summary>
        /// Two hits per offset step in this stub, where the real 3sat search lists many more per
        /// page.
        /// </summary>
        private const int PageSize = 2;

        public override string Name
        {
            get { return "DreiSat"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.3sat.de", "3sat.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/mediathek/mediathek.php" && request.Query["mode"] == "search")
            {
                return Search(request, catalogue);
            }
            if (request.Path == "/mediathek/" && request.Query["obj"] != null)
            {
                Video video = catalogue.Find(Name, request.Query["obj"]);
                return video == null ? null : VideoPage(video);
            }
            // /mediathek/asx/{id}.asx
            Match asx = Regex.Match(PortalRequest.Decode(request.Path), @"^/mediathek/asx/(?<Id>[^/]+)\.asx$");
            if (asx.Success)
            {
                Video video = catalogue.Find(Name, asx.Groups["Id"].Value);
                return video == null ? null : Asx(video);
            }
            return null;
        }

        /// <summary>?mode=search&amp;query=T&amp;offset=O: the hits from item O on (0-based), one table row per line.</summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["query"] ?? string.Empty;
            int offset;
            if (!int.TryParse(request.Query["offset"], out offset) || offset < 0)
            {
                offset = 0;
            }
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>3sat Mediathek - Suche</title></head><body>\n<table class=\"media_result\">\n");
            foreach (Video v in catalogue.Search(Name, term).Skip(offset).Take(PageSize))
            {
                string id = Uri.EscapeDataString(v.Id);
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<tr><td class=\"media_result_thumbimg\"><a href=\"/mediathek/?obj={0}\" class=\"media_result_link\"><span class=\"popup\"><img src=\"/media/{1}/{0}.jpg\" alt=\"{2}\" title=\"{2}\"/></span><img src=\"/mediathek/img/play.gif\" alt=\"\"></a></td>"
                    + "<td class=\"media_result_text\"><a href=\"/mediathek/?obj={0}\"><span class=\"icon\"><img src=\"/mediathek/img/video.gif\" alt=\"\"></span><span class=\"title\">{2}</span><br/><span class=\"text\">{3}</span>"
                    + "<span class=\"info\">&nbsp;{4}&nbsp;min, {5}, {6}</span>)</a></td></tr>\n",
                    id, Name, WebUtility.HtmlEncode(v.Title), WebUtility.HtmlEncode(v.Description), Clock(v.Duration),
                    v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), WebUtility.HtmlEncode(v.Uploader));
            }
            html.Append("</table>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>?obj=ID&amp;mode=play: meta description and author, title, date and the ASX file of the player.</summary>
        private PortalResponse VideoPage(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>3sat Mediathek</title>\n");
            html.Append("<meta name=\"description\" content=\"").Append(WebUtility.HtmlEncode(v.Description)).Append("\" />\n");
            html.Append("<meta name=\"author\" content=\"").Append(WebUtility.HtmlEncode(v.Uploader)).Append("\" />\n</head><body>\n");
            html.Append("<div class=\"mediathek\"><br /><h2>").Append(WebUtility.HtmlEncode(v.Title)).Append("</h2>");
            html.Append("<span class=\"right\">").Append(v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)).Append("</span></div>\n");
            html.Append("<object><param name=\"filename\" value=\"http://").Append(BaseHost).Append("/mediathek/asx/").Append(Uri.EscapeDataString(v.Id)).Append(".asx\" /></object>\n");
            html.Append("</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>The stream redirector: one entry whose Ref is the stream.</summary>
        private PortalResponse Asx(Video v)
        {
            string asx = "<ASX version=\"3.0\">\n<Entry>\n<Title>" + WebUtility.HtmlEncode(v.Title) + "</Title>\n<Ref href=\"" + MediaUrl(BaseHost, Name, v, ".wmv") + "\" />\n</Entry>\n</ASX>";
            return PortalResponse.Text(asx, "video/x-ms-asf; charset=utf-8");
        }
    }
}
