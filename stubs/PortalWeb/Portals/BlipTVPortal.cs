// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for blip.tv:
// the episode search pages and the episode feed (/rss/flash/ID) whose media:content lines point
// at the media bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class BlipTVPortal : Portal
    {
        /// <summary>
        /// A search page here holds at most two episodes, a fixed size that no query argument
        /// changes; a live blip.tv results page lists far more episodes per page.
        /// </summary>
        private const int PageSize = 2;

        private static readonly Regex FeedPath = new Regex(@"^/rss/flash/(?<id>\d+)/?$");

        public override string Name
        {
            get { return "BlipTV"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "blip.tv", "www.blip.tv" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/search/get_episode_results")
            {
                int page;
                if (!TryPage(request, out page))
                {
                    return null;
                }
                return SearchPage(request.Host, catalogue.Search(Name, request.Query["q"] ?? string.Empty), page);
            }
            Match m = FeedPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Xml(Feed(request.Host, v));
            }
            return null;
        }

        private PortalResponse SearchPage(string host, IList<Video> hits, int page)
        {
            StringBuilder html = new StringBuilder("<ul class=\"EpisodeList\">\n");
            foreach (Video v in Catalogue.Page(hits, page - 1, PageSize))
            {
                string user = WebUtility.HtmlEncode(v.Uploader);
                html.Append("<li><div class=\"EpisodeCard\" data-episode=\"").Append(v.Id).Append("\"><!-- episode card --><a class=\"EpisodeThumb\" href=\"").Append(PagePath(v)).Append("\">")
                    .Append("<span class=\"Duration\">").Append(v.DurationText).Append("</span><img src=\"").Append(MediaUrl(host, Name, v, ".jpg")).Append("\" alt=\"\"></a>")
                    .Append("<div class=\"EpisodeInfo\"><a href=\"/").Append(Uri.EscapeDataString(v.Uploader)).Append("\"><img src=\"").Append(MediaUrl(host, Name, v, ".jpg")).Append("\" alt=\"\"></a>")
                    .Append("<div><div><h3 title=\"").Append(WebUtility.HtmlEncode(v.Title)).Append("\"><a href=\"").Append(PagePath(v)).Append("\">").Append(WebUtility.HtmlEncode(v.Title)).Append("</a></h3>")
                    .Append("<h4><a href=\"/").Append(Uri.EscapeDataString(v.Uploader)).Append("\">").Append(user).Append("</a></h4>")
                    .Append("<div class=\"Date\">").Append(v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture)).Append("</div>")
                    .Append("<div class=\"Description\"><p>").Append(WebUtility.HtmlEncode(v.Description)).Append("</p></div></div></div></div></div></li>\n");
            }
            html.Append("</ul>");
            return PortalResponse.Html(html.ToString());
        }

        private string Feed(string host, Video v)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n")
                .Append("<rss version=\"2.0\" xmlns:blip=\"http://blip.tv/dtd/blip/1.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>blip.tv</title>\n")
                .Append("<item><guid isPermaLink=\"false\">").Append(EpisodeGuid(v)).Append("</guid><link>http://").Append(host).Append(PagePath(v)).Append("</link>")
                .Append("<title>").Append(WebUtility.HtmlEncode(v.Title)).Append("</title><blip:user>").Append(WebUtility.HtmlEncode(v.Uploader)).Append("</blip:user>")
                .Append("<blip:puredescription>").Append(WebUtility.HtmlEncode(v.Description)).Append("</blip:puredescription>")
                .Append("<pubDate>").Append(v.Date.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture)).Append(" +0000</pubDate>")
                .Append("<media:keywords>").Append(WebUtility.HtmlEncode(string.Join(", ", v.Tags))).Append("</media:keywords>")
                .Append("<media:thumbnail url=\"").Append(MediaUrl(host, Name, v, ".jpg")).Append("\"/>\n")
                .Append("<media:content url=\"").Append(MediaUrl(host, Name, v, ".flv")).Append("\" type=\"video/x-flv\" height=\"360\" width=\"640\"/>\n");
            if (IsHd(v))
            {
                xml.Append("<media:content url=\"").Append(MediaUrl(host, Name, v, ".mp4")).Append("\" type=\"video/mp4\" height=\"720\" width=\"1280\"/>\n");
            }
            return xml.Append("</item></channel></rss>").ToString();
        }

        /// <summary>/user/title-words-ID: the parser takes the ID from the digits after the last '-'.</summary>
        private static string PagePath(Video v)
        {
            return "/" + Uri.EscapeDataString(v.Uploader) + "/" + Slug(v.Title, false) + "-" + v.Id;
        }

        private static string EpisodeGuid(Video v)
        {
            return "episode-" + v.Id;
        }
    }
}
