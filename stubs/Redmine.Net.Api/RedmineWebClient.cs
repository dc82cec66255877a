// Replacement for the Redmine ticket client library, which isn't served: the web client the
// manager sends its requests with.
using System;
using System.Net;

namespace Redmine.Net.Api
{
    public class RedmineWebClient : WebClient
    {
        public RedmineWebClient()
        {
            VerifyServerCert = true;
        }

        /// <summary>
        /// When false, any HTTPS certificate of the ticket server is accepted (for this client only).
        /// </summary>
        public bool VerifyServerCert { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var http = request as HttpWebRequest;
            if (http != null && !VerifyServerCert)
            {
                http.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            return request;
        }
    }
}
