/*
 * Hosts the site's Web API routes in memory for tests, with helpers to call actions and to run SQL
 * directly. One HttpClient wraps an HttpServer built from the site's configuration, so no request
 * opens a socket. Actions answer an OKResponse serialized into a JSON string. Get and Post unwrap
 * that string and parse the object inside, while Text returns the raw body for actions that answer
 * something else. Sql opens its own connection for each call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OKPlatform.Tests
{
    // The site as the mini-program reaches it: WebApiConfig.Register in an in-memory HttpServer,
    // on the database okmall_test that run.sh loads from db/okmall.sql.
    static class Site
    {
        /// <summary>
        /// Built once, when Site is first used, and shared by every test.
        /// </summary>
        static readonly HttpClient client = Create();

        static HttpClient Create()
        {
            HttpConfiguration config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // Controllers are looked up only in the assembly that holds WebApiConfig, not in every
            // assembly loaded into the test process.
            config.Services.Replace(typeof(IAssembliesResolver), new SiteAssemblies());
            // Finalizes routes and services before the first request.
            config.EnsureInitialized();
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        class SiteAssemblies : IAssembliesResolver
        {
            public ICollection<Assembly> GetAssemblies() => new[] { typeof(WebApiConfig).Assembly };
        }

        public static HttpResponseMessage Send(HttpMethod method, string url, object body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
            }
            // Blocks until the in-memory server has answered.
            return client.SendAsync(request).Result;
        }

        public static string Text(string url) => Send(HttpMethod.Get, url).Content.ReadAsStringAsync().Result;

        // the OKResponse in the JSON text that an action answers
        public static JObject Get(string url) => Answer(HttpMethod.Get, url, null);

        public static JObject Post(string url, object body = null) => Answer(HttpMethod.Post, url, body);

        static JObject Answer(HttpMethod method, string url, object body)
        {
            // The body is a JSON string whose content is itself JSON. It is first deserialized to
            // a string and then parsed as an object, so a body that is a bare object would fail
            // here.
            return JObject.Parse(JsonConvert.DeserializeObject<string>(Send(method, url, body).Content.ReadAsStringAsync().Result));
        }

        // runs SQL with its values as @p0, @p1, ...; answers the first column of the first row, or the new row's id
        public static object Sql(string sql, params object[] values)
        {
            using (MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings["okmall"].ConnectionString))
            using (MySqlCommand command = new MySqlCommand(sql, con))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Values are bound by position, as @p0, @p1, and so on.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                con.Open();
                // ExecuteScalar returns null when the statement yields no row, as an insert does.
                // A NULL column value comes back as DBNull instead.
                object first = command.ExecuteScalar();
                // Inserts therefore return LastInsertedId as a long, and selects return their
                // first value, such as count(*) as a long.
                return first ?? command.LastInsertedId;
            }
        }
    }
}
