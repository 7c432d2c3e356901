// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for the Das Erste
// Mediathek: the AJAX search and the video pages of mediathek.daserste.de, rendered from the
// catalogue in the shapes DasErsteParser reads.
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public sealed class DasErstePortal : Portal
    {
        private const string BaseHost = "mediathek.daserste.de";
        /// <summary>
        /// Two hits a page in this stub, where the real Mediathek search lists many more per page.
        /// </summary>
        private const int PageSize = 2;

        public override string Name
        {
            get { return "DasErste"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "mediathek.daserste.de", "www.daserste.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/daserste/servlet/ajax/suche")
            {
                return Search(request, catalogue);
            }
            // /suche/{id}_{slug}/index.html
            Match page = Regex.Match(PortalRequest.Decode(request.Path), @"^/suche/(?<Id>[^_/]+)_[^/]*/index\.html$");
            if (page.Success)
            {
                Video video = catalogue.Find(Name, page.Groups["Id"].Value);
                return video == null ? null : VideoPage(video);
            }
            return null;
        }

        /// <summary>?goto=N&amp;s=T: page N (1-based), one clip link per line.</summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["s"] ?? string.Empty;
            int page = QueryNumber(request, "goto", 1);
            StringBuilder html = new StringBuilder();
            html.Append("<div class=\"boxList\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize))
            {
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<a class=\"boxLink\" href=\"{0}\" title=\"{1}\"><span class=\"boxImgContainer\"><img src=\"/media/{2}/{3}.jpg\" alt=\"{4}\" height=\"90\" width=\"160\"/></span>"
                    + "<span class=\"boxDate\">{5}</span><span class=\"boxDuration\">{6} min</span><span class=\"boxTitle\">{7}</span><span class=\"boxDescription\">{8}</span></a>\n",
                    PagePath(v), WebUtility.HtmlEncode(v.Title), Name, Uri.EscapeDataString(v.Id), WebUtility.HtmlEncode(v.Uploader),
                    v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), Clock(v.Duration), WebUtility.HtmlEncode(Show(v)), WebUtility.HtmlEncode(v.Description));
            }
            html.Append("</div>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>The clip page: info box (title, duration, description, source) and the player's media streams.</summary>
        private PortalResponse VideoPage(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(v.Title)).Append(" - Das Erste Mediathek</title></head><body>\n");
            html.AppendFormat(CultureInfo.InvariantCulture,
                "<div class=\"box\"><span class=\"boxHeadline\">{0}</span><span class=\"boxSubHeadline\">{1}</span><div class=\"boxInfo\"><span class=\"boxDate\">{2}</span><span class=\"boxTime\">{3} min</span></div><p>{4}</p><span class=\"boxSource\">{5}</span></div>\n",
                WebUtility.HtmlEncode(Show(v)), WebUtility.HtmlEncode(v.Title), v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), Clock(v.Duration),
                WebUtility.HtmlEncode(v.Description), WebUtility.HtmlEncode(v.Uploader));
            html.Append("<script type=\"text/javascript\">\n");
            html.Append("mediaCollection.addMediaStream(0, 0, \"\", \"").Append(MediaUrl(BaseHost, Name, v, ".flv")).Append("\");\n");
            html.Append("mediaCollection.addMediaStream(0, 1, \"\", \"").Append(MediaUrl(BaseHost, Name, v, ".mp4")).Append("?v=1\");\n");
            html.Append("</script>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private static string PagePath(Video v)
        {
            return "/suche/" + Uri.EscapeDataString(v.Id) + "_" + Slug(v.Title, true) + "/index.html";
        }

        /// <summary>The show an entry runs in: its first tag, capitalised.</summary>
        private static string Show(Video v)
        {
            string tag = v.Tags.Length > 0 ? v.Tags[0] : v.Uploader;
            return tag.Length == 0 ? tag : char.ToUpperInvariant(tag[0]) + tag.Substring(1);
        }
    }
}
