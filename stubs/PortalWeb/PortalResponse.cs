// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. One answer; text bodies are UTF-8.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace PortalWeb
{
    public sealed class PortalResponse
    {
        public int Status = 200;
        public string ContentType = "text/html; charset=utf-8";
        public byte[] Body = new byte[0];
        public List<string> SetCookies = new List<string>();
        public NameValueCollection Headers = new NameValueCollection();

        public static PortalResponse Html(string html)
        {
            return Text(html, "text/html; charset=utf-8");
        }

        public static PortalResponse Xml(string xml)
        {
            return Text(xml, "text/xml; charset=utf-8");
        }

        public static PortalResponse Text(string text, string contentType)
        {
            return Bytes(Encoding.UTF8.GetBytes(text ?? string.Empty), contentType);
        }

        public static PortalResponse Bytes(byte[] body, string contentType)
        {
            PortalResponse response = new PortalResponse();
            response.Body = body ?? new byte[0];
            response.ContentType = contentType;
            return response;
        }

        public static PortalResponse Redirect(string location)
        {
            PortalResponse response = Text(string.Empty, "text/html; charset=utf-8");
            response.Status = 302;
            response.Headers["Location"] = location;
            return response;
        }

        public static PortalResponse NotFound()
        {
            PortalResponse response = Text("Not Found", "text/plain; charset=utf-8");
            response.Status = 404;
            return response;
        }
    }
}
