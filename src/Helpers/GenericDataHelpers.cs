/*
 * Typed counterpart of DataHelpers for collections of T: builds _id equality filters from an id
 * string or from an object's ItemId read by reflection, and builds an increment update.
 */
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Helpers
{
    internal class GenericDataHelpers<T>
    {
        public static FilterDefinition<T> CreateDocumentIdFilter(string entityId)
        {
            return Builders<T>.Filter.Eq("_id", entityId);
        }

        public static FilterDefinition<T> CreateDocumentIdFilter(object entityObject)
        {
            return Builders<T>.Filter.Eq("_id", GetObjectId(entityObject));
        }

        public static string GetObjectId(object @object)
        {
            return (string)@object.GetType().GetProperty("ItemId")?.GetValue(@object);
        }

        /// <summary>
        /// Builds a $inc update that adds value to field, so value 1 turns 4 into 5, and a missing
        /// field is set to value; which document changes depends on the filter the caller pairs
        /// with it.
        /// </summary>
        public static UpdateDefinition<T> IncrementIdFilter(string field, string entityId, int value)
        {
            return Builders<T>.Update.Inc(field, value);
        }
    }
}
