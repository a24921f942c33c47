// Stand-in for Prism.Navigation.Xaml (Prism.Forms): navigation written in XAML.
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation.Xaml
{
    /// <summary>Command="{prism:GoBack}": goes back from the page that holds the element.</summary>
    public class GoBackExtension : IMarkupExtension<ICommand>
    {
        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            var element = (serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject as Element;
            return new Command(async () =>
            {
                var page = element;
                while (page != null && !(page is Page)) page = page.Parent;
                await new PageNavigationService(page as Page).GoBackAsync();
            });
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
