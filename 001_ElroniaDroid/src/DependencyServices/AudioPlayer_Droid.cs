/*
 * Plays one ChatFile at a time through a single Android MediaPlayer that is kept between calls,
 * and reports when playback ends. StartPlayerAsync reuses or creates the player and records which
 * file is playing. When playback completes, MediaPlayer_Completion raises OnFinishedPlaying with
 * that file, then StopPlayer releases the player, so the next start builds a new one.
 */
using System;
using System.IO;
using Android.Content;
using Android.Media;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Java.IO;
using Elronia.Models;
using Elronia.Managers;
using AndroidURI = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.AudioPlayer_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class AudioPlayer_Droid : IAudioPlayer
    {
        private Android.Media.MediaPlayer _player;
        private ChatFile _currentlyPlayingChatFile;

        public event EventHandler<ChatFile> OnFinishedPlaying;

        public async Task StartPlayerAsync(ChatFile chatFile)
        {
            try
            {
                _currentlyPlayingChatFile = chatFile;

                if (_player == null)
                {
                    _player = new Android.Media.MediaPlayer();
                }
                else
                {
                    _player.Completion -= MediaPlayer_Completion;
                    // Reset returns a used player to its idle state, which it must be in before a
                    // new data source can be set.
                    _player.Reset();
                }               
                
                FileInputStream fileInputStream = new FileInputStream(new Java.IO.File(chatFile.FilePath));
                await _player.SetDataSourceAsync(fileInputStream.FD);
                // Prepare runs synchronously and must finish before Start.
                _player.Prepare();
                _player.Start();
                // The completion handler is added after each start; it is removed before the player
                // is reused and in StopPlayer, so only one handler is registered at a time.
                _player.Completion += MediaPlayer_Completion;
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("AudioPlayer_Droid StartPlayerAsync ERROR: " + ex.Message);
            }
        }

        public void StopPlayer()
        {
            try
            {
                if (_player != null)
                {
                    _player.Completion -= MediaPlayer_Completion;
                    if (_player.IsPlaying)
                    {
                        _player.Stop();
                    }
                    // Release frees the native player, and the field is nulled so the next start
                    // creates a new one.
                    _player.Release();
                    _player = null;
                }
                _currentlyPlayingChatFile = null;
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("AudioPlayer_Droid StopPlayer ERROR: " + ex.Message);
            }
        }

        //Event handlers
        void MediaPlayer_Completion(object sender, EventArgs e)
        {
            // The event is raised before StopPlayer because StopPlayer clears the current file,
            // which listeners would otherwise receive as null.
            OnFinishedPlaying?.Invoke(this, _currentlyPlayingChatFile);
            StopPlayer();
        }
    }
}
