using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SolteVan.Tests
{
    /// <summary>
    /// Points the definitions folder (ApplicationData under Mono) at a temporary directory and
    /// routes every web request through a loopback proxy, so no test reaches the network.
    /// The library keeps its settings and parsers in singletons: every test class joins the
    /// "Library" collection, which makes them run one after another in this environment.
    /// </summary>
    public sealed class TestEnvironment
    {
        public static readonly string ConfigFolder;

        static TestEnvironment()
        {
            ConfigFolder = Path.Combine(Path.GetTempPath(), "soltevan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);
            Environment.SetEnvironmentVariable("HOME", ConfigFolder);

            // A loopback port that nobody listens on: requests fail at once.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/", false);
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
