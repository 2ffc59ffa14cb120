/*
 * Holds three small option enums for query building: filter kind, increase or decrease direction,
 * and text search style.
 */
namespace Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure
{
    public enum FilterType
    {
        InnerFilter = 0,
        Simple = 1
    }

    public enum OperationType
    {
        Increase = 0,
        Decrease = 1
    }

    public enum SearchType
    {
        WordSearch = 0,
        PhraseSearch = 1,
        RegexSearch = 2
    }
}
