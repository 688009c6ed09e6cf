/*
 * Contract for reading, refreshing and dropping the current Facebook access token.
 */
using System.Threading.Tasks;

namespace LorneVex.Core.Mobile.Interfaces
{
    public interface IFacebookConnection
    {
        Task<string> GetCurrentAccessToken();
        Task LogOut();
        void RefreshCurrentAccessTokenAsync();
    }
}
