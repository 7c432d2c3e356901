// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for Spike
// (www.spike.com, formerly iFilm): the tag search pages and the video clip pages, and the MTVN
// feed service on udat.mtvnservices.com for site=spike.com (player feed with the guid, mediagen
// feed with the renditions pointing at the media bytes). Other sites' feeds are left to others.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Answers the Spike tag search, the clip pages and the MTVN feed dispatch on the feed host,
    /// all built from the catalogue entries under this portal's name. Search pages list two hits a
    /// page through Catalogue.Page with page - 1, and each hit links to a clip page whose embedded
    /// player carries the mgid prefix plus the video id. The feed takes that mgid back:
    /// player_arc_feed returns the guid, and mediagen_arc_feed returns an FLV rendition plus an MP4
    /// one for HD videos. An unmatched route, an unknown id, another site or another feed name
    /// gives null.
    /// </summary>
    public sealed class SpikePortal : Portal
    {
        private const int PageSize = 2;
        private const string FeedHost = "udat.mtvnservices.com";
        private const string MgidPrefix = "mgid:arc:video:spike.com:";

        private static readonly Regex ClipPath = new Regex(@"^/video-clips/(?<id>\d+)(/[^/]*)?/?$");

        public override string Name
        {
            get { return "Spike"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.spike.com", FeedHost }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Host == FeedHost)
            {
                return request.Path == "/service1/dispatch.htm" && request.Query["site"] == "spike.com" ? Feed(request, catalogue) : null;
            }
            if (request.Path == "/videos/tag/" || request.Path == "/videos/tag")
            {
                int page;
                if (!TryPage(request, out page))
                {
                    return null;
                }
                return SearchPage(request.Host, catalogue.Search(Name, request.Query["term"] ?? string.Empty), page);
            }
            Match m = ClipPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Html(ClipPage(request.Host, v));
            }
            return null;
        }

        private PortalResponse SearchPage(string host, IList<Video> hits, int page)
        {
            StringBuilder html = new StringBuilder("<html><head><title>Spike videos</title></head><body>\n");
            foreach (Video v in Catalogue.Page(hits, page - 1, PageSize))
            {
                string url = "http://" + host + "/video-clips/" + v.Id + "/" + Slug(v.Title, false);
                html.Append("<div class=\"clip\"><div class=\"thumb\"><a href=\"").Append(url).Append("\"><img alt=\"\" src=\"").Append(MediaUrl(host, Name, v, ".jpg")).Append("\">")
                    .Append("<span class=\"play\"></span></a></div><div class=\"info\"><h3><a href=\"").Append(url).Append("\">").Append(WebUtility.HtmlEncode(v.Title)).Append("</a>")
                    .Append("<span>(").Append(Clock(v.Duration)).Append(")</span></h3>")
                    .Append("<div class=\"description\">").Append(WebUtility.HtmlEncode(v.Description)).Append("</div>")
                    .Append("<strong>by <a href=\"\">").Append(WebUtility.HtmlEncode(v.Uploader)).Append("</a></strong></div>\n");
            }
            html.Append("</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string ClipPage(string host, Video v)
        {
            return "<html><head><title>" + WebUtility.HtmlEncode(v.Title) + " | Spike</title>\n"
                + "<meta property=\"og:title\" content=\"" + WebUtility.HtmlEncode(v.Title) + "\" />\n"
                + "<meta property=\"og:description\" content=\"" + WebUtility.HtmlEncode(v.Description) + "\" />\n"
                + "<meta property=\"og:image\" content=\"" + MediaUrl(host, Name, v, ".jpg") + "\" />\n</head><body>\n"
                + "<div class=\"tags_replace\">" + WebUtility.HtmlEncode(string.Join("\n", v.Tags)) + "</div>\n"
                + "<object><param name=\"movie\" value=\"http://media.mtvnservices.com/" + MgidPrefix + v.Id + "\"/></object>\n</body></html>";
        }

        /// <summary>feed=player_arc_feed gives the clip's guid; feed=mediagen_arc_feed its renditions.</summary>
        private PortalResponse Feed(PortalRequest request, Catalogue catalogue)
        {
            string mgid = request.Query["mgid"] ?? string.Empty;
            Video v = mgid.StartsWith(MgidPrefix, StringComparison.Ordinal) ? catalogue.Find(Name, mgid.Substring(MgidPrefix.Length)) : null;
            if (v == null)
            {
                return null;
            }
            string duration = v.Duration.ToString(CultureInfo.InvariantCulture);
            switch (request.Query["feed"])
            {
                case "player_arc_feed":
                    return PortalResponse.Xml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rss version=\"2.0\"><channel><item>\n<title>" + WebUtility.HtmlEncode(v.Title) + "</title>\n"
                        + "<guid isPermaLink=\"false\">" + MgidPrefix + v.Id + "</guid>\n</item></channel></rss>");
                case "mediagen_arc_feed":
                    StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<package><video><item>\n")
                        .Append("<rendition bitrate=\"450\" cdn=\"spike\" duration=\"").Append(duration).Append("\" height=\"360\" type=\"video/x-flv\" width=\"640\"><src>")
                        .Append(MediaUrl("www.spike.com", Name, v, ".flv")).Append("</src></rendition>\n");
                    if (IsHd(v))
                    {
                        xml.Append("<rendition bitrate=\"1800\" duration=\"").Append(duration).Append("\" height=\"720\" width=\"1280\" type=\"video/mp4\"><src>")
                            .Append(MediaUrl("www.spike.com", Name, v, ".mp4")).Append("</src></rendition>\n");
                    }
                    return PortalResponse.Xml(xml.Append("</item></video></package>").ToString());
                default:
                    return null;
            }
        }
    }
}
