/*
 * Lists five return key kinds for text entry: go, next, done, send and search.
 */
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public enum ReturnType
    {
        Go,
        Next,
        Done,
        Send,
        Search
    }
}
