// Stand-in for a MongoDB server's query engine: matches rendered filters and sorts on BSON documents
// with the operators the library's filters use.
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoServer
{
    public static class BsonMatcher
    {
        public static bool Matches(BsonDocument document, BsonDocument filter)
        {
            foreach (var element in filter)
            {
                bool ok = element.Name switch
                {
                    "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
                    "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
                    "$nor" => !element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
                    _ => MatchesField(Values(document, element.Name), element.Value)
                };
                if (!ok) return false;
            }
            return true;
        }

        // The values a dotted path reaches; an array on the way is crossed element by element.
        public static List<BsonValue> Values(BsonValue value, string path)
        {
            var current = new List<BsonValue> { value };
            foreach (var part in path.Split('.'))
            {
                var next = new List<BsonValue>();
                foreach (var item in current)
                {
                    if (item is BsonDocument doc && doc.TryGetValue(part, out var child)) next.Add(child);
                    else if (item is BsonArray array)
                        foreach (var element in array)
                            if (element is BsonDocument d && d.TryGetValue(part, out var c)) next.Add(c);
                            else if (int.TryParse(part, out var i) && i < array.Count) next.Add(array[i]);
                }
                current = next;
            }
            return current;
        }

        static bool MatchesField(List<BsonValue> values, BsonValue condition)
        {
            if (condition is BsonDocument ops && ops.ElementCount > 0 && ops.GetElement(0).Name.StartsWith('$'))
                return ops.All(op => MatchesOperator(values, op.Name, op.Value, ops));
            if (condition is BsonRegularExpression regex) return values.Any(v => RegexMatch(v, regex.Pattern, regex.Options));
            return Equal(values, condition);
        }

        /// <summary>
        /// Operators other than these, such as $all, $size or $type, throw NotSupportedException
        /// here, whereas MongoDB evaluates them; a regular expression inside $nin is compared by
        /// value rather than matched against strings as MongoDB does.
        /// </summary>
        static bool MatchesOperator(List<BsonValue> values, string op, BsonValue operand, BsonDocument ops) => op switch
        {
            "$eq" => Equal(values, operand),
            "$ne" => !Equal(values, operand),
            "$gt" => Expand(values).Any(v => Comparable(v, operand) && Compare(v, operand) > 0),
            "$gte" => Expand(values).Any(v => Comparable(v, operand) && Compare(v, operand) >= 0),
            "$lt" => Expand(values).Any(v => Comparable(v, operand) && Compare(v, operand) < 0),
            "$lte" => Expand(values).Any(v => Comparable(v, operand) && Compare(v, operand) <= 0),
            "$in" => operand.AsBsonArray.Any(o => o is BsonRegularExpression r ? values.Any(v => RegexMatch(v, r.Pattern, r.Options)) : Equal(values, o)),
            "$nin" => !operand.AsBsonArray.Any(o => Equal(values, o)),
            "$exists" => (values.Count > 0) == operand.ToBoolean(),
            "$regex" => values.Any(v => RegexMatch(v, operand is BsonRegularExpression r ? r.Pattern : operand.AsString,
                (operand as BsonRegularExpression)?.Options + (ops.TryGetValue("$options", out var o) ? o.AsString : ""))),
            "$options" => true,
            "$not" => !MatchesField(values, operand),
            "$elemMatch" => values.OfType<BsonArray>().Any(a => a.Any(e => e is BsonDocument d
                ? (operand.AsBsonDocument.GetElement(0).Name.StartsWith('$') ? MatchesField([e], operand) : Matches(d, operand.AsBsonDocument))
                : MatchesField([e], operand))),
            _ => throw new NotSupportedException("In-memory Mongo query operator: " + op)
        };

        static IEnumerable<BsonValue> Expand(List<BsonValue> values) =>
            values.SelectMany(v => v is BsonArray a ? a.Prepend(v) : [v]);

        static bool Equal(List<BsonValue> values, BsonValue operand)
        {
            if (operand.IsBsonNull && (values.Count == 0 || values.Any(v => v.IsBsonNull))) return true;
            return Expand(values).Any(v => Comparable(v, operand) && Compare(v, operand) == 0);
        }

        static bool RegexMatch(BsonValue value, string pattern, string? options)
        {
            if (!value.IsString) return value is BsonArray a && a.Any(e => RegexMatch(e, pattern, options));
            // Only the i and m options take effect here; MongoDB also honours x and s, which this
            // stub ignores.
            var regexOptions = (options ?? "").Contains('i') ? RegexOptions.IgnoreCase : RegexOptions.None;
            if ((options ?? "").Contains('m')) regexOptions |= RegexOptions.Multiline;
            return Regex.IsMatch(value.AsString, pattern, regexOptions);
        }

        static bool Comparable(BsonValue a, BsonValue b) => (a.IsNumeric && b.IsNumeric) || a.BsonType == b.BsonType;

        public static int Compare(BsonValue a, BsonValue b)
        {
            if (a.IsNumeric && b.IsNumeric) return a.ToDecimal().CompareTo(b.ToDecimal());
            return a.CompareTo(b);
        }
    }

    public class BsonSortComparer : IComparer<BsonDocument>
    {
        readonly BsonDocument sort;
        public BsonSortComparer(BsonDocument sort) { this.sort = sort; }

        public int Compare(BsonDocument? x, BsonDocument? y)
        {
            foreach (var key in sort)
            {
                // An array field sorts here by the first value the path reaches, whereas MongoDB
                // sorts ascending by an array's smallest element and descending by its largest.
                var a = BsonMatcher.Values(x!, key.Name).FirstOrDefault() ?? BsonNull.Value;
                var b = BsonMatcher.Values(y!, key.Name).FirstOrDefault() ?? BsonNull.Value;
                int result = BsonMatcher.Compare(a, b) * (key.Value.ToInt32() < 0 ? -1 : 1);
                if (result != 0) return result;
            }
            return 0;
        }
    }
}
