/*
 * Generic envelope for a query reply: a status code, projected field names, error messages, the
 * total record count and a typed list of results.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    public class EcapDBQueryResponse<T>
    {        
        /// <summary>
        /// QueryResponseBuilder writes 0 here on success and 1 on an error response.
        /// </summary>
        [JsonProperty("StatusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("Projections")]
        public List<string> Projections { get; set; }

        [JsonProperty("ErrorMessages")]
        public List<string> ErrorMessages { get; set; }

        [JsonProperty("TotalRecordCount")]
        public long TotalRecordCount { get; set; }

        [JsonProperty("Results")]
        public List<T> Results { get; set; }
    }    
}
