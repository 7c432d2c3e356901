// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for niconico:
// the search and watch pages of www.nicovideo.jp and the getflv answer of flapi.nicovideo.jp,
// rendered from the catalogue in the shapes NicoVideoParser reads, and a plain stand-in for the
// sign-in service at https://secure.nicovideo.jp (reached through CONNECT): it accepts the log-in
// form the parser sends and hands the session on as a cookie.
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace PortalWeb
{
    public sealed class NicoVideoPortal : Portal
    {
        private const string BaseHost = "www.nicovideo.jp";
        private const int PageSize = 2;

        public override string Name
        {
            get { return "NicoVideo"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.nicovideo.jp", "nicovideo.jp", "secure.nicovideo.jp", "flapi.nicovideo.jp" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            bool post = string.Equals(request.Method, "POST", StringComparison.OrdinalIgnoreCase);
            if (request.Host == "secure.nicovideo.jp")
            {
                return post && request.Url.Scheme == "https" && request.Path == "/secure/login" ? LogIn(request) : null;
            }
            if (request.Host == "flapi.nicovideo.jp")
            {
                return request.Path == "/api/getflv" ? GetFlv(request, catalogue) : null;
            }
            if (request.Path.StartsWith("/search/", StringComparison.Ordinal))
            {
                return Search(request, catalogue);
            }
            if (request.Path.StartsWith("/watch/sm", StringComparison.Ordinal))
            {
                Video video = catalogue.Find(Name, PortalRequest.Decode(request.Path.Substring("/watch/sm".Length)));
                return video == null ? null : Watch(video);
            }
            return null;
        }

        /// <summary>
        /// The sign-in stand-in: a form with mail and password fields signs in (the stand-in keeps no
        /// accounts) and the session goes out as the user_session cookie for every nicovideo.jp host.
        /// With next_url the browser is sent on to that page, as the sign-in service does.
        /// </summary>
        private static PortalResponse LogIn(PortalRequest request)
        {
            string mail = request.Form["mail"];
            string password = request.Form["password"];
            if (mail == null || password == null)
            {
                PortalResponse form = PortalResponse.Html("<html><body><form action=\"/secure/login\" method=\"post\"><input name=\"mail\"><input name=\"password\" type=\"password\"></form></body></html>");
                form.Status = 400;
                return form;
            }
            string nextUrl = request.Form["next_url"];
            PortalResponse response = nextUrl != null && nextUrl.StartsWith("/", StringComparison.Ordinal)
                ? PortalResponse.Redirect("http://" + BaseHost + nextUrl)
                : PortalResponse.Html("<html><head><title>niconico</title></head><body><p>Signed in.</p></body></html>");
            response.SetCookies.Add("user_session=user_session_" + Session(mail) + "; Domain=.nicovideo.jp; Path=/");
            return response;
        }

        /// <summary>
        /// /search/{term}: one request, page 1 unless ?page=N; one result cell per line. The href is
        /// relative without a leading slash (the parser puts Base + "/" in front).
        /// </summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = PortalRequest.Decode(request.Path.Substring("/search/".Length));
            int page = QueryNumber(request, "page", 1);
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(term)).Append(" - niconico</title></head><body>\n<div class=\"thumb_frm\">\n");
            int column = 1;
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize))
            {
                string id = "sm" + v.Id;
                html.Append("<div class=\"thumb_col_").Append(column).Append("\"><!---->");
                html.Append("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" summary=\"\"><tr valign=\"top\"><td>");
                html.AppendFormat("<div id=\"info{0}\" style=\"display:none\" onMouseover=\"showInfo('{0}')\" onMouseout=\"hideInfo('{0}')\"><div id=\"infobox{0}\" style=\"\"><p id=\"infotext{0}\" class=\"font12\"><span style=\"\">{1}</span></p></div></div>",
                    id, WebUtility.HtmlEncode(v.Uploader));
                html.AppendFormat("<div id=\"item{0}_thumb\" class=\"thumb_frm\"><table cellspacing=\"0\" cellpadding=\"4\"><tr><td onMouseover=\"showInfo('{1}')\" onMouseout=\"hideInfo('{1}')\">",
                    v.Id, id);
                html.AppendFormat("<p><a href=\"watch/{0}\"><img src=\"{1}\" alt=\"\" class=\"img_std96\"></a></p><p class=\"vinfo_length\"><span>{2}</span></p></td>",
                    id, MediaUrl(BaseHost, Name, v, ".jpg"), v.DurationText);
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<td class=\"vinfo\" align=\"left\"><div style=\"\"><nobr>Views: <strong class=\"vinfo_view\">{0:N0}</strong><br></nobr><nobr>Comments: <strong class=\"vinfo_res\">{1}</strong><br></nobr>",
                    v.Views, v.Views / 100);
                html.AppendFormat("<nobr>Mylist: <a href=\"/mylistcomment/video/{0}\" style=\"\"><strong class=\"vinfo_mylist\">{1}</strong></a><br></nobr><nobr>Ad: <a href=\"/ad/{0}\" style=\"\"><strong id=\"ad{0}\" class=\"vinfo_ad\">0</strong></a><br></nobr></div></td></tr></table></div></td>",
                    id, v.Views / 50);
                html.AppendFormat("<td style=\"\"><div style=\"\"><p class=\"TXT10\"><strong>{0}</strong> posted</p><p class=\"TXT12\" style=\"\"><nobr><a href=\"watch/{1}\" class=\"watch\" title=\"{2}\">{2}</a></nobr></p><p class=\"vinfo_description\" title=\"{3}\">{3}</p></div></td></tr></table><!----></div></div>\n",
                    v.Date.ToString("yy/MM/dd", CultureInfo.InvariantCulture), id, WebUtility.HtmlEncode(v.Title), WebUtility.HtmlEncode(v.Description));
                column = column == 1 ? 2 : 1;
            }
            html.Append("</div>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>/watch/sm{id}: the meta description and the player's Video object.</summary>
        private PortalResponse Watch(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(v.Title)).Append(" - niconico</title>\n");
            html.Append("<meta name=\"description\" content=\"").Append(WebUtility.HtmlEncode(v.Description)).Append("\">\n");
            html.Append("<script type=\"text/javascript\">\nvar Video = { v: 'sm").Append(v.Id).Append("', id: 'sm").Append(v.Id).Append("', ");
            html.Append("title: '").Append(Js(v.Title)).Append("', ");
            html.Append("thumbnail: '").Append(MediaUrl(BaseHost, Name, v, ".jpg").Replace("/", "\\/")).Append("', ");
            html.Append("postedAt: '").Append(v.Date.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)).Append("', ");
            html.Append("length: ").Append(v.Duration).Append(", ");
            html.Append("viewCount: ").Append(v.Views.ToString(CultureInfo.InvariantCulture)).Append(", ");
            html.Append("};\n</script>\n</head><body><h1>").Append(WebUtility.HtmlEncode(v.Title)).Append("</h1></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>getflv with v=sm{id} (form or query): the URL-encoded answer whose url field is the stream.</summary>
        private PortalResponse GetFlv(PortalRequest request, Catalogue catalogue)
        {
            string v = request.Form["v"] ?? request.Query["v"] ?? string.Empty;
            Video video = v.StartsWith("sm", StringComparison.Ordinal) ? catalogue.Find(Name, v.Substring(2)) : null;
            if (video == null)
            {
                return PortalResponse.Text("error=invalid_v1&done=true", "text/plain; charset=utf-8");
            }
            string answer = string.Format(CultureInfo.InvariantCulture,
                "thread_id={0}&l={1}&url={2}&link={3}&ms={4}&user_id=1&is_premium=0",
                1200000000L + long.Parse(Session(video.Id).Substring(0, 6), NumberStyles.HexNumber), video.Duration,
                WebUtility.UrlEncode(MediaUrl(BaseHost, Name, video, ".flv")),
                WebUtility.UrlEncode("http://" + BaseHost + "/watch/sm" + video.Id),
                WebUtility.UrlEncode("http://msg.nicovideo.jp/10/api/"));
            return PortalResponse.Text(answer, "text/plain; charset=utf-8");
        }

        private static string Session(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty))).Replace("-", "").ToLowerInvariant();
            }
        }

        private static string Js(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
