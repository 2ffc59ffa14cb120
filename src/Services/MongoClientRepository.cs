/*
 * Keeps entities as BSON documents in the current tenant's database, one collection per entity
 * named with an s appended. Each collection lookup runs the base Initialize first, so the tenant
 * and its database come from the auth data at that moment. Insert moves ItemId into _id, and
 * Update and Delete match one document by id. Reads AND the id with the row-level read rule and an
 * optional tag condition, then convert the first match back to the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Dalsalix.AppSuite.DataDefination.Core;
using Dalsalix.Ecap.Infrastructure.Repository;
using Dalsalix.Ecap.Infrastructure.Repository.Contracts;
using Dalsalix.Ecap.Security.Claims;
using Dalsalix.SC.Ecap.MongoDb.Client.Contracts;
using Dalsalix.SC.Ecap.MongoDb.Client.Helpers;
using Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Services
{
    /// <summary>
    /// Reads and writes the current tenant's entities. Each entity lives in the collection named
    /// after it with an "s" appended, its ItemId stored as _id.
    /// </summary>
    public class MongoClientRepository : MongoRepository, IMongoClientRepository
    {
        private readonly ISecurityDataProvider securityDataProvider;

        public MongoClientRepository(IDbConnectionSettingsProvider dbConnectionSettingsProvider, ISecurityDataProvider securityDataProvider) : base(dbConnectionSettingsProvider, securityDataProvider)
        {
            this.securityDataProvider = securityDataProvider;
        }

        public IMongoCollection<T> GetCollection<T>()
        {
            // Resolves the tenant again on each call, so DataContext follows whatever the auth
            // data says now.
            Initialize();
            return DataContext.GetCollection<T>(string.Format("{0}s", typeof(T).Name));
        }

        public IMongoCollection<BsonDocument> GetCollection(string entityName)
        {
            Initialize();
            return DataContext.GetCollection<BsonDocument>(string.Format("{0}s", entityName));
        }

        public Task Insert(string entity, object primaryEntity)
        {
            var document = primaryEntity.ToBsonDocument(primaryEntity.GetType());
            // The id goes first as _id instead of ItemId; a second insert of the same id fails
            // when the caller awaits the returned task.
            document.Remove("ItemId");
            document.InsertAt(0, new BsonElement("_id", BsonValue.Create(DataHelpers.GetObjectId(primaryEntity))));
            return GetCollection(entity).InsertOneAsync(document);
        }

        public Task Update(string entityName, string itemId, Dictionary<string, object> updates)
        {
            // Each entry becomes a $set on that field, and fields not named keep their values;
            // setting Status leaves Amount unchanged.
            var update = Builders<BsonDocument>.Update.Combine(updates.Select(field => Builders<BsonDocument>.Update.Set(field.Key, BsonValue.Create(field.Value))));
            return GetCollection(entityName).UpdateOneAsync(DataHelpers.CreateDocumentIdFilter(itemId), update);
        }

        public Task Delete(string entity, object entityPayload)
        {
            return GetCollection(entity).DeleteOneAsync(DataHelpers.CreateDocumentIdFilter(entityPayload));
        }

        public IEntity GetEntityDetials<T>(string itemId, bool useImpersonation = true)
        {
            return GetEntityDetials(typeof(T), typeof(T).Name, itemId, null, useImpersonation);
        }

        public IEntity GetEntityDetials(Type type, string entityName, string itemId, bool useImpersonation = true)
        {
            return GetEntityDetials(type, entityName, itemId, null, useImpersonation);
        }

        public IEntity GetEntityDetials<T>(string itemId, List<string> tagNames, bool useImpersonation = true)
        {
            return GetEntityDetials(typeof(T), typeof(T).Name, itemId, tagNames, useImpersonation);
        }

        /// <summary>
        /// The entity with this id that the current user may read, and with tagNames, that holds
        /// one of those tags; null where none matches. Impersonation lets admin's records be read.
        /// </summary>
        public IEntity GetEntityDetials(Type type, string entityName, string itemId, List<string> tagNames, bool useImpersonation = true)
        {
            var authData = securityDataProvider.GetAuthData();
            if (useImpersonation)
            {
                // SecurityDataProvider returns a new role list on each call, so this added admin
                // role lasts only for this read.
                authData.Roles.Add("admin");
            }

            // For id o1 and user u1 with sales, this matches when _id is o1 and either
            // IdsAllowedToRead holds u1 or RolesAllowedToRead holds sales.
            var filter = DataHelpers.CreateDocumentIdFilter(itemId) & FilterBuilder.RowLevelReadFilter(authData.UserId, authData.Roles);
            if (tagNames != null)
            {
                // Matches when Tags holds any one of the names: [late, urgent] finds a record
                // tagged urgent, while [late] alone does not.
                filter &= Builders<BsonDocument>.Filter.In("Tags", tagNames);
            }

            var response = QueryResponseBuilder.CreateJsonResponse(1, GetCollection(entityName).Find(filter).Limit(1));
            // An empty Results array makes FirstOrDefault null, and the null-conditional carries
            // that through as a null entity.
            return (IEntity)JObject.Parse(response)["Results"].FirstOrDefault()?.ToObject(type);
        }
    }
}
