namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// The device model, for support e-mails.
    /// </summary>
    public interface IDeviceInfoService
    {
        string GetDeviceName();
    }
}
