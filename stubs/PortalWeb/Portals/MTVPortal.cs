// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for MTV: the
// search pages, video pages and mediaGen rendition lists of www.mtv.com, rendered from the
// catalogue in the shapes MTVParser reads.
using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace PortalWeb
{
    public sealed class MTVPortal : Portal
    {
        private const string BaseHost = "www.mtv.com";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "MTV"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.mtv.com", "mtv.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/search/video/")
            {
                return Search(request, catalogue);
            }
            if (request.Path == "/player/includes/mediaGen.jhtml")
            {
                Video video = catalogue.Find(Name, request.Query["vid"] ?? string.Empty);
                return video == null ? null : MediaGen(video);
            }
            // /videos/{slug}/{id}/
            string[] parts = request.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 3 && parts[0] == "videos")
            {
                Video video = catalogue.Find(Name, PortalRequest.Decode(parts[2]));
                return video == null ? null : VideoPage(video);
            }
            // Any path other than search, mediaGen and /videos/{slug}/{id}/ gets null here, unlike
            // the real site, which serves many more pages.
            return null;
        }

        /// <summary>/search/video/?q=T&amp;page=N (1-based): one result item per line, absolute video links.</summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["q"] ?? string.Empty;
            int page = QueryNumber(request, "page", 1);
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>MTV Video Search</title></head><body>\n<ul class=\"search-results\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize))
            {
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<li class=\"result\"><div class=\"thumb\"><a href=\"{0}\"><span class=\"img\"><img title=\"{1}\" alt=\"{1}\" src=\"{2}\"></span></a></div>"
                    + "<div class=\"meta\"><div class=\"title\"><a href=\"{0}\">{1}</a></div><p class=\"info\"><span>Added <em>{3}</em></span><span>Views <em>{4:N0}</em></span></p></div></li>\n",
                    VideoUrl(v), WebUtility.HtmlEncode(v.Title), MediaUrl(BaseHost, Name, v, ".jpg"),
                    v.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), v.Views);
            }
            html.Append("</ul>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>/videos/{slug}/{id}/: the meta tags and the player's video id.</summary>
        private PortalResponse VideoPage(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(v.Title)).Append(" | MTV</title>\n");
            html.Append("<meta name=\"mtvn_title\" content=\"").Append(WebUtility.HtmlEncode(v.Title)).Append("\" />\n");
            html.Append("<meta name=\"thumbnail\" content=\"").Append(MediaUrl(BaseHost, Name, v, ".jpg")).Append("\" />\n");
            html.Append("<meta name=\"mtvn_date\" content=\"").Append(v.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)).Append("\"/>\n");
            html.Append("<meta name=\"mtvn_views\" content=\"").Append(v.Views.ToString(CultureInfo.InvariantCulture)).Append("\"/>\n");
            html.Append("</head><body>\n<script type=\"text/javascript\">MTVN.Player.vid = ").Append(v.Id).Append(";</script>\n");
            html.Append("<p>").Append(WebUtility.HtmlEncode(v.Description)).Append("</p>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>mediaGen.jhtml?vid=X: the renditions of the video, one per line.</summary>
        private PortalResponse MediaGen(Video v)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<package version=\"1.0\">\n<video>\n<item>\n");
            // Every video gets the same two renditions here, a 640x360 MP4 at bitrate 1200 and a
            // 384x216 FLV at 450, both pointing at this server's media addresses, whereas the real
            // mediaGen list names the encodings made for that video.
            xml.AppendFormat("<rendition cdn=\"stand-in\" duration=\"{0}\" width=\"640\" height=\"360\" type=\"video/mp4\" bitrate=\"1200\"><src>{1}</src></rendition>\n",
                v.Duration, MediaUrl(BaseHost, Name, v, ".mp4"));
            xml.AppendFormat("<rendition cdn=\"stand-in\" duration=\"{0}\" width=\"384\" height=\"216\" type=\"video/x-flv\" bitrate=\"450\"><src>{1}</src></rendition>\n",
                v.Duration, MediaUrl(BaseHost, Name, v, ".flv"));
            xml.Append("</item>\n</video>\n</package>");
            return PortalResponse.Xml(xml.ToString());
        }

        private static string VideoUrl(Video v)
        {
            return "http://" + BaseHost + "/videos/" + Slug(v.Title, true) + "/" + Uri.EscapeDataString(v.Id) + "/";
        }
    }
}
