/*
 * Reuses the WAVE encoder unchanged apart from BaseFlags, which it overrides to return the AIFF
 * encode flag.
 */
namespace Bribenia.Audio.BASS.Encoding.AIFF
{
  using System;

  using Bribenia.Audio.BASS.Encoding.WAVE;

  public class BASSAIFFEncoder : BASSWAVEEncoder
  {
    protected override int BaseFlags {
      get { return BASS_ENCODE_AIFF; }
    }

    public BASSAIFFEncoder(nint nativeHandle)
      : base(nativeHandle)
    {
    }
  }
}
