// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. This file stands in for FC2 video:
// the search pages, video pages and ginfo.php answers of video.fc2.com, rendered from the catalogue
// in the shapes FC2Parser reads, and a plain stand-in for the sign-in service at
// https://secure.id.fc2.com (reached through CONNECT): it accepts the log-in form the parser sends,
// hands the session on as a cookie and sends the browser on by script, as the sign-in page does.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace PortalWeb
{
    public sealed class FC2Portal : Portal
    {
        private const string BaseHost = "video.fc2.com";
        private const int PageSize = 2;

        /// <summary>The suffix FC2Parser hashes with the upid into the mimi parameter; ginfo.php checks it.</summary>
        private const string MimiSalt = "_MIMI_SALT_PLACEHOLDER";

        public override string Name
        {
            get { return "FC2"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "video.fc2.com", "fc2.com", "secure.id.fc2.com" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Host == "secure.id.fc2.com")
            {
                bool post = string.Equals(request.Method, "POST", StringComparison.OrdinalIgnoreCase);
                return post && request.Url.Scheme == "https" && request.Path == "/index.php" && request.Query["mode"] == "login" ? LogIn(request) : null;
            }
            if (request.Host != BaseHost)
            {
                return null;
            }
            switch (request.Path)
            {
                case "/movie_search.php":
                    return Search(request, catalogue);
                case "/mylogin.php":
                    return PortalResponse.Html("<html><head><title>FC2 Video</title></head><body><p>Signed in.</p></body></html>");
                case "/ginfo.php":
                    return GInfo(request, catalogue);
            }
            if (request.Path.StartsWith("/content/", StringComparison.Ordinal))
            {
                Video video = FindByUpid(catalogue, PortalRequest.Decode(request.Path.Substring("/content/".Length)).TrimEnd('/'));
                return video == null ? null : VideoPage(video);
            }
            return null;
        }

        /// <summary>
        /// The sign-in stand-in: a form with email and pass signs in (the stand-in keeps no accounts),
        /// the session goes out as a cookie for every fc2.com host and the page sends the browser on
        /// to the service named in done. Without email or pass the form comes back.
        /// </summary>
        private static PortalResponse LogIn(PortalRequest request)
        {
            string email = request.Form["email"];
            string pass = request.Form["pass"];
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pass))
            {
                return PortalResponse.Html("<html><body><form action=\"/index.php?mode=login\" method=\"post\"><input name=\"email\"><input name=\"pass\" type=\"password\"></form></body></html>");
            }
            string next = request.Form["done"] == "video" ? "http://" + BaseHost + "/mylogin.php" : "http://fc2.com/";
            PortalResponse response = PortalResponse.Html("<html><head><script type=\"text/javascript\">self.location.href='" + next + "';</script></head><body></body></html>");
            response.SetCookies.Add("FCSID=" + Md5(email + "\n" + pass) + "; Domain=.fc2.com; Path=/");
            return response;
        }

        /// <summary>movie_search.php?keyword=T&amp;page=N (1-based): one result block per line, each closed by &lt;br&gt;.</summary>
        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            string term = request.Query["keyword"] ?? string.Empty;
            int page = QueryNumber(request, "page", 1);
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta charset=\"utf-8\"><title>FC2 Video</title></head><body>\n<div id=\"video_list\">\n");
            foreach (Video v in Catalogue.Page(catalogue.Search(Name, term), page - 1, PageSize))
            {
                string href = "http://" + BaseHost + "/content/" + Upid(v);
                string title = WebUtility.HtmlEncode(v.Title);
                html.AppendFormat("<div class=\"video_list_renew clearfix\"><div class=\"video_info_left\"><div class=\"video_thumb\"><a href=\"{0}\" title=\"{1}\"><img src=\"{2}\" alt=\"\"><div class=\"video_icon\"><div class=\"play\"></div></div></a></div><p class=\"video_time\">Time: {3}</p></div>",
                    href, title, MediaUrl(BaseHost, Name, v, ".jpg"), Clock(v.Duration));
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<div class=\"video_info_right\"><h3><a href=\"{0}\">{1}</a></h3><ul class=\"video_info\"><li>Views: {2}</li><li>Comments: {3}</li><li></li></ul><p class=\"video_description\">{4}</p>"
                    + "<ul class=\"video_owner\"><li><img src=\"{5}\" alt=\"\"></li><li class=\"owner\">by <a href=\"http://{6}/member/{7}\">{8}</a></li></ul></div></div><br>\n",
                    href, title, v.Views, v.Views / 100, WebUtility.HtmlEncode(v.Description), MediaUrl(BaseHost, Name, v, ".jpg"),
                    BaseHost, Uri.EscapeDataString(v.Uploader), WebUtility.HtmlEncode(v.Uploader));
            }
            html.Append("</div>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>/content/{upid}: title, the duration/views/owner line and the upload date.</summary>
        private PortalResponse VideoPage(Video v)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(v.Title)).Append(" - FC2 Video</title></head><body>\n");
            html.Append("<h2 id=\"video_title\"><img src=\"http://").Append(BaseHost).Append("/img/icon.gif\" alt=\"\">").Append(WebUtility.HtmlEncode(v.Title)).Append("</h2>\n");
            html.AppendFormat(CultureInfo.InvariantCulture, "<div class=\"video_data\">{0}<br>{1}<br> by <a href=\"http://{2}/member/{3}\">{4}</a></div>\n",
                Clock(v.Duration), v.Views, BaseHost, Uri.EscapeDataString(v.Uploader), WebUtility.HtmlEncode(v.Uploader));
            html.Append("<p><span class=\"regi_date\">").Append(v.Date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)).Append("</span></p>\n");
            html.Append("<p>").Append(WebUtility.HtmlEncode(v.Description)).Append("</p>\n</body></html>");
            return PortalResponse.Html(html.ToString());
        }

        /// <summary>
        /// ginfo.php?upid=U&amp;mimi=M: the query-string answer with the file path and the CDN time and
        /// hash, when M is the MD5 of U and the salt; else only an error code.
        /// </summary>
        private PortalResponse GInfo(PortalRequest request, Catalogue catalogue)
        {
            string upid = request.Query["upid"] ?? string.Empty;
            Video v = FindByUpid(catalogue, upid);
            string answer;
            if (v == null)
            {
                answer = "err_code=404";
            }
            else if (request.Query["mimi"] != Md5(upid + MimiSalt))
            {
                answer = "err_code=403";
            }
            else
            {
                long time = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                answer = string.Format(CultureInfo.InvariantCulture, "filepath={0}&mid={1}&cdnt={2}&cdnh={3}&err_code=0",
                    MediaUrl(BaseHost, Name, v, ".flv"), Md5(upid).Substring(0, 16), time, Md5(upid + time));
            }
            return PortalResponse.Text(answer, "text/plain; charset=utf-8");
        }

        /// <summary>The upload id of an entry: its date and its id spelled in letters (FC2 ids read like 20120102AbCd).</summary>
        private static string Upid(Video v)
        {
            StringBuilder upid = new StringBuilder(v.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            for (int i = 0; i < v.Id.Length; i++)
            {
                int n = v.Id[i] % 26;
                upid.Append((char)((i % 2 == 0 ? 'A' : 'a') + n));
            }
            return upid.ToString();
        }

        private Video FindByUpid(Catalogue catalogue, string upid)
        {
            return catalogue.Videos.FirstOrDefault(v => v.IsOn(Name) && Upid(v) == upid);
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
