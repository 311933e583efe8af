/*
 * EF Core context with one DbSet per entity table. Program.cs registers it on MySQL/MariaDB, and
 * the test fixture builds it directly against the same kind of server.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace App.Models
{
    public class MyContext : DbContext
    {
        public MyContext(DbContextOptions<MyContext> options) : base(options)
        {
        }

        public DbSet<Pay> Pay { get; set; }
        public DbSet<FeeOrder> FeeOrder { get; set; }
        public DbSet<FeeOrderDetail> FeeOrderDetail { get; set; }
        public DbSet<RetainerFee> RetainerFee { get; set; }
        public DbSet<Student> Student { get; set; }
        public DbSet<Term> Term { get; set; }
        public DbSet<Classes> Classes { get; set; }
        public DbSet<Entrance> Entrance { get; set; }

        public static string NewId()
        {
            // Gives a random GUID as hyphenated text, 36 characters long.
            return Guid.NewGuid().ToString();
        }
    }
}
