/*
 * Contract that supplies a DeviceInfoModel when it is asked.
 */
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedObjects.ApiModels;

namespace WorkingTimer.SharedLogic.Interfaces
{
	public interface IDeviceInfoProvider
	{
		DeviceInfoModel Provide();
	}
}
