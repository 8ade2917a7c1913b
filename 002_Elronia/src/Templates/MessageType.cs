/*
 * Content kinds of a message. Text is 0 and the default, followed by media, file and location.
 */
using Xamarin.Forms;

namespace Elronia.Templates
{
    public enum MessageType
    {
        Text = 0,

        Image,

        Video,

        Audio,

        File,

        Location
    }
}
