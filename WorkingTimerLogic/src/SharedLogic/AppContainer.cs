/*
 * Holds a process-wide, freely settable IServiceProvider in a static property.
 */
using System;

namespace WorkingTimer.SharedLogic
{
    public static class AppContainer
    {
        public static IServiceProvider Container { get; set; }
    }
}
