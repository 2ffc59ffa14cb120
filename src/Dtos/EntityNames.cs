/*
 * Groups string constants for entity names; the class has no access modifier, so it is internal to
 * the assembly.
 */
namespace Dalsalix.SC.Ecap.MongoDb.Client.Dtos
{
    class EntityNames
    {
        public const string User = "User";
        public const string File = "File";
        public const string Role = "Role";
        public const string Person = "Person";
        public const string Connection = "Connection";
    }
}
