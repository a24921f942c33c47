using System.Threading.Tasks;

namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// Content that checks the user before opening a node: false means the caller must stop.
    /// </summary>
    public interface IAuthorizableContent
    {
        Task<bool> HandleUserAuthorizationAsync(string nodeId);
    }
}
