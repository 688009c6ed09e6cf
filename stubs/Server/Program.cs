// Local replacement of the app's outside server, for runs and tests on this machine.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 --data /tmp/wtdata
// Options: --urls (where to listen), --data DIR (default ./server-data),
//          --token-lifetime SECONDS (access token lifetime, default 3600).
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LocalServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => Web.Configure(o.SerializerOptions));

            var db = new Db(builder.Configuration["data"] ?? Path.Combine(Directory.GetCurrentDirectory(), "server-data"));
            var lifetime = int.TryParse(builder.Configuration["token-lifetime"], out var s) && s > 0 ? s : 3600;

            var app = builder.Build();
            app.MapGet("/health", () => Results.Text("ok"));
            IdentityEndpoints.Map(app, db, TimeSpan.FromSeconds(lifetime));
            ApiEndpoints.Map(app, db);
            Console.WriteLine("Data folder: " + db.Dir);
            app.Run();
        }
    }

    /// <summary>Small helpers shared by the endpoint files.</summary>
    public static class Web
    {
        public static readonly JsonSerializerOptions Json = Configure(new JsonSerializerOptions());

        /// <summary>Replies keep the property names as written (PascalCase, like the app's models);
        /// requests are read case-insensitively, fields included, numbers also from strings.</summary>
        public static JsonSerializerOptions Configure(JsonSerializerOptions o)
        {
            o.PropertyNamingPolicy = null;
            o.DictionaryKeyPolicy = null;
            o.PropertyNameCaseInsensitive = true;
            o.IncludeFields = true;
            o.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            o.ReadCommentHandling = JsonCommentHandling.Skip;
            o.AllowTrailingCommas = true;
            return o;
        }

        /// <summary>Reads the JSON body as T; null when it is missing or not valid JSON.</summary>
        public static async Task<T> Read<T>(HttpRequest r) where T : class
        {
            try { return await JsonSerializer.DeserializeAsync<T>(r.Body, Json); }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NotSupportedException) { return null; }
        }

        /// <summary>The token after "Bearer", or "" when the header is missing or bare.</summary>
        public static string Bearer(HttpRequest r)
        {
            var h = r.Headers.Authorization.ToString();
            return h.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase) ? h.Substring(6).Trim() : "";
        }

        /// <summary>The unexpired token pair named by the Bearer header, or null. Call under db.Gate.</summary>
        public static TokenPair Session(Db db, HttpRequest r)
        {
            var t = Bearer(r);
            if (t.Length == 0) return null;
            return db.Tokens.Items.FirstOrDefault(p => p.AccessToken == t && p.AccessExpires > DateTimeOffset.UtcNow);
        }

        /// <summary>The account behind the Bearer header, or null. Call under db.Gate.</summary>
        public static Account User(Db db, HttpRequest r)
        {
            var s = Session(db, r);
            return s == null ? null : db.Accounts.Items.FirstOrDefault(a => a.Id == s.AccountId);
        }

        public static string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}";

        public static string RandomToken(int bytes = 32) =>
            Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public static bool IsEmail(string s)
        {
            if (string.IsNullOrWhiteSpace(s) || s.Trim() != s || !s.Contains('@')) return false;
            try { return new MailAddress(s).Address == s && s.Split('@')[1].Contains('.'); }
            catch (FormatException) { return false; }
        }

        /// <summary>A property of a JSON object by name, ignoring case.</summary>
        public static JsonNode Get(JsonObject o, string name) =>
            o?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        public static string Str(JsonObject o, string name)
        {
            var n = Get(o, name);
            return n is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
        }

        public static long Long(JsonObject o, string name) =>
            long.TryParse(Str(o, name), out var l) ? l : 0;

        public static Guid Guid(JsonObject o, string name) =>
            System.Guid.TryParse(Str(o, name), out var g) ? g : System.Guid.Empty;

        public static IResult Text(int status, string text) => Results.Text(text, "text/plain; charset=utf-8", null, status);
    }
}
