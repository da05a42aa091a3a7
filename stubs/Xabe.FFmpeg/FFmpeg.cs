// Stand-in for the Xabe.FFmpeg package, whose licence rules it out: the members FFmpeg_Utils calls, handing on
// to the FFMpegCore package and the ffmpeg/ffprobe programs.
using FFMpegCore;

namespace Xabe.FFmpeg
{
    public enum AudioCodec
    {
        pcm_s16le
    }

    public static class FFmpeg
    {
        public static Conversions Conversions { get; } = new Conversions();

        /// <summary>FFMpegCore finds the programs as ffmpeg and ffprobe in that folder.</summary>
        public static void SetExecutablesPath(string directoryWithFFmpegAndFFprobe, string ffmpegExeutableName = "ffmpeg", string ffprobeExecutableName = "ffprobe")
        {
            // Only the folder reaches FFMpegCore, and the two executable-name arguments are
            // ignored here; Xabe.FFmpeg uses them to find the programs under other names.
            GlobalFFOptions.Configure(new FFOptions { BinaryFolder = directoryWithFFmpegAndFFprobe });
        }

        public static async Task<MediaInfo> GetMediaInfo(string fileName)
        {
            var analysis = await FFProbe.AnalyseAsync(fileName);
            return new MediaInfo { AudioStreams = analysis.AudioStreams.Select(s => new AudioStream { Path = fileName, Index = s.Index }).ToList() };
        }
    }

    public class MediaInfo
    {
        public IEnumerable<AudioStream> AudioStreams { get; set; }
    }

    public class AudioStream
    {
        public string Path { get; set; }
        public int Index { get; set; }
        public AudioCodec? Codec { get; private set; }
        public int? Channels { get; private set; }

        public AudioStream SetCodec(AudioCodec codec)
        {
            Codec = codec;
            return this;
        }

        public AudioStream SetChannels(int channels)
        {
            Channels = channels;
            return this;
        }
    }

    public class Conversions
    {
        public Conversion New() => new Conversion();
    }

    public class Conversion
    {
        private AudioStream stream;
        private string output;

        public Conversion AddStream(AudioStream audioStream)
        {
            stream = audioStream ?? throw new ArgumentNullException(nameof(audioStream));
            return this;
        }

        public Conversion SetOutput(string outputPath)
        {
            output = outputPath;
            return this;
        }

        /// <summary>Runs ffmpeg over the stream's input; throws when ffmpeg fails.</summary>
        public Task Start()
        {
            return FFMpegArguments.FromFileInput(stream.Path)
                .OutputToFile(output, true, options =>
                {
                    options.WithCustomArgument($"-map 0:{stream.Index}");
                    if (stream.Codec != null) options.WithAudioCodec(stream.Codec.ToString());
                    if (stream.Channels != null) options.WithCustomArgument($"-ac {stream.Channels}");
                })
                .ProcessAsynchronously();
        }
    }
}
