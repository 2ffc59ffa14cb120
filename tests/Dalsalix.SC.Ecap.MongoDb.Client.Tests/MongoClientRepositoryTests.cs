/*
 * Exercises the repository in a test tenant as user u1 with sales. It covers a write and read
 * round trip, the read rule with tags and impersonation, the JSON form of query output, and a
 * duplicate insert.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalsalix.SC.Ecap.MongoDb.Client.Helpers;
using Dalsalix.SC.Ecap.MongoDb.Client.Services;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Tests
{
    public class MongoClientRepositoryTests
    {
        private readonly TestTenant tenant = new TestTenant();
        private readonly MongoClientRepository repository;

        public MongoClientRepositoryTests()
        {
            repository = new MongoClientRepository(tenant.Settings, tenant.User("u1", "sales"));
        }

        private Task InsertOrder(string itemId, List<string> idsAllowedToRead, List<string> rolesAllowedToRead)
        {
            // All test orders share Status, Amount 12.5 and the tag urgent; only the id and the
            // read lists differ.
            return repository.Insert("Order", new Order { ItemId = itemId, Status = "Open", Amount = 12.5, Tags = new List<string> { "urgent" }, IdsAllowedToRead = idsAllowedToRead, RolesAllowedToRead = rolesAllowedToRead });
        }

        [Fact]
        public async Task EntityIsInsertedUpdatedReadBackAndDeleted()
        {
            await InsertOrder("o1", new List<string> { "u1" }, new List<string>());
            // Quantity is set and Amount is left alone, so the read back expects Status Paid,
            // Amount 12.5 and Quantity 3.
            await repository.Update("Order", "o1", new Dictionary<string, object> { ["Status"] = "Paid", ["Quantity"] = 3 });

            var order = (Order)repository.GetEntityDetials<Order>("o1");
            Assert.Equal(("o1", "Paid", 12.5, 3), (order.ItemId, order.Status, order.Amount, order.Quantity));

            await repository.Delete("Order", order);
            Assert.Null(repository.GetEntityDetials(typeof(Order), "Order", "o1"));
        }

        [Fact]
        public async Task ReadsFollowTagsRowLevelRulesAndImpersonation()
        {
            // o1 is readable through the sales role; o2 only by u2 or through admin.
            await InsertOrder("o1", new List<string>(), new List<string> { "sales" });
            await InsertOrder("o2", new List<string> { "u2" }, new List<string> { "admin" });

            // Without impersonation, a tag list holding urgent matches, late alone does not, and
            // o2 is out of reach.
            Assert.NotNull(repository.GetEntityDetials<Order>("o1", new List<string> { "late", "urgent" }, false));
            Assert.Null(repository.GetEntityDetials(typeof(Order), "Order", "o1", new List<string> { "late" }, false));
            Assert.Null(repository.GetEntityDetials<Order>("o2", false));
            // Impersonation is on by default and adds admin, which reaches o2.
            Assert.Equal("o2", ((Order)repository.GetEntityDetials<Order>("o2")).ItemId);
        }

        [Fact]
        public void AggregateResponseKeepsAnObjectIdAndALongAsJson()
        {
            tenant.Seed("Orders", "{ _id: ObjectId('5f0c1a2b3c4d5e6f70819203'), Count: NumberLong(5) }");

            // An Aggregate with no stages returns every document. The ObjectId is expected as $oid
            // and the 64-bit count as a plain number.
            var response = JObject.Parse(QueryResponseBuilder.CreateJsonResponse(1, repository.GetCollection("Order").Aggregate()));
            Assert.Equal(("5f0c1a2b3c4d5e6f70819203", 5), ((string)response["Results"][0]["_id"]["$oid"], (int)response["Results"][0]["Count"]));
        }

        [Fact]
        public async Task InsertOfAStoredIdFailsAtTheCaller()
        {
            await InsertOrder("o1", new List<string> { "u1" }, new List<string>());
            // The second insert reuses _id o1, and the failure surfaces only when the task is
            // awaited.
            await Assert.ThrowsAnyAsync<MongoDB.Driver.MongoException>(() => InsertOrder("o1", new List<string> { "u1" }, new List<string>()));
        }
    }
}
