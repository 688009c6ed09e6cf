/*
 * Contract for Google sign-out and for an attempt to refresh a token, which is returned as a
 * string.
 */
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.Auth
{
	public interface IGoogleConnection
	{
		void Logout();
		Task<string> TryRefreshToken();
	}
}
