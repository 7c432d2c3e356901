// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. One request as the server read it.
using System;
using System.Collections.Specialized;

namespace PortalWeb
{
    /// <summary>
    /// One request. <see cref="Url"/> is the absolute request URI (proxy form, or https://host/path
    /// inside a CONNECT tunnel); the Host header is never used for routing.
    /// <see cref="Path"/> is the path as sent (still escaped): decode its segments with <see cref="Decode"/>.
    /// </summary>
    public sealed class PortalRequest
    {
        public string Method;
        public Uri Url;
        public string Host;
        public string Path;
        public NameValueCollection Query = new NameValueCollection();
        public string Body = string.Empty;
        public NameValueCollection Form = new NameValueCollection();
        public NameValueCollection Headers = new NameValueCollection();
        public string RawQuery = string.Empty;

        public PortalRequest()
        {
        }

        public PortalRequest(string method, Uri url, NameValueCollection headers, string body)
        {
            Method = method;
            Url = url;
            Host = url.Host.ToLowerInvariant();
            Path = url.AbsolutePath;
            Headers = headers ?? new NameValueCollection();
            Body = body ?? string.Empty;
            string query = url.Query;
            RawQuery = query.StartsWith("?") ? query.Substring(1) : query;
            Query = ParsePairs(RawQuery);
            Form = ParsePairs(Body);
        }

        /// <summary>Splits "a=1&amp;b=2" on '&amp;' only (';' stays in the value) and decodes keys and values.</summary>
        public static NameValueCollection ParsePairs(string text)
        {
            NameValueCollection pairs = new NameValueCollection();
            if (string.IsNullOrEmpty(text))
            {
                return pairs;
            }
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                if (eq < 0)
                {
                    pairs.Add(Decode(pair), string.Empty);
                }
                else
                {
                    pairs.Add(Decode(pair.Substring(0, eq)), Decode(pair.Substring(eq + 1)));
                }
            }
            return pairs;
        }

        /// <summary>URL-decodes: '+' is a space, %XX are UTF-8 bytes (a stray '%' stays as it is).</summary>
        public static string Decode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
