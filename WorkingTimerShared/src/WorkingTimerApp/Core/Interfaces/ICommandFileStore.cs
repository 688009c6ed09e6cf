/*
 * Declares an asynchronous store that lists and adds command records, with the same two members as
 * ICommandStore.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimerApp.Core.Models;

namespace WorkingTimerApp.Core.Interfaces
{
    public interface ICommandFileStore
    {
        Task<List<CommandDbModel>> GetCommands();

        Task AddCommand(CommandDbModel cmd);
    }
}
