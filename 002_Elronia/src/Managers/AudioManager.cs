/*
 * Wraps a platform media recorder and audio player, both obtained from the Xamarin.Forms
 * DependencyService, and tracks whether a recording is running along with the ID the caller
 * attached to it. StartRecording and StopRecording are a pair guarded by that flag. Playback calls
 * pass straight to the player and never touch the recording state.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Elronia.Models;
using Elronia.Interfaces;
using Elronia.Models.Json;

namespace Elronia.Managers
{
    public class AudioManager
    {
        /// <summary>
        /// Fixed once in the constructor: 250 ms on iOS and 50 ms on every other platform.
        /// </summary>
        public readonly int START_RECORDING_DELAY_MS;
        public const int MAX_VOICE_MESSAGE_LENGTH_SECONDS = 60;

        private string _currentAudioRecordingId = string.Empty;
        /// <summary>
        /// Empty while no recording is running; it is set only after the recorder reports a
        /// successful start.
        /// </summary>
        public string CurrentAudioRecordingID { get { return _currentAudioRecordingId; } }

        private IMediaRecorder _mediaRecorder;
        private IAudioPlayer _audioPlayer;
        public IAudioPlayer AudioPlayer { get { return _audioPlayer; } }

        private bool _isCurrentlyRecording;
        public bool IsCurrentlyRecording { get { return _isCurrentlyRecording; } }
        
        public AudioManager()
        {
            _mediaRecorder = DependencyService.Get<IMediaRecorder>();
            _audioPlayer = DependencyService.Get<IAudioPlayer>();
            _isCurrentlyRecording = false;

            if (Device.RuntimePlatform == Device.iOS)
            {
                START_RECORDING_DELAY_MS = 250;
            }
            else
            {
                START_RECORDING_DELAY_MS = 50;
            }
        }

        /// <summary>
        /// Returns false without calling the recorder if a recording is already running, and also
        /// when the recorder fails to start; the ID and the flag change only on success.
        /// </summary>
        public async Task<bool> StartRecording(string currentAudioRecordingId)
        {
            bool startedRecording = false;
            if (!_isCurrentlyRecording)
            {
                if (await _mediaRecorder.StartRecordingAudio())
                {
                    _currentAudioRecordingId = currentAudioRecordingId;
                    _isCurrentlyRecording = true;
                    startedRecording = true;
                }
            }

            return startedRecording;
        }

        /// <summary>
        /// Returns null when nothing is being recorded; otherwise it awaits the recorder's file,
        /// then clears the flag and ID so StartRecording can run again.
        /// </summary>
        public async Task<AudioFile> StopRecording()
        {
            AudioFile audioFile = null;
            if (_isCurrentlyRecording)
            {
                audioFile = await _mediaRecorder.StopRecordingAudio();
                _isCurrentlyRecording = false;
                _currentAudioRecordingId = string.Empty;
            }

            return audioFile;
        }
        
        public async Task StartPlayingAudio(ChatFile chatFile)
        {
            await _audioPlayer.StartPlayerAsync(chatFile);
        }

        public void StopPlayingAudio()
        {
            _audioPlayer.StopPlayer();
        }
    }
}
