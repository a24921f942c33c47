using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Reloads the root template after an issue was downloaded from the menu.
    /// </summary>
    public class UpdateRootTemplateAfterDownloadFromMenu : PubSubEvent { }
}
