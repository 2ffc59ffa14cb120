/*
 * Declares a repository contract, extending IRepository, that exposes typed and BsonDocument
 * MongoDB collections and insert, update and delete by entity name. It also looks up a single
 * entity by id and returns it as IEntity. Lookups accept optional tag name lists and default
 * useImpersonation to true, unlike the aggregate contract.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Dalsalix.AppSuite.DataDefination.Core;
using Dalsalix.Ecap.Infrastructure.Repository.Contracts;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Contracts
{
    public interface IMongoClientRepository : IRepository
    {
        IMongoCollection<T> GetCollection<T>();
        IMongoCollection<BsonDocument> GetCollection(string entityName);
        Task Insert(string entity, object primaryEntity);
        /// <summary>
        /// Changes for one item id arrive as a string-keyed dictionary of values.
        /// </summary>
        Task Update(string entityName, string itemId, Dictionary<string, object> updates);
        Task Delete(string entity, object entityPayload);
        IEntity GetEntityDetials<T>(string itemId, bool useImpersonation = true);
        IEntity GetEntityDetials(System.Type type, string entityName, string itemId, bool useImpersonation = true);
        IEntity GetEntityDetials<T>(string itemId, List<string> tagNames, bool useImpersonation = true);

        IEntity GetEntityDetials(System.Type type, string entityName, string itemId, List<string> tagNames,
            bool useImpersonation = true);
    }
}
