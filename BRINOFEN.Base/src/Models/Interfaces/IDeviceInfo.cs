namespace BRINOFEN.Base.Models.Interfaces
{
    /// <summary>
    /// Screen size in device-independent units.
    /// </summary>
    public interface IDeviceInfo
    {
        int ScreenWidth { get; }
        int ScreenHeight { get; }
    }
}
