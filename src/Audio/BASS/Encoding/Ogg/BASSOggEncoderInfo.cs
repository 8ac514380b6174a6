/*
 * Describes the Ogg Vorbis encoder to the encoding framework: its name, extension, parameter type,
 * tag fields and native libraries. CreateEncoder loads both libraries and builds the encoder by
 * reflection.
 */
namespace Bribenia.Audio.BASS.Encoding.Ogg
{
    using System;
    using Bribenia.Audio.Encoding;

    public class BASSOggEncoderInfo : BASSAudioEncoderInfo
    {
        public override string Name => "Ogg Vorbis";

        public override string FileExtension => "ogg";

        /// <summary>
        /// Order matters: CreateEncoder loads index 1 as the add-on.
        /// </summary>
        public override string[] Libraries => new[] { LIBRARY, "bassenc_ogg" };

        public override Type EncoderType => typeof(BASSOggEncoder);

        public override Type EncodeParamsType => typeof(BASSOggEncodeParams);

        /// <summary>
        /// Offered only when RuntimeInfo reports hardware float support.
        /// </summary>
        public override bool IsSupported => RuntimeInfo.HasHardwareFloat;

        public override AudioEncodeTagFields SupportedTagFields =>
            AudioEncodeTagFields.TrackTitle
            | AudioEncodeTagFields.TrackArtist
            | AudioEncodeTagFields.TrackAlbum
            | AudioEncodeTagFields.TrackYear
            | AudioEncodeTagFields.TrackComment
            | AudioEncodeTagFields.TrackNumber
            | AudioEncodeTagFields.TrackGenre;

        public override IAudioEncoder CreateEncoder()
        {
            var handle = this.LoadBassEncLibrary();
            var handleOgg = NativeLibrary.Load(Libraries[1]);
            // The argument order matches the encoder constructor's (base handle, add-on handle)
            // parameters.
            return Activator.CreateInstance(EncoderType, new object[] { handle, handleOgg }) as IAudioEncoder;
        }
    }
}
