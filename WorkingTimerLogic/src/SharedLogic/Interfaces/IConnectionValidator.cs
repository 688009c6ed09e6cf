/*
 * Contract that reports asynchronously whether a connection is available.
 */
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.Interfaces
{
	public interface IConnectionValidator
	{
		Task<bool> IsConnected();
	}
}
