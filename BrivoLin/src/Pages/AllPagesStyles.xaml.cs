using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoLin.ResourceDictionaries.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllPagesStyles: ResourceDictionary
    {
        public AllPagesStyles()
        {
            // Loads AllPagesStyles.xaml: the styles the widgets and pages look up by key.
            InitializeComponent();
        }
    }
}
