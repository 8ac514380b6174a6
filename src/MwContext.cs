using System;
using Bribenia.Audio;
using Bribenia.Config;

namespace Bribenia {
    /// <summary>
    /// Current app context
    /// </summary>
    public class MwContext: IDisposable {
        private bool IsDisposed;

        /// <summary>
        /// The audio playback manager
        /// </summary>
        public PlaybackManager Playback { get; set; } = null;

        /// <summary>
        /// The config object
        /// <para>
        /// WARNING: manage configuration files carefully!
        /// </para>
        /// </summary>
        public IConfig Config { get; set; } = null;

        public bool CheckUpdatesOnStartUp { get; set; } = false;

        public bool ShowChangeLogOnStart { get; set; } = false;

        public bool DoWindDownOnClose { get; set; } = false;

        public bool LoadPairedSoundFonts { get; set; } = false;

        /// <summary>
        /// Directory where MIDIs are loaded from and saved to. <c>null</c> presents as default.
        /// </summary>
        public string MidiDirectory { get; set; } = null;

        /// <summary>
        /// Directory where SF2s are loaded from. <c>null</c> presents as default.
        /// </summary>
        public string SoundFontDirectory { get; set; } = null;

        /// <summary>
        /// The finalizer also releases Playback and Config if Dispose was never called.
        /// </summary>
        ~MwContext() => DoDispose();

        public void Dispose() {
            DoDispose();
            // After an explicit Dispose the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        private void DoDispose() {
            if (IsDisposed)
                return;
            // The flag is set before releasing, so a second call, such as a finalizer after
            // Dispose, releases nothing twice.
            IsDisposed = true;
            Playback?.Dispose();
            Config?.Dispose();
        }
    }
}
