using System;

namespace SolteVan.VideoSites2
{
    /// <summary>
    /// Raised when a parser switches check mode; ParserInformation is null unless the second
    /// constructor is used.
    /// </summary>
    public class ParserCheckModeSwitchedEventArgs2 : EventArgs
    {
        /// <summary>
        /// Gets or sets the parser information.
        /// </summary>
        /// <value>The parser information.</value>
        public ParserInformation2 ParserInformation { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is check mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is check mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsCheckMode { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParserCheckModeSwitchedEventArgs2"/> class.
        /// </summary>
        /// <param name="isCheckMode">if set to <c>true</c> [is check mode].</param>
        public ParserCheckModeSwitchedEventArgs2(bool isCheckMode)
        {
            IsCheckMode = isCheckMode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParserCheckModeSwitchedEventArgs2"/> class.
        /// </summary>
        /// <param name="isCheckMode">if set to <c>true</c> [is check mode].</param>
        /// <param name="parserInformation">The parser information.</param>
        public ParserCheckModeSwitchedEventArgs2(bool isCheckMode, ParserInformation2 parserInformation) : this(isCheckMode)
        {
            ParserInformation = parserInformation;
        }
    }
}
