/*
 * Computes date ranges for today, yesterday, the current and previous month, quarter and year as
 * "yyyy-MM-dd" strings, places them in ViewBag, and renders the fee chart view.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Wlniao.i;

namespace App.Controllers {
    public partial class appController : iController {
        /// <summary>
        /// 收费统计图
        /// </summary>
        public IActionResult feechart()
        {
            DateTime now = System.DateTime.Now;
            // Zero-based offset of the current quarter's first month from January, e.g. May gives
            // 5/3*3 = 3 (April).
            int mon = now.Month / 3 * 3;
            // Months 3, 6, 9 and 12 would give the next quarter's offset, e.g. June gives 6, so
            // they step back to 3.
            if (now.Month % 3 == 0)
            {
                mon -= 3;
            }
            ViewBag.Today = now.ToString("yyyy-MM-dd");
            ViewBag.Yeserday = now.AddDays(-1).ToString("yyyy-MM-dd");
            ViewBag.MonthStart = now.ToString("yyyy-MM-01");
            // First day of next month minus one day gives the month's last day.
            ViewBag.MonthEnd = System.Convert.ToDateTime(now.AddMonths(1).ToString("yyyy-MM-01")).AddDays(-1).ToString("yyyy-MM-dd");
            ViewBag.QuarterStart = new DateTime(now.Year, 1, 1).AddMonths(mon).ToString("yyyy-MM-01");
            ViewBag.QuarterEnd = new DateTime(now.Year, 1, 1).AddMonths(mon + 3).AddDays(-1).ToString("yyyy-MM-dd");
            ViewBag.PrevYearStart = now.AddYears(-1).ToString("yyyy-01-01");
            ViewBag.PrevYearEnd = now.AddYears(-1).ToString("yyyy-12-31");
            ViewBag.PrevMonthStart = now.AddMonths(-1).ToString("yyyy-MM-01");
            ViewBag.PrevMonthEnd = System.Convert.ToDateTime(now.ToString("yyyy-MM-01")).AddDays(-1).ToString("yyyy-MM-dd");
            // In the first quarter mon - 3 is -3, so this lands on October of the previous year.
            ViewBag.PrevQuarterStart = new DateTime(now.Year, 1, 1).AddMonths(mon - 3).ToString("yyyy-MM-01");
            ViewBag.PrevQuarterEnd = new DateTime(now.Year, 1, 1).AddMonths(mon).AddDays(-1).ToString("yyyy-MM-dd");
            return View("~/Views/charge/feechart.cshtml");
        }
    }
}
