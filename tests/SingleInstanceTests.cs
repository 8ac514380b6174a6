using System.IO;
using System.Threading;
using Xunit;

namespace Bribenia.Tests
{
    public class SingleInstanceTests
    {
        /// <summary>
        /// The first instance runs here, in its own thread; later starts are processes.
        /// </summary>
        [Fact]
        public void SecondStartHandsItsFileToTheRunningWindow()
        {
            string midi = TestSupport.WriteMidi(Path.Combine(TestSupport.NewFolder(), "song.mid"), 5);
            var first = new Thread(() => Program.Main(new string[0]));
            first.SetApartmentState(ApartmentState.STA);
            first.Start();
            Assert.True(TestSupport.WaitFor(() => Program.MainWindow?.Visible == true && Program.MainWindow.IsHandleCreated));

            Assert.Equal(0, Program.StartNew(new[] { midi }, null, null, true, false, false));
            Assert.True(TestSupport.WaitFor(() => Program.Context.Playback.Track?.LocalPath == midi && Program.Context.Playback.IsPlaying));
            Assert.Equal(0, Program.StartNew(new string[0], null, null, true, false, false));

            Program.MainWindow.Invoke(new System.Action(Program.MainWindow.Close));
            Assert.True(first.Join(10000));
        }
    }
}
