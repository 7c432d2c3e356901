// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. A small HTTP proxy on a loopback
// port: it routes on the absolute request URI (never on the Host header), answers CONNECT with TLS
// on a self-signed certificate of its own, and answers every request with "Connection: close".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace PortalWeb
{
    public sealed class PortalServer : IDisposable
    {
        private readonly Catalogue catalogue;
        private readonly List<Portal> portals;
        private TcpListener listener;
        private Thread acceptThread;
        private volatile bool stopping;
        private X509Certificate2 certificate;

        /// <summary>Finds every Portal subclass in this assembly.</summary>
        public PortalServer(Catalogue catalogue)
        {
            this.catalogue = catalogue;
            portals = typeof(Portal).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Portal)) && !t.IsAbstract)
                .OrderBy(t => t.Name, StringComparer.Ordinal)
                .Select(t => (Portal)Activator.CreateInstance(t)).ToList();
        }

        public int Port { get; private set; }

        public Uri ProxyAddress
        {
            get { return new Uri("http://127.0.0.1:" + Port + "/"); }
        }

        /// <summary>Each request line and its status go here when set (the command line sets it).</summary>
        public TextWriter Log { get; set; }

        public X509Certificate2 Certificate
        {
            get
            {
                if (certificate == null)
                {
                    certificate = CreateCertificate();
                }
                return certificate;
            }
        }

        /// <summary>Binds 127.0.0.1:port (0 = a free port) and returns the port.</summary>
        public int Start(int port)
        {
            X509Certificate2 unused = Certificate;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(AcceptLoop);
            acceptThread.IsBackground = true;
            acceptThread.Name = "PortalWeb";
            acceptThread.Start();
            return Port;
        }

        public void Dispose()
        {
            stopping = true;
            if (listener != null)
            {
                listener.Stop();
            }
        }

        /// <summary>PortalWeb.exe [port] [catalogue.xml]; runs until Enter (or until killed when there is no console input).</summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Catalogue catalogue = args.Length > 1 ? Catalogue.Load(args[1]) : Catalogue.LoadDefault();
            using (PortalServer server = new PortalServer(catalogue))
            {
                server.Log = Console.Out;
                server.Start(port);
                Console.WriteLine("PortalWeb (stand-in portal web): {0} videos, {1} portals, proxy on {2}", catalogue.Videos.Count, server.portals.Count, server.ProxyAddress);
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }

        /// <summary>The first portal that has the host and answers wins; else /media/; else 404.</summary>
        public PortalResponse Dispatch(PortalRequest request)
        {
            foreach (Portal portal in portals)
            {
                if (portal.Hosts.Contains(request.Host))
                {
                    PortalResponse response = portal.Handle(request, catalogue);
                    if (response != null)
                    {
                        return response;
                    }
                }
            }
            return Media(request) ?? PortalResponse.NotFound();
        }

        /// <summary>
        /// /media/{portal}/{id}.{ext} on any host (folders between portal and file are allowed, for
        /// parsers that cut the address into folders): a small body derived from the entry.
        /// </summary>
        private PortalResponse Media(PortalRequest request)
        {
            string[] parts = request.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3 || parts[0] != "media")
            {
                return null;
            }
            string file = PortalRequest.Decode(parts[parts.Length - 1]);
            int dot = file.IndexOf('.');
            string id = dot < 0 ? file : file.Substring(0, dot);
            string extension = dot < 0 ? string.Empty : file.Substring(dot).ToLowerInvariant();
            Video video = catalogue.Find(PortalRequest.Decode(parts[1]), id);
            if (video == null)
            {
                return null;
            }
            // A portal would send the media itself, but here the body is only a few leading bytes
            // picked by the extension, followed by the entry's id, title and description in UTF-8.
            // An unknown or missing extension gets no leading bytes and the octet-stream type.
            byte[] header;
            string type;
            switch (extension)
            {
                case ".flv":
                    header = new byte[] { 0x46, 0x4C, 0x56, 0x01, 0x05, 0, 0, 0, 9, 0, 0, 0, 0 };
                    type = "video/x-flv";
                    break;
                case ".mp4":
                case ".m4v":
                    header = new byte[] { 0, 0, 0, 0x14, 0x66, 0x74, 0x79, 0x70, 0x6D, 0x70, 0x34, 0x32, 0, 0, 0, 0, 0x6D, 0x70, 0x34, 0x32 };
                    type = "video/mp4";
                    break;
                case ".3gp":
                    header = new byte[] { 0, 0, 0, 0x14, 0x66, 0x74, 0x79, 0x70, 0x33, 0x67, 0x70, 0x34, 0, 0, 0, 0, 0x33, 0x67, 0x70, 0x34 };
                    type = "video/3gpp";
                    break;
                case ".webm":
                    header = new byte[] { 0x1A, 0x45, 0xDF, 0xA3 };
                    type = "video/webm";
                    break;
                case ".wmv":
                case ".asf":
                    header = new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11 };
                    type = "video/x-ms-wmv";
                    break;
                case ".mp3":
                    header = Encoding.ASCII.GetBytes("ID3");
                    type = "audio/mpeg";
                    break;
                case ".jpg":
                case ".jpeg":
                    header = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 };
                    type = "image/jpeg";
                    break;
                default:
                    header = new byte[0];
                    type = "application/octet-stream";
                    break;
            }
            byte[] text = Encoding.UTF8.GetBytes(video.Id + " " + video.Title + " " + video.Description);
            return PortalResponse.Bytes(header.Concat(text).ToArray(), type);
        }

        private void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (stopping)
                    {
                        return;
                    }
                    continue;
                }
                ThreadPool.QueueUserWorkItem(state => Serve((TcpClient)state), client);
            }
        }

        private void Serve(TcpClient client)
        {
            string line = null;
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    string target;
                    string method;
                    NameValueCollection headers;
                    if (!ReadHead(stream, out method, out target, out headers))
                    {
                        return;
                    }
                    line = method + " " + target;
                    string scheme = "http://";
                    string tunnelHost = null;
                    if (method == "CONNECT")
                    {
                        tunnelHost = target.EndsWith(":443") ? target.Substring(0, target.Length - 4) : target;
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                        SslStream ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        stream = ssl;
                        if (!ReadHead(stream, out method, out target, out headers))
                        {
                            return;
                        }
                        scheme = "https://";
                        line = method + " https://" + tunnelHost + target;
                    }
                    Uri url = tunnelHost != null ? new Uri(scheme + tunnelHost + target) : new Uri(target);
                    if (string.Equals(headers["Expect"], "100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    }
                    string body = ReadBody(stream, headers);
                    PortalResponse response = Dispatch(new PortalRequest(method, url, headers, body));
                    WriteResponse(stream, response, method == "HEAD");
                    TextWriter log = Log;
                    if (log != null)
                    {
                        lock (log)
                        {
                            log.WriteLine("{0} -> {1}", line, response.Status);
                        }
                    }
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
            }
            catch (Exception e)
            {
                TextWriter log = Log;
                if (log != null)
                {
                    lock (log)
                    {
                        log.WriteLine("{0} -> failed: {1}", line, e.Message);
                    }
                }
            }
        }

        private static bool ReadHead(Stream stream, out string method, out string target, out NameValueCollection headers)
        {
            method = null;
            target = null;
            headers = new NameValueCollection();
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
            {
                return false;
            }
            string[] parts = requestLine.Split(' ');
            if (parts.Length < 2)
            {
                return false;
            }
            method = parts[0].ToUpperInvariant();
            target = parts[1];
            string header;
            while (!string.IsNullOrEmpty(header = ReadLine(stream)))
            {
                int colon = header.IndexOf(':');
                if (colon > 0)
                {
                    headers.Add(header.Substring(0, colon).Trim(), header.Substring(colon + 1).Trim());
                }
            }
            return true;
        }

        private static string ReadLine(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    break;
                }
                if (b != '\r')
                {
                    bytes.Add((byte)b);
                }
            }
            if (b < 0 && bytes.Count == 0)
            {
                return null;
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static string ReadBody(Stream stream, NameValueCollection headers)
        {
            int length;
            // Only a body with a Content-Length is read. A request with a chunked body, which an
            // HTTP/1.1 server accepts, arrives here with an empty body, and its chunks are left
            // unread on the stream.
            if (!int.TryParse(headers["Content-Length"], out length) || length <= 0)
            {
                return string.Empty;
            }
            byte[] body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            return Encoding.UTF8.GetString(body, 0, read);
        }

        private static void WriteResponse(Stream stream, PortalResponse response, bool headOnly)
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(Reason(response.Status)).Append("\r\n");
            head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
            foreach (string cookie in response.SetCookies)
            {
                head.Append("Set-Cookie: ").Append(cookie).Append("\r\n");
            }
            foreach (string key in response.Headers.AllKeys)
            {
                head.Append(key).Append(": ").Append(response.Headers[key]).Append("\r\n");
            }
            // Mono's client reads Proxy-Connection, not Connection, on a connection through a proxy:
            // without it, it keeps the connection for the next request while this side closes it.
            head.Append("Proxy-Connection: close\r\n");
            head.Append("Connection: close\r\n\r\n");
            Write(stream, Encoding.ASCII.GetBytes(head.ToString()));
            if (!headOnly)
            {
                Write(stream, response.Body);
            }
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 301: return "Moved Permanently";
                case 302: return "Found";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                // Any other status, such as 100 or 500, goes out with the reason phrase "Status"
                // instead of its standard phrase. The status code itself is still sent as given.
                default: return "Status";
            }
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A self-signed certificate for the CONNECT tunnels: made at start-up with CertificateRequest
        /// where the runtime has it (Mono 6 lacks it), else portalweb.pfx beside the exe (no password;
        /// made once with openssl, see the README).
        /// </summary>
        private static X509Certificate2 CreateCertificate()
        {
            try
            {
                return CreateSelfSigned();
            }
            catch (Exception)
            {
                string pfx = Path.Combine(Catalogue.Folder, "portalweb.pfx");
                return new X509Certificate2(pfx, string.Empty, X509KeyStorageFlags.Exportable);
            }
        }

        // Own method: a runtime without CertificateRequest fails when this is compiled, which the caller catches.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static X509Certificate2 CreateSelfSigned()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                // The portal's own certificate names its host and chains to a trusted root. This
                // one is signed by itself and names no host, so a client that checks certificates
                // has to be set to accept it before a tunnelled request gets through.
                CertificateRequest request = new CertificateRequest("CN=PortalWeb stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5)))
                {
                    return new X509Certificate2(made.Export(X509ContentType.Pfx, string.Empty), string.Empty, X509KeyStorageFlags.Exportable);
                }
            }
        }
    }
}
