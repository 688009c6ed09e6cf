/*
 * Pairs an access key string with the moment it stops being valid.
 */
using System;

namespace WorkingTimer.SharedLogic.LogicModels
{
    public class ServiceBusAccessKey
    {
        public string Key { get; set; }

        public DateTimeOffset ValidUntil { get; set; }
    }
}
