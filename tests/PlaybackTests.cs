/*
 * Checks playback through the context's PlaybackManager with the BASS player: opening, play,
 * pause, seek, stop, speed, wind-down, device change, moving between tracks, and rejecting bad
 * files. Files go in through Program.HandleFilesOpen, which works on Program.Context, so the
 * checks on each new context rely on TestSupport.NewContext making it that context.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Bribenia.Audio;
using Bribenia.Audio.BASS;
using Bribenia.Forms;
using Xunit;

namespace Bribenia.Tests
{
    public class PlaybackTests
    {
        [Fact]
        public void OpenedFilesPlayPauseSeekAndStop()
        {
            string folder = TestSupport.NewFolder();
            string midi = TestSupport.WriteMidi(Path.Combine(folder, "song.mid"), 3);
            using (var context = TestSupport.NewContext())
            {
                // One call with both files: the .sf2 goes to LoadSoundFonts and the MIDI becomes
                // the playlist, whose opened track is returned.
                var track = Program.HandleFilesOpen(midi, TestSupport.SoundFont);
                Assert.True(Program.HasOpenedAudio(track));
                Assert.Equal(TestSupport.SoundFont, Assert.Single(context.Playback.SoundFonts).LocalPath);
                // The last argument is the precision in decimal places, so the three-second file
                // passes when its duration rounds to 3.0.
                Assert.Equal(3, context.Playback.Duration.TotalSeconds, 1);

                context.Playback.Play();
                Assert.True(TestSupport.WaitFor(() => context.Playback.Position.TotalSeconds > 0.3));
                context.Playback.Pause();
                var paused = context.Playback.Position;
                // A 200 ms wait whose result is ignored; after it the paused position must not
                // have moved.
                TestSupport.WaitFor(() => false, 200);
                Assert.False(context.Playback.IsPlaying);
                Assert.Equal(paused, context.Playback.Position);

                context.Playback.Position = TimeSpan.FromSeconds(2);
                Assert.Equal(2, context.Playback.Position.TotalSeconds, 1);
                context.Playback.Stop();
                // Stop rewinds to zero as well as halting.
                Assert.Equal(TimeSpan.Zero, context.Playback.Position);
            }
        }

        [Fact]
        public void SpeedChangesHowFastATrackPlaysAndWindDownStopsIt()
        {
            string midi = TestSupport.WriteMidi(Path.Combine(TestSupport.NewFolder(), "song.mid"), 10);
            using (var context = TestSupport.NewContext())
            {
                Program.HandleFilesOpen(midi);
                context.Playback.Speed = 2f;
                context.Playback.Play();
                var started = DateTime.Now;
                Assert.True(TestSupport.WaitFor(() => context.Playback.Position.TotalSeconds >= 2));
                // At speed 2 the two seconds of track take about one second; the range allows for
                // start-up and polling delay.
                Assert.InRange((DateTime.Now - started).TotalSeconds, 0.7, 1.6);

                // WindDown with no callback has finished by the time it returns: stopped, rewound,
                // and the speed left at 2.
                context.Playback.WindDown(null);
                Assert.False(context.Playback.IsPlaying);
                Assert.Equal(TimeSpan.Zero, context.Playback.Position);
                Assert.Equal(2f, context.Playback.Speed);
            }
        }

        [Fact]
        public void ChangingTheDeviceKeepsPlaying()
        {
            string midi = TestSupport.WriteMidi(Path.Combine(TestSupport.NewFolder(), "song.mid"), 5);
            using (var context = TestSupport.NewContext())
            {
                Program.HandleFilesOpen(midi);
                context.Playback.Play();
                var other = Array.Find(context.Playback.GetDevices(), d => d.Name == "Null output");
                // The device is changed while playing; the position must still grow afterwards.
                context.Playback.ChangeDevice(other);
                Assert.True(other.Equals(context.Playback.OutputDevice));
                var position = context.Playback.Position;
                Assert.True(TestSupport.WaitFor(() => context.Playback.Position > position));
                Assert.True(context.Playback.IsPlaying);
            }
        }

        /// <summary>
        /// The window moves on at each track's end, as Repeat says.
        /// </summary>
        [Fact]
        public void TrackEndsFollowRepeat()
        {
            string folder = TestSupport.NewFolder();
            // Two half-second tracks keep the repeat checks short; the 1200 ms wait below covers
            // more than two track lengths.
            string first = TestSupport.WriteMidi(Path.Combine(folder, "1.mid"), 0.5);
            string second = TestSupport.WriteMidi(Path.Combine(folder, "2.mid"), 0.5);
            using (var context = TestSupport.NewContext())
            using (var window = new PlayerUI(context))
            {
                window.Show();
                Program.HandleFilesOpen(first, second);

                context.Playback.Play();
                // Before any Loop is set, the end of the first track moves on to the second and
                // the window title follows it.
                Assert.True(TestSupport.WaitFor(() => context.Playback.Track.LocalPath == second && context.Playback.IsPlaying));
                Assert.Equal("2.mid - Bribenia", window.Text);
                Assert.True(TestSupport.WaitFor(() => !context.Playback.IsPlaying));
                TestSupport.WaitFor(() => false, 300);
                Assert.Equal(second, context.Playback.Track.LocalPath);
                // After the last track ends, playback stays on it, rewound to zero.
                Assert.Equal(TimeSpan.Zero, context.Playback.Position);

                context.Playback.Loop = PlaybackLoop.All;
                context.Playback.Play();
                // With PlaybackLoop.All, the end of the second track wraps round to the first.
                Assert.True(TestSupport.WaitFor(() => context.Playback.Track.LocalPath == first && context.Playback.IsPlaying));

                context.Playback.Loop = PlaybackLoop.Single;
                // With PlaybackLoop.Single, the first track keeps repeating through the whole
                // wait.
                TestSupport.WaitFor(() => false, 1200);
                Assert.Equal(first, context.Playback.Track.LocalPath);
                Assert.True(context.Playback.IsPlaying);
                window.Close();
            }
        }

        [Fact]
        public void AFileThatIsNoMidiFailsAndKeepsTheTrack()
        {
            string folder = TestSupport.NewFolder();
            string midi = TestSupport.WriteMidi(Path.Combine(folder, "song.mid"), 1);
            string text = Path.Combine(folder, "notes.mid");
            // A .mid name with text content, so the extension alone cannot get it accepted.
            File.WriteAllText(text, "not a MIDI file");
            using (var context = TestSupport.NewContext())
            {
                Program.HandleFilesOpen(midi);
                // OpenPlaylist is called directly instead of through HandleFilesOpen, so the
                // exception itself reaches the test.
                var error = Assert.Throws<UnsupportedFileFormatBASSAudioException>(() => context.Playback.OpenPlaylist(new[] { text }));
                Assert.Equal("Unsupported file format.", error.Message);
                // The failed open leaves the earlier track loaded.
                Assert.Equal(midi, context.Playback.Track.LocalPath);
                // The same file is refused as a soundfont with the same exception type.
                Assert.Throws<UnsupportedFileFormatBASSAudioException>(() => context.Playback.LoadSoundFonts(text));
            }
        }
    }
}
