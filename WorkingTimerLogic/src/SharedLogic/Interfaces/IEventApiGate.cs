/*
 * Contract for exchanging EventDbModel records with a remote API. It publishes a batch and reports
 * success as a flag, and it fetches either remote events or the last events as lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedObjects.ApiModels;
using WorkingTimer.SharedObjects.Commands;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedLogic.Interfaces
{
	public interface IEventApiGate
	{
		Task<bool> PublishEvents(IEnumerable<EventDbModel> models);
		Task<List<EventDbModel>> GetRemoteEvents();
		Task<List<EventDbModel>> GetLastEvents();
	}
}
