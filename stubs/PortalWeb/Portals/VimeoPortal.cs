// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for Vimeo
// (www.vimeo.com): the home page with the search token, the search pages, the clip XML
// (/moogaloop/load), the video page and the play address that redirects to the media bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Serves a home page with a random token that is created once per process. Search paths must
    /// carry the token's first eight characters in the st segment, or they get a 403, and each
    /// search page lists two hits. A clip's load XML carries a SHA1 signature over the token, the
    /// id and an expiry one hour ahead. The play path must send that signature back before its
    /// expiry, and then it redirects to the MP4 for q=hd on an HD video or to the FLV for q=sd;
    /// anything else gives null. A plain numeric path gives the video page with its tags and date.
    /// </summary>
    public sealed class VimeoPortal : Portal
    {
        private const int PageSize = 2;

        /// <summary>The session's search token; the search address carries its first 8 characters.</summary>
        private static readonly string Token = Guid.NewGuid().ToString("N");

        private static readonly Regex SearchPath = new Regex(@"^/search/videos/search:(?<term>[^/]*)/st/(?<st>[^/]*)/page:(?<page>\d+)/sort:relevant/format:video/?$");
        private static readonly Regex LoadPath = new Regex(@"^/moogaloop/load/clip:(?<id>\d+)/?$");
        private static readonly Regex PlayPath = new Regex(@"^/moogaloop/play/clip:(?<id>\d+)/(?<sig>[^/]+)/(?<exp>\d+)/?$");
        private static readonly Regex VideoPath = new Regex(@"^/(?<id>\d+)/?$");

        public override string Name
        {
            get { return "Vimeo"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.vimeo.com", "vimeo.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/")
            {
                return PortalResponse.Html("<html><head><title>Vimeo</title></head><body>\n<form action=\"/search\">"
                    + "<input type=\"hidden\" id=\"search_token\" class=\"token\" name=\"token\" value=\"" + Token + "\" /></form>\n</body></html>");
            }
            Match m = SearchPath.Match(request.Path);
            if (m.Success)
            {
                if (m.Groups["st"].Value != Token.Substring(0, 8))
                {
                    PortalResponse forbidden = PortalResponse.Text("Forbidden", "text/plain; charset=utf-8");
                    forbidden.Status = 403;
                    return forbidden;
                }
                return SearchPage(request.Host, SearchHits(catalogue, m), PathPage(m));
            }
            m = LoadPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Xml(ClipXml(request.Host, v));
            }
            m = PlayPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                long expires = long.Parse(m.Groups["exp"].Value, CultureInfo.InvariantCulture);
                if (v == null || m.Groups["sig"].Value != Signature(v, expires) || expires < UnixNow())
                {
                    return null;
                }
                string quality = request.Query["q"];
                if (quality == "hd" && IsHd(v))
                {
                    return PortalResponse.Redirect(MediaUrl(request.Host, Name, v, ".mp4") + "?q=hd");
                }
                if (quality == "sd")
                {
                    return PortalResponse.Redirect(MediaUrl(request.Host, Name, v, ".flv") + "?q=sd");
                }
                return null;
            }
            m = VideoPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            return null;
        }

        private PortalResponse SearchPage(string host, IList<Video> hits, int page)
        {
            StringBuilder html = new StringBuilder("<html><head><title>Vimeo search</title></head><body>\n");
            foreach (Video v in Catalogue.Page(hits, page - 1, PageSize))
            {
                html.Append("<div class=\"clip\"><div class=\"date\">").Append(v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture)).Append("</div>")
                    .Append("<div class=\"title\"><a href=\"/").Append(v.Id).Append("\">").Append(WebUtility.HtmlEncode(v.Title)).Append("</a></div>")
                    .Append("<div class=\"player\"><div id=\"player_").Append(v.Id).Append("_1\" class=\"player\"><div><div><div class=\"thumb\" style=\"\" data-thumb=\"")
                    .Append(MediaUrl(host, Name, v, ".jpg")).Append("\"></div></div>")
                    .Append("<div><header><hgroup></hgroup></header><aside><button>like</button></aside></div>")
                    .Append("<div><button><canvas></canvas></button><div><div><canvas></canvas><div></div><div></div>")
                    .Append("<div><div><span>").Append(Clock(v.Duration)).Append("</span><div></div><div></div></div></div>")
                    .Append("<div><div><span>").Append(v.Views.ToString("N0", CultureInfo.InvariantCulture)).Append("</span><div></div><div></div></div></div></div>")
                    .Append("<div><canvas></canvas></div><div><button>").Append(IsHd(v) ? "HD" : string.Empty).Append("</button></div>")
                    .Append("<div><canvas></canvas></div></div></div><div></div><div></div></div></div></div>")
                    .Append("<div class=\"description\">").Append(WebUtility.HtmlEncode(v.Description)).Append("</div>")
                    .Append("<div class=\"user\"><div><img src=\"").Append(MediaUrl(host, Name, v, ".jpg")).Append("\" alt=\"\"><div><a>")
                    .Append(WebUtility.HtmlEncode(v.Uploader)).Append("</a><span></span></div></div></div>\n");
            }
            html.Append("</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string ClipXml(string host, Video v)
        {
            long expires = UnixNow() + 3600;
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<xml><video>"
                + "<caption>" + WebUtility.HtmlEncode(v.Title) + "</caption>"
                + "<duration>" + v.Duration.ToString(CultureInfo.InvariantCulture) + "</duration>"
                + "<thumbnail>" + MediaUrl(host, Name, v, ".jpg") + "</thumbnail>"
                + "<totalPlays>" + v.Views.ToString(CultureInfo.InvariantCulture) + "</totalPlays>"
                + "<uploader_display_name>" + WebUtility.HtmlEncode(v.Uploader) + "</uploader_display_name>"
                + "<isHD>" + (IsHd(v) ? "1" : "0") + "</isHD></video>\n"
                + "<request_signature>" + Signature(v, expires) + "</request_signature>"
                + "<request_signature_expires>" + expires.ToString(CultureInfo.InvariantCulture) + "</request_signature_expires>\n</xml>";
        }

        private static string VideoPage(Video v)
        {
            return "<html><head><title>" + WebUtility.HtmlEncode(v.Title) + " on Vimeo</title>\n"
                + "<meta name=\"keywords\" content=\"" + WebUtility.HtmlEncode(string.Join(",", v.Tags)) + "\" />\n</head><body>\n"
                + "<span id=\"clip-date\" style=\"\">" + v.Date.ToString("ddd, d MMM yyyy", CultureInfo.InvariantCulture) + "</span>\n"
                + "<div id=\"description\">" + WebUtility.HtmlEncode(v.Description) + "</div>\n</body></html>";
        }

        /// <summary>The play address is signed with the session token, the clip id and the expiry.</summary>
        private static string Signature(Video v, long expires)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Token + ":" + v.Id + ":" + expires.ToString(CultureInfo.InvariantCulture)));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private static long UnixNow()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
