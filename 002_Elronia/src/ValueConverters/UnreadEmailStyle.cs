/*
 * Which visual property an unread email style sets: background color, font attributes or text
 * color.
 */
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public enum UnreadEmailStyle
    {
        BackgroundColor,
        FontAttributes,
        TextColor
    }
}
