/*
 * Exception for a parser that is not known. The parameterless constructor supplies a default
 * message; the others pass their arguments straight to Exception.
 */
using System;

namespace SolteVan.Representations
{
    public class UnknownParserException : Exception
    {

        #region ctor

        public UnknownParserException()
            : base("The parser is unknown.")
        {

        }

        public UnknownParserException(string message)
            : base(message)
        {

        }

        public UnknownParserException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        #endregion

    }
}
