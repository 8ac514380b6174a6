/*
 * Holds the user-chosen bit depth for WAVE encoding, shown as a drop-down of named options.
 */
namespace Bribenia.Audio.BASS.Encoding.WAVE
{
    using Bribenia.Audio.Encoding;
    using Bribenia.Audio.Encoding.Attributes;

    public class BASSWAVEEncodeParams : AudioEncodeParams
    {
        [AudioEncodeParamField("Bit depth", AudioEncodeParamFieldType.EnumDropDown, 100)]
        public WAVEBitDepth BitDepth { get; set; }

        /// <summary>
        /// Auto is 0, so a new parameters object starts with Auto as its bit depth.
        /// </summary>
        public enum WAVEBitDepth
        {
            Auto = 0,
            /// <summary>
            /// These attributes set the display labels shown in the drop-down.
            /// </summary>
            [AudioEncodeParamOptionName("8-bit")]
            BD8Bit = 1,
            [AudioEncodeParamOptionName("16-bit")]
            BD16Bit = 2,
            [AudioEncodeParamOptionName("24-bit")]
            BD24Bit = 3,
            [AudioEncodeParamOptionName("32-bit")]
            BD32Bit = 4,
        }
    }
}
