using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using PlayerEngine;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Plays students' oral recordings: downloads the AudioSource of an item into a temp folder and
    /// plays it on the SDK's background-music player. The item's AudioStatus follows Status.
    /// </summary>
    public static class MediaPlayerHelper
    {
        private static readonly HttpClient http = new HttpClient();
        private static readonly string audioFolder = Path.Combine(Path.GetTempPath(), "CaltaTo", "OralAudio");

        static MediaPlayerHelper()
        {
            MediaEngine.Instance.PlayerEvent += (name, values) =>
            {
                if (name == "OnPlayBGMComplete" && !string.IsNullOrEmpty(FileName) && Track.Path == FileName)
                {
                    OnPlayComplete?.Invoke();
                }
            };
        }

        public static MediaPlayerStatus Status { get; set; } = MediaPlayerStatus.ReadyNoPlaying;

        /// <summary>
        /// The downloaded file being played; empty when none.
        /// </summary>
        public static string FileName { get; set; } = "";

        /// <summary>
        /// The item being played (an OralScore: UserId, PaperId, TopicId, AudioSource, AudioStatus).
        /// </summary>
        public static dynamic RefData { get; set; }

        /// <summary>
        /// Every item played, so a reset can put all their AudioStatus back.
        /// </summary>
        public static List<dynamic> PlayList { get; } = new List<dynamic>();

        public static Action OnDownloadStart { get; set; }
        public static Action OnDownloadComplete { get; set; }
        public static Action OnPlayComplete { get; set; }

        /// <summary>
        /// Kept for the callers, which run it after a close.
        /// </summary>
        public static Action OnClose { get; set; }
        public static Action<string> OnError { get; set; }

        private static MediaTrack Track
        {
            get { return MediaEngine.Instance.Bgm; }
        }

        /// <summary>
        /// Downloads refData.AudioSource and plays it. The download runs in the background; OnError
        /// is told when it or the opening fails.
        /// </summary>
        public static void Play(dynamic refData)
        {
            string url = refData.AudioSource;
            RefData = refData;
            if (!PlayList.Contains(refData))
            {
                PlayList.Add(refData);
            }
            SetStatus(MediaPlayerStatus.PlayingDown);
            OnDownloadStart?.Invoke();
            Task.Run(async () =>
            {
                try
                {
                    string file = await Download(url);
                    OnDownloadComplete?.Invoke();
                    if (!ReferenceEquals(RefData, refData))
                    {
                        return;
                    }
                    if (Track.Open(file) != 0)
                    {
                        OnError?.Invoke("无法打开录音文件：" + file);
                        return;
                    }
                    FileName = file;
                    Track.Play();
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is TaskCanceledException)
                {
                    OnError?.Invoke(ex.Message);
                }
            });
        }

        public static void Pause()
        {
            Track.Pause();
            SetStatus(MediaPlayerStatus.PausePlaying);
        }

        public static void Resume()
        {
            Track.Resume();
            SetStatus(MediaPlayerStatus.PlayingDown);
        }

        /// <summary>
        /// Stops the recording; the callers reset Status, FileName and RefData.
        /// </summary>
        public static void Close()
        {
            if (!string.IsNullOrEmpty(FileName) && Track.Path == FileName)
            {
                Track.Stop();
            }
            FileName = "";
        }

        /// <summary>
        /// Deletes the downloaded recordings.
        /// </summary>
        public static void DeleteAudioFile()
        {
            if (Directory.Exists(audioFolder))
            {
                Directory.Delete(audioFolder, true);
            }
        }

        /// <summary>
        /// Only a recording being downloaded or played counts; a paused one does not.
        /// </summary>
        public static bool IsPalyingStatus(MediaPlayerStatus status)
        {
            return status == MediaPlayerStatus.PlayingDown;
        }

        /// <summary>
        /// Whether the recording at this address is the one loaded.
        /// </summary>
        public static bool CheckFileIsPlaying(string audioSource)
        {
            return !string.IsNullOrEmpty(FileName) && FileName == LocalPath(audioSource);
        }

        private static async Task<string> Download(string url)
        {
            string file = LocalPath(url);
            Directory.CreateDirectory(audioFolder);
            byte[] data = await http.GetByteArrayAsync(url);
            await File.WriteAllBytesAsync(file, data);
            LogHelper.Info("录音下载完成：" + url);
            return file;
        }

        private static string LocalPath(string url)
        {
            return Path.Combine(audioFolder, MD5Encrypt.Encrypt(url) + Path.GetExtension(new Uri(url).AbsolutePath));
        }

        private static void SetStatus(MediaPlayerStatus status)
        {
            Status = status;
            if (RefData != null)
            {
                RefData.AudioStatus = status;
            }
        }
    }
}
