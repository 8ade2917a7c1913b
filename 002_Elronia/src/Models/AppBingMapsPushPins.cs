namespace Elronia.Models
{
    /// <summary>
    /// Pushpin styles the app API's GetBingMapsImage call can draw on the map.
    /// </summary>
    public enum AppBingMapsPushPins
    {
        ActivistsRedFlag = 0,
    }
}
