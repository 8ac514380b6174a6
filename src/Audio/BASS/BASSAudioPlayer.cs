/*
 * Wraps the native BASS and BASSMIDI libraries as an audio player. The constructor checks the
 * library version and initialises the default output device. LoadSoundFonts opens soundfonts and
 * hands them to every open track, and LoadTrack opens a MIDI file as a stream that uses those
 * soundfonts. Playback tracks are kept in Tracks, guarded by its lock and shared with
 * BASSAudioTrack.Dispose through Forget, so that device and soundfont changes reach each of them;
 * decode-only tracks are not kept. Devices and Fonts hold the native handles that Dispose frees.
 */
namespace Bribenia.Audio.BASS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Bribenia.Audio.BASS.Encoding.AIFF;
    using Bribenia.Audio.BASS.Encoding.FLAC;
    using Bribenia.Audio.BASS.Encoding.MP3;
    using Bribenia.Audio.BASS.Encoding.Ogg;
    using Bribenia.Audio.BASS.Encoding.Opus;
    using Bribenia.Audio.BASS.Encoding.WAVE;
    using Bribenia.Audio.Encoding;

    /// <summary>
    /// Plays MIDI files through BASS and BASSMIDI with the soundfonts loaded.
    /// </summary>
    public class BASSAudioPlayer : IAudioPlayer
    {
        /// <summary>
        /// The flag is the sign bit; unchecked is needed because 0x80000000 does not fit in a
        /// signed int.
        /// </summary>
        const int BASS_UNICODE = unchecked((int)0x80000000);
        const int BASS_SAMPLE_FLOAT = 0x100;
        const int BASS_STREAM_DECODE = 0x200000;
        const int BASS_DEVICE_DEFAULT_ID = -1;
        const int BASS_DEVICE_ENABLED = 1;
        const int BASS_DEVICE_INIT = 4;
        const int BASS_ERROR_ALREADY = 14;
        /// <summary>
        /// Every device this player initialises is opened at this sample rate.
        /// </summary>
        const int OUTPUT_RATE = 44100;

        [StructLayout(LayoutKind.Sequential)]
        struct BASS_DEVICEINFO
        {
            public IntPtr name;
            public IntPtr driver;
            public int flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct BASS_MIDI_FONT
        {
            public int font;
            public int preset;
            public int bank;
        }

        [DllImport("bass")]
        static extern int BASS_GetVersion();

        [DllImport("bass")]
        static extern bool BASS_Init(int device, int freq, int flags, IntPtr win, IntPtr clsid);

        [DllImport("bass")]
        static extern bool BASS_Free();

        [DllImport("bass")]
        static extern bool BASS_SetDevice(int device);

        [DllImport("bass")]
        static extern int BASS_GetDevice();

        [DllImport("bass")]
        static extern bool BASS_GetDeviceInfo(int device, out BASS_DEVICEINFO info);

        [DllImport("bass")]
        static extern int BASS_ErrorGetCode();

        [DllImport("bass")]
        static extern bool BASS_ChannelSetDevice(int handle, int device);

        [DllImport("bassmidi", EntryPoint = "BASS_MIDI_StreamCreateFile")]
        static extern int BASS_MIDI_StreamCreateFileW(bool mem, [In, MarshalAs(UnmanagedType.LPWStr)] string file, long offset, long length, int flags, int freq);

        [DllImport("bassmidi", EntryPoint = "BASS_MIDI_StreamCreateFile")]
        static extern int BASS_MIDI_StreamCreateFileA(bool mem, [In, MarshalAs(UnmanagedType.LPStr)] string file, long offset, long length, int flags, int freq);

        [DllImport("bassmidi", EntryPoint = "BASS_MIDI_FontInit")]
        static extern int BASS_MIDI_FontInitW([In, MarshalAs(UnmanagedType.LPWStr)] string file, int flags);

        [DllImport("bassmidi", EntryPoint = "BASS_MIDI_FontInit")]
        static extern int BASS_MIDI_FontInitA([In, MarshalAs(UnmanagedType.LPStr)] string file, int flags);

        [DllImport("bassmidi")]
        static extern bool BASS_MIDI_FontFree(int font);

        [DllImport("bassmidi")]
        static extern bool BASS_MIDI_StreamSetFonts(int handle, [In] BASS_MIDI_FONT[] fonts, int count);

        /// <summary>
        /// The tracks opened for playing, which follow device and soundfont changes.
        /// </summary>
        readonly List<BASSAudioTrack> Tracks = new List<BASSAudioTrack>();

        /// <summary>
        /// The devices that this player initialised, each freed when it is disposed.
        /// </summary>
        readonly List<int> Devices = new List<int>();

        /// <summary>
        /// Handles of the loaded soundfonts, in the order they were given. LoadSoundFonts replaces
        /// the array as a whole. It starts empty, so a track opened before any load gets no
        /// soundfonts.
        /// </summary>
        int[] Fonts = new int[0];

        bool IsDisposed;

        public float MinimumSpeed => 0.25f;

        public float MaximumSpeed => 4f;

        public IAudioDevice OutputDevice
        {
            get
            {
                // The current BASS device number is looked up among the enabled devices. The
                // result is null if no enabled device has that number.
                int current = BASS_GetDevice();
                return GetDevices().FirstOrDefault(d => ((BASSAudioDevice)d).DeviceId == current);
            }
        }

        public BASSAudioPlayer()
        {
            var version = BASS_GetVersion();
            BASSHelpers.PrintVersion("BASS", version);
            if (!BASSHelpers.CheckVersion(version))
                throw new Exception("Invalid BASS library version detected.");
            // The default id is -1; InitDevice records the real device number that BASS chose, not
            // -1.
            InitDevice(BASS_DEVICE_DEFAULT_ID);
        }

        void InitDevice(int device)
        {
            // A device that is already initialised is accepted but not added to Devices, so
            // Dispose frees only devices that this player started. Any other failure throws.
            if (BASS_Init(device, OUTPUT_RATE, 0, IntPtr.Zero, IntPtr.Zero))
                Devices.Add(BASS_GetDevice());
            else if (BASS_ErrorGetCode() != BASS_ERROR_ALREADY)
                BASSHelpers.ThrowOnError();
        }

        public IAudioDevice[] GetDevices()
        {
            var devices = new List<IAudioDevice>();
            // The loop ends at the first index that BASS rejects, which is past the last device. A
            // disabled device is skipped but keeps its index, so each DeviceId stays the BASS
            // device number. For example, with devices 0, 1 and 2 and device 1 disabled, the ids
            // are 0 and 2.
            for (int i = 0; BASS_GetDeviceInfo(i, out BASS_DEVICEINFO info); i++)
            {
                if ((info.flags & BASS_DEVICE_ENABLED) == 0)
                    continue;
                devices.Add(new BASSAudioDevice(i, Marshal.PtrToStringAnsi(info.name),
                    info.driver == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(info.driver),
                    info.flags, (info.flags & BASS_DEVICE_INIT) != 0));
            }
            return devices.ToArray();
        }

        public void ChangeDevice(IAudioDevice device)
        {
            // Only a BASSAudioDevice carries a BASS device number.
            if (!(device is BASSAudioDevice bassDevice))
                throw new ArgumentException("Device must be a BASS device.", nameof(device));
            // Choosing the device that is already current does nothing.
            if (bassDevice.DeviceId == BASS_GetDevice())
                return;
            // The device is initialised before it is made current, because SetDevice needs an
            // initialised device. InitDevice accepts one that is already initialised.
            InitDevice(bassDevice.DeviceId);
            if (!BASS_SetDevice(bassDevice.DeviceId))
                BASSHelpers.ThrowOnError();
            lock (Tracks)
            {
                foreach (var track in Tracks)
                {
                    // Each kept playback track is moved in list order. A failure throws at that
                    // track, and the tracks before it stay on the new device.
                    if (!BASS_ChannelSetDevice(track.Handle, bassDevice.DeviceId))
                        BASSHelpers.ThrowOnError();
                }
            }
        }

        public void LoadSoundFonts(Uri[] soundFonts)
        {
            var fonts = new List<int>();
            try
            {
                foreach (var soundFont in soundFonts)
                {
                    // The path is passed as UTF-16 with the BASS_UNICODE flag where supported,
                    // otherwise as an ANSI string.
                    int font = RuntimeInfo.HasUnicodeSupport
                        ? BASS_MIDI_FontInitW(soundFont.LocalPath, BASS_UNICODE)
                        : BASS_MIDI_FontInitA(soundFont.LocalPath, 0);
                    if (font == 0)
                        BASSHelpers.ThrowOnError();
                    fonts.Add(font);
                }
            }
            catch
            {
                // On any failure, only the fonts opened in this call are freed and the exception
                // is rethrown, so Fonts and the tracks keep the previous set.
                fonts.ForEach(f => BASS_MIDI_FontFree(f));
                throw;
            }
            // The new set is installed in every playback track before the old handles are freed,
            // so no kept track is left pointing at a freed font. An empty array clears the fonts
            // of every track.
            var previous = Fonts;
            Fonts = fonts.ToArray();
            lock (Tracks)
                Tracks.ForEach(t => SetFonts(t.Handle));
            foreach (var font in previous)
                BASS_MIDI_FontFree(font);
        }

        /// <summary>
        /// The first soundfont comes first for every preset.
        /// </summary>
        void SetFonts(int handle)
        {
            // Each entry takes a whole soundfont with preset -1 and bank 0, and the array keeps
            // the order of Fonts.
            var fonts = Fonts.Select(f => new BASS_MIDI_FONT { font = f, preset = -1, bank = 0 }).ToArray();
            if (!BASS_MIDI_StreamSetFonts(handle, fonts, fonts.Length))
                BASSHelpers.ThrowOnError();
        }

        /// <summary>
        /// A track for decoding gives floating-point data, so that an encoder can write any bit
        /// depth.
        /// </summary>
        public IAudioTrack LoadTrack(string path, bool decode = false)
        {
            // Playback streams get no extra flags. Decode streams add BASS_STREAM_DECODE and float
            // samples.
            int flags = decode ? BASS_STREAM_DECODE | BASS_SAMPLE_FLOAT : 0;
            int handle = RuntimeInfo.HasUnicodeSupport
                ? BASS_MIDI_StreamCreateFileW(false, path, 0, 0, flags | BASS_UNICODE, 0)
                : BASS_MIDI_StreamCreateFileA(false, path, 0, 0, flags, 0);
            if (handle == 0)
                BASSHelpers.ThrowOnError();
            var track = new BASSAudioTrack(this, handle, path);
            SetFonts(handle);
            // Decode tracks are not kept in Tracks, so they keep the soundfonts and device they
            // were created with and do not follow later changes.
            if (!decode)
            {
                lock (Tracks)
                    Tracks.Add(track);
            }
            return track;
        }

        internal void Forget(BASSAudioTrack track)
        {
            lock (Tracks)
                Tracks.Remove(track);
        }

        public AudioEncoderInfo[] GetEncoders()
        {
            var encoders = new AudioEncoderInfo[]
            {
                new BASSWAVEEncoderInfo(),
                new BASSAIFFEncoderInfo(),
                new BASSFLACEncoderInfo(),
                new BASSMP3EncoderInfo(),
                new BASSOggEncoderInfo(),
                new BASSOpusEncoderInfo(),
            };
            // Encoders whose native libraries are missing are dropped, so the result can be empty.
            return encoders.Where(e => e.MissingLibraries.Length == 0).ToArray();
        }

        public void Dispose()
        {
            // Any call after the first returns at once.
            if (IsDisposed)
                return;
            IsDisposed = true;
            BASSAudioTrack[] tracks;
            lock (Tracks)
                tracks = Tracks.ToArray();
            foreach (var track in tracks)
                track.Dispose();
            foreach (var font in Fonts)
                BASS_MIDI_FontFree(font);
            // Each recorded device is made current first, because BASS_Free frees the current
            // device.
            foreach (var device in Devices)
            {
                BASS_SetDevice(device);
                BASS_Free();
            }
        }
    }
}
