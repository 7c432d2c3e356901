using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.XPath;
using System.Diagnostics;
using System.Xml;
using System.Reflection;
using SolteVan.Representations;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Core class with all base functionallity
    /// </summary>
    public class VideoSites2Core : IVideoSites2Core, INotifyPropertyChanged
    {
        //event essentials
        #region Event essentials
        /// <summary>
        /// Raised when search for resolved videos starts
        /// </summary>
        public event VideoSearchStartedEventHandler2<VideoSearchStartedEventArgs2> VideoSearchStarted;

        /// <summary>
        /// Raises VideoSearchStarted event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnVideoSearchStarted(VideoSearchStartedEventArgs2 e)
        {
            // The handler list is cloned before it is invoked, so subscribers that add or remove
            // handlers during the call do not change the list being run. The same pattern is used
            // for every event raised below.
            if (VideoSearchStarted != null)
            {
                VideoSearchStartedEventHandler2<VideoSearchStartedEventArgs2> temp = (VideoSearchStartedEventHandler2<VideoSearchStartedEventArgs2>)VideoSearchStarted.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when search for playlists starts.
        /// </summary>
        /// <remarks>
        /// Playlists are always unresolved, so you may get the same result set from <see cref="PlaylistSearchEnded"/>
        /// </remarks>
        public event PlaylistSearchStartedEventHandler2<PlaylistSearchStartedEventArgs2> PlaylistSearchStarted;

        /// <summary>
        /// Raises PlaylistSearchStarted Event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnPlaylistSearchStarted(PlaylistSearchStartedEventArgs2 e)
        {
            if (PlaylistSearchStarted != null)
            {
                PlaylistSearchStartedEventHandler2<PlaylistSearchStartedEventArgs2> temp = (PlaylistSearchStartedEventHandler2<PlaylistSearchStartedEventArgs2>)PlaylistSearchStarted.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when search by type provides an event before each search by portal starts.
        /// </summary>
        /// <remarks>
        /// You may cancel each time by setting VideoSearchByTypeProgressEventArgs.Cancel to <code>true</code>.
        /// </remarks>
        public event VideoSearchByTypeProgressEventHandler2<VideoSearchByTypeProgressEventArgs2> VideoSearchByTypeProgress;

        /// <summary>
        /// Raises VideoSearchProgress
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnVideoSearchByTypeProgress(VideoSearchByTypeProgressEventArgs2 e)
        {
            if (VideoSearchByTypeProgress != null)
            {
                VideoSearchByTypeProgressEventHandler2<VideoSearchByTypeProgressEventArgs2> temp = (VideoSearchByTypeProgressEventHandler2<VideoSearchByTypeProgressEventArgs2>)VideoSearchByTypeProgress.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when search for videos ends.
        /// </summary>
        /// <remarks>
        /// The search results are always unresolved.
        /// </remarks>
        public event VideoSearchEndedEventHandler2<VideoSearchEndedEventArgs2> VideoSearchEnded;

        /// <summary>
        /// Raises VideoSearchEnded event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnVideoSearchEnded(VideoSearchEndedEventArgs2 e)
        {
            if (VideoSearchEnded != null)
            {
                VideoSearchEndedEventHandler2<VideoSearchEndedEventArgs2> temp = (VideoSearchEndedEventHandler2<VideoSearchEndedEventArgs2>)VideoSearchEnded.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when search for playlists ends
        /// </summary>
        public event PlaylistSearchEndedEventHandler2<PlaylistSearchEndedEventArgs2> PlaylistSearchEnded;

        /// <summary>
        /// Raises PlaylistSearchEnded Event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnPlaylistSearchEnded(PlaylistSearchEndedEventArgs2 e)
        {
            if (PlaylistSearchEnded != null)
            {
                PlaylistSearchEndedEventHandler2<PlaylistSearchEndedEventArgs2> temp = (PlaylistSearchEndedEventHandler2<PlaylistSearchEndedEventArgs2>)PlaylistSearchEnded.Clone();
                temp(this, e);
            }
        }
        #endregion

        //parser events
        #region Parser subscriber
        /// <summary>
        /// Subscribes each parser's events.
        /// </summary>
        /// <remarks>
        /// In current version, events are just fired and not handled over the core.
        /// However, you may check it.
        /// </remarks>
        /// <param name="parser">VideoSiteParserBase2</param>
        private void SubscribeParserEvents(VideoSiteParserBase2 parser)
        {
            // A null parser is skipped on purpose, because the manager may yield empty entries.
            // Each call adds another handler set, so calling this twice for the same parser
            // doubles every forwarded event.
            if (parser != null)
            {
                parser.CheckModeChanged += new ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2>(Parser_CheckModeChanged);
                parser.BeforeVideoSearchItemAdded += new BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2>(Parser_BeforeVideoSearchItemAdded);
                parser.VideoSearchError += new ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2>(Parser_VideoSearchError);
                parser.VideoSearchItemAdded += new ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2>(Parser_VideoSearchItemAdded);
                parser.VideoSearchProgress += new ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2>(Parser_VideoSearchProgress);
                parser.VideoSearchStarted += new ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2>(Parser_VideoSearchStarted);
                parser.VideoSearchStopped += new ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2>(Parser_VideoSearchStopped);
                parser.VideoSearchSuccessfullEnded += new ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2>(Parser_VideoSearchSuccessfullEnded);

                parser.BeforePlaylistSearchItemAdded += new BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2>(Parser_BeforePlaylistSearchItemAdded);
                parser.PlaylistSearchError += new ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2>(Parser_PlaylistSearchError);
                parser.PlaylistSearchItemAdded += new ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2>(Parser_PlaylistSearchItemAdded);
                parser.PlaylistSearchProgress += new ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2>(Parser_PlaylistSearchProgress);
                parser.PlaylistSearchStarted += new ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2>(Parser_PlaylistSearchStarted);
                parser.PlaylistSearchStopped += new ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2>(Parser_PlaylistSearchStopped);
                parser.PlaylistSearchSuccessfullEnded += new ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2>(Parser_PlaylistSearchSuccessfullEnded);
            }
        }

        #region Query events
        /// <summary>
        /// The Parser_* handlers below re-raise each parser event through the core's own events,
        /// and the core passes itself as sender. Subscribers can therefore tell which parser raised
        /// an event only from the event args.
        /// </summary>
        private void Parser_VideoSearchSuccessfullEnded(object sender, ParserVideoSearchSuccessfullEndedEventArgs2 e)
        {
            OnParserVideoSearchSuccessfullEnded(e);
        }

        private void Parser_VideoSearchStopped(object sender, ParserVideoSearchStoppedEventArgs2 e)
        {
            OnParserVideoSearchStopped(e);
        }

        private void Parser_VideoSearchStarted(object sender, ParserVideoSearchStartedEventArgs2 e)
        {
            OnParserVideoSearchStarted(e);
        }

        private void Parser_VideoSearchProgress(object sender, ParserVideoSearchProgressEventArgs2 e)
        {
            OnParserVideoSearchProgress(e);
        }

        private void Parser_VideoSearchItemAdded(object sender, ParserVideoSearchItemAddedEventArgs2 e)
        {
            OnParserVideoSearchItemAdded(e);
        }

        private void Parser_VideoSearchError(object sender, ParserVideoSearchErrorEventArgs2 e)
        {
            OnParserVideoSearchError(e);
        }

        private void Parser_BeforeVideoSearchItemAdded(object sender, BeforeParserVideoSearchItemAddedEventArgs2 e)
        {
            OnBeforeParserVideoSearchItemAdded(e);
        }

        private void Parser_PlaylistSearchSuccessfullEnded(object sender, ParserPlaylistSearchSuccessfullEndedEventArgs2 e)
        {
            OnParserPlaylistSearchSuccessfullEnded(e);
        }

        private void Parser_PlaylistSearchStopped(object sender, ParserPlaylistSearchStoppedEventArgs2 e)
        {
            OnParserPlaylistSearchStopped(e);
        }

        private void Parser_PlaylistSearchStarted(object sender, ParserPlaylistSearchStartedEventArgs2 e)
        {
            OnParserPlaylistSearchStarted(e);
        }

        private void Parser_PlaylistSearchProgress(object sender, ParserPlaylistSearchProgressEventArgs2 e)
        {
            OnParserPlaylistSearchProgress(e);
        }

        private void Parser_PlaylistSearchItemAdded(object sender, ParserPlaylistSearchItemAddedEventArgs2 e)
        {
            OnParserPlaylistSearchItemAdded(e);
        }

        private void Parser_PlaylistSearchError(object sender, ParserPlaylistSearchErrorEventArgs2 e)
        {
            OnParserPlaylistSearchError(e);
        }

        private void Parser_BeforePlaylistSearchItemAdded(object sender, BeforeParserPlaylistSearchItemAddedEventArgs2 e)
        {
            OnBeforeParserPlaylistSearchItemAdded(e);
        }

        private void Parser_CheckModeChanged(object sender, ParserCheckModeSwitchedEventArgs2 e)
        {
            OnParserCheckModeChanged(e);
        }
        #endregion

        #region Query Events forwarded
        /// <summary>
        /// Raises before a new VideoSearchResultItem2 is added to to VideoSearchResult2
        /// </summary>
        public event BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2> BeforeParserVideoSearchItemAdded;

        /// <summary>
        /// Raises ParserVideoSearchItemAdded event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnBeforeParserVideoSearchItemAdded(BeforeParserVideoSearchItemAddedEventArgs2 e)
        {
            if (BeforeParserVideoSearchItemAdded != null)
            {
                BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2> temp = (BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2>)BeforeParserVideoSearchItemAdded.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a new VideoSearchResultItem2 is added to to VideoSearchResult2
        /// </summary>
        public event ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2> ParserVideoSearchItemAdded;

        /// <summary>
        /// Raises ParserVideoSearchItemAdded event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserVideoSearchItemAdded(ParserVideoSearchItemAddedEventArgs2 e)
        {
            if (ParserVideoSearchItemAdded != null)
            {
                ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2> temp = (ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2>)ParserVideoSearchItemAdded.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when the parser searchs for the next result page
        /// </summary>
        public event ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2> ParserVideoSearchProgress;

        /// <summary>
        /// Raises ParserVideoSearchProgress event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserVideoSearchProgress(ParserVideoSearchProgressEventArgs2 e)
        {
            if (ParserVideoSearchProgress != null)
            {
                ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2> temp = (ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2>)ParserVideoSearchProgress.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a search for videos starts
        /// </summary>
        public event ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2> ParserVideoSearchStarted;

        /// <summary>
        /// Raises ParserVideoSearchStarted event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserVideoSearchStarted(ParserVideoSearchStartedEventArgs2 e)
        {
            if (ParserVideoSearchStarted != null)
            {
                ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2> temp = (ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2>)ParserVideoSearchStarted.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when all requests ended without errors
        /// </summary>
        public event ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2> ParserVideoSearchSuccessfullEnded;

        /// <summary>
        /// Raises ParserVideoSearchSuccessfullEnded event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserVideoSearchSuccessfullEnded(ParserVideoSearchSuccessfullEndedEventArgs2 e)
        {
            if (ParserVideoSearchSuccessfullEnded != null)
            {
                ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2> temp = (ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2>)ParserVideoSearchSuccessfullEnded.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when the search was stoped by user interaction
        /// </summary>
        public event ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2> ParserVideoSearchStopped;

        /// <summary>
        /// Raises ParserVideoSearchStopped event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserVideoSearchStopped(ParserVideoSearchStoppedEventArgs2 e)
        {
            if (ParserVideoSearchStopped != null)
            {
                ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2> temp = (ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2>)ParserVideoSearchStopped.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a communication error occurred
        /// </summary>
        public event ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2> ParserVideoSearchError;

        /// <summary>
        /// Raises ParserVideoSearchError event
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserVideoSearchError(ParserVideoSearchErrorEventArgs2 e)
        {
            if (ParserVideoSearchError != null)
            {
                ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2> temp = (ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2>)ParserVideoSearchError.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a playlist search starts.
        /// </summary>
        public event ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2> ParserPlaylistSearchStarted;

        /// <summary>
        /// Raises ParserPlaylistSearchStarted
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserPlaylistSearchStarted(ParserPlaylistSearchStartedEventArgs2 e)
        {

            if (ParserPlaylistSearchStarted != null)
            {
                ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2> temp = (ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2>)ParserPlaylistSearchStarted.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a search was stopped by user interaction
        /// </summary>
        public event ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2> ParserPlaylistSearchStopped;

        /// <summary>
        /// Raises ParserPlaylistSearchStopped
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserPlaylistSearchStopped(ParserPlaylistSearchStoppedEventArgs2 e)
        {
            if (ParserPlaylistSearchStopped != null)
            {
                ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2> temp = (ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2>)ParserPlaylistSearchStopped.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when something is wrong
        /// </summary>
        public event ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2> ParserPlaylistSearchError;

        /// <summary>
        /// Raises ParserPlaylistSearchError
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserPlaylistSearchError(ParserPlaylistSearchErrorEventArgs2 e)
        {
            if (ParserPlaylistSearchError != null)
            {
                ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2> temp = (ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2>)ParserPlaylistSearchError.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a playlist search is processing
        /// </summary>
        public event ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2> ParserPlaylistSearchProgress;

        /// <summary>
        /// Raises ParserPlaylistSearchProgress
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserPlaylistSearchProgress(ParserPlaylistSearchProgressEventArgs2 e)
        {
            if (ParserPlaylistSearchProgress != null)
            {
                ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2> temp = (ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2>)ParserPlaylistSearchProgress.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a search was successful completed
        /// </summary>
        public event ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2> ParserPlaylistSuccessfullEnded;

        /// <summary>
        /// Raises ParserPlaylistSuccessfullEnded
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserPlaylistSearchSuccessfullEnded(ParserPlaylistSearchSuccessfullEndedEventArgs2 e)
        {

            if (ParserPlaylistSuccessfullEnded != null)
            {
                ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2> temp = (ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2>)ParserPlaylistSuccessfullEnded.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised before a new PlaylistResult2 is added to PlaylistSearchResult2
        /// </summary>
        public event BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2> BeforeParserPlaylistSearchItemAdded;

        /// <summary>
        /// Raises BeforeParserPlaylistSearchItemAdded
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnBeforeParserPlaylistSearchItemAdded(BeforeParserPlaylistSearchItemAddedEventArgs2 e)
        {
            if (BeforeParserPlaylistSearchItemAdded != null)
            {
                BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2> temp = (BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2>)BeforeParserPlaylistSearchItemAdded.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a new PlaylistResult2 was added to PlaylistSearchResult2
        /// </summary>
        public event ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2> ParserPlaylistSearchItemAdded;

        /// <summary>
        /// Raises ParserPlaylistSearchItemAdded
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserPlaylistSearchItemAdded(ParserPlaylistSearchItemAddedEventArgs2 e)
        {
            if (ParserPlaylistSearchItemAdded != null)
            {
                ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2> temp = (ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2>)ParserPlaylistSearchItemAdded.Clone();
                temp(this, e);
            }
        }

        /// <summary>
        /// Raised when a parser switched its check mode
        /// </summary>
        public event ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2> ParserCheckModeChanged;

        /// <summary>
        /// Raises ParserCheckModeChanged
        /// </summary>
        /// <param name="e">Some event information</param>
        protected virtual void OnParserCheckModeChanged(ParserCheckModeSwitchedEventArgs2 e)
        {
            if (ParserCheckModeChanged != null)
            {
                ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2> temp = (ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2>)ParserCheckModeChanged.Clone();
                temp(this, e);
            }
        }
        #endregion
        #endregion

        #region Core methods
        /// <summary>
        /// Returns the assembly version of the HDX4VideSites dll
        /// </summary>
        public virtual string AssemblyVersion
        {
            get
            {
                // The version is read from the AssemblyFileVersion attribute of this assembly, not
                // from the assembly version number. When that attribute is absent, the fixed text
                // "Unknown Version" is returned.
                AssemblyFileVersionAttribute myAttribute = (AssemblyFileVersionAttribute)AssemblyFileVersionAttribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
                return (myAttribute != null) ? myAttribute.Version : "Unknown Version";
            }
        }

        #region General methods
        #region Video results
        /// <summary>
        /// Takes a VideoSearchResult2 and returns all video results
        /// </summary>
        /// <param name="searchResult">VidoSearchResult2</param>
        /// <returns>List of VideoItemResult2</returns>
        /// <exception cref="CoreNotInitiatedException"></exception>
        public virtual List<VideoItemResult2> GetVideoItemResults(VideoSearchResult2 searchResult)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            // Items that resolve to null are dropped. Items whose resolution throws are still
            // returned, as entries marked UnknownError, so the list can be shorter than
            // searchResult.Videos but never longer.
            List<VideoItemResult2> res = new List<VideoItemResult2>();
            
            // A null searchResult throws here; the exception is not caught in this method.
            foreach (VideoSearchResultItem2 item in searchResult.Videos)
            {
                VideoItemResult2 temp = GetVideoItemResult(item);
                if (temp != null)
                {
                    res.Add(temp);
                }
            }
            
            return res;
        }

        /// <summary>
        /// Returns the video download link of a video query string
        /// </summary>
        /// <param name="searchResultItem">VideoSearchResultItem2 instance</param>
        /// <returns>VideoItemResult2</returns>
        /// <exception cref="System.ArgumentNullException">Occurrs when searchResultItem is null</exception>
        /// <exception cref="SolteVan.Representations.Encoding.MissingEncodingParameterException">A required modifier parameter is not set.</exception>
        public virtual VideoItemResult2 GetVideoItemResult(VideoSearchResultItem2 searchResultItem)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            VideoItemResult2 res = null;
            
            try
            {
                // An unknown ParserName fails inside the manager's indexer, and that failure ends
                // up in the generic catch as an UnknownError result.
                res = this.ParserInstanceManager[searchResultItem.ParserName].getVideoItem(searchResultItem);
            }
            catch (PortalDeactivatedException pde)
            {
                // A deactivated portal is the one error passed on to the caller. Every other
                // failure becomes a result object that carries the exception.
                throw pde;
            }
            catch (Exception ex)
            {
                // The fallback result keeps the original item, so the caller can retry or report
                // it; VideoItem stays null.
                res = new VideoItemResult2();
                res.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                res.SearchResultItem = searchResultItem;
                res.Exception = ex;
                res.VideoItem = null;
            }
            return res;
        }
        #endregion

        #region Query methods

        /// <summary>
        /// Search for videos in all video sites of the given portal type
        /// </summary>
        /// <param name="searchTerm">The search terms, separated by white space</param>
        /// <param name="resultCount">Results by page</param>
        /// <param name="highDefinitionOnly">Search only for high-definition videos</param>
        /// <param name="portalTypes">Optional numer of portal types e.g. PotalType2Adult, PortalType2Anime or PortalType2Gay. May be empty.</param>
        /// <returns>VideoSearchByTypeResult2</returns>
        public virtual VideoSearchByTypeResult2 SearchVideosByType(string searchTerm, int resultCount, bool highDefinitionOnly, params PortalType2[] portalTypes)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            VideoSearchByTypeResult2 res = new VideoSearchByTypeResult2();
            res.SearchHQOnly = highDefinitionOnly;
            res.SearchTerm = searchTerm;
            
            // mainDm records the start time, and both the progress timing and the total Duration
            // below are measured from it.
            VideoSearchStartedEventArgs2 mainDm = new VideoSearchStartedEventArgs2();
            
            try
            {
                OnVideoSearchStarted(mainDm);
                
                // Passing no portal types leaves the loops empty, so the call returns an empty
                // result and still raises both the started and the ended events.
                foreach (PortalType2 portalType in portalTypes)
                {
                    // A parser that lists several of the requested types is searched only once;
                    // later matching types skip a parser whose result is already stored.
                    foreach (KeyValuePair<string, VideoSiteParserBase2> kvp in ParserInstanceManager)
                    {
                        if (!res.Results.ContainsKey(kvp.Key) && kvp.Value.ParserInformation.PortalTypes.Contains<PortalType2>(portalType))
                        {
                            // Inactive parsers are searched only while the core is in check mode.
                            if ((kvp.Value.ParserInformation.Active == true) || IsCheckMode == true)
                            {
                                VideoSearchByTypeProgressEventArgs2 de = new VideoSearchByTypeProgressEventArgs2(false);
                                de.NextParserName = kvp.Key;
                                // PastTime is the time elapsed since the overall search started,
                                // not since the previous parser finished.
                                de.PastTime = DateTime.Now - mainDm.StartTime;
                                OnVideoSearchByTypeProgress(de);
                                
                                // Cancel skips only the parser named in this progress event; the
                                // loop goes on with the next one.
                                if (!de.Cancel)
                                {
                                    VideoSearchResult2 temp = kvp.Value.getVideoSearchResult(searchTerm, resultCount, highDefinitionOnly);
                                    if (temp != null) // is null when all parser requests were stopped and the search should be ended when previous result was ended
                                    {
                                        res.Results.Add(kvp.Key, temp); // firstly the global result event MUST be send, cause the last child result may be empty.
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the remaining search. The results gathered so far are kept, and
                // the exception is stored on the result instead of being thrown.
                res.Exception = ex;
            }
            finally
            {
                VideoSearchEndedEventArgs2 dm = new VideoSearchEndedEventArgs2();
                // EndTime comes from the new event args, so Duration (on the result and the event args) covers the whole run across
                // all parsers, including the time spent in event handlers.
                dm.Duration = res.Duration = dm.EndTime - mainDm.StartTime;
                OnVideoSearchEnded(dm);
            }
            return res;
        }
        
        /// <summary>
        /// Search for videos in all resolved websites with the given parser name
        /// </summary>
        /// <param name="parserName">The parser name as seen in the portal definition</param>
        /// <param name="searchTerm">The search terms, separated by white space</param>
        /// <param name="resultCount">Results by page</param>
        /// <param name="highDefinitionOnly">Search only for high-definition videos</param>
        /// <exception cref="SolteVan.Representations.PortalDeactivatedException">The Portal is marked as deactivated and IsCheckMode parameter is set to False.</exception>
        /// <returns>VideoSearchResult2</returns>
        public virtual VideoSearchResult2 SearchVideosByPortal(string parserName, string searchTerm, int resultCount, bool highDefinitionOnly)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            VideoSearchResult2 res = null;
            // The start time is taken before the started event is raised, so time spent in
            // handlers counts toward the duration reported at the end.
            DateTime time = DateTime.Now;
            
            try
            {
                OnVideoSearchStarted(new VideoSearchStartedEventArgs2());
                res = this.ParserInstanceManager[parserName].getVideoSearchResult(searchTerm, resultCount, highDefinitionOnly);
            }
            catch (PortalDeactivatedException pde)
            {
                // Only PortalDeactivatedException reaches the caller. The finally block still
                // raises VideoSearchEnded before it propagates.
                throw pde;
            }
            catch (Exception ex)
            {
                res = new VideoSearchResult2();
                // A failed search reports a zero Duration in the result. The elapsed time is given
                // only in the ended event.
                res.Duration = TimeSpan.FromSeconds(0);
                res.Exception = ex;
                res.SearchHQOnly = highDefinitionOnly;
                res.SearchTerm = searchTerm;
            }
            finally
            {
                OnVideoSearchEnded(new VideoSearchEndedEventArgs2(DateTime.Now - time));
            }

            return res;
        }

        /// <summary>
        /// Search for videos in all resolved websites with the given portal ID
        /// </summary>
        /// <param name="portalID">The portal id as sene in the portal definition</param>
        /// <param name="searchTerm">The search terms, separated by white space</param>
        /// <param name="resultCount">Results by page</param>
        /// <param name="highDefinitionOnly">Search only for high-definition videos</param>
        /// <exception cref="SolteVan.Representations.PortalDeactivatedException">The Portal is marked as deactivated and IsCheckMode parameter is set to False.</exception>
        /// <returns>VideoSearchResult2</returns>
        public virtual VideoSearchResult2 SearchVideosByPortal(int portalID, string searchTerm, int resultCount, bool highDefinitionOnly)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            VideoSearchResult2 res = null;
            
            DateTime time = DateTime.Now;
            try
            {
                OnVideoSearchStarted(new VideoSearchStartedEventArgs2());
                // An unknown portal ID makes the indexer return null, and the call that follows
                // throws NullReferenceException. That exception is caught below and returned
                // inside the result.
                res = this[portalID].getVideoSearchResult(searchTerm, resultCount, highDefinitionOnly);
            }
            catch (PortalDeactivatedException pe)
            {
                throw pe;
            }
            catch (Exception ex)
            {
                res = new VideoSearchResult2();
                res.Duration = TimeSpan.FromSeconds(0);
                res.Exception = ex;
                res.SearchHQOnly = highDefinitionOnly;
                res.SearchTerm = searchTerm;
            }
            finally
            {
                OnVideoSearchEnded(new VideoSearchEndedEventArgs2(DateTime.Now - time));
            }
            
            return res;
        }

        /// <summary>
        /// Search for playlists in all resolved websites with the given parser name
        /// </summary>
        /// <param name="parserName">The parser name as seen in the portal definition</param>
        /// <param name="searchTerm">The search terms, separated by white space</param>
        /// <param name="resultCount">Results by page</param>
        /// <exception cref="SolteVan.Representations.PlaylistNotSupportException">The parser does not support playlists.</exception>
        /// <exception cref="SolteVan.Representations.PortalDeactivatedException">The Portal is marked as deactivated and IsCheckMode parameter is set to False.</exception>
        /// <returns>PlaylistSearchResult2</returns>
        public virtual PlaylistSearchResult2 SearchPlaylistsByPortal(string parserName, string searchTerm, int resultCount)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            PlaylistSearchResult2 res = null;
            
            try
            {
                OnPlaylistSearchStarted(new PlaylistSearchStartedEventArgs2());
                // Both PlaylistNotSupportException and PortalDeactivatedException are passed on to
                // the caller. Any other error comes back inside the result.
                res = this.ParserInstanceManager[parserName].getPlaylistSearchResult(searchTerm, resultCount);
            }
            catch (PlaylistNotSupportException pne)
            {
                throw pne;
            }
            catch (PortalDeactivatedException pe)
            {
                throw pe;
            }
            catch (Exception ex)
            {
                res = new PlaylistSearchResult2();
                res.Duration = TimeSpan.FromSeconds(0);
                res.Exception = ex;
                res.SearchTerm = searchTerm;
            }
            finally
            {
                // Unlike the video searches, the ended event here is raised without a measured
                // duration.
                OnPlaylistSearchEnded(new PlaylistSearchEndedEventArgs2());
            }
            
            return res;
        }
        #endregion

        /// <summary>
        /// Returns the Portal definition XML.
        /// </summary>
        /// <exception cref="System.MissingFieldException">Portal definition file is damaged.</exception>
        /// <exception cref="System.Xml.XmlException">Portal definition file is damaged.</exception>
        /// <exception cref="System.Xml.XmlSchemaException">Portal definition file is damaged.</exception>
        /// <exception cref="System.Security.XmlSyntaxException">Portal definition file is damaged.</exception>
        /// <returns>Portals definition as XML string.</returns>
        public virtual string GetVideoSitesPortalDefinitionsXML()
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            // This returns the portal definition that the manager is working with, as an XML
            // string.
            return ParserInstanceManager.GetWorkingPortalDefinitionXml();
        }

        /// <summary>
        /// Returns the ParserInformation of all loaded parsers
        /// </summary>
        /// <returns>List of ParserInformation2</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual List<ParserInformation2> GetParserInformations()
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            List<ParserInformation2> res = new List<ParserInformation2>();
            foreach (KeyValuePair<string, VideoSiteParserBase2> kvp in ParserInstanceManager)
            {
                res.Add(kvp.Value.ParserInformation);
            }
            return res;
        }
        #endregion

        #region Query extensions

        /// <summary>
        /// Get the downlaod link for a video item result. May also be called afterwards
        /// </summary>
        /// <param name="Address"></param>
        /// <returns></returns>
        public virtual VideoItemResult2 GetVideoItemResult(string Address)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            VideoItemResult2 res = null;
            try
            {
                // Find portal
                string ParserName = GetPortalByAddress(Address);

                VideoSearchResultItem2 i = new VideoSearchResultItem2();
                i.VideoPageURL = Address;
                i.ParserName = ParserName;

                res = this.ParserInstanceManager[ParserName].getVideoItem(i);
            }
            catch (Exception ex)
            {
                res = new VideoItemResult2();
                res.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                // SearchResultItem stays null here, because the item built above is local to the
                // try block and may not exist.
                res.SearchResultItem = null;
                res.Exception = ex;
            }
            return res;
        }
        #endregion

        #region Playlist extensions

        /// <summary>
        /// Gets the playlist from query string. May also be called afterwards.
        /// </summary>
        /// <remarks>
        /// You do not need to check the playlistURL before calling this method.
        /// If the playlist is not from the choosen parser portal, <code>NULL</code> will be returned.
        /// Pay attention to portal-modifiers in the entire query string. This method will parse just the portal and search ID.
        /// </remarks>
        /// <param name="playlistUrl">The playlist query string.</param>
        /// <returns>PlaylistResult2</returns>
        /// <exception cref="SolteVan.Representations.PlaylistNotSupportException">When the parser dows not support playlists.</exception>
        public virtual PlaylistResult2 GetPlaylist(string playlistUrl)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            // Every failure, including PlaylistNotSupportException, becomes null here, even though
            // the documentation lists that exception. The caller cannot tell "not a playlist"
            // apart from an error.
            try
            {
                PlaylistResult2 res = null;

                string ParserName = GetPortalByAddress(playlistUrl);
                if (this.ParserInstanceManager[ParserName].IsPlaylistQueryString(playlistUrl))
                {
                    res = this.ParserInstanceManager[ParserName].getPlaylist(playlistUrl);
                }
                
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a playlist with all video items. May be also called afterwards
        /// </summary>
        /// <remarks>
        /// This call will resolve a playlist with it's video items. May need ordinary time to complete.
        /// Attention: Call this method only when the playlist url is from the selected parser.
        /// </remarks>
        /// <param name="playlistUrl">The playlist url to parse</param>
        /// <returns>ResolvedPlaylistResult2</returns>
        public virtual ResolvedPlaylistResult2 GetResolvedPlaylist(string playlistUrl)
        {
            // Only ParserName and PlaylistUrl are filled in. The overload that follows works out
            // the parser again from the URL anyway.
            PlaylistResult2 searchResult = new PlaylistResult2();
            searchResult.ParserName = GetPortalByAddress(playlistUrl);
            searchResult.PlaylistUrl = playlistUrl;
            return GetResolvedPlaylist(searchResult);
        }

        /// <summary>
        /// Gets a playlist with all video items from a playlist result item.
        /// </summary>
        /// <remarks>
        /// This call will resolve a playlist with it's video items. May need ordinary time to complete.
        /// The Playlist URL is also taken from PlaylistResult2 and because of that, all other values are omitted.
        /// Attention, use parser name from PlaylistResult2 in case the playlist will be maintained by the same parser.
        /// </remarks>
        /// <param name="playlistSearchResult">A playlist search result item</param>
        /// <returns>ResolvedPlaylistResult2</returns>
        /// <exception cref="System.ArgumentNullException">When parameter searchResult is <code>null</code></exception>
        public virtual ResolvedPlaylistResult2 GetResolvedPlaylist(PlaylistResult2 playlistSearchResult)
        {
            // The parser is always found from the URL; the ParserName set on the argument is
            // ignored.
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            if (playlistSearchResult == null)
            {
                throw new ArgumentNullException("playlistSearchResult");
            }

            // res stays null when the URL is not a playlist of the matched parser, when the parser
            // returns no playlist, or when finding the playlist throws.
            ResolvedPlaylistResult2 res = null;

            try
            {
                string ParserName = GetPortalByAddress(playlistSearchResult.PlaylistUrl);
                if (this.ParserInstanceManager[ParserName].IsPlaylistQueryString(playlistSearchResult.PlaylistUrl))
                {
                    PlaylistResult2 result = this.ParserInstanceManager[ParserName].getPlaylist(playlistSearchResult.PlaylistUrl);
                    if (result != null)
                    {
                        res = new ResolvedPlaylistResult2();
                        res.PlaylistUrl = playlistSearchResult.PlaylistUrl;
                        res.Title = result.Title;
                        res.ParserName = ParserName;

                        foreach (VideoSearchResultItem2 r in result.Videos)
                        {
                            // Videos are resolved one after another. A video that fails is kept
                            // as an entry marked UnknownError that carries the exception.
                            try
                            {
                                res.VideoItems.Add(this.ParserInstanceManager[ParserName].getVideoItem(r));
                            }
                            catch (Exception ex)
                            {
                                VideoItemResult2 failed = new VideoItemResult2();
                                failed.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                                failed.SearchResultItem = r;
                                failed.Exception = ex;
                                failed.VideoItem = null;
                                res.VideoItems.Add(failed);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            
            return res;
        }

        /// <summary>
        /// Gets a playlist with all video items from a playlist result item.
        /// </summary>
        /// <remarks>
        /// This call will resolve a playlist with it's video items. May need ordinary time to complete.
        /// The Playlist URL is also taken from PlaylistResult2 and because of that, all other values are omitted.
        /// Attention, use parser name from PlaylistResult2 in case the playlist will be maintained by the same parser.
        /// </remarks>
        /// <param name="playlistSearchResult">A playlist search result item</param>
        /// <returns>List&lt;ResolvedPlaylistResult2&gt;</returns>
        /// <exception cref="System.ArgumentNullException">When parameter searchResult is <code>null</code></exception>
        public virtual List<ResolvedPlaylistResult2> GetResolvedPlaylists(PlaylistSearchResult2 playlistSearchResult)
        {
            List<ResolvedPlaylistResult2> res = new List<ResolvedPlaylistResult2>();
            if (playlistSearchResult != null)
            {
                // Playlists that fail to resolve are left out, so the list can be shorter than the
                // input, or empty.
                foreach (PlaylistResult2 result in playlistSearchResult.Playlists)
                {
                    ResolvedPlaylistResult2 temp = GetResolvedPlaylist(result);
                    if (temp != null)
                    {
                        res.Add(temp);
                    }
                }
            }
            return res;
        }
        #endregion

        #region Internal and misc methods
        /// <summary>
        /// Returns the portal name by portal address
        /// </summary>
        /// 
        /// <exception cref="SolteVan.Representations.PortalDeactivatedException"></exception>
        /// <param name="Address"></param>
        /// <returns></returns>
        private string GetPortalByAddress(string Address)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            string ParserName = string.Empty;
            try
            {
                // A malformed or relative address throws here and is swallowed, so the method
                // returns an empty string rather than failing.
                Uri addr = new Uri(Address);
                foreach (KeyValuePair<string, VideoSiteParserBase2> vp in ParserInstanceManager)
                {
                    if (vp.Value.ParserInformation.Addresses.Contains(addr.Host))
                    {
                        ParserName = vp.Key;
                        break;
                    }
                }

            }
            catch (Exception)
            {
            }

            return ParserName;
        }

        /// <summary>
        /// Gets a parser by portalID
        /// </summary>
        /// <param name="portalID">The portal id in portal definition</param>
        /// <returns>VideoSiteParserBase2</returns>
        private VideoSiteParserBase2 GetParserByPortalID(int portalID)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            VideoSiteParserBase2 res = null;
            try
            {
                foreach (KeyValuePair<string, VideoSiteParserBase2> vp in ParserInstanceManager)
                {
                    // The first parser with a matching ID is returned; null means no parser has
                    // that ID.
                    if (vp.Value.ParserInformation.PortalID == portalID)
                    {
                        res = vp.Value;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return res;
        }
        
        /// <summary>
        /// Returns the parser name by portalID
        /// </summary>
        /// <param name="portalID">The portal id in portal definition</param>
        /// <returns>String</returns>
        public virtual string GetParserNameByPortalID(int portalID)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                // When the portal is unknown, the indexer returns null and the member access
                // throws. That is caught, so the method returns null.
                return this[portalID].ParserInformation.ParserName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Determines whether the parser manager contains a paser by portal id
        /// </summary>
        /// <param name="portalID">The portal id in portal definition</param>
        /// <returns>bool</returns>
        public virtual bool ContainsParser(int portalID)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                // this[int] returns null instead of throwing when the ID is unknown, so the null
                // test is what decides the result.
                return (this[portalID] != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the parser manager contains a paser by parser name
        /// </summary>
        /// <param name="parserName">The parser to check</param>
        /// <returns>bool</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"></exception>
        public virtual bool ContainsParser(string parserName)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                // this[string] turns lookup failures into null, so an unknown name gives false.
                return (this[parserName] != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the check mode for given parser
        /// </summary>
        /// <param name="parserName">The parser as seen in the portal definition</param>
        /// <param name="inCheckMode">Whether the check mode should be true or false</param>
        /// <returns>bool</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual bool SetCheckModeForParser(string parserName, bool inCheckMode)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                this[parserName].IsCheckMode = inCheckMode;
                // The value is read back from the parser, so the return shows the mode the parser
                // actually took, not simply the argument.
                return this[parserName].IsCheckMode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the check mode for given parser
        /// </summary>
        /// <param name="portalID">The portal id in portal definition</param>
        /// <param name="inCheckMode">Whether the check mode should be true or false</param>
        /// <returns>bool</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual bool SetCheckModeForParser(int portalID, bool inCheckMode)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                // An unknown portal ID gives a null parser, and the rethrown
                // NullReferenceException reaches the caller.
                this[portalID].IsCheckMode = inCheckMode;
                return this[portalID].IsCheckMode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Determines whether given parser is in check mode 
        /// </summary>
        /// <param name="parserName">The parser as seen  in the portal definition</param>
        /// <returns>bool</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual bool IsParserInCheckMode(string parserName)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                return this[parserName].IsCheckMode;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Determines whether given parser is in check mode 
        /// </summary>
        /// <param name="portalID">The portal id in portal definition</param>
        /// <returns></returns>
        public virtual bool IsParserInCheckMode(int portalID)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                return this[portalID].IsCheckMode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Returns the ParserInformation for given parser name
        /// </summary>
        /// <param name="parserName">The parser name as seen in the portal definition</param>
        /// <returns>ParserInformation2</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual ParserInformation2 GetParserInformation(string parserName)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            // Unlike the core indexers, this goes straight to the manager, so an unknown name
            // raises whatever the manager throws instead of returning null.
            return this.ParserInstanceManager[parserName].ParserInformation;
        }

        /// <summary>
        /// Returns the ParserInformation for given portal ID
        /// </summary>
        /// <param name="portalID">The portal id in portal definition</param>
        /// <returns>ParserInformation2</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual ParserInformation2 GetParserInformation(int portalID)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            return this.ParserInstanceManager[portalID].ParserInformation;
        }

        #region PropertyChanged
        /// <summary>
        /// Occurrs when a property in the bo changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that it cannot become null between the check and
            // the call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Cancel operations
        /// <summary>
        /// Cancel all search requests by type and single portal
        /// </summary>
        /// <returns>bool</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual bool CancelAll()
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            
            try
            {
                foreach (KeyValuePair<string, VideoSiteParserBase2> vsp in this.ParserInstanceManager)
                {
                    // Both kinds of search are cancelled on every parser. If one parser throws,
                    // the parsers after it are not cancelled, and false is returned.
                    vsp.Value.cancelVideoSearch();
                    vsp.Value.cancelPlaylistSearch();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Check mode
        /// <summary>
        /// Switched the gloab parsers between normal and check mode
        /// </summary>
        /// <remarks>
        /// Checkmode is used to check the availabilty and correctness of a parser. 
        /// Parsers in Checkmode will ignore that they are marked as deactivated. 
        /// Exceptions will occour in normal mode. The programm will break.
        /// </remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isCheckMode = false;

        /// <summary>
        /// Indicates whether the core runs in check mode
        /// </summary>
        public virtual bool IsCheckMode
        {
            get { return _isCheckMode; }
            protected set
            {
                _isCheckMode = value;
                // The mode is stored on the shared manager as well as on this core, so it takes
                // effect for every parser it holds.
                ParserInstanceManager.SetCheckMode(value);
            }
        }
        #endregion

        #region Credentials
        /// <summary>
        /// Attempts to get the credentials for a specific portal. 
        /// </summary>
        /// <param name="parserName">The parser as used in portal definition</param>
        /// <returns>Returns null on error otherwise Credentials2</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual Credentials2 GetCredentials(string parserName)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                // A lookup failure returns null, the same as a parser that has no credentials set,
                // so the caller cannot tell the two apart.
                return this.ParserInstanceManager[parserName].UserCredentials;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Attempts to set the credentials for a specific portal.
        /// </summary>
        /// <param name="credentials">The credentials to set</param>
        /// <returns>Returns True on success. False on Failure.</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual bool SetCredentials(Credentials2 credentials)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }

            try
            {
                // The target parser is chosen by the ParserName inside the credentials. A null
                // argument or an unknown name returns false instead of throwing.
                this.ParserInstanceManager[credentials.ParserName].UserCredentials = credentials;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

#endregion

        #endregion

        #region Properties
        
        /// <summary>
        /// The Parser Manager singleton
        /// </summary>
        public ParserManager ParserInstanceManager
        {
            get
            {
                // Every core instance shares this one manager, so parsers, check mode and
                // credentials are common to all cores.
                return ParserManager.Instance;
            }
        }
        
        /// <summary>
        /// Indicates whether the core is initiated.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isInitiated = false;
        /// <summary>
        /// Indicates whether the core is initiated.
        /// </summary>
        public bool IsInitiated
        {
            get { return _isInitiated; }
            protected set { _isInitiated = value; OnPropertyChanged("IsInitiated"); }
        }

        /// <summary>
        /// Raised when the Init method was called and the core is loaded
        /// </summary>
        public static event EventHandler CoreInitiated;

        protected virtual void OnCoreInitiated()
        {
            if (CoreInitiated != null)
            {
                EventHandler temp = (EventHandler)CoreInitiated.Clone();
                temp(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Indexers
        /// <summary>
        /// Gets the parser for the given parser name.
        /// </summary>
        /// <param name="parserName">The parser name as seen in the portal definition</param>
        /// <returns>VideoSiteParserBase</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual VideoSiteParserBase2 this[string parserName]
        {
            get
            {
                if (!IsInitiated)
                {
                    throw new CoreNotInitiatedException();
                }

                try
                {
                    return this.ParserInstanceManager[parserName];
                }
                catch (Exception)
                {
                    return null;
                }
            }

            set
            {
                // The setter does not check IsInitiated, and the parser it stores is not
                // subscribed, so its events are not forwarded by the core.
                this.ParserInstanceManager[parserName] = value;
            }
        }

        /// <summary>
        /// Gets the parser for the given portal ID.
        /// </summary>
        /// <param name="portalID">The portal ID as seen in the portal definition</param>
        /// <returns>VideoSiteParserBase</returns>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        public virtual VideoSiteParserBase2 this[int portalID]
        {
            get
            {
                if (!IsInitiated)
                {
                    throw new CoreNotInitiatedException();
                }

                return GetParserByPortalID(portalID);
            }
        }
        #endregion

        #region Constructors 
        public VideoSites2Core() : this(false) { }

        /// <summary>
        /// Constructor order matters: CoreInit must be bound before any BeginInit call, and
        /// IsCheckMode is set before events are subscribed so the manager's parsers already carry
        /// the requested mode when the core starts listening to them.
        /// </summary>
        public VideoSites2Core(bool runInCheckMode)
        {
            CoreInit = Init;

            // Setting IsCheckMode here also pushes the value into the shared ParserManager, so
            // constructing a second core changes check mode for every core that uses the same
            // manager.
            this.IsCheckMode = runInCheckMode;

            // ParserManager is a singleton, so parsers loaded by an earlier Init are already
            // present; subscribing here lets a new core forward their events without loading them
            // again.
            foreach (KeyValuePair<string, VideoSiteParserBase2> kvp in this.ParserInstanceManager)
            {
                SubscribeParserEvents(kvp.Value);
            }

            // The core counts as initiated as soon as the shared manager holds at least one
            // parser, even if Init was never called on this instance. On an empty manager every
            // public method throws CoreNotInitiatedException until Init succeeds.
            IsInitiated = this.ParserInstanceManager.Count > 0;
        }
        #endregion
        #endregion

        #region QueryString anlysis
        
        /// <summary>
        /// Analyzes a query string if it is meant for a video source
        /// </summary>
        /// <remarks>
        /// This method just analyzes wether it is a playlist or a video string and returns the portal name as well as the type information.
        /// </remarks>
        /// <param name="queryString">The string to analyze</param>
        /// <returns>Query type information</returns>
        public virtual QueryStringTypeInformation AnalyzeQueryString(string queryString)
        {
            if (!IsInitiated)
            {
                throw new CoreNotInitiatedException();
            }
            // Each parser is asked about playlists before videos, so an address that both checks
            // accept is reported as a playlist. The first parser to match wins, and a throwing
            // parser is skipped. null means that no parser recognised the string.
            foreach (KeyValuePair<string, VideoSiteParserBase2> kvp in this.ParserInstanceManager)
            {
                try
                {
                    if (kvp.Value.IsPlaylistQueryString(queryString))
                    {
                        return new QueryStringTypeInformation(kvp.Key, QueryStringType2.Playlist);
                    }
                }
                catch (Exception)
                {
                    
                }
                try
                {
                    if (kvp.Value.IsVideoQueryString(queryString))
                    {
                        return new QueryStringTypeInformation(kvp.Key, QueryStringType2.Video);
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Holds Init so BeginInit and EndInit can use the delegate's async invoke pattern; it is
        /// assigned in the constructor.
        /// </summary>
        private CoreInitDelegate1 CoreInit;

        /// <summary>
        /// Initializes the Core. Every other method will fail when the core is not initialized.
        /// A common practice is, to call the BeginInit method.
        /// </summary>
        /// <exception cref="SolteVan.Representations.CoreNotInitiatedException"/>
        /// <returns></returns>
        public bool Init()
        {
            try
            {
                // LoadParsers works on the shared singleton, so calling Init on several cores, or
                // more than once, goes through the same manager. Each call subscribes this core's
                // handlers again, and a parser that was already subscribed then raises each
                // forwarded event once more per extra subscription.
                bool res = this.ParserInstanceManager.LoadParsers();
                if (res)
                {
                    foreach (KeyValuePair<string, VideoSiteParserBase2> kvp in this.ParserInstanceManager)
                    {
                        VideoSiteParserBase2 theParser = kvp.Value;
                        // Parsers loaded here have not yet seen the core's check mode, so it is
                        // copied onto each one before the core starts listening to its events.
                        theParser.IsCheckMode = this.IsCheckMode;
                        SubscribeParserEvents(theParser);
                    }
                }

                // IsInitiated mirrors the load result, and its setter raises PropertyChanged, so
                // bound views see the state change even when loading failed.
                IsInitiated = res;
                return IsInitiated;
            }
            catch (Exception)
            {
                // A failure while loading is reported only as false; the exception is not kept
                // anywhere.
                return false;
            }
            finally
            {
                // CoreInitiated fires in finally, so listeners get it on success and on failure
                // alike and must read IsInitiated to tell which happened. The event is static, so
                // every subscriber hears the Init of every core instance.
                OnCoreInitiated();
            }
        }

        /// <summary>
        /// Starts an async. initialization request. The Init Method must be called within a callback function.
        /// </summary>
        /// <param name="callback">Your callback delegate</param>
        /// <param name="state">Some additional object, may be null otherwise use a code you can identify in the callback code</param>
        /// <returns></returns>
        public IAsyncResult BeginInit(AsyncCallback callback, object state)
        {
            // The delegate's BeginInvoke runs Init on a thread-pool thread. That works only on
            // .NET Framework; .NET Core and later throw PlatformNotSupportedException for delegate
            // BeginInvoke. Events raised during Init reach handlers on that worker thread.
            return CoreInit.BeginInvoke(callback, state);
        }

        /// <summary>
        /// Ends an async. initialization request
        /// </summary>
        /// <remarks>You <b>must</b> call the method when the callback function handles the request.</remarks>
        /// <param name="result">The return value from the BeginInvoke method.</param>
        /// <example>
        /// <code>
        /// private void Async_Core_Init_Callback(IAsyncResult result)
        /// {
        ///         if (this.InvokeRequired)
        ///         {
        ///             AsyncCallback callback = new AsyncCallback(Async_Core_Init_Callback);
        ///             this.Invoke(callback, new object[] { result });
        ///         }
        ///         else
        ///         {
        ///             bool res = _core.EndInit(result);
        ///             if (!res)
        ///             {
        ///                 //error
        ///             }
        ///         }
        /// }
        /// </code>
        /// </example>
        /// <returns>bool</returns>
        public bool EndInit(IAsyncResult result)
        {
            // EndInvoke hands back Init's result and rethrows any exception that escaped the
            // worker call. It must be called exactly once for each BeginInit.
            return CoreInit.EndInvoke(result);
        }
        #endregion
    }
}
