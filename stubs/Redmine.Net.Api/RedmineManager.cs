// Replacement for the Redmine ticket client library, which isn't served. It speaks Redmine's REST
// API in XML: POST {host}/uploads.xml with the file's bytes gives an upload token, and POST
// {host}/issues.xml creates an issue with those tokens attached. The API key goes in the
// X-Redmine-API-Key header; a non-success status throws RedmineException.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Redmine.Net.Api.Types;

namespace Redmine.Net.Api
{
    /// <summary>
    /// Sends file uploads and new issues to a Redmine server as XML, and raises RedmineException
    /// when a request fails or the answer is not usable.
    /// </summary>
    public class RedmineManager
    {
        private const string ApiKeyHeader = "X-Redmine-API-Key";
        private readonly string _host;
        private readonly string _apiKey;
        private readonly bool _verifyServerCert;

        /// <summary>
        /// The mimeFormat argument is ignored and requests are always XML, unlike the library,
        /// where it selects XML or JSON.
        /// </summary>
        public RedmineManager(string host, string apiKey, MimeFormat mimeFormat, bool verifyServerCert)
        {
            if (string.IsNullOrEmpty(host)) throw new ArgumentNullException("host");
            _host = host.TrimEnd('/');
            _apiKey = apiKey;
            _verifyServerCert = verifyServerCert;
        }

        /// <summary>
        /// Uploads the bytes and returns the upload with the server's token (FileName is for the
        /// caller to fill before attaching it).
        /// </summary>
        public Upload UploadFile(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            var upload = Post("/uploads.xml", "application/octet-stream", data).Root;
            var token = upload == null ? null : (string)upload.Element("token");
            if (string.IsNullOrEmpty(token))
            {
                throw new RedmineException("The server's answer to the upload has no token.", null);
            }
            return new Upload { Token = token };
        }

        /// <summary>
        /// Creates the issue on the server.
        /// </summary>
        public void CreateObject(Issue issue)
        {
            if (issue == null) throw new ArgumentNullException("issue");
            // This stub's CreateObject is not generic and returns nothing; it only checks the
            // answer's root name, unlike the library's generic CreateObject, which returns the
            // created object.
            var answer = Post("/issues.xml", "application/xml; charset=utf-8", Encoding.UTF8.GetBytes(IssueToXml(issue).ToString(SaveOptions.DisableFormatting)));
            if (answer.Root == null || answer.Root.Name != "issue")
            {
                throw new RedmineException("The server's answer is not an issue.", null);
            }
        }

        #region xml

        /// <summary>
        /// Only these fields are written, unlike the library's issue serializer, which also writes
        /// fields such as custom fields.
        /// </summary>
        private static XElement IssueToXml(Issue issue)
        {
            var root = new XElement("issue");
            AddText(root, "subject", issue.Subject);
            AddText(root, "description", issue.Description);
            AddId(root, "project_id", issue.Project);
            AddId(root, "status_id", issue.Status);
            AddId(root, "tracker_id", issue.Tracker);
            AddId(root, "priority_id", issue.Priority);
            AddId(root, "assigned_to_id", issue.AssignedTo);
            if (issue.Uploads != null && issue.Uploads.Count > 0)
            {
                var uploads = new XElement("uploads", new XAttribute("type", "array"));
                foreach (var upload in issue.Uploads)
                {
                    var element = new XElement("upload");
                    AddText(element, "token", upload.Token);
                    AddText(element, "filename", upload.FileName);
                    uploads.Add(element);
                }
                root.Add(uploads);
            }
            return root;
        }

        private static void AddText(XElement parent, string name, string value)
        {
            if (value != null)
            {
                parent.Add(new XElement(name, value));
            }
        }

        private static void AddId(XElement parent, string name, IdentifiableName value)
        {
            if (value != null)
            {
                parent.Add(new XElement(name, value.Id.ToString(CultureInfo.InvariantCulture)));
            }
        }

        #endregion

        #region http

        private XDocument Post(string path, string contentType, byte[] body)
        {
            using (var client = new RedmineWebClient { VerifyServerCert = _verifyServerCert })
            {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                if (!string.IsNullOrEmpty(_apiKey))
                {
                    client.Headers[ApiKeyHeader] = _apiKey;
                }
                byte[] answer;
                try
                {
                    answer = client.UploadData(_host + path, "POST", body);
                }
                catch (WebException e)
                {
                    var response = e.Response as HttpWebResponse;
                    throw new RedmineException(response != null
                        ? "POST " + path + " answered " + (int)response.StatusCode + " " + response.StatusDescription
                        : "POST " + path + " failed: " + e.Message, e);
                }
                try
                {
                    using (var stream = new MemoryStream(answer))
                    {
                        return XDocument.Load(stream);
                    }
                }
                catch (XmlException e)
                {
                    throw new RedmineException("The server's answer to POST " + path + " is not XML.", e);
                }
            }
        }

        #endregion
    }
}
