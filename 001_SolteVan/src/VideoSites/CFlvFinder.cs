using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Reflection;
using System.Net.Cache;
using System.Web;
using SolteVan;
using SolteVan.Common;
using SolteVan.Representations;
using SolteVan.VideoSites1;
using SolteVan.VideoSites2;

namespace VideoSites
{
    /// <summary>
    /// COM-visible entry point. With ClassInterfaceType.None, callers reach only members of
    /// iFlvFinder.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0527A113-F3F4-4b1e-9CA0-D3E83E64B9D7")]
    [ProgId("FlvFinder")]
    public class CFlvFinder : iFlvFinder
    {
        public enum QueryResult
        {
            LinkFound,
            MultipleLinksFound,
            ProtectedContent,
            RtmpStream,
            ExternalVideo,
            ErrorParsingWebPage,
            OtherError,
            VideoRemoved,
            PlaylistEntriesFound
        }
        #region member variables
        public string sFLVVideoTitle;    //title of downloaded SWF- or FLV-file
        public string sFLVVideoUrl;      //video URL of SWF- or FLV-file
        private string[] m_sMultipleFiles;  //list of URLs if WEB page contains more then one flash video
        private string[] m_sPlaylistEntries;
        private string m_sPlaylistTitle;
        private string sFileExtension;     //file extension of SWF- or FLV-file
        public bool bEnableMp4;
        /// <summary>
        /// Replaced by the parser's cookies after each successful extraction, so a caller can
        /// download the link with the same session.
        /// </summary>
        public CookieContainer g_cookies;
        #endregion

        #region private member variables
        private string sFlvUrlFilePath;    //file path of temporary SWF- or FLV-file
        #endregion

        #region public properties

        /// <summary>
        /// Return the current Version of the Assembly.
        /// </summary>
        public string Version
        {
            get
            {
                AssemblyFileVersionAttribute attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
                return attribute.Version;
            }
        }

        /// <summary>
        /// Accessor for returning the downloaded video file's title
        /// </summary>
        /// <returns>The downloaded video file's title</returns>
        public string FlashVideoTitle
        {
            get
            {
                return sFLVVideoTitle;
            }
        }

        /// <summary>
        /// Accessor for returning the downloaded video file's URL 
        /// </summary>
        /// <returns>The downloaded video file's URL</returns>
        public string FlashVideoUrl
        {
            get
            {
                return sFLVVideoUrl;
            }
        }

        /// <summary>
        /// Accessor for returning the downloaded video files
        /// </summary>
        /// <returns>One ore more FLV- or SWF-file URLs</returns>
        public string[] MultipleFlashFiles
        {
            get
            {
                return m_sMultipleFiles;
            }
        }

        public string[] PlaylistEntries
        {
            get
            {
                return m_sPlaylistEntries;
            }
        }

        public string PlaylistTitle
        {
            get
            {
                return m_sPlaylistTitle;
            }
        }

        /// <summary>
        /// Accessor for returning the downloaded video's file extension 
        /// </summary>
        /// <returns>SWF- or FLV-file extension</returns>
        public string FileExtension
        {
            get
            {
                return sFileExtension;
            }
        }

        /// <summary>
        /// Accessor for setting NicoNico Douga EMail
        /// </summary>
        /// <returns>NicoNico Douga EMail</returns>
        public string NicoEmailAddress
        {
            get
            {
                return sNicoEmailAddress;
            }
            set
            {
                sNicoEmailAddress = value;
            }
        }
        private string sNicoEmailAddress;

        public string NicoPassword
        {
            get
            {
                return sNicoPassword;
            }
            set
            {
                sNicoPassword = value;
            }
        }
        private string sNicoPassword;
        #endregion

        #region IflvFinder members
        /// <summary>
        /// Init() of VideoSites Object. Determination of temporary file path and removing of temp-files.
        /// </summary>
        /// <param name="sAppManufacturer">Name of Manufacturer</param>
        /// <param name="sAppName">Name of Application</param>
        public void Init(string sAppManufacturer, string sAppName)
        {
            // The folder is per user: roaming AppData\Manufacturer\AppName. A failed create is
            // ignored and later file work may then fail.
            string sApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            sApplicationPath += "\\" + sAppManufacturer + "\\" + sAppName;

            DirectoryInfo di = new DirectoryInfo(sApplicationPath);
            try
            {
                if (!di.Exists)
                {
                    di.Create();
                }
            }
            catch
            {
            }

            // Set to the folder with a trailing backslash first, because removeDownloadedHtmlFiles
            // cuts the path back at the last backslash.
            sFlvUrlFilePath = sApplicationPath + "\\";

            try
            {
                // Deletes every .hvs file in the application folder itself.
                this.removeDownloadedHtmlFiles();
            }
            catch
            {
            }

            sFlvUrlFilePath = sApplicationPath;

            // Picks the first free name: flvhtml_0000.hvs, then flvhtml_0001.hvs and so on.
            int i = 0;
            while (File.Exists(sFlvUrlFilePath + "\\flvhtml" + string.Format("_{0:0000}", i) + ".hvs"))
            {
                i++;
            }

            sFlvUrlFilePath = sFlvUrlFilePath + "\\flvhtml" + string.Format("_{0:0000}", i) + ".hvs";
        }

        /// <summary>
        /// Init without Parameters. This Method is just for the VideoSites 1. 
        /// Here the Temp File path is initalized but you lose the entire Cache function.
        /// </summary>
        public void Init()
        {
            // The file created by GetTempFileName is left behind; only the name with ".hvs" added
            // is used.
            this.sFlvUrlFilePath = Path.GetTempFileName() + ".hvs";
        }

        /// <summary>
        /// Seach for temp files an delete them.
        /// </summary>
        private void removeDownloadedHtmlFiles()
        {
            // Throws if the path contains no backslash; Init calls this inside a catch-all.
            string sPath = this.sFlvUrlFilePath.Remove(this.sFlvUrlFilePath.LastIndexOf(@"\"));
            DirectoryInfo di = new DirectoryInfo(sPath);
            if (di.Exists)
            {
                FileInfo[] fis = di.GetFiles("*.hvs");
                for (int i = 0; i < fis.Length; i++)
                {
                    try
                    {
                        fis[i].Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Method to handle a video url
        /// </summary>
        /// <param name="sInputUrl">URL of WEB page containing the FLV or SWF file</param>
        /// <returns>True if FLV- or SWF-file could be extracted, false due to an error</returns>
        [Obsolete("Only for VideoSites v1 Products.")]
        public bool GetFLVVideoUrl(string sInputUrl)
        {
            return this.GetVideoUrl(sInputUrl) == QueryResult.LinkFound;
        }

        /// <summary>
        /// Resolves the parser from the URL, then fills either the playlist fields or the title,
        /// URL and extension fields. Fields not touched by a call keep the values from earlier
        /// calls.
        /// </summary>
        public CFlvFinder.QueryResult GetVideoUrl(string sInputUrl)
        {
            // get parser by url
            ParserInformation2 pi = ParserSettings.Instance.GetParserInformationByUrl(sInputUrl);
            this._Parser = VideoSiteParserBase2.CreateParserInstance(pi);
            if (this._Parser != null)
            {
                // assign credentials
                this._Parser.UserCredentials.Password = this.NicoPassword;
                this._Parser.UserCredentials.Mail = this.NicoEmailAddress;

            }
            else
            {
                return QueryResult.OtherError;
            }

            if (this.UrlIsPlayListUrl(sInputUrl))
            {
                try
                {
                    PlaylistResult2 pr = this._Parser.getPlaylist(sInputUrl);
                    this.m_sPlaylistTitle = pr.Title;
                    this.m_sPlaylistEntries = this.getPlayListUrls(pr.Videos);
                    return CFlvFinder.QueryResult.PlaylistEntriesFound;
                }
                catch (PlaylistNotSupportException)
                {
                    this.m_sPlaylistTitle = string.Empty;
                    this.m_sPlaylistEntries = new string[0];
                    return QueryResult.OtherError;
                }
            }
            else
            {
                // create search result because we want a video item
                SemiSearchResultItem sr = new SemiSearchResultItem();
                sr.VideoPageURL = sInputUrl;
                sr.ParserName = pi.ParserName;

                // VideoItem Parse
                try
                {
                    // extract item
                    VideoItemResult2 vi = this._Parser.getVideoItem(sr);

                    if (vi != null && vi.VideoItem != null)
                    {
                        this.g_cookies = this._Parser.Cookies;
                        this.sFLVVideoTitle = vi.VideoItem.Title;

                        if (vi.VideoItem.Videos != null && vi.VideoItem.Videos.Count > 0)
                        {
                            VideoInfo2 video = null;

                            // select video version
                            if (this.bEnableMp4 && vi.VideoItem.HasHQVideo)
                            {
                                video = this.GetHighestResolutionVideo(vi.VideoItem);
                            }
                            else
                            {
                                video = this.GetLowestResolutionVideo(vi.VideoItem);
                            }

                            this.sFLVVideoUrl = video.Url;
                            this.sFileExtension = string.Format("{0}", video.Extension);
                        }
                        // Reached even when Videos is empty; the URL and extension then keep their
                        // earlier values.
                        return this.mapExtractionToQueryResult(vi);
                    }
                }
                catch (Exception)
                {

                }
                return QueryResult.OtherError;
            }
        }

        public CFlvFinder()
        {
            this.g_cookies = new CookieContainer();
            this.bEnableMp4 = false;
            this.m_sMultipleFiles = new string[0];
            this.m_sPlaylistEntries = new string[0];
            this.m_sPlaylistTitle = string.Empty;
            this.sFileExtension = string.Empty;
            this.sFlvUrlFilePath = string.Empty;
            this.sFLVVideoTitle = string.Empty;
            this.sFLVVideoUrl = string.Empty;
            this.sNicoEmailAddress = string.Empty;
            this.sNicoPassword = string.Empty;
        }
        #endregion

        #region Private Propreties
        private VideoSiteParserBase2 _Parser { get; set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Compares width only. Ties keep the earlier entry, so the first of equal widths wins.
        /// Videos must be non-empty.
        /// </summary>
        private VideoInfo2 GetHighestResolutionVideo(VideoItem2 Item)
        {
            VideoInfo2 HighestVi = Item.Videos[0];

            foreach (VideoInfo2 Vi in Item.Videos)
            {
                if (Vi.Resolution.X > HighestVi.Resolution.X)
                {
                    HighestVi = Vi;
                }
            }
            return HighestVi;
        }

        private VideoInfo2 GetLowestResolutionVideo(VideoItem2 Item)
        {
            VideoInfo2 LowestVi = Item.Videos[0];

            foreach (VideoInfo2 Vi in Item.Videos)
            {
                if (Vi.Resolution.X < LowestVi.Resolution.X)
                {
                    LowestVi = Vi;
                }
            }
            return LowestVi;
        }

        private QueryResult mapExtractionToQueryResult(VideoItemResult2 Item)
        {
            // This relies on ProtocolType2 equality matching by value; ContentFound without HTTP
            // among the protocols is reported as an RTMP stream.
            if (Item.ExtractionResult == VideoItemExtractionResult2.ContentFound && !Item.VideoItem.Protocols.Contains(new ProtocolType2() { Name = "HTTP" }))
            {
                return QueryResult.RtmpStream;
            }

            if (Item.ExtractionResult == VideoItemExtractionResult2.ContentFound && Item.VideoItem.Protocols.Contains(new ProtocolType2() { Name = "HTTP" }))
            {
                return QueryResult.LinkFound;
            }

            if (Item.ExtractionResult == VideoItemExtractionResult2.ParsingError)
            {
                return QueryResult.ErrorParsingWebPage;
            }

            // Location-based blocks are reported to COM callers as protected content.
            if (Item.ExtractionResult == VideoItemExtractionResult2.ProtectedContent || Item.ExtractionResult == VideoItemExtractionResult2.LocationBasedContent)
            {
                return QueryResult.ProtectedContent;
            }

            if (Item.ExtractionResult == VideoItemExtractionResult2.VideoRemoved)
            {
                return QueryResult.VideoRemoved;
            }

            return QueryResult.OtherError;
        }

        private string[] getPlayListUrls(IEnumerable<VideoSearchResultItem2> Results)
        {
            List<String> entries = new List<string>();
            foreach (VideoSearchResultItem2 vi in Results)
            {
                entries.Add(vi.VideoPageURL);
            }
            return entries.ToArray();
        }

        private bool UrlIsPlayListUrl(string url)
        {
            if (this._Parser != null)
            {
                bool isPlaylist = this._Parser.IsPlaylistQueryString(url);
                return isPlaylist;
            }
            return false;
        }
        #endregion
    }
}
