using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericFormPage : ContentPage
    {
        public GenericFormPage()
        {
            InitializeComponent();
        }

        // The carousel opens the notes form only while this flag is off (one form at a time).
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Application.Current.Properties["IsFormPageOpen"] = false;
        }
    }
}
