namespace Bribenia.Audio
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Plays a playlist on one player: the current track, its controls, and what happens at its
    /// end. Speed, volume and reverb/chorus carry over to every track opened.
    /// </summary>
    public class PlaybackManager : IDisposable
    {
        /// <summary>
        /// A wind down slows the track to a stop in this many steps of this many milliseconds.
        /// </summary>
        const int WIND_DOWN_STEPS = 40;
        const int WIND_DOWN_STEP_MS = 25;

        bool IsDisposed;

        float speed = 1f;
        float volume = 1f;
        bool reverbChorus = true;

        public event Action<IAudioTrack> OnTrackChange;

        /// <summary>
        /// Raised with the track, whether it plays as the user sees it (not while winding down),
        /// and whether it really plays.
        /// </summary>
        public event Action<IAudioTrack, bool, bool> OnPlayStateChange;

        public IAudioPlayer Player { get; }

        public Playlist Playlist { get; private set; } = new Playlist();

        public int PlaylistIndex { get; private set; } = -1;

        public IAudioTrack Track { get; private set; }

        public bool HasTrack => Track != null;

        public bool IsPlaying => Track?.IsPlaying ?? false;

        public bool HasEnded => Track?.HasEnded ?? false;

        public bool IsWindingDown { get; private set; }

        public PlaybackLoop Loop { get; set; }

        public Uri[] SoundFonts { get; private set; } = new Uri[0];

        public TimeSpan Position
        {
            get => Track?.Position ?? TimeSpan.Zero;
            set
            {
                if (Track != null)
                    Track.Position = value;
            }
        }

        public TimeSpan Duration => Track?.Duration ?? TimeSpan.Zero;

        public float MinimumSpeed => Player.MinimumSpeed;

        public float MaximumSpeed => Player.MaximumSpeed;

        public float Speed
        {
            get => speed;
            set
            {
                speed = value;
                if (Track != null)
                    Track.Speed = value;
            }
        }

        public float Volume
        {
            get => volume;
            set
            {
                volume = value;
                if (Track != null)
                    Track.Volume = value;
            }
        }

        public bool ReverbChorus
        {
            get => reverbChorus;
            set
            {
                reverbChorus = value;
                if (Track != null)
                    Track.ReverbChorus = value;
            }
        }

        public IAudioDevice OutputDevice => Player.OutputDevice;

        public PlaybackManager(IAudioPlayer player)
        {
            Player = player ?? throw new ArgumentNullException(nameof(player));
        }

        public IAudioDevice[] GetDevices() => Player.GetDevices();

        public void ChangeDevice(IAudioDevice device) => Player.ChangeDevice(device);

        /// <summary>
        /// The soundfonts replace those loaded before, for the current track and the next ones.
        /// </summary>
        public void LoadSoundFonts(params string[] paths)
        {
            var soundFonts = paths.Select(p => new Uri(Path.GetFullPath(p))).ToArray();
            Player.LoadSoundFonts(soundFonts);
            SoundFonts = soundFonts;
        }

        /// <summary>
        /// Makes the existing files of the list the playlist and opens its first item. Returns
        /// null, and keeps what was there, when none exists; throws when the track fails to open.
        /// </summary>
        public IAudioTrack OpenPlaylist(string[] paths)
        {
            var playlist = new Playlist(paths);
            if (playlist.Count == 0)
                return null;
            var previous = Playlist;
            Playlist = playlist;
            try
            {
                OpenTrack(0);
            }
            catch
            {
                Playlist = previous;
                throw;
            }
            return Track;
        }

        void OpenTrack(int index)
        {
            var track = Player.LoadTrack(Playlist[index].FileName);
            track.Speed = speed;
            track.Volume = volume;
            track.ReverbChorus = reverbChorus;
            Track?.Dispose();
            Track = track;
            PlaylistIndex = index;
            OnTrackChange?.Invoke(track);
            RaisePlayStateChange();
        }

        void RaisePlayStateChange() =>
            OnPlayStateChange?.Invoke(Track, IsPlaying && !IsWindingDown, IsPlaying);

        public void Play()
        {
            if (Track == null)
                return;
            // A track that played to its end starts again from the beginning.
            if (Track.HasEnded)
                Track.Position = TimeSpan.Zero;
            Track.Play();
            RaisePlayStateChange();
        }

        public void Pause()
        {
            if (!IsPlaying)
                return;
            Track.Pause();
            RaisePlayStateChange();
        }

        /// <summary>
        /// Stops and rewinds the track.
        /// </summary>
        public void Stop()
        {
            if (Track == null)
                return;
            Track.Stop();
            Track.Position = TimeSpan.Zero;
            RaisePlayStateChange();
        }

        /// <summary>
        /// Slows the playing track down to a stop, then stops it; blocks until done. Each step
        /// reports the speed reached. The speed setting itself is kept for what plays next.
        /// </summary>
        public void WindDown(Action<float> onStep)
        {
            var track = Track;
            if (track == null || !track.IsPlaying || IsWindingDown)
                return;
            IsWindingDown = true;
            RaisePlayStateChange();
            try
            {
                for (int step = WIND_DOWN_STEPS - 1; step > 0 && track.IsPlaying; step--)
                {
                    float stepSpeed = speed * step / WIND_DOWN_STEPS;
                    track.Speed = stepSpeed;
                    onStep?.Invoke(stepSpeed);
                    Thread.Sleep(WIND_DOWN_STEP_MS);
                }
                onStep?.Invoke(0f);
                if (track == Track)
                    Stop();
            }
            finally
            {
                track.Speed = speed;
                IsWindingDown = false;
            }
            RaisePlayStateChange();
        }

        /// <summary>
        /// Goes on to the next playlist item. At a track's end (not user initiated) Repeat Track
        /// plays the same track again, the next item plays, and after the last one Repeat All
        /// starts over while Repeat Off stops. A user's call only opens the next item.
        /// </summary>
        public void MoveNext(bool userInitiated)
        {
            if (!userInitiated && Loop == PlaybackLoop.Single && Track != null)
            {
                Track.Position = TimeSpan.Zero;
                Play();
                return;
            }
            int next = PlaylistIndex + 1;
            if (next >= Playlist.Count)
            {
                if (Loop != PlaybackLoop.All || Playlist.Count == 0)
                {
                    Stop();
                    return;
                }
                next = 0;
            }
            OpenTrack(next);
            if (!userInitiated)
                Play();
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            Track?.Dispose();
            Track = null;
            Player.Dispose();
        }
    }
}
