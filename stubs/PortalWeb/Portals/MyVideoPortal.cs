// Part of the stand-in portal web (stubs/PortalWeb): it stands in for MyVideo, which can't be
// reached here. Search, video, playlist-search and playlist pages in the shapes MyVideoParser
// reads, rendered from the catalogue; the download address is cut from the image address, so the
// image sits in a folder of the server's /media/ route.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PortalWeb
{
    public sealed class MyVideoPortal : Portal
    {
        private const int PageSize = 2;

        public override string Name
        {
            get { return "MyVideo"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.myvideo.de", "myvideo.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            string[] parts = request.Path.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            int page = QueryNumber(request, "lpage", 1);
            string term = request.Query["searchWord"];
            if (request.Path == "/Videos_A-Z")
            {
                return PortalResponse.Html(Page(Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize).Select(SearchBlock)));
            }
            if (request.Path == "/Videos_A-Z/Videos_in_Playlisten")
            {
                return PortalResponse.Html(Page(Catalogue.Page(catalogue.Playlists(Name, term), page - 1, PageSize)
                    .Select(name => PlaylistSearchBlock(name, catalogue.Playlist(Name, name)))));
            }
            if (parts.Length >= 2 && parts[0] == "watch")
            {
                Video video = catalogue.Find(Name, parts[1]);
                return video == null ? PortalResponse.NotFound() : PortalResponse.Html(VideoPage(video));
            }
            if (parts.Length == 2 && parts[0] == "playlist")
            {
                string playlist = catalogue.Playlists(Name, string.Empty).FirstOrDefault(name => Slug(name) == parts[1]);
                return playlist == null ? PortalResponse.NotFound() : PortalResponse.Html(PlaylistPage(playlist, catalogue.Playlist(Name, playlist)));
            }
            return null;
        }

        private static string Slug(string text)
        {
            return new string(text.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray());
        }

        private static string WatchPath(Video v)
        {
            return "/watch/" + v.Id + "/" + Slug(v.Title);
        }

        /// <summary>http://img.myvideo.de/media/MyVideo/{id}/{id}.jpg: host, then three folders, as the parser cuts it.</summary>
        private string Thumbnail(Video v)
        {
            return MediaUrl("img.myvideo.de", Name, v, "/" + v.Id + ".jpg");
        }

        private static string Duration(Video v)
        {
            return (v.Duration / 60).ToString("00") + ":" + (v.Duration % 60).ToString("00");
        }

        private static string Date(Video v)
        {
            return v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        private static string Page(IEnumerable<string> blocks)
        {
            return "<html><head><title>MyVideo</title></head><body><table>\n" + string.Join("\n", blocks) + "\n</table></body></html>";
        }

        private string SearchBlock(Video v)
        {
            // Kommentare always shows 0 here, where the real site shows the video's comment count.
            return "<td class='body'><div class='vThumb'><a id='l" + v.Id + "' href='" + WatchPath(v) + "' class='vLink' title='" + v.Title + "'><span class='vImg'><img id='i" + v.Id + "' src='" + Thumbnail(v) + "' alt=''></span>" +
                "<span class='vTitle'><span>" + v.Title + "</span></span><span class='vDuration'>" + Duration(v) + "</span></a></div><a href='" + WatchPath(v) + "'></a>" +
                "<div class='vUser'><span><span>von</span><a href='/" + v.Uploader + "'>" + v.Uploader + "</a></span></div>" +
                "<div class='vStats'><span><span>Views:</span><span>" + v.Views + "</span></span> <span><span>Kommentare:</span>0</span></div>" +
                "<div class='vRating'><span><span></span></span></div><div class='vDate'>" + Date(v) + "</div></td>";
        }

        private string VideoPage(Video v)
        {
            StringBuilder page = new StringBuilder();
            page.Append("<html><head><title>" + v.Title + " - MyVideo</title>\n");
            page.Append("<link rel='video_src' href='http://www.myvideo.de/movie/" + v.Id + "/watch/" + v.Id + "/" + Slug(v.Title) + "' />\n");
            page.Append("<link rel='image_src' href='" + Thumbnail(v) + "' />\n");
            page.Append("</head><body>\n");
            // ratingcount carries the view count here, not a count of ratings as on the real site.
            page.Append("<Attribute name=\"name\">" + v.Title + "</Attribute><Attribute name=\"date\">" + Date(v) + "</Attribute><Attribute name=\"ratingcount\">" + v.Views + "</Attribute>\n");
            page.Append("<div class='floatLeft'>von <a href='/" + v.Uploader + "' title='" + v.Uploader + "' onmouseover=\"\" onmouseout=\"\" onmousemove=\"\">" + v.Uploader + "</a></div>\n");
            page.Append("<div class='floatLeft vds_video_details_name'>Tags:</div><div class='floatLeft vds_video_details_content'>" + string.Join(", ", v.Tags) + "</div><div class='clear'></div>");
            page.Append("<span id='vDuration' style=''>Dauer: " + Duration(v) + "</span>\n");
            page.Append("<div class='vDescription'>" + v.Description + "</div>\n");
            page.Append("</body></html>");
            return page.ToString();
        }

        private string PlaylistSearchBlock(string name, IList<Video> videos)
        {
            string href = "/playlist/" + Slug(name);
            StringBuilder block = new StringBuilder("<div class='pVLRow'>");
            block.Append("<div class='pVL'><div class='pVLTitle'><a href='" + href + "' title='" + name + "'>" + name + "</a></div>");
            block.Append("<div class='pVLNick'><span class='pVLLabel'>von</span><a href='/" + videos[0].Uploader + "' title='" + videos[0].Uploader + "'>" + videos[0].Uploader + "</a></div>");
            // The description here is made up from the playlist name and its video count, while
            // the real site shows the text the playlist's owner wrote.
            block.Append("<div class='pVLDesc'><span class='pVLLabel'>Beschreibung:</span><br/>" + name + " with " + videos.Count + " videos</div>");
            block.Append("<div><span class='pVLLabel'>Videos:</span>" + string.Concat(videos.Select(v => "<br/>" + v.Title)) + "</div></div>");
            block.Append("<div class='pVLThumbs'>" + string.Concat(videos.Select(v => "<div class='pT'><div class='pTI'><a href='" + WatchPath(v) + "' title='" + v.Title + "'><img src='" + Thumbnail(v) + "' alt=''/></a></div></div>")) + "</div>");
            block.Append("<div class='pVLInfo'><div class='pVLCount'><img src='http://img.myvideo.de/icon.png' alt=''/>" + videos.Count + " Videos</div><div class='pVLDate'>" + Date(videos[0]) + "</div>");
            block.Append("<div class='pVLLink'><a id='p" + Slug(name) + "' href='" + href + "' title='" + name + "'>ansehen</a></div></div></div>");
            return block.ToString();
        }

        private string PlaylistPage(string name, IList<Video> videos)
        {
            StringBuilder page = new StringBuilder();
            page.Append("<html><head><title>" + name + " - MyVideo</title></head><body>\n");
            page.Append("<table class='plHead'><tr><td>Playlist: <span class='plTitle'>" + name + "</span></td></tr></table>\n");
            foreach (Video v in videos)
            {
                page.Append("<div class='plItem' id='pl" + v.Id + "'><div class='plThumb'><a href='" + WatchPath(v) + "' class='plLink' target='_top' title='" + v.Title + "'>" +
                    "<img src='" + Thumbnail(v) + "' class='vThumb' alt='" + v.Title + "' /><span class='vViews' id='d" + v.Id + "'>" + Duration(v) + "</span></a></div>" +
                    "<div><a href='" + WatchPath(v) + "' target='_top' title='" + v.Title + "' class='plTitleLink'>" + v.Title + "</a></div></div>\n");
            }
            page.Append("</body></html>");
            return page.ToString();
        }
    }
}
