/*
 * String ids shared across the app. The first two are resource text ids and the last two name
 * error cases.
 */
namespace LorneVex.Core.Mobile
{
    public static class SharedStrings
    {
        #region RESX sid

        public const string FORGOT_PASS_SEND = "forgotPassSend";
        public const string ERROR_EMAIL = "errorEmail";


        #endregion
        
        #region Exceptions

        public const string INVALID_GRANT = "invalidGrant";

        public const string UNKNOWN_ERROR = "unknownError";
        #endregion

    }
}
