/*
 * Records mono AAC voice clips from the microphone into one fixed file in the app's cache folder.
 * StartRecordingAudio refuses to start while a recording is running and deletes the previous file.
 * It then builds a fresh MediaRecorder through InitializeMediaRecorderForAudio on a pool thread
 * and notes the start time. StopRecordingAudio stops and releases the recorder and returns the
 * file path with the elapsed milliseconds. The _isCurrentlyRecording flag ties the two together:
 * stopping when no recording runs returns an empty path and zero duration.
 */
using System;
using System.Threading.Tasks;
using Android.Media;
using Java.IO;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.Json;
using ADevice = Xamarin.Forms.Device;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.MediaRecorder_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class MediaRecorder_Droid : IMediaRecorder
    {
        private Android.Media.MediaRecorder _mediaRecorder;
        private string _tempVoiceFilePath;
        /// <summary>
        /// This is true only between a successful start and the next stop. It blocks a second start
        /// and makes a stop with nothing running do nothing.
        /// </summary>
        private bool _isCurrentlyRecording;
        private DateTime _recordingStartTime;

        public async Task<bool> StartRecordingAudio()
        {
            try 
            {
                if (_isCurrentlyRecording)
                {
                    return false;
                }

                // Every recording uses the same path, so the previous recording's file is deleted
                // at the next start. Callers must use it before then.
                _tempVoiceFilePath = string.Format("{0}/voice.aac",
                    MainActivity.Current.CacheDir.AbsolutePath);

                if (System.IO.File.Exists(_tempVoiceFilePath))
                {
                    System.IO.File.Delete(_tempVoiceFilePath);
                }

                var success = await Task.Run(() => 
                {
                    
                    try
                    {
                        if (_mediaRecorder == null)
                        {
                            InitializeMediaRecorderForAudio();
                        }
                        else
                        {
                            // An existing recorder is released and replaced, so each recording
                            // starts from a newly configured instance.
                            _mediaRecorder.Reset();
                            _mediaRecorder.Release();
                            _mediaRecorder = null;
                            InitializeMediaRecorderForAudio();
                        }
                        // Prepare is called only after all settings are in place, because Android
                        // requires a configured recorder before it can prepare.
                        _mediaRecorder.Prepare();
                        _mediaRecorder.Start();
                        _recordingStartTime = DateTime.UtcNow;
                        return true;
                    }
                    catch(Exception ex)
                    {
                        LogManager.Instance.Log("MediaRecorder - StartRecordingAudio (Task) ERROR: " + ex.ToString());
                        return false;
                    }
                });

                // The flag follows the result, so a failed start leaves the object ready for
                // another try.
                _isCurrentlyRecording = success;
                return success;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("MediaRecorder - StartRecording Audio ERROR: " + e.ToString());
                return false;
            }
        }

        public async Task<AudioFile> StopRecordingAudio()
        {
            string filePath = string.Empty;
            int durationMS = 0;

            
            try
            {
                if (_isCurrentlyRecording)
                {
                    filePath = await Task.Run(() =>
                    {
                        try
                        {
                            // If Stop throws, the finally block still releases the recorder and
                            // clears the flag. The exception then reaches the outer catch, so the
                            // result has an empty path and zero duration.
                            _mediaRecorder.Stop();
                        }
                        finally
                        {
                            _mediaRecorder.Release();
                            _mediaRecorder = null;
                            _isCurrentlyRecording = false;
                        }

                        return _tempVoiceFilePath;
                    });

                    // This counts from just after Start returned to just after the stop finished.
                    // For example, a start at 10.0 s and a stop at 13.5 s give 3500.
                    durationMS = (int)(DateTime.UtcNow - _recordingStartTime).TotalMilliseconds;
                }
                
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("MediaRecorder - StopRecording Audio ERROR: " + e.ToString());
            }

            return new AudioFile { FilePath = filePath, DurationMS = durationMS };

        }

        private void InitializeMediaRecorderForAudio()
        {

            try
            {
                _mediaRecorder = new Android.Media.MediaRecorder();

                _mediaRecorder.SetAudioSource(AudioSource.Mic);
                // Source, format and encoder are set in this order because MediaRecorder requires
                // the output format after the source and before the encoder.
                _mediaRecorder.SetOutputFormat(OutputFormat.AacAdts);
                _mediaRecorder.SetAudioEncoder(AudioEncoder.Aac);
                _mediaRecorder.SetAudioChannels(1);//1 Mono, 2 Stereo
                // The clip is encoded at 16000 bits per second with 11025 samples per second on
                // one channel.
                _mediaRecorder.SetAudioEncodingBitRate(16000);
                _mediaRecorder.SetAudioSamplingRate(11025); // 11.025khz sampling 
                _mediaRecorder.SetOutputFile(_tempVoiceFilePath);
            }
            catch(Exception e)
            {
                LogManager.Instance.Log("MediaRecorder - InitializeMediaRecorder ERROR: " + e.ToString());
            }

        }
    }
}
