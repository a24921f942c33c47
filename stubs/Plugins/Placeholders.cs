// Stand-in for the PCLStorage and Rg.Plugins.Popup packages: the app only imports their namespaces
// (using PCLStorage; using Rg.Plugins.Popup.Extensions;), so each holds one type for the import to resolve.
namespace PCLStorage
{
    public static class PCLStorageImportAnchor { }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class RgPopupImportAnchor { }
}
