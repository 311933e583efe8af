/*
 * Handles every student request through one action, chosen by the request's method value. "set"
 * validates and saves a new or edited student, and "entrance" enrolls a batch of students into one
 * class for the active term. "del" soft-deletes, "lock" toggles the lock flag, "pager" returns a
 * filtered page and "get" returns one record; any other value renders the student page. Each
 * lookup filters on wkey, either directly with _wkey or through a class row already fetched with
 * it. Each writing branch checks an organ permission first, queues its changes on db and commits
 * them with one SaveChanges call, whose row count decides the reply.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Net.Http;
using System.Security.Cryptography;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Wlniao;
using Wlniao.Text;
using Wlniao.Data;
using Wlniao.i;
using Wlniao.XCore;
using Wlniao.Log;
using System.Linq.Expressions;
using App.Models;
using Convert = System.Convert;

namespace App.Controllers
{
    public partial class appController : Wlniao.i.iController
    {
        public IActionResult student()
        {
            // Id is shared by set, del, lock and get; in set an empty Id means a new student is
            // created.
            var Id = GetRequestNoSecurity("Id");
            if (method == "set")
            {
                // Without the editor permission nothing is read or written and the branch falls
                // through to NoPermission(false).
                if (PermissionOrgan("organs", "School_Student_Editor"))
                {
                    var _name = GetRequest("name");
                    var _sex = GetRequest("sex");
                    var _organ = GetRequest("organ");
                    var _idnumber = GetRequest("idnumber");
                    var _studentid = GetRequest("studentid");
                    var _relationship1 = GetRequest("relationship1");
                    var _parentname1 = GetRequest("parentname1");
                    var _telnumber1 = GetRequest("telnumber1");
                    var _relationship2 = GetRequest("relationship2");
                    var _parentname2 = GetRequest("parentname2");
                    var _telnumber2 = GetRequest("telnumber2");
                    var _remarks = GetRequest("remarks");
                    // The required-field checks run in this order and the first failure answers
                    // with its message, so nothing is saved.
                    if (string.IsNullOrEmpty(_name))
                        return Json(new { message = "姓名不能为空，请填写" });

                    if (string.IsNullOrEmpty(_idnumber))
                        return Json(new { message = "证件号不能为空，请填写" });

                    if (string.IsNullOrEmpty(_organ))
                        return Json(new { message = "校园未选择，请选择" });

                    if (string.IsNullOrEmpty(_studentid))
                        return Json(new { message = icommon.GetLabel("studentid", "学号") + "不能为空，请填写" });

                    // Phone numbers are optional, but a non-empty one must pass IsMobile; the
                    // message names the given relationship, or a default parent label when none
                    // was sent.
                    if (!string.IsNullOrEmpty(_telnumber1) && !Wlniao.Text.StringUtil.IsMobile(_telnumber1))
                        return Json(new { message = (string.IsNullOrEmpty(_relationship1) ? "家长一" : _relationship1) + "的手机号码格式错误，请返回修改" });

                    if (!string.IsNullOrEmpty(_telnumber2) && !Wlniao.Text.StringUtil.IsMobile(_telnumber2))
                        return Json(new { message = (string.IsNullOrEmpty(_relationship2) ? "家长二" : _relationship2) + "的手机号码格式错误，请返回修改" });

                    // A supplied Id must match an existing student under this wkey. An unmatched
                    // Id is rejected instead of silently creating a record. A new Student starts
                    // with empty name and pinying so the name-change test below always sees a
                    // difference and computes pinying.
                    var datainfo = string.IsNullOrEmpty(Id) ? null : db.Student.Where(a => a.wkey == _wkey && a.id == Id).FirstOrDefault();
                    if (datainfo == null)
                    {
                        if (string.IsNullOrEmpty(Id))
                        {
                            datainfo = new Student { wkey = _wkey, islock = 0, del = 0, name = "", pinying = "" };
                        }
                        else
                        {
                            return Json(new { message = "提交失败，要编辑的记录无效" });
                        }
                    }
                    // On a locked record (islock not 0) every field except remarks keeps its
                    // stored value, although the input was still validated above.
                    if (datainfo.islock == 0)
                    {
                        // Trimming happens before the name comparison below, so a name that
                        // differs only by surrounding spaces does not count as a change.
                        _name = _name.Trim();
                        _telnumber1 = _telnumber1.Trim();
                        _telnumber2 = _telnumber2.Trim();
                        _parentname1 = _parentname1.Trim();
                        _parentname2 = _parentname2.Trim();
                        _studentid = _studentid.Trim();
                        #region 修改用户名的时候需要相应修改拼音
                        try
                        {
                            // Pinying is recomputed only when the name changes and the GB2312
                            // encoding is available; it is stored as the spell, a colon, then the
                            // split pinyin in upper case. Any exception is swallowed, leaving the
                            // previous pinying (empty for a new student) while the save continues.
                            if (datainfo.name != _name && Wlniao.Encoding.GB2312 != null)
                            {
                                var ps = _name.GetChineseSpell();
                                var py = _name.Chs2PinyinSplit();
                                datainfo.pinying = ps + ":" + py.ToUpper();
                            }
                        }
                        catch
                        {
                        }
                        #endregion
                        datainfo.name = _name;
                        datainfo.sex = Convert.ToInt32(_sex);
                        datainfo.idnumber = _idnumber;
                        // Birth date is taken only from an 18-character id number whose first 17
                        // characters are digits, so a final X still passes. For example,
                        // 11010520150312123X gives year 2015, month 3, day 12. Any other id number
                        // leaves the stored birthday fields unchanged.
                        if(_idnumber.Length == 18 && Wlniao.Text.StringUtil.IsNumber(_idnumber.Substring(0,17)))
                        {
                            datainfo.birthdayyear = Convert.ToInt32(_idnumber.Substring(6, 4));
                            datainfo.birthdaymonth = Convert.ToInt32(_idnumber.Substring(10, 2));
                            datainfo.birthdayday = Convert.ToInt32(_idnumber.Substring(12, 2));
                        }
                        datainfo.relationship1 = _relationship1;
                        datainfo.parentname1 = _parentname1;
                        datainfo.telnumber1 = _telnumber1;
                        datainfo.relationship2 = _relationship2;
                        datainfo.parentname2 = _parentname2;
                        datainfo.telnumber2 = _telnumber2;
                        datainfo.organ = _organ;
                        datainfo.studentid = _studentid;
                    }
                    // Remarks are written even when the record is locked.
                    datainfo.remarks = _remarks;
                    #region 适配SaaS结构进行的保存处理
                    // A record without id is new: it gets an id from MyContext.NewId and is added;
                    // otherwise the existing tracked row is marked for update.
                    if (string.IsNullOrEmpty(datainfo.id))
                    {
                        datainfo.id = MyContext.NewId();
                        db.Add(datainfo);
                    }
                    else
                    {
                        db.Update(datainfo);
                    }
                    #endregion
                    // Zero affected rows is reported as a failure. On success the student's organ
                    // is written to the select_organ cookie.
                    if (db.SaveChanges() > 0)
                    {
                        Response.Cookies.Append("select_organ", datainfo.organ);
                        return Json(new { success = true, message = "提交成功，学员已更新" });
                    }
                    else
                    {
                        return Json(new { message = "提交失败，您的操作未保存" });
                    }
                }
                return NoPermission(false);
            }
            else if (method == "entrance")
            {
                if (PermissionOrgan("organs", "School_Student_Entrance"))
                {
                    #region 入学处理逻辑
                    var ids = GetRequest("ids").Split(',');
                    // The current term is the id of the first Term with state 1 under this wkey;
                    // without one, enrollment is refused.
                    var term = db.Term.Where(a => a.wkey == _wkey && a.state == 1).Select(a => a.id).FirstOrDefault();
                    var classes = GetRequest("classes");
                    var entertime = GetRequest("entertime");
                    if (string.IsNullOrEmpty(term))
                        return Json(new { message = "当前学期未选择，请选择" });
                    if (ids.Length == 0)
                        return Json(new { message = "入学人员未选择，请选择" });
                    if (string.IsNullOrEmpty(classes))
                        return Json(new { message = "入学班级未选择，请选择" });
                    if (string.IsNullOrEmpty(entertime))
                        return Json(new { message = "入学时间未选择，请选择" });

                    // The class must exist under this wkey and carry an organ, because each new
                    // entrance row copies that organ.
                    var _classes = db.Classes.Where(a => a.wkey == _wkey && a.id == classes).FirstOrDefault();
                    if (_classes == null || string.IsNullOrEmpty(_classes.organ))
                        return Json(new { message = "您选择的班级无效，请重新选择" });

                    // This builds a query without running it; each lookup inside the loop runs it
                    // again, narrowed to one student, to find that student's entrance for this
                    // term.
                    var _entranceall = db.Entrance.Where(a => a.wkey == _classes.wkey && a.term == term && ids.Contains(a.student));

                    // Any invalid student or class conflict returns from inside the loop before
                    // SaveChanges, so none of the batch is saved, including students already
                    // processed.
                    foreach (var id in ids)
                    {
                        var _student = db.Student.Where(a => a.wkey == _classes.wkey && a.id == id).FirstOrDefault();
                        if (_student == null)
                            return Json(new { message = "您选择了无效学员，请重新选择" });

                        var _entrance = _entranceall.Where(a => a.student == id).FirstOrDefault();
                        // Three cases: with no entrance this term, a new entrance row is added and
                        // the student is set to state 1 in this class. An entrance for the same
                        // class only refreshes the student. An entrance for a different class
                        // aborts the whole request.
                        if (_entrance == null)
                        {
                            _entrance = new Entrance
                            {
                                id = MyContext.NewId(),
                                wkey = _student.wkey,
                                student = _student.id,
                                term = term,
                                classes = _classes.id,
                                organ = _classes.organ,
                                entertime = entertime,
                                islock = 0,
                                create = Wlniao.DateTools.GetUnix(),
                            };
                            _student.state = 1;
                            _student.classes = _classes.id;
                            db.Update(_student);
                            db.Add(_entrance);
                        }
                        else if (_entrance.classes == _classes.id)
                        {
                            _student.state = 1;
                            _student.classes = _classes.id;
                            db.Update(_student);
                        }
                        else
                        {
                            return Json(new { message = "学员 " + _student.name + " 已入学本园的其他班级，如需修改请先从列表中移除" });
                        }
                    }
                    #endregion
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new { success = true, message = "提交成功，入学信息已保存" });
                    }
                    else
                    {
                        return Json(new { message = "提交失败，请稍后再试" });
                    }
                }
                return NoPermission(false);
            }
            else if (method == "del")
            {
                if (PermissionOrgan("organs", "School_Student_Delete"))
                {
                    // A missing record is answered with success true, so deleting twice is not an
                    // error; locked records are refused.
                    var datainfo = db.Student.Where(a => a.wkey == _wkey && a.id == Id).FirstOrDefault();
                    if (datainfo == null)
                    {
                        return Json(new { success = true, message = "要删除的记录无效" });
                    }
                    if (datainfo.islock > 0)
                    {
                        return Json(new { message = "记录已上锁，禁止删除" });
                    }
                    // Deletion only sets del to 1; the pager's filter on del == 0 is what hides
                    // the row.
                    datainfo.del = 1;
                    db.Update(datainfo);
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new { success = true, message = "提交成功，记录已删除" });
                    }
                    else
                    {
                        return Json(new { message = "提交失败，记录未删除" });
                    }
                }
                return NoPermission(false);
            }
            else if (method == "lock")
            {
                if (PermissionOrgan("organs", "School_Student_Verify"))
                {
                    var datainfo = db.Student.Where(a => a.wkey == _wkey && a.id == Id).FirstOrDefault();
                    if (datainfo == null)
                    {
                        return Json(new { message = "要操作的记录无效" });
                    }
                    // islock toggles: 0 becomes 1, and any other value becomes 0.
                    if (datainfo.islock == 0)
                    {
                        datainfo.islock = 1;
                    }
                    else
                    {
                        datainfo.islock = 0;
                    }
                    db.Update(datainfo);
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new { success = true, message = "提交成功，记录已上锁" });
                    }
                    else
                    {
                        return Json(new { message = "提交失败，记录未上锁" });
                    }
                }
                return NoPermission(false);
            }
            else if (method == "pager")
            {
                var key = GetRequest("key");
                var school = GetRequest("school");
                var pager = new Pager<object>();
                // Paging skips (page - 1) * rows records; page 3 with 20 rows skips 40 and takes
                // the next 20.
                pager.index = GetRequestInt("page");
                pager.size = GetRequestInt("rows");
                int f_state = GetRequestInt("state");
                int f_sex = GetRequestInt("sex");
                // Without a school no query runs and the pager returns only its message.
                if (string.IsNullOrEmpty(school))
                {
                    pager.message = "请选择需要管理的校园";
                }
                else
                {
                    try
                    {
                        // The base filter limits rows to this wkey, not deleted and in the chosen
                        // school; state and sex filters are added only when their value is 0 or
                        // more, so a negative value means no filter.
                        Expression<Func<Student, bool>> where = c => c.wkey == _wkey && c.del == 0 && c.organ == school;
                        if (f_state >= 0)
                        {
                            where = where.And(a => a.state == f_state);
                        }
                        if (f_sex >= 0)
                        {
                            where = where.And(a => a.sex == f_sex);
                        }
                        // key matches any part of the name.
                        if (!string.IsNullOrEmpty(key))
                        {
                            where = where.And(c => c.name.Contains(key));
                        }
                        // The total is counted with the same filter before paging, so it covers
                        // all matching students, not just this page.
                        pager.total = db.Student.Count(where);
                        var query = db.Student.Where(where);
                        // studentid is padded on the left to six characters with '0' before the
                        // descending sort, so "95" becomes "000095" and sorts after "100"
                        // ("000100"). Values of six or more characters are left as they are.
                        foreach (var row in query.OrderByDescending(c => c.studentid.PadLeft(6, '0')).Skip((pager.index - 1) * pager.size).Take(pager.size).ToList())
                        {
                            // Each row looks up its class name with a separate query; an empty
                            // class id, a missing class or an empty class name all give "".
                            var _classes = string.IsNullOrEmpty(row.classes) ? null : db.Classes.Where(a => a.wkey == row.wkey && a.id == row.classes).FirstOrDefault();
                            // For display, an empty studentid is shown as "无", relationship codes
                            // are turned into names through Enum.GetName with icommon, and sex 1
                            // and 2 map to labels while any other value shows "-".
                            pager.rows.Add(new
                            {
                                id = row.id,
                                name = row.name,
                                studentid = string.IsNullOrEmpty(row.studentid) ? "无" : row.studentid,
                                idnumber = row.idnumber,
                                enrollmentyear = row.enrollmentyear,
                                relationship1 = Wlniao.i.Enum.GetName(this.icommon, row.relationship1),
                                parentname1 = row.parentname1,
                                telnumber1 = row.telnumber1,
                                relationship2 = Wlniao.i.Enum.GetName(this.icommon, row.relationship2),
                                parentname2 = row.parentname2,
                                telnumber2 = row.telnumber2,
                                classes = _classes == null || string.IsNullOrEmpty(_classes.name) ? "" : _classes.name,
                                remarks = row.remarks,
                                state = row.state,
                                sex = row.sex == 1 ? "男孩" : row.sex == 2 ? "女孩" : "-",
                                islock = row.islock,
                            });
                        }
                    }
                    catch (Exception exp)
                    {
                        // Any query error is logged and its message returned in pager.message,
                        // together with whatever rows were added before it.
                        Loger.Error(exp.Message);
                        pager.message = exp.Message;
                    }
                }
                return Json(pager);
            }
            else if (method == "get")
            {
                // get does no permission check; an unknown Id returns an empty body.
                var datainfo = db.Student.Where(a => a.wkey == _wkey && a.id == Id).FirstOrDefault();
                if (datainfo == null)
                {
                    return JsonStr("");
                }
                return Json(new
                {
                    id = datainfo.id,
                    name = datainfo.name,
                    sex = datainfo.sex,
                    organ = datainfo.organ,
                    studentid = datainfo.studentid,
                    idnumber = datainfo.idnumber,
                    relationship1 = datainfo.relationship1,
                    parentname1 = datainfo.parentname1,
                    telnumber1 = datainfo.telnumber1,
                    relationship2 = datainfo.relationship2,
                    parentname2 = datainfo.parentname2,
                    telnumber2 = datainfo.telnumber2,
                    remarks = datainfo.remarks,
                    islock = datainfo.islock,
                });
            }
            else if (PermissionOrgan("organs", "School_Student"))
            {
                // The studentid label comes from the same icommon.GetLabel source used in the set
                // validation message, so the page and the error agree.
                ViewBag.Label_studentid = icommon.GetLabel("studentid", "学号");
                return View("~/Views/school/student.cshtml");
            }
            return NoPermission(false);
        }
    }
}
