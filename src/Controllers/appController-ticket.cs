/*
 * Builds a printable receipt for one payment record, limited to the current _wkey. The ticket
 * action finds the Pay row by numeric payid or by id and sends unpaid records to /pay. It then
 * builds an HTML table of fee lines, either from FeeOrderDetail rows or from a single RetainerFee
 * row. The line totals are summed and must match the stored payment amount, and the organ and
 * student names must resolve. Only then does the view get the table, payer details, date, payment
 * method and the total in Chinese uppercase; otherwise errorMsg is set and the same view renders.
 */
using Wlniao;
using Wlniao.i;
using Wlniao.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace App.Controllers
{
    public partial class appController : iController
    {
        /// <summary>
        /// 查看收据
        /// </summary>
        public IActionResult ticket()
        {
            // An empty id stops here with an error message; the ticket view is still returned at
            // the end.
            var id = base.GetRequest("id", "");
            // Border style shared by every table cell built below and also handed to the view as
            // Border.
            string bortk = "2px solid #111111";
            if (string.IsNullOrEmpty(id))
            {
                base.errorMsg = "未指定要查看的单据";
            }
            else
            {
                Models.Pay pay = null;
                // A purely numeric id is matched against payid and anything else against the
                // record id; both lookups are restricted to the current _wkey.
                if (StringUtil.IsNumber(id))
                {
                    pay = db.Pay.Where(a => a.wkey == _wkey && a.payid == id).FirstOrDefault();
                }
                else
                {
                    pay = db.Pay.Where(a => a.wkey == _wkey && a.id == id).FirstOrDefault();
                }
                if (pay == null)
                {
                    base.errorMsg = "要查看的单据无效";
                }
                else if (pay.paytime == 0)
                {
                    // A paytime of zero gives no receipt; the caller is redirected to the pay page
                    // for that record instead.
                    return Redirect("/pay?id=" + pay.id);
                }
                else
                {
                    var pday = Wlniao.DateTools.Convert(pay.paytime);
                    var organ = Wlniao.i.Organ.GetFullName(icommon, pay.organ);
                    // A payee value shorter than 15 characters is not looked up and ends up
                    // displayed as 无.
                    var payee = pay.payee.Length < 15 ? "" : Wlniao.i.Account.GetName(icommon, pay.payee);
                    var student = "";
                    var feehtml = "";
                    var flines = 0;
                    // flines counts table rows, and amount accumulates the net line totals that
                    // are later checked against pay.amount.
                    var amount = 0.0;
                    // Only feeorder and retainer sources produce fee lines and a student name; for
                    // any other from value student stays empty, so the final check always rejects
                    // the receipt.
                    if (pay.from == "feeorder")
                    {
                        var order = db.FeeOrder.Where(a => a.wkey == pay.wkey && a.id == pay.fromid).FirstOrDefault();
                        if (order != null)
                        {
                            // The student name is resolved through the order; if none is found,
                            // the final check rejects the receipt.
                            student = db.Student.Where(a => a.wkey == order.wkey && a.id == order.student).Select(a => a.name).FirstOrDefault();
                            var fs = db.FeeOrderDetail.Where(a => a.wkey == pay.wkey && a.feeorder == pay.fromid).OrderBy(a => a.feescale).OrderByDescending(a => a.count);
                            foreach (var sd in fs)
                            {
                                var times = "";
                                // The period column is filled only when both values are ten
                                // characters long. Equal values show the single date, and values
                                // sharing their first seven characters show that prefix plus 月.
                                // Otherwise a from–to month range is shown, and any other lengths
                                // leave the column blank.
                                if (sd.begintime.Length == 10 && sd.endtime.Length == 10)
                                {
                                    if (sd.begintime == sd.endtime)
                                    {
                                        times = sd.begintime;
                                    }
                                    else if (sd.begintime.Substring(0, 7) == sd.endtime.Substring(0, 7))
                                    {
                                        times = sd.begintime.Substring(0, 7) + "月";
                                    }
                                    else
                                    {
                                        times = sd.begintime.Substring(0, 7) + "月 至 " + sd.endtime.Substring(0, 7) + "月";
                                    }
                                }
                                // Row numbering starts at 1 and carries on into the padding rows
                                // added below.
                                flines++;
                                feehtml += "<tr>";
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none\">" + flines + "</td>";
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">" + System.Net.WebUtility.HtmlEncode(sd.feescalename) + "</td>";
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">" + System.Net.WebUtility.HtmlEncode(times) + "</td>";
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">" + sd.price.ToString("F2") + "</td>";
                                // Whole counts drop their decimals, so 3 shows as 3 while 2.5
                                // stays 2.50; a zero discount leaves its cell empty.
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">" + sd.count.ToString("F2").Replace(".00", "") + "</td>";
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">" + (sd.discount > 0 ? sd.discount.ToString("F2").Replace(".00", "") : "") + "</td>";
                                // Each line's net value is amount minus discount, and the same
                                // value is added to the running total; e.g. amount 300 with
                                // discount 20 shows 280.00 and adds 280.
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">" + (sd.amount - sd.discount).ToString("F2") + "</td>";
                                feehtml += "</tr>";
                                amount += (sd.amount - sd.discount);
                            }
                        }
                        else
                        {
                            errorMsg = "缴费清单加载失败";
                        }
                    }
                    else if (pay.from == "retainer")
                    {
                        var order = db.RetainerFee.Where(a => a.wkey == pay.wkey && a.id == pay.fromid).FirstOrDefault();
                        if (order != null)
                        {
                            // A retainer payment yields exactly one row, labelled by order.type,
                            // with only the name and final amount columns filled.
                            flines++;
                            student = db.Student.Where(a => a.wkey == this._wkey && a.id == order.student).Select(a => a.name).FirstOrDefault();
                            feehtml += "<tr>";
                            feehtml += "  <td style=\"border:" + bortk + ";border-top:none\">" + flines + "</td>";
                            if (order.type == 0)
                            {
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">费用抵扣</td>";
                            }
                            else if (order.type == 1)
                            {
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">预缴费用</td>";
                            }
                            else if (order.type == 2)
                            {
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">预缴定金</td>";
                            }
                            else if (order.type == 3)
                            {
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">退费入账</td>";
                            }
                            else if (order.type == 4)
                            {
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">退款提现</td>";
                            }
                            else
                            {
                                feehtml += "  <td style=\"border:" + bortk + ";border-top:none;border-left:none\">其他</td>";
                            }
                            feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                            feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                            feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                            feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                            // The row shows pay.amount while the running total takes order.amount,
                            // so both must agree to two decimals for the receipt to pass the check
                            // below.
                            feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\">" + pay.amount.ToString("F2") + "</td>";
                            feehtml += "</tr>";
                            amount += order.amount;
                        }
                        else
                        {
                            errorMsg = "预缴费用信息加载失败";
                        }
                    }
                    // Pads the table with empty numbered rows up to four rows; e.g. one fee line
                    // gets rows 2 to 4 added, while five lines get none.
                    while (flines < 4)
                    {
                        flines++;
                        feehtml += "<tr><td style=\"border:" + bortk + ";border-top:none\">" + flines + "</td>";
                        feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                        feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                        feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                        feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                        feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td>";
                        feehtml += "<td style=\"border:" + bortk + ";border-top:none;border-left:none\"></td></tr>";
                    }
                    var chktotal = amount.ToString("F2");
                    // Both totals are compared as F2 strings, not as raw doubles. A missing organ
                    // name, a missing student name or a mismatched total sets errorMsg, and no
                    // receipt data is put into ViewBag.
                    if (string.IsNullOrEmpty(organ) || string.IsNullOrEmpty(student) || chktotal != pay.amount.ToString("F2"))
                    {
                        errorMsg = "单据生成失败，请稍后再试";
                    }
                    else
                    {
                        base.ViewBag.Border = bortk;
                        base.ViewBag.HtmlList = feehtml;
                        base.ViewBag.OrganName = organ;
                        base.ViewBag.StudentName = student;
                        base.ViewBag.PayId = pay.payid;
                        // An empty payment order number or payee name is displayed as 无.
                        base.ViewBag.PayOrder = string.IsNullOrEmpty(pay.payorder) ? "无" : pay.payorder;
                        base.ViewBag.AccountName = string.IsNullOrEmpty(payee) ? "无" : payee;
                        base.ViewBag.Year = pday.Year.ToString();
                        base.ViewBag.Month = pday.Month.ToString();
                        base.ViewBag.Day = pday.Day.ToString();
                        base.ViewBag.TotalPrice = chktotal;
                        // Payment methods 1 to 7 map to fixed labels; any other value shows an
                        // empty method.
                        switch (pay.payway)
                        {
                            case 1: ViewBag.PayWay = "现金"; break;
                            case 2: ViewBag.PayWay = "刷卡"; break;
                            case 3: ViewBag.PayWay = "微信支付"; break;
                            case 4: ViewBag.PayWay = "支付"; break;
                            case 5: ViewBag.PayWay = "转账代扣"; break;
                            case 6: ViewBag.PayWay = "预缴抵扣"; break;
                            case 7: ViewBag.PayWay = "其他"; break;
                            default: ViewBag.PayWay = ""; break;
                        }
                        // chktotal comes from F2, so splitting on the dot gives the integer part
                        // and a two-digit fraction.
                        var ranlist = Wlniao.StringExtend.SplitBy(chktotal, ".");
                        var chntotal = "";
                        // An integer part of zero gets no 元 segment, so 0.50 produces only the
                        // fraction text.
                        if (ranlist[0] != "0")
                        {
                            chntotal = StringUtil.ConvertToCHNNumber(Wlniao.Convert.ToInt(ranlist[0]), false) + "元";
                        }
                        // A fraction of 00 appends 整, so 120.00 gives the converted 120 followed
                        // by 元整. A fraction with a leading zero, such as 120.05, adds 零 only when
                        // an integer segment exists. It then converts ToInt of 05, which is 5,
                        // followed by 分.
                        if (ranlist[1] == "00")
                        {
                            chntotal += "整";
                        }
                        else if (ranlist[1][0] == '0')
                        {
                            if (chntotal.Length > 0)
                            {
                                chntotal += "零";
                            }
                            chntotal += StringUtil.ConvertToCHNNumber(Wlniao.Convert.ToInt(ranlist[1]), false) + "分";
                        }
                        else
                        {
                            // A fraction without a leading zero always gets 零 first, even when the
                            // integer part was zero, and the whole two-digit value is converted
                            // before 分.
                            chntotal += "零";
                            chntotal += StringUtil.ConvertToCHNNumber(Wlniao.Convert.ToInt(ranlist[1]), false) + "分";
                        }
                        base.ViewBag.CHNTotalPrice = chntotal;
                    }
                }
            }
            // Reached in every case except the unpaid redirect, both for a complete receipt and
            // when errorMsg was set along the way.
            return View("~/Views/app/ticket.cshtml");
        }
    }
}
