/*
 * Drives the student action through its method parameter (set, get, lock, del, entrance, pager).
 * The tests check the JSON, message text and headers it returns, and the rows it leaves in the
 * shared database. Each test works in its own organ, o1 to o6, with its own student names, because
 * the database lives for the whole collection and AddStudent looks students up by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using App.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace App.Tests
{
    [Collection("app")]
    public class StudentTests
    {
        private readonly AppFactory app;

        public StudentTests(AppFactory app)
        {
            this.app = app;
        }

        [Fact]
        public void StudentPageNamesTheStudentNumberAndNeedsThePermission()
        {
            Assert.Contains("<th>学籍号</th>", app.Get("/student"));
            // Builds a second host whose configuration sets the first i:permissions entry to
            // School_Other. With that host, the student page is expected to answer 403.
            var other = app.WithWebHostBuilder(b => b.ConfigureAppConfiguration((c, config) => config.AddInMemoryCollection(new Dictionary<string, string> { { "i:permissions:0", "School_Other" } })));
            var response = other.CreateClient().GetAsync("/student").Result;
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }

        [Fact]
        public void SaveStudentAndGetItBack()
        {
            var response = app.client.GetAsync("/student?method=set&name=张三&sex=1&organ=o1&idnumber=110101201801021234&studentid=7&relationship1=father&telnumber1=13800138000").Result;
            Assert.Contains("success\":true", response.Content.ReadAsStringAsync().Result);
            // Saving is expected to set exactly one cookie, which remembers the chosen organ as
            // select_organ.
            Assert.StartsWith("select_organ=o1", response.Headers.GetValues("Set-Cookie").Single());
            string id;
            using (var db = app.Db())
            {
                id = db.Student.Single(a => a.name == "张三").id;
            }
            var student = app.Json("/student?method=get&Id=" + id);
            Assert.Equal("7", student.GetProperty("studentid").GetString());
            Assert.Equal("13800138000", student.GetProperty("telnumber1").GetString());
            // An unknown Id gives an empty body rather than JSON, hence Get here and not Json,
            // which would fail to parse it.
            Assert.Equal("", app.Get("/student?method=get&Id=nobody"));
        }

        [Fact]
        public void SaveStudentChecksAndFills()
        {
            Assert.Equal("姓名不能为空，请填写", app.Message("/student?method=set&name=&sex=1&organ=o2&idnumber=1&studentid=1"));
            // The phone message starts with the relationship2 text, and 12345 is not an 11-digit
            // mobile number.
            Assert.Equal("妈妈的手机号码格式错误，请返回修改", app.Message("/student?method=set&name=王小明&sex=1&organ=o2&idnumber=1&studentid=1&relationship2=妈妈&telnumber2=12345"));
            // A set call with an Id acts as an edit, so it fails when no such student exists.
            Assert.Equal("提交失败，要编辑的记录无效", app.Message("/student?method=set&Id=nobody&name=王小明&sex=1&organ=o2&idnumber=1&studentid=1"));

            var student = app.AddStudent("王小明", "o2", "1", "&sex=1&idnumber=110101201905060011");
            Assert.Equal((2019, 5, 6), (student.birthdayyear, student.birthdaymonth, student.birthdayday));
            Assert.Equal("WXM:W X M", student.pinying);

            app.Message("/student?method=lock&Id=" + student.id);
            // This edits a locked student. The check below expects name, sex and studentid to stay
            // unchanged while the new remarks are stored.
            app.Message("/student?method=set&Id=" + student.id + "&name=王大明&sex=2&organ=o2&idnumber=1&studentid=2&remarks=转园");
            using (var db = app.Db())
            {
                var saved = db.Student.Single(a => a.id == student.id);
                Assert.Equal(("王小明", 1, "1", "转园"), (saved.name, saved.sex, saved.studentid, saved.remarks));
            }
        }

        [Fact]
        public void EnrolStudentsIntoAClassOfTheCurrentTerm()
        {
            var a = app.AddStudent("甲一", "o3", "1");
            var b = app.AddStudent("甲二", "o3", "2");
            // The url ends with classes=, so it sends an empty class unless an id is appended.
            var url = "/student?method=entrance&entertime=2026-09-01&ids=" + a.id + "," + b.id + "&classes=";
            // No Term has state 1 at this point, and this is the only test that adds terms to the
            // shared database.
            Assert.Equal("当前学期未选择，请选择", app.Message(url + "c1"));
            using (var db = app.Db())
            {
                db.Add(new Term { id = "t0", wkey = "kindergarten", state = 0 });
                // State 1 marks t1 as the current term, which the entrances below must carry; t0,
                // with state 0, is passed over.
                db.Add(new Term { id = "t1", wkey = "kindergarten", state = 1 });
                db.Add(new Classes { id = "c1", wkey = "kindergarten", organ = "o3", name = "小一班" });
                db.Add(new Classes { id = "c2", wkey = "kindergarten", organ = "o3", name = "小二班" });
                db.SaveChanges();
            }
            Assert.Equal("入学班级未选择，请选择", app.Message(url));
            Assert.Equal("您选择的班级无效，请重新选择", app.Message(url + "c9"));
            // A single unknown id among valid ones is expected to get this refusal.
            Assert.Equal("您选择了无效学员，请重新选择", app.Message(url.Replace(b.id, "nobody") + "c1"));

            Assert.Equal("提交成功，入学信息已保存", app.Message(url + "c1"));
            using (var db = app.Db())
            {
                Assert.Equal(2, db.Entrance.Count(e => e.term == "t1" && e.classes == "c1" && e.organ == "o3"));
                // Enrolling also sets each student's state to 1 and classes to the chosen class.
                Assert.All(db.Student.Where(s => s.organ == "o3"), s => Assert.Equal((1, "c1"), (s.state, s.classes)));
            }
            // A student already in c1 is refused a second class in the same organ, and the message
            // names that student.
            Assert.Equal("学员 甲一 已入学本园的其他班级，如需修改请先从列表中移除", app.Message("/student?method=entrance&entertime=2026-09-01&classes=c2&ids=" + a.id));
        }

        [Fact]
        public void DeleteStudentIsSoftAndRefusedWhenLocked()
        {
            var student = app.AddStudent("乙一", "o4", "1");
            // lock toggles islock, so this first call locks the student and the call after the
            // refusal unlocks it.
            app.Message("/student?method=lock&Id=" + student.id);
            Assert.Equal("记录已上锁，禁止删除", app.Message("/student?method=del&Id=" + student.id));
            app.Message("/student?method=lock&Id=" + student.id);
            Assert.Equal("提交成功，记录已删除", app.Message("/student?method=del&Id=" + student.id));
            using (var db = app.Db())
            {
                // Deletion is soft: the row stays, with del set to 1.
                Assert.Equal(1, db.Student.Single(a => a.id == student.id).del);
            }
            // The list test shows that state=-1 and sex=-1 apply no filter on those fields, yet
            // the deleted student is still not counted.
            Assert.Equal(0, app.Json("/student?method=pager&school=o4&page=1&rows=20&state=-1&sex=-1").GetProperty("total").GetInt32());
        }

        [Fact]
        public void LockTogglesTheStudent()
        {
            var student = app.AddStudent("丙一", "o5", "1");
            Assert.Equal("要操作的记录无效", app.Message("/student?method=lock&Id=nobody"));
            app.Message("/student?method=lock&Id=" + student.id);
            Assert.Equal(1, app.Json("/student?method=get&Id=" + student.id).GetProperty("islock").GetInt32());
            app.Message("/student?method=lock&Id=" + student.id);
            Assert.Equal(0, app.Json("/student?method=get&Id=" + student.id).GetProperty("islock").GetInt32());
        }

        [Fact]
        public void ListStudentsPagesFiltersAndOrders()
        {
            app.AddStudent("丁三", "o6", "3");
            app.AddStudent("丁十二", "o6", "12", "&sex=2&idnumber=1");
            app.AddStudent("戊一百", "o6", "100");
            var url = "/student?method=pager&school=o6&page=1&rows=20";
            var all = app.Json(url + "&state=-1&sex=-1");
            // The order 100, 12, 3 matches both the reverse of insertion order and the ascending
            // text order of studentid, so this line cannot tell the two apart.
            Assert.Equal(new[] { "100", "12", "3" }, all.GetProperty("rows").EnumerateArray().Select(r => r.GetProperty("studentid").GetString()));
            Assert.Equal("丁十二", app.Json(url + "&state=-1&sex=2").GetProperty("rows")[0].GetProperty("name").GetString());
            // key=丁 matches the two names starting with 丁 but not 戊一百.
            Assert.Equal(2, app.Json(url + "&state=-1&sex=-1&key=丁").GetProperty("total").GetInt32());
            // Nobody in o6 has been enrolled, which is what sets state 1, so no student matches.
            Assert.Equal(0, app.Json(url + "&state=1&sex=-1").GetProperty("total").GetInt32());
            var page = app.Json("/student?method=pager&school=o6&page=2&rows=2&state=-1&sex=-1");
            // Page 2 with a page size of 2 holds only the third row, while total still counts all
            // 3.
            Assert.Equal((3, "3"), (page.GetProperty("total").GetInt32(), page.GetProperty("rows")[0].GetProperty("studentid").GetString()));
            Assert.Equal("请选择需要管理的校园", app.Message("/student?method=pager&page=1&rows=20"));
        }
    }
}
