// Stand-in for the maker's Dalsalix.Ecap.Infrastructure.Repository package: the repository base
// that opens the current tenant's database through MongoDB.Driver, and the settings it reads.
using System;
using System.Collections.Concurrent;
using Dalsalix.Ecap.Infrastructure.Repository.Contracts;
using Dalsalix.Ecap.Security.Claims;
using MongoDB.Driver;

namespace Dalsalix.Ecap.Infrastructure.Repository.Contracts
{
    public interface IRepository
    {
    }

    public interface IDbConnectionSettingsProvider
    {
        string GetConnectionString(Guid tenantId);

        string GetDatabaseName(Guid tenantId);
    }

    /// <summary>
    /// One server for all tenants; each tenant's database is named after its tenant id.
    /// </summary>
    public class DbConnectionSettingsProvider : IDbConnectionSettingsProvider
    {
        private readonly string connectionString;

        public DbConnectionSettingsProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public string GetConnectionString(Guid tenantId)
        {
            return connectionString;
        }

        public string GetDatabaseName(Guid tenantId)
        {
            return tenantId.ToString();
        }
    }
}

namespace Dalsalix.Ecap.Infrastructure.Repository
{
    public class MongoRepository : IRepository
    {
        private static readonly ConcurrentDictionary<string, MongoClient> Clients = new ConcurrentDictionary<string, MongoClient>();
        private readonly IDbConnectionSettingsProvider dbConnectionSettingsProvider;
        private readonly ISecurityDataProvider securityDataProvider;

        public MongoRepository(IDbConnectionSettingsProvider dbConnectionSettingsProvider, ISecurityDataProvider securityDataProvider)
        {
            this.dbConnectionSettingsProvider = dbConnectionSettingsProvider;
            this.securityDataProvider = securityDataProvider;
        }

        protected IMongoDatabase DataContext { get; private set; }

        /// <summary>
        /// Sets DataContext to the current tenant's database.
        /// </summary>
        protected void Initialize()
        {
            var tenantId = securityDataProvider.GetAuthData().TenantId;
            var client = Clients.GetOrAdd(dbConnectionSettingsProvider.GetConnectionString(tenantId), connectionString => new MongoClient(connectionString));
            DataContext = client.GetDatabase(dbConnectionSettingsProvider.GetDatabaseName(tenantId));
        }
    }
}
