/*
 * Gives appController its MyContext through the constructor and keeps it in db for every action.
 */
using Wlniao;
using Wlniao.i;
using Microsoft.AspNetCore.Mvc;

namespace App.Controllers
{
    public partial class appController : iController
    {
        protected Models.MyContext db;

        public appController(Models.MyContext db)
        {
            this.db = db;
        }
    }
}
