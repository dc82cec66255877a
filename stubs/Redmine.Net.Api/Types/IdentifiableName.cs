// Replacement for the Redmine ticket client library, which isn't served: a reference to a Redmine
// object by id (and name).
namespace Redmine.Net.Api.Types
{
    public class IdentifiableName
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
