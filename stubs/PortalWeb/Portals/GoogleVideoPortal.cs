// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for Google
// Video: the video search on www.google.com (one page of up to num results), the videoplay pages
// on video.google.com / video.google.de whose player address points at the media bytes, and the
// filmstrip pages with the freeze frames. Doc ids are "-" + the catalogue id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class GoogleVideoPortal : Portal
    {
        private const int DefaultResults = 10;
        private const int FreezeFrames = 5;

        public override string Name
        {
            get { return "GoogleVideo"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.google.com", "video.google.com", "video.google.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Host == "www.google.com")
            {
                return request.Path == "/search" && request.Query["tbm"] == "vid" ? SearchPage(request, catalogue) : null;
            }
            Video v = ByDocId(catalogue, request.Query["docid"]);
            if (v == null)
            {
                return null;
            }
            if (request.Path == "/videoplay")
            {
                return PortalResponse.Html(VideoPage(request.Host, v));
            }
            if (request.Path == "/filmstrip")
            {
                int duration;
                return int.TryParse(request.Query["dur"], NumberStyles.None, CultureInfo.InvariantCulture, out duration)
                    ? PortalResponse.Html(Filmstrip(request.Host, v, duration)) : null;
            }
            return null;
        }

        private Video ByDocId(Catalogue catalogue, string docId)
        {
            if (string.IsNullOrEmpty(docId) || !docId.StartsWith("-"))
            {
                return null;
            }
            return catalogue.Find(Name, docId.Substring(1));
        }

        /// <summary>q is "TERM site:google.com"; start (0-based offset) and num page the hits.</summary>
        private PortalResponse SearchPage(PortalRequest request, Catalogue catalogue)
        {
            string query = request.Query["q"] ?? string.Empty;
            // The site: operator is cut out of the query and never applied, so it does not narrow
            // the hits as it does on real Google search, where it keeps only results from the
            // named site.
            string term = Regex.Replace(query, @"\s*site:\S+\s*", " ").Trim();
            int start, num;
            if (!int.TryParse(request.Query["start"] ?? "0", NumberStyles.None, CultureInfo.InvariantCulture, out start)
                || !int.TryParse(request.Query["num"] ?? DefaultResults.ToString(CultureInfo.InvariantCulture), NumberStyles.None, CultureInfo.InvariantCulture, out num))
            {
                return null;
            }
            string[] words = term.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder html = new StringBuilder("<html><head><title>").Append(WebUtility.HtmlEncode(query)).Append(" - Google Search</title></head><body><ol>\n");
            foreach (Video v in catalogue.Search(Name, term).Skip(start).Take(num))
            {
                string page = "http://video.google.com/videoplay?docid=-" + v.Id;
                html.Append("<li class=\"g\"><table><tr><td><table><tr><td><a href=\"/url?q=").Append(Uri.EscapeDataString(page)).Append("\">")
                    .Append("<img src=\"").Append(WebUtility.HtmlEncode(MediaUrl("video.google.com", Name, v, ".jpg"))).Append("\" alt=\"\"></a></td>")
                    .Append("<td><a href=\"/url?q=").Append(Uri.EscapeDataString(page)).Append("\">").Append(Highlight(v.Title, words)).Append("</a><br>")
                    .Append("<span class=\"f\">").Append(v.DurationText).Append(" - ").Append(v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture)).Append("</span><br>")
                    .Append(Highlight(v.Description, words)).Append("<br><cite>video.google.com</cite></td></tr></table></td></tr></table></li>\n");
            }
            html.Append("</ol></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>The words of the term in bold, as the result list shows them.</summary>
        private static string Highlight(string text, string[] words)
        {
            string html = WebUtility.HtmlEncode(text);
            foreach (string word in words)
            {
                html = Regex.Replace(html, @"\b" + Regex.Escape(WebUtility.HtmlEncode(word)) + @"\b", "<em>$0</em>", RegexOptions.IgnoreCase);
            }
            return html;
        }

        private string VideoPage(string host, Video v)
        {
            string docId = "-" + v.Id;
            return "<html><head><title>" + WebUtility.HtmlEncode(v.Title) + "</title></head><body>\n"
                + "<div class=\"title\" id=video-title>" + WebUtility.HtmlEncode(v.Title) + "</div>"
                + "<span class=date id=video-date>" + v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture) + "</span>"
                + "<span id=video-description>" + WebUtility.HtmlEncode(v.Description) + "</span>"
                + "<span class=duration id=video-duration>" + v.DurationText + "&nbsp;min</span>\n"
                + "<script>var strip = {filmstrip_url:'/filmstrip?docid=" + docId + "', duration:'" + v.Duration.ToString(CultureInfo.InvariantCulture) + "',};\n"
                + "var player = '/googleplayer.swf?videoUrl\\x3d" + Uri.EscapeDataString(MediaUrl(host, Name, v, ".flv"))
                + "\\x26thumbnailUrl\\x3d" + Uri.EscapeDataString(MediaUrl(host, Name, v, ".jpg")) + "\\x26docid\\x3d" + docId + "';</script>\n</body></html>";
        }

        /// <summary>Frames spread evenly over the given duration.</summary>
        private string Filmstrip(string host, Video v, int duration)
        {
            StringBuilder html = new StringBuilder("<html><body>\n");
            for (int i = 0; i < FreezeFrames; i++)
            {
                int second = duration * i / FreezeFrames;
                html.Append("<div class=frame seconds=").Append(second).Append("><div><img src=").Append(MediaUrl(host, Name, v, ".jpg")).Append("?t=").Append(second)
                    .Append("></div><div>").Append(second / 60).Append(":").Append((second % 60).ToString("00", CultureInfo.InvariantCulture)).Append("</div></div>\n");
            }
            return html.Append("</body></html>").ToString();
        }
    }
}
