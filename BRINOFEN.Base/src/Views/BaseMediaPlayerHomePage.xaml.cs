using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.Auxiliary.MediaPlayer;
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    /// <summary>
    /// The podcast playlists; a tapped playlist opens in the player page.
    /// </summary>
    public partial class BaseMediaPlayerHomePage : ContentPage
    {
        public BaseMediaPlayerHomePage()
        {
            InitializeComponent();
        }

        private void OnPlaylistTapped(object sender, ItemTappedEventArgs e) =>
            ((BaseMediaPlayerHomePageViewModel)BindingContext).LoadPlaylist((MediaPlayerItem)e.Item);
    }
}
