/*
 * Reports the device name as the model string that Android's Build.Model gives.
 */
using BRINOFEN.Base.Services.Interfaces;

namespace BrivoLin.Droid.Services
{
    public class DeviceInfoService_Android : IDeviceInfoService
    {
        public string GetDeviceName()
        {
            return Android.OS.Build.Model;
        }
    }
}
