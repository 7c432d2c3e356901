// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for ARTE+7:
// the search answers and video pages of videos.arte.tv and the two player XML files behind each
// video (the second one ArteParser reads with XmlReader through the default proxy), rendered from
// the catalogue in the shapes ArteParser reads.
using System;
using System.Globalization;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class ArtePortal : Portal
    {
        private const string BaseHost = "videos.arte.tv";
        private const string SearchPath = "/de/do_search/videos/suche/index-3188352,view,searchResult.html";

        public override string Name
        {
            get { return "Arte"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "videos.arte.tv" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            string path = PortalRequest.Decode(request.Path);
            if (path == SearchPath)
            {
                return Search(request, catalogue);
            }
            // /de/videos/{slug}-{id}.html
            Match page = Regex.Match(path, @"^/de/videos/[^/]*-(?<Id>[^-/]+)\.html$");
            if (page.Success)
            {
                Video video = catalogue.Find(Name, page.Groups["Id"].Value);
                return video == null ? null : VideoPage(video);
            }
            // /de/player/{id}.xml (the video's reference list) and /de/player/{id}-{lang}.xml (one player file)
            Match player = Regex.Match(path, @"^/de/player/(?<Id>[^-/]+)(-(?<Lang>de|fr))?\.xml$");
            if (player.Success)
            {
                Video video = catalogue.Find(Name, player.Groups["Id"].Value);
                if (video == null)
                {
                    return null;
                }
                return player.Groups["Lang"].Success ? PlayerXml(video, player.Groups["Lang"].Value) : VideoRefXml(video);
            }
            return null;
        }

        /// <summary>?itemsPerPage=S&amp;pageNr=N&amp;q=T: page N (1-based) of S hits (the parser asks for 50), one hit per line.</summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["q"] ?? string.Empty;
            int page = QueryNumber(request, "pageNr", 1);
            int size = QueryNumber(request, "itemsPerPage", 2);
            StringBuilder html = new StringBuilder();
            html.Append("<div id=\"searchResults\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, size))
            {
                string title = WebUtility.HtmlEncode(v.Title);
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<div class=\"result\"><div class=\"info\"><h2><a href=\"{0}\">{1}</a></h2><p>{2}</p><p class=\"views\">{3} Aufrufe</p><div class=\"rateContainer\"></div></div>"
                    + "<div class=\"video\"><div class=\"thumbnailContainer\"><div class=\"hover\"><img src=\"/img/play.png\"><img src=\"/img/shadow.png\"></div><div class=\"duration_thumbnail\">{4}</div>"
                    + "<a href=\"{0}\"><img alt=\"{1}\" class=\"thumbnail\" width=\"120\" height=\"68\" src=\"/media/{5}/{6}.jpg\"/></a><div class=\"videoHover\"><p class=\"teaserText\">{7}</p></div></div></div></div>\n",
                    PagePath(v), title, v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), v.Views, Clock(v.Duration),
                    Name, Uri.EscapeDataString(v.Id), WebUtility.HtmlEncode(v.Description));
            }
            html.Append("</div>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>The video page: player title, date and views, and the player's reference file (URL-encoded).</summary>
        private PortalResponse VideoPage(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(v.Title)).Append(" - ARTE+7</title></head><body>\n");
            html.Append("<div class=\"playerTitle\"><h1>").Append(WebUtility.HtmlEncode(v.Title)).Append("</h1></div>\n");
            html.AppendFormat(CultureInfo.InvariantCulture,
                "<ul class=\"nav\"><li>ARTE+7</li></ul><div class=\"videoInfo\"><ul><li class=\"firstLi\">{0}</li><li><span>{1}</span> Aufrufe</li></ul></div>\n",
                v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), v.Views);
            html.Append("<div class=\"recentTracksCont\"><div><p>").Append(WebUtility.HtmlEncode(v.Description)).Append("</p><br/></div></div>\n");
            html.Append("<object><param name=\"movie\" value=\"http://").Append(BaseHost).Append("/flash/player.swf?admin=false&amp;videorefFileUrl=")
                .Append(WebUtility.UrlEncode(XmlUrl(v, null))).Append("\"/></object>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>The reference list: one player file per language.</summary>
        private PortalResponse VideoRefXml(Video v)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<videoref>\n");
            xml.Append("<video lang=\"de\" ref=\"").Append(XmlUrl(v, "de")).Append("\"/>\n");
            xml.Append("<video lang=\"fr\" ref=\"").Append(XmlUrl(v, "fr")).Append("\"/>\n");
            xml.Append("</videoref>");
            return PortalResponse.Xml(xml.ToString());
        }

        /// <summary>One player file: name, thumbnail, rating and the stream urls.</summary>
        private PortalResponse PlayerXml(Video v, string language)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<video lang=\"").Append(language).Append("\">");
            xml.Append("<name>").Append(SecurityElement.Escape(v.Title)).Append("</name>");
            xml.Append("<dateVideo>").Append(v.Date.ToString("R", CultureInfo.InvariantCulture)).Append("</dateVideo>");
            xml.Append("<firstThumbnailUrl>").Append(MediaUrl(BaseHost, Name, v, ".jpg")).Append("</firstThumbnailUrl>");
            xml.Append("<rating>").Append(1 + v.Views % 5).Append("</rating>");
            xml.Append("<urls><url quality=\"hd\">").Append(MediaUrl(BaseHost, Name, v, ".flv")).Append("</url>");
            xml.Append("<url quality=\"sd\">").Append(MediaUrl(BaseHost, Name, v, ".mp4")).Append("</url></urls>");
            xml.Append("</video>");
            return PortalResponse.Xml(xml.ToString());
        }

        private static string PagePath(Video v)
        {
            return "/de/videos/" + Slug(v.Title, true) + "-" + Uri.EscapeDataString(v.Id) + ".html";
        }

        private static string XmlUrl(Video v, string language)
        {
            return "http://" + BaseHost + "/de/player/" + Uri.EscapeDataString(v.Id) + (language == null ? string.Empty : "-" + language) + ".xml";
        }
    }
}
