using System.Threading.Tasks;

namespace Elronia.Interfaces
{
    /// <summary>
    /// Voice recording.
    /// </summary>
    public interface IRecorder
    {
        /// <summary>
        /// Starts to record the voice
        /// </summary>
        Task startRecordingVoiceAsync();
        /// <summary>
        /// Return the path to the recorded file
        /// </summary>
        string endRecordingVoice();
        
    }
}
