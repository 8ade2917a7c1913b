using System;
using System.Globalization;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models.Json;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for the details of a location shared in a chat: the place's name, address,
    /// phone and website where the sender's map service gave them (Google place details), and the
    /// coordinates. A value that is not known stays empty, which hides its row.
    /// </summary>
    public class ViewChatLocationInfoViewModel : BaseViewModel
    {
        readonly string _name;
        readonly string _address;
        readonly string _phoneNumber;
        readonly string _websiteUrl;
        readonly string _formattedCoordinates;

        public ViewChatLocationInfoViewModel(ChatLocation chatLocation)
        {
            try
            {
                if (chatLocation == null)
                {
                    return;
                }

                GooglePlaceResult place = chatLocation.googlePlaceInfo?.Result;

                _name = place?.Name;
                _address = string.IsNullOrWhiteSpace(place?.FormattedAddress) ? chatLocation.address : place.FormattedAddress;
                _phoneNumber = place?.InternationalPhoneNumber;
                _websiteUrl = place?.Website;
                _formattedCoordinates = FormatCoordinates(chatLocation.latitude, chatLocation.longtitude);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ViewChatLocationInfoViewModel - Constructor ERROR: " + ex.ToString());
            }
        }

        public string Name { get { return _name; } }

        public string Address { get { return _address; } }

        public string PhoneNumber { get { return _phoneNumber; } }

        public string WebsiteUrl { get { return _websiteUrl; } }

        public string FormattedCoordinates { get { return _formattedCoordinates; } }

        /// <summary>
        /// Six decimals with the hemisphere letters, for example 22.284681 N, 114.158177 E.
        /// </summary>
        static string FormatCoordinates(double latitude, double longitude)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.000000} {1}, {2:0.000000} {3}",
                Math.Abs(latitude), latitude < 0 ? "S" : "N",
                Math.Abs(longitude), longitude < 0 ? "W" : "E");
        }
    }
}
