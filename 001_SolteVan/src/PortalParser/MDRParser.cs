using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
	/// <summary>
	/// Search plug-in that finds videos by paging through the search pages and scraping list items.
	/// Stream addresses come from a per-video avCustom.xml document. Playlists are not supported.
	/// </summary>
	[Parser(Name = "MDR")]
	class MDRParser : VideoSiteParserBase2
	{

		#region members

		/// <summary>
		/// Pattern for a streaming reference in ASX content; the StreamingUrl group captures the
		/// HREF value up to the closing quote.
		/// </summary>
		const string videoItemStreamingUrlFromASXContentPattern = @"<REF\s*HREF\s*=\s*""(?<StreamingUrl>[^""]*)""\s*/>";

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="MDRParser"/> class.
		/// </summary>
		public MDRParser() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MDRParser"/> class.
		/// </summary>
		/// <param name="ParserInfo">The parser info.</param>
		public MDRParser(ParserInformation2 ParserInfo) : base(ParserInfo) { }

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
			const string URLPropertyName = "VideoPageUrl";
			const string TitlePropertyName = "Title";
			const string AuthorPropertyName = "ShowName";
			const string PublishDatePropertyName = "AddDate";
			const string DurationPropertyName = "Duration";
			const string PreviewPropertyName = "ThumbnailUrl";
			#endregion

			List<string> strPattern = new List<string>();
			// One list item per hit. The thumbnail img and the ShowName span are optional groups,
			// so a hit without them still matches and yields empty strings. AddDate stops at the
			// first '|', and the text after it up to the span is skipped.
			strPattern.Add(@"<li[^>]*>\s*<div[^>]*>\s*<span[^>]*>[^<]*</span>\s*<div[^>]*>\s*<h[\d]*[^>]*>\s*<a\s*href=""(?<" + URLPropertyName
				+ @">[^""]*)""[^>]*>(?<" + TitlePropertyName + @">[^<]*)</a>\s*</h[\d]*>\s*<div[^>]*>\s*<a[^>]*>\s*(<img.*src=""(?<" + PreviewPropertyName
				+ @">[^""]*)""/>)?\s*</a>\s*</div>\s*<p[^>]*>\s*(?<" + PublishDatePropertyName + @">[^\|]*)[^<]*<span>(?<" + DurationPropertyName
				+ @">[^<]*)</span>\s*(<br/>\s*<span[^>]*>(?<" + AuthorPropertyName + @">[^<]*)</span>\s*)?</p>\s*");

			// There is a single pattern, so the paging loop runs its inner foreach once per page.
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
			// Data is the query part; QueryString joins it to the address with its own '?'.
			searchString.Address = String.Format("{0}/mediathek/suche/mediatheksuche102.html", ParserInformation.BaseAddress);
			// The search term is inserted URL encoded, so characters such as '&' or spaces stay
			// part of the term. Paging starts at 1.
			searchString.Data = String.Format("q={0}&type=video&page={1}", Uri.EscapeDataString(searchTerm), pageNumberOrOffset);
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
			// Set before the try so even a failed extraction carries the source search item and
			// parser name.
			results.SearchResultItem = searchResult;
			results.ParserName = ParserInformation.ParserName;

			try
			{
				// is portal active?
				if (!ParserInformation.Active && !IsCheckMode)
					throw new PortalDeactivatedException();

				// instanciate new VideoItem
				VideoItem2 videoItem = new VideoItem2();
				// VideoItem is attached before any request; the final check then treats it as
				// non-null even when parsing fails.
				videoItem.VideoPageUrl = searchResult.VideoPageURL;
				videoItem.Protocols = ParserInformation.Protocols;
				results.VideoItem = videoItem;

				// request response
				string videoPageText = MakeRequestAndGetResponseText(searchResult.VideoPageURL, null, "Get", "text/html", ParserInformation.Encoding);
				// An empty page leaves ExtractionResult untouched, so the final check reports
				// ContentFound with no videos.
				if (!string.IsNullOrEmpty(videoPageText))
				{
					// get video id
					Match idMatch = Regex.Match(searchResult.VideoPageURL, @"/video(?<ID>[^_]*)_");
					if (idMatch.Success)
					{
						// build avCustom.xml url
						string videoID = idMatch.Groups["ID"].Value;
						// With that ID the XML address is
						// "{BaseAddress}/mediathek/suche/video1234-avCustom.xml".
						string avCustomXmlUrl = String.Format("{0}/mediathek/suche/video{1}-avCustom.xml", ParserInformation.BaseAddress, videoID);

						// request response
						string avCustomResponseText = MakeRequestAndGetResponseText(avCustomXmlUrl, null, "Get", "text/xml", ParserInformation.Encoding);

						XmlDocument avCustomXml = new XmlDocument();
						// Throws on empty or malformed XML; the outer catch turns that into
						// UnknownError with the exception attached.
						avCustomXml.LoadXml(avCustomResponseText);
            XmlNode titleNode = avCustomXml.DocumentElement.SelectSingleNode("./title");
            if (titleNode != null)
            {
              videoItem.Title = prepareString(titleNode.InnerText);
            }

						XmlNode descriptionNode = avCustomXml.DocumentElement.SelectSingleNode("./teaserText");
						if (descriptionNode != null)
						{
							videoItem.Description = prepareString(descriptionNode.InnerText);
						}
      
						XmlNode assetsNode = avCustomXml.DocumentElement.SelectSingleNode("./assets");
						if (assetsNode != null)
						{
							// Each child of assets describes one encoding of the same clip and
							// becomes one VideoInfo2.
							foreach(XmlNode assetNode in assetsNode.ChildNodes)
								{
								// creatre new VideoInfo object
								VideoInfo2 videoInfo = new VideoInfo2();
								videoInfo.Duration = searchResult.Duration;

								// resolution
								try
								{
									XmlNode frameWidthNode = assetNode.SelectSingleNode("./frameWidth");
									XmlNode frameHeightNode = assetNode.SelectSingleNode("./frameHeight");

									if (frameWidthNode != null && frameHeightNode != null)
									{
										int width = int.Parse(frameWidthNode.InnerText);
										int height = int.Parse(frameHeightNode.InnerText);

										videoInfo.Resolution = new Resolution2(width, height);
									}
								}
								catch (Exception) { }

								// url
								XmlNode applicationURLNode = assetNode.SelectSingleNode("./flashMediaServerApplicationURL");
								XmlNode URLNode = assetNode.SelectSingleNode("./flashMediaServerURL");

								// An asset lacking either the application URL or the stream path
								// is skipped without error.
								if (applicationURLNode != null && URLNode != null)
								{
									string applicationURL = applicationURLNode.InnerText;
									if(applicationURL.StartsWith("rtmp")) 
									{
										// build url with port
										int extensionIndex = applicationURL.LastIndexOf(".");
										int portStart = applicationURL.IndexOfAny(new char[]{'/'}, extensionIndex);
										applicationURL = applicationURL.Insert(portStart, ":1935");
									}
									// Application URL and stream path are joined with exactly one
									// '/'.
									videoInfo.Url = String.Format("{0}/{1}", applicationURL, URLNode.InnerText);

									// file extension
									string extension = System.IO.Path.GetExtension(videoInfo.Url);
									// MP4 streams are labelled ".flv"; every other extension is
									// kept as found in the URL.
									if (extension.Contains(".mp4"))
									{ 
										videoInfo.Extension = ".flv";
									}
									else 
									{ 
										videoInfo.Extension = System.IO.Path.GetExtension(videoInfo.Url);
									}

									// add videoInfo object to videoItem
									videoItem.Videos.Add(videoInfo);
								}
							}

							// retrieving playable urls failed
							if (videoItem.Videos.Count == 0)
								results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
						}
						// assets not found
						else
						{
							results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
						}
					}
					// videoID not found
					else
					{
						results.ExtractionResult = VideoItemExtractionResult2.UnknownError;
					}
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
			// Start time for the Duration reported in every event and in the returned result.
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
				int pageNumberOrOffset = 1;
				int remainingResults = wantedResultCount;

				// get pattern
				string[] regexPattern = getVideoSearchRegexPattern();

				// initialize result item counter
				int counterItem = 0;

				// raise VideoSearchStartedEvent
				OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());
				
				// Fetches page after page until the wanted number has been added, a page has no
				// matches, or an early return happens.
				do
				{
					int matchCount = 0;

					// get QueryString
					QueryString searchString = getVideoSearchQueryString(searchTerm, pageNumberOrOffset, wantedResultCount, SearchHDOnly);

					// make request
					string responseText = MakeRequestAndGetResponseText(searchString, "Get", "text/html", ParserInformation.Encoding);

					// test regular expressions
					foreach (string regPattern in regexPattern)
					{
						// match regular expressions one after one
						MatchCollection videoResults = Regex.Matches(responseText, regPattern);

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
								item.Publisher = prepareString(videoResults[counter].Groups["ShowName"].Value.Trim());
								// The thumbnail is prefixed with BaseAddress even when it was not
								// captured; the value is then BaseAddress alone.
								item.ThumbnailUrl = String.Format("{0}{1}", ParserInformation.BaseAddress, videoResults[counter].Groups["ThumbnailUrl"].Value.Trim());
								item.Title = prepareString(videoResults[counter].Groups["Title"].Value.Trim());
								item.VideoPageURL = String.Format("{0}{1}", ParserInformation.BaseAddress, videoResults[counter].Groups["VideoPageUrl"].Value.Trim());

								// duration
								item.Duration = videoResults[counter].Groups["Duration"].Value.Trim();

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
								responseText.Replace(videoResults[counter].Value, string.Empty);
							}

							// one page done
							remainingResults = remainingResults - counterItem;
							counterItem = 0;
							pageNumberOrOffset = pageNumberOrOffset + 1;
						}
					}

					// no results found
					if (matchCount == 0)
					{
						// An empty page ends paging, so fewer results than wanted are returned
						// without error.
						remainingResults = 0;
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
			return false;
		}

		/// <summary>
		/// Splits a comma-separated keyword node into tags, dropping empty entries. A null node
		/// yields an empty list; entries are not trimmed.
		/// </summary>
		private BindingList<string> GetTagList(XmlNode KeywordNode)
		{
      BindingList<string> tags = new BindingList<string>();
      if(KeywordNode != null)
      {
         string keywordString = KeywordNode.InnerText;
         // split by ','
         string[] keywordList = keywordString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
         tags = new BindingList<string>(keywordList); 
      }
      return tags;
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
			// An unparsable URL makes the Uri constructor throw; that is reported as false, not as
			// an error.
			try
			{
				// parse query string
				Uri targetURI = new Uri(queryString);

				// is known host?
				if (!ParserInformation.Addresses.Contains(targetURI.Host))
					return false;

				// is specific video url?
				if (!Regex.IsMatch(queryString, @"suche/video"))
					return false;

				// seems to be legit
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion
		#endregion
	}
}
