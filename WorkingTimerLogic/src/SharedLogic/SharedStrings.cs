/*
 * String keys shared across the logic layer for the forgotten-password, email-error, invalid-grant
 * and unknown-error cases.
 */
namespace WorkingTimer.SharedLogic
{
	public static class SharedStrings
	{
		public const string FORGOT_PASS_SEND = "forgotPassSend";
		public const string ERROR_EMAIL = "errorEmail";

		public const string INVALID_GRANT = "invalidGrant";
		public const string UNKNOWN_ERROR = "unknownError";
	}
}
