/*
 * Turns MongoDB query results into the JSON text of a response envelope. Each CreateJsonResponse
 * overload renders its results as a JSON array string in its own way: built by hand from
 * BsonDocuments with ItemId replacing _id, written as relaxed extended JSON from an aggregation,
 * or serialized by Json.NET from any object. Each then passes that array and the total count to
 * CreateDynamicJson, which adds StatusCode 0 and an empty ErrorMessages list. CreateErrorResponse
 * builds the failure shape, with StatusCode 1 and a single message.
 */
using System.Collections.Generic;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalsalix.SC.Ecap.MongoDb.Client.Dtos;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Helpers
{
    internal static class QueryResponseBuilder
    {
        #region Create dynamic json

        public static string CreateDynamicJson(long totalRecordCount, string resultJson)
        {
            // resultJson must be a JSON array, because JArray.Parse throws on a JSON object or
            // invalid text; an object passed to the object overload that does not serialize to an
            // array fails here.
            var responseJson = new JObject
            {
                ["StatusCode"] = 0,
                ["ErrorMessages"] = JToken.FromObject(new string[0]),
                ["TotalRecordCount"] = totalRecordCount,
                ["Results"] = JArray.Parse(resultJson)
            };

            return responseJson.ToString();
        }

        #endregion

        #region Create error response json

        public static string CreateErrorResponse(string errorMessage)
        {
            // Omits TotalRecordCount and Results, so a reader that deserializes this into
            // EcapDBQueryResponse gets 0 and null for them.
            return JsonConvert.SerializeObject(new
            {
                StatusCode = 1,
                ErrorMessages = new string[]
                {
                    errorMessage
                }
            });
        }

        #endregion

        #region Create json using Bson document

        private static string RenderJsonResultArray(IEnumerable<BsonDocument> documents)
        {
            var builder = new StringBuilder();
            builder.Append("[");

            foreach (var bsonDocument in documents)
            {
                // Throws KeyNotFoundException when a document has no _id; dropping the driver's _t
                // type discriminator and renaming _id to ItemId gives each element the shape the
                // DTOs expect.
                var convertedDocument = bsonDocument.ToDictionary();
                var documentId = convertedDocument["_id"];
                convertedDocument.Remove("_t");
                convertedDocument.Remove("_id");
                convertedDocument.Add("ItemId", documentId);

                var batchJsonString = JsonConvert.SerializeObject(convertedDocument);
                builder.Append(batchJsonString);
                builder.Append(",");
            }

            // Every document appends a trailing comma, so with one or more documents the last
            // character is a comma to drop; with no documents the builder holds only "[" and the
            // result is [].
            if (builder.Length >= 2)
            {
                builder.Remove(builder.Length - 1, 1);
            }

            builder.Append("]");

            return builder.ToString();
        }

        #endregion

        #region Create json from query result

        public static string CreateJsonResponse(long totalRecordCount, IFindFluent<BsonDocument, BsonDocument> result)
        {
            var resultJson = RenderJsonResultArray(result.ToEnumerable());

            return CreateDynamicJson(totalRecordCount, resultJson);
        }

        public static string CreateJsonResponse(long totalRecordCount, IAggregateFluent<BsonDocument> result)
        {
            // Blocks on .Result until the aggregation finishes; relaxed extended JSON keeps _id,
            // and writes an ObjectId as {"$oid": ...} rather than renaming it the way the
            // BsonDocument path does.
            var resultJson = result.ToListAsync().Result.ToJson(new JsonWriterSettings { OutputMode = JsonOutputMode.RelaxedExtendedJson });

            return CreateDynamicJson(totalRecordCount, resultJson);
        }

        public static string CreateJsonResponse(long totalRecordCount, object result)
        {
            var resultJson = JsonConvert.SerializeObject(result);
            return CreateDynamicJson(totalRecordCount, resultJson);
        }

        #endregion
    }
}
