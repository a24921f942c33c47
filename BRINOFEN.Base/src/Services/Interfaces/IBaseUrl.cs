namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// The base address of content bundled with the app.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
