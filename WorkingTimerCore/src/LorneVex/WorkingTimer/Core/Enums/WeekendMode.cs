/*
 * Weekend handling choices; Normal is first, so it is the default value.
 */
namespace LorneVex.WorkingTimer.Core.Enums
{
    public enum WeekendMode
    {
        Normal,
        AsOvertime,
        AsRegular,
    }
}
