namespace LorneVex.Core.Interfaces
{
    /// <summary>
    /// Marks a command; it is sent by its type name.
    /// </summary>
    public interface ICommand
    {
    }
}
