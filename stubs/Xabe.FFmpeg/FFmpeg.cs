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

        public static void SetExecutablesPath(string directoryWithFFmpegAndFFprobe, string ffmpegExeutableName = "ffmpeg", string ffprobeExecutableName = "ffprobe")
        {
            GlobalFFOptions.Configure(new FFOptions { BinaryFolder = directoryWithFFmpegAndFFprobe });
        }

        public static async Task<IMediaInfo> GetMediaInfo(string fileName)
        {
            IMediaAnalysis analysis = await FFProbe.AnalyseAsync(fileName);
            return new MediaInfo(fileName, analysis);
        }
    }

    public interface IMediaInfo
    {
        IEnumerable<IAudioStream> AudioStreams { get; }
    }

    internal class MediaInfo : IMediaInfo
    {
        public MediaInfo(string path, IMediaAnalysis analysis)
        {
            AudioStreams = analysis.AudioStreams.Select(s => (IAudioStream)new AudioStream(path, s.Index)).ToList();
        }

        public IEnumerable<IAudioStream> AudioStreams { get; }
    }

    public interface IStream
    {
    }

    public interface IAudioStream : IStream
    {
        IAudioStream SetCodec(AudioCodec codec);
        IAudioStream SetChannels(int channels);
    }

    internal class AudioStream : IAudioStream
    {
        public AudioStream(string path, int index)
        {
            Path = path;
            Index = index;
        }

        public string Path { get; }
        public int Index { get; }
        public AudioCodec? Codec { get; private set; }
        public int? Channels { get; private set; }

        public IAudioStream SetCodec(AudioCodec codec)
        {
            Codec = codec;
            return this;
        }

        public IAudioStream SetChannels(int channels)
        {
            Channels = channels;
            return this;
        }
    }

    public class Conversions
    {
        public IConversion New() => new Conversion();
    }

    public interface IConversion
    {
        IConversion AddStream(IStream stream);
        IConversion SetOutput(string outputPath);
        Task Start();
    }

    internal class Conversion : IConversion
    {
        private readonly List<AudioStream> streams = new List<AudioStream>();
        private string output;

        public IConversion AddStream(IStream stream)
        {
            streams.Add((AudioStream)stream ?? throw new ArgumentNullException(nameof(stream)));
            return this;
        }

        public IConversion SetOutput(string outputPath)
        {
            output = outputPath;
            return this;
        }

        /// <summary>Runs ffmpeg once over the added streams' input; throws when ffmpeg fails.</summary>
        public Task Start()
        {
            return FFMpegArguments.FromFileInput(streams[0].Path)
                .OutputToFile(output, true, options =>
                {
                    foreach (var stream in streams)
                    {
                        options.WithCustomArgument($"-map 0:{stream.Index}");
                        if (stream.Codec != null) options.WithAudioCodec(stream.Codec.ToString());
                        if (stream.Channels != null) options.WithCustomArgument($"-ac {stream.Channels}");
                    }
                })
                .ProcessAsynchronously();
        }
    }
}
