// Stand-in for Freedb2, the outside CD client iCon's CFreedb uses: CDDrive reads an audio CD's
// table of contents (a device) and FreedbHelper asks the freedb CD database server and a cover
// search service (servers that can't be had here). Only the members CFreedb calls are here.
// CDDrive is real: it reads the track table from the Track##.cda files Windows shows for an audio
// CD and builds the CDDB query (disc ID, track offsets, length) from it. FreedbHelper is a small
// CD database and cover search of its own: it answers from the disc catalogue discs.xml beside
// this assembly (copied from stubs/OutsideComponents with the blank cover images it names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Freedb2
{
    public class Track
    {
        public string Title;
    }

    public class CDEntry
    {
        public string Artist;
        public string Title;
        public string Genre;
        public string Year;
        public List<Track> Tracks = new List<Track>();
    }

    public class QueryResult
    {
        public string Category;
        public string Discid;
        public string Artist;
        public string Title;

        public override string ToString()
        {
            return Artist + " / " + Title;
        }
    }

    public class QueryResultCollection : List<QueryResult>
    {
    }

    public class Site
    {
        public string SiteAddress;
    }

    public class FreedbHelper
    {
        public string ClientName;
        public string Hostname;
        public string UserName;
        public string Version;
        public Site CurrentSite;

        private string sDefaultSiteAddress;

        public void SetDefaultSiteAddress(string siteAddress)
        {
            sDefaultSiteAddress = siteAddress;
        }

        /// <summary>
        /// Answers a CDDB "cddb query" (disc ID, track count, offsets, seconds) with a CDDB status
        /// code: 500 for a malformed query, else by the disc ID in the catalogue: 200 with result
        /// for one entry, 210 with results for several, 202 for none.
        /// </summary>
        public string Query(string query, ref QueryResult result, ref QueryResultCollection results)
        {
            result = null;
            results = null;
            if (!IsValidQuery(query))
            {
                return "500";
            }
            string discId = query.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2];
            QueryResultCollection found = new QueryResultCollection();
            foreach (XmlElement disc in LoadCatalogue())
            {
                if (string.Equals(disc.GetAttribute("discid"), discId, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(new QueryResult
                    {
                        Category = disc.GetAttribute("category"),
                        Discid = disc.GetAttribute("discid"),
                        Artist = disc.GetAttribute("artist"),
                        Title = disc.GetAttribute("title")
                    });
                }
            }
            if (found.Count == 0)
            {
                return "202";
            }
            if (found.Count == 1)
            {
                result = found[0];
                return "200";
            }
            results = found;
            return "210";
        }

        /// <summary>Reads an entry found by Query: 210 with the entry, 401 when there is none.</summary>
        public string Read(QueryResult result, ref CDEntry entry)
        {
            entry = null;
            if (result == null)
            {
                return "401";
            }
            foreach (XmlElement disc in LoadCatalogue())
            {
                if (disc.GetAttribute("category") == result.Category &&
                    string.Equals(disc.GetAttribute("discid"), result.Discid, StringComparison.OrdinalIgnoreCase))
                {
                    entry = new CDEntry
                    {
                        Artist = disc.GetAttribute("artist"),
                        Title = disc.GetAttribute("title"),
                        Genre = disc.GetAttribute("genre"),
                        Year = disc.GetAttribute("year")
                    };
                    foreach (XmlElement track in disc.SelectNodes("track"))
                    {
                        entry.Tracks.Add(new Track { Title = track.InnerText });
                    }
                    return "210";
                }
            }
            return "401";
        }

        /// <summary>
        /// The covers (absolute file: URIs) of the discs whose artist or title holds every word of
        /// the search term.
        /// </summary>
        public string[] findCoverPicture(string searchTerm)
        {
            return FindCovers(searchTerm, double.NaN);
        }

        /// <summary>The same, keeping only covers whose width/height is within 0.1 of aspectRatio.</summary>
        public string[] findCoverPicture(string searchTerm, double aspectRatio)
        {
            return FindCovers(searchTerm, aspectRatio);
        }

        private static string[] FindCovers(string searchTerm, double aspectRatio)
        {
            string[] words = (searchTerm ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> covers = new List<string>();
            foreach (XmlElement disc in LoadCatalogue())
            {
                string artist = disc.GetAttribute("artist");
                string title = disc.GetAttribute("title");
                if (!Array.TrueForAll(words, word => artist.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                     title.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    continue;
                }
                double ratio = double.Parse(disc.GetAttribute("coverWidth"), CultureInfo.InvariantCulture) /
                               double.Parse(disc.GetAttribute("coverHeight"), CultureInfo.InvariantCulture);
                if (!double.IsNaN(aspectRatio) && Math.Abs(ratio - aspectRatio) > 0.1)
                {
                    continue;
                }
                covers.Add(new Uri(Path.Combine(CatalogueFolder(), disc.GetAttribute("cover"))).AbsoluteUri);
            }
            return covers.ToArray();
        }

        private static string CatalogueFolder()
        {
            return Path.GetDirectoryName(typeof(FreedbHelper).Assembly.Location);
        }

        private static XmlNodeList LoadCatalogue()
        {
            XmlDocument catalogue = new XmlDocument();
            catalogue.Load(Path.Combine(CatalogueFolder(), "discs.xml"));
            return catalogue.SelectNodes("/discs/disc");
        }

        private static bool IsValidQuery(string query)
        {
            if (query == null)
            {
                return false;
            }
            string[] parts = query.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            uint discId;
            int tracks;
            if (parts.Length < 5 || parts[0] != "cddb" || parts[1] != "query" ||
                !uint.TryParse(parts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out discId) ||
                !int.TryParse(parts[3], out tracks) || tracks <= 0 || parts.Length != 5 + tracks)
            {
                return false;
            }
            return true;
        }
    }

    public class CDDrive
    {
        // A CD sector is 1/75 s; track offsets in a CDDB query count the 2 s lead-in (150 frames).
        private const int FramesPerSecond = 75;
        private const int LeadIn = 150;

        private string sRoot;
        private readonly List<int> startFrames = new List<int>();
        private int iLeadOut;

        /// <summary>Opens the CD drive with this letter; false if it is no CD drive or holds no disc.</summary>
        public bool Open(char driveLetter)
        {
            sRoot = null;
            DriveInfo drive;
            try
            {
                drive = new DriveInfo(driveLetter.ToString());
            }
            catch (ArgumentException)
            {
                return false;
            }
            if (drive.DriveType != DriveType.CDRom || !drive.IsReady)
            {
                return false;
            }
            sRoot = drive.RootDirectory.FullName;
            return true;
        }

        /// <summary>Reads the track table of the disc again.</summary>
        public void Refresh()
        {
            if (sRoot == null)
            {
                throw new InvalidOperationException("No CD drive is open");
            }
            startFrames.Clear();
            iLeadOut = 0;
            string[] trackFiles = Directory.GetFiles(sRoot, "Track*.cda");
            Array.Sort(trackFiles, StringComparer.OrdinalIgnoreCase);
            foreach (string trackFile in trackFiles)
            {
                // A .cda file is a 44-byte RIFF "CDDA" record: the track's first sector at byte 28
                // and its length in sectors at byte 32.
                byte[] data = File.ReadAllBytes(trackFile);
                if (data.Length < 36 || Encoding.ASCII.GetString(data, 8, 4) != "CDDA")
                {
                    continue;
                }
                int start = BitConverter.ToInt32(data, 28);
                int length = BitConverter.ToInt32(data, 32);
                startFrames.Add(start + LeadIn);
                iLeadOut = Math.Max(iLeadOut, start + length + LeadIn);
            }
        }

        /// <summary>The CDDB query for the disc: "cddb query discid tracks offsets... seconds".</summary>
        public string GetCDDBQuery()
        {
            if (startFrames.Count == 0)
            {
                throw new InvalidOperationException("The disc has no audio tracks");
            }
            int digitSum = 0;
            foreach (int frame in startFrames)
            {
                for (int seconds = frame / FramesPerSecond; seconds > 0; seconds /= 10)
                {
                    digitSum += seconds % 10;
                }
            }
            int totalSeconds = iLeadOut / FramesPerSecond - startFrames[0] / FramesPerSecond;
            uint discId = (uint)((digitSum % 0xff) << 24 | totalSeconds << 8 | startFrames.Count);

            StringBuilder query = new StringBuilder();
            query.AppendFormat(CultureInfo.InvariantCulture, "cddb query {0:x8} {1}", discId, startFrames.Count);
            foreach (int frame in startFrames)
            {
                query.Append(' ').Append(frame.ToString(CultureInfo.InvariantCulture));
            }
            query.Append(' ').Append((iLeadOut / FramesPerSecond).ToString(CultureInfo.InvariantCulture));
            return query.ToString();
        }
    }
}
