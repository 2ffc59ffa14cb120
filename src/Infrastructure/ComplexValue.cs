namespace Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure
{
    /// <summary>
    /// One value of a ParsedSQLFilter as the query text gave it, without its quotes.
    /// </summary>
    public class ComplexValue
    {
        public string Value { get; set; }
    }
}
