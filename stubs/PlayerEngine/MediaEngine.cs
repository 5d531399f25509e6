// Stand-in for the media engine of the audio/video SDK: its VOD player (video files shared into
// the stream), background-music player and sound-effect player, which raise the SDK's player
// events through PlayerEvent. Nothing is decoded or rendered.
using System;
using System.Collections.Generic;

namespace PlayerEngine
{
    public class MediaEngine
    {
        /// <summary>
        /// The SDK's one engine in the process.
        /// </summary>
        public static MediaEngine Instance { get; } = new MediaEngine();

        private MediaEngine()
        {
            Vod = new MediaTrack(new TrackEventNames
            {
                Started = "OnVodPlayerStarted",
                Progress = "OnVodPlayerProgress",
                Paused = "OnVodPlayerPaused",
                Resumed = "OnVodPlayerResumed",
                Stopped = "OnVodPlayerStoped",
                Complete = "OnVodPlayerStoped"
            }, Raise);
            Bgm = new MediaTrack(new TrackEventNames
            {
                Progress = "OnPlayBGMProgress",
                Complete = "OnPlayBGMComplete"
            }, Raise);
            Effect = new MediaTrack(new TrackEventNames
            {
                Started = "OnStartPlayAudio",
                Progress = "OnPlayAudioProgress",
                Complete = "OnPlayAudioComplete"
            }, Raise);
        }

        /// <summary>
        /// Every player event: its SDK name and its values (progress and duration in milliseconds, reason).
        /// </summary>
        public event Action<string, IDictionary<string, string>> PlayerEvent;

        public MediaTrack Vod { get; }
        public MediaTrack Bgm { get; }
        public MediaTrack Effect { get; }

        public void Init(int hwnd)
        {
        }

        private void Raise(string name, IDictionary<string, string> values)
        {
            PlayerEvent?.Invoke(name, values);
        }
    }
}
