/*
 * Declares an aggregation contract over MongoDB documents, filtered either by a driver
 * FilterDefinition over BsonDocument or by a filter query string. Distinct count, sum and average
 * each come in four overloads: one field yields a double, and a list of fields yields a
 * string-keyed dictionary of doubles. Each method takes a useImpersonation flag that defaults to
 * false.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Contracts
{
    public interface IMongoAggregateService
    {
        /// <summary>
        /// T appears in no parameter, so callers must name it explicitly, as in
        /// GetDistinctCount&lt;SomeType&gt;(filter, field).
        /// </summary>
        double GetDistinctCount<T>(FilterDefinition<BsonDocument> filter, string aggregateField,
            bool useImpersonation = false);

        Dictionary<string, double> GetDistinctCount<T>(FilterDefinition<BsonDocument> filter,
            List<string> aggregateFields, bool useImpersonation = false);

        /// <summary>
        /// The string-filter single-field overloads call the field aggregateFieldName, not
        /// aggregateField, which matters for named-argument calls.
        /// </summary>
        double GetDistinctCount<T>(string filterQuery, string aggregateFieldName, bool useImpersonation = false);

        Dictionary<string, double> GetDistinctCount<T>(string filterQuery, List<string> aggregateFields,
            bool useImpersonation = false);

        double GetAggregateSum<T>(FilterDefinition<BsonDocument> filter, string aggregateField,
            bool useImpersonation = false);

        Dictionary<string, double> GetAggregateSum<T>(FilterDefinition<BsonDocument> filter,
            List<string> aggregateFields, bool useImpersonation = false);

        double GetAggregateSum<T>(string filterQuery, string aggregateFieldName, bool useImpersonation = false);

        Dictionary<string, double> GetAggregateSum<T>(string filterQuery, List<string> aggregateFields,
            bool useImpersonation = false);

        double GetAverage<T>(FilterDefinition<BsonDocument> filter, string aggregateField,
            bool useImpersonation = false);

        Dictionary<string, double> GetAverage<T>(FilterDefinition<BsonDocument> filter,
            List<string> aggregateFields, bool useImpersonation = false);

        double GetAverage<T>(string filterQuery, string aggregateFieldName, bool useImpersonation = false);

        Dictionary<string, double> GetAverage<T>(string filterQuery, List<string> aggregateFields,
            bool useImpersonation = false);
    }
}
