// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for MySpace
// video: the search pages of vids.myspace.com, its video pages and the RSS answer of
// mediaservices.myspace.com, all rendered from the catalogue in the shapes MySpaceParser reads.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class MySpacePortal : Portal
    {
        private const string BaseHost = "vids.myspace.com";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "MySpace"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "vids.myspace.com", "www.myspace.com", "myspace.com", "mediaservices.myspace.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Host == "mediaservices.myspace.com")
            {
                return request.Path == "/services/rss.ashx" ? Rss(request, catalogue) : null;
            }
            if (request.Path == "/search/videos")
            {
                return Search(request, catalogue);
            }
            // /video/{uploader}/{slug}/{id}
            string[] parts = request.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 4 && parts[0] == "video")
            {
                Video video = catalogue.Find(Name, PortalRequest.Decode(parts[3]));
                return video == null ? null : VideoPage(video);
            }
            return null;
        }

        /// <summary>/search/videos?q=T&amp;page=N (1-based): one result row per line, the matched words marked.</summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["q"] ?? string.Empty;
            int page = QueryNumber(request, "page", 1);
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>MySpace Video Search</title></head><body>\n<ul class=\"results\">\n");
            int row = 0;
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize))
            {
                string href = VideoPath(v);
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<li class=\"videoRow\" data-row=\"{0}\" data-id=\"{1}\"><div class=\"thumb\"><a href=\"{2}\"><span class=\"play\"></span><img src=\"{3}\" alt=\"\"></a></div>"
                    + "<ul class=\"info\"><li class=\"title\"><a href=\"{2}\">{4}</a></li><li class=\"by\">by <a href=\"/{5}\">{6}</a></li><li class=\"plays\">{7:N0} plays</li></ul></li>\n",
                    row++, WebUtility.HtmlEncode(v.Id), href, MediaUrl(BaseHost, Name, v, ".jpg"), Mark(v.Title, term),
                    Uri.EscapeDataString(v.Uploader), WebUtility.HtmlEncode(v.Uploader), v.Views);
            }
            html.Append("</ul>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>The video page names both ids (m = the video, mr = its media record) in the video_src link.</summary>
        private PortalResponse VideoPage(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(v.Title)).Append(" - MySpace Video</title>\n");
            html.AppendFormat("<link rel=\"video_src\" href=\"http://mediaservices.myspace.com/services/media/embed.aspx/m={0},mr={1},t=1\" />\n", v.Id, MediaRecord(v));
            html.Append("</head><body><h1>").Append(WebUtility.HtmlEncode(v.Title)).Append("</h1>\n<p>").Append(WebUtility.HtmlEncode(v.Description)).Append("</p></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>
        /// rss.ashx?type=video&amp;videoID=M&amp;el=...videoId%3DMR: the item of video M when MR is its media
        /// record, else an item with a statusMsg (the video is gone).
        /// </summary>
        private PortalResponse Rss(PortalRequest request, Catalogue catalogue)
        {
            Video v = catalogue.Find(Name, request.Query["videoID"] ?? string.Empty);
            Match record = Regex.Match(request.Query["el"] ?? string.Empty, @"[?&]videoId=(?<Record>[^&]*)", RegexOptions.IgnoreCase);
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\" xmlns:myspace=\"http://myspace.com/\"><channel><title>MySpace Video</title>");
            if (v == null || !record.Success || record.Groups["Record"].Value != MediaRecord(v))
            {
                xml.Append("<item><statusMsg>This video is no longer available.</statusMsg></item>");
            }
            else
            {
                xml.Append("<item><title>").Append(XmlEsc(v.Title)).Append("</title>");
                xml.Append("<pubDate>").Append(v.Date.ToString("r", CultureInfo.InvariantCulture)).Append("</pubDate>");
                xml.Append("<myspace:artistName>").Append(XmlEsc(v.Uploader)).Append("</myspace:artistName>");
                xml.Append("<myspace:videoplays>").Append(v.Views.ToString(CultureInfo.InvariantCulture)).Append("</myspace:videoplays>");
                xml.Append("<myspace:videoratings>").Append(Rating(v)).Append("</myspace:videoratings>");
                xml.AppendFormat("<media:content url=\"{0}?v={1}\" type=\"video/x-flv\" duration=\"{2}\">", MediaUrl(BaseHost, Name, v, ".flv"), MediaRecord(v), v.Duration);
                xml.Append("<media:title>").Append(XmlEsc(v.Title)).Append("</media:title>");
                xml.Append("<media:description>").Append(XmlEsc(v.Description)).Append("</media:description>");
                xml.AppendFormat("<media:thumbnail url=\"{0}\"/>", MediaUrl(BaseHost, Name, v, ".jpg"));
                xml.Append("</media:content></item>");
            }
            xml.Append("</channel></rss>");
            return PortalResponse.Xml(xml.ToString());
        }

        private static string VideoPath(Video v)
        {
            return "/video/" + Uri.EscapeDataString(v.Uploader) + "/" + Slug(v.Title, true) + "/" + Uri.EscapeDataString(v.Id);
        }

        /// <summary>The media record number of an entry: derived from its id.</summary>
        private static string MediaRecord(Video v)
        {
            // The record number here is a hash of the id, with each char folded in as sum*31+c
            // modulo 900000 and then offset by 100000, so it always has six digits: id "7" ('7' is
            // 55) gives 100055. On the real site a media record has an id of its own, not one
            // computed from the video id.
            int sum = 0;
            foreach (char c in v.Id)
            {
                sum = (sum * 31 + c) % 900000;
            }
            return (100000 + sum).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>1 to 5 stars, derived from the entry's views.</summary>
        private static string Rating(Video v)
        {
            // The stars here come from the view count alone, as 1 + Views % 5, so 12 views give 3;
            // on the real site they come from viewers' ratings.
            return (1 + v.Views % 5).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The title, HTML-encoded, with every word of the term wrapped in &lt;mark&gt; as the portal highlights hits.</summary>
        private static string Mark(string title, string term)
        {
            string[] words = term.Split(new[] { ' ', '\t', '+' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => w.All(char.IsLetterOrDigit)).Select(Regex.Escape).ToArray();
            if (words.Length == 0)
            {
                return WebUtility.HtmlEncode(title);
            }
            StringBuilder marked = new StringBuilder();
            int at = 0;
            foreach (Match m in Regex.Matches(title, string.Join("|", words), RegexOptions.IgnoreCase))
            {
                marked.Append(WebUtility.HtmlEncode(title.Substring(at, m.Index - at)));
                marked.Append("<mark>").Append(WebUtility.HtmlEncode(m.Value)).Append("</mark>");
                at = m.Index + m.Length;
            }
            marked.Append(WebUtility.HtmlEncode(title.Substring(at)));
            return marked.ToString();
        }

        private static string XmlEsc(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
