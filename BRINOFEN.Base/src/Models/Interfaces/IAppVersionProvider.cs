namespace BRINOFEN.Base.Models.Interfaces
{
    /// <summary>
    /// The installed app's version text.
    /// </summary>
    public interface IAppVersionProvider
    {
        string AppVersion { get; }
    }
}
