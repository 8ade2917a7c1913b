/*
 * Playback state of chat media. NotPlaying is 0 and the default.
 */
namespace Elronia.Models
{
    public enum ChatMediaState
    {
        NotPlaying = 0,

        Loading,

        Playing,
    }
}
