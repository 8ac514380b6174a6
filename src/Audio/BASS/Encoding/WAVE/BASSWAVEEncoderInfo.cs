/*
 * Describes WAV output; the inherited CreateEncoder builds the BASSWAVEEncoder named below,
 * passing it the loaded bassenc library handle.
 */
using System;

namespace Bribenia.Audio.BASS.Encoding.WAVE;

public class BASSWAVEEncoderInfo : BASSAudioEncoderInfo
{
    public override string Name => "WAV";
    public override string FileExtension => "wav";
    public override Type EncoderType => typeof(BASSWAVEEncoder);
    /// <summary>
    /// BASSWAVEEncoder.CreateEncodeTrack throws ArgumentException for parameters of any other type.
    /// </summary>
    public override Type EncodeParamsType => typeof(BASSWAVEEncodeParams);
}
