// Stand-in for the PCLStorage and Rg.Plugins.Popup packages: the app imports their namespaces
// (using PCLStorage; using Rg.Plugins.Popup.Extensions;), so each holds one type for the import to resolve, and
// its popups derive from PopupPage (a page the Prism stand-in shows above everything).
namespace PCLStorage
{
    public static class PCLStorageImportAnchor { }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class RgPopupImportAnchor { }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : Xamarin.Forms.ContentPage { }
}
