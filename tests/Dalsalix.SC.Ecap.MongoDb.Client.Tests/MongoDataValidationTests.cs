/*
 * Checks connection and permission lookups for user u1. The seed holds one connection, Project p1
 * to Task t1 tagged owner, and one order o1 with update and delete lists.
 */
using Dalsalix.SC.Ecap.MongoDb.Client.Services;
using Xunit;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Tests
{
    public class MongoDataValidationTests
    {
        private readonly TestTenant tenant = new TestTenant();
        private readonly MongoDataValidation validation;

        public MongoDataValidationTests()
        {
            // The validation takes the settings and the user directly, not a repository.
            validation = new MongoDataValidation(tenant.Log, tenant.Settings, tenant.User("u1"));
            tenant.Seed("Connections", "{ _id: 'c1', ParentEntityID: 'p1', ParentEntityName: 'Project', ChildEntityID: 't1', ChildEntityName: 'Task', Tags: ['owner'] }");
            tenant.Seed("Orders", "{ _id: 'o1', IdsAllowedToUpdate: ['u1'], RolesAllowedToUpdate: ['editor'], IdsAllowedToDelete: ['u1'], RolesAllowedToDelete: ['manager'] }");
        }

        [Fact]
        public void ConnectionChecks()
        {
            // Tags match when any given tag is on the connection: viewer or owner finds owner, and
            // viewer alone does not.
            Assert.True(validation.IsConnectionWithTagsExists("Project", "p1", "Task", "t1", new[] { "viewer", "owner" }));
            Assert.False(validation.IsConnectionWithTagsExists("Project", "p1", "Task", "t1", new[] { "viewer" }));
            Assert.True(validation.IsConnectionExists("Project", "p1", "Task", "t1"));
            Assert.False(validation.IsConnectionExists("Project", "p1", "Task", "t2"));
            // HasAChild looks from parent p1 to a Task child. HasAParent looks from child t1 to a
            // parent of the named type, so Folder finds none.
            Assert.True(validation.HasAChild("Project", "p1", "Task", new[] { "owner" }));
            Assert.False(validation.HasAChild("Project", "p2", "Task", new[] { "owner" }));
            Assert.True(validation.HasAParent("Task", "t1", "Project", new[] { "owner" }));
            Assert.False(validation.HasAParent("Task", "t1", "Folder", new[] { "owner" }));
        }

        [Fact]
        public void PermissionChecks()
        {
            // Either route grants update: u1 by id with no roles, and u2 through editor. Manager
            // is only a delete role, and o2 does not exist.
            Assert.True(validation.EntityExistsWithUpdatePermission("Order", "o1", "u1", new string[0]));
            Assert.True(validation.EntityExistsWithUpdatePermission("Order", "o1", "u2", new[] { "editor" }));
            Assert.False(validation.EntityExistsWithUpdatePermission("Order", "o1", "u2", new[] { "manager" }));
            Assert.False(validation.EntityExistsWithUpdatePermission("Order", "o2", "u1", new[] { "editor" }));

            // Delete mirrors update, with manager as the granting role and editor refused.
            Assert.True(validation.EntityExistsWithDeletePermission("Order", "o1", "u1", new string[0]));
            Assert.True(validation.EntityExistsWithDeletePermission("Order", "o1", "u2", new[] { "manager" }));
            Assert.False(validation.EntityExistsWithDeletePermission("Order", "o1", "u2", new[] { "editor" }));
            Assert.False(validation.EntityExistsWithDeletePermission("Order", "o2", "u1", new[] { "manager" }));

            // IsExistsAndAllowedToDelete gives the same answers for these role cases.
            Assert.True(validation.IsExistsAndAllowedToDelete("Order", "o1", "u2", new[] { "manager" }));
            Assert.False(validation.IsExistsAndAllowedToDelete("Order", "o1", "u2", new[] { "editor" }));
        }
    }
}
