/*
 * Searches a video portal and resolves single videos into downloadable addresses. Search requests
 * numbered result pages, cuts items out of the HTML with one large regex and raises progress, add
 * and end events along the way. getVideoItem creates one cookie container and passes it through
 * makeLogIn, the video page fetch and the info request, then stores it on the resulting
 * VideoInfo2, so the login must run before the other requests. The info request is keyed by the
 * page id plus an MD5 token from getMimi, and formatVideoUrl turns its answer into a direct .flv
 * address. Errors in both public entry points are stored on the result objects instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

using SolteVan.Representations;
using SolteVan.VideoSites2;

namespace SolteVan.PortalParser
{
    [Parser(Name = "FC2")]
    class FC2Parser : VideoSiteParserBase2
    {
        /// <summary>
        /// Captures as Title the text after the img inside the heading whose id is video_title, up
        /// to the next tag.
        /// </summary>
        private string videoItemTitlePattern = "<h\\d\\s*id=\"\\s*video_title\\s*\"[^>]*>\\s*<img\\s*src=\"[^\"]*\"[^>]*>\\s*(?<Title>[^<]*)</h\\d[^>]*>";
        /// <summary>
        /// Reads the text nodes of a div in order: the first is Duration and the next is Views. The
        /// link whose href contains "member" gives Publisher. The ".*" does not cross a newline,
        /// but the "\s*" around it can.
        /// </summary>
        private string videoItemUploaderViewsDurationPattern = "<div\\s*class=\"[^\"]*\"\\s*[^>]*>\\s*(?<Duration>[^<]*)<[^>]*>\\s*(?<Views>[^<]*)<[^>]*>\\s*.*\\s*<a\\s*href=\".*member[^\"]*\"[^>]*>(?<Publisher>[^<]*)</a[^>]*>";
        /// <summary>
        /// Matches a span whose class begins with "regi" and later contains "date". Its text
        /// becomes AddDate, which is stored raw, without prepareString.
        /// </summary>
        private string videoItemAddDatePattern = "<span\\s*class=\"(regi.*date\\s*\"[^>]*>)(?<AddDate>[^<]*)</span[^>]*>";

        public FC2Parser()
            : base()
        {
        }

        public FC2Parser(ParserInformation2 ParserInfo)
            : base(ParserInfo)
        {
        }

        /// <summary>
        /// Fills the item in stages. Title, publisher, views, duration and date come from the video
        /// page, each only if its pattern matches. Then the single VideoInfo2 comes from the info
        /// endpoint. Any exception is kept on the result and marks it UnknownError.
        /// </summary>
        public override VideoItemResult2 getVideoItem(VideoSearchResultItem2 searchResult)
        {
            VideoItemResult2 vr = new VideoItemResult2();
            vr.SearchResultItem = searchResult;
            vr.ParserName = ParserInformation.ParserName;

            try
            {
                // Überprüfung, ob der Portal-Parser aktiviert ist
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();

                CookieContainer cookies = new CookieContainer();

                // VideoItem vorbereiten
                VideoItem2 vi = new VideoItem2();
                vi.VideoPageUrl = searchResult.VideoPageURL;
                vi.ThumbnailUrl = searchResult.ThumbnailUrl;
                vi.Protocols = this.ParserInformation.Protocols;

                // The item is attached before any request, so the item survives a later network
                // failure and the null check at the end only catches exceptions thrown before this
                // point.
                vr.VideoItem = vi;

                // makeLogIn returns the same container it receives, so the session cookies end up
                // in the container used below.
                cookies = this.makeLogIn(cookies);

                string page = fc2MakeRequestAndGetResponseText(vi.VideoPageUrl, cookies);

                // Titel auslesen
                Match m = Regex.Match(page, videoItemTitlePattern);
                if (m.Success)
                {
                    vi.Title = prepareString(m.Groups["Title"].Value);
                }

                // Uploader, Aufrufe und Dauer auslesen
                string time = "";
                m = Regex.Match(page, videoItemUploaderViewsDurationPattern);
                if (m.Success)
                {
                    vi.Publisher = prepareString(m.Groups["Publisher"].Value);
                    vi.Views = prepareString(m.Groups["Views"].Value);
                    time = prepareString(m.Groups["Duration"].Value);

                }

                // Veröffentlichungsdatum auslesen
                m = Regex.Match(page, videoItemAddDatePattern);
                if (m.Success)
                {
                    vi.PublishDate = m.Groups["AddDate"].Value;
                }

                // The page id is everything after the last slash. For example,
                // ".../content/abc123" gives "abc123", and an address ending in "/" gives an empty
                // id.
                string upid = vi.VideoPageUrl.Remove(0, vi.VideoPageUrl.LastIndexOf("/") + 1);
                // The token is derived from the id alone, so the id and the token must come from
                // the same string.
                string mimi = this.getMimi(upid);

                // The info endpoint answers with a query-string-like text, not HTML;
                // formatVideoUrl parses it.
                string videoPageUrl = string.Format(@"http://video.fc2.com/ginfo.php?upid={0}&mimi={1}", upid, mimi);
                string videoLoadPage = this.getVideoUrl(videoPageUrl, cookies);
                VideoInfo2 vic = new VideoInfo2();

                vic.Cookie = cookies;
                // If the answer holds no filepath entry, the Url is an empty string rather than an
                // error.
                vic.Url = this.formatVideoUrl(videoLoadPage);
                vic.Extension = ".flv";
                // The duration comes from the video page, not from the info answer, so it stays
                // empty when that page pattern failed.
                vic.Duration = time;

                vi.Videos.Add(vic);

                if (vi.Videos.Count == 0)
                {
                    vr.ExtractionResult = VideoItemExtractionResult2.UnknownError;
                }
            }
            catch (Exception e)
            {
                vr.Exception = e;
                vr.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }

            // VideoItem is null only if an exception came before the item was attached, for
            // example from the deactivation check.
            if (vr.VideoItem == null)
            {
                vr.ExtractionResult = VideoItemExtractionResult2.UnknownError;
            }
            else if (vr.ExtractionResult == VideoItemExtractionResult2.Count)
            {
                vr.ExtractionResult = VideoItemExtractionResult2.ContentFound;
            }
            return vr;
        }

        /// <summary>
        /// Builds the GET address for one result page. Only the term and the page number enter the
        /// query; the result count and the HD flag are ignored. The term is escaped with
        /// Uri.EscapeDataString, so "a b" becomes "a%20b".
        /// </summary>
        protected override QueryString getVideoSearchQueryString(string searchTerm, int pageNumberOrOffset, int results, bool SearchHDOnly)
        {
            // BaseAddress is joined with a slash, so a base ending in "/" would give a doubled
            // slash.
            string address = string.Format("{0}/movie_search.php", this.ParserInformation.BaseAddress);
            string queryString = string.Format(@"isadult=&ordertype=0&usetime=0&timestart=0&timeend=0&keyword={0}&opentype=1&page={1}", Uri.EscapeDataString(searchTerm), pageNumberOrOffset);
            QueryString qs = new QueryString(address, queryString);
            return qs;
        }

        /// <summary>
        /// Playlists are not supported: this method and the other playlist members return null, so
        /// callers must handle null.
        /// </summary>
        protected override QueryString getPlaylistSearchQueryString(string searchTerm, int pageNumberOrOffset, int results)
        {
            return null;
        }

        /// <summary>
        /// Requests pages until enough items are added or a page yields no matches. Each match
        /// becomes an item unless a handler cancels it. For example, with 30 wanted, page 1 has 20
        /// matches and 2 are cancelled, so 12 are still needed from page 2. There, the count check
        /// returns once the list holds 30.
        /// </summary>
        public override VideoSearchResult2 getVideoSearchResult(string searchTerm, int wantedResultCount, bool SearchHDOnly)
        {
            VideoSearchResult2 vsr = new VideoSearchResult2();
            vsr.SearchTerm = searchTerm;
            vsr.SearchHQOnly = SearchHDOnly;

            DateTime begin = DateTime.Now;
            try
            {
                // Überprüfung, ob der Portal-Parser aktiviert ist oder gesucht werden kann
                if (!ParserInformation.Active && !IsCheckMode)
                    throw new PortalDeactivatedException();
                if (!ParserInformation.CanSearch && !IsCheckMode)
                    throw new PortalNotSearchableException();

                // A zero or negative count throws here. It is caught below, so the caller gets an
                // error event and the exception on the result, not a thrown exception.
                if (wantedResultCount <= 0)
                {
                    throw new Exception("The amount of results must be greater than 0.");
                }

                int pageNumber = 1;
                int wantedResultsLeft = wantedResultCount;
                // The patterns are fetched once and reused for every page.
                string[] regexPatterns = getVideoSearchRegexPattern();
                int resultCount = 0;
                int addedCount = 0;
                string response;
                QueryString queryString;

                // Suchanfang-Event auslösen
                OnVideoSearchStarted(new ParserVideoSearchStartedEventArgs2());

                do
                {
                    // Reset per page so that the stop test below reflects only this page.
                    resultCount = 0;

                    queryString = getVideoSearchQueryString(searchTerm, pageNumber, wantedResultCount, SearchHDOnly);

                    // Search pages use the base class request helper without cookies; only
                    // getVideoItem logs in.
                    response = MakeRequestAndGetResponseText(queryString, "Get", "text/html", Encoding.UTF8);

                    // In allen RegEx-Mustern nach Suchergebnissen suchen
                    foreach (string pattern in regexPatterns)
                    {
                        MatchCollection mc = Regex.Matches(response, pattern);
                        // Overwritten for each pattern, so after the loop it holds the match count
                        // of the last pattern tried.
                        resultCount = mc.Count;

                        if (resultCount == 0)
                        {
                            // Wenn keine Suchergebnisse gefunden wurden auch das nachfolgende RegEx-Muster überprüfen
                            continue;
                        }

                        // Gefundene Suchergebnisse nach Ergebnissen durchsuchen.
                        for (int i = 0; i < mc.Count; i++)
                        {
                            // Checked before each match rather than after each add, so the list
                            // never grows past the wanted count. On this path the success event
                            // fires and the method returns early, skipping the total duration
                            // printout.
                            if (vsr.Videos.Count == wantedResultCount)
                            {
                                vsr.Duration = DateTime.Now - begin;
                                // Die gleiche Anzahl an Suchergebnissen ist bereits vorhanden. Suchvorgang wird abgebrochen.
                                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(vsr));
                                return vsr;
                            }

                            // Progress-Events
                            ParserVideoSearchProgressEventArgs2 progressArgs = new ParserVideoSearchProgressEventArgs2(vsr.Videos.Count);
                            OnVideoSearchProgress(progressArgs);
                            // Überprüfen, ob der Vorgang abgebrochen werden soll
                            if (this.CancelVideoSearch || progressArgs.Cancel)
                            {
                                vsr.Duration = DateTime.Now - begin;
                                this.CancelVideoSearch = false;
                                OnVideoSearchStopped(new ParserVideoSearchStoppedEventArgs2(vsr));
                                return vsr;
                            }

                            // Erhaltene Suchergebnisse erstellen
                            VideoSearchResultItem2 vsri = new VideoSearchResultItem2();
                            vsri.ParserName = base.ParserInformation.ParserName;
                            // Duration and Publisher are taken raw, while Title, Views and
                            // Description pass through prepareString.
                            vsri.Duration = mc[i].Groups["Duration"].Value;
                            vsri.ThumbnailUrl = mc[i].Groups["ThumbnailUrl"].Value;
                            vsri.Title = prepareString(mc[i].Groups["Title"].Value);
                            vsri.Views = prepareString(mc[i].Groups["Views"].Value);
                            vsri.VideoPageURL = mc[i].Groups["VideoPageUrl"].Value;
                            vsri.Publisher = mc[i].Groups["Publisher"].Value;
                            vsri.Description = prepareString(mc[i].Groups["Description"].Value);

                            // Vor dem hinzufügen noch einmal im BeforeAdded-Event überprüfen
                            BeforeParserVideoSearchItemAddedEventArgs2 bforeAddedArgs = new BeforeParserVideoSearchItemAddedEventArgs2(vsri, vsr.Videos.Count);
                            OnBeforeVideoSearchItemAdded(bforeAddedArgs);
                            // A cancelled item is skipped, does not count toward the wanted
                            // number, and its text is still removed below.
                            if (!bforeAddedArgs.Cancel)
                            {
                                vsr.Videos.Add(vsri);
                                OnVideoSearchItemAdded(new ParserVideoSearchItemAddedEventArgs2(vsri));
                                addedCount++;
                            }
                            // Das bereits verarbeitete Suchergebnis aus dem HTML-Text entfernen
                            response = response.Replace(mc[i].Value, string.Empty);
                        }

                        // Anzahl der noch übrigen, benötigten Ergebnisse reduzieren
                        wantedResultsLeft -= addedCount;

                        // Counter zurücksetzen
                        addedCount = 0;

                        // Advanced once per pattern that matched, not once per page request. With
                        // the single pattern in use, this means one page per request.
                        pageNumber++;
                    }

                    // Stops when the last pattern found nothing, so the search ends after the last
                    // result page instead of looping on empty pages.
                    if (resultCount == 0)
                    {
                        // Wenn die gesamte Ergebnisseite durchsucht wurde, aber keine Ergebnisse gefunden wurden, neue Suche beenden
                        wantedResultsLeft = 0;
                    }
                } while (wantedResultsLeft > 0);
            }
            catch (Exception e)
            {
                vsr.Exception = e;
            }
            vsr.Duration = DateTime.Now - begin;

            Console.WriteLine("Gesamt: " + vsr.Duration.ToString());

            // Exactly one of these end events fires on this path: success when no exception was
            // stored, otherwise error.
            if (vsr.Exception == null)
            {
                OnVideoSearchSuccessfullEnded(new ParserVideoSearchSuccessfullEndedEventArgs2(vsr));
            }
            else
            {
                OnVideoSearchError(new ParserVideoSearchErrorEventArgs2(vsr.Exception));
            }
            
            return vsr;
        }

        public override PlaylistSearchResult2 getPlaylistSearchResult(string searchTerm, int resultCount)
        {
            return null;
        }

        public override PlaylistResult2 getPlaylist(string url)
        {
            return null;
        }

        /// <summary>
        /// Returns one pattern. The group names held in the locals below are the names
        /// getVideoSearchResult reads, so renaming one side breaks the search.
        /// </summary>
        protected override string[] getVideoSearchRegexPattern()
        {
            List<string> patterns = new List<string>();

            string videoPageUrlGN = "VideoPageUrl";
            string thumbnailUrlGN = "ThumbnailUrl";
            string durationGN = "Duration";
            string titleGN = "Title";
            string descriptionGN = "Description";
            string publisherGN = "Publisher";
            string viewsGN = "Views";

            // Walks the nested result markup. The link gives the page address and title, the img
            // gives the thumbnail, and the first p gives the duration after skipping non-digits,
            // so "Time 05:32" gives "05:32". The first li gives the views the same way, the second
            // p gives the description, and the link in the second list gives the publisher.
            patterns.Add("<div\\s*class[^>]*>\\s*" +
                                "<div\\s*class[^>]*>\\s*" +
                                     "<div\\s*class[^>]*>\\s*" +
                                         "<a\\s*href=\"(?<" + videoPageUrlGN + ">[^\"]*)\"\\s*title=\"(?<" + titleGN + ">[^\"]*)\"[^>]*>\\s*" +
                                             "<img\\s*src=\"(?<" + thumbnailUrlGN + ">[^\"]*)\"[^>]*>\\s*" +
                                             "<div[^>]*>\\s*" +
                                                 "<div[^>]*>\\s*" +
                                                 "</div[^>]*>\\s*" +
                                             "</div[^>]*>\\s*" +
                                         "</a[^>]*>\\s*" +
                                     "</div[^>]*>\\s*" +
                                     "<p[^>]*>[^\\d]*(?<" + durationGN + ">[^<]*)</p[^>]*>\\s*" +
                                "</div[^>]*>\\s*" +
                                "<div[^>]*>\\s*" +
                                     "<h\\d[^>]*>\\s*" +
                                         "<a\\s*href[^>]*>[^<]*</a[^>]*>\\s*" +
                                     "</h\\d[^>]*>\\s*" +
                                     "<ul[^>]*>\\s*" +
                                         "<li[^>]*>[^\\d]*(?<" + viewsGN + ">[^<]*)</li[^>]*>\\s*" +
                                         "<li[^>]*>[^<]*</li[^>]*>\\s*" +
                                         "<li[^>]*>\\s*(<!--[^>]*>\\s*)?((<img\\s*src[^>]*>\\s*(<!--[^>]*>)?)*\\s*)?</li[^>]*>\\s*" +
                                     "</ul[^>]*>\\s*" +
                                     "<p[^>]*>(?<" + descriptionGN + ">[^<]*)</p[^>]*>\\s*" +
                                     "<ul[^>]*>\\s*" +
                                         "<li[^>]*>\\s*" +
                                             "<img\\s*src[^>]*>\\s*" +
                                         "</li[^>]*>\\s*" +
                                         "<li\\s*class[^>]*>[^<]*<a\\s*href[^>]*>(?<" + publisherGN + ">[^<]*)</a[^>]*>\\s*" +
                                          "</li[^>]*>\\s*" +
                                     "</ul[^>]*>\\s*" +
                                "</div[>]*>\\s*" +
                            "</div[^>]*>\\s*" +
                        "<[^>]*>"
                       );
            return patterns.ToArray();
        }

        protected override string[] getPlaylistSearchRegexPattern()
        {
            return null;
        }

        /// <summary>
        /// Posts the login form. If the answer holds a script redirect, the method follows it with
        /// a GET. Cookies from both answers accumulate in the container, which is returned as the
        /// same instance. A status other than OK throws a WebException.
        /// </summary>
        private CookieContainer makeLogIn(CookieContainer sessionCookies)
        { 

            CookieContainer cookies = sessionCookies;
            
            // Login-Parameter: Email und Passwort
            string queryString = "done=video&email=account@portal.example&image.x=114&image.y=18&pass=PASSWORD_PLACEHOLDER";

            WebHeaderCollection header = new WebHeaderCollection();
            header.Set("Accept-Encoding", "gzip, deflate");
            header.Set("Accept-Language", "de-DE");
            header.Set("Cache-Control", "no-cache");

            // LogIn-Request vorbereiten
            HttpWebRequest loginRequest = (HttpWebRequest)HttpWebRequest.Create(@"https://secure.id.fc2.com/index.php?mode=login&switch_language=de");
            loginRequest.Headers = header;     
            loginRequest.Accept = "text/html, application/xhtml+xml, */*";
            loginRequest.AllowAutoRedirect = true;
            loginRequest.ContentLength = queryString.Length;
            loginRequest.ContentType = "application/x-www-form-urlencoded";
            loginRequest.CookieContainer = cookies;
            // Host is set through the non-public ChangeInternal method of the header collection,
            // bypassing the public check on restricted headers.
            loginRequest.Headers.GetType().InvokeMember("ChangeInternal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance, null, loginRequest.Headers, new object[] { "Host", loginRequest.RequestUri.Host });
            loginRequest.KeepAlive = true;
            loginRequest.Method = "POST";
            loginRequest.Referer = "http://fc2.com/de/login.php?ref=video";
            loginRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";



            // Ausgewählte Parameter in eine Anfrage umwandeln
            StreamWriter requestStream = new StreamWriter(loginRequest.GetRequestStream());
            requestStream.Write(queryString);
            requestStream.Flush();
            requestStream.Close();

            // Request durchführen
            HttpWebResponse response = (HttpWebResponse)loginRequest.GetResponse();

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WebException("Error while LogIn: " + response.StatusCode);
            }

            StreamReader sr = new StreamReader(response.GetResponseStream());
            string page = sr.ReadToEnd();

            // The login answer redirects by script, not by HTTP status. The target is cut out from
            // between "self.location.href='" and the next quote, and the second request follows
            // it. Without the marker, no second request is made.
            string substr = "self.location.href='";
            if (page.ToLower().Contains(substr))
            {
                page = page.Remove(0, page.ToLower().IndexOf(substr) + substr.Length);
                page = page.Remove(page.IndexOf("'"));
            }
            else
            {
                response.Close();
                return cookies;
            }

            response.Close();

            // The same header collection object is reused, so Host is set again below to match the
            // host of the new address.
            loginRequest = (HttpWebRequest)HttpWebRequest.Create(page);
            loginRequest.Headers = header;
            loginRequest.Accept = "text/html, application/xhtml+xml, */*";
            loginRequest.AllowAutoRedirect = true;
            loginRequest.CookieContainer = cookies;
            loginRequest.Headers.GetType().InvokeMember("ChangeInternal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance, null, loginRequest.Headers, new object[] { "Host", loginRequest.RequestUri.Host });
            loginRequest.KeepAlive = true;
            loginRequest.Method = "GET";
            loginRequest.Referer = "https://secure.id.fc2.com/index.php?mode=login&switch_language=de";
            loginRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";

            response = (HttpWebResponse)loginRequest.GetResponse();

            Stream dataStream = response.GetResponseStream();
            // Decompression follows Content-Encoding, with gzip tested first. An uncompressed
            // answer is read from the stream as is.
            if (response.ContentEncoding.ToLower().Contains("gzip"))
            {
                dataStream = new System.IO.Compression.GZipStream(dataStream, System.IO.Compression.CompressionMode.Decompress);
            }
            else if (response.ContentEncoding.ToLower().Contains("deflate"))
            {
                dataStream = new System.IO.Compression.DeflateStream(dataStream, System.IO.Compression.CompressionMode.Decompress);
            }
            // Checked after wrapping, so a non-OK answer closes the response before throwing.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                response.Close();
                throw new WebException("Error while LogIn: " + response.StatusCode);
            }

            sr = new StreamReader(dataStream);
            // The body is read only to drain the answer; its text is not used.
            page = sr.ReadToEnd();
            sr.Close();
            response.Close();

            return cookies;
        }

        /// <summary>
        /// Fetches a page with GET, using the cookies when given and decompressing gzip or deflate.
        /// Any failure, including a non-OK status, is rethrown as ServerDidNotRespondeException,
        /// which carries only the original message.
        /// </summary>
        private string fc2MakeRequestAndGetResponseText(string Address, CookieContainer cookies)
        {
            try
            {
                string response = "";

                // Ausgewählte Parameter in eine Anfrage umwandeln
                WebHeaderCollection header = new WebHeaderCollection();
                header.Set("Accept-Encoding", "gzip, deflate");
                header.Set("Accept-Language", "de-DE");

                HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(Address);
                httpRequest.Headers = header;
                httpRequest.Accept = "text/html, application/xhtml+xml, */*";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                httpRequest.Headers.GetType().InvokeMember("ChangeInternal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance, null, httpRequest.Headers, new object[] { "Host", httpRequest.RequestUri.Host });
                httpRequest.KeepAlive = true;
                httpRequest.Method = "GET";
                httpRequest.Referer = "http://video.fc2.com/";
                httpRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
                if (cookies != null)
                {
                    httpRequest.CookieContainer = cookies;
                }

                HttpWebResponse objHttpWebResponse = (HttpWebResponse)httpRequest.GetResponse();

                if (objHttpWebResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new WebException("Error while LogIn: " + objHttpWebResponse.StatusCode);
                }

                Stream dataStream = objHttpWebResponse.GetResponseStream();
                if (objHttpWebResponse.ContentEncoding.ToLower().Contains("gzip"))
                {
                    dataStream = new System.IO.Compression.GZipStream(dataStream, System.IO.Compression.CompressionMode.Decompress);
                }
                else if (objHttpWebResponse.ContentEncoding.ToLower().Contains("deflate"))
                {
                    dataStream = new System.IO.Compression.DeflateStream(dataStream, System.IO.Compression.CompressionMode.Decompress);
                }
                StreamReader sr = new StreamReader(dataStream);
                response = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                objHttpWebResponse.Close();

                return response;

            }
            catch (Exception e)
            {
                throw new ServerDidNotRespondeException(e.Message);
            }
        }

        /// <summary>
        /// Plain GET with only the cookie container and no custom headers or decompression. It
        /// returns the raw body of the info endpoint.
        /// </summary>
        private string getVideoUrl(string address, CookieContainer cookies)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(address);
            httpWebRequest.CookieContainer = cookies;
            string responseText;
            using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                responseText = reader.ReadToEnd();
            }

            return responseText;
        }

        /// <summary>
        /// Hashes the page id followed by a fixed suffix, encoded with Encoding.Default, using MD5.
        /// The 16 bytes become 32 lowercase hex digits: BitConverter gives "0A-1B-...", which turns
        /// into "0a1b...".
        /// </summary>
        private string getMimi(string upid)
        {
            MD5 md5 = new MD5CryptoServiceProvider();


            byte[] b = Encoding.Default.GetBytes(upid + "_MIMI_SALT_PLACEHOLDER");
            
            byte[] result = md5.ComputeHash(b);

            string hashString = BitConverter.ToString(result);
            hashString = hashString.Replace("-", "");

            return hashString.ToLower();
        }

        private string formatVideoUrl(string videoUrl)
        {
            // The appended "&" lets the last key end with "&" like all the others, so the pattern
            // also captures it.
            videoUrl += "&";
            // After filepath, only a run of the listed keys is consumed. The first unlisted key
            // ends the run, so mid, cdnt or cdnh placed after it, or before filepath, are not
            // captured.
            Match pm = Regex.Match(videoUrl, "filepath=(?<Address>[^&]*)&((mid=(?<Midi>[^&]*)&)|(seek_filepath=[^&]*&)|(sec=[^&]*&)|(charger=[^&]*&)|(charge_second=[^&]*&)|(redirect=[^&]*&)|(oref=[^&]*&)|(cm=[^&]*&)|(payment=[^&]*&)|(mb_id=[^&]*&)|(chk_ns=[^&]*&)|(ci=[^&]*&)|(cdnt=(?<Time>[^&]*)&)|(cdnh=(?<Hash>[^&]*)&)|(err_code=[^&]*&)|(isadult=[^&]*&)|(count=[^&]*&)|(adreopen=[^&]*&)|(ad=[^&]*&))*");
            if (pm.Success)
            {
                string filePath = pm.Groups["Address"].Value;
                string midi = pm.Groups["Midi"].Value;
                string time = pm.Groups["Time"].Value;
                string hash = pm.Groups["Hash"].Value;

                // mid is always written, so a missing mid gives "?mid=" with an empty value.
                string joinedstring = string.Format(@"{0}?mid={1}", filePath, midi);

                if (time != "")
                {
                    joinedstring += "&px-time=" + time;
                }

                if (hash != "")
                {
                    joinedstring += "&px-hash=" + hash;
                }

                return joinedstring;
            }
            else
            {
                // An answer without filepath yields an empty address, which getVideoItem stores as
                // is.
                return "";
            }
        }

        /// <summary>
        /// No address is recognized as a playlist.
        /// </summary>
        public override bool IsPlaylistQueryString(string url)
        {
            return false;
        }

        /// <summary>
        /// True only for an absolute address whose host is in Addresses and whose path holds
        /// /content/; an address that cannot be parsed gives false.
        /// </summary>
        public override bool IsVideoQueryString(string queryString)
        {
            try
            {
                Uri address = new Uri(queryString);
                // The "/content/" test runs on the whole string, so it can also be met by text in
                // the query part.
                return ParserInformation.Addresses.Contains(address.Host)
                    && queryString.Contains("/content/");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
