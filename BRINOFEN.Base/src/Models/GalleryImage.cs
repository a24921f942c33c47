/*
 * Builds a gallery page as a vertically centred stack: the image, fitted to the device's screen
 * width, above its caption. The image record is looked up by the node's Id on every LoadSelf call,
 * so a caller's view cache decides how often the repository is read.
 */
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Services;
using Prism.Events;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// One page of the image gallery: the stored image with this Id, fitted to the screen width, and
    /// its caption.
    /// </summary>
    public class GalleryImage : NodeBase
    {
        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceInfo _deviceInfo;

        public GalleryImage(Repository contentRepository, IEventAggregator eventAggregator, IDeviceInfo deviceInfo)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _deviceInfo = deviceInfo;
        }

        public override View LoadSelf()
        {
            // A missing image gives null, and the null-conditionals below then pass a null
            // location and caption on instead of throwing.
            var image = _contentRepository.GetImageById(Id);
            return new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Xamarin.Forms.Image { Source = ImageHandler.GetImageLocation(image?.Location), Aspect = Aspect.AspectFit, WidthRequest = _deviceInfo.ScreenWidth },
                    new Label { Text = image?.Caption, HorizontalTextAlignment = TextAlignment.Center }
                }
            };
        }
    }
}
