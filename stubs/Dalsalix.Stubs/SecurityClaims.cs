// Stand-in for the maker's Dalsalix.Ecap.Security.Claims package: the current user's auth data,
// and a provider made from a tenant id, a user id and roles.
using System;
using System.Collections.Generic;

namespace Dalsalix.Ecap.Security.Claims
{
    public class AuthData
    {
        public Guid TenantId { get; set; }

        public string UserId { get; set; }

        public List<string> Roles { get; set; }
    }

    public interface ISecurityDataProvider
    {
        AuthData GetAuthData();
    }

    public class SecurityDataProvider : ISecurityDataProvider
    {
        private readonly Guid tenantId;
        private readonly string userId;
        private readonly string[] roles;

        public SecurityDataProvider(Guid tenantId, string userId, params string[] roles)
        {
            this.tenantId = tenantId;
            this.userId = userId;
            this.roles = roles;
        }

        /// <summary>
        /// New auth data with a new role list on every call, as a request's claims would be.
        /// </summary>
        public AuthData GetAuthData()
        {
            return new AuthData { TenantId = tenantId, UserId = userId, Roles = new List<string>(roles) };
        }
    }
}
