/*
 * Picks the glyph string for a media play button from a ChatMediaState. Loading shows the LOADING
 * glyph, Playing shows STOP, and NotPlaying or any other state shows PLAY.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;


using Elronia.Models;

namespace Elronia.ValueConverters {
    public class PlayButtonTextConverter: IValueConverter {
        private const string PLAY = "\uF215";
        private const string PAUSE = "\uF210";
        private const string STOP = "\uF24F";
        private const string LOADING = "\uF29A";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var mediaState = (ChatMediaState) value;
                switch (mediaState) {
                    case ChatMediaState.Loading:
                        return LOADING;
                    // While media is playing, the button shows the STOP glyph rather than PAUSE.
                    case ChatMediaState.Playing:
                        return STOP;
                    case ChatMediaState.NotPlaying:
                        return PLAY;
                    default:
                        return PLAY;
                }
            } catch (Exception) {
                // A null or wrong-typed value also falls back to PLAY, so the button never gets an
                // empty string.
                return PLAY;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
