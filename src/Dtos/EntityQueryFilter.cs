/*
 * Describes one filter condition as a property name, the string values to compare against, and an
 * Operators value.
 */
using System.Collections.Generic;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    public class EntityQueryFilter
    {
        public string PropertyName { get; set; }

        public List<string> Values { get; set; }

        public Operators Operator { get; set; }
    }
}
