/*
 * Keeps three values for each of thirteen known video portals: whether it may be searched, whether
 * it may be downloaded, and a fix date. Callers query these by portal name. CheckVideoPortals
 * downloads a status XML into the user's application-data folder, reads every Portal element and
 * overwrites the matching portal's three fields. DownloadFileCompletedCallback repeats the same
 * parse without touching the fix dates. Until a status file is read, every portal counts as
 * searchable and downloadable, with a fix date of the moment the object was created. The query
 * methods match names with the same ordered substring tests as the parser, so the first keyword
 * found decides the portal.
 */
using System;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using System.IO;

namespace SolteVanWatcher
{
    /// <summary>
    /// All per-portal fields are public instance fields, so each watcher keeps its own state, and
    /// callers can read or overwrite the fields directly as well as through the query methods.
    /// </summary>
    public class CVideoSitesWatcher
    {
        public bool search_BlipTV = true; // The Portal has to be searchable, bool = true
        public bool load_BlipTV = true; // The Portal has to be downloadable, bool = true
        /// <summary>
        /// Set when the instance is constructed, so a portal missing from the status file reports
        /// the construction time rather than the time of the query.
        /// </summary>
        public DateTime fixDate_BlipTV = DateTime.Now; // Define fixdate, DateTime = DateTime.Now

        public bool search_Clipfish = true;
        public bool load_Clipfish = true;
        public DateTime fixDate_Clipfish = DateTime.Now; 

        public bool search_Dailymotion = true;
        public bool load_Dailymotion = true;
        public DateTime fixDate_DailyMotion = DateTime.Now;

        public bool search_GoogleVideo = true;
        public bool load_GoogleVideo = true;
        public DateTime fixDate_GoogleVideo = DateTime.Now;
        
        public bool search_iFilm = true;
        public bool load_iFilm = true;
        public DateTime fixDate_iFilm = DateTime.Now;

        public bool search_Metacafe = true;
        public bool load_Metacafe = true;
        public DateTime fixDate_Metacafe = DateTime.Now;       

        public bool search_MySpace = true;
        public bool load_MySpace = true;
        public DateTime fixDate_MySpace = DateTime.Now;

        public bool search_Vimeo = true;
        public bool load_Vimeo = true;
        public DateTime fixDate_Vimeo = DateTime.Now;

        public bool search_MyVideo = true;
        public bool load_MyVideo = true;
        public DateTime fixDate_MyVideo = DateTime.Now;

        public bool search_NicoVideo = true;
        public bool load_NicoVideo = true;
        public DateTime fixDate_NicoVideo = DateTime.Now;

        public bool search_Sevenload = true;
        public bool load_Sevenload = true;
        public DateTime fixDate_Sevenload = DateTime.Now;

        public bool search_Yahoo = true;
        public bool load_Yahoo = true;
        public DateTime fixDate_Yahoo = DateTime.Now;

        public bool search_YouTube = true;
        public bool load_YouTube = true;
        public DateTime fixDate_YouTube = DateTime.Now;

        /// <summary>
        /// Both are set by CheckVideoPortals. DownloadFileCompletedCallback reads dlPath and
        /// depends on CheckVideoPortals having run first; otherwise dlPath is null, FileInfo
        /// throws, and the catch leaves every field as it was.
        /// </summary>
        string dlPath;
        string urlXML;
        /// <summary>
        /// One WebClient per instance, reused by every call to CheckVideoPortals.
        /// </summary>
        WebClient dlClient = new WebClient();

        /// <summary>
        /// The download is synchronous, so the caller is blocked until it finishes or fails. The
        /// two arguments only pick the subfolder under application data.
        /// </summary>
        public void CheckVideoPortals(string sAppManufacturer, string sAppName)
        {
            // The URL is the same on every call; only the target path depends on the arguments.
            urlXML = "http://www.portalstatus.example/videosites.xml";
            dlPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // For example, "Maker" and "App" give %APPDATA%\Maker\App\SolteVan.xml.
            // WebClient.DownloadFile does not create that folder, so the download fails if the
            // folder is missing.
            dlPath += "\\" + sAppManufacturer + "\\" + sAppName + "\\SolteVan.xml";

            // Any download error is discarded. Parsing then goes on with whatever file already
            // sits at dlPath, such as one saved by an earlier run, or does nothing if there is
            // none.
            try
            {
                dlClient.DownloadFile(new Uri(urlXML), dlPath);
            }
            catch (System.Exception) { }

            // An error while reading or parsing jumps to the outer catch and ends the loop.
            // Portals handled before the failing element keep their new values; the rest keep
            // their old ones.
            try
            {
                FileInfo fiInput = new FileInfo(dlPath);
                if (fiInput.Exists)
                {
                    // The reader streams the file node by node. Only Portal start tags are
                    // inspected, and every other node is passed over.
                    XmlTextReader reader = new XmlTextReader(dlPath);
                    // A null resolver stops the reader from fetching external resources the file
                    // refers to, such as a DTD.
                    reader.XmlResolver = null;
                    string portalname = "";
                    bool bPortalSearchable = false;
                    bool bPortalDownloadable = false;
                    int count = 0;

                    while (reader.Read())
                    {
                        // Each Portal element is read for the attributes PORTAL_ID, PORTAL_NAME,
                        // PORTAL_SEARCHABLE and PORTAL_DOWNLOADABLE, in that order.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Portal")
                        {
                            int nA = reader.AttributeCount;
                            reader.MoveToAttribute("PORTAL_ID");
                            string pid = reader.ReadContentAsString();                            
                            reader.MoveToAttribute("PORTAL_NAME");
                            portalname = reader.ReadContentAsString();
                            // ReadContentAsBoolean accepts the XML Schema forms true, false, 1 and
                            // 0. Any other text throws, which ends the whole parse through the
                            // outer catch.
                            reader.MoveToAttribute("PORTAL_SEARCHABLE");
                            bPortalSearchable = reader.ReadContentAsBoolean();
                            reader.MoveToAttribute("PORTAL_DOWNLOADABLE");
                            bPortalDownloadable = reader.ReadContentAsBoolean();

                            // Defaults to the parse time; only a portal restricted in at least one
                            // way has its date read from the file.
                            DateTime complete_fixdate = DateTime.Now;

                            // Example: searchable true and downloadable false reads
                            // PORTAL_FIXDATE. When both are true the attribute is skipped, and the
                            // stored date becomes the parse time.
                            if (!bPortalSearchable || !bPortalDownloadable)
                            {
                                reader.MoveToAttribute("PORTAL_FIXDATE");
                                // A date that can't be read as a DateTime is ignored here instead
                                // of ending the parse, so the parse time stays in place.
                                try
                                {
                                    complete_fixdate = reader.ReadContentAsDateTime();
                                }
                                catch (Exception) { };
                            }
                          
                            // Lowercasing makes the keyword tests case-insensitive. The else-if
                            // chain stops at the first keyword found, so both "Spike" and "iFilm"
                            // map to the iFilm fields. A name that holds no keyword changes
                            // nothing.
                            string lowPortalName = portalname.ToLower();
                            if (lowPortalName.Contains("blip"))
                            {
                                search_BlipTV = bPortalSearchable;
                                load_BlipTV = bPortalDownloadable;
                                fixDate_BlipTV = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("clipfish"))
                            {
                                search_Clipfish = bPortalSearchable;
                                load_Clipfish = bPortalDownloadable;
                                fixDate_Clipfish = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("dailymotion"))
                            {
                                search_Dailymotion = bPortalSearchable;
                                load_Dailymotion = bPortalDownloadable;
                                fixDate_DailyMotion = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("google"))
                            {
                                search_GoogleVideo = bPortalSearchable;
                                load_GoogleVideo = bPortalDownloadable;
                                fixDate_GoogleVideo = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("ifilm") || lowPortalName.Contains("spike"))
                            {
                                search_iFilm = bPortalSearchable;
                                load_iFilm = bPortalDownloadable;
                                fixDate_iFilm = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("metacafe"))
                            {
                                search_Metacafe = bPortalSearchable;
                                load_Metacafe = bPortalDownloadable;
                                fixDate_Metacafe = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("myspace"))
                            {
                                search_MySpace = bPortalSearchable;
                                load_MySpace = bPortalDownloadable;
                                fixDate_MySpace = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("vimeo"))
                            {
                                search_Vimeo = bPortalSearchable;
                                load_Vimeo = bPortalDownloadable;
                                fixDate_Vimeo = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("myvideo"))
                            {
                                search_MyVideo = bPortalSearchable;
                                load_MyVideo = bPortalDownloadable;
                                fixDate_MyVideo = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("nico"))
                            {
                                search_NicoVideo = bPortalSearchable;
                                load_NicoVideo = bPortalDownloadable;
                                fixDate_NicoVideo = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("sevenload"))
                            {
                                search_Sevenload = bPortalSearchable;
                                load_Sevenload = bPortalDownloadable;
                                fixDate_Sevenload = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("yahoo"))
                            {
                                search_Yahoo = bPortalSearchable;
                                load_Yahoo = bPortalDownloadable;
                                fixDate_Yahoo = complete_fixdate;
                            }
                            else if (lowPortalName.Contains("youtube"))
                            {
                                search_YouTube = bPortalSearchable;
                                load_YouTube = bPortalDownloadable;
                                fixDate_YouTube = complete_fixdate;
                            }
                            count++;
                        }
                    }
                    // Releases the file after a normal finish.
                    reader.Close();
                }
            }
            catch 
            { 
            
            }
        }

        /// <summary>
        /// Its signature matches the AsyncCompletedEventHandler that WebClient uses for finished
        /// downloads. It ignores sender and e, including any error or cancellation they report, and
        /// reparses the file at dlPath. It updates only the searchable and downloadable flags, so
        /// fix dates keep the values set at construction or by CheckVideoPortals.
        /// </summary>
        void DownloadFileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                FileInfo fiInput = new FileInfo(dlPath);
                if (fiInput.Exists)
                {
                    XmlTextReader reader = new XmlTextReader(dlPath);
                    reader.XmlResolver = null;
                    string portalname = "";
                    bool bPortalSearchable = false;
                    bool bPortalDownloadable = false;
                    int count = 0;

                    while (reader.Read())
                    {
                        // Uses the same attribute layout and keyword chain as CheckVideoPortals; a
                        // change to the matching in one method has to be made in the other for
                        // them to agree.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Portal")
                        {
                            int nA = reader.AttributeCount;
                            reader.MoveToAttribute("PORTAL_ID");
                            string pid = reader.ReadContentAsString();                           
                            reader.MoveToAttribute("PORTAL_NAME");
                            portalname = reader.ReadContentAsString();
                            reader.MoveToAttribute("PORTAL_SEARCHABLE");
                            bPortalSearchable = reader.ReadContentAsBoolean();
                            reader.MoveToAttribute("PORTAL_DOWNLOADABLE");
                            bPortalDownloadable = reader.ReadContentAsBoolean();

                            string lowPortalName = portalname.ToLower();
                            if (lowPortalName.Contains("blip"))
                            {
                                search_BlipTV = bPortalSearchable;
                                load_BlipTV = bPortalDownloadable;                                
                            }
                            else if (lowPortalName.Contains("clipfish"))
                            {
                                search_Clipfish = bPortalSearchable;
                                load_Clipfish = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("dailymotion"))
                            {
                                search_Dailymotion = bPortalSearchable;
                                load_Dailymotion = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("google"))
                            {
                                search_GoogleVideo = bPortalSearchable;
                                load_GoogleVideo = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("ifilm") || lowPortalName.Contains("spike"))
                            {
                                search_iFilm = bPortalSearchable;
                                load_iFilm = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("metacafe"))
                            {
                                search_Metacafe = bPortalSearchable;
                                load_Metacafe = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("myspace"))
                            {
                                search_MySpace = bPortalSearchable;
                                load_MySpace = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("vimeo"))
                            {
                                search_Vimeo = bPortalSearchable;
                                load_Vimeo = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("myvideo"))
                            {
                                search_MyVideo = bPortalSearchable;
                                load_MyVideo = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("nico"))
                            {
                                search_NicoVideo = bPortalSearchable;
                                load_NicoVideo = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("sevenload"))
                            {
                                search_Sevenload = bPortalSearchable;
                                load_Sevenload = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("yahoo"))
                            {
                                search_Yahoo = bPortalSearchable;
                                load_Yahoo = bPortalDownloadable;
                            }
                            else if (lowPortalName.Contains("youtube"))
                            {
                                search_YouTube = bPortalSearchable;
                                load_YouTube = bPortalDownloadable;
                            }
                            count++;
                        }
                    }
                    reader.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns false for a name that holds no keyword, so an unknown portal is treated as not
        /// searchable. A null name throws NullReferenceException at ToLower.
        /// </summary>
        public bool IsPortalSearchable(string portalname)
        {
            string lowPortalName = portalname.ToLower();
            // The keyword order mirrors the parser, so a name reaches the same portal when it is
            // stored and when it is queried.
            if (lowPortalName.Contains("blip"))
            {
                return search_BlipTV;                
            }
            else if (lowPortalName.Contains("clipfish"))
            {
                return search_Clipfish;                
            }
            else if (lowPortalName.Contains("dailymotion"))
            {
                return search_Dailymotion;                
            }
            else if (lowPortalName.Contains("google"))
            {
                return search_GoogleVideo;                
            }
            else if (lowPortalName.Contains("ifilm") || lowPortalName.Contains("spike"))
            {
                return search_iFilm;                
            }
            else if (lowPortalName.Contains("metacafe"))
            {
                return search_Metacafe;                
            }
            else if (lowPortalName.Contains("myspace"))
            {
                return search_MySpace;                
            }
            else if (lowPortalName.Contains("vimeo"))
            {
                return search_Vimeo;                
            }
            else if (lowPortalName.Contains("myvideo"))
            {
                return search_MyVideo;                
            }
            else if (lowPortalName.Contains("nico"))
            {
                return search_NicoVideo;                
            }
            else if (lowPortalName.Contains("sevenload"))
            {
                return search_Sevenload;                
            }
            else if (lowPortalName.Contains("yahoo"))
            {
                return search_Yahoo;                
            }
            else if (lowPortalName.Contains("youtube"))
            {
                return search_YouTube;                
            }
            return false;
        }

        /// <summary>
        /// The fallback here is true, the opposite of IsPortalSearchable, so an unknown portal
        /// counts as downloadable. Example: "Vimeo HD" lowercases to "vimeo hd" and returns
        /// load_Vimeo, while "somesite" returns true.
        /// </summary>
        public bool IsPortalDownloadable(string portalname)
        {
            string lowPortalName = portalname.ToLower();
            if (lowPortalName.Contains("blip"))
            {
                return load_BlipTV;
            }
            else if (lowPortalName.Contains("clipfish"))
            {
                return load_Clipfish;
            }
            else if (lowPortalName.Contains("dailymotion"))
            {
                return load_Dailymotion;
            }
            else if (lowPortalName.Contains("google"))
            {
                return load_GoogleVideo;
            }
            else if (lowPortalName.Contains("ifilm") || lowPortalName.Contains("spike"))
            {
                return load_iFilm;
            }
            else if (lowPortalName.Contains("metacafe"))
            {
                return load_Metacafe;
            }
            else if (lowPortalName.Contains("myspace"))
            {
                return load_MySpace;
            }
            else if (lowPortalName.Contains("vimeo"))
            {
                return load_Vimeo;
            }
            else if (lowPortalName.Contains("myvideo"))
            {
                return load_MyVideo;
            }
            else if (lowPortalName.Contains("nico"))
            {
                return load_NicoVideo;
            }
            else if (lowPortalName.Contains("sevenload"))
            {
                return load_Sevenload;
            }
            else if (lowPortalName.Contains("yahoo"))
            {
                return load_Yahoo;
            }
            else if (lowPortalName.Contains("youtube"))
            {
                return load_YouTube;
            }
            return true;
        }

        /// <summary>
        /// Returns the stored date for a known portal. For an unknown name it returns the current
        /// time, so the result differs on each call.
        /// </summary>
        public DateTime GetFixDate(string portalname)
        {
            string lowPortalName = portalname.ToLower();
            if (lowPortalName.Contains("blip"))
            {
                return fixDate_BlipTV;
            }
            else if (lowPortalName.Contains("clipfish"))
            {
                return fixDate_Clipfish;
            }
            else if (lowPortalName.Contains("dailymotion"))
            {
                return fixDate_DailyMotion;
            }
            else if (lowPortalName.Contains("google"))
            {
                return fixDate_GoogleVideo;
            }
            else if (lowPortalName.Contains("ifilm") || lowPortalName.Contains("spike"))
            {
                return fixDate_iFilm;
            }
            else if (lowPortalName.Contains("metacafe"))
            {
                return fixDate_Metacafe;
            }
            else if (lowPortalName.Contains("myspace"))
            {
                return fixDate_MySpace;
            }
            else if (lowPortalName.Contains("vimeo"))
            {
                return fixDate_Vimeo;
            }
            else if (lowPortalName.Contains("myvideo"))
            {
                return fixDate_MyVideo ;
            }
            else if (lowPortalName.Contains("nico"))
            {
                return fixDate_NicoVideo;
            }
            else if (lowPortalName.Contains("sevenload"))
            {
                return fixDate_Sevenload;
            }
            else if (lowPortalName.Contains("yahoo"))
            {
                return fixDate_Yahoo;
            }
            else if (lowPortalName.Contains("youtube"))
            {
                return fixDate_YouTube;
            }
            return DateTime.Now;
        }
    }
}
