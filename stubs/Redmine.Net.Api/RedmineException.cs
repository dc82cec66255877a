// Replacement for the Redmine ticket client library, which isn't served: the error a failed
// request throws.
using System;
using System.Net;

namespace Redmine.Net.Api
{
    public class RedmineException : Exception
    {
        public RedmineException(string message, HttpStatusCode? statusCode, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// The server's status, or null when no answer came.
        /// </summary>
        public HttpStatusCode? StatusCode { get; private set; }
    }
}
