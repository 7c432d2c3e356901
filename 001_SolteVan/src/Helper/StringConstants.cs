/*
 * Holds shared string constants: two sentinel markers, a format template for an embedded Flash
 * player, and fixed player dimensions kept as strings.
 */
namespace SolteVan.Helper
{
    /// <summary>
    /// A collection of all used string constant
    /// </summary>
    internal class StringConstants
    {
        public const string NOT_FOUND = "NOT FOUND#{B263CE03-B13B-4410-9B7E-517525513CCA}";
        public const string NOT_AVAILABLE = "NOT_AVAILABLE#{84C8D2A8-678E-46E1-B439-92D117E587BC}";
        /// <summary>
        /// Placeholders are {0} width, {1} height and {2} the movie URL; {2} appears in both the
        /// movie param and the embed src, so String.Format needs exactly three arguments.
        /// </summary>
        public const string EMBEDDEDCODE_FORMAT = "<object width=\"{0}\" height=\"{1}\"><param name=\"quality\" value=\"high\" /><param name=\"bgcolor\" value=\"#B7C0C7\" /><param name=\"movie\" value=\"{2}\"></param><embed src=\"{2}\" quality=\"high\" bgcolor=\"#B7C0C7\" type=\"application/x-shockwave-flash\" width=\"{0}\" height=\"{1}\"></embed></object>";
        public const string NO_EMBEDDEDCODE_AVAILABLE_URL = "";
        public const string DASH = "-";
        /// <summary>
        /// Dimensions are strings so they can go straight into EMBEDDEDCODE_FORMAT without
        /// conversion.
        /// </summary>
        public const string sWidth = "434";
        public const string sHeight = "336";
        public const string sWidthSmaller = "433";
        public const string sHeightSmaller = "332";
        public const string NO_THUMB_LINK_URL = "http://www.media-vendor.example/no-preview.png";
    }
}
