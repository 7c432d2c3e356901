// Stand-in for Freedb2, the outside CD client iCon's CFreedb uses: CDDrive reads an audio CD's
// table of contents (a device) and FreedbHelper asks the freedb CD database server and a cover
// search service (servers that can't be had here). Only the members CFreedb calls are here.
// CDDrive is real: it reads the track table from the Track##.cda files Windows shows for an audio
// CD and builds the CDDB query (disc ID, track offsets, length) from it. FreedbHelper checks the
// query and answers as a server with no entries would: no match (202), no entry to read (401) and
// no covers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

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
        /// code: 500 for a malformed query, else 202 (no match).
        /// </summary>
        public string Query(string query, ref QueryResult result, ref QueryResultCollection results)
        {
            result = null;
            results = null;
            if (!IsValidQuery(query))
            {
                return "500";
            }
            return "202";
        }

        /// <summary>Reads an entry found by Query: 210 with the entry, 401 when there is none.</summary>
        public string Read(QueryResult result, ref CDEntry entry)
        {
            entry = null;
            return "401";
        }

        public string[] findCoverPicture(string searchTerm)
        {
            return new string[0];
        }

        public string[] findCoverPicture(string searchTerm, double aspectRatio)
        {
            return new string[0];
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
