// Stand-in for Xamarin.FFImageLoading.Forms and Xamarin.FFImageLoading.Transformations: CachedImage is a plain
// Xamarin.Forms Image (Source, Aspect, SourceProperty come from Image) carrying the loading options the app sets;
// CropTransformation carries the crop the app asks for.
using System;
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation { }
}

namespace FFImageLoading.Transformations
{
    public class CropTransformation : ITransformation
    {
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public double CropWidthRatio { get; set; } = 1;
        public double CropHeightRatio { get; set; } = 1;
        public double ZoomFactor { get; set; } = 1;
    }
}
