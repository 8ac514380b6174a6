/*
 * Wraps one BASSMIDI stream handle. Most properties read or change the channel directly through
 * BASS. Speed and Volume instead keep the last value that BASS accepted. Byte positions are turned
 * into TimeSpan through the channel, so Position and Duration follow the stream's own format.
 * Dispose removes the track from its player's list before freeing the stream, so the player no
 * longer moves it to another device or changes its soundfonts.
 */
namespace Bribenia.Audio.BASS
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A BASSMIDI stream. Position and length are in bytes of the stream, turned into time by
    /// BASS.
    /// </summary>
    public class BASSAudioTrack : IAudioTrack
    {
        const int BASS_POS_BYTE = 0;
        const int BASS_ACTIVE_STOPPED = 0;
        const int BASS_ACTIVE_PLAYING = 1;
        const int BASS_ATTRIB_VOL = 2;
        const int BASS_ATTRIB_MIDI_SPEED = 0x12008;
        const int BASS_MIDI_NOFX = 0x2000;

        [DllImport("bass")]
        static extern bool BASS_ChannelPlay(int handle, bool restart);

        [DllImport("bass")]
        static extern bool BASS_ChannelPause(int handle);

        [DllImport("bass")]
        static extern bool BASS_ChannelStop(int handle);

        [DllImport("bass")]
        static extern int BASS_ChannelIsActive(int handle);

        [DllImport("bass")]
        static extern long BASS_ChannelGetLength(int handle, int mode);

        [DllImport("bass")]
        static extern long BASS_ChannelGetPosition(int handle, int mode);

        [DllImport("bass")]
        static extern bool BASS_ChannelSetPosition(int handle, long pos, int mode);

        [DllImport("bass")]
        static extern double BASS_ChannelBytes2Seconds(int handle, long pos);

        [DllImport("bass")]
        static extern long BASS_ChannelSeconds2Bytes(int handle, double pos);

        [DllImport("bass")]
        static extern bool BASS_ChannelSetAttribute(int handle, int attrib, float value);

        [DllImport("bass")]
        static extern int BASS_ChannelFlags(int handle, int flags, int mask);

        [DllImport("bass")]
        static extern bool BASS_StreamFree(int handle);

        readonly BASSAudioPlayer Player;

        /// <summary>
        /// Both start at 1 and change only after BASS accepts a new value.
        /// </summary>
        float speed = 1f;
        float volume = 1f;

        public int Handle { get; }

        public string LocalPath { get; }

        public string FileName => Path.GetFileName(LocalPath);

        public bool IsPlaying => BASS_ChannelIsActive(Handle) == BASS_ACTIVE_PLAYING;

        public bool HasEnded
        {
            get
            {
                long length = BASS_ChannelGetLength(Handle, BASS_POS_BYTE);
                // True only when the channel is stopped, its length is known, and the position has
                // reached that length. For example, with a length of 1000 bytes, a stopped channel
                // at 1000 gives true; a paused one, or a length of -1, gives false.
                return BASS_ChannelIsActive(Handle) == BASS_ACTIVE_STOPPED && length >= 0
                    && BASS_ChannelGetPosition(Handle, BASS_POS_BYTE) >= length;
            }
        }

        /// <summary>
        /// Zero where BASS has no position, as for a stream already freed.
        /// </summary>
        public TimeSpan Position
        {
            get => ToTime(BASS_ChannelGetPosition(Handle, BASS_POS_BYTE));
            set
            {
                // Seconds are converted to bytes by the channel, and a position that BASS rejects
                // throws.
                if (!BASS_ChannelSetPosition(Handle, BASS_ChannelSeconds2Bytes(Handle, value.TotalSeconds), BASS_POS_BYTE))
                    BASSHelpers.ThrowOnError();
            }
        }

        public TimeSpan Duration => ToTime(BASS_ChannelGetLength(Handle, BASS_POS_BYTE));

        public float Speed
        {
            get => speed;
            set
            {
                // The attribute is set first, so a value that BASS rejects throws and leaves Speed
                // unchanged.
                if (!BASS_ChannelSetAttribute(Handle, BASS_ATTRIB_MIDI_SPEED, value))
                    BASSHelpers.ThrowOnError();
                speed = value;
            }
        }

        public float Volume
        {
            get => volume;
            set
            {
                if (!BASS_ChannelSetAttribute(Handle, BASS_ATTRIB_VOL, value))
                    BASSHelpers.ThrowOnError();
                volume = value;
            }
        }

        public bool ReverbChorus
        {
            get => (BASS_ChannelFlags(Handle, 0, 0) & BASS_MIDI_NOFX) == 0;
            // The mask limits the change to the NOFX bit: true clears it so effects play, and
            // false sets it. The getter passes a mask of 0, so it only reads the flags.
            set => BASS_ChannelFlags(Handle, value ? 0 : BASS_MIDI_NOFX, BASS_MIDI_NOFX);
        }

        public BASSAudioTrack(BASSAudioPlayer player, int handle, string localPath)
        {
            Player = player ?? throw new ArgumentNullException(nameof(player));
            Handle = handle;
            LocalPath = localPath;
        }

        TimeSpan ToTime(long bytes) =>
            bytes < 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(BASS_ChannelBytes2Seconds(Handle, bytes));

        public void Play()
        {
            if (!BASS_ChannelPlay(Handle, false))
                BASSHelpers.ThrowOnError();
        }

        /// <summary>
        /// The results of Pause and Stop are not checked, so failures pass silently.
        /// </summary>
        public void Pause() => BASS_ChannelPause(Handle);

        public void Stop() => BASS_ChannelStop(Handle);

        public void Dispose()
        {
            // The track is removed from the player's list first, under the player's lock, and only
            // then is the stream freed.
            Player.Forget(this);
            BASS_StreamFree(Handle);
        }
    }
}
