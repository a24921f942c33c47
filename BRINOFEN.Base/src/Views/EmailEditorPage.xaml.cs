using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailEditorPage : ContentPage
    {
        public EmailEditorPage()
        {
            InitializeComponent();
        }

        // The form opens the email editor only while this flag is off (one editor at a time).
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Application.Current.Properties["emailEditorOpen"] = false;
        }
    }
}
