/*
 * Pairs a parser name with a query-string type. The parameterless constructor yields an empty name
 * and Unknown, and both properties are settable only from this class or its subclasses.
 */
using System;

namespace SolteVan.VideoSites2
{
    public class QueryStringTypeInformation
    {
        public string ParserName { get; protected set; }
        public QueryStringType2 Type { get; protected set; }
        public QueryStringTypeInformation()
        {
            ParserName = string.Empty;
            Type = QueryStringType2.Unknown;
        }
        public QueryStringTypeInformation(string parserName, QueryStringType2 queryStringType)
        {
            ParserName = parserName;
            Type = queryStringType;
        }
    }
}
