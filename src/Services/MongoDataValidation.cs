/*
 * Answers yes/no questions against MongoDB. It checks whether a connection document links a given
 * parent and child, and whether an entity document exists that a given user or role may update or
 * delete. Each public check builds a filter with the driver's Builders, gets the collection
 * through GetCollection, and returns true when CountDocuments finds at least one match.
 * GetCollection initializes the inherited repository and maps an entity name to a pluralized
 * collection name. Any exception, including a failed collection lookup, is logged and turned into
 * false, so false means either no match or a failed query.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Dalsalix.Ecap.Infrastructure.Repository;
using Dalsalix.Ecap.Infrastructure.Repository.Contracts;
using Dalsalix.Ecap.Logger.Contract;
using Dalsalix.SC.Ecap.MongoDb.Client.Contracts;
using Dalsalix.Ecap.Security.Claims;
using System.Collections.Generic;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Services
{
    /// <summary>
    /// Initialize and DataContext come from MongoRepository; the constructor hands the settings and
    /// security providers to the base and also keeps its own references.
    /// </summary>
    public class MongoDataValidation : MongoRepository, IMongoDataValidation
    {
        /// <summary>
        /// Every catch block writes to this logger through InfoException, so query failures are
        /// recorded at info level.
        /// </summary>
        private readonly ILog ecapLogger;
        private readonly ISecurityDataProvider securityDataProvider;
        private readonly IDbConnectionSettingsProvider dbConnectionSettingsProvider;

        public MongoDataValidation(ILog ecapLogger, IDbConnectionSettingsProvider dbConnectionSettingsProvider, ISecurityDataProvider securityDataProvider):base(dbConnectionSettingsProvider, securityDataProvider)
        {
            this.ecapLogger = ecapLogger;
            this.securityDataProvider = securityDataProvider;
            this.dbConnectionSettingsProvider = dbConnectionSettingsProvider;
        }
        /// <summary>
        /// Wraps the base Initialize; GetCollection calls it on every lookup, before reading
        /// DataContext.
        /// </summary>
        private void RepositoryInitialize()
        {
            Initialize();
        }
        /// <summary>
        /// Builds the collection name by appending "s", so "Connection" resolves to "Connections".
        /// On failure it logs and returns null. The callers then call CountDocuments on that null,
        /// and their own catch handles the resulting exception, which yields false.
        /// </summary>
        private IMongoCollection<BsonDocument> GetCollection(string entityName)
        {
            try
            {
                RepositoryInitialize();
                return DataContext.GetCollection<BsonDocument>(string.Format("{0}s", entityName), null);
            }
            catch (Exception ex)
            {
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "MongoDataValidation - GetCollection :: entityName-> " + entityName, ex);
            }

            return null;
        }

        /// <summary>
        /// True when a connection document matches the parent name and id and the child name and id
        /// exactly, and its Tags holds at least one of the given tags. When Tags is an array, In
        /// matches if any element equals any listed value. An empty tag array matches nothing, so
        /// the result is false.
        /// </summary>
        public bool IsConnectionWithTagsExists(string parentEntityName, string parentEntityId, string childEntityName, string childEntityId, string[] tag)
        {
            try
            {
                var filter = Builders<BsonDocument>.Filter.Eq("ParentEntityID", parentEntityId);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ParentEntityName", parentEntityName);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ChildEntityID", childEntityId);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ChildEntityName", childEntityName);
                filter = filter & Builders<BsonDocument>.Filter.In("Tags", tag);

                var entityCol = GetCollection("Connection");
                // Counting and comparing with zero only tests existence; for example, two matching
                // connections give a count of 2 and still return true.
                var itemFound = entityCol.CountDocuments(filter) > 0;
                return itemFound;


            }
            catch (Exception ex)
            {
                // The failure is logged and reported as false, the same answer as no match, so
                // callers cannot tell the two apart.
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "IsConnectionWithTagsExists :: parentEntityName-> " + parentEntityName + ", parentEntityId-> " + parentEntityId + " childEntityName-> " + childEntityName + ", childEntityId-> " + childEntityId + " tag -> " + tag + " ", ex);
            }

            return false;
        }

        /// <summary>
        /// Same as the tagged check but with no Tags condition, so any connection between exactly
        /// these two entities counts, whatever its tags.
        /// </summary>
        public bool IsConnectionExists(string parentEntityName, string parentEntityId, string childEntityName, string childEntityId)
        {
            try
            {
                var filter = Builders<BsonDocument>.Filter.Eq("ParentEntityID", parentEntityId);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ParentEntityName", parentEntityName);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ChildEntityID", childEntityId);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ChildEntityName", childEntityName);

                var entityCol = GetCollection("Connection");
                var itemFound = entityCol.CountDocuments(filter) > 0;
                return itemFound;


            }
            catch (Exception ex)
            {
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "IsConnectionExists :: parentEntityName-> " + parentEntityName + ", parentEntityId-> " + parentEntityId + " childEntityName-> " + childEntityName + ", childEntityId-> " + childEntityId + " ", ex);
            }

            return false;
        }
        /// <summary>
        /// Fixes the parent by name and id but leaves ChildEntityID open. It is true if the parent
        /// links to any child of the given type that carries one of the tags.
        /// </summary>
        public bool HasAChild(string parentEntityName, string parentEntityId, string childEntityName, string[] tag)
        {
            try
            {
                var filter = Builders<BsonDocument>.Filter.Eq("ParentEntityID", parentEntityId);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ParentEntityName", parentEntityName);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ChildEntityName", childEntityName);
                filter = filter & Builders<BsonDocument>.Filter.In("Tags", tag);

                var entityCol = GetCollection("Connection");
                var itemFound = entityCol.CountDocuments(filter) > 0;
                return itemFound;


            }
            catch (Exception ex)
            {
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "HasAChild :: parentEntityName-> " + parentEntityName + ", parentEntityId-> " + parentEntityId + " childEntityName-> " + childEntityName + ", tag-> " + tag + " ", ex);
            }

            return false;
        }

        /// <summary>
        /// Mirror of HasAChild: the child is fixed by name and id and the parent only by type, so a
        /// connection to any parent id of that type matches.
        /// </summary>
        public bool HasAParent(string childEntityName, string childEntityId, string parentEntityName, string[] tag)
        {
            try
            {
                var filter = Builders<BsonDocument>.Filter.Eq("ParentEntityName", parentEntityName);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ChildEntityID", childEntityId);
                filter = filter & Builders<BsonDocument>.Filter.Eq("ChildEntityName", childEntityName);
                filter = filter & Builders<BsonDocument>.Filter.In("Tags", tag);

                var entityCol = GetCollection("Connection");
                var itemFound = entityCol.CountDocuments(filter) > 0;
                return itemFound;


            }
            catch (Exception ex)
            {
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "HasAParent :: parentEntityName-> " + parentEntityName + ", childEntityId-> " + childEntityId + " childEntityName-> " + childEntityName + ", tag-> " + tag + " ", ex);
            }

            return false;
        }

        /// <summary>
        /// Looks the entity up by _id in its pluralized collection, e.g. entityname "Order"
        /// searches "Orders". The _id condition compares the string id with the stored value, so a
        /// document whose _id is stored as another BSON type, such as ObjectId, does not match.
        /// </summary>
        public bool EntityExistsWithUpdatePermission(string entityname, string id, string userId, string[] roles)
        {
            try
            {
                var itemFilter = Builders<BsonDocument>.Filter.Eq("_id", id);

                // The compound assignment ANDs the whole OR expression. The result is therefore
                // _id match AND (userId is in IdsAllowedToUpdate OR any of roles is in
                // RolesAllowedToUpdate). Example: a user absent from IdsAllowedToUpdate but
                // holding role "x", which RolesAllowedToUpdate lists, still passes.
                itemFilter &= Builders<BsonDocument>.Filter.In("IdsAllowedToUpdate", new string[] { userId}) | Builders<BsonDocument>.Filter.In("RolesAllowedToUpdate", roles);

                var entityCol = GetCollection(entityname);
                var itemFound = entityCol.CountDocuments(itemFilter) > 0;
                return itemFound;
            }
            catch (Exception ex)
            {
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "EntityExistsWithUpdatePermission :: entityname-> " + entityname + "" + ", id-> " + id + " userId-> " + userId + ", tag-> " + roles + " ", ex);
            }

            return false;

        }

        /// <summary>
        /// Delete counterpart of the update check. It uses IdsAllowedToDelete and
        /// RolesAllowedToDelete with the same grouping: the id must match and at least one
        /// permission condition must hold.
        /// </summary>
        public bool EntityExistsWithDeletePermission(string entityname, string id, string userId, string[] roles)
        {
            try
            {
                var itemFilter = Builders<BsonDocument>.Filter.Eq("_id", id);

                itemFilter &= Builders<BsonDocument>.Filter.In("IdsAllowedToDelete", new string[] { userId }) | Builders<BsonDocument>.Filter.In("RolesAllowedToDelete", roles);

                var entityCol = GetCollection(entityname);
                var itemFound = entityCol.CountDocuments(itemFilter) > 0;
                return itemFound;
            }
            catch (Exception ex)
            {
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "EntityExistsWithDeletePermission :: entityname-> " + entityname + "" + ", id-> " + id + " userId-> " + userId + ", tag-> " + roles + " ", ex);
            }

            return false;

        }

        /// <summary>
        /// Builds the same filter and returns the same result as EntityExistsWithDeletePermission,
        /// but accepts roles as any IEnumerable, which the In filter takes directly.
        /// </summary>
        public bool IsExistsAndAllowedToDelete(string entityname, string id, string userId, IEnumerable<string> roles)
        {
            try
            {
                var itemFilter = Builders<BsonDocument>.Filter.Eq("_id", id);

                itemFilter &= Builders<BsonDocument>.Filter.In("IdsAllowedToDelete", new string[] { userId }) | Builders<BsonDocument>.Filter.In("RolesAllowedToDelete", roles);

                var entityCol = GetCollection(entityname);
                var itemFound = entityCol.CountDocuments(itemFilter) > 0;
                return itemFound;
            }
            catch (Exception ex)
            {
                ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION " + "IsExistsAndAllowedToDelete :: entityname-> " + entityname + "" + ", id-> " + id + " userId-> " + userId + ", tag-> " + roles + " ", ex);
            }

            return false;
        }
    }
}
