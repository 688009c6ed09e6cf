/*
 * Supplies Metadata instances, the type event models carry.
 */
using LorneVex.Core.Mobile.Models;

namespace LorneVex.Core.Mobile.Interfaces
{
    public interface IMetadataProvider
    {
        Metadata Provide();
    }
}
