// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for Metacafe
// (www.metacafe.com): the topic search pages and the watch pages whose flashvars name the media
// bytes and their access key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class MetacafePortal : Portal
    {
        private const int PageSize = 2;

        private static readonly Regex SearchPath = new Regex(@"^/f/topics/(?<term>[^/]+)/all/page-(?<page>\d+)/?$");
        private static readonly Regex WatchPath = new Regex(@"^/watch/(?<id>\d+)/[^/]*/?$");

        public override string Name
        {
            get { return "Metacafe"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.metacafe.com", "metacafe.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            Match m = SearchPath.Match(request.Path);
            if (m.Success)
            {
                return SearchPage(request.Host, SearchHits(catalogue, m), PathPage(m));
            }
            m = WatchPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Html(WatchPage(request.Host, v));
            }
            return null;
        }

        private PortalResponse SearchPage(string host, IList<Video> hits, int page)
        {
            StringBuilder html = new StringBuilder("<html><head><title>Metacafe topics</title></head><body><ul id=\"Catalog\">\n");
            foreach (Video v in Catalogue.Page(hits, page - 1, PageSize))
            {
                html.Append("<li class=\"Item\"><a href=\"/watch/").Append(v.Id).Append("/").Append(Slug(v.Title, false)).Append("/\" title=\"").Append(WebUtility.HtmlEncode(v.Title))
                    .Append("\" class=\"ItemThumb T-").Append(v.Id).Append("\"><img src=\"").Append(MediaUrl(host, Name, v, ".jpg")).Append("\" alt=\"\">")
                    .Append("<span>").Append(v.DurationText).Append("</span></a></li>\n");
            }
            html.Append("</ul></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string WatchPage(string host, Video v)
        {
            string media = "{\"MP4\":{\"flv\":false,\"w\":640,\"h\":360,\"mediaURL\":\"" + MediaUrl(host, Name, v, ".mp4").Replace("/", "\\/")
                + "\",\"key\":\"" + Key(v) + "\"}}";
            string category = v.Tags.Length > 0 ? CultureInfo.InvariantCulture.TextInfo.ToTitleCase(v.Tags[0]) : "Videos";
            return "<html><head><title>" + WebUtility.HtmlEncode(v.Title) + " - Video</title>\n"
                + "<meta name=\"title\" content=\"" + WebUtility.HtmlEncode(v.Title) + "\" />\n"
                + "<meta name=\"keywords\" content=\"" + WebUtility.HtmlEncode(string.Join(",", v.Tags)) + "\" />\n"
                + "<link rel=\"image_src\" href=\"" + MediaUrl(host, Name, v, ".jpg") + "\" />\n</head><body>\n"
                + "<div id=\"Desc\"><p><p>" + WebUtility.HtmlEncode(v.Description) + "</p></p></div>\n"
                + "<ul><li>By <a class=\"ga SubmitterClick\" href=\"/channels/" + Uri.EscapeDataString(v.Uploader) + "/\" title=\"" + WebUtility.HtmlEncode(v.Uploader) + "\">" + WebUtility.HtmlEncode(v.Uploader) + "</a></li>\n"
                + "<a href=\"/topics/" + Uri.EscapeDataString(category.ToLowerInvariant()) + "/\" class=\"ga CategoryClick\" title=\"" + category + "\">" + category + "</a>"
                + "<li><strong>Views:</strong> " + v.Views.ToString("N0", CultureInfo.InvariantCulture) + " &nbsp;|&nbsp; <strong>Added:</strong> "
                + v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture) + "</li></ul>\n"
                + "<object><param id=\"flashVars\" name=\"flashvars\" value=\"mediaData=" + Uri.EscapeDataString(media) + "\" /></object>\n</body></html>";
        }

        /// <summary>The access key the media address carries (__gda__), derived from the entry.</summary>
        private static string Key(Video v)
        {
            // The key here is the first 8 bytes of an MD5 over "metacafe:", the id, ":" and the
            // title, written as 16 lowercase hex digits, so it never changes for an entry; the
            // real site hands out its key rather than deriving it from the entry.
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes("metacafe:" + v.Id + ":" + v.Title));
                return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
