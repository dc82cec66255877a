// Replacement for the Redmine ticket client library, which isn't served: the error a failed
// request throws.
using System;

namespace Redmine.Net.Api
{
    public class RedmineException : Exception
    {
        public RedmineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
