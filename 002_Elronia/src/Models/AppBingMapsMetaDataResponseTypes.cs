namespace Elronia.Models
{
    /// <summary>
    /// Which map metadata the app API's GetBingMapsImage call returns with the image.
    /// </summary>
    public enum AppBingMapsMetaDataResponseTypes
    {
        Standard = 0,
    }
}
