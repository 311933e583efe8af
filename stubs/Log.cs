// Replacement for Wlniao.Log.Loger of the Wlniao framework: one line on standard error.
using System;

namespace Wlniao.Log
{
    public static class Loger
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
