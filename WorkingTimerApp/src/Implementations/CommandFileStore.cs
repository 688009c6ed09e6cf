/*
 * Fills the ICommandFileStore contract with two Task-returning members: one that takes a
 * CommandDbModel to add and one that returns a list of CommandDbModel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.App.Implementations
{
    public class CommandFileStore : ICommandFileStore
    {
        public Task AddCommand(CommandDbModel cmd)
        {
            throw new System.NotImplementedException();
        }

        public Task<List<CommandDbModel>> GetCommands()
        {
            throw new System.NotImplementedException();
        }
    }
}
