/*
 * Names one property and the SortOrder to apply to it, under the JSON keys PropName and SortOrder.
 */
using Dalsalix.AppSuite.DataDefination.Core.PrimaryEntities;
using Newtonsoft.Json;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    public class SortObjects
    {
        [JsonProperty("PropName")]
        public string PropName { get; set; }

        [JsonProperty("SortOrder")]
        public SortOrder SortOrder { get; set; }
    }
}
