/*
 * Tests of the /ticket receipt page for Pay rows written straight to the database by AddPay. They
 * cover a fee order receipt, prepaid fee receipts per type, and the error pages. Pay ids, payids
 * and student names differ between tests because the database is shared.
 */
using System.Net;
using App.Models;
using Xunit;

namespace App.Tests
{
    [Collection("app")]
    public class TicketTests
    {
        private readonly AppFactory app;

        public TicketTests(AppFactory app)
        {
            this.app = app;
        }

        /// <summary>
        /// ReceiptErrors expects a paytime of 0 to make the receipt redirect to /pay, so the
        /// default here is nonzero.
        /// </summary>
        private void AddPay(string id, string from, string fromid, double amount, long paytime = 1796900000)
        {
            using (var db = app.Db())
            {
                // payid is the id without its first character, so "p20260001" gets the payid
                // "20260001".
                db.Add(new Pay { id = id, wkey = "kindergarten", payid = id.Substring(1), organ = "organ1", payee = "account00000001", from = from, fromid = fromid, payorder = "", payway = 1, amount = amount, paytime = paytime });
                db.SaveChanges();
            }
        }

        [Fact]
        public void ReceiptListsTheFeeOrderLines()
        {
            var student = app.AddStudent("赵六", "t1", "1");
            using (var db = app.Db())
            {
                db.Add(new FeeOrder { id = "fo1", wkey = "kindergarten", student = student.id });
                db.Add(new FeeOrderDetail { id = "fd1", wkey = "kindergarten", feeorder = "fo1", feescale = "s1", feescalename = "保育费", begintime = "2026-09-01", endtime = "2026-09-30", price = 300, count = 1, amount = 300 });
                db.Add(new FeeOrderDetail { id = "fd2", wkey = "kindergarten", feeorder = "fo1", feescale = "s2", feescalename = "伙食费", begintime = "2026-09-01", endtime = "2026-11-30", price = 328.17, count = 3, discount = 50, amount = 984.5 });
                db.SaveChanges();
            }
            AddPay("p20260001", "feeorder", "fo1", 1234.5);
            // The receipt is expected to be found both by the Pay id and by its payid.
            foreach (var id in new[] { "p20260001", "20260001" })
            {
                var html = app.Get("/ticket?id=" + id);
                // 934.50 is fd2's amount 984.5 less its discount 50, not price times count. Adding
                // fd1's 300 gives 1234.50, which is the Pay amount and is also expected in words.
                foreach (var text in new[] { "阳光幼儿园 总园", "赵六", "20260001", "保育费", ">2026-09月<", "2026-09月 至 2026-11月", ">934.50<", "1234.50", "一千二百三十四元零五十分", "现金", "李老师" })
                {
                    Assert.Contains(text, html);
                }
            }
        }

        [Theory]
        [InlineData(2, 0.05, "预缴定金", "五分")]
        [InlineData(1, 12, "预缴费用", "十二元整")]
        [InlineData(4, 1005, "退款提现", "一千零五元整")]
        public void ReceiptOfARetainerNamesItsTypeAndSaysTheTotalInWords(int type, double amount, string line, string words)
        {
            // Each case needs its own student name, retainer id and Pay id, because all cases
            // share one database.
            var student = app.AddStudent("钱七" + type, "t2", "1");
            var id = "r" + type;
            using (var db = app.Db())
            {
                db.Add(new RetainerFee { id = id, wkey = "kindergarten", student = student.id, type = type, amount = amount });
                db.SaveChanges();
            }
            AddPay("p" + type + "00", "retainer", id, amount);
            var html = app.Get("/ticket?id=p" + type + "00");
            Assert.Contains(line, html);
            // The amount in words ends right before a tag: 0.05 gives 五分, 12 gives 十二元整, and 1005
            // gives 一千零五元整.
            Assert.Contains("大写：" + words + "<", html);
        }

        [Fact]
        public void ReceiptErrors()
        {
            Assert.Contains("<p>未指定要查看的单据</p>", app.Get("/ticket"));
            Assert.Contains("<p>要查看的单据无效</p>", app.Get("/ticket?id=nothing"));

            AddPay("p30000001", "feeorder", "fo3", 10, 0);
            var response = app.client.GetAsync("/ticket?id=p30000001").Result;
            // No FeeOrder fo3 exists, so the redirect for an unpaid Pay must happen before the
            // order is read.
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/pay?id=p30000001", response.Headers.Location.OriginalString);

            var student = app.AddStudent("孙八", "t3", "1");
            using (var db = app.Db())
            {
                db.Add(new RetainerFee { id = "r9", wkey = "kindergarten", student = student.id, type = 1, amount = 99 });
                db.SaveChanges();
            }
            AddPay("p30000002", "retainer", "r9", 100);
            // The Pay amount of 100 differs from the retainer's 99, and this receipt is expected
            // to fail to build.
            Assert.Contains("<p>单据生成失败，请稍后再试</p>", app.Get("/ticket?id=p30000002"));
        }
    }
}
