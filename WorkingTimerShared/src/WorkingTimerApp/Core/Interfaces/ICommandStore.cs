/*
 * Declares the same two asynchronous members as ICommandFileStore: list all command records and
 * add one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimerApp.Core.Models;

namespace WorkingTimerApp.Core.Interfaces
{
    public interface ICommandStore
    {
        Task<List<CommandDbModel>> GetCommands();

        Task AddCommand(CommandDbModel cmd);
    }
}
