using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoLin.ResourceDictionaries.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllPagesStyles: ResourceDictionary
    {
        public AllPagesStyles()
        {
            // Loads AllPagesStyles.xaml, which defines no styles, so this dictionary stays empty.
            InitializeComponent();
        }
    }
}
