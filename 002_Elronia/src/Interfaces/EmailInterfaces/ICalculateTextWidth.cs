/*
 * Measures the width of a string of text and returns it as a double.
 */
namespace Elronia.Interfaces.EmailInterfaces
{
    public interface ICalculateTextWidth
    {
        double CalculateWidth(string text);
    }
}
