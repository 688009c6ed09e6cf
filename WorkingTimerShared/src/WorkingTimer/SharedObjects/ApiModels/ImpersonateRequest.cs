/*
 * Carries an account id together with an access token, with no behaviour of its own.
 */
namespace WorkingTimer.SharedObjects.ApiModels
{
    public class ImpersonateRequest
    {
        public long AccountId { get; set; }
        public string AccessToken { get; set; }
    }
}
