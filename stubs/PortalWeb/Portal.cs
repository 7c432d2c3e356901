// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. Base class of the per-portal files
// in Portals/; the server finds every subclass by reflection.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace PortalWeb
{
    public abstract class Portal
    {
        /// <summary>The parser name ([Parser(Name=...)]), also the portal name in catalogue.xml.</summary>
        public abstract string Name { get; }

        /// <summary>The lower-case hosts this portal answers for.</summary>
        public abstract string[] Hosts { get; }

        /// <summary>The answer, or null when the request is not this portal's (the server then tries the next one, then /media/, then 404).</summary>
        public abstract PortalResponse Handle(PortalRequest request, Catalogue catalogue);

        /// <summary>http://{host}/media/{portal}/{id}{extension}: the server serves its bytes on any host.</summary>
        protected static string MediaUrl(string host, string portal, Video v, string extension)
        {
            return "http://" + host + "/media/" + portal + "/" + v.Id + extension;
        }

        /// <summary>This portal's entry whose <see cref="Number"/> is the one given, or null.</summary>
        protected Video Find(Catalogue catalogue, string number)
        {
            return catalogue.Videos.FirstOrDefault(v => v.IsOn(Name) && Number(v).ToString() == number);
        }

        /// <summary>A six-digit number derived from the catalogue id (FNV-1a), as many portals' addresses carry one.</summary>
        protected static int Number(Video v)
        {
            uint hash = 2166136261;
            foreach (char c in v.Id)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)(hash % 900000) + 100000;
        }

        /// <summary>HTML-escaped; null as empty.</summary>
        protected static string Esc(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        /// <summary>The title lower-cased; every run of characters other than a-z (and 0-9 with <paramref name="digits"/>) one dash, none at either end.</summary>
        protected static string Slug(string title, bool digits)
        {
            return Regex.Replace(title.ToLowerInvariant(), digits ? "[^a-z0-9]+" : "[^a-z]+", "-").Trim('-');
        }

        /// <summary>Every run of characters other than ASCII letters and digits one dash, none at either end (then lower-cased with <paramref name="lower"/>); null as empty.</summary>
        protected static string AsciiSlug(string text, bool lower)
        {
            string slug = Regex.Replace(text ?? string.Empty, "[^A-Za-z0-9]+", "-").Trim('-');
            return lower ? slug.ToLowerInvariant() : slug;
        }

        /// <summary>Seconds as mm:ss.</summary>
        protected static string Clock(int seconds)
        {
            return (seconds / 60).ToString("00", CultureInfo.InvariantCulture) + ":" + (seconds % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>HD when the entry runs two minutes or more: the portal then also offers its HD rendition.</summary>
        protected static bool IsHd(Video v)
        {
            return v.Duration >= 120;
        }

        /// <summary>This portal's entries matching the search path's term group (still escaped).</summary>
        protected IList<Video> SearchHits(Catalogue catalogue, Match path)
        {
            return catalogue.Search(Name, PortalRequest.Decode(path.Groups["term"].Value));
        }

        /// <summary>The search path's page group.</summary>
        protected static int PathPage(Match path)
        {
            return int.Parse(path.Groups["page"].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>The query parameter as a number; <paramref name="fallback"/> when it is missing or no number.</summary>
        protected static int QueryNumber(PortalRequest request, string key, int fallback)
        {
            int value;
            return int.TryParse(request.Query[key], out value) ? value : fallback;
        }

        /// <summary>The page parameter (digits only, 1 when missing); false when it is something else.</summary>
        protected static bool TryPage(PortalRequest request, out int page)
        {
            return int.TryParse(request.Query["page"] ?? "1", NumberStyles.None, CultureInfo.InvariantCulture, out page);
        }
    }
}
