/*
 * Gives each test its own Mongo database, named by a fresh Guid, plus the log, connection settings
 * and per-user security context the client needs. Seed writes raw JSON straight into that database
 * so tests can arrange data first.
 */
using System;
using System.Collections.Generic;
using Dalsalix.AppSuite.DataDefination.Core;
using Dalsalix.Ecap.Infrastructure.Repository.Contracts;
using Dalsalix.Ecap.Logger.Contract;
using Dalsalix.Ecap.Security.Claims;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Tests
{
    /// <summary>
    /// A tenant database of its own on the server that MONGO_CONNECTION_STRING names.
    /// </summary>
    public class TestTenant
    {
        /// <summary>
        /// Read once per process; every TestTenant shares this string and the client below.
        /// </summary>
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("MONGO_CONNECTION_STRING");
        private static readonly MongoClient Client = new MongoClient(ConnectionString);

        /// <summary>
        /// New for each instance, so two tenants never share a database.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public ILog Log { get; } = new ConsoleLog();

        public IDbConnectionSettingsProvider Settings { get; } = new DbConnectionSettingsProvider(ConnectionString);

        /// <summary>
        /// Binds the given user id and roles to this tenant's Id.
        /// </summary>
        public ISecurityDataProvider User(string userId, params string[] roles) => new SecurityDataProvider(Id, userId, roles);

        public void Seed(string collection, params string[] documents)
        {
            foreach (var document in documents)
            {
                // Inserts one at a time, so if a later document fails to parse, earlier ones stay
                // inserted.
                Client.GetDatabase(Id.ToString()).GetCollection<BsonDocument>(collection).InsertOne(BsonDocument.Parse(document));
            }
        }
    }

    public class Order : IEntity
    {
        public string ItemId { get; set; }

        public string Status { get; set; }

        public double Amount { get; set; }

        public int Quantity { get; set; }

        public List<string> Tags { get; set; }

        public List<string> IdsAllowedToRead { get; set; }

        public List<string> RolesAllowedToRead { get; set; }
    }
}
