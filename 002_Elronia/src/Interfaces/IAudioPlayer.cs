/*
 * Plays a chat file's audio; StartPlayerAsync begins playback, StopPlayer ends it, and
 * OnFinishedPlaying passes the ChatFile that finished.
 */
using System;
using System.Threading.Tasks;
using Elronia.Models;

namespace Elronia.Interfaces
{
    public interface IAudioPlayer
    {
        event EventHandler<ChatFile> OnFinishedPlaying;

        Task StartPlayerAsync(ChatFile chatFile);

        void StopPlayer();
    }
}
