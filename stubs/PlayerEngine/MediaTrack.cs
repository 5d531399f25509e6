// Stand-in for one player of the audio/video SDK's media engine. It decodes nothing: it keeps the
// opened file, its state, position and the duration that the file itself gives (MediaProbe), moves
// the position on a timer while playing and raises the SDK's player events by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace PlayerEngine
{
    internal enum TrackState
    {
        Stopped,
        Playing,
        Paused
    }

    /// <summary>
    /// The SDK event names one player raises; a null name is an event the SDK has not got.
    /// </summary>
    public class TrackEventNames
    {
        public string Started;
        public string Progress;
        public string Paused;
        public string Resumed;
        public string Stopped;
        public string Complete;
    }

    public class MediaTrack
    {
        /// <summary>
        /// How often the position moves and a progress event is raised.
        /// </summary>
        public const int TickMilliseconds = 100;

        private readonly object sync = new object();
        private readonly TrackEventNames names;
        private readonly Action<string, IDictionary<string, string>> raise;
        private readonly Timer timer;
        private DateTime lastTick;

        public MediaTrack(TrackEventNames names, Action<string, IDictionary<string, string>> raise)
        {
            this.names = names;
            this.raise = raise;
            timer = new Timer(Tick);
        }

        public string Path { get; private set; }
        private TrackState State { get; set; }
        private long Position { get; set; }
        public long Duration { get; private set; }
        public int Volume { get; set; } = 100;
        public bool Mute { get; set; }
        public bool VideoEnabled { get; set; } = true;

        /// <summary>
        /// Opens a file and stops what was playing. Returns 0, or -1 when the file is missing or
        /// gives no duration.
        /// </summary>
        public int Open(string path)
        {
            MediaProbe probe = string.IsNullOrEmpty(path) || !File.Exists(path) ? null : MediaProbe.Read(path);
            if (probe == null || probe.Duration <= 0)
            {
                return -1;
            }
            lock (sync)
            {
                StopTimer();
                Path = path;
                Duration = probe.Duration;
                Position = 0;
                State = TrackState.Stopped;
            }
            return 0;
        }

        /// <summary>
        /// Plays the opened file from the current position, or from the start when it is at the end.
        /// </summary>
        public int Play()
        {
            long duration;
            lock (sync)
            {
                if (Path == null)
                {
                    return -1;
                }
                if (Position >= Duration)
                {
                    Position = 0;
                }
                State = TrackState.Playing;
                StartTimer();
                duration = Duration;
            }
            Raise(names.Started, new Dictionary<string, string> { { "duration", duration.ToString() } });
            return 0;
        }

        public void Pause()
        {
            lock (sync)
            {
                if (State != TrackState.Playing)
                {
                    return;
                }
                StopTimer();
                State = TrackState.Paused;
            }
            Raise(names.Paused, new Dictionary<string, string>());
        }

        public void Resume()
        {
            lock (sync)
            {
                if (State != TrackState.Paused)
                {
                    return;
                }
                State = TrackState.Playing;
                StartTimer();
            }
            Raise(names.Resumed, new Dictionary<string, string>());
        }

        public void Stop()
        {
            lock (sync)
            {
                if (State == TrackState.Stopped)
                {
                    return;
                }
                StopTimer();
                State = TrackState.Stopped;
                Position = 0;
            }
            Raise(names.Stopped, new Dictionary<string, string> { { "reason", "stop" } });
        }

        /// <summary>
        /// Moves to a position in milliseconds; a position at or past the end completes a playing file.
        /// </summary>
        public void Seek(long position)
        {
            lock (sync)
            {
                if (Path == null)
                {
                    return;
                }
                Position = Math.Max(0, Math.Min(position, Duration));
                if (State == TrackState.Playing)
                {
                    lastTick = DateTime.UtcNow;
                }
            }
            Tick(null);
        }

        /// <summary>
        /// Moves the position on while playing. The progress is raised under the lock, so that no
        /// progress of an earlier tick arrives after a pause, stop or seek.
        /// </summary>
        private void Tick(object state)
        {
            lock (sync)
            {
                if (State != TrackState.Playing)
                {
                    return;
                }
                DateTime now = DateTime.UtcNow;
                Position = Math.Min(Duration, Position + (long)(now - lastTick).TotalMilliseconds);
                lastTick = now;
                bool complete = Position >= Duration;
                if (complete)
                {
                    StopTimer();
                    State = TrackState.Stopped;
                }
                Raise(names.Progress, new Dictionary<string, string> { { "progress", Position.ToString() }, { "duration", Duration.ToString() } });
                if (complete)
                {
                    Raise(names.Complete, new Dictionary<string, string> { { "reason", "complete" } });
                }
            }
        }

        private void StartTimer()
        {
            lastTick = DateTime.UtcNow;
            timer.Change(TickMilliseconds, TickMilliseconds);
        }

        private void StopTimer()
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void Raise(string name, IDictionary<string, string> values)
        {
            if (name != null)
            {
                raise(name, values);
            }
        }
    }
}
