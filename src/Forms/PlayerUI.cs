/*
 * Builds and runs the main player window: a control column on the left and, on the right, two file
 * trees for MIDI files and sound fonts. The left column holds play/pause, stop, repeat, reverb,
 * progress, speed and volume controls, an output device list and About/Export/Update buttons. User
 * actions go to Context.Playback, while playback events and a background polling thread push state
 * back into the controls through Invoke. Files arrive through tree buttons or drag and drop; both
 * end in Program.HandleFilesOpen, followed by Play when audio was opened. The window position is
 * stored under the config key Bribenia:Location, and closing can fade playback out before the
 * application exits.
 */
using Bribenia.About;
using Bribenia.Audio;
using Bribenia.Forms.Controls;
using Bribenia.Resources;
using Bribenia.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Bribenia.Forms
{
    public class PlayerUI : Form
    {
        #region Designer Vars
        private IContainer components;
        /// <summary>
        /// Works in milliseconds: its Maximum is the track duration and its Value the position,
        /// both set by UpdateThread.
        /// </summary>
        private TrackBar TrackProgressBar;
        private Button StopButton;
        /// <summary>
        /// Holds speed in hundredths, so a Value of 150 means 1.5x; the designer's TickFrequency of
        /// 100 is the divisor the speed handlers use.
        /// </summary>
        private TrackBar SpeedSelector;
        /// <summary>
        /// Holds volume as a percentage of its Maximum of 100, so 75 maps to a Playback.Volume of
        /// 0.75.
        /// </summary>
        private TrackBar VolumeSelector;
        private Label PlaybackSpeedLabel;
        private Label VolumeLabel;
        private SplitContainer MainSplitContainer;
        private SplitContainer SelectionPanelContainer;
        private Label TrackProgressLabel;
        private CheckBox ReverbChorusToggle;
        /// <summary>
        /// A three-state check box whose CheckState is mapped to and from PlaybackLoop in the
        /// constructor.
        /// </summary>
        private CheckBox RepeatTrackToggle;
        public bool IsTransparent { get; private set; }
        private CheckBox PlayPauseToggle;
        #endregion
        private readonly Button AboutButton;
        private readonly Button ExportButton;
        private readonly Button UpdateButton;
        private readonly ComboBox DeviceSelection;
        /// <summary>
        /// Both tree panels take their root items from a delegate, so pointing a panel at another
        /// folder means swapping GetRootItems and refreshing.
        /// </summary>
        private readonly TreeSelectionPanel MidiSelectionPanel;
        private readonly TreeSelectionPanel SoundfontSelectionPanel;
        /// <summary>
        /// Supplies every button and toggle image by name; it is disposed in OnFormClosing.
        /// </summary>
        private readonly ResourceCollection Resources = new ResourceCollection();
        /// <summary>
        /// Loop condition for UpdateThread; cleared when the form starts closing so the polling
        /// loop ends after its current pass.
        /// </summary>
        private bool UpdateThreadIsRunning = true;
        /// <summary>
        /// One shared tooltip for the stop, reverb and repeat buttons; UpdateRepeat rewrites the
        /// repeat tip whenever the repeat state changes.
        /// </summary>
        private readonly ToolTip ToolTip = new ToolTip();

        public MwContext Context { get; }
        
        public PlayerUI(MwContext ctx)
        {
            // A null context is rejected at once, because nearly every handler below reads
            // Context.Playback.
            Context = ctx ?? throw new ArgumentNullException(nameof(ctx));
            InitializeComponent();

            FormBase.Init(this);
            
            // Reapplies the current size as both client size and minimum size after FormBase.Init,
            // so the window cannot be shrunk below its starting layout.
            ClientSize = Size;
            MinimumSize = Size;
            // The handle must exist before the Invoke calls that follow; the direct call to
            // Playback_OnPlayStateChange and the update thread both marshal through this form.
            CreateHandle();

            // The stored value has the form "X;Y", for example "120;80".
            string rawLocation = ctx.Config.GetString("Bribenia:Location", null);
            if (!string.IsNullOrEmpty(rawLocation))
            {
                string[] locSegments = rawLocation.Split(';');
                // Both segments must parse as integers; a value such as "abc;80" or one with no
                // separator leaves the designer's CenterScreen start position in place.
                if (locSegments.Length > 1 && int.TryParse(locSegments[0], out int locX) && int.TryParse(locSegments[1], out int locY))
                {
                    Point loc = new Point(locX, locY);
                    // A saved position is used only if the window would still lie within the
                    // screen bounds.
                    if (FormBase.IsWithinScreenBounds(loc, Size))
                    {
                        StartPosition = FormStartPosition.Manual;
                        Location = loc;
                    }
                }
            }

            ctx.Playback.OnTrackChange += Playback_OnTrackChange;
            ctx.Playback.OnPlayStateChange += Playback_OnPlayStateChange;
            // Called once by hand so the title and play/pause button match whatever state playback
            // is already in.
            Playback_OnPlayStateChange(ctx.Playback.Track, ctx.Playback.IsPlaying, ctx.Playback.IsPlaying);

            // Sets the slider ranges and values from the current device and playback state before
            // the form is shown.
            RefreshVolumeSpeedCaps();

            AllowDrop = true;
            DragEnter += PlayerUI_DragEnter;
            DragDrop += PlayerUI_DragDrop;

            AboutButton = new Button()
            {
                Text = "About",
                TextAlign = System.Drawing.ContentAlignment.TopRight,
                BackgroundImage = Resources.GetImage("Silk.information"),
                BackgroundImageLayout = ImageLayout.None,
                AutoSize = true,
                MinimumSize = new Size(75, 23),
                Padding = new Padding(16, 0, 0, 0),
                Location = new System.Drawing.Point(8, 8),
                TabIndex = 1001
            };
            AboutButton.Click += (s, e) => AboutWindow.Display(this, null);
            MainSplitContainer.Panel1.Controls.Add(AboutButton);

            // Placed 4 pixels to the right of the About button on the same row.
            ExportButton = new Button()
            {
                Text = "Export",
                TextAlign = System.Drawing.ContentAlignment.TopRight,
                BackgroundImage = Resources.GetImage("Silk.music"),
                BackgroundImageLayout = ImageLayout.None,
                AutoSize = true,
                MinimumSize = AboutButton.MinimumSize,
                Padding = AboutButton.Padding,
                Location = new Point(AboutButton.Width + AboutButton.Location.X + 4, AboutButton.Location.Y),
                TabIndex = AboutButton.TabIndex + 1,
                Enabled = ctx.Playback.HasTrack
            };
            // Builds command-line arguments for a second instance of the program that opens the
            // export window with the current speed, sound fonts and track.
            ExportButton.Click += (s, e) =>
            {
                List<string> argList = new List<string>();

                argList.Add("-ExportWindow");

                float speed = Context.Playback.Speed;
                // -Speed is passed only when the speed differs from 1; at 1.25 the list gains
                // "-Speed" and "1.25".
                if (Math.Abs(speed - 1f) > float.Epsilon)
                {
                    argList.Add("-Speed");
                    argList.Add(speed.ToString());
                }

                // Each loaded sound font adds its own "-SF" flag and path pair, in playback order.
                foreach (var soundFont in ctx.Playback.SoundFonts)
                {
                    argList.Add("-SF");
                    argList.Add(soundFont.LocalPath);
                }

                if (ctx.Playback.HasTrack)
                {
                    argList.Add(ctx.Playback.Track.LocalPath);
                }

                // The export instance is started on a background thread so the UI keeps running;
                // any error message is shown back on the UI thread through Invoke.
                new Thread(() => 
                {
                    int exitCode = Program.StartNew(argList.ToArray(), null, null, true, false, false);
                    string errorMessage = null;
                    // Only the exit codes listed below produce a message; any other code shows
                    // nothing.
                    switch (exitCode)
                    {
                        case 514:
                            errorMessage = "Was unable to create an audio player instance. How are you even in the main UI?";
                            break;
                        case 515:
                            errorMessage = "Somehow, more than a single track path was supplied.";
                            break;
                        case 516:
                            errorMessage = "No track was supplied.";
                            break;
                        case 517:
                            errorMessage = "Source audio file no longer exists.";
                            break;
                        case 518:
                            errorMessage = "Source sound font file no longer exists.";
                            break;
                        case 513:
                            errorMessage = "An error occurred while exporting. I have no specifics for you beyond that.";
                            break;
                    }
                    if (errorMessage != null)
                    {
                        Invoke(new Action(() =>
                        {
                            MessageBox.Show(this, errorMessage, "Bribenia");
                        }));
                    }
                })
                {
                    IsBackground = true
                }.Start();
            };
            MainSplitContainer.Panel1.Controls.Add(ExportButton);

            UpdateButton = new Button()
            {
                Text = "Update available!",
                TextAlign = System.Drawing.ContentAlignment.TopRight,
                BackgroundImage = Resources.GetImage("Silk.arrow_refresh"),
                BackgroundImageLayout = ImageLayout.None,
                AutoSize = true,
                MinimumSize = AboutButton.MinimumSize,
                Padding = AboutButton.Padding,
                Location = new Point((AboutButton.Width * 2) + AboutButton.Location.X + 8, AboutButton.Location.Y),
                TabIndex = ExportButton.TabIndex + 1,
                Visible = false,
            };
            UpdateButton.Click += (s, e) => AboutWindow.Display(this, "update");
            MainSplitContainer.Panel1.Controls.Add(UpdateButton);

            // SplitterDistance is Panel1's width, which Mono sets only at the next layout pass.
            DeviceSelection = new ComboBox()
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(AboutButton.Left + 1, (AboutButton.Top * 2) + AboutButton.Height),
                Size = new Size(MainSplitContainer.SplitterDistance - (AboutButton.Left * 2), 23),
                TabIndex = 100,
            };
            DeviceSelection.SelectedIndexChanged += DeviceSelection_SelectedIndexChanged;
            DeviceSelection.DropDown += DeviceSelection_DropDown;
            MainSplitContainer.Panel1.Controls.Add(DeviceSelection);
            // Fills the list and selects the current output device.
            RefreshDeviceSelection();

            // Root items are MIDI-type files under ctx.MidiDirectory, filtered by the listed
            // extensions.
            MidiSelectionPanel = new TreeSelectionPanel(() => FileTreeSelectionItem.FromPath(ctx.MidiDirectory, "midi", "mid", "rmi", "kar", "gz"))
            {
                Dock = DockStyle.Fill,
            };
            MidiSelectionPanel.AddButton("Open Midi", Resources.GetImage("Silk.resultset_next"), (p) =>
            {
                // The selected item's Name is its full path; directories and missing files are
                // ignored.
                if (p.SelectedItem != null && File.Exists(p.SelectedItem.Name))
                {
                    string foundSoundFontPath = null;
                    if (ctx.LoadPairedSoundFonts)
                    {
                        // A paired font sits at the same relative path under the sound font
                        // folder. With MidiDirectory "/m/" and SoundFontDirectory "/s/",
                        // "/m/a/song.mid" becomes "/s/a/song.sf2".
                        foundSoundFontPath = Path.ChangeExtension(p.SelectedItem.Name.Replace(ctx.MidiDirectory.TrimEnd('/'), ctx.SoundFontDirectory.TrimEnd('/')), "sf2");
                        if (!File.Exists(foundSoundFontPath))
                        {
                            // If no .sf2 exists, the same path with .sfz is tried; if neither
                            // exists, no font is paired.
                            foundSoundFontPath = Path.ChangeExtension(foundSoundFontPath, "sfz");
                            if (!File.Exists(foundSoundFontPath))
                            {
                                foundSoundFontPath = null;
                            }
                        }
                    }
                    // Playback starts only when the open call reports that audio was actually
                    // opened.
                    if (Program.HasOpenedAudio(Program.HandleFilesOpen(p.SelectedItem.Name, foundSoundFontPath)))
                    {
                        ctx.Playback.Play();
                    }
                }
            }
            );
            MidiSelectionPanel.AddButton("Browse to Folder", Resources.GetImage("Silk.folder_link"), (p) =>
            {
                string rawPath = string.Empty;
                bool useOldFolderBrowser = false;
                try
                {
                    // The newer folder picker is tried first; a COM or missing-DLL failure
                    // switches to FolderBrowserDialog.
                    var folderBrowser = new ModernFolderBrowserDialog()
                    {
                        ForceFileSystem = true,
                        Title = "Pick a MIDI directory..."
                    };
                    if (folderBrowser.ShowDialog(this))
                    {
                        rawPath = folderBrowser.SelectedPath;
                    }
                }
                catch (COMException)
                {
                    useOldFolderBrowser = true;
                }
                catch (DllNotFoundException)
                {
                    useOldFolderBrowser = true;
                }
                if (useOldFolderBrowser)
                {
                    using (var folderBrowser = new FolderBrowserDialog() 
                    { 
                        ShowNewFolderButton = false,
                    })
                    {
                        // AutoUpgradeEnabled is set by name through reflection rather than as a
                        // direct property.
                        MwReflection.SetPropertyValue(folderBrowser, "AutoUpgradeEnabled", true);
                        if (folderBrowser.ShowDialog() == DialogResult.OK)
                        {
                            rawPath = folderBrowser.SelectedPath;
                        }
                    }
                }
                // An empty path, from a cancelled dialog, is rejected inside
                // SetMidiSelectionPanelFolderPath, so the panel stays as it was.
                SetMidiSelectionPanelFolderPath(rawPath);
            }
            );
            // The Explorer button exists only on Windows NT.
            if (RuntimeInfo.IsWinNT)
            {
                MidiSelectionPanel.AddButton("Open in Explorer", Resources.GetImage("Silk.folder_explore"), (p) =>
                {
                    if (p.SelectedItem != null)
                    {
                        if (File.Exists(p.SelectedItem.Name) || Directory.Exists(p.SelectedItem.Name))
                        {
                            // Explorer's /select switch opens the parent folder with the item
                            // highlighted; the path is quoted to survive spaces.
                            Process.Start("explorer.exe", $"/select,\"{p.SelectedItem.Name}\"");
                        }
                    }
                }
                );
            }
            MidiSelectionPanel.AddButton("Refresh", Resources.GetImage("Silk.arrow_refresh"), (p) =>
            {
                // With Shift held, a click only shows a hint and skips the refresh.
                if (ModifierKeys == Keys.Shift)
                {
                    MessageBox.Show("You can now just CTRL+C, or right click, an item in the list to copy the full path to your clipboard, instead of using this dumb key combo.", "Bribenia");
                    return;
                }
                p.Refresh();
            }
            );
            SelectionPanelContainer.Panel1.Controls.Add(MidiSelectionPanel);
            // Dropping a folder on this side retargets the MIDI tree; dropping files opens them
            // (see Panel1_DragDrop).
            SelectionPanelContainer.Panel1.AllowDrop = true;
            SelectionPanelContainer.Panel1.DragEnter += Panel1_DragEnter;
            SelectionPanelContainer.Panel1.DragDrop += Panel1_DragDrop;

            // Root items are .sf2 and .sfz files under ctx.SoundFontDirectory.
            SoundfontSelectionPanel = new TreeSelectionPanel(() => FileTreeSelectionItem.FromPath(ctx.SoundFontDirectory, "sf2", "sfz"))
            {
                Dock = DockStyle.Fill,
            };
            SoundfontSelectionPanel.AddButton("Open Soundfont", Resources.GetImage("Silk.music"), (p) =>
            {
                if (p.SelectedItem != null && File.Exists(p.SelectedItem.Name))
                {
                    // Opens the font alone; unlike Open Midi, playback is not started here.
                    Program.HandleFilesOpen(p.SelectedItem.Name);
                }
            }
            );
            // Same dialog fallback as the MIDI Browse button, but it retargets the sound font
            // tree.
            SoundfontSelectionPanel.AddButton("Browse to Folder", Resources.GetImage("Silk.folder_link"), (p) =>
            {
                string rawPath = string.Empty;
                bool useOldFolderBrowser = false;
                try
                {
                    var folderBrowser = new ModernFolderBrowserDialog()
                    {
                        ForceFileSystem = true,
                        Title = "Pick a Soundfont directory..."
                    };
                    if (folderBrowser.ShowDialog(this))
                    {
                        rawPath = folderBrowser.SelectedPath;
                    }
                }
                catch (COMException)
                {
                    useOldFolderBrowser = true;
                }
                catch (DllNotFoundException)
                {
                    useOldFolderBrowser = true;
                }
                if (useOldFolderBrowser)
                {
                    using (var folderBrowser = new FolderBrowserDialog()
                    {
                        ShowNewFolderButton = false,
                    })
                    {
                        MwReflection.SetPropertyValue(folderBrowser, "AutoUpgradeEnabled", true);
                        if (folderBrowser.ShowDialog() == DialogResult.OK)
                        {
                            rawPath = folderBrowser.SelectedPath;
                        }
                    }
                }
                SetSoundfontSelectionPanelFolderPath(rawPath);
            }
            );
            if (RuntimeInfo.IsWinNT)
            {
                SoundfontSelectionPanel.AddButton("Open in Explorer", Resources.GetImage("Silk.folder_explore"), (p) =>
                {
                    if (p.SelectedItem != null)
                    {
                        if (File.Exists(p.SelectedItem.Name) || Directory.Exists(p.SelectedItem.Name))
                        {
                            Process.Start("explorer.exe", $"/select,\"{p.SelectedItem.Name}\"");
                        }
                    }
                }
                );
            }
            SoundfontSelectionPanel.AddButton("Refresh", Resources.GetImage("Silk.arrow_refresh"), (p) =>
            {
                if (ModifierKeys == Keys.Shift)
                {
                    MessageBox.Show("You can now just CTRL+C, or right click, an item in the list to copy the full path to your clipboard, instead of using this dumb key combo.", "Bribenia");
                    return;
                }
                p.Refresh();
            }
            );
            SelectionPanelContainer.Panel2.Controls.Add(SoundfontSelectionPanel);
            // Drop handling mirrors Panel1, but a dropped folder retargets the sound font tree.
            SelectionPanelContainer.Panel2.AllowDrop = true;
            SelectionPanelContainer.Panel2.DragEnter += Panel2_DragEnter;
            SelectionPanelContainer.Panel2.DragDrop += Panel2_DragDrop;

            ReverbChorusToggle.Checked = ctx.Playback.ReverbChorus;
            // Click fires after the check box has toggled, so Checked already holds the new value.
            ReverbChorusToggle.Click += (s, e) => ctx.Playback.ReverbChorus = ReverbChorusToggle.Checked;

            // With ThreeState on, clicks go through all three states: Unchecked (off), Checked
            // (repeat track) and Indeterminate (repeat all). The stored Loop value sets the first.
            RepeatTrackToggle.ThreeState = true;
            RepeatTrackToggle.CheckState = ctx.Playback.Loop switch
            {
                PlaybackLoop.Single => CheckState.Checked,
                PlaybackLoop.All => CheckState.Indeterminate,
                _ => CheckState.Unchecked,
            };
            RepeatTrackToggle.CheckStateChanged += (s, e) =>
            {
                // Each state change is written straight back to Playback.Loop, the reverse of the
                // mapping above.
                Context.Playback.Loop = RepeatTrackToggle.CheckState switch
                {
                    CheckState.Checked => PlaybackLoop.Single,
                    CheckState.Indeterminate => PlaybackLoop.All,
                    _ => PlaybackLoop.No,
                };
                // Redrawn in its hover style, since the cursor is still over the button that was
                // just clicked.
                UpdateRepeat(true);
            };

            PlayPauseToggle.Checked = Context.Playback.IsPlaying;
            // Playback_OnPlayStateChange has normally set this image already; this only covers the
            // case where it has not.
            if (PlayPauseToggle.Image == null)
            {
                PlayPauseToggle.Image = Resources.GetImage("Silk.control_play");
            }
            StopButton.Image = Resources.GetImage("Silk.control_stop");
            ReverbChorusToggle.Image = Resources.GetImage("Wave.effects");
            RepeatTrackToggle.Image = Resources.GetImage(RepeatTrackToggle.CheckState == CheckState.Unchecked ? "Silk.control_repeat" : "Silk.control_repeat_blue");
            ToolTip.SetToolTip(StopButton, "Stop");
            ToolTip.SetToolTip(ReverbChorusToggle, "Reverb/Chorus");
            // Sets the repeat tooltip and replaces the image chosen on the line above with the
            // non-hover image for the current state.
            UpdateRepeat();

            // Starts the polling loop that drives the progress display and advances to the next
            // track.
            new Thread(UpdateThread)
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Sets slider ranges from the current device's speed limits and moves both sliders to the
        /// current playback values; it is called again after each device change.
        /// </summary>
        private void RefreshVolumeSpeedCaps()
        {
            // On Windows 9x the minimum is forced to 0; otherwise a MinimumSpeed of 0.5 gives 50.
            SpeedSelector.Minimum = (RuntimeInfo.IsWin9x ? 0 : (int)(Context.Playback.MinimumSpeed * 100));
            SpeedSelector.Maximum = (int)(Context.Playback.MaximumSpeed * 100);
            // If the range is empty, the device cannot change speed, so the speed slider and label
            // are hidden and volume takes their place.
            if (SpeedSelector.Minimum == SpeedSelector.Maximum)
            {
                VolumeSelector.Location = SpeedSelector.Location;
                VolumeLabel.Location = PlaybackSpeedLabel.Location;
                SpeedSelector.Visible = false;
                PlaybackSpeedLabel.Visible = false;
            }
            // Volume is scaled to the slider and clamped into range: 0.75 with Maximum 100 gives
            // 75.
            VolumeSelector.Value = (int)Math.Max(VolumeSelector.Minimum, Math.Min(VolumeSelector.Maximum, Context.Playback.Volume * VolumeSelector.Maximum));
            // Speed is scaled by TickFrequency (100) and clamped; 1.5 gives 150, and 5.0 with
            // Maximum 400 is clamped to 400.
            SpeedSelector.Value = (int)Math.Max(SpeedSelector.Minimum, Math.Min(SpeedSelector.Maximum, Context.Playback.Speed * SpeedSelector.TickFrequency));
        }

        /// <summary>
        /// Ignores empty or missing paths. Otherwise the panel's root delegate is replaced and the
        /// panel refreshed.
        /// </summary>
        private void SetMidiSelectionPanelFolderPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            // Context.MidiDirectory is assigned inside the delegate, so the new folder is stored
            // when the panel fetches its roots on the refresh below.
            MidiSelectionPanel.GetRootItems = () => FileTreeSelectionItem.FromPath(Context.MidiDirectory = path, "midi", "mid", "rmi", "kar", "gz");
            MidiSelectionPanel.Refresh();
        }

        private void SetSoundfontSelectionPanelFolderPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            // As above, Context.SoundFontDirectory is stored when the panel fetches its roots.
            SoundfontSelectionPanel.GetRootItems = () => FileTreeSelectionItem.FromPath(Context.SoundFontDirectory = path, "sf2", "sfz");
            SoundfontSelectionPanel.Refresh();
        }

        /// <summary>
        /// Rebuilds the device list each time it opens, so devices added since the last look
        /// appear.
        /// </summary>
        private void DeviceSelection_DropDown(object sender, EventArgs e)
        {
            RefreshDeviceSelection();
        }

        private void RefreshDeviceSelection()
        {
            // Clearing resets the selection to none, so selecting the current device below raises
            // SelectedIndexChanged and runs that handler for it.
            DeviceSelection.Items.Clear();
            var cur = Context.Playback.OutputDevice;
            foreach (var device in Context.Playback.GetDevices())
            {
                DeviceSelection.Items.Add(device);
                // Only the device equal to the current output device is selected; if none matches,
                // nothing is selected.
                if (cur != null && cur.Equals(device))
                {
                    DeviceSelection.SelectedItem = device;
                }
            }
        }

        private void DeviceSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores selections that are not audio devices, including the cleared state.
            if (!(DeviceSelection.SelectedItem is IAudioDevice device))
            {
                return;
            }
            Context.Playback.ChangeDevice(device);
            // The new device may support a different speed range, so the slider ranges are
            // recomputed.
            RefreshVolumeSpeedCaps();
        }

        /// <summary>
        /// Runs after the window first appears: an optional update check on a background thread and
        /// the optional changelog.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Context.CheckUpdatesOnStartUp)
            {
                new Thread(() =>
                {
                    if (MwUpdate.TryGetUpdateInfo(out MwUpdateInfo updateInfo))
                    {
                        // The Update button appears only when the fetched version is newer than
                        // the running one.
                        if (Program.Version.CompareTo(updateInfo.Version) < 0)
                        {
                            // Control changes from the checker thread go through Invoke.
                            this.Invoke(new Action(() =>
                            {
                                UpdateButton.Text = $"{MwVersion.GetString(updateInfo.Version, true)} is available!";
                                UpdateButton.Visible = true;
                            }));
                        }
                    }
                })
                {
                    IsBackground = true
                }.Start();
            }
            if (Context.ShowChangeLogOnStart)
            {
                AboutWindow.Display(this, "changelog");
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (IsTransparent)
            {
                e.Graphics.Clear(System.Drawing.Color.Transparent);
            }
        }

        /// <summary>
        /// Marshals through Invoke so it works whichever thread raises the event; Export is
        /// available only while a track is loaded.
        /// </summary>
        private void Playback_OnTrackChange(IAudioTrack obj)
        {
            this.Invoke(new Action(() =>
            {
                ExportButton.Enabled = Context.Playback.HasTrack;
            }));
        }

        public void ActivateAndRaise()
        {
            Activate();
            BringToFront();
        }

        /// <summary>
        /// Updates the title and the play/pause button on the UI thread. The image and text follow
        /// the playing argument, while Checked reads the live IsPlaying value.
        /// </summary>
        private void Playback_OnPlayStateChange(IAudioTrack track, bool playing, bool playingInternal)
        {
            this.Invoke(new Action(() =>
            {
                UpdateTitle();
                 
                PlayPauseToggle.Image = Resources.GetImage(playing ? "Silk.control_pause" : "Silk.control_play");
                PlayPauseToggle.Text = playing ? "Pause" : "Play";
                PlayPauseToggle.Checked = Context.Playback.IsPlaying;
            }));
        }

        /// <summary>
        /// Accepts only file drops, shown with the Link cursor.
        /// </summary>
        private void PlayerUI_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Link : DragDropEffects.None);
        }

        /// <summary>
        /// Shared drop path: hands the files to Program.HandleFilesOpen and starts playback if
        /// audio was opened.
        /// </summary>
        private void DefaultDragDropHandler(string[] files)
        {
            if (Program.HasOpenedAudio(Program.HandleFilesOpen(files)))
            {
                Context.Playback.Play();
            }
        }

        /// <summary>
        /// Drops on the form itself go straight to the shared handler; drops that are not a file
        /// list are ignored.
        /// </summary>
        private void PlayerUI_DragDrop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetDataPresent(DataFormats.FileDrop)
                && e.Data.GetData(DataFormats.FileDrop) is string[] files))
            {
                return;
            }
            DefaultDragDropHandler(files);
        }

        private void Panel1_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Link : DragDropEffects.None);
        }

        private void Panel1_DragDrop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetDataPresent(DataFormats.FileDrop)
                && e.Data.GetData(DataFormats.FileDrop) is string[] files))
            {
                return;
            }
            // When the first dropped entry is a folder, it becomes the MIDI tree's root; otherwise
            // all dropped files are opened.
            if (files.Length > 0 && Directory.Exists(files[0]))
            {
                SetMidiSelectionPanelFolderPath(files[0]);
            }
            else
            {
                DefaultDragDropHandler(files);
            }
        }

        private void Panel2_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Link : DragDropEffects.None);
        }

        private void Panel2_DragDrop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetDataPresent(DataFormats.FileDrop)
                && e.Data.GetData(DataFormats.FileDrop) is string[] files))
            {
                return;
            }
            // Same rule as Panel1_DragDrop, but a folder retargets the sound font tree.
            if (files.Length > 0 && Directory.Exists(files[0]))
            {
                SetSoundfontSelectionPanelFolderPath(files[0]);
            }
            else
            {
                DefaultDragDropHandler(files);
            }
        }

        private void UpdateTitle()
        {
            StringBuilder title = new StringBuilder();
            if (Context.Playback.IsPlaying)
            {
                title.Append(Context.Playback.Track.FileName);
                title.Append(" - ");
            }
            title.Append("Bribenia");
            Text = title.ToString();
        }

        /// <summary>
        /// Sets the repeat tooltip and image from the check state; hover appends "_blue", so
        /// Indeterminate under the cursor loads "Silk.control_repeatall_blue".
        /// </summary>
        private void UpdateRepeat(bool hover = false)
        {
            string tip, imageName;
            switch (RepeatTrackToggle.CheckState)
            {
                case CheckState.Checked:
                    tip = "Repeat Track";
                    imageName = "control_repeat";
                    break;
                case CheckState.Indeterminate:
                    tip = "Repeat All";
                    imageName = "control_repeatall";
                    break;
                default:
                    tip = "Repeat Off";
                    imageName = "control_norepeat";
                    break;
            }
            ToolTip.SetToolTip(RepeatTrackToggle, tip);
            imageName = $"Silk.{imageName}";
            if (hover)
            {
                imageName = $"{imageName}_blue";
            }
            RepeatTrackToggle.Image = Resources.GetImage(imageName);
        }

        /// <summary>
        /// Polls playback about every 11 ms until the form is disposed or UpdateThreadIsRunning is
        /// cleared.
        /// </summary>
        private void UpdateThread()
        {
            // Remembers whether playback was running on the previous pass, so one more refresh
            // runs after it stops and the final position is shown.
            bool lastState = false;
            do
            {
                if (IsDisposed)
                {
                    return;
                }
                if (lastState || Context.Playback.IsPlaying)
                {
                    this.Invoke(new Action(() =>
                    {
                        // The hour fields appear only for tracks of an hour or more; 83.5 s of a
                        // 185 s track shows "01:23.500 / 03:05.000".
                        TrackProgressLabel.Text = string.Format(Context.Playback.Duration.Hours > 0 ? "{0}:{1:00}:{2:00}.{3:000} / {4}:{5:00}:{6:00}.{7:000}" : "{1:00}:{2:00}.{3:000} / {5:00}:{6:00}.{7:000}",
                            Context.Playback.Position.Hours, Context.Playback.Position.Minutes, Context.Playback.Position.Seconds, Context.Playback.Position.Milliseconds,
                            Context.Playback.Duration.Hours, Context.Playback.Duration.Minutes, Context.Playback.Duration.Seconds, Context.Playback.Duration.Milliseconds
                        );
                        // The slider range is rounded up to whole milliseconds, and the value is
                        // capped at the duration so it never exceeds Maximum.
                        TrackProgressBar.Maximum = (int)Math.Ceiling(Context.Playback.Duration.TotalMilliseconds);
                        TrackProgressBar.Value = (int)Math.Min(Context.Playback.Position.TotalMilliseconds, Context.Playback.Duration.TotalMilliseconds);
                    }));
                }
                lastState = Context.Playback.IsPlaying;
                // When a loaded track has ended, MoveNext(false) runs on the UI thread to pick the
                // next track under the current loop setting.
                if (Context.Playback.HasTrack && Context.Playback.HasEnded)
                {
                    this.Invoke(new Action(() =>
                    {
                        Context.Playback.MoveNext(false);
                    }));
                }
                Thread.Sleep(11);
            }
            while (UpdateThreadIsRunning);
        }

        /// <summary>
        /// Stops polling, saves the window position, optionally winds playback down, then releases
        /// images and exits the application.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            UpdateThreadIsRunning = false;

            // Written in the "X;Y" form the constructor parses.
            Context.Config.SetValue("Bribenia:Location", $"{Location.X};{Location.Y}");

            // A wind-down happens only when the option is on, something is playing and the user
            // closed the window.
            if (Context.DoWindDownOnClose
                && Context.Playback.IsPlaying
                && e.CloseReason == CloseReason.UserClosing)
            {
                Action<float> transparentWindow = null;

                if (RuntimeInfo.IsWinNT)
                {
                    // On NT, each speed step from WindDown sets the form's opacity, clamped to
                    // 0..1, so the window fades with the audio.
                    transparentWindow = (speed) =>
                    {
                        Invoke(new Action(() =>
                        {
                            Opacity = Math.Max(0.0, Math.Min(1.0, speed));
                            Update();
                        }));
                    };
                }
                else
                {
                    // Without fading support the window is hidden for the wind-down.
                    Hide();
                }

                // Runs on the UI thread, so closing continues only after WindDown returns.
                Context.Playback.WindDown(transparentWindow);
            }

            Resources?.Dispose();

            base.OnFormClosing(e);
            // Application.Exit is skipped when it is already the reason for closing.
            if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                Application.Exit();
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            // Stop clicks are ignored while a wind-down is running.
            if (Context.Playback.IsWindingDown)
            {
                return;
            }
            // With Shift held, playback winds down on a background thread instead of stopping at
            // once.
            bool windDown = (ModifierKeys & Keys.Shift) > 0;
            if (windDown)
            {
                new Thread(() =>
                {
                    Context.Playback.WindDown(null);
                })
                {
                    IsBackground = true
                }.Start();
            }
            else
            {
                Context.Playback.Stop();
            }
        }

        /// <summary>
        /// Toggles pause and play; if no track is loaded, MoveNext(true) picks one before Play.
        /// </summary>
        private void PlayPauseToggle_Click(object sender, EventArgs e)
        {
            if (Context.Playback.IsWindingDown)
            {
                return;
            }
            if (Context.Playback.IsPlaying)
            {
                Context.Playback.Pause();
            }
            else
            {
                if (!Context.Playback.HasTrack)
                {
                    Context.Playback.MoveNext(true);
                }
                Context.Playback.Play();
            }
        }

        private void TrackProgressBar_Scroll(object sender, EventArgs e)
        {
            if (Context.Playback.HasTrack)
            {
                // The slider value is in milliseconds, so it maps directly to a position.
                Context.Playback.Position = TimeSpan.FromMilliseconds(TrackProgressBar.Value);
            }
        }

        private void PlaybackSpeedSelector_Scroll(object sender, EventArgs e)
        {
            // Slider value over TickFrequency gives the speed: 150 / 100 = 1.5, shown as "1.50x"
            // while dragging.
            Context.Playback.Speed = SpeedSelector.Value / (float)SpeedSelector.TickFrequency;
            PlaybackSpeedLabel.Text = Context.Playback.Speed.ToString("0.00x");
        }

        private void PlaybackSpeedSelector_MouseDown(object sender, MouseEventArgs e)
        {
            PlaybackSpeedLabel.Text = Context.Playback.Speed.ToString("0.00x");
        }

        private void PlaybackSpeedSelector_MouseUp(object sender, MouseEventArgs e)
        {
            // A middle click resets speed to 1 (TickFrequency divided by itself) and moves the
            // slider to 100; either way the label returns to "Speed".
            if ((e.Button & MouseButtons.Middle) > 0)
            {
                Context.Playback.Speed = (SpeedSelector.TickFrequency / (float)SpeedSelector.TickFrequency);
                SpeedSelector.Value = SpeedSelector.TickFrequency;
            }
            PlaybackSpeedLabel.Text = "Speed";
        }

        private void VolumeSelector_Scroll(object sender, EventArgs e)
        {
            // Slider value over Maximum gives the volume: 75 / 100 = 0.75, shown as "75%" while
            // dragging.
            Context.Playback.Volume = VolumeSelector.Value / (float)VolumeSelector.Maximum;
            VolumeLabel.Text = Context.Playback.Volume.ToString("0%");
        }

        private void VolumeSelector_MouseDown(object sender, MouseEventArgs e)
        {
            VolumeLabel.Text = Context.Playback.Volume.ToString("0%");
        }

        private void VolumeSelector_MouseUp(object sender, MouseEventArgs e)
        {
            // A middle click restores full volume (1.0) and moves the slider to its maximum; the
            // label then returns to "Volume".
            if ((e.Button & MouseButtons.Middle) > 0)
            {
                Context.Playback.Volume = VolumeSelector.Maximum / (float)VolumeSelector.Maximum;
                VolumeSelector.Value = VolumeSelector.Maximum;
            }
            VolumeLabel.Text = "Volume";
        }

        /// <summary>
        /// The hover image is the "_blue" version of the current play or pause icon; MouseLeave
        /// restores the plain one.
        /// </summary>
        private void PlayPauseToggle_MouseEnter(object sender, EventArgs e)
        {
            PlayPauseToggle.Image = Resources.GetImage(Context.Playback.IsPlaying ? "Silk.control_pause_blue" : "Silk.control_play_blue");
        }

        private void PlayPauseToggle_MouseLeave(object sender, EventArgs e)
        {
            PlayPauseToggle.Image = Resources.GetImage(Context.Playback.IsPlaying ? "Silk.control_pause" : "Silk.control_play");
        }

        private void StopButton_MouseEnter(object sender, EventArgs e)
        {
            StopButton.Image = Resources.GetImage("Silk.control_stop_blue");
        }

        private void StopButton_MouseLeave(object sender, EventArgs e)
        {
            StopButton.Image = Resources.GetImage("Silk.control_stop");
        }

        /// <summary>
        /// Hover enter and leave both go through UpdateRepeat so the image still matches the
        /// current repeat state.
        /// </summary>
        private void RepeatTrackToggle_MouseEnter(object sender, EventArgs e)
        {
            UpdateRepeat(true);
        }

        private void RepeatTrackToggle_MouseLeave(object sender, EventArgs e)
        {
            UpdateRepeat();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer
        /// <summary>
        /// Creates the designer controls and event wiring. TrackProgressBar starts with Maximum 0
        /// and a tick every 15000 ms (15 s), and SpeedSelector's TickFrequency of 100 is also the
        /// speed scale factor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TrackProgressBar = new System.Windows.Forms.TrackBar();
            this.SpeedSelector = new System.Windows.Forms.TrackBar();
            this.VolumeSelector = new System.Windows.Forms.TrackBar();
            this.PlaybackSpeedLabel = new System.Windows.Forms.Label();
            this.VolumeLabel = new System.Windows.Forms.Label();
            this.MainSplitContainer = new System.Windows.Forms.SplitContainer();
            this.PlayPauseToggle = new System.Windows.Forms.CheckBox();
            this.RepeatTrackToggle = new System.Windows.Forms.CheckBox();
            this.ReverbChorusToggle = new System.Windows.Forms.CheckBox();
            this.TrackProgressLabel = new System.Windows.Forms.Label();
            this.StopButton = new System.Windows.Forms.Button();
            this.SelectionPanelContainer = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.TrackProgressBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SpeedSelector)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.VolumeSelector)).BeginInit();
            this.MainSplitContainer.Panel1.SuspendLayout();
            this.MainSplitContainer.Panel2.SuspendLayout();
            this.MainSplitContainer.SuspendLayout();
            this.SelectionPanelContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // TrackProgressBar
            // 
            this.TrackProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TrackProgressBar.Location = new System.Drawing.Point(3, 316);
            this.TrackProgressBar.Maximum = 0;
            this.TrackProgressBar.Name = "TrackProgressBar";
            this.TrackProgressBar.Size = new System.Drawing.Size(377, 45);
            this.TrackProgressBar.TabIndex = 203;
            this.TrackProgressBar.TickFrequency = 15000;
            this.TrackProgressBar.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.TrackProgressBar.Scroll += new System.EventHandler(this.TrackProgressBar_Scroll);
            // 
            // SpeedSelector
            // 
            this.SpeedSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SpeedSelector.Location = new System.Drawing.Point(9, 265);
            this.SpeedSelector.Maximum = 400;
            this.SpeedSelector.Name = "SpeedSelector";
            this.SpeedSelector.Size = new System.Drawing.Size(170, 45);
            this.SpeedSelector.TabIndex = 200;
            this.SpeedSelector.TickFrequency = 100;
            this.SpeedSelector.Value = 100;
            this.SpeedSelector.Scroll += new System.EventHandler(this.PlaybackSpeedSelector_Scroll);
            this.SpeedSelector.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PlaybackSpeedSelector_MouseDown);
            this.SpeedSelector.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PlaybackSpeedSelector_MouseUp);
            // 
            // VolumeSelector
            // 
            this.VolumeSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.VolumeSelector.Location = new System.Drawing.Point(195, 265);
            this.VolumeSelector.Maximum = 100;
            this.VolumeSelector.Name = "VolumeSelector";
            this.VolumeSelector.Size = new System.Drawing.Size(170, 45);
            this.VolumeSelector.TabIndex = 201;
            this.VolumeSelector.TickFrequency = 10;
            this.VolumeSelector.Value = 100;
            this.VolumeSelector.Scroll += new System.EventHandler(this.VolumeSelector_Scroll);
            this.VolumeSelector.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VolumeSelector_MouseDown);
            this.VolumeSelector.MouseUp += new System.Windows.Forms.MouseEventHandler(this.VolumeSelector_MouseUp);
            // 
            // PlaybackSpeedLabel
            // 
            this.PlaybackSpeedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.PlaybackSpeedLabel.AutoSize = true;
            this.PlaybackSpeedLabel.Location = new System.Drawing.Point(9, 249);
            this.PlaybackSpeedLabel.Name = "PlaybackSpeedLabel";
            this.PlaybackSpeedLabel.Size = new System.Drawing.Size(38, 13);
            this.PlaybackSpeedLabel.TabIndex = 9;
            this.PlaybackSpeedLabel.Text = "Speed";
            // 
            // VolumeLabel
            // 
            this.VolumeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.VolumeLabel.AutoSize = true;
            this.VolumeLabel.Location = new System.Drawing.Point(192, 249);
            this.VolumeLabel.Name = "VolumeLabel";
            this.VolumeLabel.Size = new System.Drawing.Size(42, 13);
            this.VolumeLabel.TabIndex = 10;
            this.VolumeLabel.Text = "Volume";
            // 
            // MainSplitContainer
            // 
            this.MainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.MainSplitContainer.MinimumSize = new System.Drawing.Size(420, 0);
            this.MainSplitContainer.Name = "MainSplitContainer";
            // 
            // MainSplitContainer.Panel1
            // 
            this.MainSplitContainer.Panel1.Controls.Add(this.PlayPauseToggle);
            this.MainSplitContainer.Panel1.Controls.Add(this.RepeatTrackToggle);
            this.MainSplitContainer.Panel1.Controls.Add(this.ReverbChorusToggle);
            this.MainSplitContainer.Panel1.Controls.Add(this.TrackProgressLabel);
            this.MainSplitContainer.Panel1.Controls.Add(this.TrackProgressBar);
            this.MainSplitContainer.Panel1.Controls.Add(this.StopButton);
            this.MainSplitContainer.Panel1.Controls.Add(this.SpeedSelector);
            this.MainSplitContainer.Panel1.Controls.Add(this.VolumeLabel);
            this.MainSplitContainer.Panel1.Controls.Add(this.VolumeSelector);
            this.MainSplitContainer.Panel1.Controls.Add(this.PlaybackSpeedLabel);
            this.MainSplitContainer.Panel1MinSize = 360;
            // 
            // MainSplitContainer.Panel2
            // 
            this.MainSplitContainer.Panel2.Controls.Add(this.SelectionPanelContainer);
            this.MainSplitContainer.Size = new System.Drawing.Size(844, 364);
            this.MainSplitContainer.SplitterDistance = 383;
            this.MainSplitContainer.SplitterWidth = 1;
            this.MainSplitContainer.TabIndex = 15;
            // 
            // PlayPauseToggle
            // 
            this.PlayPauseToggle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.PlayPauseToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PlayPauseToggle.Location = new System.Drawing.Point(12, 184);
            this.PlayPauseToggle.Name = "PlayPauseToggle";
            this.PlayPauseToggle.Size = new System.Drawing.Size(50, 50);
            this.PlayPauseToggle.TabIndex = 100;
            this.PlayPauseToggle.Text = "Play";
            this.PlayPauseToggle.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.PlayPauseToggle.UseVisualStyleBackColor = true;
            this.PlayPauseToggle.Click += new System.EventHandler(this.PlayPauseToggle_Click);
            this.PlayPauseToggle.MouseEnter += new System.EventHandler(this.PlayPauseToggle_MouseEnter);
            this.PlayPauseToggle.MouseLeave += new System.EventHandler(this.PlayPauseToggle_MouseLeave);
            // 
            // RepeatTrackToggle
            // 
            this.RepeatTrackToggle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.RepeatTrackToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.RepeatTrackToggle.Location = new System.Drawing.Point(104, 204);
            this.RepeatTrackToggle.Name = "RepeatTrackToggle";
            this.RepeatTrackToggle.Size = new System.Drawing.Size(30, 30);
            this.RepeatTrackToggle.TabIndex = 102;
            this.RepeatTrackToggle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.RepeatTrackToggle.ThreeState = true;
            this.RepeatTrackToggle.UseVisualStyleBackColor = true;
            this.RepeatTrackToggle.MouseEnter += new System.EventHandler(this.RepeatTrackToggle_MouseEnter);
            this.RepeatTrackToggle.MouseLeave += new System.EventHandler(this.RepeatTrackToggle_MouseLeave);
            // 
            // ReverbChorusToggle
            // 
            this.ReverbChorusToggle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ReverbChorusToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.ReverbChorusToggle.Location = new System.Drawing.Point(140, 204);
            this.ReverbChorusToggle.Name = "ReverbChorusToggle";
            this.ReverbChorusToggle.Size = new System.Drawing.Size(30, 30);
            this.ReverbChorusToggle.TabIndex = 16;
            this.ReverbChorusToggle.UseVisualStyleBackColor = true;
            // 
            // TrackProgressLabel
            // 
            this.TrackProgressLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.TrackProgressLabel.AutoSize = true;
            this.TrackProgressLabel.Location = new System.Drawing.Point(65, 186);
            this.TrackProgressLabel.Name = "TrackProgressLabel";
            this.TrackProgressLabel.Size = new System.Drawing.Size(122, 13);
            this.TrackProgressLabel.TabIndex = 14;
            this.TrackProgressLabel.Text = "Welcome to Bribenia!";
            // 
            // StopButton
            // 
            this.StopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.StopButton.Location = new System.Drawing.Point(68, 204);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(30, 30);
            this.StopButton.TabIndex = 101;
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            this.StopButton.MouseEnter += new System.EventHandler(this.StopButton_MouseEnter);
            this.StopButton.MouseLeave += new System.EventHandler(this.StopButton_MouseLeave);
            // 
            // SelectionPanelContainer
            // 
            this.SelectionPanelContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SelectionPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.SelectionPanelContainer.MinimumSize = new System.Drawing.Size(400, 0);
            this.SelectionPanelContainer.Name = "SelectionPanelContainer";
            this.SelectionPanelContainer.Panel1MinSize = 200;
            this.SelectionPanelContainer.Size = new System.Drawing.Size(460, 364);
            this.SelectionPanelContainer.SplitterDistance = 226;
            this.SelectionPanelContainer.SplitterWidth = 1;
            this.SelectionPanelContainer.TabIndex = 0;
            // 
            // PlayerUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(844, 364);
            this.Controls.Add(this.MainSplitContainer);
            this.KeyPreview = true;
            this.Name = "PlayerUI";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Midi Player";
            ((System.ComponentModel.ISupportInitialize)(this.TrackProgressBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SpeedSelector)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.VolumeSelector)).EndInit();
            this.MainSplitContainer.Panel1.ResumeLayout(false);
            this.MainSplitContainer.Panel1.PerformLayout();
            this.MainSplitContainer.Panel2.ResumeLayout(false);
            this.MainSplitContainer.ResumeLayout(false);
            this.SelectionPanelContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
