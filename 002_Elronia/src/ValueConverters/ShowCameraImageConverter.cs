/*
 * Chooses the image for a chat room. When RoomImageUrl is null or whitespace and the user is the
 * group owner, it returns a camera placeholder image; otherwise it returns the room's own
 * RoomImageSource. Cast failures are logged and give null.
 */
using System;
using Xamarin.Forms;

using System.Globalization;

using Elronia.Models;

using Elronia.Managers;

namespace Elronia.ValueConverters {
	public class ShowCameraImageConverter: IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var room = (ChatRoom)value;
                return string.IsNullOrWhiteSpace (room.RoomImageUrl) && room.IsGroupChatOwner ? GetCameraImage () : room.RoomImageSource;
            } catch (Exception ex) {
                LogManager.Instance.Log ("ShowCameraImageConverter - Convert ERROR: " + ex.Message);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Android loads the file by bare name, and every other platform uses the path in the
        /// images folder. Failures are logged and return null.
        /// </summary>
        private ImageSource GetCameraImage() {
            try {
                if (Device.RuntimePlatform == Device.Android) {
                    return ImageSource.FromFile ("camera_dark2.png");
                } else {
                    return ImageSource.FromFile ("images/camera_dark2.png");
                }
            } catch (Exception ex) {
                LogManager.Instance.Log ("ShowCameraImageConverter - GetCameraImage ERROR: " + ex.Message);
                return null;
            }
        }
    }
}
