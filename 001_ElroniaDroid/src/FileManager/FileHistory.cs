/*
 * Holds two process-wide directory strings, old and new, both starting empty.
 */
namespace Elronia.Droid.FileManager
{
    public class FileHistory
    {
        public FileHistory()
        {
        }

        public static string oldDirectory { get; set; } = "";
        public static string newDirectory { get; set; } = "";
    }
}
