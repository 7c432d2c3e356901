/*
 * Exposes a video portal search to COM clients as the LookUpSite object. The constructor picks a
 * parser from the website URL through ParserSettings; AnalyzeResults runs that parser's search and
 * assigns the result to the private SearchResult property, whose setter rebuilds the public
 * per-field arrays. The arrays are parallel: index i of links, titles, simages and the others all
 * describe the i-th video of the last stored result. CancelSearch passes a stop request on to the
 * same parser.
 */
using SolteVan.VideoSites2;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

using r = SolteVan.Representations;
using v2 = SolteVan.VideoSites2;


namespace VideoSites {
    /// <summary>
    /// COM-Schnittstelle zur COM-Instanz LookUpSite
    /// </summary>
    [Guid("D30CEB39-E179-47a9-8289-442F5026DD69")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("LookUpSite")]
    public class CLookUpSite: iLookUpSite {
        /// <summary>
        /// Starts as an empty result, so before the first search every array has length zero.
        /// </summary>
        private VideoSearchResult2 _SearchResult = new VideoSearchResult2();
        /// <summary>
        /// If this stays null, AnalyzeResults and CancelSearch do nothing.
        /// </summary>
        private VideoSiteParserBase2 _Parser;

        #region COM-Schnittstellenelemente
        // Eigenschaften
        public string[] links = new string[0];
        /// <summary>
        /// All of these arrays are replaced together by SetSearchResults after each stored search;
        /// they start empty.
        /// </summary>
        public string[] sAuthors = new string[0];
        public string[] sComments = new string[0];
        public string[] sEmbeddedPlayer = new string[0];
        public string[] simages = new string[0];
        public string[] sPlayTimes = new string[0];
        public string[] sRatings = new string[0];
        public string[] sViews = new string[0];
        public string[] titles = new string[0];
        private bool[] _IsHDVideo = new bool[0];
        /// <summary>
        /// One entry per video, each a copy of the search's SearchHQOnly flag rather than a
        /// per-video value.
        /// </summary>
        public bool[] IsHDVideo { // neu für hq only
            get { return this._IsHDVideo; }
            set { this._IsHDVideo = value; }
        }

        // Methoden
        public CLookUpSite(string sWebsite) {
            // The portal is fixed here from the URL and stays the same for the lifetime of this
            // object.
            ParserInformation2 pInfo = SolteVan.ParserSettings.Instance.GetParserInformationByUrl(sWebsite);
            _Parser = VideoSiteParserBase2.CreateParserInstance(pInfo);
        }

        public bool SearchHDOnly {
            get;
            set;
        }

        /// <summary>
        /// Returns the assembly version.
        /// </summary>
        public string Version {
            // Reads the file version attribute of the executing assembly.
            get {
                AssemblyFileVersionAttribute attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(
                    Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
                return attribute.Version;
            }
        }

        /// <summary>
        /// Sucht auf der per CLookUpSite gewählten Videoseite nach Videos
        /// </summary>
        public void AnalyzeResults(string searchTerm, int nNumberOfResults) {
            // Runs the search synchronously; the term and HD flag are set again on the returned
            // result before it is stored.
            if (_Parser != null) {
                VideoSearchResult2 result = _Parser.getVideoSearchResult(searchTerm, nNumberOfResults, SearchHDOnly);
                result.SearchTerm = searchTerm;
                result.SearchHQOnly = SearchHDOnly;
                // For NicoVideoParser the result is not stored, so the public arrays keep the
                // previous search's values.
                if (_Parser.GetType() == typeof(SolteVan.PortalParser.NicoVideoParser)) {
                    return;
                }
                this.SearchResult = result;
            }
        }

        /// <summary>
        /// Ruft die Videoseite auf die vom Entwickler angegeben worden ist
        /// </summary>
        /// <param name="pageNumber">Ganze Zahl. Versionunterstützung</param>
        [Obsolete("Only for VideoSites v1 Products.")]
        public void AnalyzeResults(string searchTerm, string pageNumber) {
            // Passes 0 as the wanted count; with the MTV parser shown here that records an
            // exception in the result and leaves every array empty.
            if (_Parser != null) {
                VideoSearchResult2 result = _Parser.getVideoSearchResult(searchTerm, 0, SearchHDOnly);
                result.SearchTerm = searchTerm;
                result.SearchHQOnly = SearchHDOnly;
                this.SearchResult = result;
            }
        }

        /// <summary>
        /// Stoppt die Recherche auf der Videoseite
        /// </summary>
        public void CancelSearch() {
            if (_Parser != null)
                _Parser.cancelVideoSearch();
        }
        #endregion

        #region private Methoden
        /// <summary>
        /// Assigning this property is the only path that refreshes the public arrays, so results
        /// must go through it rather than straight into _SearchResult.
        /// </summary>
        private VideoSearchResult2 SearchResult {
            get { return this._SearchResult; }
            set {
                this._SearchResult = value;
                this.SetSearchResults(value);
            }
        }

        private void SetSearchResults(VideoSearchResult2 Result) {
            this.sAuthors = getAuthors(Result);
            this.links =  getLinks(Result);
            this.sComments = getComments(Result);
            this.sEmbeddedPlayer = getEmbeddedPlayers(Result);
            this.simages = getImages(Result);
            this.sPlayTimes = getPlaytimes(Result);
            this.sRatings = getRatings(Result);
            this.sViews = getViews(Result);
            this.titles = getTitles(Result);
            this.IsHDVideo = getIsHDVideo(Result); // Für CollageSite die HD Information holen.
        }

        private string[] getAuthors(VideoSearchResult2 Result) {
            List<string> authors = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                // A field equal to the parser's not-found marker string becomes an empty string,
                // so COM clients never see the marker; the other text getters except getImages map
                // it the same way.
                if (video.Publisher == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    authors.Add(string.Empty);
                else
                    authors.Add(video.Publisher);
            }
            return authors.ToArray();
        }

        private string[] getLinks(VideoSearchResult2 Result) {
            List<string> links = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                if (video.VideoPageURL == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    links.Add(string.Empty);
                else
                    links.Add(video.VideoPageURL);
            }
            return links.ToArray();
        }

        private string[] getComments(VideoSearchResult2 Result) {
            List<string> descriptions = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                if (video.Description == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    descriptions.Add(string.Empty);
                else
                    descriptions.Add(video.Description);
            }
            return descriptions.ToArray();
        }

        private string[] getEmbeddedPlayers(VideoSearchResult2 Result) {
            List<string> players = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                if (video.EmbeddedCode == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    players.Add(string.Empty);
                else
                    players.Add(video.EmbeddedCode);
            }
            return players.ToArray();
        }

        private string[] getImages(VideoSearchResult2 Result) {
            List<string> images = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                // BlipTV items get a fixed placeholder image; for all other parsers the thumbnail
                // URL is passed on without the marker check.
                if (video.ParserName == "BlipTV") // Blip.TV liefert keine Videovorschaubilder im Seitenquelltext,
                    images.Add("http://www.videoportal.example/no-preview.png"); // deshalb ein Bild das anzeigt das es keine Videovorschau gibt.
                else
                    images.Add(video.ThumbnailUrl);
            }
            return images.ToArray();
        }

        private string[] getPlaytimes(VideoSearchResult2 Result) {
            List<string> durations = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                if (video.Duration == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    durations.Add(string.Empty);
                else
                    durations.Add(video.Duration);
            }
            return durations.ToArray();
        }

        private string[] getRatings(VideoSearchResult2 Result) {
            List<string> ratings = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                if (video.Rating == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    ratings.Add(string.Empty);
                else
                    ratings.Add(video.Rating);
            }
            return ratings.ToArray();
        }

        private string[] getViews(VideoSearchResult2 Result) {
            List<string> views = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                if (video.Views == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    views.Add(string.Empty);
                else
                    views.Add(video.Views);
            }
            return views.ToArray();
        }

        private string[] getTitles(VideoSearchResult2 Result) {
            List<string> titles = new List<string>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                if (video.Title == "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}")
                    titles.Add(string.Empty);
                else
                    titles.Add(video.Title);
            }
            return titles.ToArray();
        }

        /// <summary>
        /// Example: a search run with SearchHDOnly true that found 3 videos yields {true, true,
        /// true}.
        /// </summary>
        private bool[] getIsHDVideo(VideoSearchResult2 Result) { // Für CollageSite die HD Information holen.
            List<bool> abIsHD = new List<bool>();
            foreach (VideoSearchResultItem2 video in Result.Videos) {
                abIsHD.Add(Result.SearchHQOnly);
            }
            return abIsHD.ToArray();
        }
        #endregion
    }
}
