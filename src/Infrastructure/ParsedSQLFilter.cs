/*
 * Holds the same parts as EntityQueryFilter, but keeps the compared values as a ComplexValue array
 * rather than strings.
 */
using Dalsalix.SC.Ecap.MongoDb.Client.Dtos;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure
{
    public class ParsedSQLFilter
    {
        public string PropertyName { get; set; }

        public ComplexValue[] Values { get; set; }

        public Operators Operator { get; set; }
    }
}
