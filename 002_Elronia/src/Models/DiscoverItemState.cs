/*
 * On and off state of a discover item, stored explicitly as 0 and 1.
 */
namespace Elronia.Models
{
    public enum DiscoverItemState
    {
        Off = 0,
        On = 1,
    }
}
