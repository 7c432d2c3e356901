// Part of the stand-in portal web (stubs/PortalWeb): it stands in for YouTube, which can't be
// reached here. Search, watch, playlist-search and playlist pages in the shapes YouTubeParser
// reads, rendered from the catalogue; streams point at the server's /media/ route.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PortalWeb
{
    public sealed class YouTubePortal : Portal
    {
        /// <summary>
        /// Two results a page, far fewer than YouTube's own result pages list. The page number in
        /// the query counts from 1 and is handed on as page - 1.
        /// </summary>
        private const int PageSize = 2;

        public override string Name
        {
            get { return "YouTube"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.youtube.com", "youtube.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            switch (request.Path)
            {
                case "/results":
                    int page = QueryNumber(request, "page", 1);
                    string term = request.Query["search_query"];
                    if (request.Query["search_type"] == "search_playlists")
                    {
                        return PortalResponse.Html(Page(Catalogue.Page(catalogue.Playlists(Name, term), page - 1, PageSize)
                            .Select(name => PlaylistSearchBlock(name, catalogue.Playlist(Name, name)))));
                    }
                    return PortalResponse.Html(Page(Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize).Select(SearchBlock)));
                case "/watch":
                    Video video = catalogue.Videos.FirstOrDefault(v => v.IsOn(Name) && VideoId(v) == request.Query["v"]);
                    return video == null ? PortalResponse.NotFound() : PortalResponse.Html(WatchPage(video));
                case "/playlist":
                case "/view_play_list":
                    string id = request.Query["p"] ?? request.Query["list"];
                    string playlist = catalogue.Playlists(Name, string.Empty).FirstOrDefault(name => PlaylistId(name) == id);
                    return playlist == null ? PortalResponse.NotFound() : PortalResponse.Html(PlaylistPage(playlist, catalogue.Playlist(Name, playlist)));
                default:
                    // Only these paths are served here; any other gives null, while YouTube
                    // answers many more pages.
                    return null;
            }
        }

        /// <summary>YouTube ids have 11 characters: "vid" and the catalogue id padded to 8.</summary>
        private static string VideoId(Video v)
        {
            return "vid" + v.Id.PadLeft(8, '0');
        }

        private static string PlaylistId(string name)
        {
            return "PL" + new string(name.Where(char.IsLetterOrDigit).ToArray());
        }

        private string Thumbnail(Video v)
        {
            return MediaUrl("i.ytimg.com", Name, v, ".jpg").Substring("http:".Length);
        }

        private static string Views(Video v)
        {
            return v.Views.ToString("N0", CultureInfo.InvariantCulture);
        }

        private static string Page(IEnumerable<string> blocks)
        {
            return "<html><head><title>YouTube</title></head><body>\n" + string.Join("\n", blocks) + "\n</body></html>";
        }

        /// <summary>One result: two lines (the greedy "button.*" and "a.*title=" stay inside their line).</summary>
        private string SearchBlock(Video v)
        {
            string id = VideoId(v);
            return "<div class=\"result\"><div class=\"thumb\"><a href=\"/watch?v=" + id + "\" class=\"ux-thumb\"><span class=\"clip\"><span class=\"clip-inner\"><img onload=\"\" alt=\"\" data-thumb=\"" + Thumbnail(v) + "\"></span></span>" +
                "<span class=\"video-time\">" + v.DurationText + "</span><button class=\"addto\" data-video-ids=\"" + id + "\"><img><span><span></span></span><img></button></a></div>\n" +
                "<div class=\"content\"><h3><a href=\"/watch?v=" + id + "\" title=\"" + v.Title + "\">" + v.Title + "</a></h3><p class=\"description\">" + v.Description + "</p>" +
                "<p class=\"meta\"><span>by</span><a href=\"/user/" + v.Uploader + "\">" + v.Uploader + "</a><span></span><span>" + Views(v) + " views</span></p><ul><li><a>HD</a></li></ul></div></div>";
        }

        private string WatchPage(Video v)
        {
            string id = VideoId(v);
            StringBuilder map = new StringBuilder();
            // Every video gets the same four formats, each served from the media route by its
            // extension, while YouTube's formats vary from video to video.
            foreach (KeyValuePair<string, string> stream in new[] { Pair("22", ".mp4"), Pair("18", ".mp4"), Pair("43", ".webm"), Pair("5", ".flv") })
            {
                map.Append("url=").Append(MediaUrl("www.youtube.com", Name, v, stream.Value)).Append("?s=1&id=").Append(id).Append("&itag=").Append(stream.Key).Append(',');
            }
            StringBuilder page = new StringBuilder();
            page.Append("<html><head><title>" + v.Title + " - YouTube</title>\n");
            page.Append("<meta property=\"og:title\" content=\"" + v.Title + "\"><meta property=\"og:description\" content=\"" + v.Description + "\"><meta property=\"og:image\" content=\"http:" + Thumbnail(v) + "\">\n");
            page.Append("</head><body>\n");
            page.Append("<a class=\"author\" rel=\"author\" href=\"/user/" + v.Uploader + "\">" + v.Uploader + "</a><span id=\"eow-date\" class=\"watch-video-date\">" + v.Date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture) + "</span><span class=\"watch-view-count\"><strong>" + Views(v) + "</strong></span>\n");
            foreach (string tag in v.Tags)
            {
                page.Append("<li><a href=\"/results?search_query=" + System.Uri.EscapeDataString(tag) + "&amp;search=tag\">" + tag + "</a></li>\n");
            }
            page.Append("<embed flashvars=\"url_encoded_fmt_stream_map=" + System.Uri.EscapeDataString(map.ToString()) + "&amp;video_id=" + id + "\">\n");
            page.Append("</body></html>");
            return page.ToString();
        }

        private static KeyValuePair<string, string> Pair(string itag, string extension)
        {
            return new KeyValuePair<string, string>(itag, extension);
        }

        private string PlaylistSearchBlock(string name, IList<Video> videos)
        {
            string id = PlaylistId(name);
            Video first = videos[0];
            return "<div class=\"result\"><div class=\"thumb\"><div class=\"stack\"><div class=\"front\"><a href=\"/watch?v=" + VideoId(first) + "&amp;list=" + id + "\" class=\"ux-thumb\"><span class=\"clip\"><span class=\"clip-inner\"><img onload=\"\" alt=\"\" src=\"" + Thumbnail(first) + "\"></span></span></a></div></div></div>" +
                "<div class=\"content\"><h3><a href=\"/playlist?list=" + id + "\" dir=\"ltr\" title=\"" + name + "\">" + name + "</a></h3><ul>" +
                string.Concat(videos.Select(v => "<li><img><a href=\"/watch?v=" + VideoId(v) + "\">" + v.Title + "</a></li>")) + "</ul>" +
                "<p class=\"meta\"><span>by</span><a href=\"/user/" + first.Uploader + "\">" + first.Uploader + "</a><span>" + videos.Count + " videos</span><span></span></p></div></div>";
        }

        private string PlaylistPage(string name, IList<Video> videos)
        {
            string id = PlaylistId(name);
            StringBuilder page = new StringBuilder();
            page.Append("<html><head><title>" + name + " - YouTube</title></head><body>\n");
            page.Append("<div class=\"header\"><div class=\"title\"><h1>" + name + "</h1><span class=\"owner\">by <a href=\"/user/" + videos[0].Uploader + "\">" + videos[0].Uploader + "</a></span></div>\n");
            int index = 1;
            foreach (Video v in videos)
            {
                page.Append("<li class=\"item\"><a href=\"/watch?v=" + VideoId(v) + "&amp;list=" + id + "\" class=\"item-link\"><span class=\"index\">" + index++ + "</span>" +
                    "<span><span><span><span><span><img src=\"" + Thumbnail(v) + "\"></span></span><span class=\"video-time\">" + v.DurationText + "</span>" +
                    "<button type=\"button\" class=\"addto\" onclick=\"\" data-button-menu-id=\"menu\" data-video-ids=\"" + VideoId(v) + "\"><img><span><span></span></span><img></button></span></span>" +
                    "<span><span><span class=\"title\">" + v.Title + "</span><span><span class=\"owner\">by " + v.Uploader + "</span></span></span>" +
                    "<span class=\"stat\"><strong>" + Views(v) + "</strong> views</span></span></span></a></li>\n");
            }
            page.Append("</body></html>");
            return page.ToString();
        }
    }
}
