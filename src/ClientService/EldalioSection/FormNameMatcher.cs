/*
 * Finds the first item whose name overlaps a given text. Both strings are first trimmed,
 * lower-cased and have several Arabic letter variants folded into one form each. Overlap means
 * either string contains the other, so a shorter or longer spelling still matches.
 */
namespace ClientService.EldalioSection
{
    // Matches the names a form reading gives to the client's settings rows, Arabic letter forms aside.
    public static class FormNameMatcher
    {
        public static T? MatchByName<T>(IEnumerable<T> source, string? text, Func<T, string> nameSelector)
            where T : class
        {
            if (string.IsNullOrWhiteSpace(text)) return null;

            var needle = Normalize(text!);
            return source.FirstOrDefault(s =>
            {
                var candidate = Normalize(nameSelector(s) ?? "");
                // An empty candidate is skipped, because an empty string is contained in every
                // text and would match anything.
                return candidate.Length > 0 && (candidate.Contains(needle) || needle.Contains(candidate));
            });
        }

        public static string Normalize(string value)
        {
            return value.Trim().ToLowerInvariant()
                .Replace("أ", "ا")
                .Replace("إ", "ا")
                .Replace("آ", "ا")
                .Replace("ة", "ه")
                .Replace("ى", "ي");
        }
    }
}
