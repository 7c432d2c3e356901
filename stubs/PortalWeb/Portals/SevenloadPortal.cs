// Part of the stand-in portal web (stubs/PortalWeb): it stands in for Sevenload, which can't be
// reached here. Search pages, video pages with their player configuration XML, playlist-search and
// playlist pages in the shapes SevenloadParser reads, rendered from the catalogue; the streams point
// at the server's /media/ route.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PortalWeb
{
    public sealed class SevenloadPortal : Portal
    {
        private const int PageSize = 2;

        public override string Name
        {
            get { return "Sevenload"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "de.sevenload.com", "www.sevenload.com", "sevenload.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            // /search/{term}/videos|playlists/grid/most-relevant/{page}
            string[] parts = request.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 6 && parts[0] == "search" && parts[3] == "grid")
            {
                string term = PortalRequest.Decode(parts[1]);
                int page;
                if (!int.TryParse(parts[5], out page))
                {
                    return PortalResponse.NotFound();
                }
                if (parts[2] == "videos")
                {
                    return PortalResponse.Html(Page(Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize).Select(SearchBlock)));
                }
                if (parts[2] == "playlists")
                {
                    return PortalResponse.Html(Page(Catalogue.Page(catalogue.Playlists(Name, term), page - 1, PageSize)
                        .Select(name => PlaylistSearchBlock(name, catalogue.Playlist(Name, name)))));
                }
                return null;
            }
            if (parts.Length == 2 && parts[0] == "videos")
            {
                Video video = catalogue.Find(Name, parts[1].Split('-')[0]);
                return video == null ? PortalResponse.NotFound() : PortalResponse.Html(VideoPage(video));
            }
            if (request.Path == "/api/player/config.xml")
            {
                Video video = catalogue.Find(Name, request.Query["itemId"]);
                return video == null ? PortalResponse.NotFound() : PortalResponse.Xml(Config(video, request.Query["playlistId"] ?? string.Empty));
            }
            if (parts.Length == 2 && parts[0] == "playlists")
            {
                string playlist = catalogue.Playlists(Name, string.Empty).FirstOrDefault(name => PlaylistId(name) == parts[1]);
                return playlist == null ? PortalResponse.NotFound() : PortalResponse.Html(PlaylistPage(playlist, catalogue.Playlist(Name, playlist)));
            }
            return null;
        }

        private static string PlaylistId(string name)
        {
            return new string(name.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
        }

        private static string VideoPath(Video v)
        {
            return "/videos/" + v.Id + "-" + new string(v.Title.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray());
        }

        private string Thumbnail(Video v)
        {
            return MediaUrl("static.sevenload.com", Name, v, ".jpg");
        }

        private static string Page(IEnumerable<string> blocks)
        {
            return "<html><head><title>sevenload</title></head><body><ul class=\"grid\">\n" + string.Join("\n", blocks) + "\n</ul></body></html>";
        }

        private string SearchBlock(Video v)
        {
            return "<li><div class=\"mediaItem\"><script type=\"text/javascript\"></script><div class=\"rank\"><p></p></div><div class=\"duration\"><p>" + v.DurationText + "</p></div>" +
                "<div class=\"mediaItemAdd\"><a href=\"#\">+</a></div>" +
                "<div class=\"mediaItemMeta\"><div class=\"metaInfos\"><span class=\"itemId\">" + v.Id + "</span><span class=\"itemType\">video</span></div><div class=\"actions\"><ul></ul></div></div>" +
                "<div class=\"mediaItemImage\"><div><a href=\"" + VideoPath(v) + "\"><img src=\"" + Thumbnail(v) + "\" width=\"120\" height=\"90\" alt=\"" + v.Title + "\" title=\"" + v.Title + "\"></a></div></div>" +
                "<div class=\"mediaItemType\">HD Video</div></div>" +
                "<div class=\"mediaItemDescr\"><div class=\"owner\"><a href=\"/users/" + v.Uploader + "\">" + v.Uploader + "</a></div><div class=\"clear\"></div><p class=\"views\">" + v.Views + " views</p></div></li>";
        }

        private string VideoPage(Video v)
        {
            string config = "http://de.sevenload.com/api/player/config.xml?itemId=" + v.Id + "&playlistId=";
            StringBuilder page = new StringBuilder();
            page.Append("<html><head><title>" + v.Title + " - sevenload</title></head><body>\n");
            page.Append("<param name=\"flashVars\" value=\"configPath=" + Uri.EscapeDataString(config) + "\" />\n");
            page.Append("<div class=\"slCode\">" + v.Description + "</div>\n");
            page.Append("</body></html>");
            return page.ToString();
        }

        /// <summary>The player configuration: the item inside playlist P (the parser asks for P = "" outside playlists).</summary>
        private string Config(Video v, string playlistId)
        {
            // The rating is fixed at 4.5 for every video in this stub, where a real player
            // configuration carries each video's own rating.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<config><playlists><playlist id=\"" + playlistId + "\"><items><item id=\"" + v.Id + "\">" +
                "<title>" + v.Title + "</title><link>http://de.sevenload.com" + VideoPath(v) + "</link><owner><name>" + v.Uploader + "</name></owner>" +
                "<images><image url=\"" + Thumbnail(v) + "\" width=\"120\" height=\"90\"/></images><rating>4.5</rating>" +
                "<tags>" + string.Concat(v.Tags.Select(t => "<tag>" + t + "</tag>")) + "</tags>" +
                "<freezeframes><freezeframe url=\"" + MediaUrl("static.sevenload.com", Name, v, ".jpg") + "\" time=\"" + (v.Duration / 2) + "\"/></freezeframes>" +
                "<videos><video><streams>" +
                "<stream width=\"320\" height=\"240\"><locations><location>" + MediaUrl("cdn.sevenload.com", Name, v, ".flv") + "?e=1</location></locations></stream>" +
                "<stream width=\"1280\" height=\"720\"><locations><location>" + MediaUrl("cdn.sevenload.com", Name, v, ".mp4") + "?e=1</location></locations></stream>" +
                "</streams></video></videos></item></items></playlist></playlists></config>";
        }

        private string PlaylistSearchBlock(string name, IList<Video> videos)
        {
            string href = "/playlists/" + PlaylistId(name);
            return "<li><div class=\"playlist\"><div class=\"thumbs\"><div class=\"thumb\"><div><a href=\"" + href + "\"><img src=\"" + Thumbnail(videos[0]) + "\" width=\"120\" height=\"90\"></a></div></div></div></div>" +
                "<div class=\"playlistDescr\"><p><a href=\"" + href + "\">" + name + "</a><br /><span class=\"descr\">" + name + " by " + videos[0].Uploader + "</span></p>" +
                "<div class=\"stats\"><p>" + videos.Count + " Videos, " + videos.Sum(v => v.Views) + " views</p></div><p class=\"more\"><a href=\"" + href + "\">more</a></p></div></li>";
        }

        private string PlaylistPage(string name, IList<Video> videos)
        {
            StringBuilder page = new StringBuilder();
            page.Append("<html><head><title>" + name + " - sevenload</title></head><body>\n");
            page.Append("<div class=\"playlistHead\"><img src=\"" + Thumbnail(videos[0]) + "\"><h1>" + name + "</h1><p>by " + videos[0].Uploader + "</p></div>\n<ul>\n");
            int rank = 1;
            foreach (Video v in videos)
            {
                page.Append("<li><div class=\"rank\"><p>" + rank + "</p></div><div class=\"duration\"><p>" + v.DurationText + "</p></div>" +
                    "<div class=\"mediaItemAdd\"><a href=\"#\" class=\"add\" id=\"add" + v.Id + "\">+</a></div>" +
                    "<div class=\"mediaItemMeta\" id=\"meta" + v.Id + "\"><div class=\"metaInfos\"><span class=\"itemId\">" + v.Id + "</span><span class=\"itemType\">video</span></div>" +
                    "<div class=\"actions\"><ul><li class=\"a\"><a href=\"#\" class=\"fav\" onclick=\"\">fav</a></li><li class=\"b\"><a href=\"#\" class=\"share\" onclick=\"\">share</a></li></ul></div></div>" +
                    "<div class=\"mediaItem\"><div><a href=\"" + VideoPath(v) + "\"><img src=\"" + Thumbnail(v) + "\" width=\"120\" height=\"90\" alt=\"" + v.Title + "\" longdesc=\"\" /></a></div></div>" +
                    "<div class=\"mediaItemType\">HD Video</div></div></div>" +
                    "<div class=\"descr\"><div class=\"mediaItemDescr\"><div class=\"title\"><a href=\"" + VideoPath(v) + "\">" + v.Title + "</a></div><div class=\"clear\"></div>" +
                    "<p class=\"stats\">" + v.Views + " views<br />" + v.DurationText + "<br />" + v.Uploader + "<br /></p></div></div>" +
                    "<div class=\"rating\"><div class=\"stars\"><a href=\"" + VideoPath(v) + "\"><span class=\"rank\">" + rank++ + "</span></a></div></div></li>\n");
            }
            page.Append("</ul></body></html>");
            return page.ToString();
        }
    }
}
