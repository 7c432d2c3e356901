// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for Dailymotion
// (www.dailymotion.com): the search pages (all videos or HD only) and the video pages with the
// player's sequence data pointing at the media bytes. Video ids are "x" + the catalogue id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class DailymotionPortal : Portal
    {
        /// <summary>
        /// Two hits a page in this stub, where the real search pages list many more per page.
        /// </summary>
        private const int PageSize = 2;

        private static readonly Regex SearchPath = new Regex(@"^/relevance/(?<hd>hd/)?search/(?<term>[^/]+)/(?<page>\d+)/?$");
        private static readonly Regex VideoPath = new Regex(@"^/video/x(?<id>\d+)(_[^/]*)?/?$");

        public override string Name
        {
            get { return "Dailymotion"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.dailymotion.com", "dailymotion.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            Match m = SearchPath.Match(request.Path);
            if (m.Success)
            {
                IList<Video> hits = SearchHits(catalogue, m);
                if (m.Groups["hd"].Success)
                {
                    hits = hits.Where(IsHd).ToList();
                }
                return SearchPage(request.Host, hits, PathPage(m));
            }
            m = VideoPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Html(VideoPage(request.Host, v));
            }
            return null;
        }

        private PortalResponse SearchPage(string host, IList<Video> hits, int page)
        {
            StringBuilder html = new StringBuilder("<html><head><title>Dailymotion search</title></head><body>\n");
            foreach (Video v in Catalogue.Page(hits, page - 1, PageSize))
            {
                string title = WebUtility.HtmlEncode(v.Title);
                html.Append("<div class=\"video\"><div class=\"preview\"><a class=\"preview_link\" id=\"video_x").Append(v.Id).Append("\" href=\"/video/x").Append(v.Id).Append("_").Append(Slug(v.Title, false)).Append("\">")
                    .Append("<img src=\"\" data-lg=\"\" data-src=\"").Append(MediaUrl(host, Name, v, ".jpg")).Append("\" alt=\"").Append(title).Append("\">")
                    .Append("<span class=\"play\"></span></a><div></div><div class=\"duration\">").Append(Clock(v.Duration)).Append("</div></div>")
                    .Append("<h3><a>").Append(title).Append("</a><span>").Append(IsHd(v) ? "<span class=\"hd_logo\"></span>" : string.Empty).Append("</span></h3>")
                    .Append("<div><div class=\"description\">").Append(WebUtility.HtmlEncode(v.Description)).Append("</div></div>")
                    .Append("<div><div><div><div><div></div></div></div><div><b>").Append(v.Views.ToString("N0", CultureInfo.InvariantCulture)).Append("</b> views</div></div>")
                    .Append("<div><span>by</span><span><span></span></span><a>").Append(WebUtility.HtmlEncode(v.Uploader)).Append("</a></div>")
                    .Append("<div>").Append(v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture)).Append("</div></div></div>\n");
            }
            html.Append("</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string VideoPage(string host, Video v)
        {
            StringBuilder sequence = new StringBuilder("{\"sdURL\":\"").Append(JsonUrl(MediaUrl(host, Name, v, ".flv"))).Append("\"");
            if (IsHd(v))
            {
                sequence.Append(",\"hdURL\":\"").Append(JsonUrl(MediaUrl(host, Name, v, ".mp4"))).Append("\"");
            }
            sequence.Append("}");
            return "<html><head><title>" + WebUtility.HtmlEncode(v.Title) + "</title>\n"
                + "<meta property=\"og:title\" content=\"" + WebUtility.HtmlEncode(v.Title) + "\" />\n"
                + "<meta property=\"og:image\" content=\"" + MediaUrl(host, Name, v, ".jpg") + "\" />\n"
                + "<meta name=\"keywords\" content=\"" + WebUtility.HtmlEncode(string.Join(",", v.Tags)) + "\" />\n"
                + "<meta name=\"description\" lang=\"en\" content=\"" + WebUtility.HtmlEncode(v.Description) + "\" />\n</head><body>\n"
                + "<div class=\"user_container\"><a href=\"/" + Uri.EscapeDataString(v.Uploader) + "\"><img alt=\"" + WebUtility.HtmlEncode(v.Uploader) + "\" src=\"" + MediaUrl(host, Name, v, ".jpg") + "\" /></a></div>\n"
                + "<b class=\"video_views_value\">" + v.Views.ToString("N0", CultureInfo.InvariantCulture) + "</b>\n"
                + "<script>var player = new Player(\"player\");\nplayer.addVariable(\"sequence\", \"" + Uri.EscapeDataString(sequence.ToString()) + "\");\n</script>\n</body></html>";
        }

        /// <summary>A URL as the player's JSON writes it: slashes escaped.</summary>
        private static string JsonUrl(string url)
        {
            return url.Replace("/", "\\/");
        }
    }
}
