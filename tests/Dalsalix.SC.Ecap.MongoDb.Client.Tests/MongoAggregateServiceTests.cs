/*
 * Checks sums and averages over orders seeded into a test tenant, read as user u1 with the sales
 * role. By the read rule u1 sees o1 and o3 by id and o2 by role. o4 needs admin, and o5 is open to
 * neither, so its 1000 never counts. xUnit makes a new instance for each test, so each test gets
 * its own TestTenant and seed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dalsalix.Ecap.Security.Claims;
using Dalsalix.SC.Ecap.MongoDb.Client.Services;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Tests
{
    public class MongoAggregateServiceTests
    {
        private readonly TestTenant tenant = new TestTenant();
        private readonly MongoAggregateService service;
        private readonly FilterDefinition<BsonDocument> all = Builders<BsonDocument>.Filter.Empty;

        public MongoAggregateServiceTests()
        {
            service = Service(tenant.User("u1", "sales"));
            tenant.Seed("Orders",
                "{ _id: 'o1', Status: 'Paid', Amount: 10, Quantity: 1, IdsAllowedToRead: ['u1'] }",
                "{ _id: 'o2', Status: 'Paid', Amount: 20, Quantity: 2, RolesAllowedToRead: ['sales'] }",
                "{ _id: 'o3', Status: 'Open', Amount: 60, Quantity: 4, IdsAllowedToRead: ['u1'] }",
                "{ _id: 'o4', Status: 'Paid', Amount: 100, Quantity: 8, RolesAllowedToRead: ['admin'] }",
                "{ _id: 'o5', Status: 'Paid', Amount: 1000, Quantity: 16, IdsAllowedToRead: ['u2'], RolesAllowedToRead: ['support'] }");
        }

        /// <summary>
        /// Builds the service on its own repository for the given user, so a test can swap the
        /// user.
        /// </summary>
        private MongoAggregateService Service(ISecurityDataProvider user)
        {
            return new MongoAggregateService(tenant.Log, new MongoClientRepository(tenant.Settings, user), user);
        }

        [Fact]
        public void ByFilterOverTheRecordsTheUserMayRead()
        {
            // 10 + 20 + 60 = 90 over o1, o2 and o3; the average is 90 / 3 = 30.
            Assert.Equal(90, service.GetAggregateSum<Order>(all, "Amount"));
            Assert.Equal(30, service.GetAverage<Order>(all, "Amount"));
            // Quantities 1 + 2 + 4 = 7, and their average is 7 / 3.
            Assert.Equal(new Dictionary<string, double> { ["Amount"] = 90, ["Quantity"] = 7 }, service.GetAggregateSum<Order>(all, new List<string> { "Amount", "Quantity" }));
            Assert.Equal(new Dictionary<string, double> { ["Amount"] = 30, ["Quantity"] = 7 / 3.0 }, service.GetAverage<Order>(all, new List<string> { "Amount", "Quantity" }));
            // Among the three readable orders only o1 and o2 are Paid: 10 + 20 = 30.
            Assert.Equal(30, service.GetAggregateSum<Order>(Builders<BsonDocument>.Filter.Eq("Status", "Paid"), "Amount"));
        }

        [Fact]
        public void ImpersonationAddsTheRecordsAdminMayRead()
        {
            // Admin adds o4: 90 + 100 = 190, and o5 stays out. By query text, Paid with admin
            // gives 10 + 20 + 100 = 130.
            Assert.Equal(190, service.GetAggregateSum<Order>(all, "Amount", true));
            Assert.Equal(130, service.GetAggregateSum<Order>("select Amount from Order where Status = 'Paid'", "Amount", true));
        }

        [Fact]
        public void ByQueryText()
        {
            Assert.Equal(30, service.GetAggregateSum<Order>("select Amount from Order where Status = 'Paid'", "Amount"));
            Assert.Equal(15, service.GetAverage<Order>("select Amount from Order where Status = 'Paid'", "Amount"));
            // Amount > 10 keeps o2 and o3: Amounts 20 + 60 = 80 and Quantities 2 + 4 = 6.
            Assert.Equal(new Dictionary<string, double> { ["Amount"] = 80, ["Quantity"] = 6 }, service.GetAggregateSum<Order>("select Amount, Quantity from Order where Amount > 10", new List<string> { "Amount", "Quantity" }));
            // Colour is not an Order property, so the filter is refused and the expected sum is 0
            // rather than an exception.
            Assert.Equal(0, service.GetAggregateSum<Order>("select Amount from Order where Colour = 'red'", "Amount"));
        }

        [Fact]
        public void FractionalResultsUnderACommaDecimalCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma. The fractional results must still come back
            // exact: 7 / 3, and 1.5 from the Quantities 1 and 2 of the paid readable orders.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(7 / 3.0, service.GetAverage<Order>(all, "Quantity"));
                Assert.Equal(1.5, service.GetAverage<Order>("select Quantity from Order where Status = 'Paid'", "Quantity"));
            }
            finally
            {
                // Restores the culture so that later tests on this thread do not run under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EmptyTenantGivesZeroAndNull()
        {
            // No orders are seeded for this tenant. Sums are expected as 0, the list form of the
            // average as null and the text form as 0.
            var noTenant = Service(new SecurityDataProvider(Guid.Empty, "u1", "sales"));
            Assert.Equal(0, noTenant.GetAggregateSum<Order>(all, "Amount"));
            Assert.Null(noTenant.GetAverage<Order>(all, new List<string> { "Amount" }));
            Assert.Equal(0, noTenant.GetAverage<Order>("select Amount from Order", "Amount"));
        }
    }
}
