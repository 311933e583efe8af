/*
 * Payment and fee entities. A Pay names what it settles through from and fromid: the tests pair
 * "feeorder" with a FeeOrder id and "retainer" with a RetainerFee id. FeeOrderDetail rows join
 * their FeeOrder through feeorder, and FeeOrder and RetainerFee each point at a Student id through
 * student.
 */
namespace App.Models
{
    public class Pay
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public string payid { get; set; }
        public string organ { get; set; }
        public string payee { get; set; }
        public string from { get; set; }
        public string fromid { get; set; }
        public string payorder { get; set; }
        public int payway { get; set; }
        public double amount { get; set; }
        /// <summary>
        /// The tests expect a receipt for a Pay whose paytime is 0 to redirect to /pay instead of
        /// rendering.
        /// </summary>
        public long paytime { get; set; }
    }

    public class FeeOrder
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public string student { get; set; }
    }

    public class FeeOrderDetail
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public string feeorder { get; set; }
        public string feescale { get; set; }
        public string feescalename { get; set; }
        public string begintime { get; set; }
        public string endtime { get; set; }
        public double price { get; set; }
        public double count { get; set; }
        public double discount { get; set; }
        public double amount { get; set; }
    }

    public class RetainerFee
    {
        public string id { get; set; }
        public string wkey { get; set; }
        public string student { get; set; }
        public int type { get; set; }
        public double amount { get; set; }
    }
}
