/*
 * Pairs one Connection entity with its parent and child, which are typed as object so any JSON
 * shape can be deserialized into them.
 */
using Dalsalix.AppSuite.DataDefination.Core.PrimaryEntities;
using Newtonsoft.Json;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    public class ConnectionResult
    {
        [JsonProperty("Connection")]
        public Connection Connection { get; set; }

        [JsonProperty("Parent")]
        public object Parent { get; set; }

        [JsonProperty("Child")]
        public object Child { get; set; }
    }
}
