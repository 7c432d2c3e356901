using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using SolteVan.Common;
using System.ComponentModel;
using SolteVan.Representations;
using VideoSites;
using System.Web;

namespace SolteVan.VideoSites2
{
    public delegate bool CoreInitDelegate1();
    
    /// <summary>
    /// Contract each site parser implements; search calls report through these events as well as
    /// their return values.
    /// </summary>
    public interface IVideoSiteParserBase2
    {
        /// <summary>
        /// Represents the event called before a video search result item is added to the search result.
        /// </summary>
        event BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2> BeforeVideoSearchItemAdded;
        /// <summary>
        /// Represents the event that is fired when a video search result item is successfully added to the search result.
        /// </summary>
        event ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2> VideoSearchItemAdded;
        /// <summary>
        /// Represents the event that is fired after every new successfull extracted item of a video search result.
        /// </summary>
        event ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2> VideoSearchProgress;
        /// <summary>
        /// Represents the event that is fired on the start of an video search.
        /// </summary>
        event ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2> VideoSearchStarted;
        /// <summary>
        /// Represents the event that is fired when an video search is successfull ended.
        /// </summary>
        event ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2> VideoSearchSuccessfullEnded;
        /// <summary>
        /// Represents the event wich is called when an video search has been stopped.
        /// </summary>
        event ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2> VideoSearchStopped;
        /// <summary>
        /// Represents the event that is fired when an video search abort with an error.
        /// </summary>
        event ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2> VideoSearchError;
        /// <summary>
        /// Represents the event called before a playlist search result item is added to the search result.
        /// </summary>
        event BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2> BeforePlaylistSearchItemAdded;
        /// <summary>
        /// Represents the event that is fired when a playlist search result item is successfully added to the search result.
        /// </summary>
        event ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2> PlaylistSearchItemAdded;
        /// <summary>
        /// Represents the event that is fired after every new successfull extracted item of a playlist search result.
        /// </summary>
        event ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2> PlaylistSearchProgress;
        /// <summary>Represents the event that is fired on the start of an playlist search.
        /// </summary>
        event ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2> PlaylistSearchStarted;
        /// <summary>
        /// Represents the event that is fired when an playlist search is successfull ended.
        /// </summary>
        event ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2> PlaylistSearchSuccessfullEnded;
        /// <summary>
        /// Represents the event wich is called when an playlist search has been stopped.
        /// </summary>
        event ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2> PlaylistSearchStopped;
        /// <summary>Represents the event that is fired when an playlist search abort with an error.
        /// </summary>
        event ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2> PlaylistSearchError;
        /// <summary>
        /// Represents the event that is called when the mode has changed.
        /// </summary>
        event ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2> CheckModeChanged;
        /// <summary>
        /// Gets or sets the user credentials (null if not required) for a parser.
        /// </summary>
        Credentials2 UserCredentials { get; set; }
        /// <summary>
        /// Gets the parser information.
        /// </summary>
        ParserInformation2 ParserInformation { get; set; }
        /// <summary>
        /// Gets or sets the cookies.
        /// </summary>
        /// <value>The cookies.</value>
        System.Net.CookieContainer Cookies { get; set; }
        /// <summary>
        /// Gets or sets the user agend.
        /// </summary>
        /// <value>The user agend.</value>
        string UserAgend { get; set; }
        /// <summary>
        /// Set the parser in check mode if inner- and outerworking check should be deactivated to save requests.
        /// </summary>
        /// <value><c>true</c> if in check mode; otherwise, <c>false</c>.</value>
        bool IsCheckMode { get; set; }

        /// <summary>
        /// Gets a video search result containing howmany video search result items you want.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="resultCount">The result count.</param>
        /// <param name="hdOnly">if set to <c>true</c> gets only high definition video result items.</param>
        /// <returns>A <see cref="BaseVideoSearchResult"/> object on success or contains an error object on error.</returns>
        VideoSearchResult2 getVideoSearchResult(string searchTerm, int resultCount, bool hdOnly);
        /// <summary>
        /// Gets a playlist search result containing howmany playlist search result items you want.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="resultCount">The result count.</param>
        /// <returns>A <see cref="BasePlaylistSearchResult"/> object on success or contains an error object on error.</returns>
        PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount);
        /// <summary>
        /// Gets the metadata of a video.
        /// </summary>
        /// <param name="searchResult">The search result containing the page url of the video.</param>
        /// <returns>A <see cref="BaseVideoItemResult"/> object on success or contains an error object on error.</returns>
        VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult);
        /// <summary>
        /// Gets the metadata of a playlist.
        /// </summary>
        /// <param name="url">The url containing the video.</param>
        /// <returns>A <see cref="ParserPlaylistResult"/> object on success or contains an error object on error.</returns>
        PlaylistResult2 getPlaylist(string url);
        /// <summary>
        /// Cancels a running video search.
        /// </summary>
        void cancelVideoSearch();
        /// <summary>
        /// Cancels a running playlist search.
        /// </summary>
        void cancelPlaylistSearch();
    }
    /// <summary>
    /// Facade over all parsers that routes searches and item lookups by parser name or portal ID.
    /// </summary>
    public interface IVideoSites2Core : INotifyPropertyChanged
    {
        #region IVideoSites2Core
        /// <summary>
        /// Occurs when a max. count of video search result items is wanted.
        /// </summary>
        event VideoSearchStartedEventHandler2<VideoSearchStartedEventArgs2> VideoSearchStarted;
        /// <summary>
        /// Occurs when a max. count of playlist search result items is wanted.
        /// </summary>
        event PlaylistSearchStartedEventHandler2<PlaylistSearchStartedEventArgs2> PlaylistSearchStarted;
        /// <summary>
        /// Occurs when every part of a video search by type has finished.
        /// </summary>
        event VideoSearchByTypeProgressEventHandler2<VideoSearchByTypeProgressEventArgs2> VideoSearchByTypeProgress;
        /// <summary>
        /// Occurs when a video search has been completed.
        /// </summary>
        event VideoSearchEndedEventHandler2<VideoSearchEndedEventArgs2> VideoSearchEnded;
        /// <summary>
        /// Occurs when a video search has been completed.
        /// </summary>
        event PlaylistSearchEndedEventHandler2<PlaylistSearchEndedEventArgs2> PlaylistSearchEnded;
        #endregion

        #region Parser
        /// <summary>
        /// Parser Event: Occurs before a videoItemResult will be added to a videoSearchResult.
        /// </summary>
        event BeforeParserVideoSearchItemAddedEventHandler<BeforeParserVideoSearchItemAddedEventArgs2> BeforeParserVideoSearchItemAdded;
        /// <summary>
        /// Parser Event: Occurs when successful added a videoItemResult to a videoSearchResult.
        /// </summary>
        event ParserVideoSearchItemAddedEventHandler<ParserVideoSearchItemAddedEventArgs2> ParserVideoSearchItemAdded;
        /// <summary>
        /// Parser Event: Occurs after a parser has checked an other a video search result item.
        /// </summary>
        event ParserVideoSearchProgressEventHandler<ParserVideoSearchProgressEventArgs2> ParserVideoSearchProgress;
        /// <summary>
        /// Parser Event: Occurs after a parser has started a video search.
        /// </summary>
        event ParserVideoSearchStartedEventHandler<ParserVideoSearchStartedEventArgs2> ParserVideoSearchStarted;
        /// <summary>
        /// Parser Event: Occurs after a parser has finished a video search successfull.
        /// </summary>
        event ParserVideoSearchSuccessfullEndedEventHandler<ParserVideoSearchSuccessfullEndedEventArgs2> ParserVideoSearchSuccessfullEnded;
        /// <summary>
        /// Parser Event: Occurs after a parser has stopped a unfinished video search.
        /// </summary>
        event ParserVideoSearchStoppedEventHandler<ParserVideoSearchStoppedEventArgs2> ParserVideoSearchStopped;
        /// <summary>
        /// Parser Event: Occurs after a parser has aborted a video search with error.
        /// </summary>
        event ParserVideoSearchErrorEventHandler<ParserVideoSearchErrorEventArgs2> ParserVideoSearchError;
        /// <summary>
        /// Parser Event: Occurs after a parser has started a playlist search.
        /// </summary>
        event ParserPlaylistSearchStartedEventHandler<ParserPlaylistSearchStartedEventArgs2> ParserPlaylistSearchStarted;
        /// <summary>
        /// Parser Event: Occurs after a parser has stopped a unfinished playlist search.
        /// </summary>
        event ParserPlaylistSearchStoppedEventHandler<ParserPlaylistSearchStoppedEventArgs2> ParserPlaylistSearchStopped;
        /// <summary>
        /// Parser Event: Occurs after a parser has aborted a playlist search with error.
        /// </summary>
        event ParserPlaylistSearchErrorEventHandler<ParserPlaylistSearchErrorEventArgs2> ParserPlaylistSearchError;
        /// <summary>
        /// Parser Event: Occurs after a parser has checked an other a playlist search result item.
        /// </summary>
        event ParserPlaylistSearchProgressEventHandler<ParserPlaylistSearchProgressEventArgs2> ParserPlaylistSearchProgress;
        /// <summary>
        /// Parser Event: Occurs after a parser has finished a playlist search successfull.
        /// </summary>
        event ParserPlaylistSearchSuccessfullEndedEventHandler<ParserPlaylistSearchSuccessfullEndedEventArgs2> ParserPlaylistSuccessfullEnded;
        /// <summary>
        /// Parser Event: Occurs before a playlistItemResult will be added to a playlistSearchResult.
        /// </summary>
        event BeforeParserPlaylistSearchItemAddedEventHandler<BeforeParserPlaylistSearchItemAddedEventArgs2> BeforeParserPlaylistSearchItemAdded;
        /// <summary>
        /// Parser Event: Occurs when successful added a playlistItemResult to a playlistSearchResult.
        /// </summary>
        event ParserPlaylistSearchItemAddedEventHandler<ParserPlaylistSearchItemAddedEventArgs2> ParserPlaylistSearchItemAdded;
        /// <summary>
        /// Parser Event: Occurs after a parser toggled its check mode.
        /// </summary>
        event ParserCheckModeSwitchedEventHandler<ParserCheckModeSwitchedEventArgs2> ParserCheckModeChanged;
        #endregion
        /// <summary>
        /// Gets the version of the SolteVan assembly.
        /// </summary>
        string AssemblyVersion { get; }
        /// <summary>
        /// Sets or returns whether the parser is in check mode or not.
        /// </summary>
        bool IsCheckMode{ get;}

        /// <summary>
        /// Looks up a parser by its name; the setter allows replacing a parser instance.
        /// </summary>
        VideoSiteParserBase2 this[string parserName] { get; set; }
        /// <summary>
        /// Looks up a parser by numeric portal ID; read-only.
        /// </summary>
        VideoSiteParserBase2 this[int portalID]{ get;}

        #region Search Function
        /// <summary>
        /// Gets the video item(s) of the video search.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        /// <returns>A <see cref="BaseVideoItemResult"/> object on success or contains an error object on error.</returns>
        List<VideoItemResult2> GetVideoItemResults(VideoSearchResult2 searchResult);
        /// <summary>
        /// Gets the video item of the search result item.
        /// </summary>
        /// <param name="searchResultItem">The search result item.</param>
        /// <returns>A <see cref="BaseVideoItemResult"/> object on success or contains an error object on error.</returns>
        VideoItemResult2 GetVideoItemResult(VideoSearchResultItem2 searchResultItem);
        /// <summary>
        /// Gets the video item by its video page url.
        /// </summary>
        /// <param name="Address">The video page URL or url which points to flv.</param>
        /// <returns>A <see cref="BaseVideoItemResult"/> object on success or contains an error object on error.</returns>
        VideoItemResult2 GetVideoItemResult(string Address);
        /// <summary>
        /// Search for videos by type, optimzed data extraction.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="resultCountPerParser">The result count per parser.</param>
        /// <param name="portalTypes">The portal types.</param>
        /// <returns>A <see cref="VideoSearchByTypeResult"/> object.</returns>
        VideoSearchByTypeResult2 SearchVideosByType(string searchTerm, int resultCount, bool highDefinitionOnly, params PortalType2[] portalTypes);
        /// <summary>
        /// Gets the video search result comming from a specific parser.
        /// </summary>
        /// <param name="parserName">Name of the parser.</param>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="resultCount">The result count.</param>
        /// <param name="highDefinitionOnly">if set to <c>true</c> search for videos in highdefinition only.</param>
        /// <returns></returns>
        VideoSearchResult2 SearchVideosByPortal(string parserName, string searchTerm, int resultCount, bool highDefinitionOnly);
        /// <summary>
        ///Gets the video search result comming from a specific parser.
        /// </summary>
        /// <param name="portalID">The portal ID.</param>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="resultCount">The result count.</param>
        /// <param name="highDefinitionOnly">if set to <c>true</c> search for videos in highdefinition only.</param>
        /// <returns></returns>
        VideoSearchResult2 SearchVideosByPortal(int portalID, string searchTerm, int resultCount, bool highDefinitionOnly);
        #endregion
        #region playlist search function
        /// <summary>
        /// Gets the playlist search result comming from a specific parser.
        /// </summary>
        /// <param name="parserName">Name of the parser.</param>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="resultCount">The result count.</param>
        /// <returns>A <see cref="BasePlaylistSearchResult"/> object.</returns>
        PlaylistSearchResult2 SearchPlaylistsByPortal(string parserName, string searchTerm, int resultCount);
        /// <summary>
        /// Gets the playlist searched by playlist search result item.
        /// </summary>
        /// <param name="playlistUrl">The playlist URL.</param>
        /// <returns>A <see cref="BasePlaylistResult"/> object.</returns>
        PlaylistResult2 GetPlaylist(string playlistUrl);
        /// <summary>
        /// Gets the playlist (one item) searched by playlist URL.
        /// </summary>
        /// <param name="playlistUrl">The playlist URL.</param>
        /// <returns>A <see cref="PlaylistItemResult"/> object which contains all search result playlist items (video search results).</returns>
        ResolvedPlaylistResult2 GetResolvedPlaylist(string playlistUrl);
        /// <summary>
        /// Gets the playlist by playlist search result.
        /// </summary>
        /// <param name="playlistSearchResult">The playlist search result.</param>
        /// <returns></returns>
        ResolvedPlaylistResult2 GetResolvedPlaylist(PlaylistResult2 playlistSearchResult);
        /// <summary>
        /// Gets the playlist (n items) searched by playlist search result. 
        /// </summary>
        /// <param name="playlistSearchResult">The playlist search result.</param>
        /// <returns>A list of <see cref="PlaylistItemResult"/> objects.</returns>
        List<ResolvedPlaylistResult2> GetResolvedPlaylists(PlaylistSearchResult2 playlistSearchResult);
        #endregion
        /// <summary>
        /// Gets the SolteVan portal definitions XML.
        /// </summary>
        /// <value>The video site portal definitions XML.</value>
        string GetVideoSitesPortalDefinitionsXML();
        /// <summary>
        /// Gets all parser informations.
        /// </summary>
        /// <returns></returns>
        List<ParserInformation2> GetParserInformations();
        /// <summary>
        /// Gets the user credentials a parser.
        /// </summary>
        /// <param name="parserName">The parser name.</param>
        /// <returns></returns>
        Credentials2 GetCredentials(string parserName);
        /// <summary>
        /// Sets the user credentials a parser.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns></returns>
        bool SetCredentials(Credentials2 credentials);
        /// <summary>
        /// Gets the parser information.
        /// </summary>
        /// <param name="parserName">Name of the parser.</param>
        /// <returns></returns>
        ParserInformation2 GetParserInformation(string parserName);
        /// <summary>
        /// Gets the parser information.
        /// </summary>
        /// <param name="portalID">The portal ID.</param>
        /// <returns></returns>
        ParserInformation2 GetParserInformation(int portalID);
        /// <summary>
        /// Gets the name of the parser by portal ID.
        /// </summary>
        /// <param name="portalID">The portal ID.</param>
        /// <returns></returns>
        string GetParserNameByPortalID(int portalID);
        /// <summary>
        /// Gets whether or not a collection contains a parser.
        /// </summary>
        /// <param name="portalID">The portal ID.</param>
        /// <returns></returns>
        bool ContainsParser(int portalID);
        /// <summary>
        /// Gets whether or not a collection contains a parser.
        /// </summary>
        /// <param name="portalName">Name of the portal.</param>
        /// <returns></returns>
        bool ContainsParser(string portalName);
        /// <summary>
        /// Sets whether the spezified parser is in check mode or not.
        /// </summary>
        /// <param name="parserName">Name of the parser.</param>
        /// <param name="inCheckMode">if set to <c>true</c> the parser is in check mode.</param>
        /// <returns></returns>
        bool SetCheckModeForParser(string parserName, bool inCheckMode);
        /// <summary>
        /// Sets whether the spezified parser is in check mode or not.
        /// </summary>
        /// <param name="portalID">The portal ID.</param>
        /// <param name="inCheckMode">if set to <c>true</c> the parser is in check mode.</param>
        /// <returns></returns>
        bool SetCheckModeForParser(int portalID, bool inCheckMode);
        /// <summary>
        /// Gets whether a parser is in check mode or not.
        /// </summary>
        /// <param name="parserName">Name of the parser.</param>
        /// <returns></returns>
        bool IsParserInCheckMode(string parserName);
        /// <summary>
        /// Gets whether a parser is in check mode or not.
        /// </summary>
        /// <param name="portalID">The portal ID.</param>
        /// <returns></returns>
        bool IsParserInCheckMode(int portalID);
        /// <summary>
        /// Cancels all running threads and queues.
        /// </summary>
        /// <returns></returns>
        bool CancelAll();
        /// <summary>
        /// Works out which parser handles a URL and whether it is a video or playlist link.
        /// </summary>
        QueryStringTypeInformation AnalyzeQueryString(string queryString);
        ParserManager ParserInstanceManager { get; }
        bool IsInitiated { get; }
        /// <summary>
        /// Must complete before searches are run; IsInitiated shows whether it has.
        /// </summary>
        bool Init();
        /// <summary>
        /// Asynchronous form of Init; pair with EndInit to get the same result.
        /// </summary>
        IAsyncResult BeginInit(AsyncCallback callback, object state);
        bool EndInit(IAsyncResult result);
    }
}
