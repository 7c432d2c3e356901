namespace SolteVan.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolteVan.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;PortalDefinitionList&gt;
        ///  &lt;Portal id=&quot;selfhtml&quot; baseHostAddress=&quot;http://selfhtml.org/&quot; displayName=&quot;SELFHTML&quot; canSearch=&quot;false&quot; canDownload=&quot;false&quot; maxParallelDownloads=&quot;0&quot; charSet=&quot;UTF-8&quot; parser=&quot;SELFHTML&quot; active=&quot;False&quot; supportsPlaylists=&quot;False&quot;&gt;
        ///    &lt;HostAddresses&gt;
        ///      &lt;Host url=&quot;http://selfhtml.org/&quot;/&gt;
        ///      &lt;Host url=&quot;http://www.selfhtml.org/&quot;/&gt;
        ///    &lt;/HostAddresses&gt;
        ///    &lt;SupportedProtocols&gt;
        ///      &lt;Protocol name=&quot;http&quot;/&gt;
        ///    &lt;/SupportedProtocols&gt;
        ///    &lt;SupportedContent&gt;
        ///      &lt;Content type=&quot;HTML&quot;/&gt;
        ///    &lt;/SupportedContent&gt;
        ///  &lt;/Po [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string PortalDefinitions {
            get {
                return ResourceManager.GetString("PortalDefinitions", resourceCulture);
            }
        }
    }
}
