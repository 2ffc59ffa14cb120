using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using MongoDB.Bson;
using MongoDB.Driver;
using Dalsalix.SC.Ecap.MongoDb.Client.Dtos;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure
{
    public static class FilterBuilder
    {
        /// <summary>
        /// Builds the driver filter of a parsed query: each condition on a property of the entity
        /// type (ItemId stands for _id), its value converted to that property's type, all joined
        /// with and, and with the row-level read rule of the user id and roles the query carries.
        /// Returns false, with a message, when a property or a value does not fit the entity type.
        /// </summary>
        public static bool TrySQLParsedFilterBuild(Type entityType, ParsedSQLQuery query, out string errorMessage, out FilterDefinition<BsonDocument> filter)
        {
            var builder = Builders<BsonDocument>.Filter;
            var conditions = new List<FilterDefinition<BsonDocument>>();
            errorMessage = null;
            filter = null;

            foreach (var parsedFilter in query.Filters)
            {
                var property = entityType.GetProperty(parsedFilter.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    errorMessage = $"{entityType.Name} has no property {parsedFilter.PropertyName}";
                    return false;
                }

                var text = parsedFilter.Values[0].Value;
                BsonValue value;
                try
                {
                    value = BsonValue.Create(TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text));
                }
                catch (Exception)
                {
                    errorMessage = $"The value '{text}' does not convert to the {property.PropertyType.Name} of {property.Name}";
                    return false;
                }

                var field = property.Name == "ItemId" ? "_id" : property.Name;
                conditions.Add(parsedFilter.Operator switch
                {
                    Operators.Ne => builder.Ne(field, value),
                    Operators.Gt => builder.Gt(field, value),
                    Operators.Gte => builder.Gte(field, value),
                    Operators.Lt => builder.Lt(field, value),
                    Operators.Lte => builder.Lte(field, value),
                    _ => builder.Eq(field, value)
                });
            }

            conditions.Add(RowLevelReadFilter(query.UserId, query.Roles));
            filter = builder.And(conditions);
            return true;
        }

        /// <summary>
        /// A record may be read when its IdsAllowedToRead holds the user id or its
        /// RolesAllowedToRead shares one of the roles.
        /// </summary>
        internal static FilterDefinition<BsonDocument> RowLevelReadFilter(string userId, IEnumerable<string> roles)
        {
            var builder = Builders<BsonDocument>.Filter;
            return builder.In("IdsAllowedToRead", new[] { userId }) | builder.In("RolesAllowedToRead", roles);
        }
    }
}
