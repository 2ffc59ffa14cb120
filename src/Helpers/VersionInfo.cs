/*
 * Pairs a category name with an assembly name, under the JSON keys Category and Assembly.
 */
using Newtonsoft.Json;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Helpers
{
    public class VersionInfo
    {
        [JsonProperty("Category")]
        public string Category { get; set; }

        [JsonProperty("Assembly")]
        public string Assembly { get; set; }
    }
}
