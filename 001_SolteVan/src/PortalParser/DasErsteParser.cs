using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
	/// <summary>
	/// Search plug-in for the Das Erste library. Hits are scraped from the search servlet. Stream
	/// addresses come from mediaCollection.addMediaStream calls in the video page script. Playlists
	/// are not supported.
	/// </summary>
	[Parser(Name = "DasErste")]
	class DasErsteParser : VideoSiteParserBase2
	{
		#region members

		/// <summary>
		/// Pattern for the full info box of a video page. The item extraction below uses the
		/// narrower patterns instead.
		/// </summary>
		const string videoItemInformationPattern = @"<div\s*class=""[^""]*""\s*id=""infobox_[\d]*"">\s*<strong[^>]*>\s*<a[^>]*>\s*</a>[^<]*</strong>\s*<div\s*class=""[^""]*"">\s*<span\s*class=""boxHeadline"">(?<Headline>[^<]*)</span>\s*<span\s*class=""boxSubHeadline"">(?<Title>[^<]*)</span>\s*<div[^>]*>\s*<span\s*class=""boxDate"">(?<Date>[^<]*)</span>\s*<span\s*class=""boxTime"">(?<PlayTime>[^<]*)</span>\s*</div>\s*<p>\s*(?<Description>[^<]*)</p>\s*<span\s*class=""boxSource"">(?<Source>[^<]*)</span>\s*</div>\s*</div>";
		/// <summary>
		/// Captures the host and play path arguments of each addMediaStream call; the first two
		/// numeric arguments are ignored.
		/// </summary>
		const string videoItemVideoUrlPattern = @"mediaCollection\.addMediaStream\([\d]*,\s*[\d]*,\s*""(?<Host>[^""]*)"",\s*""(?<PlayPath>[^""]*)""\);";
		/// <summary>
		/// Takes the first paragraph that directly follows a closing div and precedes a span; the
		/// page's first such block wins.
		/// </summary>
		const string videoItemDescriptionPattern = @"</div>\s*<p>\s*(?<Description>[^<]*)\s*</p>\s*<span[^>]*>";
		const string videoItemTitlePattern = @"<span\s*class=""boxSubHeadline"">(?<Title>[^<]*)</span>";
		/// <summary>
		/// Duration as M:S or H:M:S. Any text after the digits inside the span is dropped, so
		/// "1:02:03 min" yields "1:02:03".
		/// </summary>
		const string videoItemDurationPattern = @"<span\s*class=""boxTime"">(?<Duration>([\d]*:)?[\d]*:[\d]*)[^<]*</span>";
    
    #endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DasErsteParser"/> class.
		/// </summary>
		public DasErsteParser() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DasErsteParser"/> class.
		/// </summary>
		/// <param name="ParserInfo">The parser info.</param>
		public DasErsteParser(ParserInformation2 ParserInfo) : base(ParserInfo) { }

		#endregion

		#region abstract methods

		#region regex strings

		/// <summary>
		/// Gets the video search regex pattern.
		/// </summary>
		/// <returns></returns>
		protected override string[] getVideoSearchRegexPattern()
		{
			#region Pattern String Variables
			const string URLPropertyName = @"VideoPageUrl";
			const string TitlePropertyName = @"Title";
			const string PreviewPropertyName = @"ThumbnailUrl";
			const string AuthorPropertyName = @"Author";
			const string PublishDatePropertyName = @"PubDate";
			const string DurationPropertyName = @"Duration";
			const string ProgramNamePropertyName = @"Name";
			const string DescriptionPropertyName = @"Description";
			#endregion

			List<string> strPattern = new List<string>();
			// The alt text of the preview image is captured as the author.
			strPattern.Add(@"<a\s*class=""[^""]*""\s*href=""(?<" + URLPropertyName + @">[^""]*)""\s*title=""(?<"
        + TitlePropertyName + @">[^""]*)"">\s*<span\s*class=""boxImgContainer"">\s*<img\s*src=""(?<"
        + PreviewPropertyName + @">[^""]*)""\s*alt=""(?<" + AuthorPropertyName + @">[^""]*)""\s*height=""[^""]*""\s*width=""[^""]*""\s*/>\s*</span>\s*<span\s*class=""boxDate"">(?<"
        + PublishDatePropertyName + @">[^<]*)</span>\s*<span\s*class=""boxDuration"">(?<"
        + DurationPropertyName + @">[^<]*)</span>\s*<span\s*class=""boxTitle"">(?<"
        + ProgramNamePropertyName + @">[^<]*)</span>\s*<span\s*class=""boxDescription"">(?<"
        + DescriptionPropertyName + @">[^<]*)</span>\s*</a>");

			// There is a single pattern, so each page is matched once.
			return strPattern.ToArray();
		}

		/// <summary>
		/// Gets the video search regex pattern.
		/// </summary>
		/// <returns></returns>
		protected override string[] getPlaylistSearchRegexPattern()
		{
			// Empty pattern list, because playlists are not supported by this portal.
			return new List<string>().ToArray();
		}
		#endregion

		#region query strings
		/// <summary>
		/// Gets the video search query string.
		/// </summary>
		/// <param name="searchTerm">The search term.</param>
		/// <param name="pageNumberOrOffset">The page number or offset.</param>
		/// <param name="results">The results.</param>
		/// <returns></returns>
		protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
		{
			QueryString searchString = new QueryString();
			// AJAX search endpoint; the page number travels as goto.
			searchString.Address = String.Format(@"{0}/daserste/servlet/ajax/suche", ParserInformation.BaseAddress);
			// The search term is inserted URL encoded. Date and show filters are sent
			// empty, which searches all clips.
			searchString.Data = String.Format(@"goto={0}&view=list&s={1}&sendung=&datumVon=&datumBis=&clipSearchFilter=allClips", pageNumberOrOffset, Uri.EscapeDataString(searchTerm));
			return searchString;			
		}

		/// <summary>
		/// Gets the playlist search query string.
		/// </summary>
		/// <param name="searchTerm">The search term.</param>
		/// <param name="pageNumberOrOffset">The page number or offset.</param>
		/// <param name="results">The results.</param>
		/// <returns></returns>
		protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
		{
			// Throws on every call, so callers must not reach the playlist path for this parser.
			throw new PlaylistNotSupportException();
		}
		#endregion

		#region functions
		/// <summary>
		/// Gets the video item.
		/// </summary>
		/// <param name="searchResult">The search result.</param>
		/// <returns></returns>
		public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
		{
			// instanciate new VideoItemResult object
			VideoItemResult2 results = new VideoItemResult2();
			// Set before the try so failures still identify the source item and parser.
			results.SearchResultItem = searchResult;
			results.ParserName = ParserInformation.ParserName;

			try
			{
				// is portal active?
				if (!ParserInformation.Active && !IsCheckMode)
					throw new PortalDeactivatedException();

				// instanciate new VideoItem
				VideoItem2 videoItem = new VideoItem2();
				videoItem.VideoPageUrl = searchResult.VideoPageURL;
				videoItem.Protocols = ParserInformation.Protocols;
				// VideoItem is attached first, so the final check sees it as non-null even when
				// parsing fails.
				results.VideoItem = videoItem;

				// request response
				string response;
				response = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
				if (!string.IsNullOrEmpty(response))
				{
					// thumbnail of videoitem from searchpage
					videoItem.ThumbnailUrl = searchResult.ThumbnailUrl;
					// processed regex pattern
					Match processedPattern;

					// get video description
					processedPattern = Regex.Match(response, videoItemDescriptionPattern);
					if(processedPattern.Success)
					{
						videoItem.Description = prepareString(processedPattern.Groups["Description"].Value);
					}
					
					// get video title
					processedPattern = Regex.Match(response, videoItemTitlePattern);
					if(processedPattern.Success)
					{
            videoItem.Title = prepareString(processedPattern.Groups["Title"].Value);
					}
          // Stays null when the page shows no duration; each stream then carries a null Duration.
          string videoDuration = null;
					processedPattern = Regex.Match(response, videoItemDurationPattern);
					if (processedPattern.Success)
					{
            videoDuration = processedPattern.Groups["Duration"].Value;
					}

					// get video urls
					MatchCollection playableVideoUrl = Regex.Matches(response, videoItemVideoUrlPattern);
					// A page without any addMediaStream call is a ParsingError. That is distinct
					// from the UnknownError used for an empty page.
					if (playableVideoUrl.Count > 0)
					{
						foreach (Match match in playableVideoUrl)
						{
							// creatre new VideoInfo object
							VideoInfo2 videoInfo = new VideoInfo2();

							// build url
							string host = match.Groups["Host"].Value;
							// extend host path ending with ardfs/
							if (host.EndsWith("ardfs/"))
							{
								host = host + @"ardfs/";
							}
							string playPath = match.Groups["PlayPath"].Value;
							videoInfo.Url = String.Format("{0}{1}", host, playPath);
							
							// build filename
							if (videoInfo.Url.Contains("?"))
							{
								videoInfo.Url = videoInfo.Url.Remove(videoInfo.Url.IndexOf("?"));
							}
							// get extension of playable media
							videoInfo.Extension = System.IO.Path.GetExtension(videoInfo.Url);
							// Quality-suffixed names (".hi", ".lo", ".hq", "_web-m", "_web-s") are
							// all mapped to MP4. Any other extension is kept.
							if (videoInfo.Extension == ".hi" || videoInfo.Url.EndsWith("_web-m"))
							{
								videoInfo.Extension = ".mp4";
							}
							else if (videoInfo.Extension == ".lo" || videoInfo.Url.EndsWith("_web-s"))
							{
								videoInfo.Extension = ".mp4";
							}
							else if (videoInfo.Extension == ".hq")
							{
								videoInfo.Extension = ".mp4";
							}
              // copy video duration
              videoInfo.Duration = videoDuration;

							// ignore mms urls && skip audio-only files
							if (!videoInfo.Url.StartsWith("mms") && videoInfo.Extension != ".mp3")
							{
								// add videoInfo object to videoItem
								videoItem.Videos.Add(videoInfo);
							}
						}
					}
					// playable videoUrls not found
					else
					{
						results.ExtractionResult = VideoItemExtractionResult2.ParsingError;
					}
				}
				// no video page content
				else
				{
					results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
				}
			}
			// catch exceptions
			catch (Exception ex)
			{
				// something went wrong inform result
				results.Exception = ex;
				// set result to unkown error
				results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
			}

			// videoItem == null 
			if (results.VideoItem == null)
			{
				results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
			}
			// extraction result is not set
			else if (results.ExtractionResult == VideoItemExtractionResult2.Count)
			{
				// everything worked fine and we have a result
				results.ExtractionResult = VideoItemExtractionResult2.ContentFound;
			}
			// return results
			return results;
		}

		/// <summary>
		/// Gets the video search result.
		/// </summary>
		/// <param name="searchTerm">The search term.</param>
		/// <param name="resultCount">The result count.</param>
		/// <returns></returns>
		public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
		{
			// instanciate result object
			VideoSearchResult2 results = new VideoSearchResult2();
			results.SearchTerm = searchTerm;
			results.SearchHQOnly = SearchHDOnly;
			DateTime tStart = DateTime.Now;

			try
			{
				// is portal active?
				if (!ParserInformation.Active && !IsCheckMode)
					throw new PortalDeactivatedException();

				// is portal searchable?
				if (!ParserInformation.CanSearch && !IsCheckMode)
					throw new PortalNotSearchableException();

				// check if number of results is ok
				if (wantedResultCount <= 0)
					throw new Exception("The amount of results must be greater than 0.");

				// calculate initial number of pages				
				int currentPage = 1;
        string requestResult = string.Empty;
				int remainingResults = wantedResultCount;

				// get pattern
				string[] regexPattern = getVideoSearchRegexPattern();

				// initialize result item counter
				int counterItem = 0;

				// raise VideoSearchStartedEvent
				OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2(ParserInformation));
				
				// Fetches page after page until enough items are added, a page has no matches, or
				// an early return happens.
				do
				{
					int matchCount = 0;

					// get QueryString
					QueryString searchString = getVideoSearchQueryString(searchTerm, currentPage, wantedResultCount, SearchHDOnly);

					// make request
          requestResult = MakeRequestAndGetResponseText(searchString, "Get", "text/html", ParserInformation.Encoding);

					// test regular expressions
					foreach (string regPattern in regexPattern)
					{
						// match regular expressions one after one
						MatchCollection videoResults = Regex.Matches(requestResult, regPattern);

						// save amount of results
						matchCount = videoResults.Count;

						if (matchCount != 0)
						{	// results found, register next item
							for (int counter = 0; counter < videoResults.Count; counter++)
							{
								// set search duration
								results.Duration = (DateTime.Now - tStart);
								
								// enough results found
								if (results.Videos.Count == wantedResultCount)
								{
									// raise VideoSearchSuccessfullEnded event
									OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(results));
									return results;
								}

								// raise searching event
								ParserVideoSearchProgressEventArgs2 eProgress = new ParserVideoSearchProgressEventArgs2(results.Videos.Count);
								OnVideoSearchProgress(eProgress);
								// cancellation by event delegate
								if(CancelVideoSearch || eProgress.Cancel)
								{
									CancelVideoSearch = false;
									// raise VideoSearchStopped event
									OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(results));
									return results;
								}

								// create item
								VideoSearchResultItem2 item = new VideoSearchResultItem2();
								item.ParserName = base.ParserInformation.ParserName;
								item.Publisher = prepareString(videoResults[counter].Groups["Author"].Value);
								item.Duration = videoResults[counter].Groups["Duration"].Value;
								item.ThumbnailUrl = String.Format("{0}{1}", ParserInformation.BaseAddress, videoResults[counter].Groups["ThumbnailUrl"].Value);
								item.Title = prepareString(videoResults[counter].Groups["Title"].Value);
								item.VideoPageURL = String.Format("{0}{1}", base.ParserInformation.BaseAddress, videoResults[counter].Groups["VideoPageUrl"].Value.Trim());
								item.Description = prepareString(videoResults[counter].Groups["Description"].Value);

								// last registerd item is the current found item?
								if (results.Videos.Contains(item))
								{
									// set search duration
									results.Duration = (DateTime.Now - tStart);

									// raise VideoSearchSuccessfullEnded event
									OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(results));
									return results;
								}

								// raise BeforeVideoSearchItemAdded event
								BeforeParserVideoSearchItemAddedEventArgs2 eBeforeAdd = new BeforeParserVideoSearchItemAddedEventArgs2(item, results.Videos.Count);
								OnBeforeVideoSearchItemAdded(eBeforeAdd);
								// cancellation by event delegate
								if(!eBeforeAdd.Cancel)
								{
              		// add new item
									results.Videos.Add(item);
									// raise VideoSearchItemAdded event
									OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(item));

									// all needed information are set
									counterItem++;
								}
								
                // remove processed match from response string
                requestResult.Replace(videoResults[counter].Value, string.Empty);
							}

							// one page done
							remainingResults = remainingResults - counterItem;
							counterItem = 0;
							currentPage = currentPage + 1;
						}
					}

					// no results found
					if (matchCount == 0)
					{
            // An empty page stops paging; the method returns the results gathered so far as a
            // success.
            break;
					} 
				}
				while (remainingResults > 0);				
			}
			catch (Exception ex)
			{
				// something went wrong inform result
				results.Exception = ex;
			}

			// set search duration
			results.Duration = (DateTime.Now - tStart);

			// return results
			// everything on right place inform results
			if (results.Exception == null)
			{
				// raise VideoSearchSuccessfullEnded event
				OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(results));
			}
			// something went wrong inform client
			else
			{
				// raise VideoSearchError event
				OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(results.Exception));
			}

			return results;
		}

		/// <summary>
		/// Gets the playlist search result.
		/// </summary>
		/// <param name="searchTerm">The search term.</param>
		/// <param name="resultCount">The result count.</param>
		/// <returns></returns>
		public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
		{
			// is portal active?
			if (!ParserInformation.Active && !IsCheckMode)
				throw new PortalDeactivatedException();

			// The activity check runs first, so a deactivated portal reports that error instead of
			// "not supported".
			throw new PlaylistNotSupportException();
		}

		/// <summary>
		/// Gets the playlist.
		/// </summary>
		/// <param name="playlistUrl">The playlist URL.</param>
		/// <returns></returns>
		public override PlaylistResult2 getPlaylist(string playlistUrl)
		{
			// Throws on every call, so callers must not reach the playlist path for this parser.
			throw new PlaylistNotSupportException();
		}

		/// <summary>
		/// Determines whether provided url is a playlist.
		/// </summary>
		/// <param name="url">The url.</param>
		/// <returns>
		/// 	<c>true</c> if [is playlist query string] [the specified URL]; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsPlaylistQueryString(string url)
		{
			// Always false, since playlists are not supported.
			return false;
		}

		/// <summary>
		/// Determines whether [is video query string] [the specified query string].
		/// </summary>
		/// <param name="queryString">The query string.</param>
		/// <returns>
		/// 	<c>true</c> if [is video query string] [the specified query string]; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsVideoQueryString(string queryString)
		{
			try
			{
				// parse query string
				Uri targetURI = new Uri(queryString);

				// is known host?
				bool isKnownHost = ParserInformation.Addresses.Contains(targetURI.Host);

				// is specific video url?
				bool isSpecificVideoUrl = (Regex.IsMatch(queryString, @"/sendungen_a\-z/") || Regex.IsMatch(queryString, @"/suche/[\d]*_"));

				// both checks must be positive
				return !isKnownHost ? false : isSpecificVideoUrl;
			}
			catch (Exception)
			{
				// An unparsable URL is reported as false, not as an error.
				return false;
			}
		}
		#endregion
		#endregion
	}
}
