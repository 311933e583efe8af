/*
 * Checks that the charge summary page names the student number column, and that the fee chart's
 * listed date ranges agree with one another.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace App.Tests
{
    [Collection("app")]
    public class ChargeTests
    {
        private readonly AppFactory app;

        public ChargeTests(AppFactory app)
        {
            this.app = app;
        }

        [Fact]
        public void ChargePageNamesTheStudentNumber()
        {
            var html = app.Get("/charge");
            Assert.Contains("<h2>学员缴费充值汇总</h2>", html);
            Assert.Contains("<th>学籍号</th>", html);
        }

        [Fact]
        public void FeeChartShowsTheRanges()
        {
            var html = app.Get("/feechart");
            string[] Range(string name)
            {
                // Captures the two non-space tokens on either side of the en dash in "name：start –
                // end</li>".
                var match = Regex.Match(html, name + "：(\\S+) – (\\S+)</li>");
                return new[] { match.Groups[1].Value, match.Groups[2].Value };
            }
            var today = Range("今天")[0];
            var quarter = Range("本季度");
            // InRange compares the strings, which works only because the dates are zero-padded
            // year-month-day text.
            Assert.InRange(today, quarter[0], quarter[1]);
            Assert.Equal(System.DateTime.Parse(quarter[0]).AddDays(-1).ToString("yyyy-MM-dd"), Range("上季度")[1]);
            Assert.Equal(7, Regex.Matches(html, "<li>").Count);
        }
    }
}
