/*
 * Drives the folder tree panel and the player window's two file panels through their controls,
 * calling protected handlers such as OnKeyDown and OnDragDrop by reflection instead of through
 * window messages. The tests build real folders and files, then check the node texts the tree
 * shows, the folder the context takes up after a drop, and the track and soundfont loaded by Open
 * Midi.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bribenia.Forms;
using Bribenia.Forms.Controls;
using Xunit;

namespace Bribenia.Tests
{
    public class FolderTreeTests
    {
        static TreeNode[] Nodes(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().ToArray();

        [Fact]
        public void TreeShowsFoldersAndMidiFilesLazilyAndRefreshes()
        {
            string root = TestSupport.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            Directory.CreateDirectory(Path.Combine(root, ".hidden"));
            File.WriteAllText(Path.Combine(root, "a.mid"), "");
            File.WriteAllText(Path.Combine(root, "b.txt"), "");
            File.WriteAllText(Path.Combine(root, "sub", "c.kar"), "");
            using (var panel = new TreeSelectionPanel(() => FileTreeSelectionItem.FromPath(root, "mid", "kar")))
            {
                var tree = TestSupport.Find<TreeView>(panel);
                // The dot folder and the .txt file are not listed, folders come before files, and
                // names show without extension, so a.mid is "a".
                Assert.Equal(new[] { "sub", "a" }, Nodes(tree.Nodes).Select(n => n.Text));
                var sub = tree.Nodes[0];
                // Files of sub are checked only after Expand; .kar counts because FromPath was
                // given "kar".
                sub.Expand();
                Assert.Equal(new[] { "c" }, Nodes(sub.Nodes).Select(n => n.Text));

                File.WriteAllText(Path.Combine(root, "d.mid"), "");
                // Refresh reads the folder again, so d.mid shows up after a.
                panel.Refresh();
                Assert.Equal(new[] { "sub", "a", "d" }, Nodes(tree.Nodes).Select(n => n.Text));

                // Ctrl+C on the selected item copies its full path.
                tree.SelectedNode = tree.Nodes[2];
                // SelectedItem.Name holds the full path with its extension, not the node text.
                Assert.Equal(Path.Combine(root, "d.mid"), panel.SelectedItem.Name);
                // OnKeyDown is protected, so it is called through reflection with Ctrl+C as the
                // key data.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tree, new object[] { new KeyEventArgs(Keys.Control | Keys.C) });
                Assert.Equal(Path.Combine(root, "d.mid"), Clipboard.GetText());
            }
        }

        /// <summary>
        /// Simulates a drop as a file-drop list, with no key state, at point zero, and Link as both
        /// the allowed and the chosen effect.
        /// </summary>
        static void Drop(Control target, params string[] paths) =>
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[]
            {
                new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link)
            });

        [Fact]
        public void DroppingAFolderOnAPanelMakesItTheRootAndDroppingFilesOpensThem()
        {
            string folder = TestSupport.NewFolder();
            string midi = TestSupport.WriteMidi(Path.Combine(folder, "song.mid"), 3);
            File.WriteAllText(Path.Combine(folder, "packed.gz"), "");
            using (var context = TestSupport.NewContext())
            using (var window = new PlayerUI(context))
            {
                window.Show();
                // The button's grandparent is the MIDI panel, and the drop goes to that panel's
                // parent.
                var midiPanel = TestSupport.Find<Button>(window, b => b.Text == "Open Midi").Parent.Parent;
                Drop(midiPanel.Parent, folder);
                Assert.Equal(folder, context.MidiDirectory);
                // The same kinds of file as at start, compressed ones included.
                Assert.Equal(new[] { "packed", "song" }, Nodes(TestSupport.Find<TreeView>(midiPanel).Nodes).Select(n => n.Text));

                var soundFontPanel = TestSupport.Find<Button>(window, b => b.Text == "Open Soundfont").Parent.Parent;
                // A MIDI and a soundfont dropped together on the soundfont side open the MIDI as
                // the track, load the soundfont as the only one, and start playback.
                Drop(soundFontPanel.Parent, midi, TestSupport.SoundFont);
                Assert.Equal(midi, context.Playback.Track.LocalPath);
                Assert.Equal(TestSupport.SoundFont, Assert.Single(context.Playback.SoundFonts).LocalPath);
                Assert.True(context.Playback.IsPlaying);
                window.Close();
            }
        }

        /// <summary>
        /// With "load paired soundfonts", Open Midi loads the soundfont of the same relative path.
        /// </summary>
        [Fact]
        public void OpenMidiPlaysWithThePairedSoundFont()
        {
            string midis = TestSupport.NewFolder(), soundFonts = TestSupport.NewFolder();
            Directory.CreateDirectory(Path.Combine(midis, "set"));
            Directory.CreateDirectory(Path.Combine(soundFonts, "set"));
            string midi = TestSupport.WriteMidi(Path.Combine(midis, "set", "song.mid"), 3);
            // The soundfont shares the MIDI's path relative to its root folder, set/song, with
            // .sf2 in place of .mid.
            string soundFont = Path.Combine(soundFonts, "set", "song.sf2");
            File.Copy(TestSupport.SoundFont, soundFont);
            using (var context = TestSupport.NewContext())
            {
                context.MidiDirectory = midis;
                context.SoundFontDirectory = soundFonts;
                context.LoadPairedSoundFonts = true;
                using (var window = new PlayerUI(context))
                {
                    window.Show();
                    var open = TestSupport.Find<Button>(window, b => b.Text == "Open Midi");
                    var tree = TestSupport.Find<TreeView>(open.Parent.Parent);
                    // The tree's first node is the set folder; its first child is song, selected
                    // before Open Midi is clicked.
                    tree.Nodes[0].Expand();
                    tree.SelectedNode = tree.Nodes[0].Nodes[0];
                    open.PerformClick();
                    Assert.Equal(midi, context.Playback.Track.LocalPath);
                    Assert.Equal(soundFont, Assert.Single(context.Playback.SoundFonts).LocalPath);
                    Assert.True(context.Playback.IsPlaying);
                    window.Close();
                }
            }
        }
    }
}
