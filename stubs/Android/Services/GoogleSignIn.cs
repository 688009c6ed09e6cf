// A plain stand-in of an outside service for running the app on .NET: Google Play services' sign-in
// (GoogleSignInOptions, GoogleApiClient, Auth.GoogleSignInApi). There is no Google account here: the
// client connects locally, silent sign-in answers "sign-in required" with no account, and sign-out
// succeeds with nothing to do.
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;

namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;

        internal ConnectionResult(int errorCode) { ErrorCode = errorCode; }

        public int ErrorCode { get; }

        public bool IsSuccess => ErrorCode == Success;
    }
}

namespace Android.Gms.Common.Apis
{
    /// <summary>Names an API a client is built with (Auth.GOOGLE_SIGN_IN_API).</summary>
    public sealed class Api : Java.Lang.Object
    {
        internal Api(string name) { Name = name; }

        internal string Name { get; }

        public override string ToString() => Name;
    }

    public sealed class Status : Java.Lang.Object
    {
        public const int SuccessCode = 0;
        /// <summary>CommonStatusCodes.SIGN_IN_REQUIRED: no signed-in account.</summary>
        public const int SignInRequiredCode = 4;

        internal Status(int statusCode) { StatusCode = statusCode; }

        public int StatusCode { get; }

        public bool IsSuccess => StatusCode == SuccessCode;

        public override string ToString() => "Status{statusCode=" + StatusCode + "}";
    }

    /// <summary>Receives a result as it comes.</summary>
    public interface IResultCallback
    {
        void OnResult(Java.Lang.Object result);
    }

    /// <summary>A result that is already there: Await returns it at once.</summary>
    public class PendingResult : Java.Lang.Object
    {
        private readonly Java.Lang.Object _result;

        internal PendingResult(Java.Lang.Object result) { _result = result; }

        public Java.Lang.Object Await() => _result;
    }

    public sealed class GoogleApiClient : Java.Lang.Object
    {
        private GoogleApiClient() { }

        public bool IsConnected { get; private set; }

        /// <summary>Connects locally; nothing outside is reached.</summary>
        public ConnectionResult BlockingConnect()
        {
            IsConnected = true;
            return new ConnectionResult(ConnectionResult.Success);
        }

        public void Disconnect() => IsConnected = false;

        public sealed class Builder : Java.Lang.Object
        {
            public Builder(global::Android.Content.Context context) { }

            public Builder AddApi(Api api, GoogleSignInOptions options) => this;

            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        // Inside this namespace a bare "Api" would name the namespace Android.Gms.Auth.Api.
        public static readonly global::Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API =
            new global::Android.Gms.Common.Apis.Api("Auth.GOOGLE_SIGN_IN_API");

        public static IGoogleSignInApi GoogleSignInApi { get; } = new NoAccountSignInApi();

        private sealed class NoAccountSignInApi : IGoogleSignInApi
        {
            public PendingResult SilentSignIn(GoogleApiClient client) =>
                new PendingResult(new GoogleSignInResult(new Status(Status.SignInRequiredCode), null));

            public PendingResult SignOut(GoogleApiClient client) =>
                new PendingResult(new Status(Status.SuccessCode));
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInApi
    {
        /// <summary>Answers a GoogleSignInResult.</summary>
        PendingResult SilentSignIn(GoogleApiClient client);

        /// <summary>Answers a Status.</summary>
        PendingResult SignOut(GoogleApiClient client);
    }

    public sealed class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        private GoogleSignInOptions() { }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions options) { }

            public Builder RequestEmail() => this;

            public Builder RequestIdToken(string serverClientId) => this;

            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public sealed class GoogleSignInResult : Java.Lang.Object
    {
        internal GoogleSignInResult(Status status, GoogleSignInAccount account)
        {
            Status = status;
            SignInAccount = account;
        }

        public Status Status { get; }

        public bool IsSuccess => Status.IsSuccess;

        /// <summary>The signed-in account; null here, as no one is signed in.</summary>
        public GoogleSignInAccount SignInAccount { get; }
    }

    public sealed class GoogleSignInAccount : Java.Lang.Object
    {
        private GoogleSignInAccount() { }

        public string IdToken { get; }
    }
}
