/*
 * Holds the Opus export bitrate and turns it, along with any tags, into an opusenc option string.
 * Text tags are quoted with their double quotes escaped, and numeric tags are written only within
 * range.
 */
namespace Bribenia.Audio.BASS.Encoding.Opus
{
    using System.IO;
    using System.Text;
    using Bribenia.Audio.Encoding;
    using Bribenia.Audio.Encoding.Attributes;

    public class BASSOpusEncodeParams : AudioEncodeParams
    {
        /// <summary>
        /// The slider offers only these bitrates in kbps. The default of 128 is one of them.
        /// </summary>
        [AudioEncodeParamField("Bitrate", AudioEncodeParamFieldType.NumberSlider, 100, FormatString = "{0} kbps")]
        [AudioEncodeParamRange(16, 24, 32, 48, 64, 96, 128, 160, 192, 256)]
        public int Bitrate { get; set; } = 128;

        /// <summary>
        /// Builds the opusenc options; every option ends in a space. Example: defaults with a title
        /// give --bitrate 128 --title "x" .
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendFormat("--bitrate {0} ", this.Bitrate);

            if (this.Tags != null)
            {
                // A picture is written only if its file exists when the string is built.
                if (!string.IsNullOrEmpty(this.Tags.TrackCover) && File.Exists(this.Tags.TrackCover))
                    builder.AppendFormat("--picture \"{0}\" ", this.Tags.TrackCover.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackTitle))
                    builder.AppendFormat("--title \"{0}\" ", this.Tags.TrackTitle.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackArtist))
                    builder.AppendFormat("--artist \"{0}\" ", this.Tags.TrackArtist.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackAlbum))
                    builder.AppendFormat("--album \"{0}\" ", this.Tags.TrackAlbum.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackComment))
                    builder.AppendFormat("--comment \"COMMENT={0}\" ", this.Tags.TrackComment.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackGenre))
                    builder.AppendFormat("--genre \"{0}\" ", this.Tags.TrackGenre.Replace("\"", "\\\""));
                // Only the year is written as the date, and only when it is between 1 and 9999.
                if (this.Tags.TrackYear is >= 1 and <= 9999)
                    builder.AppendFormat("--date {0} ", this.Tags.TrackYear);
                if (this.Tags.TrackNumber is >= 1 and <= 255)
                    builder.AppendFormat("--comment \"TRACKNUMBER={0}\" ", this.Tags.TrackNumber);
            }

            return builder.ToString();
        }
    }
}
