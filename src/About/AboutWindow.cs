/*
 * Builds a fixed-size modal dialog that shows one block of read-only text, chosen by the page
 * string. "update" runs an update check, "changelog" reads an embedded text resource, and any
 * other value, null included, gives the about text. Display creates the window, shows it modally
 * over the owner and disposes it once the dialog closes. The three text builders are public and
 * static, so their strings can also be used without opening the window.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Bribenia.Resources;

namespace Bribenia.About {
    /// <summary>
    /// Shows one page: about (null), "update" or "changelog".
    /// </summary>
    public class AboutWindow : FormBase {
        private const string CHANGELOG = "Misc.ChangeLog.txt";

        public static void Display(IWin32Window owner, string page) {
            using (var window = new AboutWindow(page))
                window.ShowDialog(owner);
        }

        public AboutWindow(string page) {
            // The match is exact and case-sensitive, so "Update" or "ChangeLog" falls through to
            // the about title and text.
            Text = page == "update" ? "Bribenia Update" : page == "changelog" ? "Bribenia Changelog" : "About Bribenia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(400, 260);

            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            var text = new TextBox {
                Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                Text = (page == "update" ? UpdateText() : page == "changelog" ? ChangeLogText() : AboutText()).Replace("\n", Environment.NewLine),
            };
            // The text box is added before the button, and docking lays out the last added control
            // first, so the button takes the bottom strip and the text fills what is left.
            Controls.Add(text);
            Controls.Add(close);
            // Enter and Escape both press Close, whose DialogResult of OK ends ShowDialog.
            AcceptButton = CancelButton = close;
        }

        public static string AboutText() =>
            $"{MwVersion.GetString(Program.Version, true)}\n\nA MIDI player for SF2 and SFZ soundfonts, with export to WAV, AIFF, FLAC, MP3, Ogg Vorbis and Opus.";

        /// <summary>
        /// Asks MwUpdate for the newest version.
        /// </summary>
        public static string UpdateText() {
            if (!MwUpdate.TryGetUpdateInfo(out MwUpdateInfo updateInfo))
                return "The update check failed: the newest version could not be found out.";
            // A negative CompareTo means the running version is older than the one found, so the
            // newer one is offered; equal or newer reports up to date.
            return Program.Version.CompareTo(updateInfo.Version) < 0
                ? $"{MwVersion.GetString(updateInfo.Version, true)} is available. This is {MwVersion.GetString(Program.Version, false)}."
                : $"{MwVersion.GetString(Program.Version, true)} is up to date.";
        }

        public static string ChangeLogText() {
            using (var reader = new StreamReader(ResourceLoader.Load(CHANGELOG)))
                return reader.ReadToEnd();
        }
    }
}
