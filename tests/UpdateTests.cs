using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bribenia.About;
using Bribenia.Forms;
using Xunit;

namespace Bribenia.Tests
{
    /// <summary>
    /// Runs the update server's stand-in on 127.0.0.1:53 with a zone file.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        Process Server;

        /// <summary>
        /// The script path is relative to the test assembly's folder. Waiting for the line
        /// "listening" keeps queries from going out before the server has bound the port.
        /// </summary>
        void StartServer(string zone)
        {
            string zoneFile = Path.Combine(TestSupport.NewFolder(), "zone.txt");
            File.WriteAllText(zoneFile, zone);
            string script = Path.Combine(Path.GetDirectoryName(typeof(UpdateTests).Assembly.Location), "../../../../stubs/dns/dns_server.py");
            Server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" \"{zoneFile}\" 127.0.0.1 53") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("listening", Server.StandardOutput.ReadLine());
            MwUpdate.DnsServer = "127.0.0.1";
        }

        void StopServer()
        {
            // Kill only if the server still runs. WaitForExit then lets the port free before the
            // next start. Server is null when no server was started.
            if (Server != null && !Server.HasExited)
                Server.Kill();
            Server?.WaitForExit();
        }

        public void Dispose() => StopServer();

        [Fact]
        public void UpdateCheckFindsANewerVersion()
        {
            // Zone lines read name, type, value. 9.1.0 is newer than the program's 1.0.0, so an
            // update is reported.
            StartServer($"{MwUpdate.UPDATE_RECORD} TXT 9.1.0\n");
            Assert.True(MwUpdate.TryGetUpdateInfo(out MwUpdateInfo info));
            Assert.Equal(new Version(9, 1, 0), info.Version);
            Assert.Equal("Bribenia 9.1.0 is available. This is 1.0.0.", AboutWindow.UpdateText());

            using (var context = TestSupport.NewContext())
            {
                context.CheckUpdatesOnStartUp = true;
                MwUpdate.DnsServer = "127.0.0.1";
                using (var window = new PlayerUI(context))
                {
                    window.Show();
                    // The button is found by its text before the check finishes. WaitFor pumps
                    // this thread's messages so the startup check can make it visible.
                    var button = TestSupport.Find<Button>(window, b => b.Text.EndsWith("available!"));
                    Assert.True(TestSupport.WaitFor(() => button.Visible));
                    Assert.Equal("Bribenia 9.1.0 is available!", button.Text);
                    window.Close();
                }
            }
        }

        [Fact]
        public void SameVersionOrNoAnswerIsNoUpdate()
        {
            // The record holds the program's own version, so the result is "up to date". The line
            // for another name is not the one the check reads.
            StartServer($"{MwUpdate.UPDATE_RECORD} TXT {Program.Version}\nother.example TXT 9.0\n");
            Assert.Equal("Bribenia 1.0.0 is up to date.", AboutWindow.UpdateText());
            StopServer();
            StartServer("other.example TXT 9.0\n");
            // A server with no update record gives no info. With no server at all, the check
            // fails, and the About text says so.
            Assert.False(MwUpdate.TryGetUpdateInfo(out _));
            StopServer();
            Assert.False(MwUpdate.TryGetUpdateInfo(out _));
            Assert.StartsWith("The update check failed", AboutWindow.UpdateText());
        }

        /// <summary>
        /// A resolver's answer through a CNAME: the TXT record's name points into the CNAME's data,
        /// "v9" and then a pointer to "update.bribenia.example" in the question.
        /// </summary>
        [Fact]
        public void UpdateCheckReadsAnAnswerFoundThroughAnAlias()
        {
            // The test binds UDP port 53 itself and answers one query from a task.
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 53)))
            {
                var reply = Task.Run(() =>
                {
                    var peer = new IPEndPoint(IPAddress.Any, 0);
                    byte[] query = server.Receive(ref peer);
                    // The reply header starts with the query's two ID bytes, followed by counts
                    // for one question and two answers.
                    var packet = new List<byte>(query.Take(2)) { 0x81, 0x80, 0, 1, 0, 2, 0, 0, 0, 0 };
                    // The question is copied from the query after its 12-byte header.
                    packet.AddRange(query.Skip(12));
                    // The CNAME record's name pointer, type, class, TTL and data length take 12
                    // bytes, so its data, the label "v9", starts 12 bytes past the current end.
                    int alias = packet.Count + 12;
                    packet.AddRange(new byte[] { 0xC0, 12, 0, 5, 0, 1, 0, 0, 0, 60, 0, 5, 2, (byte)'v', (byte)'9', 0xC0, 19 });
                    // The TXT record's name is a one-byte pointer to alias, so alias must stay
                    // below 256. Its 6 data bytes are a length of 5 followed by "9.1.0".
                    packet.AddRange(new byte[] { 0xC0, (byte)alias, 0, 16, 0, 1, 0, 0, 0, 60, 0, 6, 5 });
                    packet.AddRange(Encoding.ASCII.GetBytes("9.1.0"));
                    server.Send(packet.ToArray(), packet.Count, peer);
                });
                MwUpdate.DnsServer = "127.0.0.1";
                Assert.True(MwUpdate.TryGetUpdateInfo(out MwUpdateInfo info));
                Assert.Equal(new Version(9, 1, 0), info.Version);
                // Waiting on the task raises any exception the reply code threw.
                reply.Wait();
            }
        }

        [Fact]
        public void AboutAndChangeLogPagesShowTheirText()
        {
            // Both pages open with the name and version on their own line.
            Assert.StartsWith("Bribenia 1.0.0\n", AboutWindow.AboutText());
            Assert.StartsWith("Bribenia 1.0.0\n- Plays MIDI files", AboutWindow.ChangeLogText());
        }
    }
}
