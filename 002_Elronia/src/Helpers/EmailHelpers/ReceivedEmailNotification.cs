/*
 * Declares an empty class with only a public, do-nothing constructor.
 */
namespace Elronia.Helpers.EmailHelpers
{
    public class ReceivedEmailNotification
    {
        public ReceivedEmailNotification()
        {
        }
    }
}
