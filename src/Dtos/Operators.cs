/*
 * Names comparison, logical, set, increment and regex operators, each with an explicit numeric
 * value.
 */
namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    public enum Operators
    {
        Eql = 0,
        Gt = 1,
        Gte = 2,
        Lt = 3,
        Lte = 4,
        And = 5,
        Or = 6,
        Ne = 7,
        Inc = 8,
        In = 9,
        Nin = 10,
        Regex = 11
    }
}
