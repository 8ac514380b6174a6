/*
 * Holds the Ogg Vorbis export quality and turns it, along with any tags, into an oggenc option
 * string. Text tags are quoted with their double quotes escaped, and numeric tags are written only
 * within range.
 */
namespace Bribenia.Audio.BASS.Encoding.Ogg
{
    using System.Text;
    using Bribenia.Audio.Encoding;
    using Bribenia.Audio.Encoding.Attributes;

    public class BASSOggEncodeParams : AudioEncodeParams
    {
        /// <summary>
        /// The slider runs from -1 to 10 in steps of one, with 5 as the default.
        /// </summary>
        [AudioEncodeParamField("Quality", AudioEncodeParamFieldType.NumberSlider, 100)]
        [AudioEncodeParamRange(-1, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10)]
        public int Quality { get; set; } = 5;

        /// <summary>
        /// Builds the oggenc options; every option ends in a space. Example: defaults with a title
        /// give -q 5 -t "x" .
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendFormat("-q {0} ", this.Quality);

            // Without tags, the result is only "-q 5 " for the default quality.
            if (this.Tags != null)
            {
                if (!string.IsNullOrEmpty(this.Tags.TrackTitle))
                    builder.AppendFormat("-t \"{0}\" ", this.Tags.TrackTitle.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackArtist))
                    builder.AppendFormat("-a \"{0}\" ", this.Tags.TrackArtist.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackAlbum))
                    builder.AppendFormat("-l \"{0}\" ", this.Tags.TrackAlbum.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackComment))
                    builder.AppendFormat("-c \"COMMENT={0}\" ", this.Tags.TrackComment.Replace("\"", "\\\""));
                if (!string.IsNullOrEmpty(this.Tags.TrackGenre))
                    builder.AppendFormat("-G \"{0}\" ", this.Tags.TrackGenre.Replace("\"", "\\\""));
                if (this.Tags.TrackYear is >= 1 and <= 9999)
                    builder.AppendFormat("-d {0} ", this.Tags.TrackYear);
                // Only the track number is written; TrackNumberTotal is not used here.
                if (this.Tags.TrackNumber is >= 1 and <= 255)
                    builder.AppendFormat("-N {0} ", this.Tags.TrackNumber);
            }

            return builder.ToString();
        }
    }
}
