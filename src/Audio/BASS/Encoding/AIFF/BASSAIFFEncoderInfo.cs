/*
 * Describes the AIFF format to the encoder framework: its display name, its file extension, the
 * encoder class to create, and the parameter class.
 */
namespace Bribenia.Audio.BASS.Encoding.AIFF
{
  using System;

  using Bribenia.Audio.BASS.Encoding.WAVE;
  using Bribenia.Audio.Encoding;

  public class BASSAIFFEncoderInfo : BASSAudioEncoderInfo
  {
    public override string Name {
      get { return "AIFF"; }
    }

    public override string FileExtension {
      get { return "aiff"; }
    }

    public override Type EncoderType {
      get { return typeof(BASSAIFFEncoder); }
    }

    /// <summary>
    /// AIFF reuses the WAVE parameter class, so both formats offer the same options.
    /// </summary>
    public override Type EncodeParamsType {
      get { return typeof(BASSWAVEEncodeParams); }
    }
  }
}
