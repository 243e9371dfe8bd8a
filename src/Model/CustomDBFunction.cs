using System.Globalization;
using System.Text;

namespace Model
{
    // The database's own functions. EF maps ReplaceAndLower with HasDbFunction; both bodies
    // are the SQL functions' logic, so a provider without them can register these.
    public static class CustomDBFunction
    {
        public static string? ReplaceAndLower(string? text)
        {
            if (text == null) return null;
            var builder = new StringBuilder(text.Length);
            foreach (var c in text.ToLowerInvariant())
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                builder.Append(c switch
                {
                    'أ' or 'إ' or 'آ' => 'ا',
                    'ة' => 'ه',
                    'ى' => 'ي',
                    _ => c
                });
            }
            return builder.ToString();
        }

        // FN_ShadowText: the searchable shadow of a text, its normalized words joined by single spaces.
        public static string? ShadowText(string? text)
        {
            return text == null ? null : string.Join(' ', ReplaceAndLower(text)!.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
