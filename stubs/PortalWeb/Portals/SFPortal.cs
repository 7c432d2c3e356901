// Part of the stand-in portal web (stubs/PortalWeb): it plays the SF Videoportal for the SF parser,
// because no real portal can be reached here. Every page is rendered from the catalogue.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    /// <summary>
    /// Search list (page number from 1, 2 a page; the parser appends ";sort=re" to the term),
    /// video page and the compact segment JSON with the stream list.
    /// </summary>
    public sealed class SFPortal : Portal
    {
        private const string Host = "www.videoportal.sf.tv";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "SF"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.videoportal.sf.tv", "videoportal.sf.tv" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/suche")
            {
                return Search(request, catalogue);
            }
            if (request.Path == "/video")
            {
                Video v = FindById(catalogue, request.Query["id"]);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            Match json = Regex.Match(request.Path, @"^/cvis/segment/([^/]+)/\.json$");
            if (json.Success)
            {
                Video v = FindById(catalogue, json.Groups[1].Value);
                return v == null ? null : PortalResponse.Text(Segment(v), "application/json; charset=utf-8");
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            // "query=T;sort=re": the sort option rides in the value.
            string term = request.Query["query"] ?? string.Empty;
            int sort = term.IndexOf(';');
            if (sort >= 0)
            {
                term = term.Substring(0, sort);
            }
            int page = QueryNumber(request, "page", 0);
            StringBuilder html = new StringBuilder("<html><body><div class=\"results\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize))
            {
                string id = Id(v);
                html.Append("<div class=\"result_video_row\"><a class=\"preview\" href=\"/video?id=").Append(id).Append("\">")
                    .Append("<img src=\"http://").Append(Host).Append("/img/").Append(id).Append(".jpg\"><img src=\"/images/play.png\"></a>")
                    .Append("<div class=\"description_text\"><h3><a class=\"video_title\" href=\"/video?id=").Append(id).Append("\">").Append(Esc(v.Title)).Append("</a></h3>")
                    .Append("<p class=\"video_description\">").Append(Esc(v.Description)).Append("</p></div>")
                    .Append("<div class=\"info_block\"><span class=\"category\">").Append(Esc(v.Uploader)).Append("</span>")
                    .Append("<p class=\"duration\">").Append(v.DurationText).Append("</p>")
                    .Append("<div class=\"meta\"><img class=\"cal\" src=\"/images/cal.png\" width=\"9\" height=\"9\" alt=\"\"/><p>").Append(v.Date.ToString("dd.MM.yyyy")).Append("</p>")
                    .Append("<img class=\"stars\" src=\"/images/stars.png\" width=\"50\" height=\"9\" alt=\"").Append(Stars(v)).Append(" Sterne\"/></div></div></div>\n");
            }
            html.Append("</div></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private static string VideoPage(Video v)
        {
            return "<html><head><meta property=\"og:image\" content=\"http://" + Host + "/img/" + Id(v) + ".jpg\" /></head><body>\n"
                + "<h1 class=\"video_detail\">" + Esc(v.Title) + "</h1><p class=\"video_detail\">" + Esc(v.Description) + "</p>\n"
                + "</body></html>";
        }

        /// <summary>Compact, keys in the order the parser's pattern reads them; "/" escaped as JSON writers do.</summary>
        private string Segment(Video v)
        {
            StringBuilder json = new StringBuilder();
            // Every video is published at 20:00:00 in this stub and only the date comes from the
            // catalogue, while the real segment data gives each video its own time of publication.
            json.Append("{\"http_code\":200,\"id\":\"").Append(Id(v)).Append("\",\"description_title\":\"").Append(Json(v.Title))
                .Append("\",\"description_lead\":\"").Append(Json(v.Description)).Append("\",\"mark_in\":0,\"mark_out\":").Append(v.Duration)
                .Append(",\"valid_from\":null,\"valid_to\":null,\"video_id\":\"").Append(Id(v)).Append("\",\"time_published\":\"")
                .Append(v.Date.ToString("yyyy-MM-dd")).Append(" 20:00:00\",\"streaming_urls\":[");
            // Every video gets the same two streams here, with fixed codecs, bitrates and frame
            // sizes, where the real portal lists the encodings made for that video.
            json.Append(Stream("h264", 800, 640, 360, MediaUrl(Host, Name, v, ".mp4"))).Append(',');
            json.Append(Stream("vp6", 500, 480, 270, MediaUrl(Host, Name, v, ".flv")));
            json.Append("]}");
            return json.ToString();
        }

        private static string Stream(string codec, int bitrate, int width, int height, string url)
        {
            return "{\"codec_video\":\"" + codec + "\",\"codec_audio\":\"aac\",\"bitrate\":" + bitrate + ",\"frame_width\":" + width
                + ",\"frame_height\":" + height + ",\"url\":\"" + Json(url) + "\"}";
        }

        private Video FindById(Catalogue catalogue, string id)
        {
            return catalogue.Videos.FirstOrDefault(v => v.IsOn(Name) && Id(v) == id);
        }

        /// <summary>SF's segment id: "sf-" and a six-digit number derived from the catalogue id (FNV-1a).</summary>
        private static string Id(Video v)
        {
            return "sf-" + Number(v);
        }

        /// <summary>One to five stars, from the views.</summary>
        private static int Stars(Video v)
        {
            return v.Views >= 10000 ? 5 : v.Views >= 1000 ? 4 : v.Views >= 100 ? 3 : v.Views >= 10 ? 2 : 1;
        }

        private static string Json(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("/", "\\/");
        }
    }
}
