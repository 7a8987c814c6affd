// Stand-in for NatCorder (video recorder): counts the committed frames and, on stop, writes a file in the temporary folder
// holding the video format and the frame count (no video is encoded), then calls back with its path.
using System;
using System.IO;
using UnityEngine;

namespace NatCorderU.Core
{
    public enum Container { MP4, GIF }

    public struct VideoFormat
    {
        public readonly int width, height, framerate, bitrate, keyframeInterval;

        public VideoFormat(int width, int height, int framerate, int bitrate, int keyframeInterval)
        {
            this.width = width;
            this.height = height;
            this.framerate = framerate;
            this.bitrate = bitrate;
            this.keyframeInterval = keyframeInterval;
        }
    }

    public struct AudioFormat
    {
        public static AudioFormat None => default;
    }

    public class Frame
    {
        internal readonly RenderTexture texture;

        internal Frame(RenderTexture texture)
        {
            this.texture = texture;
        }

        public static implicit operator RenderTexture(Frame frame) => frame.texture;
    }

    public static class NatCorder
    {
        static Container container;
        static VideoFormat format;
        static Action<string> callback;
        static int frames;
        static Frame frame;

        public static bool IsRecording { get; private set; }

        public static void StartRecording(Container container, VideoFormat videoFormat, AudioFormat audioFormat, Action<string> videoCallback)
        {
            NatCorder.container = container;
            format = videoFormat;
            callback = videoCallback;
            frames = 0;
            frame = new Frame(new RenderTexture(videoFormat.width, videoFormat.height, 0));
            IsRecording = true;
        }

        public static Frame AcquireFrame() => frame;

        /// <summary>
        /// The frame and timestamp arguments are ignored and only the count grows. The real
        /// recorder encodes each committed frame at its timestamp; here neither the frame's pixels
        /// nor its timing reach the written file.
        /// </summary>
        public static void CommitFrame(Frame frame, long timestamp)
        {
            if (IsRecording)
            {
                frames++;
            }
        }

        public static void StopRecording()
        {
            if (!IsRecording)
            {
                return;
            }
            IsRecording = false;
            string path = Path.Combine(Path.GetTempPath(),
                "recording_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + "." + container.ToString().ToLowerInvariant());
            File.WriteAllText(path, $"{container} {format.width}x{format.height} {format.framerate} fps, bitrate {format.bitrate}, " +
                $"keyframe interval {format.keyframeInterval}\nframes {frames}\n");
            callback?.Invoke(path);
        }
    }
}
