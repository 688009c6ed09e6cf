/*
 * Device info whose Os is preset to "web", leaving every other field null.
 */
namespace LorneVex.WorkingTimer.Core.Models
{
    public class WebDeviceInfoModel : DeviceInfoModel
    {
        public WebDeviceInfoModel()
        {
            Os = "web";
        }
    }
}
