/*
 * Tells the Android transcoder library which output formats to encode a video into. Video is
 * scaled to the configured short and long side lengths, keeping the input's orientation. That
 * happens only when the input is exactly 16:9 and larger than the target. Audio is re-encoded as
 * AAC only when both a bitrate and a channel count are given. Returning null from either method
 * means no output format is given for that track.
 */
using System;
using Android.Media;
using Net.Ypresto.Androidtranscoder.Format;

namespace Elronia.Droid.Helpers
{
    public class CustomMediaFormatStrategy : Java.Lang.Object, IMediaFormatStrategy
    {
        private static String TAG = "CustomMediaFormatStrategy";

        /// <summary>
        /// A value of -1 marks the audio bitrate or channel count as unset. If either one is unset,
        /// audio gets no output format.
        /// </summary>
        public static int AUDIO_BITRATE_AS_IS = -1;
        public static int AUDIO_CHANNELS_AS_IS = -1;

        private const string AUDIO_MIME_TYPE = "audio/mp4a-latm";
        private const string VIDEO_MIME_TYPE = "video/avc";

        // Default values

        private static int DEFAULT_VIDEO_BITRATE = 8000000;

        int mvideoShorterLength;
        int mVideoLongerLength;
        int mVideoFrameRate;

        int mVideoBitrate;
        int mAudioBitrate;
        int mAudioChannels;

        public CustomMediaFormatStrategy(int shorterLength, int longerLength, int frameRate)
        {
            this.mvideoShorterLength = shorterLength;
            this.mVideoLongerLength = longerLength;
            this.mVideoFrameRate = frameRate;
            // Without a given video bitrate, the default of 8,000,000 bits per second is used and
            // audio stays unset.
            this.mVideoBitrate = DEFAULT_VIDEO_BITRATE;
            this.mAudioBitrate = AUDIO_BITRATE_AS_IS;
            this.mAudioChannels = AUDIO_CHANNELS_AS_IS;
        }

        public CustomMediaFormatStrategy(int shorterLength, int longerLength, int frameRate, int videoBitrate)
        {
            this.mvideoShorterLength = shorterLength;
            this.mVideoLongerLength = longerLength;
            this.mVideoFrameRate = frameRate;
            this.mVideoBitrate = videoBitrate;
            this.mAudioBitrate = AUDIO_BITRATE_AS_IS;
            this.mAudioChannels = AUDIO_CHANNELS_AS_IS;
        }

        public CustomMediaFormatStrategy(int shorterLength, int longerLength, int frameRate, int videoBitrate,
            int audioBitrate, int audioChannels)
        {
            this.mvideoShorterLength = shorterLength;
            this.mVideoLongerLength = longerLength;
            this.mVideoFrameRate = frameRate;
            this.mVideoBitrate = videoBitrate;
            this.mAudioBitrate = audioBitrate;
            this.mAudioChannels = audioChannels;
        }

        public MediaFormat CreateAudioOutputFormat(MediaFormat inputFormat)
        {
            if (mAudioBitrate == AUDIO_BITRATE_AS_IS || mAudioChannels == AUDIO_CHANNELS_AS_IS)
            {
                return null;
            }

            // Use original sample rate, as resampling is not supported yet.
            MediaFormat format = MediaFormat.CreateAudioFormat(AUDIO_MIME_TYPE,
                inputFormat.GetInteger(MediaFormat.KeySampleRate), mAudioChannels);
            // The AAC Low Complexity profile is set together with the requested bitrate.
            format.SetInteger(MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacobjectlc);
            format.SetInteger(MediaFormat.KeyBitRate, mAudioBitrate);

            return format;
        }

		public MediaFormat CreateVideoOutputFormat(MediaFormat inputFormat)
        {
			int inputWidth = inputFormat.GetInteger(MediaFormat.KeyWidth);
            int inputHeight = inputFormat.GetInteger(MediaFormat.KeyHeight);

            int longer, shorter, outWidth, outHeight;
            // Square or landscape input maps the long target to the width, and portrait input maps
            // it to the height. For a 1080x1920 input with targets 720 and 1280, the output is
            // 720x1280.
            if (inputWidth >= inputHeight)
            {
                longer = inputWidth;
                shorter = inputHeight;
                outWidth = mVideoLongerLength;
                outHeight = mvideoShorterLength;
            }
            else
            {
                shorter = inputWidth;
                longer = inputHeight;
                outWidth = mvideoShorterLength;
                outHeight = mVideoLongerLength;
            }

            // Integer cross-multiplication tests for exactly 16:9. 1920x1080 gives 17280 on both
            // sides, while 1440x1080 gives 12960 against 17280 and throws.
            if ((longer * 9) != (shorter * 16))
            {
                throw new OutputFormatUnavailableException("This video is not 16:9, and is not able to transcode. (" + inputWidth + "x" + inputHeight + ")");
            }

            // An input whose short side is already at or below the target gets no output format,
            // so it is never scaled up. For example, 1280x720 against a target of 720 returns
            // null.
            if (shorter <= mvideoShorterLength)
            {
                return null;
            }

            MediaFormat format = MediaFormat.CreateVideoFormat(VIDEO_MIME_TYPE, outWidth, outHeight);
            format.SetInteger(MediaFormat.KeyBitRate, mVideoBitrate);
            format.SetInteger(MediaFormat.KeyFrameRate, mVideoFrameRate);
            // A key frame comes every 3 seconds. The surface color format means frames are fed to
            // the encoder through an input Surface.
            format.SetInteger(MediaFormat.KeyIFrameInterval, 3);
            format.SetInteger(MediaFormat.KeyColorFormat, (int)MediaCodecCapabilities.Formatsurface);

            return format;
        }
    }
}
