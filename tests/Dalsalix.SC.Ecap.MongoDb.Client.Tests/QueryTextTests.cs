/*
 * Turns query texts into driver filters against Order for u1 with sales. It checks
 * case-insensitive names, ItemId as _id and typed values, plus the refusals and the exception.
 */
using System;
using Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using Xunit;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Tests
{
    public class QueryTextTests
    {
        private static bool Build(string text, out string errorMessage, out FilterDefinition<BsonDocument> filter)
        {
            var query = GetFilteredSQLQuery.GetParsedSQLQuery<Order>(text);
            // Must come before the build, which appends the read rule from the query's user id and
            // roles.
            query.AddRowLevelSecurityParameters("u1", new[] { "sales" });
            return FilterBuilder.TrySQLParsedFilterBuild(GetFilteredSQLQuery.GetEntityType<Order>(), query, out errorMessage, out filter);
        }

        [Fact]
        public void ConditionsAreMatchedOnTheEntitysPropertiesWithItemIdAsId()
        {
            // itemid and amount match with case ignored. 'o 1' keeps its space inside the quotes,
            // and 5 is converted to the double of Amount.
            Assert.True(Build("SELECT Amount FROM Order WHERE itemid = 'o 1' AND amount >= 5", out _, out var filter));

            var rendered = filter.Render(new RenderArgs<BsonDocument>(BsonDocumentSerializer.Instance, BsonSerializer.SerializerRegistry));
            Assert.Equal("o 1", rendered["_id"].AsString);
            Assert.Equal(5.0, rendered["Amount"]["$gte"].AsDouble);
        }

        [Fact]
        public void PropertyTheEntityLacksIsRefused()
        {
            Assert.False(Build("select Amount from Order where Colour = 'red'", out var errorMessage, out var filter));
            Assert.Contains("Colour", errorMessage);
            Assert.Null(filter);
        }

        [Fact]
        public void ValueThatDoesNotConvertIsRefused()
        {
            // 2.5 does not convert to Quantity's type, so the build fails and the message names
            // the value.
            Assert.False(Build("select Amount from Order where Quantity = 2.5", out var errorMessage, out _));
            Assert.Contains("2.5", errorMessage);
        }

        [Fact]
        public void TextThatCannotBeReadThrows()
        {
            // With no field after select and Paid unquoted, the text does not fit the pattern.
            Assert.Throws<FormatException>(() => GetFilteredSQLQuery.GetParsedSQLQuery<Order>("select from Order where Status = Paid"));
        }
    }
}
