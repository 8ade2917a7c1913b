/*
 * Pairs a file path string with an integer DurationMS value.
 */
namespace Elronia.Models.Json
{
    public class AudioFile
    {
        public string FilePath { get; set; }

        public int DurationMS { get; set; }
    }
}
