// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for the ARD
// Mediathek: the search servlet and the video pages of www.ardmediathek.de, rendered from the
// catalogue in the shapes ARDParser reads.
using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace PortalWeb
{
    public sealed class ARDPortal : Portal
    {
        private const string BaseHost = "www.ardmediathek.de";
        private const string SearchPath = "/ard/servlet/content/3517006";
        private const string VideoPath = "/ard/servlet/content/3517136";

        public override string Name
        {
            get { return "ARD"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.ardmediathek.de", "ardmediathek.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == SearchPath)
            {
                return Search(request, catalogue);
            }
            if (request.Path == VideoPath && request.Query["documentId"] != null)
            {
                Video video = catalogue.Find(Name, request.Query["documentId"]);
                return video == null ? null : VideoPage(video);
            }
            return null;
        }

        /// <summary>
        /// ?detail=D&amp;s=T&amp;goto=N: page N (1-based) of D hits (the parser asks for 40; 2 when absent),
        /// one list item per line.
        /// </summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["s"] ?? string.Empty;
            int page = QueryNumber(request, "goto", 1);
            int size = QueryNumber(request, "detail", 2);
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>ARD Mediathek - Suche</title></head><body>\n<ul class=\"mt-box-list\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, size))
            {
                string id = Uri.EscapeDataString(v.Id);
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<li><div class=\"mt-box\"><div class=\"mt-image\"><span class=\"mt-icon\"></span><img data-src=\"/media/{0}/{1}.jpg\" alt=\"{2}\"/></div>"
                    + "<h3 class=\"mt-title\"><a href=\"{3}?documentId={1}\" class=\"mt-fo_source\" rel=\"/ard/servlet/ajax-cache/3516962/view=ajax/documentId={1}/index.html\">{2}</a></h3>"
                    + "<p class=\"mt-source\">Sendung: {4}</p><p class=\"mt-meta\"><span class=\"mt-airtime\">{5}</span><span class=\"mt-channel\">{6}</span></p>"
                    + "<p class=\"mt-rating\">Bewertung: {7}</p></div></li>\n",
                    Name, id, WebUtility.HtmlEncode(v.Title), VideoPath, WebUtility.HtmlEncode(Show(v)),
                    v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), WebUtility.HtmlEncode(v.Uploader), Rating(v));
            }
            html.Append("</ul>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>?documentId=ID: title, description, channel, date, keywords, preview image and the media streams.</summary>
        private PortalResponse VideoPage(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<html><head><title>ARD Mediathek, {0} | {1}</title><meta name=\"keywords\" content=\"{2}\"/></head><body>\n",
                v.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), WebUtility.HtmlEncode(v.Title), WebUtility.HtmlEncode(string.Join(",", v.Tags)));
            html.Append("<form action=\"/suche\" method=\"get\"><input name=\"s\"/></form><h1>").Append(WebUtility.HtmlEncode(v.Title)).Append("</h1><div class=\"mt-player\">\n");
            html.Append("<div><p>").Append(WebUtility.HtmlEncode(v.Description)).Append("</p></div>\n");
            html.Append("<p>Sendung: ").Append(WebUtility.HtmlEncode(Show(v))).Append("<br/>Sender: <strong>").Append(WebUtility.HtmlEncode(v.Uploader)).Append("</strong></p>\n");
            html.Append("</div>\n<script type=\"text/javascript\">\n");
            html.Append("mediaCollection.setPreviewImage(\"/media/").Append(Name).Append("/").Append(Uri.EscapeDataString(v.Id)).Append(".jpg\");\n");
            html.Append("mediaCollection.addMediaStream(0, 0, \"\", \"").Append(MediaUrl(BaseHost, Name, v, ".flv")).Append("\");\n");
            html.Append("mediaCollection.addMediaStream(0, 1, \"\", \"").Append(MediaUrl(BaseHost, Name, v, ".mp4")).Append("?v=1\");\n");
            html.Append("</script>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>The show an entry runs in: its first tag, capitalised.</summary>
        private static string Show(Video v)
        {
            string tag = v.Tags.Length > 0 ? v.Tags[0] : v.Uploader;
            return tag.Length == 0 ? tag : char.ToUpperInvariant(tag[0]) + tag.Substring(1);
        }

        /// <summary>1 to 5 points, derived from the entry's views.</summary>
        private static int Rating(Video v)
        {
            return 1 + v.Views % 5;
        }
    }
}
