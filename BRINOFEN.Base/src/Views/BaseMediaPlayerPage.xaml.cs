using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.Auxiliary.MediaPlayer;
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    /// <summary>
    /// The tracks of one playlist; a tapped track plays.
    /// </summary>
    public partial class BaseMediaPlayerPage : ContentPage
    {
        public BaseMediaPlayerPage()
        {
            InitializeComponent();
        }

        private void OnTrackTapped(object sender, ItemTappedEventArgs e) =>
            ((BaseMediaPlayerPageViewModel)BindingContext).Play(((MediaPlayerItem)e.Item).Id);
    }
}
