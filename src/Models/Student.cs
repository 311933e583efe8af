/*
 * Student, term, class and enrolment entities. An Entrance links a student, term, class and organ
 * by their ids, and the tests expect enrolling also to set the Student's state to 1 and its
 * classes to the class id.
 */
namespace App.Models
{
    public class Student
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public string organ { get; set; }
        public string classes { get; set; }
        public string studentid { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Filled in on save. The tests expect 王小明 to give "WXM:W X M": the initials, a colon, then
        /// the same letters separated by spaces.
        /// </summary>
        public string pinying { get; set; }
        public int sex { get; set; }
        public string idnumber { get; set; }
        /// <summary>
        /// The tests expect these three fields to be read from the eight digits after the sixth of
        /// idnumber, so 110101201905060011 gives 2019, 5, 6.
        /// </summary>
        public int birthdayyear { get; set; }
        public int birthdaymonth { get; set; }
        public int birthdayday { get; set; }
        public int enrollmentyear { get; set; }
        public string relationship1 { get; set; }
        public string parentname1 { get; set; }
        public string telnumber1 { get; set; }
        public string relationship2 { get; set; }
        public string parentname2 { get; set; }
        public string telnumber2 { get; set; }
        public string remarks { get; set; }
        public int state { get; set; }
        public int islock { get; set; }
        /// <summary>
        /// Deletion sets this to 1 and keeps the row, and the tests expect deleted students to drop
        /// out of the list.
        /// </summary>
        public int del { get; set; }
    }

    public class Term
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public int state { get; set; }
    }

    public class Classes
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public string organ { get; set; }
        public string name { get; set; }
    }

    public class Entrance
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public string student { get; set; }
        public string term { get; set; }
        public string classes { get; set; }
        public string organ { get; set; }
        public string entertime { get; set; }
        public int islock { get; set; }
        public long create { get; set; }
    }
}
