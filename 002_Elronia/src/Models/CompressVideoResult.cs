using Elronia.Models.Json;

namespace Elronia.Models
{
    /// <summary>
    /// What the platform's video compression gives back: a code (negative on failure), the
    /// compressed file and its length, and the video built from it.
    /// </summary>
    public class CompressVideoResult
    {
        public int Code { get; set; }

        public string CompressedPath { get; set; }

        public long DurationSeconds { get; set; }

        public VideoFile Video { get; set; }
    }
}
