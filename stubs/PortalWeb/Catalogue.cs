// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. The catalogue (catalogue.xml beside
// the exe) is the one list of videos every portal renders its pages from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PortalWeb
{
    public sealed class Video
    {
        public string Id;
        public string Title;
        public string Description;
        public string Uploader;
        public int Duration;
        public int Views;
        public DateTime Date;
        public string[] Tags = new string[0];
        public string[] Portals = new string[0];
        public string Playlist;

        /// <summary>The duration as m:ss.</summary>
        public string DurationText
        {
            get { return (Duration / 60) + ":" + (Duration % 60).ToString("00"); }
        }

        public bool IsOn(string portal)
        {
            return Portals.Any(p => string.Equals(p, portal, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Every word of the term occurs in the title, description, tags or uploader.</summary>
        public bool Matches(string term)
        {
            string text = (Title + " " + Description + " " + Uploader + " " + string.Join(" ", Tags)).ToLowerInvariant();
            return Words(term).All(w => text.Contains(w));
        }

        internal static string[] Words(string term)
        {
            return (term ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public sealed class Catalogue
    {
        private readonly List<Video> videos;

        public Catalogue(IEnumerable<Video> videos)
        {
            this.videos = new List<Video>(videos);
        }

        public IList<Video> Videos
        {
            get { return videos; }
        }

        /// <summary>
        /// Reads &lt;catalogue&gt;&lt;video id title uploader duration views date portals [playlist]&gt;
        /// with &lt;description&gt; and &lt;tags&gt; (comma separated) children.
        /// </summary>
        public static Catalogue Load(string path)
        {
            XDocument doc = XDocument.Load(path);
            List<Video> list = new List<Video>();
            foreach (XElement e in doc.Root.Elements("video"))
            {
                Video v = new Video();
                v.Id = (string)e.Attribute("id");
                v.Title = (string)e.Attribute("title");
                v.Uploader = (string)e.Attribute("uploader");
                v.Duration = int.Parse((string)e.Attribute("duration"), CultureInfo.InvariantCulture);
                v.Views = int.Parse((string)e.Attribute("views"), CultureInfo.InvariantCulture);
                v.Date = DateTime.ParseExact((string)e.Attribute("date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                v.Portals = Split((string)e.Attribute("portals"));
                v.Playlist = (string)e.Attribute("playlist");
                v.Description = ((string)e.Element("description") ?? string.Empty).Trim();
                v.Tags = Split((string)e.Element("tags"));
                list.Add(v);
            }
            return new Catalogue(list);
        }

        /// <summary>catalogue.xml beside this assembly.</summary>
        public static Catalogue LoadDefault()
        {
            return Load(Path.Combine(Folder, "catalogue.xml"));
        }

        /// <summary>The folder this assembly was loaded from (its code base: test runners shadow-copy the file alone).</summary>
        internal static string Folder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(Catalogue).Assembly.CodeBase).LocalPath); }
        }

        /// <summary>The entries listed on the portal that match every word of the term, in catalogue order.</summary>
        public IList<Video> Search(string portal, string term)
        {
            return videos.Where(v => v.IsOn(portal) && v.Matches(term)).ToList();
        }

        public Video Find(string portal, string id)
        {
            return videos.FirstOrDefault(v => v.IsOn(portal) && v.Id == id);
        }

        /// <summary>Page <paramref name="index"/> (0-based) of <paramref name="size"/> items; past the end it is empty.</summary>
        public static IList<T> Page<T>(IList<T> items, int index, int size)
        {
            if (index < 0 || size <= 0)
            {
                return new List<T>();
            }
            return items.Skip(index * size).Take(size).ToList();
        }

        /// <summary>The names of the portal's playlists whose name contains every word of the term.</summary>
        public IList<string> Playlists(string portal, string term)
        {
            string[] words = Video.Words(term);
            return videos.Where(v => v.IsOn(portal) && !string.IsNullOrEmpty(v.Playlist))
                .Select(v => v.Playlist).Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(name => words.All(w => name.ToLowerInvariant().Contains(w))).ToList();
        }

        /// <summary>The portal's entries in the named playlist (case-insensitive), in catalogue order.</summary>
        public IList<Video> Playlist(string portal, string name)
        {
            return videos.Where(v => v.IsOn(portal) && string.Equals(v.Playlist, name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static string[] Split(string text)
        {
            return (text ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }
    }
}
