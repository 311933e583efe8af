/*
 * xUnit fixture that hosts the app in memory against the app_test MariaDB database. It offers
 * helpers to fetch pages, JSON and message fields, and to add students through the app itself. One
 * instance serves the whole "app" collection, so its client and database persist across those
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using App.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace App.Tests
{
    public class AppFactory : WebApplicationFactory<Program>
    {
        private const string connection = "Server=localhost;Database=app_test;User=app;Password=app";
        public readonly HttpClient client;

        public AppFactory()
        {
            using (var db = Db())
            {
                // The database is dropped before the client exists. Creating the client starts the
                // host, whose startup EnsureCreated then builds fresh tables.
                db.Database.EnsureDeleted();
            }
            // With no redirects followed, tests can assert a 302 and its Location. With no cookie
            // store, a cookie set by one request never reaches the next.
            client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = false });
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Added after the default sources, this entry overrides any configured MyContext
            // connection string.
            builder.ConfigureAppConfiguration((context, config) => config.AddInMemoryCollection(new Dictionary<string, string> { { "ConnectionStrings:MyContext", connection } }));
        }

        public MyContext Db()
        {
            return new MyContext(new DbContextOptionsBuilder<MyContext>().UseMySql(connection, new MariaDbServerVersion(new Version(10, 11))).Options);
        }

        public string Get(string url)
        {
            // GetStringAsync throws on a non-success status, so the 403 and 302 cases use the
            // client's GetAsync instead.
            return client.GetStringAsync(url).Result;
        }

        public JsonElement Json(string url)
        {
            return JsonDocument.Parse(Get(url)).RootElement;
        }

        public string Message(string url)
        {
            return Json(url).GetProperty("message").GetString();
        }

        public Student AddStudent(string name, string organ, string studentid, string more = "&sex=1&idnumber=1")
        {
            Assert.Equal("提交成功，学员已更新", Message("/student?method=set&name=" + name + "&organ=" + organ + "&studentid=" + studentid + more));
            using (var db = Db())
            {
                // This looks the student up with Single by name, so every added student needs a
                // name that is unique in the shared database.
                return db.Student.Single(a => a.name == name);
            }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFactory>
    {
    }
}
