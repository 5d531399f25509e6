using System;
using System.Collections.Generic;
using CaltaTo.Model;
using PlayerEngine;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The player of courseware media, shared into the stream: video files play on the SDK's VOD
    /// player, audio files on its background-music player, sound effects on its effect player. The
    /// players' events go the SDK's way (SdkManager → MainViewModel) and come back to the On...
    /// methods here, which keep the state and tell the player view through UpdateUI.
    /// </summary>
    public static class PocketPlayerManager
    {
        /// <summary>
        /// How far Forward and Backward move, in milliseconds.
        /// </summary>
        private const long SeekStep = 5000;
        private const int VolumeStep = 10;

        private static int voiceVolume = 100;
        private static bool isMute;
        private static Action<MediaPlayerStatus> audioCallback;

        public static readonly List<string> AudioExtendsions = new List<string> { "mp3", "aac" };
        public static readonly List<string> VideoExtendsions = new List<string> { "mp4", "flv" };

        /// <summary>
        /// The file opened last; an empty one before the first.
        /// </summary>
        public static MediaFile File { get; private set; } = new MediaFile();

        /// <summary>
        /// Told the name of what changed: Position, PlayStatus, VoiceVolume, IsMute, FileName,
        /// Display, ShowVideoCompleteHint.
        /// </summary>
        public static Action<string> UpdateUI { get; set; }

        public static MediaPlayerStatus PlayStatus { get; set; } = MediaPlayerStatus.Stop;

        /// <summary>
        /// Position and TotalLength are in milliseconds.
        /// </summary>
        public static long Position { get; set; }
        public static long TotalLength { get; private set; }

        /// <summary>
        /// Set while the user drags the progress bar; progress events then leave Position alone.
        /// </summary>
        public static bool IsManulUpdatePosition { get; set; }

        public static bool IsPlayingVideo
        {
            get { return IsVideo(File) && PlayStatus != MediaPlayerStatus.Stop; }
        }

        public static bool IsPlayingAudio
        {
            get { return File.Path != null && !IsVideo(File) && PlayStatus != MediaPlayerStatus.Stop; }
        }

        public static int VoiceVolume
        {
            get { return voiceVolume; }
            set
            {
                voiceVolume = Math.Max(0, Math.Min(100, value));
                Engine.Vod.Volume = voiceVolume;
                Engine.Bgm.Volume = voiceVolume;
            }
        }

        public static bool IsMute
        {
            get { return isMute; }
            set
            {
                isMute = value;
                Engine.Vod.Mute = value;
                Engine.Bgm.Mute = value;
            }
        }

        /// <summary>
        /// Share of the file played, 0 to 100; setting it seeks.
        /// </summary>
        public static decimal Percent
        {
            get { return TotalLength == 0 ? 0 : Position * 100m / TotalLength; }
            set
            {
                Position = (long)(TotalLength * value / 100m);
                if (IsOpen)
                {
                    Track.Seek(Position);
                }
            }
        }

        private static MediaEngine Engine
        {
            get { return MediaEngine.Instance; }
        }

        private static MediaTrack Track
        {
            get { return IsVideo(File) ? Engine.Vod : Engine.Bgm; }
        }

        /// <summary>
        /// Whether the player still holds File; the background-music player is shared with
        /// MediaPlayerHelper.
        /// </summary>
        private static bool IsOpen
        {
            get { return File.Path != null && Track.Path == File.Path; }
        }

        /// <summary>
        /// Gives the engine the video window and sends its player events the SDK's way.
        /// </summary>
        public static void Init(int hwnd)
        {
            Engine.Init(hwnd);
            Engine.PlayerEvent -= SdkManager.RaiseEvent;
            Engine.PlayerEvent += SdkManager.RaiseEvent;
        }

        /// <summary>
        /// Opens a media file and plays it from the start; err is told when it cannot be opened.
        /// </summary>
        public static void Play(MediaFile file, Action<string> err)
        {
            if (IsOpen)
            {
                Track.Stop();
            }
            File = file;
            if (Track.Open(file.Path) != 0)
            {
                err?.Invoke("无法打开多媒体文件：" + file.Name);
                return;
            }
            Track.Volume = voiceVolume;
            Track.Mute = isMute;
            Position = 0;
            TotalLength = Track.Duration;
            Track.Play();
            PlayStatus = MediaPlayerStatus.Playing;
            Notify("FileName", "Display", "PlayStatus", "Position");
        }

        /// <summary>
        /// Plays a sound effect; callback is told Playing when it starts and Stop when it ends.
        /// </summary>
        public static void PlayAudio(MediaFile file, Action<MediaPlayerStatus> callback)
        {
            audioCallback = callback;
            if (Engine.Effect.Open(file.Path) != 0 || Engine.Effect.Play() != 0)
            {
                audioCallback = null;
                callback?.Invoke(MediaPlayerStatus.Stop);
            }
        }

        /// <summary>
        /// Plays the file again from where it stands.
        /// </summary>
        public static void Start()
        {
            if (!IsOpen)
            {
                Track.Open(File.Path);
            }
            if (Track.Play() == 0)
            {
                PlayStatus = MediaPlayerStatus.Playing;
                Notify("PlayStatus");
            }
        }

        public static void Pause()
        {
            if (PlayStatus == MediaPlayerStatus.Playing)
            {
                Track.Pause();
                PlayStatus = MediaPlayerStatus.Pause;
                Notify("PlayStatus");
            }
        }

        public static void Resume()
        {
            if (PlayStatus == MediaPlayerStatus.Pause)
            {
                Track.Resume();
                PlayStatus = MediaPlayerStatus.Playing;
                Notify("PlayStatus");
            }
        }

        public static void Stop()
        {
            if (IsOpen)
            {
                Track.Stop();
            }
            PlayStatus = MediaPlayerStatus.Stop;
            Position = 0;
            Notify("PlayStatus", "Position");
        }

        public static void Forward()
        {
            Seek(Position + SeekStep);
        }

        public static void Backward()
        {
            Seek(Position - SeekStep);
        }

        public static void VolumeUp()
        {
            VoiceVolume += VolumeStep;
            Notify("VoiceVolume");
        }

        public static void VolumeDown()
        {
            VoiceVolume -= VolumeStep;
            Notify("VoiceVolume");
        }

        public static void SetMute(bool mute)
        {
            IsMute = mute;
            Notify("IsMute");
        }

        /// <summary>
        /// Whether the VOD player draws the video in its window.
        /// </summary>
        public static void SetVideoEnable(bool enable)
        {
            Engine.Vod.VideoEnabled = enable;
        }

        public static void OnVodPlayerStarted(List<KeyValue> retList)
        {
            TotalLength = Convert.ToInt64(retList.FindValue("duration"));
            PlayStatus = MediaPlayerStatus.Playing;
            Notify("PlayStatus", "Position");
        }

        public static void OnVodPlayerProgress(List<KeyValue> retList)
        {
            UpdatePosition(retList);
        }

        public static void OnVodPlayerPaused(List<KeyValue> retList)
        {
            PlayStatus = MediaPlayerStatus.Pause;
            Notify("PlayStatus");
        }

        public static void OnVodPlayerResumed(List<KeyValue> retList)
        {
            PlayStatus = MediaPlayerStatus.Playing;
            Notify("PlayStatus");
        }

        /// <summary>
        /// A stop at the end of the video shows the completion hint.
        /// </summary>
        public static void OnVodPlayerStoped(List<KeyValue> retList)
        {
            Stopped();
            if (retList.FindValue("reason") == "complete")
            {
                Notify("ShowVideoCompleteHint");
            }
        }

        public static void OnPlayBGMProgress(List<KeyValue> retList)
        {
            if (IsPlayingAudio)
            {
                UpdatePosition(retList);
            }
        }

        public static void OnPlayBGMComplete(List<KeyValue> retList)
        {
            Stopped();
        }

        public static void OnStartPlayAudio(List<KeyValue> retList)
        {
            audioCallback?.Invoke(MediaPlayerStatus.Playing);
        }

        /// <summary>
        /// The last progress of an effect, at its full duration, ends it.
        /// </summary>
        public static void OnPlayAudioProgress(List<KeyValue> retList)
        {
            if (retList.FindValue("progress") == retList.FindValue("duration"))
            {
                audioCallback?.Invoke(MediaPlayerStatus.Stop);
            }
        }

        private static void Seek(long position)
        {
            Position = Math.Max(0, Math.Min(position, TotalLength));
            if (IsOpen)
            {
                Track.Seek(Position);
            }
            Notify("Position");
        }

        private static void UpdatePosition(List<KeyValue> retList)
        {
            if (IsManulUpdatePosition)
            {
                return;
            }
            Position = Convert.ToInt64(retList.FindValue("progress"));
            TotalLength = Convert.ToInt64(retList.FindValue("duration"));
            Notify("Position");
        }

        private static void Stopped()
        {
            PlayStatus = MediaPlayerStatus.Stop;
            Position = 0;
            Notify("PlayStatus", "Position");
        }

        private static bool IsVideo(MediaFile file)
        {
            return file.Extension != null && VideoExtendsions.Contains(file.Extension.ToLower());
        }

        private static void Notify(params string[] properties)
        {
            foreach (string property in properties)
            {
                UpdateUI?.Invoke(property);
            }
        }
    }
}
