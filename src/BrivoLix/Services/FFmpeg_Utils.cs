/*
 * Converts the first audio stream of a file or URL into two-channel 16-bit PCM output, using the
 * ffmpeg and ffprobe binaries in /usr/bin.
 */
using Xabe.FFmpeg;

namespace BrivoLix.Services
{
    public class FFmpeg_Utils
    {
        public async Task ConvertWavAsync(string input_path_or_url, string ouput_path)
        {
            FFmpeg.SetExecutablesPath("/usr/bin", "ffmpeg", "ffprobe");
            var mediaInfo = await FFmpeg.GetMediaInfo(input_path_or_url);
            var audioStream = mediaInfo.AudioStreams?.FirstOrDefault()
                ?.SetCodec(AudioCodec.pcm_s16le)
                ?.SetChannels(2);
            // Input with no audio stream produces no output file and no error.
            if (audioStream == null) return;
            await FFmpeg.Conversions.New()
                .AddStream(audioStream)
                .SetOutput(ouput_path)
                .Start();
        }
    }
}
