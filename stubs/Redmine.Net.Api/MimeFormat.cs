// Replacement for the Redmine ticket client library, which isn't served: only what the developer
// page uses (upload a file, create an issue) over Redmine's REST API in XML.
namespace Redmine.Net.Api
{
    public enum MimeFormat
    {
        xml,
        json
    }
}
