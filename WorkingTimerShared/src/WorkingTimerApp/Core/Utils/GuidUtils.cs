/*
 * Parses a string as a Guid, returning Guid.Empty instead of throwing when the input is null or
 * unparsable.
 */
using System;

namespace WorkingTimerApp.Core.Utils
{
    public static class GuidUtils
    {
        public static Guid GetAsGuid(this string guid)
        {
            if (!Guid.TryParse(guid, out Guid guidObj))
            {
                return Guid.Empty;
            }

            return guidObj;
        }
    }
}
