/*
 * Adds a WorkingTimer-specific metadata method to the base metadata provider.
 */
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IWTMetadataProvider : IMetadataProvider
    {
        WtMetadata ProvideForWT();
    }
}
