/*
 * Signs out of Google and silently fetches a Google ID token. Each operation builds a fresh client
 * from GoogleSignInHelper, connects it with a blocking call and disconnects it in a finally block.
 */
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using GmsAuth = Android.Gms.Auth.Api.Auth;
using Android.Gms.Common.Apis;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedLogic.Auth;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class GoogleConnection : IGoogleConnection
    {
        private readonly Android.Content.Context _context;

        public GoogleConnection(Context context)
        {
            _context = context;
        }
        
        public void Logout()
        {
            // Sign-out runs on the thread pool and is not awaited, so callers cannot tell when it
            // ends or whether it failed.
            System.Threading.Tasks.Task.Run(() =>
            {
                var client = GoogleSignInHelper.GetApiClient(_context);
                try
                {
                    client.BlockingConnect();
                    GmsAuth.GoogleSignInApi.SignOut(client).Await();
                }
                finally
                {
                    client.Disconnect();
                }
            });
        }

        /// <summary>
        /// Runs on the calling thread and blocks it during connect and sign-in, even though it
        /// returns a Task.
        /// </summary>
        public System.Threading.Tasks.Task<string> TryRefreshToken()
        {
            var client = GoogleSignInHelper.GetApiClient(_context);
            try
            {
                client.BlockingConnect();
                var pending = GmsAuth.GoogleSignInApi.SilentSignIn(client);
                var result = (GoogleSignInResult)(object)pending.Await();
                
                // Gives null when silent sign-in returns no result, no account or no token.
                return System.Threading.Tasks.Task.FromResult(result?.SignInAccount?.IdToken);
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
