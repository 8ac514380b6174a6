/*
 * Describes the BASS player by its name and type and lists the native libraries "bass" and
 * "bassmidi" that it needs.
 */
namespace Bribenia.Audio.BASS
{
    using System;

    public class BASSAudioPlayerInfo : AudioPlayerInfo
    {
        public override string Name => "BASS";

        public override Type Type => typeof(BASSAudioPlayer);

        public override string[] Libraries => new[] { "bass", "bassmidi" };
    }
}
