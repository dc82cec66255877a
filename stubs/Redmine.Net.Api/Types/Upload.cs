// Replacement for the Redmine ticket client library, which isn't served: an uploaded file, known
// by the token the server gave for it, to attach to an issue.
namespace Redmine.Net.Api.Types
{
    public class Upload
    {
        public string Token { get; set; }

        public string FileName { get; set; }
    }
}
