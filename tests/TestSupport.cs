/*
 * Helpers shared by the tests: temporary folders, generated MIDI files, polling with message
 * pumping, control lookup, running a process, and fresh contexts. Test parallelization is turned
 * off for the whole assembly. The tests share Program's static state, the registry and fixed
 * ports, so they must run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bribenia.Tests
{
    /// <summary>
    /// Files, waits and tools that the tests share.
    /// </summary>
    public static class TestSupport
    {
        public const string SoundFont = "/usr/share/sounds/sf2/TimGM6mb.sf2";

        public static string NewFolder()
        {
            // The GUID's N format has no hyphens, so each call makes a new folder name. Nothing
            // here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "bribenia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A format-0 MIDI file at 120 bpm (960 ticks a second) playing a note every quarter second,
        /// whose end of track falls at the given length.
        /// </summary>
        public static string WriteMidi(string path, double seconds)
        {
            var events = new List<byte> { 0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x00, 0xC0, 0x00 };
            // Each note lasts 200 ticks, and every note after the first starts 40 ticks after the
            // last one ends, so notes start 240 ticks apart. For 5 seconds that is 20 notes and
            // 200 + 19 × 240 = 4760 ticks.
            int notes = (int)(seconds * 4), ticks = 0;
            for (int i = 0; i < notes; i++)
            {
                events.AddRange(VarLength(i == 0 ? 0 : 40));
                events.AddRange(new byte[] { 0x90, (byte)(60 + i % 12), 0x64 });
                events.AddRange(VarLength(200));
                events.AddRange(new byte[] { 0x80, (byte)(60 + i % 12), 0x00 });
                ticks += i == 0 ? 200 : 240;
            }
            // The final delta pads to the requested length: 5 × 960 − 4760 = 40 ticks. Math.Max
            // keeps it at least 0 for lengths too short to fit one note.
            events.AddRange(VarLength(Math.Max(0, (int)(seconds * 960) - ticks)));
            events.AddRange(new byte[] { 0xFF, 0x2F, 0x00 });
            var file = new List<byte>();
            file.AddRange(new byte[] { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0 });
            file.AddRange(new byte[] { (byte)'M', (byte)'T', (byte)'r', (byte)'k' });
            // The track length is written high byte first. Reverse gives that order on a
            // little-endian host.
            file.AddRange(BitConverter.GetBytes(events.Count).Reverse());
            file.AddRange(events);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        /// <summary>
        /// Writes a MIDI variable-length number: 7 bits per byte, most significant group first,
        /// with the high bit set on every byte but the last. 200 gives 0x81 0x48, and 0 gives a
        /// single 0x00.
        /// </summary>
        static IEnumerable<byte> VarLength(int value)
        {
            var bytes = new List<byte> { (byte)(value & 0x7F) };
            while ((value >>= 7) > 0)
                bytes.Insert(0, (byte)(0x80 | (value & 0x7F)));
            return bytes;
        }

        /// <summary>
        /// Runs the message loop of this thread until the condition holds.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Searches depth-first, each control before its children. First throws if no control of
        /// type T matches.
        /// </summary>
        public static T Find<T>(Control parent, Func<T, bool> match = null) where T : Control =>
            All(parent).OfType<T>().First(c => match == null || match(c));

        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Runs a program and returns what it printed.
        /// </summary>
        public static string Run(string program, string arguments)
        {
            // Standard output is read to the end before WaitForExit, so a child that fills the
            // pipe cannot block both processes.
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Uses Program's own context, as the running program does.
        /// </summary>
        public static MwContext NewContext() => Program.Context = Program.CreateContext();
    }
}
