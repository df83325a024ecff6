using System;
using System.Collections.Generic;

namespace DaltaNia.Utils
{
    /// <summary>
    /// Russian words for month names and whole numbers, in any of the six grammatical cases.
    /// Every word form table is indexed by TextCase: Nominative, Genitive, Dative, Accusative,
    /// Instrumental, Prepositional. Accusative is the inanimate one ("один", not "одного").
    /// </summary>
    public class RuDateAndMoneyConverter
    {
        private static readonly string[] MonthStems = { "январ", "феврал", "март", "апрел", "ма", "июн", "июл", "август", "сентябр", "октябр", "ноябр", "декабр" };
        private static readonly string[] SoftEndings = { "ь", "я", "ю", "ь", "ем", "е" };
        private static readonly string[] HardEndings = { "", "а", "у", "", "ом", "е" };
        private static readonly string[] MayEndings = { "й", "я", "ю", "й", "ем", "е" };

        /// <summary>
        /// Month 1..12 in the given case: 3 in the genitive gives "марта", as in "5 марта".
        /// </summary>
        public static string MonthName(int month, TextCase textCase)
        {
            if (month < 1 || month > 12)
            {
                throw new ArgumentOutOfRangeException("month", month, "Номер месяца должен быть от 1 до 12");
            }
            string[] endings = month == 5 ? MayEndings : (month == 3 || month == 8) ? HardEndings : SoftEndings;
            return MonthStems[month - 1] + endings[(int)textCase];
        }

        /// <summary>
        /// Forms of a numeral declined like "пять": пять, пяти, пяти, пять, пятью, пяти.
        /// </summary>
        private static string[] Soft(string stem)
        {
            return new string[] { stem + "ь", stem + "и", stem + "и", stem + "ь", stem + "ью", stem + "и" };
        }

        /// <summary>
        /// 0..19, male forms; the female forms of 1 and 2 are in FemaleUnits.
        /// </summary>
        private static readonly string[][] Units =
        {
            new string[] { "ноль", "ноля", "нолю", "ноль", "нолем", "ноле" },
            new string[] { "один", "одного", "одному", "один", "одним", "одном" },
            new string[] { "два", "двух", "двум", "два", "двумя", "двух" },
            new string[] { "три", "трех", "трем", "три", "тремя", "трех" },
            new string[] { "четыре", "четырех", "четырем", "четыре", "четырьмя", "четырех" },
            Soft("пят"), Soft("шест"), Soft("сем"),
            new string[] { "восемь", "восьми", "восьми", "восемь", "восемью", "восьми" },
            Soft("девят"), Soft("десят"),
            Soft("одиннадцат"), Soft("двенадцат"), Soft("тринадцат"), Soft("четырнадцат"),
            Soft("пятнадцат"), Soft("шестнадцат"), Soft("семнадцат"), Soft("восемнадцат"), Soft("девятнадцат")
        };

        private static readonly string[][] FemaleUnits =
        {
            null,
            new string[] { "одна", "одной", "одной", "одну", "одной", "одной" },
            new string[] { "две", "двух", "двум", "две", "двумя", "двух" }
        };

        /// <summary>
        /// Tens 20..90 by the tens digit. 50..80 are the unit word plus "десят" with both parts
        /// declined: пятьдесят, пятидесяти, пятьюдесятью.
        /// </summary>
        private static string Tens(int digit, int c)
        {
            switch (digit)
            {
                case 2: return Soft("двадцат")[c];
                case 3: return Soft("тридцат")[c];
                case 4: return c == 0 || c == 3 ? "сорок" : "сорока";
                case 9: return c == 0 || c == 3 ? "девяносто" : "девяноста";
                default: return Units[digit][c] + "десят" + new string[] { "", "и", "и", "", "ью", "и" }[c];
            }
        }

        /// <summary>
        /// Hundreds 100..900 by the hundreds digit: двести, двухсот, двумстам, двести, двумястами,
        /// двухстах; пятьсот, пятисот, пятистам, пятьсот, пятьюстами, пятистах.
        /// </summary>
        private static string Hundreds(int digit, int c)
        {
            if (digit == 1)
            {
                return c == 0 || c == 3 ? "сто" : "ста";
            }
            if (c == 0 || c == 3)
            {
                switch (digit)
                {
                    case 2: return "двести";
                    case 3: return "триста";
                    case 4: return "четыреста";
                    default: return Units[digit][0] + "сот";
                }
            }
            return Units[digit][c] + new string[] { null, "сот", "стам", null, "стами", "стах" }[c];
        }

        /// <summary>
        /// Scale nouns: stem, endings after a number ending in 1 (by case), after 2..4 in the
        /// nominative and accusative, and the genitive plural (used after 5..20 and 0 in the
        /// nominative and accusative).
        /// </summary>
        private class Scale
        {
            public string Stem;
            public string[] One;
            public string Few;
            public string GenitivePlural;
            public bool IsMale;
        }

        private static readonly Scale[] Scales =
        {
            new Scale { Stem = "миллиард", One = new string[] { "", "а", "у", "", "ом", "е" }, Few = "а", GenitivePlural = "ов", IsMale = true },
            new Scale { Stem = "миллион", One = new string[] { "", "а", "у", "", "ом", "е" }, Few = "а", GenitivePlural = "ов", IsMale = true },
            new Scale { Stem = "тысяч", One = new string[] { "а", "и", "е", "у", "ей", "е" }, Few = "и", GenitivePlural = "", IsMale = false }
        };

        private static string ScaleWord(Scale scale, int group, int c)
        {
            int n10 = group % 10;
            int n100 = group % 100;
            if (n10 == 1 && n100 != 11)
            {
                return scale.Stem + scale.One[c];
            }
            if (c == 0 || c == 3)
            {
                bool few = n10 >= 2 && n10 <= 4 && (n100 < 12 || n100 > 14);
                return scale.Stem + (few ? scale.Few : scale.GenitivePlural);
            }
            // In the other cases the noun stands in the plural of that case after any number.
            return scale.Stem + new string[] { null, scale.GenitivePlural, "ам", null, "ами", "ах" }[c];
        }

        /// <summary>
        /// Words for 1..999 in the given case and gender, added to words.
        /// </summary>
        private static void GroupToWords(int group, int c, bool isMale, List<string> words)
        {
            if (group >= 100)
            {
                words.Add(Hundreds(group / 100, c));
            }
            int rest = group % 100;
            if (rest >= 20)
            {
                words.Add(Tens(rest / 10, c));
                rest = rest % 10;
            }
            if (rest > 0)
            {
                words.Add(!isMale && rest <= 2 ? FemaleUnits[rest][c] : Units[rest][c]);
            }
        }

        /// <summary>
        /// A whole number in words, every part declined: 21 in the nominative gives "двадцать один"
        /// (male) or "двадцать одна" (female), in the genitive "двадцати одного"; 2000 gives "две
        /// тысячи". isMale is the gender of the counted noun; firstCapital makes the first letter
        /// upper case. A negative number starts with "минус".
        /// </summary>
        public static string NumeralsToTxt(int value, TextCase textCase, bool isMale, bool firstCapital)
        {
            int c = (int)textCase;
            long number = value;
            List<string> words = new List<string>();
            if (number < 0)
            {
                words.Add("минус");
                number = -number;
            }
            if (number == 0)
            {
                words.Add(Units[0][c]);
            }
            else
            {
                long divider = 1000000000;
                foreach (Scale scale in Scales)
                {
                    int group = (int)(number / divider % 1000);
                    if (group > 0)
                    {
                        GroupToWords(group, c, scale.IsMale, words);
                        words.Add(ScaleWord(scale, group, c));
                    }
                    divider /= 1000;
                }
                GroupToWords((int)(number % 1000), c, isMale, words);
            }

            string result = string.Join(" ", words);
            if (firstCapital)
            {
                result = char.ToUpper(result[0]) + result.Substring(1);
            }
            return result;
        }
    }
}
