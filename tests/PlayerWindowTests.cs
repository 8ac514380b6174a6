using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Bribenia.Audio;
using Bribenia.Forms;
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
                context.Playback.Volume = 0.5f;
                using (var window = new PlayerUI(context))
                {
                    window.Show();
                    var devices = TestSupport.Find<ComboBox>(window);
                    Assert.Contains("Default", devices.Items.Cast<IAudioDevice>().Select(d => d.Name));
                    Assert.True(context.Playback.OutputDevice.Equals((IAudioDevice)devices.SelectedItem));
                    Assert.Equal(50, TestSupport.Find<TrackBar>(window, t => t.Name == "VolumeSelector").Value);
                    Assert.Equal(100, TestSupport.Find<TrackBar>(window, t => t.Name == "SpeedSelector").Value);
                    window.Location = new Point(40, 30);
                    window.Close();
                }
            }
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
            string folder = TestSupport.NewFolder();
            using (var context = TestSupport.NewContext())
            {
                context.MidiDirectory = folder;
                context.LoadPairedSoundFonts = true;
                Program.SaveSettings(context);
            }
            using (var context = TestSupport.NewContext())
            {
                Assert.Equal(folder, context.MidiDirectory);
                Assert.True(context.LoadPairedSoundFonts);
                Assert.False(string.IsNullOrEmpty(context.SoundFontDirectory));
                context.Config.RemoveValue("Bribenia:LoadPairedSoundFonts");
            }
        }
    }
}
