/*
 * Holds replaceable GUID factories. GetNext defaults to MassTransit's NewId, while GetNextString
 * has no delegate until SetFactory installs a factory together with a string wrapper around it.
 */
#nullable enable
using MassTransit;
using System;

namespace WorkingTimer
{
    public static class GuidGenerator
    {
        public static Func<Guid> GetNext { get; private set; } = () => NewId.NextGuid();
        public static Func<string> GetNextString { get; private set; } = default!;

        public static void SetFactory(Func<Guid> factory)
        {
            GetNext = factory ?? throw new ArgumentNullException(nameof(factory));
            GetNextString = () => factory().ToString();
        }
    }
}
