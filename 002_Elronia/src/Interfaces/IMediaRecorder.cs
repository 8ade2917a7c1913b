/*
 * Starts audio recording and reports whether it succeeded, then stops it and returns the
 * AudioFile.
 */
using System.Threading.Tasks;
using Elronia.Models.Json;

namespace Elronia.Interfaces
{
    public interface IMediaRecorder
    {
        Task<bool> StartRecordingAudio();

        Task<AudioFile> StopRecordingAudio();
    }
}
