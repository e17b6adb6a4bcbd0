// Stand-in for Microsoft XNA Framework 3.1: video. A video is a fixed length of blank frames that plays in real time.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing }

    public class Video
    {
        /// <summary>
        /// Every video lasts 80 seconds, whatever it was loaded from.
        /// </summary>
        internal Video() { Duration = TimeSpan.FromSeconds(80); }

        public TimeSpan Duration { get; private set; }
    }

    public class VideoPlayer
    {
        private Video video;
        private readonly Stopwatch clock = new Stopwatch();
        private readonly Texture2D t2dFrame = new Texture2D(800, 600);

        public bool IsLooped { get; set; }

        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
        }

        public TimeSpan PlayPosition
        {
            get
            {
                if (video == null) return TimeSpan.Zero;
                if (IsLooped) return TimeSpan.FromTicks(clock.Elapsed.Ticks % video.Duration.Ticks);
                return clock.Elapsed < video.Duration ? clock.Elapsed : video.Duration;
            }
        }

        public MediaState State
        {
            get { return video != null && (IsLooped || clock.Elapsed < video.Duration) ? MediaState.Playing : MediaState.Stopped; }
        }

        /// <summary>
        /// Returns the same 800x600 texture on every call, unlike XNA, which returns the current
        /// video frame.
        /// </summary>
        public Texture2D GetTexture() { return t2dFrame; }
    }
}
