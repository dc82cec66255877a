// Replacement for the Redmine ticket client library, which isn't served: the format of the REST
// calls (the developer page uses xml).
namespace Redmine.Net.Api
{
    public enum MimeFormat
    {
        xml
    }
}
