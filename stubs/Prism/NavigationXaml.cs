// Stand-in for Prism.Navigation.Xaml (Prism.Forms): the app imports the namespace (using Prism.Navigation.Xaml;) but
// uses none of its XAML extensions, so it holds one type for the import to resolve.
namespace Prism.Navigation.Xaml
{
    public static class PrismNavigationXamlImportAnchor { }
}
