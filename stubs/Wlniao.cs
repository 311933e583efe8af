// Replacement for the parts of the Wlniao framework that the program calls (namespace Wlniao): dates, numbers,
// the GB2312 encoding and string helpers, written from their callers.
using System;

namespace Wlniao
{
    public static class DateTools
    {
        public static DateTime Convert(long unix)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unix).LocalDateTime;
        }

        public static long GetUnix()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }

    public static class Convert
    {
        public static int ToInt(string str)
        {
            int.TryParse(str, out var value);
            return value;
        }
    }

    public static class Encoding
    {
        public static System.Text.Encoding GB2312
        {
            get
            {
                try
                {
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    return System.Text.Encoding.GetEncoding("GB2312");
                }
                catch
                {
                    return null;
                }
            }
        }
    }

    public static class StringExtend
    {
        // GB2312 codes at which level-1 characters (in pinyin order) start with each letter; the last one ends level 1
        private static readonly int[] spellStarts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        private const string spellLetters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        public static string[] SplitBy(this string str, string separator)
        {
            return str.Split(separator);
        }

        public static string GetChineseSpell(this string str)
        {
            var spell = "";
            var gb2312 = Encoding.GB2312;
            foreach (var c in str)
            {
                var bytes = gb2312.GetBytes(c.ToString());
                var code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                var letter = Array.FindLastIndex(spellStarts, a => a <= code);
                spell += letter >= 0 && letter < spellLetters.Length ? spellLetters[letter] : c;
            }
            return spell;
        }

        // Plain stand-in: whole pinyin syllables need a dictionary that no served package has,
        // so this gives the first letters of GetChineseSpell separated by single spaces.
        public static string Chs2PinyinSplit(this string str)
        {
            return string.Join(" ", str.GetChineseSpell().ToCharArray());
        }
    }
}
