/*
 * Renders the student payment summary list page, passing the configured label for the student
 * number field to the view.
 */
using Wlniao;
using Wlniao.i;
using Microsoft.AspNetCore.Mvc;

namespace App.Controllers
{
    public partial class appController : Wlniao.i.iController
    {
        /// <summary>
        /// 学员缴费充值汇总列表
        /// </summary>
        public IActionResult charge()
        {
            ViewBag.Label_studentid = icommon.GetLabel("studentid", "学号");
            return View("~/Views/charge/charge.cshtml");
        }
    }
}
