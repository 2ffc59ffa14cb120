using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dalsalix.SC.Ecap.MongoDb.Client.Dtos;

namespace Dalsalix.SC.Ecap.MongoDb.Client.Infrastructure
{
    /// <summary>
    /// Reads a query text of the form
    /// "select Field[, Field...] from EntityName [where Property op value [and Property op value]...]",
    /// where op is one of = != &gt; &gt;= &lt; &lt;= and a value is a number, true, false or text in
    /// single quotes. Keywords may be in any case.
    /// </summary>
    public static class GetFilteredSQLQuery
    {
        private const string Condition = @"(?<property>\w+)\s*(?<operator>!=|>=|<=|=|>|<)\s*(?:'(?<value>[^']*)'|(?<value>-?\d+(?:\.\d+)?|true|false))";

        private static readonly Regex QueryPattern = new Regex(
            @"^\s*select\s+(?<field>\w+)(?:\s*,\s*(?<field>\w+))*\s+from\s+(?<entity>\w+)" +
            @"(?:\s+where\s+" + Condition + @"(?:\s+and\s+" + Condition + @")*)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly Dictionary<string, Operators> OperatorNames = new Dictionary<string, Operators>
        {
            ["="] = Operators.Eql,
            ["!="] = Operators.Ne,
            [">"] = Operators.Gt,
            [">="] = Operators.Gte,
            ["<"] = Operators.Lt,
            ["<="] = Operators.Lte
        };

        /// <summary>
        /// Throws FormatException when the text cannot be read.
        /// </summary>
        public static ParsedSQLQuery GetParsedSQLQuery<T>(string filterQuery)
        {
            var match = QueryPattern.Match(filterQuery ?? string.Empty);
            if (!match.Success)
            {
                throw new FormatException($"The query text cannot be read: {filterQuery}");
            }

            var properties = match.Groups["property"].Captures;
            var operators = match.Groups["operator"].Captures;
            var values = match.Groups["value"].Captures;

            return new ParsedSQLQuery
            {
                Fields = match.Groups["field"].Captures.Select(field => field.Value).ToList(),
                EntityName = match.Groups["entity"].Value,
                Filters = Enumerable.Range(0, properties.Count).Select(index => new ParsedSQLFilter
                {
                    PropertyName = properties[index].Value,
                    Operator = OperatorNames[operators[index].Value],
                    Values = new[] { new ComplexValue { Value = values[index].Value } }
                }).ToList()
            };
        }

        public static Type GetEntityType<T>()
        {
            return typeof(T);
        }
    }
}
