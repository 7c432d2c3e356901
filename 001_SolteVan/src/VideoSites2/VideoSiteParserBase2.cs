using System;
using System.Text;
using SolteVan.Helper;
using SolteVan.Representations;
using SolteVan.PortalParser;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Abstract Class for a parser. Contains all functions for video grabbing including HTTP-Communication
    /// </summary>
    public abstract class VideoSiteParserBase2 : IVideoSiteParserBase2
    {
        private const string htmlStartTagPattern = @"<[^>]*>";
        private const string htmlEndTagPattern = @"</[^>]*>";

        #region ##### Fields #####
        private string _userAgend;
        private ParserInformation2 _parserInformation;
        private CookieContainer _cookies;
        private bool _cancelVideoSearch;
        private bool _cancelPlaylistSearch;
        private Credentials2 _credentials;
        private bool _checkMode;
        #endregion



        #region ##### Abstract Functions #####
        /// <summary>
        /// Gets the regex patterns for parsing a video search result page
        /// </summary>
        /// <returns></returns>
        protected abstract string[] getVideoSearchRegexPattern();

        /// <summary>
        /// Gets the regex patterns for parsing a playlist search result page
        /// </summary>
        /// <returns></returns>
        protected abstract string[] getPlaylistSearchRegexPattern();

        /// <summary>
        /// Gets the QueryString for a video search
        /// </summary>
        /// <param name="searchTerm">Term to search for</param>
        /// <param name="pageNumberOrOffset">Page number or offset of results</param>
        /// <param name="results">Number of results</param>
        /// <param name="SearchHDOnly">Search only HD videos</param>
        /// <returns></returns>
        protected abstract QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly);

        /// <summary>
        /// Gets the QueryString for a playlist search
        /// </summary>
        /// <param name="searchTerm">Term to search for</param>
        /// <param name="pageNumberOrOffset">Page number or offset of results</param>
        /// <param name="results">Number of results</param>
        /// <returns></returns>
        protected abstract QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results);

        /// <summary>
        /// Gets the details of a video from a search result item
        /// </summary>
        /// <param name="searchResult"></param>
        /// <returns></returns>
        public abstract VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult);

        /// <summary>
        /// Searches videos for a search term
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="wantedResultCount"></param>
        /// <param name="SearchHDOnly"></param>
        /// <returns></returns>
        public abstract VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly);

        /// <summary>
        /// Searches playlists for a search term
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="resultCount"></param>
        /// <returns></returns>
        public abstract PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount);

        /// <summary>
        /// Gets a playlist from its url
        /// </summary>
        /// <param name="playlistUrl"></param>
        /// <returns></returns>
        public abstract PlaylistResult2 getPlaylist(string playlistUrl);

        /// <summary>
        /// Checks if the url is a playlist url of this site
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public abstract bool IsPlaylistQueryString(string url);

        /// <summary>
        /// Checks if the query string is a video url of this site
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public abstract bool IsVideoQueryString(string queryString);
        #endregion



        #region #### Events ####
        /// <summary>
        /// This event should be fired during loop where the parser is downloading video details
        /// </summary>
        public event ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2> VideoSearchProgress;
        /// <summary>
        /// Fires the VideoSearchProgress event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVideoSearchProgress(ParserVideoSearchProgressEventArgs2 e)
        {
            // Every handler sees the parser's own information, which overwrites whatever the
            // caller put into the event arguments.
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            // The null check skips the invocation when nobody has subscribed, since raising an
            // event with no handlers would throw.
            if (VideoSearchProgress != null)
            {
                // Delegates are immutable, so the clone is a fixed snapshot. Handlers added or
                // removed while this loop runs do not change the list being walked.
                ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2> eventFunction = (ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2>)VideoSearchProgress.Clone();
                // Handlers are called one at a time so that any of them can stop the rest. The
                // later handlers are skipped once one sets Cancel.
                foreach (ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2> eventHandler in eventFunction.GetInvocationList())
                {
                    eventHandler(this, e);
                    // The flag is read after each handler, so the handler that sets it still runs
                    // in full. Only the handlers after it are skipped.
                    if (e.Cancel)
                        break;
                }
            }
        }

        /// <summary>
        /// This event should be fired direct before a video result item was added to found videos list
        /// </summary>
        public event BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2> BeforeVideoSearchItemAdded;
        /// <summary>
        /// Fires the BeforeVideoSearchItemAdded event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBeforeVideoSearchItemAdded(BeforeParserVideoSearchItemAddedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (BeforeVideoSearchItemAdded != null)
            {
                // The handlers are walked one by one so that a handler can veto adding the item.
                // Once Cancel is set, the remaining handlers are not called.
                BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2> eventFunction = (BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2>)BeforeVideoSearchItemAdded.Clone();
                foreach (BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2> eventHandler in eventFunction.GetInvocationList())
                {
                    eventHandler(this, e);
                    // The caller is expected to read e.Cancel after this method returns to decide
                    // whether to add the item.
                    if (e.Cancel)
                        break;
                }
            }
        }

        /// <summary>
        /// This event should be fired after a search request was sent to video site
        /// </summary>
        public event ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2> VideoSearchStarted;
        /// <summary>
        /// Fires the VideoSearchStarted event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVideoSearchStarted(ParserVideoSearchStartedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (VideoSearchStarted != null)
            {
                ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2> eventFunction = (ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2>)VideoSearchStarted.Clone();
                // This event has no cancel check, so every subscribed handler always runs.
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired after a videosite has sent a successful result
        /// </summary>
        public event ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2> VideoSearchSuccessfullEnded;
        /// <summary>
        /// Fires the VideoSearchSuccessfullEnded event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVideoSearchSuccessfullEnded(ParserVideoSearchSuccessfullEndedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (VideoSearchSuccessfullEnded != null)
            {
                ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2> eventFunction = (ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2>)VideoSearchSuccessfullEnded.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired after parsers does not want to continue video search
        /// </summary>
        public event ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2> VideoSearchStopped;
        /// <summary>
        /// Fires the VideoSearchStopped event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVideoSearchStopped(ParserVideoSearchStoppedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (VideoSearchStopped != null)
            {
                ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2> eventFunction = (ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2>)VideoSearchStopped.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired when an search error comes on try to download video details or conncting to video site
        /// </summary>
        public event ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2> VideoSearchError;
        /// <summary>
        /// Fires the VideoSearchError event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVideoSearchError(ParserVideoSearchErrorEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (VideoSearchError != null)
            {
                ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2> eventFunction = (ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2>)VideoSearchError.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired when an item was added to found videos list
        /// </summary>
        public event ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2> VideoSearchItemAdded;
        /// <summary>
        /// Fires the VideoSearchItemAdded event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVideoSearchItemAdded(ParserVideoSearchItemAddedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (VideoSearchItemAdded != null)
            {
                ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2> eventFunction = (ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2>)VideoSearchItemAdded.Clone();
                eventFunction(this, e);
            }
        }



        /// <summary>
        /// This event should be fired direct before a playlist result item was added to found playlists list
        /// </summary>
        public event BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2> BeforePlaylistSearchItemAdded;
        /// <summary>
        /// Fires the BeforePlaylistSearchItemAdded event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBeforePlaylistSearchItemAdded(BeforeParserPlaylistSearchItemAddedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (BeforePlaylistSearchItemAdded != null)
            {
                BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2> eventFunction = (BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2>)BeforePlaylistSearchItemAdded.Clone();
                eventFunction(this, e);
            }
        }


        /// <summary>
        /// This event should be fired when an item was added to found playlists list
        /// </summary>
        public event ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2> PlaylistSearchItemAdded;
        /// <summary>
        /// Fires the PlaylistSearchItemAdded event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPlaylistSearchItemAdded(ParserPlaylistSearchItemAddedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (PlaylistSearchItemAdded != null)
            {
                ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2> eventFunction = (ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2>)PlaylistSearchItemAdded.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired during loop where the parser is downloading playlist details
        /// </summary>
        public event ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2> PlaylistSearchProgress;
        /// <summary>
        /// Fires the PlaylistSearchProgress event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPlaylistSearchProgress(ParserPlaylistSearchProgressEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (PlaylistSearchProgress != null)
            {
                ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2> eventFunction = (ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2>)PlaylistSearchProgress.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired after a search request was sent to video site
        /// </summary>
        public event ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2> PlaylistSearchStarted;
        /// <summary>
        /// Fires the PlaylistSearchStarted event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPlaylistSearchStarted(ParserPlaylistSearchStartedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (PlaylistSearchStarted != null)
            {
                ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2> eventFunction = (ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2>)PlaylistSearchStarted.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired after a playlistsite has sent a successful result
        /// </summary>
        public event ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2> PlaylistSearchSuccessfullEnded;
        /// <summary>
        /// Fires the PlaylistSearchSuccessfullEnded event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPlaylistSearchSuccessfullEnded(ParserPlaylistSearchSuccessfullEndedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (PlaylistSearchSuccessfullEnded != null)
            {
                ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2> eventFunction = (ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2>)PlaylistSearchSuccessfullEnded.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired after parsers does not want to continue playlist search
        /// </summary>
        public event ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2> PlaylistSearchStopped;
        /// <summary>
        /// Fires the PlaylistSearchStopped event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPlaylistSearchStopped(ParserPlaylistSearchStoppedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (PlaylistSearchStopped != null)
            {
                ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2> eventFunction = (ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2>)PlaylistSearchStopped.Clone();
                eventFunction(this, e);
            }
        }

        /// <summary>
        /// This event should be fired when an search error comes on try to download playlist details or conncting to playlist site
        /// </summary>
        public event ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2> PlaylistSearchError;
        /// <summary>
        /// Fires the PlaylistSearchError event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPlaylistSearchError(ParserPlaylistSearchErrorEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (PlaylistSearchError != null)
            {
                ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2> eventFunction = (ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2>)PlaylistSearchError.Clone();
                eventFunction(this, e);
            }
        }


        /// <summary>
        /// This event should be fired when the checkmode is changed
        /// </summary>
        public event ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2> CheckModeChanged;
        /// <summary>
        /// Fires the CheckModeChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCheckModeChanged(ParserCheckModeSwitchedEventArgs2 e)
        {
            if (e != null && ParserInformation != null)
                e.ParserInformation = ParserInformation;

            if (CheckModeChanged != null)
            {
                ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2> eventFunction = (ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2>)CheckModeChanged.Clone();
                eventFunction(this, e);
            }
        }
        #endregion




        #region ##### Properties #####
        /// <summary>
        /// Gets the used UserAgend
        /// </summary>
        public virtual string UserAgend
        {
            get { return _userAgend; }
            set { _userAgend = value; }
        }


        /// <summary>
        /// Gets informations about parser
        /// </summary>
        public virtual ParserInformation2 ParserInformation
        {
            get { return _parserInformation; }
            set { _parserInformation = value; }
        }

        /// <summary>
        /// Gets the stored cookies
        /// </summary>
        public virtual CookieContainer Cookies
        {
            get { return _cookies; }
            set { _cookies = value; }
        }

        /// <summary>
        /// Gets if the parser allowed to continue video search
        /// </summary>
        protected virtual bool CancelVideoSearch
        {
            get { return _cancelVideoSearch; }
            set { _cancelVideoSearch = value; }
        }

        /// <summary>
        /// Gets if the parser allowed to continue playlist search
        /// </summary>
        protected virtual bool CancelPlaylistSearch
        {
            get { return _cancelPlaylistSearch; }
            set { _cancelPlaylistSearch = value; }
        }




        /// <summary>
        /// Gets the user credentials
        /// </summary>
        public virtual Credentials2 UserCredentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        /// <summary>
        /// Gets or sets if checkmode is enabled. In checkmode the parser should not parse every page only one search page
        /// </summary>        
        public virtual bool IsCheckMode
        {
            get { return _checkMode; }
            set
            {
                _checkMode = value;
                // The event fires on every assignment, even when the new value equals the old one.
                OnCheckModeChanged(new ParserCheckModeSwitchedEventArgs2(value));
            }
        }
        #endregion



        #region ##### Construcors #####
        /// <summary>
        /// Default contructor of class
        /// </summary>
        public VideoSiteParserBase2()
        {
            // This default is sent as the User-Agent header on every request until a subclass or
            // caller replaces it.
            _userAgend = @"Mozilla/5.0 (compatible; MSIE 7.0; Windows NT 5.1)";
            // One container is kept for the parser's whole lifetime. Session cookies therefore
            // carry over from one request to the next, for example after a login.
            _cookies = new CookieContainer();
            _credentials = new Credentials2();
            // A new parser starts with both search flags cleared. Nothing in this class resets
            // them after a cancel, so the search code is left to clear them.
            _cancelVideoSearch = false;
            _checkMode = false;
        }

        /// <summary>
        /// Constrcutor of class
        /// </summary>
        /// <param name="ParserInfo"></param>
        public VideoSiteParserBase2(ParserInformation2 ParserInfo)
            : this()
        {
            _parserInformation = ParserInfo;
            // ParserInfo must not be null, because its ParserName is read here and a null value
            // throws before the object is usable.
            _credentials.ParserName = ParserInfo.ParserName;
        }
        #endregion



        #region ##### Functions #####
        /// <summary>
        /// Terminate a current video search process
        /// </summary>
        public void cancelVideoSearch()
        {
            CancelVideoSearch = true;
        }

        /// <summary>
        /// Terminate a current playlist search process
        /// </summary>
        public void cancelPlaylistSearch()
        {
            CancelPlaylistSearch = true;
        }









        /// <summary>
        /// Prepares text for adding to video item informations
        /// </summary>
        /// <param name="Text">Text to prepare</param>
        /// <returns>Prepared text</returns>
        protected virtual string prepareString(string Text)
        {
            // The order matters. Tags are removed while entities are still encoded, so text such
            // as "&lt;b&gt;" survives as a literal "<b>" rather than being stripped.
            Text = removeHtmlTagsFromString(Text);
            // HtmlDecode runs before the numeric pass so that double-encoded input is handled. For
            // example, "&amp;#65;" becomes "&#65;" here and then "A" in removeSpecialChars.
            Text = removeHtmlSpecialChars(Text);
            Text = removeSpecialChars(Text);
            // Trim runs last, so whitespace left behind by removed tags at either end is also
            // dropped.
            return Text.Trim();
        }

        /// <summary>
        /// Removes all Html Start/End-Tags from Text
        /// </summary>
        /// <param name="Text">Text to remove Html Tags from</param>
        /// <returns></returns>
        protected virtual string removeHtmlTagsFromString(string Text)
        {
            // The pattern "<[^>]*>" matches any tag from "<" to the next ">", including closing
            // tags. A stray "<" with no later ">" is left in place.
            Regex exp = new Regex(htmlStartTagPattern);
            if (exp.IsMatch(Text))
                Text = exp.Replace(Text, "");

            exp = new Regex(htmlEndTagPattern);
            if (exp.IsMatch(Text))
                Text = exp.Replace(htmlEndTagPattern, "");

            return Text;
        }

        /// <summary>
        /// Removes all special chars like &#128; in a string
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        protected virtual string removeSpecialChars(string Text)
        {
            StringBuilder newText = new StringBuilder(Text);
            // The group accepts zero or more digits. An empty group, as in "&#;", makes int.Parse
            // throw a FormatException.
            string exp = "&#(?<Char>[\\d]*);";
            Regex regex = new Regex(exp);

            // Matches are taken from an unchanged copy of the text. Replacing in the builder
            // therefore cannot shift or invalidate the matches still to be processed.
            MatchCollection matches = regex.Matches(newText.ToString());
            foreach (Match match in matches)
            {
                // The digits are decimal only. Hex forms such as "&#x41;" do not match, and a run
                // of digits beyond int.MaxValue makes int.Parse throw an OverflowException.
                int charNr = int.Parse(match.Groups["Char"].Value);
                // The cast keeps only the low 16 bits. For example, 65 gives 'A', and 65601 (65536
                // + 65) also gives 'A'.
                char zChar = (char)charNr;
                string replaceString = zChar.ToString();

                // StringBuilder.Replace changes every occurrence of the entity at once. A repeated
                // entity is replaced on its first match and is then simply not found again.
                newText.Replace(match.Value, replaceString);
            }

            return newText.ToString();
        }

        /// <summary>
        /// Removes all Html special chars like &amp; in a string
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        protected virtual string removeHtmlSpecialChars(string Text)
        {
            // HttpUtility.HtmlDecode turns named and numeric entities into characters. For
            // example, "&amp;" becomes "&".
            return HttpUtility.HtmlDecode(Text);
        }


        /// <summary>
        /// Generates an embeddable HTML-Code for given url. (http://www.youtube.com/v/xcsagvfs-fs"; ...etc)
        /// </summary>
        /// <param name="videoUrl">URL for the player</param>
        /// <returns></returns>
        public static string GenerateEmbeddedCode(string videoUrl)
        {
            string embeddedUrl = videoUrl;
            // Both null and empty input produce an empty URL, so the format call below never
            // receives null.
            if (!String.IsNullOrEmpty(videoUrl))
                embeddedUrl = videoUrl;
            else
                embeddedUrl = "";

            string objectTag = "";
            string width = StringConstants.sWidth;
            string height = StringConstants.sHeight;

            // Placeholder {0} is the width, {1} is the height and {2} is the player URL. The URL
            // appears twice, once in the movie param and once in the embed src, and it is inserted
            // HTML attribute encoded.
            objectTag = "<object width=\"{0}\" height=\"{1}\"><param name=\"quality\" value=\"high\" />";
            objectTag += "<param name=\"bgcolor\" value=\"#B7C0C7\" />";
            objectTag += "<param name=\"movie\" value=\"{2}\"></param>";
            objectTag += "<embed src=\"{2}\" quality=\"high\" bgcolor=\"#B7C0C7\" type=\"application/x-shockwave-flash\" width=\"{0}\" height=\"{1}\"></embed></object>";

            // With a URL of "x", the output starts with <object width="434" height="336"> and ends
            // with an embed tag whose src is "x".
            objectTag = String.Format(objectTag, width, height, HttpUtility.HtmlAttributeEncode(embeddedUrl));
            return objectTag;
        }


        /// <summary>
        /// Generates an embeddable HTML-Code for portal sites for given url. (http://www.youtube.com/v/xcsagvfs-fs"; ...etc)
        /// </summary>
        /// <param name="videoUrl">URL for the player</param>
        /// <returns></returns>
        protected virtual string GenerateEmbeddedCodeForPortal(string videoUrl)
        {
            // This hook currently returns exactly the same markup as GenerateEmbeddedCode.
            // Subclasses override it to change portal output only.
            return GenerateEmbeddedCode(videoUrl);
        }
        #endregion




        #region ##### Factory #####
        /// <summary>
        /// Creates a new Instance of VideoSiteParserBase
        /// </summary>
        /// <param name="ParserInfo">ParserInfo to load with parser</param>
        /// <returns>New Instance of VideoSiteParserBase</returns>
        public static VideoSiteParserBase2 CreateParserInstance(ParserInformation2 ParserInfo)
        {
            // The fallback parser is created first, so an unmatched name also returns an
            // UnknownParser rather than null.
            VideoSiteParserBase2 currentParser = new UnknownParser(ParserInfo);

            // Retrieving all Parsers in current assembly
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Only the assembly containing this class is scanned. Parsers defined in other
                // assemblies are never found.
                System.Type[] types = assembly.GetTypes();
                // The types are walked in the order the assembly returns them, and the first name
                // match wins.
                foreach (System.Type type in types)
                {
                    // Filter: only types which a derived from current class
                    if (type.BaseType == typeof(VideoSiteParserBase2))
                    {
                        // Receiving ParserAttribute of current type
                        ParserAttribute attr = (ParserAttribute)System.Attribute.GetCustomAttribute(type, typeof(ParserAttribute));

                        // Comparing Parsername to names in ParserAttribute
                        if (ParserInfo.ParserName == attr.Name)
                        {
                            // The chosen type must have a public constructor that takes a single
                            // ParserInformation2, or CreateInstance throws and the catch falls
                            // back to UnknownParser.
                            currentParser = (VideoSiteParserBase2)System.Activator.CreateInstance(type, new object[] { ParserInfo });
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure falls back to UnknownParser. This includes a direct subclass with no
                // ParserAttribute and an exception thrown by a parser's constructor.
                currentParser = new UnknownParser(ParserInfo);
            }

            return currentParser;
        }
        #endregion




        #region ##### Comunication #####
        /// <summary>
        /// Makes a GET/POST-Request and returns Response
        /// </summary>
        /// <param name="Address">URL for Request</param>
        /// <param name="Data">Transmitted Data</param>
        /// <param name="Method">Transfer Method POST or GET</param>
        /// <param name="ContentType">MIME TYPE</param>
        /// <param name="Encoding">Chars Encoding</param>
        /// <returns>Response as String</returns>
        protected virtual string MakeRequestAndGetResponseText(string Address, string Data, string Method, string ContentType, Encoding Encoding)
        {
            // The data is always given a leading "?". For example, "q=cats" becomes "?q=cats",
            // while "?q=cats" is left unchanged.
            if (!string.IsNullOrEmpty(Data) && Data[0] != '?')
                Data = "?" + Data;

            // QueryString Objekt erzeugen
            QueryString qs = new QueryString();
            qs.Address = Address;
            // A null Data value becomes an empty string, so the Length and Write calls in the POST
            // branch never see null.
            qs.Data = Data == null ? string.Empty : Data;

            // Und Answer holen und zurückliefern
            return MakeRequestAndGetResponseText(qs, Method, ContentType, Encoding);
        }

        /// <summary>
        /// Makes a GET/POST-Request and returns Response
        /// </summary>
        /// <param name="QueryString">QueryString with Address and Data</param>
        /// <param name="Method">Transfer Method POST or GET</param>
        /// <param name="ContentType">MIME TYPE</param>
        /// <param name="Encoding">Chars Encoding</param>
        /// <returns>Response as String</returns>
        protected virtual string MakeRequestAndGetResponseText(QueryString QueryString, string Method, string ContentType, Encoding Encoding)
        {
            // Define Variablen
            string responseString = string.Empty;
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            // Prepare Request - GET / POST

            switch (Method.ToLower())
            {
                // POST - QueryString is in Content
                case "post":
                    // For POST, the address is used as it stands and the data travels in the body,
                    // including any leading "?".
                    request = (HttpWebRequest)WebRequest.Create(QueryString.Address);
                    request.Method = "Post";
                    // ContentLength is the UTF-8 byte count of Data. It must be set before
                    // GetRequestStream, because the length cannot change once the stream is open.
                    request.ContentLength = System.Text.Encoding.UTF8.GetByteCount(QueryString.Data);
                    using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                    {
                        writer.Write(QueryString.Data);
                    }
                    break;

                // GET - QueryString is in URI
                default:
                    // Method is compared in lower case, so "POST", "Post" and "post" all choose
                    // the POST branch. Any other value, including "get" or "put", is sent as GET.
                    // A null Method throws at ToLower.
                    request = (HttpWebRequest)WebRequest.Create(QueryString.ToString());
                    request.Method = "Get";
                    break;
            }

            // BasicHeaderConfiguration
            request.UserAgent = this.UserAgend;
            // The request shares this parser's container by reference, so cookies set by the
            // server during this call, including those set across redirects, land directly in
            // Cookies.
            request.CookieContainer = this.Cookies;
            request.ContentType = ContentType;
            // Redirects are followed automatically. The text that is read therefore comes from the
            // final location.
            request.AllowAutoRedirect = true;

            // Prepare Answer
            response = (HttpWebResponse)request.GetResponse();

            // Save Cookies
            CookieContainer aggregatedCookies = request.CookieContainer;
            // Adding response.Cookies to the same container replaces cookies that have the same
            // name, domain and path instead of duplicating them.
            aggregatedCookies.GetCookies(request.RequestUri);
            // GetResponse throws a WebException for error status codes, so only successful or
            // redirect-free status codes reach this point. In that case, a status other than OK
            // yields an empty string.
            this.Cookies.Add(response.Cookies);

            // When Answer is OK
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // open Stream
                using (StreamReader strmr = new StreamReader(response.GetResponseStream(), Encoding))
                {
                    // read from Stream
                    responseString = strmr.ReadToEnd();
                }
            }
            // Close Answer
            response.Close();

            // And return Result
            return responseString;
        }
        #endregion
    }
}
