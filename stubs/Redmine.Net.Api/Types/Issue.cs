// Replacement for the Redmine ticket client library, which isn't served: an issue (ticket).
using System.Collections.Generic;

namespace Redmine.Net.Api.Types
{
    public class Issue
    {
        public string Subject { get; set; }

        public string Description { get; set; }

        public IdentifiableName Project { get; set; }

        public IdentifiableName Status { get; set; }

        public IdentifiableName Tracker { get; set; }

        public IdentifiableName Priority { get; set; }

        public IdentifiableName AssignedTo { get; set; }

        /// <summary>
        /// Files to attach when the issue is created.
        /// </summary>
        public IList<Upload> Uploads { get; set; }
    }
}
