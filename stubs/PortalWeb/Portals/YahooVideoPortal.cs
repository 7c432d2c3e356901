// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for Yahoo!
// Video: the search pages and video pages on video.yahoo.com, and the media REST service on
// cosmos.bcst.yahoo.com (pops;id=...: the thumbnail feed, and the stream feed whose host and path
// point at the media bytes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Serves search and video pages on video.yahoo.com, and the pops REST service on the media
    /// host. The pops arguments are the semicolon-separated name=value pairs after "pops;", and
    /// their names are matched without regard to case. Each search page lists two hits and links to
    /// page paths that end in the id and the tracking segments, which the video path pattern
    /// accepts. With element=stream, pops splits the media address at the first slash after the
    /// scheme into url and path. It gives the MP4 when a tech list lacks flv and the FLV otherwise,
    /// and bw defaults to 700. Without element=stream it gives the thumbnail feed, and an unknown
    /// id gives null.
    /// </summary>
    public sealed class YahooVideoPortal : Portal
    {
        private const int PageSize = 2;
        private const string MediaHost = "cosmos.bcst.yahoo.com";

        private static readonly Regex VideoPath = new Regex(@"^/video/[a-z-]*-(?<id>\d+)\.html(;.*)?$");
        private static readonly Regex PopsPath = new Regex(@"^/rest/v2/pops;(?<args>.*)$");

        public override string Name
        {
            get { return "YahooVideo"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "video.yahoo.com", MediaHost }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Host == MediaHost)
            {
                Match pops = PopsPath.Match(request.Path);
                return pops.Success ? Pops(catalogue, ParseArguments(pops.Groups["args"].Value)) : null;
            }
            if (request.Path == "/search/" || request.Path == "/search")
            {
                int page;
                if (!TryPage(request, out page))
                {
                    return null;
                }
                return SearchPage(request.Host, catalogue.Search(Name, request.Query["q"] ?? string.Empty), page);
            }
            Match m = VideoPath.Match(request.Path);
            if (m.Success)
            {
                Video v = catalogue.Find(Name, m.Groups["id"].Value);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            return null;
        }

        /// <summary>"id=1;cb=2;tech=flv,mp4" (the REST service's matrix parameters).</summary>
        private static Dictionary<string, string> ParseArguments(string text)
        {
            Dictionary<string, string> arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in text.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    arguments[PortalRequest.Decode(pair.Substring(0, eq))] = PortalRequest.Decode(pair.Substring(eq + 1));
                }
            }
            return arguments;
        }

        private PortalResponse SearchPage(string host, IList<Video> hits, int page)
        {
            StringBuilder html = new StringBuilder("<html><head><title>Yahoo! Video Search</title></head><body><ul class=\"results\">\n");
            foreach (Video v in Catalogue.Page(hits, page - 1, PageSize))
            {
                html.Append("<li><div class=\"v-").Append(v.Id).Append("\"><div class=\"thumb\"><a href=\"").Append(PagePath(v)).Append("\">")
                    .Append("<img src=\"\" style=\"background-image:url('").Append(MediaUrl(MediaHost, Name, v, ".jpg")).Append("')\" alt=\"\"></a></div>")
                    .Append("<h3><a href=\"").Append(PagePath(v)).Append("\">").Append(WebUtility.HtmlEncode(v.Title)).Append("</a></h3>")
                    .Append("<p class=\"date\">").Append(v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture)).Append("</p>")
                    .Append("<p class=\"stats\">").Append(v.DurationText).Append(" | <span class=\"views\">").Append(v.Views.ToString("N0", CultureInfo.InvariantCulture)).Append("</span> views</p>")
                    .Append("<p class=\"description\">").Append(WebUtility.HtmlEncode(v.Description)).Append("</p></div></li>\n");
            }
            html.Append("</ul></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>/video/title-words-ID.html with the tracking parameters the portal appends.</summary>
        private static string PagePath(Video v)
        {
            return "/video/" + Slug(v.Title, false) + "-" + v.Id + ".html"
                + ";_ylt=Av" + v.Id + ";_ylu=X3oDMTBy" + v.Id + ";_ylg=X3oDMTE0;_ylv=3";
        }

        private static string VideoPage(Video v)
        {
            return "<html><head><title>" + WebUtility.HtmlEncode(v.Title) + " - Yahoo! Video</title></head><body>\n<ul>"
                + "<li class=\"current\"><div class=\"item\"><h3>" + WebUtility.HtmlEncode(v.Title) + "</h3>"
                + "<p class=\"stats\">" + v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture) + " - " + v.DurationText
                + " | <span class=\"viewcount\"><span class=\"views\">" + v.Views.ToString("N0", CultureInfo.InvariantCulture) + "</span> views</span></p>"
                + "<p class=\"description\">" + WebUtility.HtmlEncode(v.Description) + "</p></div></li></ul>\n"
                + "<div class=\"network-provider-title\">" + WebUtility.HtmlEncode(v.Uploader) + "</div>\n</body></html>";
        }

        /// <summary>element=stream gives the stream for the bandwidth and techniques asked; otherwise the media feed with the thumbnail.</summary>
        private PortalResponse Pops(Catalogue catalogue, Dictionary<string, string> arguments)
        {
            string id;
            Video v = arguments.TryGetValue("id", out id) ? catalogue.Find(Name, id) : null;
            if (v == null)
            {
                return null;
            }
            string head = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><item>\n<title>" + WebUtility.HtmlEncode(v.Title) + "</title>\n";
            string element;
            if (arguments.TryGetValue("element", out element) && element == "stream")
            {
                string tech, bandwidth;
                string extension = arguments.TryGetValue("tech", out tech) && Array.IndexOf(tech.Split(','), "flv") < 0 ? ".mp4" : ".flv";
                if (!arguments.TryGetValue("bw", out bandwidth))
                {
                    bandwidth = "700";
                }
                string media = MediaUrl(MediaHost, Name, v, extension);
                int split = media.IndexOf('/', "http://".Length);
                return PortalResponse.Xml(head + "<media:content url=\"" + media.Substring(0, split) + "\" path=\"" + media.Substring(split + 1)
                    + "\" type=\"" + (extension == ".flv" ? "video/x-flv" : "video/mp4") + "\" medium=\"video\" expression=\"full\" bitrate=\"" + WebUtility.HtmlEncode(bandwidth)
                    + "\" duration=\"" + v.Duration.ToString(CultureInfo.InvariantCulture) + "\" height=\"360\" width=\"640\"/>\n</item></channel></rss>");
            }
            return PortalResponse.Xml(head + "<media:content medium=\"image\" url=\"" + MediaUrl(MediaHost, Name, v, ".jpg") + "\" name=\"" + WebUtility.HtmlEncode(v.Title)
                + "\" fileSize=\"0\" height=\"360\" width=\"640\"/>\n</item></channel></rss>");
        }
    }
}
