using System;
using SolteVan.VideoSites2;

namespace SolteVan.VideoSites1
{
    /// <summary>
    /// Adds nothing to the base item; it only gives the V1 interface its own type.
    /// </summary>
    [Obsolete("Only for use with VideoSites V1 Interface for Backwardcompatibility.")]
    internal class SemiSearchResultItem : VideoSearchResultItem2
    {
        /// <summary>
        /// Creates a new instance of <see cref="SemiSearchResultItem"/>.
        /// </summary>
        public SemiSearchResultItem()
            : base()
        {

        }
    }
}
