using System.Collections.Generic;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure
{
    /// <summary>
    /// A query text read into its parts. The user id and roles, once added, restrict the filter
    /// built from it to the records that user may read.
    /// </summary>
    public class ParsedSQLQuery
    {
        public List<string> Fields { get; set; }

        public string EntityName { get; set; }

        public List<ParsedSQLFilter> Filters { get; set; }

        public string UserId { get; private set; }

        public string[] Roles { get; private set; }

        public void AddRowLevelSecurityParameters(string userId, string[] roles)
        {
            UserId = userId;
            Roles = roles;
        }
    }
}
