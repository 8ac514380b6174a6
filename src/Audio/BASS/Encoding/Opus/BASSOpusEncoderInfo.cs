/*
 * Describes the Opus encoder to the encoding framework, including cover art among its tag fields.
 * CreateEncoder loads the base encoder library and the Opus add-on and passes both handles to the
 * encoder's constructor.
 */
namespace Bribenia.Audio.BASS.Encoding.Opus
{
    using System;
    using Bribenia.Audio.Encoding;

    public class BASSOpusEncoderInfo : BASSAudioEncoderInfo
    {
        public override string Name => "Opus";

        public override string FileExtension => "opus";

        /// <summary>
        /// Index 1 is the add-on that CreateEncoder loads by name.
        /// </summary>
        public override string[] Libraries => new[] { LIBRARY, "bassenc_opus" };

        public override Type EncoderType => typeof(BASSOpusEncoder);

        public override Type EncodeParamsType => typeof(BASSOpusEncodeParams);

        public override AudioEncodeTagFields SupportedTagFields =>
            AudioEncodeTagFields.TrackTitle
            | AudioEncodeTagFields.TrackArtist
            | AudioEncodeTagFields.TrackAlbum
            | AudioEncodeTagFields.TrackYear
            | AudioEncodeTagFields.TrackComment
            | AudioEncodeTagFields.TrackNumber
            | AudioEncodeTagFields.TrackGenre
            | AudioEncodeTagFields.TrackCover;

        public override IAudioEncoder CreateEncoder()
        {
            var handle = LoadBassEncLibrary();
            var handleOpus = NativeLibrary.Load(Libraries[1]);
            // The handles are passed in the order the encoder constructor expects: base first,
            // then the add-on.
            return Activator.CreateInstance(EncoderType, new object[] { handle, handleOpus }) as IAudioEncoder;
        }
    }
}
