/*
 * Checks the player window against the playback context it is built from, and that settings
 * outlive a context. The first test sets a volume, opens a PlayerUI, checks its device list and
 * sliders, and clicks Repeat three times through reflection. It then moves the window and closes
 * it, and a second context and window must open at that spot. The second test saves settings with
 * Program.SaveSettings and writes one raw binary registry value by hand. A new context must read
 * all of them back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Bribenia.Audio;
using Bribenia.Forms;
using Microsoft.Win32;
using Xunit;

namespace Bribenia.Tests
{
    public class PlayerWindowTests
    {
        [Fact]
        public void MainWindowShowsThePlayerAndComesBackWhereItWasClosed()
        {
            using (var context = TestSupport.NewContext())
            {
                // The assertion on VolumeSelector below expects 0.5 to show as 50.
                context.Playback.Volume = 0.5f;
                using (var window = new PlayerUI(context))
                {
                    window.Show();
                    var devices = TestSupport.Find<ComboBox>(window);
                    Assert.Contains("Default", devices.Items.Cast<IAudioDevice>().Select(d => d.Name));
                    Assert.True(context.Playback.OutputDevice.Equals((IAudioDevice)devices.SelectedItem));
                    Assert.Equal(50, TestSupport.Find<TrackBar>(window, t => t.Name == "VolumeSelector").Value);
                    // Speed is never set here, so 100 is what the window shows for the context's
                    // starting speed.
                    Assert.Equal(100, TestSupport.Find<TrackBar>(window, t => t.Name == "SpeedSelector").Value);

                    // Three clicks on Repeat pass through Track and All (in Mono's order, All
                    // first) and come back to off.
                    var repeat = TestSupport.Find<CheckBox>(window, c => c.Name == "RepeatTrackToggle");
                    // OnClick is protected, so it is called through reflection to act as a user
                    // click without a real mouse event.
                    var click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                    // ToArray runs the three clicks once, in order, at this point; a lazy sequence
                    // would click again each time it was enumerated.
                    var loops = Enumerable.Range(0, 3).Select(i =>
                    {
                        click.Invoke(repeat, new object[] { EventArgs.Empty });
                        return context.Playback.Loop;
                    }).ToArray();
                    Assert.Equal(new[] { PlaybackLoop.All, PlaybackLoop.Single, PlaybackLoop.No }, loops);
                    // The location is set before Close, so the position recorded on closing is
                    // this one.
                    window.Location = new Point(40, 30);
                    window.Close();
                }
            }
            // A new context from Program.CreateContext starts from saved settings only, so the
            // location can come only from what the first window stored.
            using (var context = TestSupport.NewContext())
            using (var window = new PlayerUI(context))
            {
                window.Show();
                Assert.Equal(new Point(40, 30), window.Location);
                window.Close();
            }
        }

        [Fact]
        public void SettingsComeBackAfterARestart()
        {
            // A new folder per run keeps the saved path from matching a value left behind by an
            // earlier run.
            string folder = TestSupport.NewFolder();
            using (var context = TestSupport.NewContext())
            {
                context.MidiDirectory = folder;
                context.LoadPairedSoundFonts = true;
                Program.SaveSettings(context);
            }
            // Text kept as UTF-16 bytes is binary too.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\examplevendor\Bribenia", true))
                key.SetValue("Bribenia:Short", Encoding.Unicode.GetBytes("a"), RegistryValueKind.Binary);
            // The first context is disposed, so this one reads everything back from the registry.
            using (var context = TestSupport.NewContext())
            {
                Assert.Equal(folder, context.MidiDirectory);
                Assert.True(context.LoadPairedSoundFonts);
                // The test never set this directory, yet the restarted context must still give it
                // a value.
                Assert.False(string.IsNullOrEmpty(context.SoundFontDirectory));
                // Removing the value keeps later runs from starting with it already set.
                context.Config.RemoveValue("Bribenia:LoadPairedSoundFonts");
                // A number is read as 0 from a binary value too short for one.
                Assert.Equal(0, context.Config.GetFloat("Bribenia:Short", 5));
                context.Config.RemoveValue("Bribenia:Short");
            }
        }
    }
}
