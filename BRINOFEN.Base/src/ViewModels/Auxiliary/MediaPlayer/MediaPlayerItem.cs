using Prism.Mvvm;

namespace BRINOFEN.Base.ViewModels.Auxiliary.MediaPlayer
{
    /// <summary>
    /// A row of the podcast pages: a playlist on the home page, a track on the player page. IsCurrent
    /// marks the track that is playing.
    /// </summary>
    public class MediaPlayerItem : BindableBase
    {
        private bool _isCurrent;

        public string Id { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string ImageUrl { get; set; }

        public bool IsCurrent
        {
            get => _isCurrent;
            set => SetProperty(ref _isCurrent, value);
        }
    }
}
