namespace SolteVan.VideoSites2
{
    /// <summary>
    /// The log-in data of a user for the parser named in ParserName.
    /// </summary>
    public class Credentials2
    {
        public string ParserName { get; set; }
        public string Mail { get; set; }
        public string Password { get; set; }

        public Credentials2()
        {
            ParserName = string.Empty;
            Mail = string.Empty;
            Password = string.Empty;
        }
    }
}
