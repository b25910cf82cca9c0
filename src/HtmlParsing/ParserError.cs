/*
 * Exception type reporting HTML parsing failures through its message.
 */
using System;

namespace AspNetScopes.HtmlParsing
{
    class ParserError : Exception
    {
        public ParserError(string message) : base(message)
        {
        }
    }
}
