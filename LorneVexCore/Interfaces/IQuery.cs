namespace LorneVex.Core.Interfaces
{
    /// <summary>
    /// Marks a query; it is answered by a local handler or sent by its type name.
    /// </summary>
    public interface IQuery
    {
    }
}
