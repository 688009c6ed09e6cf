/*
 * Exception type with only a parameterless and a message constructor, adding no data of its own.
 */
using System;

namespace WorkingTimer.SharedObjects.Extensions
{
    public class DbException : Exception
    {
        public DbException()
        {
        }
        
        public DbException(string message) : base(message)
        {
        }
    }
}
