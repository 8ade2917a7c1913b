// Stands in for FFImageLoading (Forms): CachedImage, the cached image view that the shared code uses for avatars and
// chat images, with the settings it is given; CircleTransformation; CacheType. Nothing is drawn here: the view keeps
// its source and settings for whatever shows it. The Android renderer (CachedImageRenderer) is in stubs/Android.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Cache;
using FFImageLoading.Work;

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Disk
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public CircleTransformation(double borderSize, string borderHexColor)
        {
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double BorderSize { get; }
        public string BorderHexColor { get; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public CacheType? CacheType { get; set; }
        public double DownsampleHeight { get; set; }
        public double DownsampleWidth { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public bool TransformPlaceholders { get; set; }
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
