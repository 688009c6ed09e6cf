/*
 * Flag-marked employee relation kinds; Common is zero, so HasFlag(Common) is always true.
 */
using System;

namespace WorkingTimer.Core.Enums
{
    [Flags]
    public enum EmployeeRelationTypes
    {
        Common = 0,
        Backup = 1
    }
}
