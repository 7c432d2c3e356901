// Part of the stand-in portal web (stubs/PortalWeb): it plays every video portal the library's
// parsers ask for, because no real portal can be reached here. Base class of the per-portal files
// in Portals/; the server finds every subclass by reflection.
namespace PortalWeb
{
    public abstract class Portal
    {
        /// <summary>The parser name ([Parser(Name=...)]), also the portal name in catalogue.xml.</summary>
        public abstract string Name { get; }

        /// <summary>The lower-case hosts this portal answers for.</summary>
        public abstract string[] Hosts { get; }

        /// <summary>The answer, or null when the request is not this portal's (the server then tries the next one, then /media/, then 404).</summary>
        public abstract PortalResponse Handle(PortalRequest request, Catalogue catalogue);

        /// <summary>http://{host}/media/{portal}/{id}{extension}: the server serves its bytes on any host.</summary>
        protected static string MediaUrl(string host, string portal, Video v, string extension)
        {
            return "http://" + host + "/media/" + portal + "/" + v.Id + extension;
        }
    }
}
