/*
 * Declares InfoDialog, a class with no members, in the interaction namespace.
 */
namespace WorkingTimer.SharedLogic.Interaction
{
    public class InfoDialog
    {
    }
}
