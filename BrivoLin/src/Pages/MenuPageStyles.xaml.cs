/*
 * Code-behind for a XAML resource dictionary whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace BrivoLin.ResourceDictionaries.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPageStyles : Xamarin.Forms.ResourceDictionary {
        public MenuPageStyles() {
            // Loads the resources declared in XAML; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
