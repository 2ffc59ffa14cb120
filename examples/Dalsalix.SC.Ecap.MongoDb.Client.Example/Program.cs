// Uses the library as its callers do, on the server that MONGO_CONNECTION_STRING names:
// stubs/mongo-server/run-with-mongo.sh dotnet run --project examples/Dalsalix.SC.Ecap.MongoDb.Client.Example
using System;
using System.Collections.Generic;
using Dalsalix.AppSuite.DataDefination.Core;
using Dalsalix.AppSuite.DataDefination.Core.PrimaryEntities;
using Dalsalix.Ecap.Infrastructure.Repository.Contracts;
using Dalsalix.Ecap.Logger.Contract;
using Dalsalix.Ecap.Security.Claims;
using Dalsalix.SC.Ecap.MongoDb.Client.Services;
using MongoDB.Bson;
using MongoDB.Driver;

var log = new ConsoleLog();
// A new tenant id on each run gives a fresh database, because the settings name each tenant's
// database after its id, so reruns do not clash on o1 to o4.
var user = new SecurityDataProvider(Guid.NewGuid(), "alice", "sales");
var settings = new DbConnectionSettingsProvider(Environment.GetEnvironmentVariable("MONGO_CONNECTION_STRING"));
// The repository and the aggregate service act for the same user, alice with the sales role.
var repository = new MongoClientRepository(settings, user);
var aggregates = new MongoAggregateService(log, repository, user);
var validation = new MongoDataValidation(log, settings, user);

var alice = new List<string> { "alice" };
var none = new List<string>();
// Stored in Orders with ItemId as _id; only o1 carries the update and delete lists that the
// permission lines check.
await repository.Insert("Order", new Order { ItemId = "o1", Status = "Paid", Amount = 10, IdsAllowedToRead = alice, RolesAllowedToRead = none, IdsAllowedToUpdate = alice, RolesAllowedToDelete = new List<string> { "manager" } });
await repository.Insert("Order", new Order { ItemId = "o2", Status = "Paid", Amount = 20, IdsAllowedToRead = none, RolesAllowedToRead = new List<string> { "sales" } });
await repository.Insert("Order", new Order { ItemId = "o3", Status = "Open", Amount = 60, IdsAllowedToRead = alice, RolesAllowedToRead = none });
await repository.Insert("Order", new Order { ItemId = "o4", Status = "Paid", Amount = 100, IdsAllowedToRead = none, RolesAllowedToRead = new List<string> { "admin" } });
await repository.Insert("Connection", new Connection { ItemId = "c1", ParentEntityName = "Customer", ParentEntityID = "k1", ChildEntityName = "Order", ChildEntityID = "o1", Tags = new List<string> { "placed" } });

var all = Builders<BsonDocument>.Filter.Empty;
// These run before the update below, so o3 is still Open. Alice reads o1 and o3 by id and o2 by
// role: the sum is 10 + 20 + 60 = 90 and the average 30. Impersonation adds admin and so o4,
// giving 190. Paid alone gives 30, average 15, or 130 impersonating.
var results = new List<string>
{
    $"Sum of Amount by filter: {aggregates.GetAggregateSum<Order>(all, "Amount")}",
    $"Average of Amount by filter: {aggregates.GetAverage<Order>(all, "Amount")}",
    $"Sum of Amount by filter, impersonating: {aggregates.GetAggregateSum<Order>(all, "Amount", true)}",
    $"Sum of paid Amount by query text: {aggregates.GetAggregateSum<Order>("select Amount from Order where Status = 'Paid'", "Amount")}",
    $"Average of paid Amount by query text: {aggregates.GetAverage<Order>("select Amount from Order where Status = 'Paid'", "Amount")}",
    $"Sum of paid Amount by query text, impersonating: {aggregates.GetAggregateSum<Order>("select Amount from Order where Status = 'Paid'", "Amount", true)}",
    $"Customer k1 placed order o1: {validation.IsConnectionWithTagsExists("Customer", "k1", "Order", "o1", new[] { "placed" })}",
    $"Customer k1 has an order: {validation.HasAChild("Customer", "k1", "Order", new[] { "placed" })}",
    $"alice may update o1: {validation.EntityExistsWithUpdatePermission("Order", "o1", "alice", new[] { "sales" })}",
    $"a manager may delete o1: {validation.EntityExistsWithDeletePermission("Order", "o1", "bob", new[] { "manager" })}",
    $"alice may delete o1: {validation.EntityExistsWithDeletePermission("Order", "o1", "alice", new[] { "sales" })}"
};

// Sets only Status; Amount stays 60, so the read back prints Paid, 60.
await repository.Update("Order", "o3", new Dictionary<string, object> { ["Status"] = "Paid" });
// The read returns IEntity, hence the cast; alice can read o3 by id even without impersonation.
var order = (Order)repository.GetEntityDetials<Order>("o3");
results.Add($"Order o3 read back after its update: {order.Status}, {order.Amount}");
await repository.Delete("Order", order);
// A read that matches nothing returns null, which gives not found.
results.Add($"Order o3 after its delete: {(repository.GetEntityDetials<Order>("o3") == null ? "not found" : "found")}");

// The blank line sets the results apart from anything the log printed during the calls.
Console.WriteLine();
results.ForEach(Console.WriteLine);

/// <summary>
/// The class name must equal the "Order" passed to Insert, Update and Delete, because the typed
/// calls use typeof(T).Name; both reach the Orders collection.
/// </summary>
public class Order : IEntity
{
    public string ItemId { get; set; }

    public string Status { get; set; }

    public double Amount { get; set; }

    public List<string> IdsAllowedToRead { get; set; }

    public List<string> RolesAllowedToRead { get; set; }

    public List<string> IdsAllowedToUpdate { get; set; }

    public List<string> RolesAllowedToDelete { get; set; }
}
