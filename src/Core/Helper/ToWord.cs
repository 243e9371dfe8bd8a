/*
 * ToWord rounds an amount to the currency's part precision and splits it into whole units and
 * parts. Each side is written as a count followed by one of the four noun forms a CurrencyInfo
 * supplies. Numbers are built in groups of three digits, from billions down, and each group's
 * count picks the form of its scale word. Gender affects only the last group, which follows the
 * currency name; scale words are always counted as masculine.
 */
namespace Core.Helper
{
    /// <summary>
    /// The Arabic wording of a currency's main unit and part, as <see cref="ToWord"/> needs it.
    /// Each name comes in four forms: singular (1, and after 100, 1000, ...), dual (2),
    /// plural (3-10) and accusative (11-99).
    /// </summary>
    public class CurrencyInfo
    {
        /// <summary>
        /// Egypt and SaudiArabia share the values of EGP and SAR, so they reach the same case in
        /// the constructor.
        /// </summary>
        public enum Currencies
        {
            EGP,
            Egypt = EGP,
            SAR,
            SaudiArabia = SAR,
            OMR
        }

        public string Arabic1CurrencyName { get; }
        public string Arabic2CurrencyName { get; }
        public string Arabic310CurrencyName { get; }
        public string Arabic1199CurrencyName { get; }
        /// <summary>
        /// No case sets this flag, so it stays false for all three currencies; only the SAR and OMR
        /// part names are marked feminine.
        /// </summary>
        public bool IsCurrencyNameFeminine { get; }

        public string Arabic1CurrencyPartName { get; }
        public string Arabic2CurrencyPartName { get; }
        public string Arabic310CurrencyPartName { get; }
        public string Arabic1199CurrencyPartName { get; }
        public bool IsCurrencyPartNameFeminine { get; }

        /// <summary>Number of decimal places of the part: 2 for 1/100, 3 for 1/1000.</summary>
        public int PartPrecision { get; }

        public CurrencyInfo(Currencies currency)
        {
            switch (currency)
            {
                case Currencies.EGP:
                    Arabic1CurrencyName = "جنيه مصري";
                    Arabic2CurrencyName = "جنيهان مصريان";
                    Arabic310CurrencyName = "جنيهات مصرية";
                    Arabic1199CurrencyName = "جنيهاً مصرياً";
                    Arabic1CurrencyPartName = "قرش";
                    Arabic2CurrencyPartName = "قرشان";
                    Arabic310CurrencyPartName = "قروش";
                    Arabic1199CurrencyPartName = "قرشاً";
                    PartPrecision = 2;
                    break;

                case Currencies.SAR:
                    Arabic1CurrencyName = "ريال سعودي";
                    Arabic2CurrencyName = "ريالان سعوديان";
                    Arabic310CurrencyName = "ريالات سعودية";
                    Arabic1199CurrencyName = "ريالاً سعودياً";
                    Arabic1CurrencyPartName = "هللة";
                    Arabic2CurrencyPartName = "هللتان";
                    Arabic310CurrencyPartName = "هللات";
                    Arabic1199CurrencyPartName = "هللة";
                    IsCurrencyPartNameFeminine = true;
                    PartPrecision = 2;
                    break;

                case Currencies.OMR:
                    Arabic1CurrencyName = "ريال عماني";
                    Arabic2CurrencyName = "ريالان عمانيان";
                    Arabic310CurrencyName = "ريالات عمانية";
                    Arabic1199CurrencyName = "ريالاً عمانياً";
                    Arabic1CurrencyPartName = "بيسة";
                    Arabic2CurrencyPartName = "بيستان";
                    Arabic310CurrencyPartName = "بيسات";
                    Arabic1199CurrencyPartName = "بيسة";
                    IsCurrencyPartNameFeminine = true;
                    PartPrecision = 3;
                    break;

                default:
                    // An int cast to Currencies outside the three values throws here, so no
                    // instance is left with null names.
                    throw new System.ArgumentOutOfRangeException(nameof(currency), currency, "Unsupported currency.");
            }
        }
    }

    /// <summary>
    /// Writes an amount of money in Arabic words, in the "فقط ... لا غير" form used on bills and cheques,
    /// e.g. 1250.50 EGP: "فقط ألف ومائتان وخمسون جنيهاً مصرياً و خمسون قرشاً لا غير".
    /// </summary>
    public class ToWord
    {
        // Units 1-10 as they are said before a masculine noun (ثلاثة كتب) and before a feminine one (ثلاث ورقات).
        private static readonly string[] UnitsForMasculine = { "", "واحد", "اثنان", "ثلاثة", "أربعة", "خمسة", "ستة", "سبعة", "ثمانية", "تسعة", "عشرة" };
        /// <summary>
        /// Index 0 is empty so that each array is indexed by the digit itself.
        /// </summary>
        private static readonly string[] UnitsForFeminine = { "", "واحدة", "اثنتان", "ثلاث", "أربع", "خمس", "ست", "سبع", "ثماني", "تسع", "عشر" };
        /// <summary>
        /// Read only for 20 and above; indices 0 and 1 are empty because 1 to 19 are worded from
        /// the unit arrays or the special cases for 11 and 12.
        /// </summary>
        private static readonly string[] Tens = { "", "", "عشرون", "ثلاثون", "أربعون", "خمسون", "ستون", "سبعون", "ثمانون", "تسعون" };
        /// <summary>
        /// Indexed by n / 100 of a group; the empty index 0 lets Join drop the hundreds word for
        /// groups below 100.
        /// </summary>
        private static readonly string[] Hundreds = { "", "مائة", "مائتان", "ثلاثمائة", "أربعمائة", "خمسمائة", "ستمائة", "سبعمائة", "ثمانمائة", "تسعمائة" };

        // Scale words (all masculine): singular, dual, plural (3-10), accusative (11-99).
        private static readonly (long Value, string[] Names)[] Scales =
        {
            (1_000_000_000, new[] { "مليار", "ملياران", "مليارات", "ملياراً" }),
            (1_000_000, new[] { "مليون", "مليونان", "ملايين", "مليوناً" }),
            (1_000, new[] { "ألف", "ألفان", "آلاف", "ألفاً" }),
        };

        /// <summary>
        /// Kept with its sign; ConvertToArabic works on the absolute value and adds the negative
        /// word itself.
        /// </summary>
        private readonly decimal _number;
        private readonly CurrencyInfo _currency;

        public ToWord(decimal number, CurrencyInfo currency)
        {
            _number = number;
            _currency = currency ?? throw new System.ArgumentNullException(nameof(currency));
        }

        public string ConvertToArabic()
        {
            // Rounds half away from zero to the part precision, so 1.005 EGP becomes 1.01 and the
            // part below is a whole number of subunits.
            decimal amount = decimal.Round(_number < 0 ? -_number : _number, _currency.PartPrecision, System.MidpointRounding.AwayFromZero);
            decimal integerPart = decimal.Truncate(amount);
            // Scales stops at billions and each group is taken modulo 1000, so the leading digits
            // of an amount of 10^12 or more would be lost; such amounts throw instead.
            if (integerPart >= 1_000_000_000_000m)
                throw new System.ArgumentOutOfRangeException("number", _number, "The amount is too large to be written in words.");

            long integer = (long)integerPart;
            // For example, 0.50 with precision 2 gives 50, and 0.125 OMR with precision 3 gives
            // 125.
            long part = (long)((amount - integerPart) * Pow10(_currency.PartPrecision));

            string[] mainNames =
            {
                _currency.Arabic1CurrencyName, _currency.Arabic2CurrencyName,
                _currency.Arabic310CurrencyName, _currency.Arabic1199CurrencyName
            };
            string[] partNames =
            {
                _currency.Arabic1CurrencyPartName, _currency.Arabic2CurrencyPartName,
                _currency.Arabic310CurrencyPartName, _currency.Arabic1199CurrencyPartName
            };

            string words;
            // Zero, including an amount that rounds to zero, uses the singular main name.
            // Otherwise a zero side is left out, and two sides are joined by a spaced و.
            if (integer == 0 && part == 0)
                words = "صفر " + _currency.Arabic1CurrencyName;
            else if (part == 0)
                words = AmountToWords(integer, mainNames, _currency.IsCurrencyNameFeminine);
            else if (integer == 0)
                words = AmountToWords(part, partNames, _currency.IsCurrencyPartNameFeminine);
            else
                words = AmountToWords(integer, mainNames, _currency.IsCurrencyNameFeminine)
                        + " و " + AmountToWords(part, partNames, _currency.IsCurrencyPartNameFeminine);

            // The negative word is added only when the rounded amount is non-zero, so -0.001 EGP
            // reads as plain zero.
            return "فقط " + (_number < 0 && amount != 0 ? "سالب " : "") + words + " لا غير";
        }

        // A counted amount of money: "جنيه مصري واحد", "جنيهان مصريان", "ثلاثة جنيهات مصرية", ...
        private static string AmountToWords(long n, string[] names, bool feminine)
        {
            // One is written as the noun followed by the word for one in the noun's gender; two
            // and above go through CountedToWords.
            if (n == 1)
                return names[0] + " " + (feminine ? "واحدة" : "واحد");
            return CountedToWords(n, names, feminine);
        }

        // A number followed by the noun it counts: "ألف", "ألفان", "ثلاثة آلاف", "أحد عشر ألفاً", "مائة ألف", ...
        // beforeNoun: a scale word directly followed by the currency name drops the tanween: "أحد عشر ألف جنيه".
        private static string CountedToWords(long n, string[] names, bool feminine, bool beforeNoun = false)
        {
            // One or two of a noun is the noun alone, names[0] or names[1], with no number word
            // before it.
            if (n == 1) return names[0];
            if (n == 2) return names[1];
            return NumberToWords(n, feminine) + " " + NounForm(n, names, beforeNoun);
        }

        private static string NounForm(long n, string[] names, bool beforeNoun = false)
        {
            // Only the last two digits choose the form. 3 to 10 take the plural, 11 to 99 the
            // accusative unless beforeNoun is set, and 0, 1 and 2 (as in 100, 101 and 102) the
            // singular.
            long lastTwo = n % 100;
            if (lastTwo >= 3 && lastTwo <= 10) return names[2];
            if (lastTwo >= 11 && !beforeNoun) return names[3];
            return names[0]; // 100, 1000, 101, 102, ...: singular (genitive)
        }

        // 1 <= n < 10^12; feminine tells the gender of the counted noun (for the last group only).
        private static string NumberToWords(long n, bool feminine)
        {
            string result = "";
            foreach (var (value, names) in Scales)
            {
                // For n = 1250 and value 1000 the group is 1, which gives the bare singular
                // thousand word.
                int group = (int)(n / value % 1000);
                if (group > 0)
                    result = Join(result, CountedToWords(group, names, false, n % value == 0));
            }
            // For 1250 this adds مائتان وخمسون after ألف; a last group of 0 adds nothing.
            return Join(result, GroupToWords((int)(n % 1000), feminine));
        }

        // 0 <= n <= 999
        private static string GroupToWords(int n, bool feminine)
        {
            string[] units = feminine ? UnitsForFeminine : UnitsForMasculine;
            int rest = n % 100, unit = n % 10, ten = rest / 10;

            string restWords;
            // 11 and 12 have their own forms for each gender. In 13 to 19 the unit comes before
            // the word for ten. Above 20 the unit comes first, joined by و to the tens word, with
            // a feminine one written as إحدى.
            if (rest == 0)
                restWords = "";
            else if (rest <= 10)
                restWords = units[rest];
            else if (rest == 11)
                restWords = feminine ? "إحدى عشرة" : "أحد عشر";
            else if (rest == 12)
                restWords = feminine ? "اثنتا عشرة" : "اثنا عشر";
            else if (rest < 20)
                restWords = units[unit] + (feminine ? " عشرة" : " عشر");
            else if (unit == 0)
                restWords = Tens[ten];
            else
                restWords = (unit == 1 && feminine ? "إحدى" : units[unit]) + " و" + Tens[ten];

            // For example, 250 gives مائتان وخمسون, and 200 gives the hundreds word alone.
            return Join(Hundreds[n / 100], restWords);
        }

        private static string Join(string left, string right)
        {
            // Empty sides are skipped so no stray و appears; the و is attached to the right-hand
            // word with no space.
            if (left.Length == 0) return right;
            if (right.Length == 0) return left;
            return left + " و" + right;
        }

        private static decimal Pow10(int power)
        {
            // Computed by a loop to stay in decimal; power 2 gives 100.
            decimal result = 1;
            for (int i = 0; i < power; i++) result *= 10;
            return result;
        }
    }
}
