/*
 * Builds MongoDB equality filters on the _id field of untyped BsonDocument collections, either
 * from an id string or from an object's ItemId property, which is read by reflection.
 */
using System;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Helpers
{
    public class DataHelpers
    {
        /// <summary>
        /// Produces the same filter as CreateDocumentIdFilter(string).
        /// </summary>
        [Obsolete("Use CreateDocumentIdFilter method")]
        public static FilterDefinition<BsonDocument> CreateIdFilter(string entityId)
        {
            return Builders<BsonDocument>.Filter.Eq("_id", entityId);
        }

        public static FilterDefinition<BsonDocument> CreateDocumentIdFilter(string entityId)
        {
            return Builders<BsonDocument>.Filter.Eq("_id", entityId);
        }

        public static FilterDefinition<BsonDocument> CreateDocumentIdFilter(object entityObject)
        {
            return Builders<BsonDocument>.Filter.Eq("_id", GetObjectId(entityObject));
        }

        /// <summary>
        /// Returns null when the object's type has no ItemId property, which gives an _id equals
        /// null filter; an ItemId holding a non-string value makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static string GetObjectId(object @object)
        {
            return (string)@object.GetType().GetProperty("ItemId")?.GetValue(@object);
        }
    }
}
