// Local replacement of the app's outside server, for runs and tests on this machine.
// Storage: every collection is one JSON file in the data folder, kept in memory and rewritten
// whole on change; one lock (Db.Gate) guards all of them. Mails are text files in DIR/outbox.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LocalServer
{
    // Stored records: public fields, written with IncludeFields.
    public class Account
    {
        public long Id;
        public string Email, PasswordHash, FirstName, LastName, ContactEmail;
        public bool IsConfirmed;
        public DateTimeOffset CreatedAt;
    }

    /// <summary>An issued access/refresh token pair. Cursor is the last event sequence number
    /// returned to this sign-in session (-1: none yet); it is carried over when the pair rotates.</summary>
    public class TokenPair
    {
        public string AccessToken, RefreshToken, ClientId, Scope;
        public long AccountId, Cursor = -1;
        public DateTimeOffset AccessExpires, RefreshExpires;
    }

    /// <summary>A one-time token sent in a mail link: Kind is "confirm" or "reset".</summary>
    public class MailToken
    {
        public string Token, Kind, Email;
        public long AccountId;
        public DateTimeOffset Expires;
    }

    /// <summary>An event as the client sent it (Body, verbatim), with the server's sequence number.</summary>
    public class StoredEvent
    {
        public long Seq, AccountId;
        public string EventKey;
        public JsonObject Body;
    }

    public class Notification
    {
        public long AccountId, Timestamp;
        public string Title, Message, SourceEventType;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public Guid EntityId;
        public Guid? EventId;
        public bool IsRead;
        public JsonArray Actions;
    }

    /// <summary>A subscription record; Owner is "account:ID" or "anonym:GUID".</summary>
    public class Subscription
    {
        public string Owner, ProductId, TransactionId, PurchaseToken, ItemName;
        public long ValidUntil;
        public int Type;
        public Guid AnonymToken;
        public DateTimeOffset UpdatedAt;
    }

    public class AccessKey
    {
        public long AccountId;
        public string Key;
        public DateTimeOffset ValidUntil;
    }

    public class Table<T>
    {
        private readonly string _path;
        public List<T> Items { get; }

        public Table(string dir, string name)
        {
            _path = Path.Combine(dir, name + ".json");
            Items = File.Exists(_path)
                ? JsonSerializer.Deserialize<List<T>>(File.ReadAllText(_path), Db.FileJson) ?? new List<T>()
                : new List<T>();
        }

        /// <summary>Writes the whole collection to a temporary file, then moves it into place.</summary>
        public void Save()
        {
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Items, Db.FileJson));
            File.Move(tmp, _path, true);
        }
    }

    public class Db
    {
        public static readonly JsonSerializerOptions FileJson = new JsonSerializerOptions { WriteIndented = true, IncludeFields = true };

        public readonly object Gate = new object();
        public readonly string Dir;
        public readonly string Outbox;
        public readonly Table<Account> Accounts;
        public readonly Table<TokenPair> Tokens;
        public readonly Table<MailToken> MailTokens;
        public readonly Table<StoredEvent> Events;
        public readonly Table<Notification> Notifications;
        public readonly Table<Subscription> Subscriptions;
        public readonly Table<AccessKey> AccessKeys;
        private long _seq;
        private int _fileNo;

        public Db(string dir)
        {
            Dir = Path.GetFullPath(dir);
            Outbox = Path.Combine(Dir, "outbox");
            Directory.CreateDirectory(Outbox);
            Accounts = new Table<Account>(Dir, "accounts");
            Tokens = new Table<TokenPair>(Dir, "tokens");
            MailTokens = new Table<MailToken>(Dir, "mail-tokens");
            Events = new Table<StoredEvent>(Dir, "events");
            Notifications = new Table<Notification>(Dir, "notifications");
            Subscriptions = new Table<Subscription>(Dir, "subscriptions");
            AccessKeys = new Table<AccessKey>(Dir, "access-keys");
            _seq = Events.Items.Count == 0 ? 0 : Events.Items.Max(e => e.Seq);
        }

        public long NextSeq() => ++_seq;

        public long NextAccountId() => Accounts.Items.Count == 0 ? 1 : Accounts.Items.Max(a => a.Id) + 1;

        public Account FindByEmail(string email) =>
            Accounts.Items.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>A file name that sorts in creation order: UTC time, a running number, a tag.</summary>
        public string Stamp(string tag) =>
            $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{System.Threading.Interlocked.Increment(ref _fileNo):D4}-{tag}";

        /// <summary>Writes a mail as a text file into the outbox; attachments are files beside it
        /// named after the mail. Returns the mail's path.</summary>
        public string Mail(string to, string subject, string body, string tag, params (string Name, byte[] Data)[] attachments)
        {
            var stem = Stamp(tag);
            var sb = new StringBuilder();
            sb.Append("To: ").Append(to).Append('\n');
            sb.Append("From: no-reply@localhost\n");
            sb.Append("Date: ").Append(DateTimeOffset.UtcNow.ToString("R")).Append('\n');
            sb.Append("Subject: ").Append(subject).Append('\n');
            foreach (var a in attachments)
            {
                var file = stem + "-" + a.Name;
                File.WriteAllBytes(Path.Combine(Outbox, file), a.Data);
                sb.Append("Attachment: ").Append(file).Append('\n');
            }
            sb.Append('\n').Append(body).Append('\n');
            var path = Path.Combine(Outbox, stem + ".txt");
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        /// <summary>Keeps a received document (feedback, debug data) as DIR/folder/STAMP.json.</summary>
        public void Keep(string folder, JsonNode doc)
        {
            var dir = Path.Combine(Dir, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, Stamp(folder) + ".json"), doc?.ToJsonString(FileJson) ?? "null");
        }
    }
}
