// Replacement for Wlniao.Text.StringUtil of the Wlniao framework, written from its callers.
using System.Linq;
using System.Text.RegularExpressions;

namespace Wlniao.Text
{
    public static class StringUtil
    {
        public static bool IsNumber(string str)
        {
            return !string.IsNullOrEmpty(str) && str.All(char.IsAsciiDigit);
        }

        public static bool IsMobile(string str)
        {
            return Regex.IsMatch(str, @"^1[3-9]\d{9}$");
        }

        public static string ConvertToCHNNumber(int number, bool upper)
        {
            var digits = upper ? "零壹贰叁肆伍陆柒捌玖" : "零一二三四五六七八九";
            var units = upper ? "拾佰仟" : "十百千";
            var groups = new[] { number / 100000000, number / 10000 % 10000, number % 10000 };
            var names = new[] { "亿", "万", "" };
            var result = "";
            var zero = false;
            for (var g = 0; g < groups.Length; g++)
            {
                for (int p = 3, d = 1000; p >= 0; p--, d /= 10)
                {
                    var n = groups[g] / d % 10;
                    if (n == 0)
                    {
                        zero = result.Length > 0;
                        continue;
                    }
                    result += (zero ? "零" : "") + digits[n] + (p > 0 ? units[p - 1].ToString() : "");
                    zero = false;
                }
                if (groups[g] > 0)
                {
                    result += names[g];
                }
            }
            if (result.Length == 0)
            {
                return digits[0].ToString();
            }
            return !upper && result.StartsWith("一十") ? result.Substring(1) : result;
        }
    }
}
