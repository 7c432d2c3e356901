/*
 * Loads portal definitions from an XML file into a dictionary keyed by parser name, and looks
 * entries up by name, by portal ID or by the host of a URL. A shared instance is created lazily
 * and runs LoadSettings once. LoadSettings uses a developer file with the .devxml extension if one
 * sits beside the regular file. Otherwise it refreshes the regular file in the user's application
 * data folder when that file is missing or at least five minutes old, by downloading it or, if the
 * download fails and no file exists yet, by writing the embedded resource. Most errors are caught
 * and reported as false, null or an empty placeholder entry.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using SolteVan.Properties;
using System.Reflection;
using System.Net;
using System.Diagnostics;
using SolteVan.VideoSites2;

namespace SolteVan
{
    /// <summary>
    /// This class loads, handles and gives access to all available parsers
    /// </summary>
    public class ParserSettings
    {
        #region Fields & Constants
        // Locks
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static object m_lock = new object();
        /// <summary>
        /// The instance is volatile so that the unlocked first check in Instance reads a fully
        /// published reference; m_lock only guards its creation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static volatile ParserSettings _Instance;

        // URLs
        private const string DEFAULT_PORTALDEFINITIONS_UPDATE_URL = "https://www.portal-updates.example/PortalDefinitions.xml";

        // Local Files
        private const string PORTALDEFINITIONSFILENAME = "PortalDefinitions.xml";

        // Download
        private const int leaseDownloadTime = 5; // minutes

        // Parser
        private const string developerPortalDefinitionExtension = ".devxml";

        // Helper
        private static string FileCategory { get; set; }
        #endregion

        #region Ctors
        /// <summary>
        /// Every parser has his own setting, saved in definition file.
        /// </summary>
        public ParserSettings()
        {
        }

        /// <summary>
        /// Filled by LoadSettingsFromDefinitionFile, keyed by each portal's "parser" attribute. It
        /// is a public field, so callers can change it directly.
        /// </summary>
        public Dictionary<string, ParserInformation2> ParserInformations = new Dictionary<string, ParserInformation2>();

        /// <summary>
        /// This returns one setting by it's name.
        /// </summary>
        public ParserInformation2 this[string parserName]
        {
            get
            {
                // An unknown name throws KeyNotFoundException and a null name throws
                // ArgumentNullException; both are caught here, so the getter returns null instead
                // of throwing.
                try
                {
                    return ParserInformations[parserName];
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                // Adds a new entry or replaces the existing one for that name. Unlike the getter,
                // a null name throws here.
                ParserInformations[parserName] = value;
            }
        }

        /// <summary>
        /// This returns a setting of a parser by his portal ID.
        /// </summary>
        public ParserInformation2 this[int portalID]
        {
            get
            {
                // Scans the entries in order and returns the first one with this portal ID, or
                // null if none has it.
                return this.GetParserInformationByPortalID(portalID);
            }
        }

        /// <summary>
        /// Returns a thread save ParserSettings object.
        /// </summary>
        public static ParserSettings Instance
        {
            get
            {
                // Double-checked locking, so the lock is only taken while no instance exists yet.
                if (_Instance == null)
                {
                    lock (m_lock)
                    {
                        if (_Instance == null)
                        {
                            // The instance is built and loaded in a local first, so other threads
                            // never see it before LoadSettings has run. Its result is not checked,
                            // so the instance is published even if the load failed.
                            var instance = new ParserSettings();
                            instance.LoadSettings();
                            _Instance = instance;
                        }
                    }
                }
                return _Instance;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Loads settings either from IO or resource/local.
        /// </summary>
        public Boolean LoadSettings()
        {
            try
            {
                // Clearing up front means a failure before the file is parsed leaves the
                // dictionary empty rather than holding entries from an earlier load.
                ParserInformations.Clear();

                // A developer definition file takes precedence and is loaded as it is, with no
                // download or refresh.
                if (this.DevelopPortalDefinitionsExists())
                {
                    return this.LoadSettingsFromDefinitionFile(
                        this.GetDeveloperPortalDefinitionLocalPath()
                        );
                }
                else
                {
                    var localPath = this.GetPortalDefinitionsLocalPath();
                    // The result of the update is not checked. Loading then goes ahead with
                    // whatever file is on disk.
                    if (this.ShouldDefinitionsBeUpdated(localPath))
                    {
                        this.UpdatePortalDefinitions(DEFAULT_PORTALDEFINITIONS_UPDATE_URL, localPath);
                    }
                    return this.LoadSettingsFromDefinitionFile(localPath);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string GetPortalDefinitionsLocalPath()
        {
            // The folder is AppData\Company\Product, taken from the assembly's attributes.
            Assembly currentAssembly = Assembly.GetAssembly(typeof(ParserSettings));

            // Application Data\[CompanyName]\[ProductName]\
            var companyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(
                currentAssembly, typeof(AssemblyCompanyAttribute),false
                );
            var productAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(
                currentAssembly, typeof(AssemblyProductAttribute), false
                );
            // If either attribute is missing from the assembly, its variable is null and this line
            // throws NullReferenceException.
            var companyName = companyAttribute.Company;
            var productName = productAttribute.Product;

            var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var path = Path.Combine(appDataDir, companyName);
            path = Path.Combine(path, productName);

            if (!Directory.Exists(path))
            {
                // The folder is created so that a later download or fallback write has somewhere
                // to go.
                Directory.CreateDirectory(path);
            }
            return Path.Combine(path, PORTALDEFINITIONSFILENAME);
        }

        /// <summary>
        /// Loads settings from definition file from any file path.
        /// </summary>
        /// <param name="FilePath">File path to definition xml file.</param>
        /// <returns></returns>
        public Boolean LoadSettingsFromDefinitionFile(String FilePath)
        {
            Boolean Results;
            try
            {
                XmlDocument xDoc = new XmlDocument();
                // If loading fails, the method returns false before the Clear below. A direct call
                // with a bad path therefore keeps the entries already in the dictionary.
                xDoc.Load(FilePath);

                ParserInformations.Clear();

                XmlNode rootNode = xDoc.DocumentElement;
                // The root element must carry a "category" attribute, or the whole load fails.
                // FileCategory is static, so it is shared by every instance.
                FileCategory = rootNode.Attributes["category"].Value;

                // Each child of the root is read as one portal entry, and its attributes are all
                // optional.
                foreach (XmlNode PortalInfoNode in rootNode.ChildNodes)
                {
                    ParserInformation2 item = new ParserInformation2();

                    if (PortalInfoNode.Attributes["id"] != null)
                    {
                        // Any attribute that is absent keeps the default of ParserInformation2. A
                        // value that fails to parse, such as "yes" for a Boolean, throws and
                        // aborts the load, leaving the entries already added in the dictionary.
                        item.PortalID = Int32.Parse(PortalInfoNode.Attributes["id"].Value);
                    }
                    if (PortalInfoNode.Attributes["baseHostAddress"] != null)
                    {
                        item.BaseAddress = PortalInfoNode.Attributes["baseHostAddress"].Value;
                    }
                    if (PortalInfoNode.Attributes["canSearch"] != null)
                    {
                        item.CanSearch = Boolean.Parse(PortalInfoNode.Attributes["canSearch"].Value);
                    }
                    if (PortalInfoNode.Attributes["canDownload"] != null)
                    {
                        item.CanDownload = Boolean.Parse(PortalInfoNode.Attributes["canDownload"].Value);
                    }
                    if (PortalInfoNode.Attributes["maxParallelDownloads"] != null)
                    {
                        item.MaxParallelDownloads = Int32.Parse(PortalInfoNode.Attributes["maxParallelDownloads"].Value);
                    }
                    if (PortalInfoNode.Attributes["displayName"] != null)
                    {
                        item.DisplayName = PortalInfoNode.Attributes["displayName"].Value;
                    }
                    if (PortalInfoNode.Attributes["parser"] != null)
                    {
                        item.ParserName = PortalInfoNode.Attributes["parser"].Value;
                    }
                    if (PortalInfoNode.Attributes["charSet"] != null)
                    {
                        // The charset is looked up by name with Encoding.GetEncoding; an unknown
                        // name throws and aborts the load.
                        item.Encoding = Encoding.GetEncoding(PortalInfoNode.Attributes["charSet"].Value);
                    }
                    if (PortalInfoNode.Attributes["active"] != null)
                    {
                        item.Active = Boolean.Parse(PortalInfoNode.Attributes["active"].Value);
                    }
                    if (PortalInfoNode.Attributes["supportsPlaylists"] != null)
                    {
                        item.SupportsPlaylists = Boolean.Parse(PortalInfoNode.Attributes["supportsPlaylists"].Value);
                    }
                    // Adds the host addresses
                    XmlNode hostAddresses = PortalInfoNode.SelectSingleNode("./HostAddresses");
                    if (hostAddresses != null)
                    {
                        foreach (XmlNode address in hostAddresses.ChildNodes)
                        {
                            // Each child needs a "url" attribute. These strings are later compared
                            // with Uri.Host, so they are host names without a scheme or path.
                            item.Addresses.Add(address.Attributes["url"].Value);
                        }
                    }

                    // Adds the protocols
                    XmlNode supportedProtocols = PortalInfoNode.SelectSingleNode("./SupportedProtocols");
                    if (supportedProtocols != null)
                    {
                        foreach (XmlNode protocol in supportedProtocols.ChildNodes)
                        {
                            ProtocolType2 p = new ProtocolType2();
                            p.Name = protocol.Attributes["name"].Value;
                            item.Protocols.Add(p);
                        }
                    }
                    // Adds the portal types
                    XmlNode supportedContent = PortalInfoNode.SelectSingleNode("./SupportedContent");
                    if (supportedContent != null)
                    {
                        foreach (XmlNode content in supportedContent.ChildNodes)
                        {
                            PortalType2 type = new PortalType2();
                            type.Name = content.Attributes["type"].Value;
                            item.PortalTypes.Add(type);
                        }
                    }
                    // The dictionary is keyed by ParserName, so a duplicate parser name throws on
                    // Add and ends the load with false.
                    ParserInformations.Add(item.ParserName, item);
                }
                Results = true;
            }
            catch (Exception)
            {
                Results = false;
            }
            return Results;
        }

        /// <summary>
        /// This returns a parser information collection by a url.
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public ParserInformation2 GetParserInformationByUrl(String Url)
        {
            try
            {
                // A relative or malformed URL throws UriFormatException here; it is caught, and
                // the placeholder below is returned.
                Uri url = new Uri(Url);

                foreach (KeyValuePair<String, ParserInformation2> item in ParserInformations)
                {
                    if (item.Value.Addresses.Contains(url.Host))
                    {
                        return item.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
            // The method never returns null: no match yields a placeholder entry with PortalID 0
            // and an empty ParserName.
            return new ParserInformation2() { PortalID = 0, ParserName = String.Empty };
        }

        public string GetWorkingPortalDefinitionXml()
        {
            // Chooses the file with the same precedence as LoadSettings: the developer file if it
            // exists, otherwise the regular one.
            string path = this.DevelopPortalDefinitionsExists() ? this.GetDeveloperPortalDefinitionLocalPath() : this.GetPortalDefinitionsLocalPath();

            string retValue;
            // Returns the raw XML text without parsing it, or null when the file does not exist.
            if (!String.IsNullOrEmpty(path) && File.Exists(path))
            {
                using (StreamReader sr = File.OpenText(path))
                {
                    retValue = sr.ReadToEnd();
                }
            }
            else
            {
                return null;
            }
            return retValue;
        }

        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Checks if the portal definition file should be updated.
        /// </summary>
        bool ShouldDefinitionsBeUpdated(string path)
        {
            if (File.Exists(path))
            {
                var fileInfo = new FileInfo(path);
                // Compares local times on both sides. A file written 3 minutes ago gives 3 < 5, so
                // no update; one written 7 minutes ago gives 7 >= 5, so an update.
                return (DateTime.Now - fileInfo.LastWriteTime).TotalMinutes >= leaseDownloadTime;
            }
            return true;
        }

        /// <summary>
        /// Updates the PortalDefinitions.xml.
        /// </summary>
        /// <returns>True on success; false otherwise.</returns>
        bool UpdatePortalDefinitions(string url, string destinationPath)
        {
            try
            {
                var serverSuccess = this.UpdatePortalDefinitionsFromServer(url, destinationPath);
                // The embedded fallback is written only when the server attempt failed and no file
                // exists. An existing stale file is kept as it is.
                if (serverSuccess == null && !File.Exists(destinationPath)) serverSuccess = this.UpdatePortalDefinitionsFromFallback(destinationPath);
                // True when either the server or the fallback produced a file.
                return serverSuccess != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to save the portal definition file from the server.
        /// </summary>
        /// <returns>The file info on success; null otherwise.</returns>
        FileInfo UpdatePortalDefinitionsFromServer(string url, string destinationPath)
        {
            try
            {
                // DownloadFile can report success without writing anything when the status is not
                // OK, so the file's existence is checked as well.
                if (this.DownloadFile(url, destinationPath) && File.Exists(destinationPath))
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

        FileInfo UpdatePortalDefinitionsFromFallback(string destinationPath)
        {
            try
            {
                // The embedded resource string is turned into bytes with Encoding.Default before
                // it is written.
                var bytes = Encoding.Default.GetBytes(Resources.PortalDefinitions); 
                // Creates the file, or overwrites one that is already there.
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
        /// Simple download helper for downloading files.
        /// </summary>
        /// <param name="Url">The url to download the file.</param>
        /// <param name="Path">Path to save the file.</param>
        /// <returns>True if success otherwise false.</returns>
        bool DownloadFile(String Url, String Path)
        {
            try
            {
                HttpWebRequest HttpWReq = (HttpWebRequest)WebRequest.Create(Url);
                HttpWReq.Method = "Get";

                using (HttpWebResponse HttpWResp = (HttpWebResponse)HttpWReq.GetResponse())
                {
                    if (HttpWResp.StatusCode == HttpStatusCode.OK)
                    {
                        // FileMode.Create truncates an existing file, and this happens only once
                        // the response status is OK.
                        using (FileStream FileStream = new FileStream(Path, FileMode.Create))
                        {
                            int Count = 0;
                            Byte[] Buffer = new Byte[4096];
                            using (Stream ResponseStream = HttpWResp.GetResponseStream())
                            {
                                // Copies the response in 4096-byte chunks until Read returns 0 at
                                // the end of the stream.
                                while ((Count = ResponseStream.Read(Buffer, 0, 4096)) != 0)
                                {
                                    FileStream.Write(Buffer, 0, Count);
                                }
                            }
                        }
                    }
                }
                // Also reached when the status is not OK, in which case nothing was written; only
                // an exception gives false.
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Simple helper method getting a dictionary by portal ID.
        /// </summary>
        /// <param name="portalID">The portal ID from the portal.</param>
        /// <returns>A collection if success otherwise null.</returns>
        private ParserInformation2 GetParserInformationByPortalID(int portalID)
        {
            try
            {
                // Linear scan that returns the first entry with a matching PortalID, in dictionary
                // order.
                foreach (KeyValuePair<String, ParserInformation2> current in ParserInformations)
                {
                    if (current.Value.PortalID == portalID)
                    {
                        return current.Value;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
        #endregion

        #region Protected Virtual Methods
        /// <summary>
        /// Determines wether a development portal definition file exists at the development location.
        /// </summary>
        /// <returns></returns>
        protected virtual Boolean DevelopPortalDefinitionsExists()
        {
            // Virtual, so a subclass can change where the developer file is looked for, or turn it
            // off.
            String PortalDefinitionsPath = this.GetDeveloperPortalDefinitionLocalPath();
            return File.Exists(PortalDefinitionsPath);
        }

        /// <summary>
        /// This method can be override, to set a developement path of the XML definition file.
        /// </summary>
        protected virtual string GetDeveloperPortalDefinitionLocalPath()
        {
            try
            {
                var regularPath = this.GetPortalDefinitionsLocalPath();

                var extension = Path.GetExtension(regularPath);
                // Swaps the ".xml" extension for ".devxml". For example,
                // "...\Product\PortalDefinitions.xml" becomes
                // "...\Product\PortalDefinitions.devxml".
                var devPath = regularPath.Replace(extension, developerPortalDefinitionExtension);
     
                return devPath;
            }
            catch (Exception)
            {
                // Returns null on any failure. File.Exists(null) returns false, so
                // DevelopPortalDefinitionsExists then reports that no developer file exists.
                return null;
            }
        }

        #endregion
    }
}
