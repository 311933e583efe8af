// Replacement for Wlniao.Data.Pager of the Wlniao framework: one page of a list, written from its callers.
using System.Collections.Generic;

namespace Wlniao.Data
{
    public class Pager<T>
    {
        public int index { get; set; }
        public int size { get; set; }
        public int total { get; set; }
        public string message { get; set; }
        public List<T> rows { get; set; } = new List<T>();
    }
}
