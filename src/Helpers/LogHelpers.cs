using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Helpers
{
    internal static class LogHelpers
    {
        /// <summary>
        /// The name and the value as one JSON object, for a log line.
        /// </summary>
        public static string JsonToString(string name, object value)
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object> { [name] = value });
        }
    }
}
