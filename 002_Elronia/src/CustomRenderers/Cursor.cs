/*
 * Lists the two cursor kinds a view can ask for: the platform default or a pointer.
 */
namespace Elronia.CustomRenderers
{
    public enum Cursor
    {
        Default,
        Pointer
    }
}
