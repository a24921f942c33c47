// Stand-in for FormsVideoLibrary (the Xamarin.Forms video player library): a video source made from a URI and the
// VideoPlayer view whose bindable Source the player page binds. With no native player here, the view writes the
// video it is given to the console, which is the device's screen.
using System;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    public abstract class VideoSource : Element
    {
        public static VideoSource FromUri(string uri) => new UriVideoSource { Uri = uri };
    }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }
    }

    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(VideoSource),
            typeof(VideoPlayer), null, propertyChanged: (b, o, n) => { if (n is UriVideoSource u) Console.WriteLine("Video: " + u.Uri); });

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}
