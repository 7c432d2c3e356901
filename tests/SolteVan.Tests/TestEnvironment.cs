using System;
using System.IO;
using System.Net;
using PortalWeb;
using Xunit;

namespace SolteVan.Tests
{
    /// <summary>
    /// Points the definitions folder (ApplicationData under Mono) at a temporary directory and
    /// routes every web request through the stand-in portal web (stubs/PortalWeb), started here
    /// in-process on a free loopback port, so no test reaches the network. Its own certificate is
    /// the only one trusted for the HTTPS tunnels.
    /// The library keeps its settings and parsers in singletons: every test class joins the
    /// "Library" collection, which makes them run one after another in this environment.
    /// </summary>
    public sealed class TestEnvironment
    {
        public static readonly string ConfigFolder;

        /// <summary>The stand-in portal web every request goes through.</summary>
        public static readonly PortalServer Server;

        /// <summary>The videos the stand-in renders its pages from.</summary>
        public static readonly Catalogue Catalogue;

        static TestEnvironment()
        {
            ConfigFolder = Path.Combine(Path.GetTempPath(), "soltevan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);
            Environment.SetEnvironmentVariable("HOME", ConfigFolder);

            Catalogue = Catalogue.LoadDefault();
            Server = new PortalServer(Catalogue);
            Server.Start(0);
            WebRequest.DefaultWebProxy = new WebProxy(Server.ProxyAddress, false);
            string thumbprint = Server.Certificate.Thumbprint;
            ServicePointManager.ServerCertificateValidationCallback =
                (sender, certificate, chain, errors) => certificate != null && new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate).Thumbprint == thumbprint;
        }

        /// <summary>The folder the library builds from Company and Product.</summary>
        public static string DefinitionsFolder
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ralbevel Media"), "SolteVan"); }
        }
    }

    [CollectionDefinition("Library")]
    public class LibraryCollection : ICollectionFixture<TestEnvironment>
    {
    }
}
