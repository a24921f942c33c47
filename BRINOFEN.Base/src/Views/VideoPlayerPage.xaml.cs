/*
 * Code-behind only; the constructor loads the page's XAML.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class VideoPlayerPage : ContentPage
    {
        public VideoPlayerPage()
        {
            InitializeComponent();
        }
    }
}
