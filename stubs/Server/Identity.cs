// Local replacement of the app's outside server, for runs and tests on this machine.
// Identity endpoints: sign-up with mail confirmation, password reset, OAuth2-style token endpoint
// (password and refresh_token grants), user info and revocation. Tokens are opaque random
// strings kept server-side; passwords are stored as PBKDF2 hashes.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace LocalServer
{
    public class SignUpRequest
    {
        public string Email, Password, FirstName, LastName;
    }

    public static class IdentityEndpoints
    {
        public const int PasswordMinLength = 8;
        const string DefaultScope = "openid email profile offline_access api";
        static readonly TimeSpan RefreshLifetime = TimeSpan.FromDays(30);
        static readonly TimeSpan LinkLifetime = TimeSpan.FromDays(2);

        public static void Map(WebApplication app, Db db, TimeSpan accessLifetime)
        {
            app.MapPost("/account/signup", async (HttpRequest req) =>
            {
                var m = await Web.Read<SignUpRequest>(req);
                if (m == null) return Web.Text(400, "The request body is not a valid sign-up form.");
                var email = m.Email?.Trim();
                lock (db.Gate)
                {
                    var error = CheckLogin(db, email, m.Password, null, passwordRequired: true);
                    if (error != null) return Web.Text(400, error);
                    var acc = new Account
                    {
                        Id = db.NextAccountId(),
                        Email = email,
                        PasswordHash = Hash(m.Password),
                        FirstName = m.FirstName?.Trim(),
                        LastName = m.LastName?.Trim(),
                        CreatedAt = DateTimeOffset.UtcNow,
                    };
                    db.Accounts.Items.Add(acc);
                    db.Accounts.Save();
                    SendConfirmation(db, acc, Web.BaseUrl(req));
                    return Results.Json(UserModel(acc));
                }
            });

            app.MapGet("/account/confirm", (string? token) =>
            {
                lock (db.Gate)
                {
                    var t = TakeMailToken(db, token, "confirm");
                    var acc = t == null ? null : db.Accounts.Items.FirstOrDefault(a => a.Id == t.AccountId);
                    if (acc == null || !string.Equals(acc.Email, t.Email, StringComparison.OrdinalIgnoreCase))
                        return Web.Text(400, "This confirmation link is invalid or has expired.");
                    acc.IsConfirmed = true;
                    db.Accounts.Save();
                    return Web.Text(200, $"The e-mail address {acc.Email} is confirmed.");
                }
            });

            app.MapPost("/account/forgotpass", (HttpRequest req, string? email) =>
            {
                lock (db.Gate)
                {
                    var acc = db.FindByEmail(email);
                    if (acc == null) return Web.Text(400, "No account is registered with this e-mail address.");
                    var token = NewMailToken(db, acc, "reset");
                    db.Mail(acc.Email, "Reset your password",
                        $"To choose a new password, open this link:\n{Web.BaseUrl(req)}/account/reset?token={token}\n" +
                        "If you did not ask for this, ignore this mail.", "password-reset");
                    return Results.Ok();
                }
            });

            app.MapGet("/account/reset", (string? token) =>
            {
                lock (db.Gate)
                {
                    if (FindMailToken(db, token, "reset") == null)
                        return Web.Text(400, "This reset link is invalid or has expired.");
                }
                var t = WebUtility.HtmlEncode(token);
                return Results.Content(
                    "<!DOCTYPE html><html><body><h1>Choose a new password</h1>" +
                    "<form method=\"post\" action=\"/account/reset\">" +
                    $"<input type=\"hidden\" name=\"token\" value=\"{t}\"/>" +
                    "<input type=\"password\" name=\"password\" minlength=\"8\"/> <button type=\"submit\">Save</button>" +
                    "</form></body></html>", "text/html; charset=utf-8");
            });

            app.MapPost("/account/reset", async (HttpRequest req) =>
            {
                string token = req.Query["token"], password = req.Query["password"];
                if (req.HasFormContentType)
                {
                    var form = await req.ReadFormAsync();
                    token = form["token"].FirstOrDefault() ?? token;
                    password = form["password"].FirstOrDefault() ?? password;
                }
                lock (db.Gate)
                {
                    if (FindMailToken(db, token, "reset") == null)
                        return Web.Text(400, "This reset link is invalid or has expired.");
                    if (string.IsNullOrEmpty(password) || password.Length < PasswordMinLength)
                        return Web.Text(400, $"The password must have at least {PasswordMinLength} characters.");
                    var t = TakeMailToken(db, token, "reset");
                    var acc = db.Accounts.Items.FirstOrDefault(a => a.Id == t.AccountId);
                    if (acc == null) return Web.Text(400, "The account no longer exists.");
                    acc.PasswordHash = Hash(password);
                    db.Accounts.Save();
                    // Every session of the account ends with a password reset.
                    db.Tokens.Items.RemoveAll(p => p.AccountId == acc.Id);
                    db.Tokens.Save();
                    return Web.Text(200, "Your password has been changed.");
                }
            });

            app.MapPost("/connect/token", async (HttpRequest req) =>
            {
                if (!req.HasFormContentType) return OAuthError("invalid_request");
                var form = await req.ReadFormAsync();
                var clientId = ClientId(req, form["client_id"].FirstOrDefault());
                // A missing client id gives 400 invalid_client here even when a Basic
                // Authorization header was sent, while OAuth2 asks for 401 with a WWW-Authenticate
                // challenge in that case.
                if (string.IsNullOrEmpty(clientId)) return OAuthError("invalid_client");
                var grant = form["grant_type"].FirstOrDefault();
                lock (db.Gate)
                {
                    var now = DateTimeOffset.UtcNow;
                    db.Tokens.Items.RemoveAll(p => p.RefreshExpires <= now);
                    TokenPair pair;
                    if (grant == "password")
                    {
                        var acc = db.FindByEmail(form["username"].FirstOrDefault());
                        if (acc == null || !Verify(form["password"].FirstOrDefault() ?? "", acc.PasswordHash))
                            return OAuthError("invalid_grant");
                        pair = new TokenPair { AccountId = acc.Id, Scope = form["scope"].FirstOrDefault() ?? DefaultScope };
                    }
                    else if (grant == "refresh_token")
                    {
                        var rt = form["refresh_token"].FirstOrDefault();
                        var old = string.IsNullOrEmpty(rt) ? null : db.Tokens.Items.FirstOrDefault(p => p.RefreshToken == rt);
                        if (old == null || db.Accounts.Items.All(a => a.Id != old.AccountId))
                            return OAuthError("invalid_grant");
                        db.Tokens.Items.Remove(old);
                        // Any scope parameter sent with a refresh_token grant is ignored and the
                        // new pair keeps the old scope, while OAuth2 lets a client ask for a
                        // narrower scope.
                        pair = new TokenPair { AccountId = old.AccountId, Scope = old.Scope, Cursor = old.Cursor };
                    }
                    else return OAuthError("unsupported_grant_type");

                    pair.ClientId = clientId;
                    pair.AccessToken = Web.RandomToken();
                    pair.RefreshToken = Web.RandomToken();
                    pair.AccessExpires = now + accessLifetime;
                    pair.RefreshExpires = now + RefreshLifetime;
                    db.Tokens.Items.Add(pair);
                    db.Tokens.Save();
                    return Results.Json(new
                    {
                        access_token = pair.AccessToken,
                        token_type = "Bearer",
                        expires_in = (int)accessLifetime.TotalSeconds,
                        refresh_token = pair.RefreshToken,
                        scope = pair.Scope,
                    });
                }
            });

            app.MapMethods("/connect/userinfo", new[] { "GET", "POST" }, (HttpRequest req) =>
            {
                lock (db.Gate)
                {
                    var acc = Web.User(db, req);
                    // This 401 carries no WWW-Authenticate bearer challenge, which OAuth2
                    // bearer-token resources send with it.
                    if (acc == null) return Results.Unauthorized();
                    // email_verified is sent as the string "1" or "0", while OpenID Connect
                    // defines this claim as a boolean.
                    return Results.Json(new
                    {
                        sub = acc.Id.ToString(),
                        email = acc.Email,
                        given_name = acc.FirstName ?? "",
                        family_name = acc.LastName ?? "",
                        name = $"{acc.FirstName} {acc.LastName}".Trim(),
                        email_verified = acc.IsConfirmed ? "1" : "0",
                    });
                }
            });

            app.MapPost("/connect/revocation", async (HttpRequest req) =>
            {
                var token = req.HasFormContentType ? (await req.ReadFormAsync())["token"].FirstOrDefault() : null;
                if (string.IsNullOrEmpty(token)) return OAuthError("invalid_request");
                lock (db.Gate)
                {
                    // Either token of a pair drops the whole pair; an unknown token is not an error (RFC 7009).
                    if (db.Tokens.Items.RemoveAll(p => p.AccessToken == token || p.RefreshToken == token) > 0)
                        db.Tokens.Save();
                }
                return Results.Ok();
            });
        }

        public static object UserModel(Account a) =>
            new { UserId = a.Id, a.FirstName, a.LastName, a.Email, a.IsConfirmed };

        /// <summary>Checks a login e-mail (valid, not used by another account) and, when given or
        /// required, the password length. Returns an error text or null.</summary>
        public static string CheckLogin(Db db, string email, string password, Account self, bool passwordRequired)
        {
            if (!Web.IsEmail(email)) return "The e-mail address is not valid.";
            var other = db.FindByEmail(email);
            if (other != null && other != self) return "An account with this e-mail address already exists.";
            if ((passwordRequired || !string.IsNullOrEmpty(password)) && (password == null || password.Length < PasswordMinLength))
                return $"The password must have at least {PasswordMinLength} characters.";
            return null;
        }

        public static void SendConfirmation(Db db, Account acc, string baseUrl)
        {
            var token = NewMailToken(db, acc, "confirm");
            db.Mail(acc.Email, "Confirm your e-mail address",
                $"Hello {acc.FirstName},\nplease confirm your e-mail address by opening this link:\n" +
                $"{baseUrl}/account/confirm?token={token}\n", "confirm-email");
        }

        static string NewMailToken(Db db, Account acc, string kind)
        {
            var t = new MailToken
            {
                Token = Web.RandomToken(24), Kind = kind, AccountId = acc.Id, Email = acc.Email,
                Expires = DateTimeOffset.UtcNow + LinkLifetime,
            };
            db.MailTokens.Items.RemoveAll(x => x.Expires <= DateTimeOffset.UtcNow);
            db.MailTokens.Items.Add(t);
            db.MailTokens.Save();
            return t.Token;
        }

        static MailToken FindMailToken(Db db, string token, string kind) =>
            string.IsNullOrEmpty(token) ? null
                : db.MailTokens.Items.FirstOrDefault(x => x.Token == token && x.Kind == kind && x.Expires > DateTimeOffset.UtcNow);

        /// <summary>Finds a valid one-time token and removes it.</summary>
        static MailToken TakeMailToken(Db db, string token, string kind)
        {
            var t = FindMailToken(db, token, kind);
            if (t != null)
            {
                db.MailTokens.Items.Remove(t);
                db.MailTokens.Save();
            }
            return t;
        }

        /// <summary>The client id from HTTP Basic (base64, then each part URL-decoded) or from the
        /// form. Any client is accepted, but one must be named.</summary>
        static string ClientId(HttpRequest req, string formClientId)
        {
            var h = req.Headers.Authorization.ToString();
            if (h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim()));
                    var i = pair.IndexOf(':');
                    var id = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
                    if (!string.IsNullOrEmpty(id)) return id;
                }
                catch (FormatException) { }
            }
            return formClientId;
        }

        static IResult OAuthError(string error) => Results.Json(new { error }, statusCode: 400);

        const int Iterations = 100_000;

        public static string Hash(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
            return $"pbkdf2-sha256${Iterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        static bool Verify(string password, string stored)
        {
            var parts = stored?.Split('$');
            if (parts == null || parts.Length != 4 || !int.TryParse(parts[1], out var iterations)) return false;
            var expected = Convert.FromBase64String(parts[3]);
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[2]), iterations, HashAlgorithmName.SHA256, expected.Length);
            return CryptographicOperations.FixedTimeEquals(hash, expected);
        }
    }
}
