using System;
using SolteVan.VideoSites2;

namespace SearchExample
{
    /// <summary>
    /// SearchExample.exe [parser name] [search term]: starts the core, searches the named portal,
    /// resolves the first hit and prints its title and download links. It sets no proxy: the
    /// runtime's default proxy (http_proxy under Mono) decides where the requests go.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string parser = args.Length > 0 ? args[0] : "YouTube";
            string term = args.Length > 1 ? string.Join(" ", args, 1, args.Length - 1) : "cat";

            VideoSites2Core core = new VideoSites2Core();
            if (!core.Init())
            {
                Console.Error.WriteLine("The core could not load its portal definitions.");
                return 1;
            }

            VideoSearchResult2 result = core.SearchVideosByPortal(parser, term, 5, false);
            if (result.Exception != null)
            {
                Console.Error.WriteLine("Search on {0} failed: {1}", parser, result.Exception.Message);
                return 1;
            }
            Console.WriteLine("{0} hits for \"{1}\" on {2}:", result.Videos.Count, term, parser);
            foreach (VideoSearchResultItem2 hit in result.Videos)
            {
                Console.WriteLine("  {0}  {1}", hit.Title, hit.VideoPageURL);
            }
            if (result.Videos.Count == 0)
            {
                return 0;
            }

            VideoItemResult2 item = core.GetVideoItemResult(result.Videos[0]);
            if (item.VideoItem == null)
            {
                Console.Error.WriteLine("Resolving the first hit failed: {0}", item.ExtractionResult);
                return 1;
            }
            Console.WriteLine("First hit: {0} ({1})", item.VideoItem.Title, item.ExtractionResult);
            foreach (VideoInfo2 video in item.VideoItem.Videos)
            {
                Console.WriteLine("  {0} {1}x{2}  {3}", video.Extension, video.Resolution.X, video.Resolution.Y, video.Url);
            }
            return 0;
        }
    }
}
