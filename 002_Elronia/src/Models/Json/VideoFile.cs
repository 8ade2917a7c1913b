/*
 * A video's file path, its duration in milliseconds and a thumbnail string.
 */
namespace Elronia.Models.Json
{
    public class VideoFile
    {
        public string FilePath { get; set; }
        public long DurationMS { get; set; }
        public string Thumbnail { get; set; }
    }
}
