/*
 * Declares yes/no checks over stored entities. They test whether a parent–child connection exists,
 * optionally restricted by tags, whether an entity has a child or parent, and whether it exists
 * with update or delete permission for a user and roles.
 */
using System.Collections.Generic;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Contracts
{
    public interface IMongoDataValidation
    {
        bool IsConnectionWithTagsExists(string parentEntityName, string parentEntityId, string childEntityName, string childEntityId, string[] tag);

        bool IsConnectionExists(string parentEntityName, string parentEntityId, string childEntityName, string childEntityId);

        bool HasAChild(string parentEntityName, string parentEntityId, string childEntityName, string[] tag);

        bool HasAParent(string childEntityName, string childEntityId, string parentEntityName, string[] tag);

        bool EntityExistsWithUpdatePermission(string entityname, string id, string userId, string[] roles);

        bool EntityExistsWithDeletePermission(string entityname, string id, string userId, string[] roles);

        /// <summary>
        /// Unlike the two permission checks above, roles here is an IEnumerable rather than an
        /// array.
        /// </summary>
        bool IsExistsAndAllowedToDelete(string entityname, string id, string userId, IEnumerable<string> roles);
    }
}
