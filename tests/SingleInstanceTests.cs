/*
 * Runs a first instance of the program in-process and checks that later starts pass their files to
 * it. Program.Main runs on its own STA thread, and Program.StartNew then hands it a file and an
 * empty argument list. The test then speaks the IPC protocol by hand over loopback TCP, sending
 * the opcode and the message body in separate writes. It closes the window on the window's own
 * thread and waits for Main to return.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bribenia.IPC;
using Bribenia.IPC.Messages;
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
            // WinForms needs an STA thread. Making it a background thread keeps a window that
            // never closes from holding the test process open.
            var first = new Thread(() => Program.Main(new string[0])) { IsBackground = true };
            first.SetApartmentState(ApartmentState.STA);
            first.Start();
            // The window lives on the other thread, so this call only polls the condition here.
            Assert.True(TestSupport.WaitFor(() => Program.MainWindow?.Visible == true && Program.MainWindow.IsHandleCreated));

            // A start with a file and one with no arguments must both return 0.
            Assert.Equal(0, Program.StartNew(new[] { midi }, null, null, true, false, false));
            Assert.True(TestSupport.WaitFor(() => Program.Context.Playback.Track?.LocalPath == midi && Program.Context.Playback.IsPlaying));
            Assert.Equal(0, Program.StartNew(new string[0], null, null, true, false, false));

            // A message may arrive in pieces, here its length a byte at a time.
            string other = TestSupport.WriteMidi(Path.Combine(TestSupport.NewFolder(), "other.mid"), 5);
            var message = new MemoryStream();
            new OpenFileMessage(other).Write(message);
            byte[] body = message.ToArray();
            // NoDelay turns off Nagle's algorithm, so each write below goes out on its own and the
            // receiver sees the message in pieces.
            using (var client = new TcpClient { NoDelay = true })
            {
                client.Connect(IPAddress.Loopback, 47823);
                var stream = client.GetStream();
                // The opcode goes first as two bytes, in the host's byte order.
                stream.Write(BitConverter.GetBytes((ushort)IpcOpcode.OpenFile), 0, 2);
                Thread.Sleep(200);
                stream.Write(body, 0, 1);
                Thread.Sleep(200);
                stream.Write(body, 1, body.Length - 1);
            }
            Assert.True(TestSupport.WaitFor(() => Program.Context.Playback.Track?.LocalPath == other));

            // The window belongs to the first thread, so it is closed through Invoke. Main should
            // then return within ten seconds.
            Program.MainWindow.Invoke(new System.Action(Program.MainWindow.Close));
            Assert.True(first.Join(10000));
        }
    }
}
