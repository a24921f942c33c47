using BRINOFEN.Base.ViewModels;
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class GalleryPage : ContentPage
    {
        public GalleryPage()
        {
            InitializeComponent();
            // The title ("2 of 5") follows the image shown, once the images are loaded.
            galleryCarousel.PositionSelected += (sender, position) =>
            {
                if (BindingContext is GalleryPageViewModel viewModel && viewModel.Items != null)
                {
                    viewModel.HandlePositionChanged(position);
                }
            };
        }
    }
}
