/*
 * Reports device name and model, the app version and an iOS version check, and requests an app
 * rating review.
 */
namespace Elronia.Interfaces
{
    public interface IDeviceInformation
    {
        string GetDeviceNameAndModel();
        string GetElroNiaVersion();
        bool IsiOS11OrHigher();
        int GetAndroidApiVersion();
        void RequestAppRatingReview(bool manuallyGoToAppStore);
    }
}
