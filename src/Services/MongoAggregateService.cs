/*
 * Computes MongoDB $sum or $avg totals over one or more fields of a collection, limited to
 * documents the current user may read. Every public overload passes its work to one of two private
 * GetAggregateSumOrAverage methods. One takes a SQL-like string that is parsed into a BSON filter
 * carrying row-level security. The other takes a ready FilterDefinition and adds the row-level
 * clause itself. Both read identity from securityDataProvider, refuse an empty tenant id, run a
 * single $match then $group pipeline through repository, and turn the first group into a
 * field-to-double dictionary, or null on failure or no match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using Dalsalix.Ecap.Infrastructure.Repository.Contracts;
using Dalsalix.Ecap.Logger.Contract;
using Dalsalix.Ecap.Security.Claims;
using Dalsalix.SC.Ecap.MongoDb.Client.Contracts;
using Dalsalix.SC.Ecap.MongoDb.Client.Helpers;
using Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Services
{
    /// <summary>
    /// Holds only its three injected collaborators, and every call asks securityDataProvider for
    /// auth data, so results depend on the security context at call time.
    /// </summary>
    public class MongoAggregateService: IMongoAggregateService
    {
        /// <summary>
        /// Errors caught in the private methods are recorded here and not rethrown.
        /// </summary>
        private readonly ILog ecapLogger;
        /// <summary>
        /// Resolves collections by name: the SQL path uses the parsed entity name, and the filter
        /// path uses typeof(T).Name.
        /// </summary>
        private readonly IMongoClientRepository repository;
        /// <summary>
        /// Supplies the tenant id, user id and roles used by every aggregation.
        /// </summary>
        private readonly ISecurityDataProvider securityDataProvider;

        public MongoAggregateService(ILog ecapLogger, IMongoClientRepository repository, ISecurityDataProvider securityDataProvider)
        {
            this.ecapLogger = ecapLogger;
            this.repository = repository;
            this.securityDataProvider = securityDataProvider;
        }

        /// <summary>
        /// Sends $sum, so the result equals GetAggregateSum for the same arguments; it is 0 when
        /// the private method returns null (empty tenant, no matching document, or a caught error).
        /// </summary>
        public double GetDistinctCount<T>(FilterDefinition<BsonDocument> filter, string aggregateField, bool useImpersonation = false)
        {
            var aggregateDict = GetAggregateSumOrAverage<T>(filter, new List<string> { aggregateField }, "$sum", useImpersonation);
            return aggregateDict != null ? aggregateDict[aggregateField] : 0;
        }

        /// <summary>
        /// List form; callers get null rather than an empty dictionary when nothing matched.
        /// </summary>
        public Dictionary<string, double> GetDistinctCount<T>(FilterDefinition<BsonDocument> filter, List<string> aggregateFields, bool useImpersonation = false)
        {
            return GetAggregateSumOrAverage<T>(filter, aggregateFields, "$sum", useImpersonation);
        }

        /// <summary>
        /// String-query form; the parsed filterQuery, not T's name, decides which collection is
        /// read.
        /// </summary>
        public double GetDistinctCount<T>(string filterQuery, string aggregateFieldName, bool useImpersonation = false)
        {
            var aggregateDict = GetAggregateSumOrAverage<T>(filterQuery, new List<string> { aggregateFieldName }, "$sum", useImpersonation);
            return aggregateDict != null ? aggregateDict[aggregateFieldName] : 0;
        }

        public Dictionary<string, double> GetDistinctCount<T>(string filterQuery, List<string> aggregateFields, bool useImpersonation = false)
        {
            return GetAggregateSumOrAverage<T>(filterQuery, aggregateFields, "$sum", useImpersonation);
        }

        /// <summary>
        /// Gives 0 when nothing matches, because $group over zero documents emits no group and the
        /// private method then returns null.
        /// </summary>
        public double GetAggregateSum<T>(FilterDefinition<BsonDocument> filter, string aggregateField, bool useImpersonation = false)
        {
            var aggregateDict = GetAggregateSumOrAverage<T>(filter, new List<string> { aggregateField }, "$sum", useImpersonation);

            return aggregateDict != null ? aggregateDict[aggregateField] : 0;
        }

        public Dictionary<string, double> GetAggregateSum<T>(FilterDefinition<BsonDocument> filter, List<string> aggregateFields, bool useImpersonation = false)
        {
            return GetAggregateSumOrAverage<T>(filter, aggregateFields, "$sum", useImpersonation);
        }

        public double GetAggregateSum<T>(string filterQuery, string aggregateFieldName, bool useImpersonation = false)
        {
            var aggregateDict = GetAggregateSumOrAverage<T>(filterQuery, new List<string> { aggregateFieldName }, "$sum", useImpersonation);
            return aggregateDict != null ? aggregateDict[aggregateFieldName] : 0;
        }

        public Dictionary<string, double> GetAggregateSum<T>(string filterQuery, List<string> aggregateFields, bool useImpersonation = false)
        {
            return GetAggregateSumOrAverage<T>(filterQuery, aggregateFields, "$sum", useImpersonation);
        }

        /// <summary>
        /// Passes $avg; any operator string other than the exact $sum would be treated as $avg
        /// anyway.
        /// </summary>
        public double GetAverage<T>(FilterDefinition<BsonDocument> filter, string aggregateField, bool useImpersonation = false)
        {
            var aggregateDict = GetAggregateSumOrAverage<T>(filter, new List<string> { aggregateField }, "$avg", useImpersonation);
            return aggregateDict != null ? aggregateDict[aggregateField] : 0;
        }

        public Dictionary<string, double> GetAverage<T>(FilterDefinition<BsonDocument> filter, List<string> aggregateFields, bool useImpersonation = false)
        {
            return GetAggregateSumOrAverage<T>(filter, aggregateFields, "$avg", useImpersonation);
        }

        public double GetAverage<T>(string filterQuery, string aggregateFieldName, bool useImpersonation = false)
        {
            var aggregateDict = GetAggregateSumOrAverage<T>(filterQuery, new List<string> { aggregateFieldName }, "$avg", useImpersonation);

            return aggregateDict != null ? aggregateDict[aggregateFieldName] : 0;
        }

        public Dictionary<string, double> GetAverage<T>(string filterQuery, List<string> aggregateFields, bool useImpersonation = false)
        {
            return GetAggregateSumOrAverage<T>(filterQuery, aggregateFields, "$avg", useImpersonation);
        }

        /// <summary>
        /// SQL path: parses filterQuery, attaches the user id and roles for row-level security,
        /// lets FilterBuilder build a BSON filter, then runs $match and $group. Returns null for an
        /// empty tenant, an invalid or field-less query, no matching documents, or any exception
        /// inside the try.
        /// </summary>
        private Dictionary<string, double> GetAggregateSumOrAverage<T>(string filterQuery, List<string> aggregateFields, string aggregateSumOrAverage = "$sum", bool useImpersonation = false)
        {
            // Called outside the try, so an exception from GetAuthData reaches the caller instead
            // of being logged and turned into null.
            var authData = securityDataProvider.GetAuthData();
            var tenantId = authData.TenantId;

            try
            {
                // An empty tenant id means no usable database context; the throw is caught below,
                // logged again, and the method returns null.
                if (tenantId == Guid.Empty)
                {
                    this.ecapLogger.Info("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] FAIL " + "GetAggregateSumOrAverage By SQL Query (Invalid DB Context) :: " + $"filterQuery -> {filterQuery} useImpersonation -> {useImpersonation} " + $"{LogHelpers.JsonToString(nameof(authData), authData)}");
                    throw new Exception("Invalid DB Context");
                }

                // Adds admin to the Roles list of the returned auth data before it feeds row-level
                // security, widening what the query may read; a null Roles list throws here and
                // ends in null.
                if (useImpersonation)
                {
                    authData.Roles.Add("admin");
                }

                // to select sum or avg aggregate operation
                if (aggregateSumOrAverage == null || !aggregateSumOrAverage.Equals("$sum"))
                {
                    // Anything but the exact, case-sensitive $sum becomes $avg, including null;
                    // for example "$SUM" or "$max" both average.
                    aggregateSumOrAverage = "$avg";
                }

                // The parsed query supplies the collection name (EntityName) and the Fields list
                // checked below.
                var filteredSQLQuery = GetFilteredSQLQuery.GetParsedSQLQuery<T>(filterQuery);
                // Must come before FilterBuilder so the user and role parameters are part of the
                // query it converts.
                filteredSQLQuery.AddRowLevelSecurityParameters(authData.UserId.ToString(), authData.Roles.ToArray());
                var entityType = GetFilteredSQLQuery.GetEntityType<T>();

                // isValid gates execution, while errorMessage is logged whenever present, even
                // when isValid is true.
                var isValid = FilterBuilder.TrySQLParsedFilterBuild(entityType, filteredSQLQuery, out var errorMessage, out var bsonQuery);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    this.ecapLogger.Info("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] INFO  GetAggregateSumOrAverage By SQL Query :: " + $"{LogHelpers.JsonToString(nameof(authData), authData)}" + $"errorMessage -> {errorMessage}");
                }

                // to proceed
                if (isValid && filteredSQLQuery.Fields != null && filteredSQLQuery.Fields.Any())
                {
                    // merger data
                    List<BsonElement> aggregateEles = new List<BsonElement> { new BsonElement("_id", "$default") };
                    // Builds one group field per requested field, e.g. ["price","qty"] with $sum
                    // gives { _id: "$default", price: { $sum: "$price" }, qty: { $sum: "$qty" } };
                    // _id is the value of a field named default, so documents lacking it share one
                    // null-keyed group.
                    foreach (string mergedFieldName in aggregateFields)
                    {
                        BsonElement eachEle = new BsonElement(mergedFieldName, new BsonDocument(new BsonElement(aggregateSumOrAverage, $"${mergedFieldName}")));
                        aggregateEles.Add(eachEle);
                    }

                    // create bson document
                    BsonDocument mongoDocument = new BsonDocument(aggregateEles);

                    // A null filter from FilterBuilder becomes an empty match over the whole
                    // collection.
                    bsonQuery ??= new BsonDocumentFilterDefinition<BsonDocument>(new BsonDocument());
                    // Built only for the log line; the same pipeline is built again and executed
                    // by ToList below.
                    var logFilter = repository.GetCollection(filteredSQLQuery.EntityName).Aggregate().Match(bsonQuery).Group(mongoDocument);
                    this.ecapLogger.Info("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] INFO  GetAggregateSumOrAverage By SQL Query :: " + $"aggregateSumOrAverage type -> {aggregateSumOrAverage}" + $"logFilter type -> {logFilter.ToString()}" + $"{LogHelpers.JsonToString(nameof(authData), authData)}");

                    // database initialization and full document fetching from collection
                    List<BsonDocument> allDocuments = repository.GetCollection(filteredSQLQuery.EntityName).Aggregate().Match(bsonQuery).Group(mongoDocument).ToList();

                    // for handling sum or avg of each field separately and store them
                    if (allDocuments?.Count > 0 && allDocuments[0] != null)
                    {
                        // Only the first group is read; documents with different default values
                        // yield one group each, and the rest are ignored.
                        BsonDocument eachDocument = allDocuments[0];
                        Dictionary<string, double> aggregateSumOfFields = new Dictionary<string, double>();

                        foreach (string eachField in aggregateFields)
                        {
                            if (!string.IsNullOrEmpty(eachField) && eachDocument[eachField] != null)
                            {
                                // The BsonValue text is parsed with the invariant culture, so
                                // Int32 5 becomes 5.0 and 12.5 stays 12.5; text that is not a
                                // number makes Parse throw, and a repeated field name makes Add
                                // throw, both ending in null.
                                aggregateSumOfFields.Add(eachField, double.Parse((eachDocument[eachField]).ToString(), CultureInfo.InvariantCulture));
                            }
                        }

                        // return sum or avg of each field
                        return aggregateSumOfFields;
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs and swallows the failure; control falls through to the final return null.
                this.ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION  " + "GetAggregateSumOrAverage By SQL Query :: " + $"{LogHelpers.JsonToString(nameof(authData), authData)}", exception);
            }

            // Also reached when the query was invalid, had no fields, or matched no documents.
            return null;
        }

        /// <summary>
        /// Filter path: the collection is typeof(T).Name, and the row-level clause is built here
        /// from user id and roles, then ANDed with the caller's filter.
        /// </summary>
        private Dictionary<string, double> GetAggregateSumOrAverage<T>(FilterDefinition<BsonDocument> filter, List<string> aggregateFields, string aggregateSumOrAverage = "$sum", bool useImpersonation = false)
        {
            // Uses the short type name, so T = Invoice reads the collection "Invoice".
            var entityName = typeof(T).Name;
            var authData = securityDataProvider.GetAuthData();
            var userId = authData.UserId;
            var tenantId = authData.TenantId;
            // roles refers to authData.Roles, so adding admin below changes that list too; when it
            // is null, impersonation creates a new local list and authData stays unchanged.
            var roles = authData.Roles;

            try
            {
                if (tenantId == Guid.Empty)
                {
                    this.ecapLogger.Info("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] FAIL " + "GetAggregateSumOrAverage By Filter (Invalid DB Context) :: " + $"entityName -> {entityName} useImpersonation -> {useImpersonation} " + $"{LogHelpers.JsonToString(nameof(authData), authData)}");
                    throw new Exception("Invalid DB Context");
                }

                if (useImpersonation)
                {
                    if (roles != null)
                    {
                        roles.Add("admin");
                    }
                    else
                    {
                        roles = new List<string> { "admin" };
                    }
                }

                // to select sum or avg aggregate operation
                if (aggregateSumOrAverage == null || !aggregateSumOrAverage.Equals("$sum"))
                {
                    // Same normalization as the SQL path: only the exact $sum survives.
                    aggregateSumOrAverage = "$avg";
                }

                // merger data
                List<BsonElement> aggregateEles = new List<BsonElement> { new BsonElement("_id", "$default") };
                // Same group shape as the SQL path: one output field per requested field,
                // aggregated under the chosen operator.
                foreach (var mergedFieldName in aggregateFields)
                {
                    BsonElement eachEle = new BsonElement(mergedFieldName,
                        new BsonDocument(new BsonElement(aggregateSumOrAverage, $"${mergedFieldName}")));
                    aggregateEles.Add(eachEle);
                }

                // create bson document
                BsonDocument mongoDocument = new BsonDocument(aggregateEles);

                // A null filter becomes an empty one, so the match reduces to the row-level clause
                // alone.
                filter ??= new BsonDocumentFilterDefinition<BsonDocument>(new BsonDocument());
                FilterDefinition<BsonDocument> rowLevelFilter = null;
                var builder = Builders<BsonDocument>.Filter;
                if (!string.IsNullOrEmpty(userId.ToString()) && roles != null)
                {
                    // A document is readable when IdsAllowedToRead holds the user id text or
                    // RolesAllowedToRead holds any listed role; In on an array field matches when
                    // any element is in the given values.
                    rowLevelFilter = builder.In("IdsAllowedToRead", new[] { userId.ToString() }) | builder.In("RolesAllowedToRead", roles);
                }
                else if (!string.IsNullOrEmpty(userId.ToString()))
                {
                    // With no role list, only the user id check applies.
                    rowLevelFilter = builder.In("IdsAllowedToRead", new[] { userId.ToString() });
                }
                else if (roles != null)
                {
                    // With empty user id text, only the role check applies.
                    rowLevelFilter = builder.In("RolesAllowedToRead", roles);
                }

                // to create row level + given filter together
                rowLevelFilter &= filter;

                // Built only for logging; the combined filter and group are rebuilt and executed
                // by ToList below.
                var logFilter = repository.GetCollection(entityName).Aggregate().Match(rowLevelFilter).Group(mongoDocument);
                this.ecapLogger.Info("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] INFO  GetAggregateSumOrAverage By Filter  :: " + $"aggregateSumOrAverage type -> {aggregateSumOrAverage}" + $"logFilter type -> {logFilter.ToString()}" + $"{LogHelpers.JsonToString(nameof(authData), authData)}");

                // database initialization and full document fetching from collection
                List<BsonDocument> allDocuments = repository.GetCollection(entityName).Aggregate().Match(rowLevelFilter).Group(mongoDocument).ToList();

                // for handling sum or avg of each field separately and store them
                if (allDocuments?.Count > 0 && allDocuments[0] != null)
                {
                    // As in the SQL path, only the first group is read.
                    BsonDocument eachDocument = allDocuments[0];
                    Dictionary<string, double> aggregateSumOfFields = new Dictionary<string, double>();

                    foreach (string eachField in aggregateFields)
                    {
                        if (!string.IsNullOrEmpty(eachField) && eachDocument[eachField] != null)
                        {
                            // Same invariant-culture parse; a repeated name in aggregateFields
                            // fails at Dictionary.Add at the latest, and the catch turns that into
                            // null.
                            aggregateSumOfFields.Add(eachField, double.Parse((eachDocument[eachField]).ToString(), CultureInfo.InvariantCulture));
                        }
                    }

                    // return sum or avg of each field
                    return aggregateSumOfFields;
                }
            }
            catch (Exception exception)
            {
                this.ecapLogger.InfoException("[Log Form Dalsalix.SC.Ecap.MongoDb.Client lib] EXCEPTION  " + "GetAggregateSumOrAverage By Filter  :: " + $"{LogHelpers.JsonToString(nameof(authData), authData)}", exception);
                // Returns null directly after logging; the final return covers an aggregation that
                // produced no group.
                return null;
            }

            return null;
        }
    }
}
