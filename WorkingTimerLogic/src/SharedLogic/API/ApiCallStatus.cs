/*
 * Outcome codes the API gates pair with each result: success, failure, or an HTTP 401 rejection.
 */
namespace WorkingTimer.SharedLogic.API
{
	public enum ApiCallStatus
	{
		OK,
		Failed,
		Unauthorized
	}
}
