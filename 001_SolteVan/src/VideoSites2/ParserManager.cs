/*
 * Keeps a registry of site parsers, keyed by parser name and built from an XML portal definitions
 * file, plus one shared singleton instance. LoadParsers clears the registry and then prefers a
 * developer definitions file placed next to the normal one. Otherwise it refreshes the normal file
 * in the roaming application data folder when that file is missing or stale. The refresh downloads
 * the file, and writes an embedded copy only when the download gives nothing and no local file
 * exists. Each portal element becomes a ParserInformation2, which is matched by parser name to a
 * type in this assembly, created through reflection and stored. The registry is exposed through
 * IDictionary and through a lookup by numeric portal ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using System.Xml;
using System.Net;
using SolteVan.Representations;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Forwards every IDictionary member to a private Dictionary. The public constructor also
    /// allows separate instances that do not share the singleton's parsers.
    /// </summary>
    public class ParserManager : IDictionary<String, VideoSiteParserBase2>
    {
        private const string DEFAULT_PORTALDEFINITIONS_UPDATE_URL = "https://www.updates.example/PortalDefinitions.xml";
        private const string PORTALDEFINITIONSFILENAME = "PortalDefinitions.xml";
        /// <summary>
        /// Age in minutes at which the local definitions file counts as stale;
        /// ShouldDefinitionsBeUpdated compares it with the file's last write time.
        /// </summary>
        private const int leaseDownloadTime = 30;
        private const string developerPortalDefinitionExtension = ".devxml";

        /// <summary>
        /// Guards only the lazy creation of the singleton; reads and writes of the parser
        /// dictionary take no lock.
        /// </summary>
        private static object m_lock = new object();

        /// <summary>
        /// volatile so that a thread seeing a non-null value outside the lock also sees a fully
        /// constructed instance.
        /// </summary>
        static volatile ParserManager _Instance;
        /// <summary>
        /// Get current Instance of the ParserManager (Singleton Pattern is used)
        /// </summary>
        public static ParserManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each creating a manager.
                if (_Instance == null)
                {
                    lock (ParserManager.m_lock)
                    {
                        // Double-Checked Locking
                        if (_Instance == null)
                        {
                            _Instance = new ParserManager();
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Hidden from the debugger view. Entries are keyed by the parser name from the definitions
        /// file, so two portals naming the same parser cannot both be stored.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<String, VideoSiteParserBase2> ParserDictionary;

        /// <summary>
        /// Get Parser by portalID, if no specified portal was found, this throws an exception 
        /// </summary>
        /// <param name="portalID"></param>
        /// <returns></returns>
        public VideoSiteParserBase2 this[Int32 portalID]
        {
            get
            {
                ParserInformation2 pi;
                // Linear scan over all parsers; the first one whose information carries the ID is
                // returned, so with duplicate IDs the result follows dictionary enumeration order.
                foreach (var kvp in ParserDictionary)
                {
                    pi = kvp.Value.ParserInformation;
                    if (pi != null && pi.PortalID == portalID)
                    {
                        return kvp.Value;
                    }
                }
                // Also reached when the registry is empty, for example before LoadParsers has run
                // or after it failed.
                throw new UnknownParserException();
            }
        }       

        /// <summary>
        /// Creates an instance of the ParserManager
        /// </summary>
        public ParserManager()
        {
            ParserDictionary = new Dictionary<string, VideoSiteParserBase2>();
        }

        /// <summary>
        /// Clear Parser Dictionary
        /// </summary>
        public void Clear()
        {
            ParserDictionary.Clear();
        }

        /// <summary>
        /// Set CheckMode for all Parsers on this connection
        /// </summary>
        /// <param name="inCheckMode">True if CheckMode is on, false if CheckMode should be off</param>
        /// <returns>True if switching check mode was successfull (guarantied for all parsers)</returns>
        public bool SetCheckMode(bool inCheckMode)
        {
            try
            {
                // If a setter throws, the loop stops there: parsers visited earlier keep the new
                // mode, later ones keep the old mode, and false is returned.
                foreach (var kvp in ParserDictionary)
                {
                    kvp.Value.IsCheckMode = inCheckMode;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Load available parsers to the ParserManager. Parsers will be load from "PortalDefinitions.xml" file or static fallback file
        /// </summary>
        /// <returns>True if the parsers could be successfully loaded</returns>
        public bool LoadParsers()
        {
            try
            {
                // Existing parsers are dropped before anything is read, even if the load that
                // follows fails.
                ParserDictionary.Clear();

                //
                // check is there a developer PortalDefinition to use
                //
                if (DevelopPortalDefinitionsExists())
                {
                    // The developer file skips both the staleness check and the download.
                    return LoadParsersFromDefinitionFile(GetDeveloperPortalDefinitionLocalPath());                    
                }

                //
                // using the normal approach
                //
                string localFilePath = GetPortalDefinitionsLocalPath();

                if (ShouldDefinitionsBeUpdated(localFilePath))
                {
                    // The update result is ignored. Loading goes ahead from whatever file is at
                    // the path, and a missing file makes the load throw inside
                    // LoadParsersFromDefinitionFile and return false.
                    UpdatePortalDefinitions(DEFAULT_PORTALDEFINITIONS_UPDATE_URL, localFilePath);
                }
                return LoadParsersFromDefinitionFile(localFilePath);
            }
            catch (Exception)
            {
                // Any exception from building the path or checking the file ends up here as false.
                return false;
            }
        }

        /// <summary>
        /// Downloads new "PortalDefinitions.xml" file to local application data folder, if filesystem is not writeable use local fallback
        /// </summary>
        /// <param name="url">URL of "PortalDefinitions.xml" file</param>
        /// <returns>True if local file exists, otherwise false (maybe URL is incorecct or connection doesn't work)</returns>
        private bool UpdatePortalDefinitions(string url, string destinationPath)
        {
            try
            {
                FileInfo result = UpdatePortalDefinitionsFromServer(url, destinationPath);
                // The embedded copy is written only when the download produced nothing and no
                // earlier file exists, so an existing stale file is kept in preference to the
                // embedded copy.
                if (result == null && !File.Exists(destinationPath))
                {
                    result = UpdatePortalDefinitionsFromFallback(destinationPath);
                }
                // True only when either the server or the embedded copy produced a FileInfo.
                return (result != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Try to download PortalDefinitions from a specific URL, real download (HDD is writeable)
        /// </summary>
        /// <param name="url">URL of PortalDefinition</param>
        /// <returns>FileInfo instance of downloaded file (if anything goes wrong: null)</returns>
        private FileInfo UpdatePortalDefinitionsFromServer(string url, string destinationPath)
        {
            try
            {
                // A FileInfo is returned only when the download reports success and a file is then
                // present at the destination.
                if (DownloadFile(url, destinationPath))
                {
                    if (File.Exists(destinationPath))
                    {
                        return new FileInfo(destinationPath);
                    }
                }                
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool DownloadFile(string Url,string Path)
        {
            try
            {
                // Network, HTTP and file errors thrown anywhere in this block are caught below and
                // turned into false.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                request.Method = "Get";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // FileMode.Create truncates an existing file, so the previous copy is
                        // overwritten as the response streams in.
                        using (FileStream stream = new FileStream(Path, FileMode.Create))
                        {
                            int count = 0;
                            byte[] buffer = new byte[4096];
                            using (Stream responseStream = response.GetResponseStream())
                            {
                                // Copies in 4096-byte chunks until Read returns 0 at the end of
                                // the response; each pass writes only the count actually read.
                                while ((count = responseStream.Read(buffer, 0, 4096)) != 0)
                                {
                                    stream.Write(buffer, 0, count);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies Fallback string into a FileInfo instance. I.e. it simulates a real download of the file. But this method only works if HHD is writeable
        /// </summary>
        /// <returns></returns>
        private FileInfo UpdatePortalDefinitionsFromFallback(string destinationPath)
        {
            try
            {
                // The embedded resource text is encoded with the platform default encoding before
                // being written to the destination path.
                byte[] bytes = System.Text.Encoding.Default.GetBytes(Properties.Resources.PortalDefinitions);
                File.WriteAllBytes(destinationPath, bytes);
                if (File.Exists(destinationPath))
                {
                    return new FileInfo(destinationPath);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Check if PortalDefinitions Local file is up-to-date
        /// </summary>
        /// <param name="path">LocalPath where filesystem would expect the PortalDefinitions file</param>
        /// <returns>True if local PortalDefinitions file should be updated, otherwise false</returns>
        private bool ShouldDefinitionsBeUpdated(string path)
        {
            if (File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                // Example: a file last written 45 minutes ago gives 45 >= 30, so it is refreshed;
                // one written 10 minutes ago is reused. Both times are local times.
                return ((DateTime.Now - fileInfo.LastWriteTime).TotalMinutes >= leaseDownloadTime);
            }
            // A missing file always needs an update.
            return true;
        }

        /// <summary>
        /// Get local path where filesystem would expect the PortalDefinitions file
        /// </summary>
        /// <returns></returns>
        private string GetPortalDefinitionsLocalPath()
        {
            // The company and product attributes of the assembly holding ParserSettings name the
            // folders, giving ApplicationData\company\product\PortalDefinitions.xml. If either
            // attribute is absent, reading Company or Product throws NullReferenceException.
            Assembly currentAssembly = Assembly.GetAssembly(typeof(ParserSettings));
            string companyName = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(currentAssembly, typeof(AssemblyCompanyAttribute), false)).Company;
            string assemblyName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(currentAssembly, typeof(AssemblyProductAttribute), false)).Product;

            string roamingAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string companyFolder = Path.Combine(roamingAppDataPath, companyName);
            companyFolder = Path.Combine(companyFolder, assemblyName);
            // The folder is created as a side effect, so later writes to the returned path have a
            // directory. This also happens when the path is only being queried.
            if (!Directory.Exists(companyFolder))
            {
                Directory.CreateDirectory(companyFolder);
            }
            return Path.Combine(companyFolder, PORTALDEFINITIONSFILENAME);
        }

        /// <summary>
        /// Check is the developer version of a PortalDefinition xml exists
        /// </summary>
        /// <returns></returns>
        protected virtual bool DevelopPortalDefinitionsExists()
        {
            // Builds on the normal path, so this check can also create the application data
            // folder.
            string filePath = GetDeveloperPortalDefinitionLocalPath();
            return File.Exists(filePath);
        }

        /// <summary>
        /// Get the developer version of a PortalDefinition xml local path (exists if a appropriate file exists)
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDeveloperPortalDefinitionLocalPath()
        {
            try
            {
                string normalFilePath = GetPortalDefinitionsLocalPath();
                string extension = Path.GetExtension(normalFilePath);
                // Example: ...\product\PortalDefinitions.xml becomes
                // ...\product\PortalDefinitions.devxml.
                return normalFilePath.Replace(extension, developerPortalDefinitionExtension);
            }
            catch (Exception)
            {
                // Null when the normal path cannot be built; DevelopPortalDefinitionsExists then
                // gets false from File.Exists(null).
                return null;
            }
        }

        /// <summary>
        /// Load all available Parsers from PortalDefinition Xml (helper for various cases)
        /// </summary>
        /// <param name="FilePath">Path on Filesystem to PortalDefinitions or string of definitions itself</param>
        /// <returns>True if Parsers could be successfully loaded</returns>
        public bool LoadParsersFromDefinitionFile(string FilePath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();                
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are prohibited, so a definitions file with a DOCTYPE makes Load throw and
                // the method return false.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                using (XmlReader reader = XmlReader.Create(FilePath, readerSettings))
                {
                    doc.Load(reader); // URL of an file can also be used here as path
                }
                XmlNode rootNode = doc.DocumentElement;
                // Every child of the root is treated as one portal. A child without attributes,
                // such as a comment node, has null Attributes, and indexing it throws and ends the
                // load.
                foreach (XmlNode portalNode in rootNode.ChildNodes)
                {
                    // Each optional attribute is copied only when it is present and, for numbers
                    // and booleans, only when it parses. Otherwise the property keeps whatever
                    // default ParserInformation2 gives it.
                    ParserInformation2 pi = new ParserInformation2();
                    if (portalNode.Attributes["id"] != null)
                    {
                        int portalID = -1;
                        if (int.TryParse(portalNode.Attributes["id"].Value, out portalID))
                        {
                            pi.PortalID = portalID;
                        }
                    }
                    if (portalNode.Attributes["baseHostAddress"] != null)
                    {
                        pi.BaseAddress = portalNode.Attributes["baseHostAddress"].Value;
                    }
                    if (portalNode.Attributes["canSearch"] != null)
                    {
                        bool canSearch = false;
                        if (bool.TryParse(portalNode.Attributes["canSearch"].Value, out canSearch))
                        {
                            pi.CanSearch = canSearch;
                        }
                    }
                    if (portalNode.Attributes["canDownload"] != null)
                    {
                        bool canDownload = false;
                        if (bool.TryParse(portalNode.Attributes["canDownload"].Value, out canDownload))
                        {
                            pi.CanDownload = canDownload;
                        }
                    }
                    if (portalNode.Attributes["maxParallelDownloads"] != null)
                    {
                        int maxParallelDownloads = 1;
                        if (int.TryParse(portalNode.Attributes["maxParallelDownloads"].Value, out maxParallelDownloads))
                        {
                            pi.MaxParallelDownloads = maxParallelDownloads;
                        }
                    }
                    if (portalNode.Attributes["displayName"] != null)
                    {
                        pi.DisplayName = portalNode.Attributes["displayName"].Value;
                    }
                    if (portalNode.Attributes["parser"] != null)
                    {
                        pi.ParserName = portalNode.Attributes["parser"].Value;
                    }
                    if (portalNode.Attributes["charSet"] != null)
                    {
                        // An unknown charSet name makes GetEncoding throw, which fails the whole
                        // load rather than only this portal.
                        pi.Encoding = Encoding.GetEncoding((portalNode.Attributes["charSet"].Value));
                    }
                    if (portalNode.Attributes["active"] != null)
                    {
                        bool active = false;
                        if (bool.TryParse(portalNode.Attributes["active"].Value, out active))
                        {
                            pi.Active = active;
                        }
                    }
                    if (portalNode.Attributes["supportsPlaylists"] != null)
                    {
                        bool supportsPlaylists = false;
                        if (bool.TryParse(portalNode.Attributes["supportsPlaylists"].Value, out supportsPlaylists))
                        {
                            pi.SupportsPlaylists = supportsPlaylists;
                        }
                    }

                    // Http- Host Adressen
                    XmlNode HostAdresses = portalNode.SelectSingleNode("./HostAddresses");
                    if (HostAdresses != null)
                    {
                        foreach (XmlNode HostAdress in HostAdresses.ChildNodes)
                        {
                            // Each HostAddresses child must carry a url attribute; a child without
                            // one throws and ends the load.
                            pi.Addresses.Add(HostAdress.Attributes["url"].Value);
                        }
                    }

                    // Supportet Protocols
                    XmlNode Protocols = portalNode.SelectSingleNode("./SupportedProtocols");
                    if (Protocols != null)
                    {
                        foreach (XmlNode Protocol in Protocols.ChildNodes)
                        {
                            // Protocol entries without a name are skipped, whereas host address
                            // and content entries lacking their attribute throw.
                            if (Protocol.Attributes["name"] != null)
                            {
                                ProtocolType2 pt = new ProtocolType2();
                                pt.Name = Protocol.Attributes["name"].Value;
                                pi.Protocols.Add(pt);
                            }
                        }
                    }

                    // Supported Portaltypes
                    XmlNode PortalTypes = portalNode.SelectSingleNode("./SupportedContent");
                    if (PortalTypes != null)
                    {
                        foreach (XmlNode PortalType in PortalTypes.ChildNodes)
                        {
                            PortalType2 pto = new PortalType2();
                            // Each SupportedContent child must carry a type attribute; a child
                            // without one throws and ends the load.
                            pto.Name = PortalType.Attributes["type"].Value;
                            pi.PortalTypes.Add(pto);
                        }
                    }

                    // A portal whose parser name matches no type is left out without error. A
                    // repeated parser name makes Add throw, which ends the load with false while
                    // parsers added before it stay registered.
                    VideoSiteParserBase2 newParser = InstanciateParserByParserInformation(pi);
                    if (newParser != null)
                    {
                        ParserDictionary.Add(pi.ParserName, newParser);
                    }
                }
               return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Create a instance of Parser by corresponding ParserInformation (ParserName has to be equal, if nothing suitable could be found null will be returned)
        /// </summary>
        /// <param name="parserInfo">ParserInformation with information to use for instacing the right parser (ParserName has to be equal)</param>
        /// <returns></returns>
        protected VideoSiteParserBase2 InstanciateParserByParserInformation(ParserInformation2 parserInfo)
        {
            if (parserInfo != null)
            {
                // Only direct subclasses of VideoSiteParserBase2 in the assembly holding this code
                // are considered; a type deriving through an intermediate base class does not
                // match.
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                Type[] availableTypes = executingAssembly.GetTypes();
                foreach (Type t in availableTypes)
                {
                    if (t.BaseType == typeof(VideoSiteParserBase2))
                    {
                        ParserAttribute pa = (ParserAttribute)Attribute.GetCustomAttribute(t, typeof(ParserAttribute));
                        if (pa != null && pa.Name == parserInfo.ParserName)
                        {
                            // The matched type needs a constructor taking ParserInformation2;
                            // otherwise CreateInstance throws, and LoadParsersFromDefinitionFile
                            // turns that into a failed load.
                            return (VideoSiteParserBase2)Activator.CreateInstance(t, parserInfo);
                        }
                    }
                }
                return null;   // nothing found
            }
            return null;       // wrong input
        }

        /// <summary>
        /// Get current Content of used PortalDefinitions.xml
        /// </summary>
        /// <returns>XML-File as string</returns>
        public string GetWorkingPortalDefinitionXml()
        {
            // Picks the same file LoadParsers would use, without refreshing it; null when that
            // file does not exist.
            string filePath = DevelopPortalDefinitionsExists() ? GetDeveloperPortalDefinitionLocalPath() : GetPortalDefinitionsLocalPath();
            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                using (StreamReader streamReader = File.OpenText(filePath))
                {
                    return streamReader.ReadToEnd();
                }
            }
            return null;
        }

        #region IDictionary<String,VideoSiteParserBase2> Members

        /// <summary>
        /// These members forward directly to the private dictionary and share its rules: Add throws
        /// on a duplicate name, and names are compared case-sensitively.
        /// </summary>
        public void Add(string parserName, VideoSiteParserBase2 value)
        {
            ParserDictionary.Add(parserName, value);
        }

        public bool ContainsKey(string parserName)
        {
            return ParserDictionary.ContainsKey(parserName);
        }

        public ICollection<string> Keys
        {
            get { return ParserDictionary.Keys; }
        }

        public bool Remove(string parserName)
        {
            return ParserDictionary.Remove(parserName);
        }

        public bool TryGetValue(string parserName, out VideoSiteParserBase2 value)
        {
            return ParserDictionary.TryGetValue(parserName, out value);
        }

        public ICollection<VideoSiteParserBase2> Values
        {
            get { return ParserDictionary.Values; }
        }

        #endregion

        #region ICollection<KeyValuePair<String,VideoSiteParserBase2>> Members

        /// <summary>
        /// Like the name-based Add, this throws when the key is already present.
        /// </summary>
        public void Add(KeyValuePair<string, VideoSiteParserBase2> item)
        {
            ParserDictionary.Add(item.Key, item.Value);
        }

        public bool Contains(KeyValuePair<string, VideoSiteParserBase2> item)
        {
            // Matches on both key and value, through the dictionary's ICollection implementation.
            return ParserDictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, VideoSiteParserBase2>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, VideoSiteParserBase2>>)ParserDictionary).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return ParserDictionary.Count; }
        }

        /// <summary>
        /// Reports writable; Add, Remove and the indexer setter all change the shared registry.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<string, VideoSiteParserBase2> item)
        {
            return ParserDictionary.Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<String,VideoSiteParserBase2>> Members

        /// <summary>
        /// Enumerates the live dictionary, so adding or removing parsers during enumeration makes
        /// the enumerator throw.
        /// </summary>
        public IEnumerator<KeyValuePair<string, VideoSiteParserBase2>> GetEnumerator()
        {
            return ParserDictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ParserDictionary.GetEnumerator();
        }

        #endregion

        public VideoSiteParserBase2 this[string parserName]
        {
            get
            {
                try
                {
                    // Turns the missing-key exception into UnknownParserException, matching the
                    // portal-ID indexer; a null name still throws ArgumentNullException.
                    return ParserDictionary[parserName];
                }
                catch (KeyNotFoundException)
                {
                    throw new UnknownParserException();
                }
            }
            set
            {
                // Unlike Add, this setter replaces an existing entry instead of throwing.
                ParserDictionary[parserName] = value;
            }
        }
    }
}
