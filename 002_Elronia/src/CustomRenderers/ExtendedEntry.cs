/*
 * Subclasses Entry without adding members, so it behaves as a plain Entry but is a separate type.
 */
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class ExtendedEntry : Entry
    {
    }
}
