/*
 * Holds an image's width and height as doubles in a mutable value type that is copied on
 * assignment.
 */
namespace Elronia
{
    public struct ImageDimension
    {
        public double Width;
        public double Height;
    }
}
