/*
 * Event argument types for parser searches. SearchCancelEventArgs2 adds the parser's information
 * to a cancelable argument, and the playlist progress argument carries the current result count so
 * handlers can stop a search. ParserSearchEventArgs2 is the non-cancelable base, and the playlist
 * error argument holds the caught exception.
 */
#region Usings

using System;
using System.ComponentModel;

#endregion

namespace SolteVan.VideoSites2
{

    #region Cancel EventArgs

    public class SearchCancelEventArgs2 : CancelEventArgs
    {
        public virtual ParserInformation2 ParserInformation { get; set; }

        public SearchCancelEventArgs2()
            : base()
        { }

        public SearchCancelEventArgs2(ParserInformation2 parserInformation, bool cancel)
            : base(cancel)
        {
            ParserInformation = parserInformation;
        }
    }

    public class ParserPlaylistSearchProgressEventArgs2 : SearchCancelEventArgs2
    {
        public int ResultCount { get; protected set; }
        public ParserPlaylistSearchProgressEventArgs2(int ResultCount)
            : base()
        {
            this.ResultCount = ResultCount;
            // Cancel starts false. getPlaylistSearchResult checks it after raising the progress
            // event to decide whether to stop.
            base.Cancel = false;
        }
    }

    #endregion

    #region EventArgs
    public class ParserSearchEventArgs2 : EventArgs
    {
        public ParserInformation2 ParserInformation { get; set; }

        public ParserSearchEventArgs2()
            : base()
        {
            // The parameterless constructor guarantees a non-null ParserInformation. The other
            // constructor stores whatever is passed in.
            ParserInformation = new ParserInformation2();
        }


        public ParserSearchEventArgs2(ParserInformation2 parserInformation)
        {
            ParserInformation = parserInformation;
        }
    }

    public class ParserPlaylistSearchErrorEventArgs2 : ParserSearchEventArgs2
    {
        public Exception Exception { get; protected set; }
        public ParserPlaylistSearchErrorEventArgs2(Exception exception)
            : base()
        {
            Exception = exception;
        }
    }
    #endregion
}
