// Local replacement of the app's outside server, for runs and tests on this machine.
// REST API: event log with sync cursor, meta info (any-data, holidays, what's new, debug data),
// feedback, work report export, subscriptions, commands and queries, realtime access key, and
// one test hook (POST stub/notifications).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace LocalServer
{
    public class SubscriptionRequest
    {
        public string ProductId, TransactionId, PurchaseToken, ItemName;
        public long ValidUntil;
        public int Type;
        public Guid AnonymToken;
    }

    /// <summary>An entry of whatsnew.json (shipped beside the program); no Platform: every platform.</summary>
    public class WhatsNewEntry
    {
        public string Platform, Lang, Title, Html;
        public int Version;
        public bool IsEnabled;
    }

    public static class ApiEndpoints
    {
        /// <summary>Product ids the app sells, with the months each one is valid for.</summary>
        static readonly Dictionary<string, int> Products = new Dictionary<string, int>
        {
            ["remove_ads_sub"] = 1, ["remove_ads_sub_3m"] = 3, ["remove_ads_sub_6m"] = 6,
        };

        public static void Map(WebApplication app, Db db)
        {
            // ---- events ----
            app.MapPost("/api/events", async (HttpRequest req) =>
            {
                var body = await Web.Read<JsonArray>(req);
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    if (acc == null) return Results.Unauthorized();
                    if (body == null) return Web.Text(400, "The body must be a JSON array of events.");
                    var known = db.Events.Items.Where(e => e.AccountId == acc.Id).Select(e => e.EventKey).ToHashSet();
                    var errors = new List<object>();
                    int processed = 0, added = 0;
                    foreach (var node in body)
                    {
                        var ev = node as JsonObject;
                        var key = EventKey(Web.Str(ev, "EventId"));
                        if (key == null)
                            errors.Add(new { Type = "InvalidEvent", Message = "An event has no EventId." });
                        else if (Web.Long(ev, "AccountId") != acc.Id)
                            errors.Add(new { Type = "AccountMismatch", Message = $"Event {key} belongs to account {Web.Long(ev, "AccountId")}, not {acc.Id}." });
                        else
                        {
                            processed++;
                            if (!known.Add(key)) continue; // a duplicate is accepted and not stored again
                            db.Events.Items.Add(new StoredEvent { Seq = db.NextSeq(), AccountId = acc.Id, EventKey = key, Body = (JsonObject)ev.DeepClone() });
                            added++;
                        }
                    }
                    if (added > 0) db.Events.Save();
                    return Results.Json(new { Ok = true, Processed = processed, Errors = errors });
                }
            });

            // Events after lastEventId in server order; all of them for an empty or unknown id. The
            // client picks its cursor by its own timestamps, so it may name an event that is newer
            // than one it has not seen yet: the reply also starts no later than the last sequence
            // number returned to this sign-in session (over-returning is safe, the client skips
            // events it has).
            app.MapGet("/api/events/get-by-event", (HttpRequest req, string? lastEventId) =>
            {
                lock (db.Gate)
                {
                    var session = Web.Session(db, req);
                    if (session == null) return Results.Unauthorized();
                    var mine = db.Events.Items.Where(e => e.AccountId == session.AccountId).ToList();
                    var key = EventKey(lastEventId);
                    long from = mine.FirstOrDefault(e => e.EventKey == key)?.Seq ?? 0;
                    if (session.Cursor >= 0) from = Math.Min(from, session.Cursor);
                    var reply = mine.Where(e => e.Seq > from).OrderBy(e => e.Seq).Select(e => e.Body).ToList();
                    var cursor = mine.Count == 0 ? 0 : mine.Max(e => e.Seq);
                    if (session.Cursor != cursor)
                    {
                        session.Cursor = cursor;
                        db.Tokens.Save();
                    }
                    return Results.Json(reply);
                }
            });

            // ---- meta info ----
            IResult AnyData(HttpRequest req)
            {
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    if (acc == null) return Results.Unauthorized();
                    var any = db.Events.Items.Any(e => e.AccountId == acc.Id);
                    return Results.Text(any ? "true" : "false", "application/json");
                }
            }
            app.MapGet("/api/metainfo/user/any-data", AnyData);
            app.MapGet("/api/metainfo/user/any-data/{part}", (HttpRequest req, string part) => AnyData(req));

            app.MapGet("/api/metainfo/holidays", (int year, int month, string? countryCode) =>
            {
                if (year < 1583 || year > 4099 || month < 1 || month > 12)
                    return Web.Text(400, "year must be 1583-4099 and month 1-12.");
                return Results.Json(Holidays.Days(countryCode, year, month));
            });

            app.MapGet("/api/metainfo/whatsnew", (HttpRequest req, string? platform, string? lang) =>
            {
                var e = FindWhatsNew(platform, lang);
                if (e == null) return Results.Json(new { IsEnabled = false, Url = (string)null, Version = 0 });
                var url = $"{Web.BaseUrl(req)}/pages/whatsnew?platform={Uri.EscapeDataString(platform ?? "")}&lang={Uri.EscapeDataString(e.Lang)}&version={e.Version}";
                return Results.Json(new { e.IsEnabled, Url = url, e.Version });
            });

            app.MapGet("/pages/whatsnew", (string? platform, string? lang, int? version) =>
            {
                var e = WhatsNewEntries().FirstOrDefault(x => ForPlatform(x, platform) && Same(x.Lang, lang) && x.Version == version);
                if (e == null) return Web.Text(404, "No such page.");
                return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>{WebUtility.HtmlEncode(e.Title)}</title></head>" +
                                       $"<body><h1>{WebUtility.HtmlEncode(e.Title)}</h1>{e.Html}</body></html>", "text/html; charset=utf-8");
            });

            app.MapPost("/api/metainfo/debug-data", async (HttpRequest req) =>
            {
                var body = await Web.Read<JsonNode>(req);
                if (body == null) return Web.Text(400, "The body must be JSON.");
                lock (db.Gate) db.Keep("debug-data", new JsonObject { ["ReceivedAt"] = DateTimeOffset.UtcNow, ["Body"] = body });
                return Results.Ok();
            });

            // ---- feedback: kept on disk and mailed to the outbox; never asks for sign-in ----
            app.MapPost("/api/service/feedback", async (HttpRequest req) =>
            {
                var body = await Web.Read<JsonObject>(req);
                if (body == null) return Web.Text(400, "The body must be a JSON object.");
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    db.Keep("feedback", new JsonObject { ["ReceivedAt"] = DateTimeOffset.UtcNow, ["AccountId"] = acc?.Id, ["Body"] = body.DeepClone() });
                    db.Mail("feedback@localhost", "Feedback from " + (Web.Str(body, "Email") ?? acc?.Email ?? "an anonymous user"),
                        (Web.Str(body, "Content") ?? "") + "\n\nMetadata: " + (Web.Get(body, "Metadata")?.ToJsonString() ?? "none"), "feedback");
                }
                return Results.Ok();
            });

            // ---- work report export (no sign-in: the app sends no header) ----
            app.MapPost("/api/export/excel", async (HttpRequest req) =>
            {
                var model = await Web.Read<ExportRequest>(req);
                if (model == null) return Web.Text(400, "The body is not a valid export model.");
                if (!Web.IsEmail(model.Recipient?.Trim())) return Web.Text(400, "The recipient e-mail address is missing or not valid.");
                if (model.Month < 0 || model.Month > 11 || model.Year < 1900 || model.Year > 9999) return Web.Text(400, "Year or month is out of range.");
                var format = string.IsNullOrEmpty(model.Format) ? "excel" : model.Format.ToLowerInvariant();
                if (format != "excel" && format != "pdf") return Web.Text(400, "Format must be excel or pdf.");
                var (name, data) = format == "pdf" ? Report.Pdf(model) : Report.Xlsx(model);
                lock (db.Gate)
                {
                    db.Mail(model.Recipient.Trim(), $"Work report {model.Month + 1:D2}/{model.Year} {model.ProfileName}".TrimEnd(),
                        $"Attached is the work report for {model.Month + 1:D2}/{model.Year}" +
                        (string.IsNullOrEmpty(model.ProfileName) ? "" : " of " + model.ProfileName) + ".", "work-report", (name, data));
                }
                return Results.Ok();
            });

            // ---- subscriptions ----
            app.MapGet("/api/subscription", (HttpRequest req) =>
            {
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    return acc == null ? Results.Unauthorized() : SubscriptionReply(db, "account:" + acc.Id);
                }
            });

            app.MapGet("/api/subscription/anonym", (string? token) =>
            {
                if (!Guid.TryParse(token, out var g) || g == Guid.Empty) return Web.Text(400, "token must be a GUID.");
                lock (db.Gate) return SubscriptionReply(db, "anonym:" + g);
            });

            app.MapPost("/api/subscription", async (HttpRequest req) =>
            {
                var m = await Web.Read<SubscriptionRequest>(req);
                if (m == null) return Web.Text(400, "The body is not a valid subscription.");
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    if (acc == null && m.AnonymToken == Guid.Empty) return Results.Unauthorized();
                    // The purchase is checked against what the app sells: a known product, valid
                    // no longer than that product's months from now.
                    if (m.ProductId == null || !Products.TryGetValue(m.ProductId, out var months))
                        return Web.Text(400, "Unknown product.");
                    var limit = DateTimeOffset.UtcNow.AddMonths(months).AddDays(2).ToUnixTimeMilliseconds();
                    if (m.ValidUntil <= 0 || m.ValidUntil > limit)
                        return Web.Text(400, "ValidUntil is not possible for this product.");
                    var owner = acc != null ? "account:" + acc.Id : "anonym:" + m.AnonymToken;
                    db.Subscriptions.Items.RemoveAll(s => s.Owner == owner);
                    db.Subscriptions.Items.Add(new Subscription
                    {
                        Owner = owner, ProductId = m.ProductId, ValidUntil = m.ValidUntil, Type = m.Type,
                        TransactionId = m.TransactionId, PurchaseToken = m.PurchaseToken,
                        AnonymToken = m.AnonymToken, ItemName = m.ItemName, UpdatedAt = DateTimeOffset.UtcNow,
                    });
                    db.Subscriptions.Save();
                    return SubscriptionReply(db, owner);
                }
            });

            // ---- realtime access key: one per account, valid 24 h, renewed when under 6 h are left ----
            app.MapGet("/identity/access", (HttpRequest req) =>
            {
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    if (acc == null) return Results.Unauthorized();
                    var key = db.AccessKeys.Items.FirstOrDefault(k => k.AccountId == acc.Id);
                    if (key == null || key.ValidUntil - DateTimeOffset.UtcNow < TimeSpan.FromHours(6))
                    {
                        db.AccessKeys.Items.RemoveAll(k => k.AccountId == acc.Id);
                        key = new AccessKey { AccountId = acc.Id, Key = Web.RandomToken(), ValidUntil = DateTimeOffset.UtcNow.AddHours(24) };
                        db.AccessKeys.Items.Add(key);
                        db.AccessKeys.Save();
                    }
                    return Results.Json(new { key.Key, key.ValidUntil });
                }
            });

            // ---- commands and queries ----
            app.MapPost("/api/cqrs/command/{name}", async (HttpRequest req, string name) =>
            {
                if (!Cqrs.Commands.Contains(name)) return Web.Text(404, "Unknown command " + name + ".");
                var body = await Web.Read<JsonObject>(req) ?? new JsonObject();
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    return acc == null ? Results.Unauthorized() : Cqrs.Command(db, acc, name, body, Web.BaseUrl(req));
                }
            });

            app.MapPost("/api/cqrs/query/{name}", async (HttpRequest req, string name) =>
            {
                if (!Cqrs.Queries.Contains(name)) return Web.Text(404, "Unknown query " + name + ".");
                var body = await Web.Read<JsonObject>(req) ?? new JsonObject();
                lock (db.Gate)
                {
                    // No token at all (an anonymous user) gets an empty list rather than a 401.
                    if (Web.Bearer(req).Length == 0) return Results.Json(Array.Empty<object>());
                    var acc = Web.User(db, req);
                    return acc == null ? Results.Unauthorized() : Results.Json(Cqrs.Query(db, acc, name, body));
                }
            });

            // ---- test hook: add a notification for an account (by AccountId or Email) ----
            app.MapPost("/stub/notifications", async (HttpRequest req) =>
            {
                var b = await Web.Read<JsonObject>(req);
                if (b == null) return Web.Text(400, "The body must be a JSON object.");
                lock (db.Gate)
                {
                    var id = Web.Long(b, "AccountId");
                    var acc = db.Accounts.Items.FirstOrDefault(a => a.Id == id) ?? db.FindByEmail(Web.Str(b, "Email"));
                    if (acc == null) return Web.Text(404, "No such account.");
                    var n = new Notification
                    {
                        AccountId = acc.Id,
                        Title = Web.Str(b, "Title"),
                        Message = Web.Str(b, "Message"),
                        Parameters = Web.Get(b, "Parameters") is JsonObject p
                            ? p.ToDictionary(kv => kv.Key, kv => kv.Value is JsonValue v && v.TryGetValue<string>(out var s) ? s : kv.Value?.ToJsonString())
                            : new Dictionary<string, string>(),
                        EntityId = Guid.NewGuid(),
                        EventId = Guid.NewGuid(),
                        SourceEventType = Web.Str(b, "SourceEventType"),
                        Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        Actions = Web.Get(b, "Actions")?.DeepClone() as JsonArray,
                    };
                    db.Notifications.Items.Add(n);
                    db.Notifications.Save();
                    return Results.Json(Cqrs.View(n));
                }
            });
        }

        /// <summary>The key an event is deduplicated and found by: its GUID in one spelling.</summary>
        static string EventKey(string id) =>
            string.IsNullOrWhiteSpace(id) ? null : Guid.TryParse(id, out var g) ? g.ToString("D") : id.Trim();

        static IResult SubscriptionReply(Db db, string owner)
        {
            var s = db.Subscriptions.Items.FirstOrDefault(x => x.Owner == owner);
            if (s == null) return Results.Json(new { IsOk = false, ProductId = (string)null, ValidUntil = 0L, Type = 0 });
            return Results.Json(new
            {
                IsOk = s.ValidUntil > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                s.ProductId, s.ValidUntil, s.Type, s.TransactionId, s.PurchaseToken, s.AnonymToken, s.ItemName,
            });
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static bool ForPlatform(WhatsNewEntry e, string platform) => string.IsNullOrEmpty(e.Platform) || Same(e.Platform, platform);

        static List<WhatsNewEntry> WhatsNewEntries()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "whatsnew.json");
            return File.Exists(path) ? JsonSerializer.Deserialize<List<WhatsNewEntry>>(File.ReadAllText(path), Web.Json) : new List<WhatsNewEntry>();
        }

        /// <summary>The newest entry for the platform and language, else for the platform in "eng".</summary>
        static WhatsNewEntry FindWhatsNew(string platform, string lang)
        {
            var forPlatform = WhatsNewEntries().Where(e => ForPlatform(e, platform)).ToList();
            return forPlatform.Where(e => Same(e.Lang, lang)).OrderByDescending(e => e.Version).FirstOrDefault()
                ?? forPlatform.Where(e => Same(e.Lang, "eng")).OrderByDescending(e => e.Version).FirstOrDefault();
        }
    }
}
