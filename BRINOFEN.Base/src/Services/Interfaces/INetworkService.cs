namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// Platform connectivity check.
    /// </summary>
    public interface INetworkService
    {
        bool IsConnected();
    }
}
