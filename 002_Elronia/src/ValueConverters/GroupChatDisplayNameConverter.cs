using System;
using System.Globalization;
using System.Linq;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    /// <summary>
    /// Name shown above a group message: the display name of the current group's member whose
    /// phone number is the sender's resource, else the resource itself.
    /// </summary>
    public class GroupChatDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resource = value as string;
            if (string.IsNullOrWhiteSpace(resource))
                return string.Empty;

            try
            {
                var member = GroupChatManager.Instance.CurrentGroupChatMembers?.Where(x => x.PhoneNumber == resource).FirstOrDefault();
                if (member != null && !string.IsNullOrWhiteSpace(member.DisplayName))
                    return member.DisplayName;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("GroupChatDisplayNameConverter - Convert ERROR: " + e.ToString());
            }

            return resource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
