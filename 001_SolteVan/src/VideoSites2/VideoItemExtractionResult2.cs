/*
 * Outcome codes for extracting a video item. Count, valued 8, follows the eight real outcomes.
 */
namespace SolteVan.VideoSites2
{
    public enum VideoItemExtractionResult2 : int
    {
        ContentFound = 0,
        VideoRemoved = 1,
        AgeRestrictedContent = 2,
        ProtectedContent = 3,
        LocationBasedContent = 4,
        ParsingError = 5,
        AuthenticationError = 6,
        UnknownError = 7,
        Count = 8,
    }
}
