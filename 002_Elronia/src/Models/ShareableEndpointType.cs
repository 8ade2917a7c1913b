/*
 * Kinds of shareable endpoint. Normal is 0 and the default, and Header is the other kind.
 */
namespace Elronia.Models
{
    public enum ShareableEndpointType
    {
        Normal,

        Header,
    }
}
