/*
 * Carries an integer amount for one field of one item in a named entity, together with an
 * OperationType.
 */
using Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    public class VaryDto
    {
        public int Value { get; set; }

        public string ItemId { get; set; }

        public string EntityName { get; set; }

        public string Field { get; set; }

        public OperationType Operation { get; set; }
    }
}
