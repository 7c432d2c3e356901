// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for Clipfish
// (www.clipfish.de): the search pages, the video pages and the video info XML
// (/devxml/videoinfo/ID) whose file name points at the media bytes.
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class ClipfishPortal : Portal
    {
        /// <summary>
        /// A search page here holds at most two videos, a fixed size that no part of the path
        /// changes; a live Clipfish results page lists far more videos per page.
        /// </summary>
        private const int PageSize = 2;

        private static readonly Regex SearchPath = new Regex(@"^/suche/(?<term>[^/]+)/video/bestertreffer/(?<page>\d+)/?$");
        private static readonly Regex VideoPath = new Regex(@"^/video/(?<id>\d+)/[^/]*/?$");
        private static readonly Regex InfoPath = new Regex(@"^/devxml/videoinfo/(?<id>\d+)/?$");

        public override string Name
        {
            get { return "Clipfish"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.clipfish.de", "clipfish.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            Match m = SearchPath.Match(request.Path);
            if (m.Success)
            {
                return SearchPage(request.Host, SearchHits(catalogue, m), PathPage(m));
            }
            m = VideoPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            m = InfoPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Xml(InfoXml(request.Host, v));
            }
            return null;
        }

        private PortalResponse SearchPage(string host, IList<Video> hits, int page)
        {
            StringBuilder html = new StringBuilder("<html><head><title>Clipfish Suche</title></head><body><ul>\n");
            foreach (Video v in Catalogue.Page(hits, page - 1, PageSize))
            {
                string title = WebUtility.HtmlEncode(v.Title);
                string href = "/video/" + v.Id + "/" + Slug(v.Title, false) + "/";
                html.Append("<li style=\"\" id=\"cf_").Append(v.Id).Append("\"><div style=\"\"><div class=\"liz_cf-video-list-item-image\">")
                    .Append("<a href=\"").Append(href).Append("\" ><img width=\"120\" height=\"90\" src=\"").Append(MediaUrl(host, Name, v, ".jpg"))
                    .Append("\" alt=\"").Append(title).Append("\" title=\"").Append(title).Append("\" /></a></div></div>")
                    .Append("<div style=\"\"><h3 style=\"\" class=\"liz_cf-video-list-item-title\"><a href=\"").Append(href).Append("\" title=\"").Append(title).Append("\">")
                    .Append(title).Append("</a></h3>")
                    .Append("<div style=\"\" class=\"liz_cf-video-list-item-info cf-gray\">Laenge: <span class=\"cf-headline cf-bold\">").Append(Clock(v.Duration))
                    .Append("</span><br />Aufrufe: <span class=\"cf-headline cf-bold\">").Append(v.Views.ToString(CultureInfo.InvariantCulture)).Append("</span></div>")
                    .Append("<div style=\"\" class=\"liz_cf-video-list-item-related cf-gray\">von <a target=\"_top\" href=\"/user/").Append(WebUtility.UrlEncode(v.Uploader))
                    .Append("/\"><span class=\"cf-headline cf-bold cf-font-size-11 cf-video-inline\">").Append(WebUtility.HtmlEncode(v.Uploader)).Append("</span></a><br />")
                    .Append("</div></div></div></li>\n");
            }
            html.Append("</ul></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private static string VideoPage(Video v)
        {
            return "<html><head><title>" + WebUtility.HtmlEncode(v.Title) + " - Clipfish</title>\n"
                + "<meta property=\"og:video_views\" content=\"" + v.Views.ToString(CultureInfo.InvariantCulture) + "\" />\n"
                + "<meta name=\"keywords\" content=\"" + WebUtility.HtmlEncode(string.Join(",", v.Tags)) + "\" />\n</head><body>\n"
                + "<h1>" + WebUtility.HtmlEncode(v.Title) + "</h1>\n"
                + "<div class=\"user\"><span class=\"label\">von</span><a class=\"user\" href=\"/user/" + WebUtility.UrlEncode(v.Uploader) + "/\">" + WebUtility.HtmlEncode(v.Uploader) + "</a></div>\n"
                + "<p>" + WebUtility.HtmlEncode(v.Description) + "</p>\n</body></html>";
        }

        private string InfoXml(string host, Video v)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<videoinfo>\n"
                + "<title><![CDATA[" + v.Title + "]]></title>\n"
                + "<duration><![CDATA[" + Clock(v.Duration) + "]]></duration>\n"
                + "<imageurl>" + MediaUrl(host, Name, v, ".jpg") + "</imageurl>\n"
                + "<filename>" + MediaUrl(host, Name, v, ".mp4") + "</filename>\n</videoinfo>";
        }
    }
}
