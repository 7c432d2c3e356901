// Part of the stand-in portal web (stubs/PortalWeb): it plays the SWR Mediathek for the SWR parser,
// because no real portal can be reached here. Every page is rendered from the catalogue.
using System.Text;

namespace PortalWeb
{
    /// <summary>
    /// Search list (the parser sends no page parameter, so every hit is on the one page) and video
    /// page with its download link.
    /// </summary>
    public sealed class SWRPortal : Portal
    {
        private const string Host = "www.swrmediathek.de";

        public override string Name
        {
            get { return "SWR"; }
        }

        public override string[] Hosts
        {
            get { return new[] { "www.swrmediathek.de", "swrmediathek.de" }; }
        }

        public override PortalResponse Handle(PortalRequest request, Catalogue catalogue)
        {
            if (request.Path == "/suche.htm")
            {
                return Search(request, catalogue);
            }
            if (request.Path == "/player.htm")
            {
                Video v = Find(catalogue, request.Query["show"]);
                return v == null ? null : PortalResponse.Html(VideoPage(v));
            }
            return null;
        }

        private PortalResponse Search(PortalRequest request, Catalogue catalogue)
        {
            StringBuilder html = new StringBuilder("<html><body><table class=\"mStList\">\n");
            foreach (Video v in catalogue.Search(Name, request.Query["econt"]))
            {
                int n = Number(v);
                // Every row shows the broadcast time 20:15 in this stub, whatever the video, and
                // only the date and duration come from the catalogue, while the real listing shows
                // each clip's own time.
                html.Append("<tr class=\"mStData\"><td class=\"a\"><ul><li><a class=\"plLink\" href=\"player.htm?show=").Append(n).Append("\" title=\"\"><img src=\"/img/play.gif\" alt=\"\"/></a></li>")
                    .Append("<li><a href=\"#\" title=\"\" class=\"merken\" entry_etype=\"Video\" entry_idkey=\"").Append(n).Append("\" entry_title='").Append(Esc(v.Title)).Append("'><img src=\"/img/merken.gif\" alt=\"\"/></a></li></ul></td>")
                    .Append("<td class=\"c\"></td><td class=\"d\"><span class=\"s\">").Append(Esc(v.Uploader)).Append("</span>")
                    .Append("<span class=\"mClipInfos\">").Append(v.Date.ToString("dd.MM.yyyy")).Append(" | 20:15 Uhr | ").Append(v.DurationText).Append("</span></td>")
                    .Append("<td class=\"e\"></td><td class=\"f\"><a class=\"plLink\" href=\"player.htm?show=").Append(n).Append("\"><img src=\"/img/").Append(n).Append(".jpg\" alt=\"\" title=\"\"/>")
                    .Append("<span class=\"mTitle\">").Append(Esc(v.Title)).Append("</span><br/><span class=\"mDesc\">").Append(Esc(v.Description)).Append("</span></a></td></tr>\n");
            }
            html.Append("</table></body></html>");
            return PortalResponse.Html(html.ToString());
        }

        private string VideoPage(Video v)
        {
            return "<html><body><h1><img src=\"/img/logo.gif\"/><span class=\"entry_title\">" + Esc(v.Title) + "</span></h1>\n"
                + "<p class=\"entry_descl\">" + Esc(v.Description) + "</p><span class=\"entry_durat\">" + v.DurationText + "</span>\n"
                + "<p class=\"channel_title\">" + Esc(v.Uploader) + "</p><span class=\"entry_pdatehd\">" + v.Date.ToString("dd.MM.yyyy") + "</span> | <span class=\"entry_pdateht\">20:15</span>\n"
                + "<a href=\"" + MediaUrl(Host, Name, v, ".mp4") + "\" class=\"a_entry_media\">Download</a>\n"
                + "</body></html>";
        }
    }
}
