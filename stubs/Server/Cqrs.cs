// Local replacement of the app's outside server, for runs and tests on this machine.
// The commands the app posts to api/cqrs/command/{name} and the queries it posts to
// api/cqrs/query/{name}. Callers hold db.Gate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace LocalServer
{
    public static class Cqrs
    {
        public static readonly HashSet<string> Commands = new HashSet<string>
        {
            "UpdateUserProfileCommand", "ChangeUserProfileLoginInfoCommand", "ConfirmUserProfileEmailCommand",
            "DeleteAccountCommand", "NotificationDeleteCommand", "LeaveCompanyCommand", "ConfirmCompanyInvitationCommand",
        };

        const int PageSize = 20;

        public static readonly HashSet<string> Queries = new HashSet<string> { "AppNotificationsQuery", "LoadMyRequestsQuery" };

        public static IResult Command(Db db, Account acc, string name, JsonObject b, string baseUrl)
        {
            switch (name)
            {
                case "UpdateUserProfileCommand":
                {
                    var contact = Web.Str(b, "ContactEmail");
                    if (!string.IsNullOrEmpty(contact) && !Web.IsEmail(contact))
                        return Web.Text(400, "The contact e-mail address is not valid.");
                    acc.FirstName = Web.Str(b, "FirstName")?.Trim();
                    acc.LastName = Web.Str(b, "LastName")?.Trim();
                    acc.ContactEmail = contact;
                    db.Accounts.Save();
                    return Results.Ok();
                }
                case "ChangeUserProfileLoginInfoCommand":
                {
                    var email = Web.Str(b, "Email")?.Trim();
                    var password = Web.Str(b, "Password");
                    if (string.IsNullOrWhiteSpace(password)) password = null;
                    var error = IdentityEndpoints.CheckLogin(db, email, password, acc, passwordRequired: false);
                    if (error != null) return Web.Text(400, error);
                    if (password != null) acc.PasswordHash = IdentityEndpoints.Hash(password);
                    var changed = !string.Equals(acc.Email, email, StringComparison.OrdinalIgnoreCase);
                    acc.Email = email;
                    if (changed) acc.IsConfirmed = false;
                    db.Accounts.Save();
                    if (changed) IdentityEndpoints.SendConfirmation(db, acc, baseUrl);
                    return Results.Ok();
                }
                case "ConfirmUserProfileEmailCommand":
                    if (acc.IsConfirmed) return Results.Ok();
                    IdentityEndpoints.SendConfirmation(db, acc, baseUrl);
                    return Results.Ok();
                case "DeleteAccountCommand":
                    db.Accounts.Items.Remove(acc);
                    db.Accounts.Save();
                    db.Tokens.Items.RemoveAll(t => t.AccountId == acc.Id);
                    db.Tokens.Save();
                    db.MailTokens.Items.RemoveAll(t => t.AccountId == acc.Id);
                    db.MailTokens.Save();
                    db.Events.Items.RemoveAll(e => e.AccountId == acc.Id);
                    db.Events.Save();
                    db.Notifications.Items.RemoveAll(n => n.AccountId == acc.Id);
                    db.Notifications.Save();
                    db.Subscriptions.Items.RemoveAll(s => s.Owner == "account:" + acc.Id);
                    db.Subscriptions.Save();
                    db.AccessKeys.Items.RemoveAll(k => k.AccountId == acc.Id);
                    db.AccessKeys.Save();
                    return Results.Ok();
                case "NotificationDeleteCommand":
                {
                    var id = Web.Guid(b, "EntityId");
                    // Deleting one that is already gone is not an error.
                    if (db.Notifications.Items.RemoveAll(n => n.AccountId == acc.Id && n.EntityId == id) > 0)
                        db.Notifications.Save();
                    return Results.Ok();
                }
                case "ConfirmCompanyInvitationCommand":
                {
                    // The invitation's company comes from its notification's CompanyId and CompanyName.
                    var entityId = Web.Guid(b, "AppNotificationEntityId");
                    var n = db.Notifications.Items.FirstOrDefault(x => x.AccountId == acc.Id && x.EntityId == entityId);
                    if (n == null || !Guid.TryParse(n.Parameters.GetValueOrDefault("CompanyId"), out var company))
                        return Web.Text(400, "The invitation was not found.");
                    var profile = Web.Guid(b, "ProfileId");
                    var newName = Web.Str(b, "NewProfileName");
                    if (profile == Guid.Empty || string.IsNullOrWhiteSpace(newName) && CompanyOf(db, acc, profile) == null)
                        return Web.Text(400, "The profile is not one of this account's.");
                    if (!string.IsNullOrWhiteSpace(newName))
                        Record(db, acc, "ProfileCreated", profile, new JsonObject
                        {
                            ["Name"] = newName.Trim(), ["Worktime"] = Web.Long(b, "NewProfileWorktime"),
                            ["Country"] = Web.Str(b, "NewProfileCountry"), ["Currency"] = Web.Str(b, "NewProfileCurrency"),
                        });
                    Record(db, acc, "ProfileCompanyModified", profile, new JsonObject
                    {
                        ["CompanyId"] = company, ["CompanyName"] = n.Parameters.GetValueOrDefault("CompanyName"),
                    });
                    db.Notifications.Items.Remove(n);
                    db.Notifications.Save();
                    return Results.Ok();
                }
                case "LeaveCompanyCommand":
                {
                    var profile = Web.Guid(b, "ProfileId");
                    var company = Web.Guid(b, "CompanyId");
                    if (company == Guid.Empty || CompanyOf(db, acc, profile) != company)
                        return Web.Text(400, "The profile is not in that company.");
                    Record(db, acc, "ProfileCompanyModified", profile, new JsonObject { ["CompanyId"] = Guid.Empty, ["CompanyName"] = null });
                    return Results.Ok();
                }
                default:
                    return Web.Text(404, "Unknown command " + name + ".");
            }
        }

        /// <summary>The company of one of the account's profiles (Guid.Empty: none), folded from its
        /// events in server order; null when the account has no such profile.</summary>
        static Guid? CompanyOf(Db db, Account acc, Guid profile)
        {
            Guid? company = null;
            foreach (var e in db.Events.Items.Where(x => x.AccountId == acc.Id && Web.Guid(x.Body, "ProfileGuid") == profile).OrderBy(x => x.Seq))
                switch (Web.Str(e.Body, "EventType"))
                {
                    case "ProfileCreated": company = Guid.Empty; break;
                    case "ProfileDeleted": company = null; break;
                    case "ProfileCompanyModified" when company != null:
                        try { company = Web.Guid(JsonNode.Parse(Web.Str(e.Body, "DataJson") ?? "{}") as JsonObject, "CompanyId"); }
                        catch (System.Text.Json.JsonException) { }
                        break;
                }
            return company;
        }

        /// <summary>Adds an event of the account's profile to its stream, shaped as the app sends
        /// its own, so the app's sync loop pulls it and its handler applies it.</summary>
        static void Record(Db db, Account acc, string type, Guid profile, JsonObject data)
        {
            var id = Guid.NewGuid();
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var envelope = new JsonObject
            {
                ["EventType"] = type, ["ProfileGuid"] = profile.ToString(), ["AccountId"] = acc.Id, ["EventId"] = id.ToString(),
                ["EntityId"] = profile.ToString(), ["EntityType"] = "profile", ["Timestamp"] = now,
            };
            foreach (var kv in envelope) data[kv.Key] = kv.Value?.DeepClone();
            data["Version"] = 1;
            envelope["DataJson"] = data.ToJsonString();
            db.Events.Items.Add(new StoredEvent { Seq = db.NextSeq(), AccountId = acc.Id, EventKey = id.ToString("D"), Body = envelope });
            db.Events.Save();
        }

        public static object Query(Db db, Account acc, string name, JsonObject b) =>
            name == "AppNotificationsQuery" ? Notifications(db, acc, b) : Requests(db, acc, Web.Guid(b, "ProfileId"));

        /// <summary>The first page, newest first; [] when the client's newest (LastEventId) is still
        /// the newest here, since a non-empty reply replaces the client's whole list.</summary>
        static List<object> Notifications(Db db, Account acc, JsonObject b)
        {
            var all = db.Notifications.Items.Where(n => n.AccountId == acc.Id)
                .OrderByDescending(n => n.Timestamp).ToList();
            var last = Web.Guid(b, "LastEventId");
            if (all.Count == 0 || (last != Guid.Empty && all[0].EventId == last)) return new List<object>();
            var page = Math.Max(1, (int)Web.Long(b, "Page"));
            return all.Skip((page - 1) * PageSize).Take(PageSize).Select(View).ToList();
        }

        public static object View(Notification n) => new
        {
            n.Title, n.Message, n.Parameters, n.EntityId, n.EventId, n.SourceEventType, n.Timestamp, n.IsRead, n.Actions,
        };

        /// <summary>Folds the account's WorkRequest* events (in server order) into requests. A
        /// request made for another profile is left out when ProfileId names one.</summary>
        static List<JsonObject> Requests(Db db, Account acc, Guid profileId)
        {
            var byId = new Dictionary<Guid, JsonObject>();
            foreach (var e in db.Events.Items.Where(x => x.AccountId == acc.Id).OrderBy(x => x.Seq))
            {
                var type = Web.Str(e.Body, "EventType");
                if (type == null || !type.StartsWith("WorkRequest")) continue;
                JsonObject data;
                try { data = JsonNode.Parse(Web.Str(e.Body, "DataJson") ?? "{}") as JsonObject ?? new JsonObject(); }
                catch (System.Text.Json.JsonException) { continue; }
                var id = Web.Guid(data, "EntityId");
                if (id == Guid.Empty) id = Web.Guid(e.Body, "EntityId");
                var ts = Web.Long(data, "Timestamp") is var t && t > 0 ? t : Web.Long(e.Body, "Timestamp");
                byId.TryGetValue(id, out var r);
                if (type == "WorkRequestCreated" && r == null)
                {
                    var profile = Web.Guid(e.Body, "ProfileGuid");
                    if (profileId != Guid.Empty && profile != Guid.Empty && profile != profileId) continue;
                    byId[id] = new JsonObject
                    {
                        ["Id"] = byId.Count + 1,
                        ["AccountId"] = Web.Long(data, "AccountId") is var a && a != 0 ? a : acc.Id,
                        ["EntityId"] = id,
                        ["CompanyId"] = Web.Guid(data, "CompanyId"),
                        ["Sender"] = Web.Str(data, "SenderName") ?? "",
                        ["Timestamp"] = ts,
                        ["RequestType"] = (int)Web.Long(data, "RequestType"),
                        ["SenderId"] = Web.Long(data, "SenderId"),
                        ["ReceiverId"] = Web.Long(data, "ReceiverId"),
                        ["ReceiverName"] = Web.Str(data, "ReceiverName") ?? "",
                        ["State"] = 1, // Pending
                        ["History"] = new JsonArray(),
                    };
                }
                else if (type == "WorkRequestStateChanged" && r != null)
                {
                    var state = (int)Web.Long(data, "State");
                    r["State"] = state;
                    ((JsonArray)r["History"]).Add(new JsonObject
                    {
                        ["State"] = state,
                        ["CreatedAt"] = DateTimeOffset.FromUnixTimeMilliseconds(ts),
                        ["Comment"] = Web.Str(data, "Comment"),
                    });
                }
                else if (type == "WorkRequestDeleted") byId.Remove(id);
            }
            return byId.Values.ToList();
        }
    }
}
