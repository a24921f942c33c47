using BRINOFEN.Base.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextEditorPageShort : ContentPage
    {
        public TextEditorPageShort()
        {
            InitializeComponent();
        }

        // Typing up to the limit tells the view model.
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (TextEditorPageShortViewModel)BindingContext;
            if (viewModel.EditorTextLimit > 0 && e.NewTextValue?.Length >= viewModel.EditorTextLimit)
                viewModel.MaxLimitReached.Execute(viewModel.EditorTextLimit.ToString());
        }

        // The form opens an editor only while this flag is off (one editor at a time).
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Application.Current.Properties["textEditorOpen"] = false;
        }
    }
}
