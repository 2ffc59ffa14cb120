/*
 * Holds one page of connection results and the total count of matching records, both read from the
 * JSON keys TotalRecordCount and Results.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    public class ConnectionDataList
    {
        [JsonProperty("TotalRecordCount")]
        public long TotalRecordCount { get; set; }

        [JsonProperty("Results")]
        public List<ConnectionResult> Results { get; set; }
    }
}
