/*
 * Builds and starts the web app, with MVC views and MyContext on MySQL through the "MyContext"
 * connection string, and creates the schema at startup when the database is missing.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace App
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllersWithViews();
            // An encoder allowing all Unicode ranges keeps Chinese text in views unescaped, so it
            // is not turned into character references.
            builder.Services.AddSingleton(HtmlEncoder.Create(UnicodeRanges.All));
            builder.Services.AddDbContext<Models.MyContext>((services, options) => options.UseMySql(services.GetRequiredService<IConfiguration>().GetConnectionString("MyContext"), new MariaDbServerVersion(new Version(10, 11))));
            var app = builder.Build();
            using (var scope = app.Services.CreateScope())
            {
                scope.ServiceProvider.GetRequiredService<Models.MyContext>().Database.EnsureCreated();
            }
            // The single path segment names the action of the controller named app, so /student
            // calls its student action.
            app.MapControllerRoute("default", "{action}", new { controller = "app" });
            app.Run();
        }
    }
}
