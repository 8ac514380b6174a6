/*
 * Exercises exporting against the BASS player: each test gets a new folder, a player with the test
 * soundfont, and a two-second MIDI track loaded from that folder. Params and Encode pick an
 * encoder by its listed name, fill its parameters with one output path and one set of tags, and
 * run the encode to a file that the tests inspect by header bytes or through external tag tools.
 * Other tests drive ExportWindow through its controls, or run the -ExportWindow command as a child
 * process and read its exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Bribenia.Audio;
using Bribenia.Audio.BASS;
using Bribenia.Audio.BASS.Encoding.FLAC;
using Bribenia.Audio.BASS.Encoding.MP3;
using Bribenia.Audio.BASS.Encoding.Ogg;
using Bribenia.Audio.BASS.Encoding.Opus;
using Bribenia.Audio.BASS.Encoding.WAVE;
using Bribenia.Audio.Encoding;
using Bribenia.Exporting;
using Xunit;

namespace Bribenia.Tests
{
    public class ExportTests : IDisposable
    {
        readonly string Folder = TestSupport.NewFolder();
        readonly IAudioPlayer Player = new BASSAudioPlayerInfo().CreateInstance();
        readonly IAudioTrack Track;

        public ExportTests()
        {
            Player.LoadSoundFonts(new[] { new Uri(TestSupport.SoundFont) });
            Track = Player.LoadTrack(TestSupport.WriteMidi(Path.Combine(Folder, "song.mid"), 2), true);
        }

        public void Dispose()
        {
            Track.Dispose();
            Player.Dispose();
        }

        AudioEncodeParams Params(string name, string extension)
        {
            // Single throws unless exactly one encoder has this name, so a renamed or duplicated
            // encoder fails here.
            var info = Player.GetEncoders().Single(e => e.Name == name);
            var parameters = info.CreateEncodeParams();
            parameters.Path = Path.Combine(Folder, "out." + extension);
            parameters.Tags = new AudioEncodeTags { TrackTitle = "Hello \"World\"", TrackArtist = "Someone", TrackYear = 2024, TrackNumber = 3, TrackNumberTotal = 9 };
            return parameters;
        }

        /// <summary>
        /// Encodes as the export window does, and returns the file.
        /// </summary>
        byte[] Encode(AudioEncodeParams parameters, string name)
        {
            var info = Player.GetEncoders().Single(e => e.Name == name);
            // StartEncode(null) runs with no progress callback and returns once the encode has
            // ended, true on success; the file is read only after the encode track and encoder are
            // disposed.
            using (var encoder = info.CreateEncoder())
            using (var encodeTrack = encoder.CreateEncodeTrack(Track, parameters))
                Assert.True(encodeTrack.StartEncode(null));
            return File.ReadAllBytes(parameters.Path);
        }

        /// <summary>
        /// AIFF stores its numbers big-endian: the bytes 0x00, 0x18 give 24.
        /// </summary>
        static int BigEndian16(byte[] data, int offset) => data[offset] << 8 | data[offset + 1];

        [Fact]
        public void WaveAndAiffHaveTheChosenBitDepthAndSpeed()
        {
            // Fixes the encoder names and their order, which every later lookup by name depends
            // on.
            Assert.Equal(new[] { "WAV", "AIFF", "FLAC", "MP3", "Ogg Vorbis", "Opus" }, Player.GetEncoders().Select(e => e.Name));

            var wave = (BASSWAVEEncodeParams)Params("WAV", "wav");
            wave.BitDepth = BASSWAVEEncodeParams.WAVEBitDepth.BD24Bit;
            // Speed stays on the shared Track until it is set again, which is why the AIFF encode
            // puts it back to 1.
            Track.Speed = 2;
            byte[] wav = Encode(wave, "WAV");
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            // In a WAV header the bits-per-sample field is the little-endian short at byte 34,
            // after the format, channel count, sample rate, byte rate and block align fields.
            Assert.Equal(24, BitConverter.ToInt16(wav, 34));
            // Two seconds at double speed: one second of 44100 frames of 2 x 3 bytes.
            Assert.InRange(wav.Length, 44100 * 6 * 0.95, 44100 * 6 * 1.05);

            var aiffParams = (BASSWAVEEncodeParams)Params("AIFF", "aiff");
            aiffParams.BitDepth = BASSWAVEEncodeParams.WAVEBitDepth.BD16Bit;
            Track.Speed = 1;
            byte[] aiff = Encode(aiffParams, "AIFF");
            Assert.Equal("FORM", Encoding.ASCII.GetString(aiff, 0, 4));
            Assert.Equal("AIFF", Encoding.ASCII.GetString(aiff, 8, 4));
            Assert.Equal("COMM", Encoding.ASCII.GetString(aiff, 12, 4));
            // Byte 26 is the COMM chunk's sample size, after the chunk's size, channel count and
            // frame count fields.
            Assert.Equal(16, BigEndian16(aiff, 26));
        }

        [Fact]
        public void FlacHasTheTagsAndBlockSize()
        {
            var flac = (BASSFLACEncodeParams)Params("FLAC", "flac");
            flac.Compression = BASSFLACEncodeParams.FLACCompression.C8;
            flac.BlockSize = BASSFLACEncodeParams.FLACBlockSize.BS1152;
            Encode(flac, "FLAC");
            // metaflac prints each requested tag as NAME=value and the minimum block size as a
            // bare number, one per line in the order asked; DATE comes from TrackYear and
            // TRACKNUMBER carries no total.
            string tags = TestSupport.Run("metaflac", $"--show-tag=TITLE --show-tag=ARTIST --show-tag=DATE --show-tag=TRACKNUMBER --show-min-blocksize \"{flac.Path}\"");
            Assert.Equal("TITLE=Hello \"World\"\nARTIST=Someone\nDATE=2024\nTRACKNUMBER=3\n1152\n", tags);
        }

        [Fact]
        public void Mp3HasTheTagsAndBitrate()
        {
            var mp3 = (BASSMP3EncodeParams)Params("MP3", "mp3");
            mp3.Bitrate = 64;
            // Decoding the MP3 as UTF-8 lets Contains find the ASCII frame ID and tag texts; the
            // length then counts decoded characters, not bytes, which the wide range allows for.
            string file = Encoding.UTF8.GetString(Encode(mp3, "MP3"));
            Assert.Contains("TIT2", file);
            Assert.Contains("Hello \"World\"", file);
            Assert.Contains("3/9", file);
            // Two seconds at 64 kbps are 16000 bytes, with the tags.
            Assert.InRange(file.Length, 15000, 20000);
        }

        [Fact]
        public void OggAndOpusHaveTheTags()
        {
            var ogg = (BASSOggEncodeParams)Params("Ogg Vorbis", "ogg");
            ogg.Quality = 2;
            Encode(ogg, "Ogg Vorbis");
            // vorbiscomment lists lower-case keys here while opusinfo shows TRACKNUMBER in
            // capitals, so each check uses the case its tool prints.
            string comments = TestSupport.Run("vorbiscomment", $"-l \"{ogg.Path}\"");
            Assert.Contains("title=Hello \"World\"", comments);
            Assert.Contains("date=2024", comments);
            Assert.Contains("tracknumber=3", comments);

            var opus = (BASSOpusEncodeParams)Params("Opus", "opus");
            Encode(opus, "Opus");
            string info = TestSupport.Run("opusinfo", $"\"{opus.Path}\"");
            Assert.Contains("title=Hello \"World\"", info);
            Assert.Contains("artist=Someone", info);
            Assert.Contains("TRACKNUMBER=3", info);
        }

        [Fact]
        public void CancelledAndFailedEncodesReturnFalse()
        {
            var info = Player.GetEncoders().Single(e => e.Name == "FLAC");
            using (var encoder = info.CreateEncoder())
            {
                var cancelled = encoder.CreateEncodeTrack(Track, Params("FLAC", "flac"));
                // The callback stops the encode at its first progress report; StartEncode then
                // returns false, and WasCancelled tells this apart from the failure below.
                Assert.False(cancelled.StartEncode((position, length) => cancelled.StopEncode()));
                Assert.True(cancelled.WasCancelled);
                Assert.False(cancelled.IsEncoding);

                var parameters = Params("FLAC", "flac");
                // The missing folder is never created, so the output file cannot be made and the
                // encode fails without being cancelled.
                parameters.Path = Path.Combine(Folder, "missing", "out.flac");
                var failed = encoder.CreateEncodeTrack(Track, parameters);
                Assert.False(failed.StartEncode(null));
                Assert.False(failed.WasCancelled);
            }
        }

        /// <summary>
        /// Opens the export window as the program does, and picks the encoder in its list.
        /// </summary>
        ExportWindow ChooseEncoder(string name)
        {
            var window = new ExportWindow(Player, Player.LoadTrack(Path.Combine(Folder, "song.mid"), true));
            window.Show();
            // The encoder buttons are not there at once, so the test waits for them while the
            // message loop runs.
            Assert.True(TestSupport.WaitFor(() => window.Controls.OfType<Button>().Any(b => b.Text == name)));
            TestSupport.Find<Button>(window, b => b.Text == name).PerformClick();
            return window;
        }

        [Fact]
        public void EnterOnTheTagsScreenShowsTheParameters()
        {
            var window = ChooseEncoder("MP3");
            Assert.True(TestSupport.WaitFor(() => window.ActiveControl is TextBox));
            // The message loop hands a key press to the focused control this way.
            var enter = Message.Create(window.ActiveControl.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
            // 0x100 is WM_KEYDOWN; PreProcessMessage returns true when Enter is handled before
            // normal dispatch.
            Assert.True(window.ActiveControl.PreProcessMessage(ref enter));
            // The screen's controls come when its resize animation ends.
            Assert.True(TestSupport.WaitFor(() => window.Text == "Selecting MP3 parameters..." && window.Controls.Count > 0));
            // The window shrinks, then closes and disposes itself.
            window.Close();
            Assert.True(TestSupport.WaitFor(() => window.IsDisposed));
        }

        [Fact]
        public void AnEncodeThatCannotStartShowsTheFailure()
        {
            var window = ChooseEncoder("WAV");
            Assert.True(TestSupport.WaitFor(() => window.Text == "Selecting WAV parameters..." && window.Controls.Count > 0));
            // The output path points into a folder that does not exist, so starting the encode
            // fails.
            TestSupport.Find<TextBox>(window).Text = Path.Combine(Folder, "missing", "out.wav");
            TestSupport.Find<Button>(window, b => b.Text == "Start Encode").PerformClick();
            Assert.True(TestSupport.WaitFor(() => window.Text == "Encode failed" && window.Controls.Count > 0));
            Assert.Equal("Was unable to create file.", TestSupport.Find<Label>(window).Text);
            window.Close();
            Assert.True(TestSupport.WaitFor(() => window.IsDisposed));
        }

        [Fact]
        public void AnimationsEndAtTheirSizeAndStopWithTheWindow()
        {
            var window = new ExportWindow(Player, Player.LoadTrack(Path.Combine(Folder, "song.mid"), true));
            window.Show();
            Assert.True(TestSupport.WaitFor(() => window.Controls.Count > 0));
            bool finished = false;
            // onFinish runs when the animation ends, and by then the client area must be exactly
            // 700 by 500.
            window.ResizeTo(700, 500, onFinish: () => finished = true);
            Assert.True(TestSupport.WaitFor(() => finished));
            Assert.Equal(new System.Drawing.Size(700, 500), window.ClientSize);

            // Closed in the middle of a screen change, the animation's thread ends quietly.
            window.ShowEncoderSelection();
            window.ForceClose();
            Assert.True(window.IsDisposed);
            // Half a second of the message loop, where the animation's next frames would run.
            Assert.False(TestSupport.WaitFor(() => false, 500));
        }

        [Fact]
        public void ExportCommandExitCodes()
        {
            string midi = Path.Combine(Folder, "song.mid");
            int export(params string[] args) => Program.StartNew(new[] { "-ExportWindow" }.Concat(args).ToArray(), null, null, true, false, false);
            // Every case below fails a check before the export window is created, so each child
            // process exits without showing anything.
            Assert.Equal(515, export(midi, midi));
            // -Speed takes 1.5 as its value, so no track is left and the command reports 516.
            Assert.Equal(516, export("-Speed", "1.5"));
            Assert.Equal(517, export(Path.Combine(Folder, "gone.mid")));
            // The soundfont check comes after the track checks, so the track here must exist for
            // 518 to be reached.
            Assert.Equal(518, export("-SF", Path.Combine(Folder, "gone.sf2"), midi));
        }
    }
}
