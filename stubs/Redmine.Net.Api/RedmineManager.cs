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
    public class RedmineManager
    {
        private const string ApiKeyHeader = "X-Redmine-API-Key";

        public RedmineManager(string host, string apiKey, MimeFormat mimeFormat, bool verifyServerCert)
        {
            if (string.IsNullOrEmpty(host)) throw new ArgumentNullException("host");
            if (mimeFormat != MimeFormat.xml)
            {
                throw new NotSupportedException("Only the xml format is implemented.");
            }
            Host = host.TrimEnd('/');
            ApiKey = apiKey;
            MimeFormat = mimeFormat;
            VerifyServerCert = verifyServerCert;
        }

        public string Host { get; private set; }

        public string ApiKey { get; private set; }

        public MimeFormat MimeFormat { get; private set; }

        public bool VerifyServerCert { get; private set; }

        /// <summary>
        /// Uploads the bytes and returns the upload with the server's token (FileName and
        /// ContentType are for the caller to fill before attaching it).
        /// </summary>
        public Upload UploadFile(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            var answer = Post("/uploads.xml", "application/octet-stream", data);
            var upload = answer.Root;
            var token = upload == null ? null : (string)upload.Element("token");
            if (string.IsNullOrEmpty(token))
            {
                throw new RedmineException("The server's answer to the upload has no token.", null, null);
            }
            return new Upload
            {
                Token = token,
                ContentType = "application/octet-stream"
            };
        }

        /// <summary>
        /// Creates the object on the server and returns it as the server kept it. Only Issue is
        /// implemented.
        /// </summary>
        public T CreateObject<T>(T obj) where T : class
        {
            if (obj == null) throw new ArgumentNullException("obj");
            var issue = obj as Issue;
            if (issue == null)
            {
                throw new NotSupportedException("Only issues can be created.");
            }
            var body = Encoding.UTF8.GetBytes(IssueToXml(issue).ToString(SaveOptions.DisableFormatting));
            var answer = Post("/issues.xml", "application/xml; charset=utf-8", body);
            return (T)(object)IssueFromXml(answer.Root, issue);
        }

        #region xml

        private static XDocument IssueToXml(Issue issue)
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
                    AddText(element, "description", upload.Description);
                    AddText(element, "content_type", upload.ContentType);
                    uploads.Add(element);
                }
                root.Add(uploads);
            }
            return new XDocument(root);
        }

        /// <summary>
        /// The issue as the server answered it; what the answer lacks is taken from the one sent.
        /// </summary>
        private static Issue IssueFromXml(XElement element, Issue sent)
        {
            if (element == null || element.Name != "issue")
            {
                throw new RedmineException("The server's answer is not an issue.", null, null);
            }
            int id;
            if (!int.TryParse((string)element.Element("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                throw new RedmineException("The server's answer has no issue id.", null, null);
            }
            return new Issue
            {
                Id = id,
                Subject = (string)element.Element("subject") ?? sent.Subject,
                Description = (string)element.Element("description") ?? sent.Description,
                Project = ReadName(element.Element("project"), sent.Project),
                Status = ReadName(element.Element("status"), sent.Status),
                Tracker = ReadName(element.Element("tracker"), sent.Tracker),
                Priority = ReadName(element.Element("priority"), sent.Priority),
                AssignedTo = ReadName(element.Element("assigned_to"), sent.AssignedTo),
                Uploads = sent.Uploads
            };
        }

        /// <summary>
        /// Redmine writes references as &lt;project id="1" name="..."/&gt;; without one (or without
        /// its name, for the same id) the sent reference stands.
        /// </summary>
        private static IdentifiableName ReadName(XElement element, IdentifiableName sent)
        {
            if (element == null) return sent;
            int id;
            if (!int.TryParse((string)element.Attribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                return sent;
            }
            var name = (string)element.Attribute("name");
            if (name == null && sent != null && sent.Id == id)
            {
                name = sent.Name;
            }
            return new IdentifiableName
            {
                Id = id,
                Name = name
            };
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
            using (var client = new RedmineWebClient { VerifyServerCert = VerifyServerCert })
            {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                if (!string.IsNullOrEmpty(ApiKey))
                {
                    client.Headers[ApiKeyHeader] = ApiKey;
                }
                byte[] answer;
                try
                {
                    answer = client.UploadData(Host + path, "POST", body);
                }
                catch (WebException e)
                {
                    var response = e.Response as HttpWebResponse;
                    if (response != null)
                    {
                        throw new RedmineException(
                            "POST " + path + " answered " + (int)response.StatusCode + " " + response.StatusDescription,
                            response.StatusCode, e);
                    }
                    throw new RedmineException("POST " + path + " failed: " + e.Message, null, e);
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
                    throw new RedmineException("The server's answer to POST " + path + " is not XML.", null, e);
                }
            }
        }

        #endregion
    }
}
