// Stand-in for the maker's Dalsalix.AppSuite.DataDefination.Core package: the entity contract and
// the primary entities that this library names.
using System.Collections.Generic;

namespace Dalsalix.AppSuite.DataDefination.Core
{
    public interface IEntity
    {
    }
}

namespace Dalsalix.AppSuite.DataDefination.Core.PrimaryEntities
{
    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1
    }

    /// <summary>
    /// A link from a parent entity to a child entity, stored in the "Connections" collection.
    /// </summary>
    public class Connection : IEntity
    {
        public string ItemId { get; set; }

        public string ParentEntityID { get; set; }

        public string ParentEntityName { get; set; }

        public string ChildEntityID { get; set; }

        public string ChildEntityName { get; set; }

        public List<string> Tags { get; set; }
    }
}
