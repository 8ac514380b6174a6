/*
 * Runs a step-by-step export dialog that encodes the audio track passed to its constructor into a
 * file. The steps are: pick an encoder, fill in tags, fill in encoder parameters, encode, then
 * either finish or show the failure. Each step clears the form and points BackAction and
 * NextAction at its neighbouring steps. The hidden accept and cancel buttons, and the visible Back
 * and Next buttons, then follow whichever step is current. Every layout change is an animated
 * resize, and the new controls are added only when the resize finishes. The encode runs on a
 * background thread, which reports progress, completion and errors back through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Bribenia.Audio;
using Bribenia.Audio.Encoding;
using Bribenia.Audio.Encoding.Attributes;

namespace Bribenia.Exporting
{
    /// <summary>
    /// The window owns Track: Dispose releases it together with any encoder and encode track the
    /// window created.
    /// </summary>
    public class ExportWindow : FormBase
    {
        /// <summary>
        /// Used only to fetch the list of available encoders when the window is constructed.
        /// </summary>
        private Audio.IAudioPlayer Player { get; }

        private Audio.IAudioTrack Track { get; }

        /// <summary>
        /// Kept across attempts: StartEncodeProcess replaces it only when the selected encoder type
        /// changes.
        /// </summary>
        private IAudioEncoder Encoder { get; set; }

        /// <summary>
        /// Replaced on every start attempt. The old track is disposed first.
        /// </summary>
        private IAudioEncodeTrack EncodeTrack { get; set; }

        private AudioEncoderInfo[] Encoders { get; }

        private AudioEncoderInfo EncoderInfo { get; set; }

        /// <summary>
        /// Replaced only when the chosen encoder needs a different parameter type, so values typed
        /// earlier survive a trip back to encoder selection.
        /// </summary>
        private AudioEncodeParams EncodeParams { get; set; }

        /// <summary>
        /// One instance for the window's whole life. Every new EncodeParams is pointed at it, so
        /// tags carry over when the encoder changes.
        /// </summary>
        private AudioEncodeTags EncodeTags { get; } = new AudioEncodeTags();

        /// <summary>
        /// Hands an error to ShowEncodeFailed, which reads it once and then clears it.
        /// </summary>
        private Exception EncodeException { get; set; }

        /// <summary>
        /// Set by every step. The Cancel button, Escape, the Back button and the export thread's
        /// error path all call whatever this currently holds.
        /// </summary>
        private Action BackAction { get; set; }

        private Action NextAction { get; set; }

        /// <summary>
        /// Sets the starting client width and the encoder-selection width. It is also reused as the
        /// duration passed to ResizeTo.
        /// </summary>
        private const int INITIAL_WIDTH = 200;

        /// <summary>
        /// BORDER_OFFSET is the margin from the client edge to the content. GENERAL_SPACING is the
        /// gap between stacked field panels.
        /// </summary>
        private const int BORDER_OFFSET = 10;
        private const int GENERAL_SPACING = 7;

        /// <summary>
        /// Indexes into the two-button array built by CreateButtons.
        /// </summary>
        private const int BUTTON_BACK = 0;
        private const int BUTTON_NEXT = 1;

        /// <summary>
        /// False before any encode track exists and after the track reports it has stopped.
        /// </summary>
        public bool IsBusy => EncodeTrack?.IsEncoding ?? false;

        /// <summary>
        /// The client height starts at zero. The first step then grows the window from that height
        /// when the form is shown.
        /// </summary>
        public ExportWindow(Audio.IAudioPlayer player, Audio.IAudioTrack track)
        {
            this.Player = player ?? throw new ArgumentNullException(nameof(player));
            this.Track = track ?? throw new ArgumentNullException(nameof(track));
            this.Encoders = this.Player.GetEncoders();

            this.Text = "Bribenia Export";

            this.StartPosition = FormStartPosition.CenterScreen;

            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            this.MaximizeBox = this.MinimizeBox = false;

            this.ClientSize = new Size(INITIAL_WIDTH, 0);

            this.KeyPreview = true;

            // Where opacity applies, the window starts fully transparent. ShowEncoderSelection
            // fades it in during the first resize.
            if (RuntimeInfo.IsWin2kOrNewer) this.Opacity = 0;

            // The lambdas read NextAction and BackAction at click time, so Enter and Escape always
            // act for the current step.
            this.AcceptButton = this.CreateNavigationButton(() => this.NextAction);
            this.CancelButton = this.CreateNavigationButton(() => this.BackAction);
        }

        /// <summary>
        /// The button is never added to Controls. Its only jobs are to serve as AcceptButton or
        /// CancelButton and to forward its click to the delegate that the Func returns.
        /// </summary>
        private Button CreateNavigationButton(Func<Action> action)
        {
            var button = new Button();
            button.Click += (s, e) => action()?.Invoke();
            return button;
        }

        // Mono makes the accept button the active control before clicking it, and that throws for
        // the hidden button, which is on no form; a focused button still takes Enter as its own
        // click.
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Keys other than Enter, and Enter while a button has focus, take the normal path.
            // Otherwise the click is raised directly, and true marks the key as handled.
            if (keyData != Keys.Enter || this.ActiveControl is Button)
                return base.ProcessDialogKey(keyData);
            this.AcceptButton.PerformClick();
            return true;
        }

        /// <summary>
        /// The actions are cleared before anything is released, so the export thread's BackAction
        /// check finds nothing to run. The encode track is released before the encoder that created
        /// it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.BackAction = this.NextAction = null;

            base.Dispose(disposing);

            this.EncodeTrack?.Dispose();
            this.Encoder?.Dispose();
            this.Track.Dispose();
        }

        /// <summary>
        /// The first step is built only once the form is on screen, so its resize animates from
        /// zero height.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            this.ShowEncoderSelection();
        }

        private bool ForceClosed { get; set; }

        /// <summary>
        /// Sets the flag first, so OnFormClosing skips the confirmation prompt and the shrink
        /// animation. Any running encode is stopped before the close.
        /// </summary>
        public void ForceClose()
        {
            this.ForceClosed = true;
            if (this.IsBusy) this.EncodeTrack.StopEncode();
            this.Close();
        }

        /// <summary>
        /// A user close while encoding needs a Yes before the encode is stopped. Any user close on
        /// a window still taller than 40 pixels is cancelled once so the window can shrink and fade
        /// out. Forced and non-user closes go straight to the base handler.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!this.ForceClosed && e.CloseReason == CloseReason.UserClosing)
            {
                if (this.EncodeTrack != null && this.EncodeTrack.IsEncoding)
                {
                    if (this.ShowMessageBox("Are you sure you want to cancel?", "Bribenia",
                            MessageBoxButtons.YesNo, MessageBoxIcon.None,
                            MessageBoxDefaultButton.Button1)
                        != DialogResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }

                    this.EncodeTrack.StopEncode();
                }

                // The Close that runs after the shrink toward height 0 comes back here with the
                // window 40 pixels tall or less, so that second pass lets the close go ahead.
                if (this.Height > 40)
                {
                    e.Cancel = true;

                    this.Controls.Clear();
                    // The fade runs opposite to the resize progress t: at t = 0.25, opacity is
                    // 0.75.
                    this.ResizeWindow(-1, 0, onFinish: this.Close,
                        onFrame: t => this.Opacity = 1 - t);
                    return;
                }
            }
            else
            {
                // Reached only for a forced close or a close the user did not start. The
                // user-close path never calls the base handler.
                base.OnFormClosing(e);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // Disposing here runs this class's Dispose(bool), which releases the encode track, the
            // encoder and the audio track as soon as the window closes.
            base.Dispose();
        }

        /// <summary>
        /// Every step resizes through this method, so all layout changes share one frame rate, one
        /// easing curve and one duration. onFinish is where each step adds its controls.
        /// </summary>
        public void ResizeWindow(int width = -1, int height = -1,
            Action onFinish = null, Action<double> onFrame = null)
        {
            this.ResizeTo(width, height, true, onFinish: onFinish,
                duration: INITIAL_WIDTH, frameRate: 30,
                timingFunc: FormBase.TimingInOutSine, onFrame: onFrame);
        }

        public void ClearControls()
        {
            this.Controls.Clear();
            // Mono leaves the keyboard focus on the removed control, where Enter and Escape would
            // not reach this form.
            this.Focus();
            // Repaints at once, so the emptied client area shows while the resize animation runs.
            this.Update();
        }

        /// <summary>
        /// Layout example for two supported encoders: height = 20 + 30 + 30 + 30 = 110. The encoder
        /// buttons sit at y 10 and 40, and Cancel sits at 10 + 60 + 7 = 77.
        /// </summary>
        public void ShowEncoderSelection()
        {
            this.ClearControls();

            // Escape and the hidden cancel button close the window from this first step.
            this.BackAction = this.Close;
            this.NextAction = this.ShowEncodeTags;

            this.Text = "Select an encoder...";

            var buttons = new List<Button>();
            
            int buttonCount = 0;
            int height = 20;
            foreach (var aei in this.Encoders)
            {
                // Encoders that are not supported get no button and add no height.
                if (!aei.IsSupported) continue;

                height += 30;

                var button = new Button() { Text = aei.Name,
                    ClientSize = new Size(180, 23),
                    Location = new Point(BORDER_OFFSET, BORDER_OFFSET + 30 * buttonCount++) };
                // The closure captures this loop's aei. Clicking stores the encoder, makes sure
                // the parameters match it, then moves on through NextAction.
                button.Click += (s, e) =>
                {
                    this.EncoderInfo = aei;

                    // A new parameter object is made only on the first pick or when the encoder
                    // type changes. Re-picking the same kind of encoder keeps the values entered
                    // before.
                    if (this.EncodeParams == null ||
                        this.EncoderInfo.EncodeParamsType != this.EncodeParams.GetType())
                    {
                        this.EncodeParams = this.EncoderInfo.CreateEncodeParams();
                        this.EncodeParams.Tags = this.EncodeTags;
                    }

                    // Runs whatever NextAction holds at click time, which this step set to
                    // ShowEncodeTags.
                    this.NextAction?.Invoke();
                };
                buttons.Add(button);
            }

            // Room for the Cancel button, which sits GENERAL_SPACING lower than the encoder
            // buttons' 30-pixel rhythm.
            height += 30;

            var cancel = new Button() { Text = "Cancel",
                ClientSize = new Size(180, 23),
                Location = new Point(BORDER_OFFSET, BORDER_OFFSET + 30 * buttonCount++ + GENERAL_SPACING) };
            cancel.Click += (s, e) => this.Close();
            buttons.Add(cancel);

            Action<double> onFrame = null;
            // The fade-in applies only while the window is still transparent from the constructor,
            // so returning to this step later does not fade again.
            if (this.Opacity < 1) onFrame = t => this.Opacity = t;

            // The buttons appear only after the animation, and opacity is forced to 1 in case the
            // last frame stopped short of it.
            this.ResizeWindow(INITIAL_WIDTH, height, () =>
            {
                this.Opacity = 1;
                this.Controls.AddRange(buttons.ToArray());
            }, onFrame: onFrame);
        }

        /// <summary>
        /// Falls back to encoder selection if no encoder has been chosen yet.
        /// </summary>
        public void ShowEncodeTags()
        {
            if (this.EncoderInfo == null || this.EncodeTags == null)
            {
                this.ShowEncoderSelection();
                return;
            }

            // An encoder with no tag fields skips this page. The direction comes from BackAction:
            // only the parameters page sets BackAction to ShowEncodeTags, so a match means the
            // user is going back and lands on encoder selection. Otherwise the user is going
            // forward to the parameters page.
            if (this.EncoderInfo.SupportedTagFields == AudioEncodeTagFields.None)
            {
                if (this.BackAction == this.ShowEncodeTags)
                {
                    this.ShowEncoderSelection();
                    return;
                }
                else
                {
                    this.ShowEncodeParams();
                    return;
                }
            }

            this.ClearControls();

            this.BackAction = this.ShowEncoderSelection;
            this.NextAction = this.ShowEncodeParams;

            this.Text = "Selecting audio file tags...";

            // Height is 20, plus the Next button height, plus each shown panel's height and
            // GENERAL_SPACING, plus one more GENERAL_SPACING. For one 43-pixel panel: 20 + 23 + 50
            // + 7 = 100.
            int height = 20;
            var controls = new List<Control>();

            var navButtons = this.CreateButtons(nextText: "Next");
            controls.AddRange(navButtons);
            height += navButtons[BUTTON_NEXT].Height;

            int fieldY = BORDER_OFFSET;
            // CreateUserInput fills this in with the first focusable control it builds, and that
            // control gets focus once the controls are added.
            Control focusOn = null;

            foreach (var field in AudioEncodeParamField.GetFields(this.EncodeTags))
            {
                var rules = field.GetRules<AudioEncodeParamField.TagTypeFieldRules>();

                // A tag field is shown only when its field flag overlaps the encoder's
                // SupportedTagFields.
                if ((this.EncoderInfo.SupportedTagFields & rules.Field) != 0)
                {
                    var panel = new Panel() { Anchor = AnchorStyles.Left | AnchorStyles.Right,
                        ClientSize = new Size(400 - BORDER_OFFSET * 2, 0),
                        Location = new Point(BORDER_OFFSET, fieldY) };

                    int panelHeight = this.CreateUserInput(field, panel, ref focusOn);
                    panel.ClientSize = new Size(panel.ClientSize.Width, panelHeight);

                    controls.Add(panel);

                    height += panelHeight + GENERAL_SPACING;
                    fieldY += panelHeight + GENERAL_SPACING;
                }
            }

            height += GENERAL_SPACING;

            // The buttons go in the bottom corners of the final client size, not the current
            // animated one.
            this.UpdateButtons(navButtons, 400, height);

            this.ResizeWindow(400, height, () =>
            {
                this.Controls.AddRange(controls.ToArray());
                focusOn?.Focus();
            });
        }

        /// <summary>
        /// Without parameters there is nothing to edit, so control returns to encoder selection.
        /// </summary>
        public void ShowEncodeParams()
        {
            if (this.EncodeParams == null)
            {
                this.ShowEncoderSelection();
                return;
            }

            this.ClearControls();

            this.BackAction = this.ShowEncodeTags;
            // Start is checked again at click time. Enter reaches NextAction through the hidden
            // accept button even while the visible Start button is disabled.
            this.NextAction = () =>
            {
                if (this.EncodeParams.ValidateParams())
                    this.StartEncodeProcess();
            };

            this.Text = $"Selecting {this.EncoderInfo.Name} parameters...";

            int height = 20;
            var controls = new List<Control>();

            Action validateNext = null;
            Button[] navButtons = null;

            navButtons = this.CreateButtons("Start Encode");
            // Enabled only when the parameters already pass, as on a return through Try again;
            // validateNext updates it after each input change.
            navButtons[BUTTON_NEXT].Enabled = this.EncodeParams.ValidateParams();
            controls.AddRange(navButtons);
            height += navButtons[BUTTON_NEXT].Height;

            // Passed as onInput to every field, so each edit re-runs ValidateParams and enables or
            // disables Start.
            validateNext = () => navButtons[BUTTON_NEXT].Enabled =
                this.EncodeParams.ValidateParams();

            int fieldY = BORDER_OFFSET;
            Control focusOn = null;

            // Unlike the tags page, every parameter field gets a panel here.
            foreach (var field in AudioEncodeParamField.GetFields(this.EncodeParams))
            {
                var panel = new Panel() { Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    ClientSize = new Size(400 - BORDER_OFFSET * 2, 0),
                    Location = new Point(BORDER_OFFSET, fieldY) };

                int panelHeight = this.CreateUserInput(field, panel, ref focusOn, validateNext);
                panel.ClientSize = new Size(panel.ClientSize.Width, panelHeight);

                controls.Add(panel);

                height += panelHeight + GENERAL_SPACING;
                fieldY += panelHeight + GENERAL_SPACING;
            }

            height += GENERAL_SPACING;

            this.UpdateButtons(navButtons, 400, height);

            this.ResizeWindow(400, height, () =>
            {
                this.Controls.AddRange(controls.ToArray());
                focusOn?.Focus();
            });
        }

        /// <summary>
        /// Sets the step actions first: reaching NextAction moves on to the progress step, and
        /// BackAction leads back to the parameters.
        /// </summary>
        public void StartEncodeProcess()
        {
            this.ClearControls();

            this.BackAction = this.ShowEncodeParams;
            this.NextAction = this.ShowEncodeProgress;

            this.Text = "Preparing to start encode process...";

            // The encoder is recreated only when the selected encoder type differs from the
            // current one. The replaced encoder is disposed first.
            if (this.Encoder == null ||
                this.Encoder.GetType() != this.EncoderInfo.EncoderType)
            {
                this.Encoder?.Dispose();
                this.Encoder = this.EncoderInfo.CreateEncoder();
            }

            // Each attempt gets a new encode track built from the current parameters, so a retry
            // after a failure uses the edited values.
            this.EncodeTrack?.Dispose();
            try
            {
                this.EncodeTrack = this.Encoder.CreateEncodeTrack(this.Track, this.EncodeParams);
            }
            catch (Exception ex)
            {
                // A destination that cannot be created fails here, before the encode runs.
                this.EncodeTrack = null;
                // ShowEncodeFailed takes this exception, shows its message and clears it.
                this.EncodeException = ex;
                this.ShowEncodeFailed();
                return;
            }

            // Runs ShowEncodeProgress, which was set as NextAction above.
            this.NextAction?.Invoke();
        }

        /// <summary>
        /// With no stored exception this closes the window. That is how the Cancel and Close
        /// buttons on the progress page, which call this method, end up closing.
        /// </summary>
        public void ShowEncodeFailed()
        {
            if (this.EncodeException == null)
            {
                this.Close();
                return;
            }

            this.ClearControls();

            this.NextAction = this.Close;
            this.BackAction = this.ShowEncodeParams;

            this.Text = "Encode failed";

            // The exception is taken and cleared, so a later call without a new error closes
            // instead of showing the old message.
            var exception = this.EncodeException;
            this.EncodeException = null;

            int width = 500;
            int height = 20;

            var controls = new List<Control>();

            // Positional arguments: "Close" is the Next text, running NextAction (Close), and "Try
            // again" is the Back text, running BackAction (ShowEncodeParams).
            var buttons = this.CreateButtons("Close", "Try again");
            controls.AddRange(buttons);
            height += buttons[BUTTON_NEXT].Height;

            var errorLabel = new Label { AutoSize = true, Text = exception.Message,
                Location = new Point(BORDER_OFFSET, BORDER_OFFSET) };
            height += errorLabel.Height + BORDER_OFFSET;
            controls.Add(errorLabel);

            // The window widens past 500 only for a longer message, to the label width plus 20.
            if (width < errorLabel.Width) width = errorLabel.Width + 20;

            this.UpdateButtons(buttons, width, height);

            this.ResizeWindow(width, height, () => this.Controls.AddRange(controls.ToArray()));
        }

        /// <summary>
        /// Without an encode track there is nothing to run, so control returns to the parameters
        /// page.
        /// </summary>
        public void ShowEncodeProgress()
        {
            if (this.EncodeTrack == null)
            {
                this.ShowEncodeParams();
                return;
            }

            this.ClearControls();

            // Both the Cancel button and the export thread's error path use this. With an error
            // stored it shows the failure; without one it closes, and the close asks for
            // confirmation while encoding.
            this.BackAction = this.ShowEncodeFailed;
            // Runs only after the finished handler has enabled the button. It opens the output
            // location and then closes the window.
            this.NextAction = () =>
            {
                // On NT, Explorer opens with the output file selected. Otherwise the desktop's
                // opener opens the file with its associated program.
                if (RuntimeInfo.IsWinNT)
                    Process.Start("explorer.exe", $"/select,\"{this.EncodeParams.Path}\"");
                else Process.Start("xdg-open", $"\"{this.EncodeParams.Path}\"");
                this.Close();
            };

            var filename = Path.GetFileName(this.EncodeParams.Path);

            this.Text = string.Format(CultureInfo.InvariantCulture,
                "Encoding {0}... ({1:P2})", filename, 0.0);

            int width = 500;
            int height = 50;

            var controls = new List<Control>();

            // A maximum of 100000 gives fine steps: progress 0.25 sets the bar to 25000.
            var progressBar = new ProgressBar { Minimum = 0, Maximum = 100000, Value = 0,
                Location = new Point(BORDER_OFFSET, BORDER_OFFSET), ClientSize = new Size(width - BORDER_OFFSET * 2, height - 20) };
            controls.Add(progressBar);

            var buttons = this.CreateButtons(RuntimeInfo.IsWinNT ? "Show in directory" : "Open file",
                "Cancel");
            height += buttons[BUTTON_NEXT].Height + GENERAL_SPACING;
            // Stays disabled until the encode finishes, because there is no output to show before
            // then.
            buttons[BUTTON_NEXT].Enabled = false;
            controls.AddRange(buttons);

            this.UpdateButtons(buttons, width, height);

            // Runs on the UI thread through Invoke. Back becomes Close and the open-file button
            // becomes usable.
            Action encodeFinished = () =>
            {
                // updateText decrements before it formats, so the title shows 5, 4, 3, 2 and 1,
                // each for one second, and then the window closes. The loop also stops early if
                // the window is hidden.
                int countDown = 6;

                Action updateText = () => this.Text =
                $"Encode finished! Closing in {--countDown}...";

                buttons[BUTTON_BACK].Text = "Close";
                buttons[BUTTON_NEXT].Enabled = true;

                // A background thread, so the countdown does not keep the process alive. The title
                // change and the final Close are marshalled to the UI thread.
                var t = new Thread(new ThreadStart(() =>
                {
                    while (this.Visible && countDown > 1)
                    {
                        this.Invoke(updateText);
                        Thread.Sleep(1000);
                    }

                    if (this.Visible) this.Invoke(new Action(this.Close));
                }))
                { IsBackground = true };
                t.Start();
            };

            // Runs on the UI thread. It updates the title percentage and the bar from a ratio
            // between 0 and 1.
            Action<double> updateProgress = progress =>
            {
                this.Text = string.Format(CultureInfo.InvariantCulture,
                        "Encoding {0}... ({1:P2})", filename, progress);
                progressBar.Value = (int)(progress * progressBar.Maximum);
            };

            // The encode runs off the UI thread so the form stays responsive. Each callback is
            // marshalled back through Invoke.
            var exportThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // p is cast to double before dividing, so progress 3 of 4 gives 0.75 rather
                    // than integer 0.
                    if (!this.EncodeTrack.StartEncode((p, t) =>
                        this.Invoke(updateProgress, ((double)p / t))))
                    {
                        // A cancelled encode ends quietly, because the closing path that stopped
                        // it already handles the window. Any other false result becomes an error
                        // for the failure page.
                        if (this.EncodeTrack.WasCancelled) return;
                        throw new Exception("Encode failed for unknown reasons.");
                    }

                    this.Invoke(encodeFinished);
                }
                catch (Exception ex)
                {
                    this.EncodeException = ex;
                    // Reports the error through BackAction, which is ShowEncodeFailed on this
                    // page. The null check covers disposal, which clears the actions.
                    if (this.BackAction != null)
                        this.Invoke(this.BackAction);
                }
            }))
            { IsBackground = true };

            // The thread starts only after the resize finishes and the controls exist, so early
            // progress updates have a bar to move.
            this.ResizeWindow(width, height, () =>
            {
                this.Controls.AddRange(controls.ToArray());
                exportThread.Start();
            });
        }

        /// <summary>
        /// The first argument is the Next text. The very large tab indices put the buttons after
        /// all field inputs, with Next before Back.
        /// </summary>
        private Button[] CreateButtons(string nextText = "Next", string backText = "Back")
        {
            var buttons = new Button[2];

            buttons[BUTTON_BACK] = new Button() { Text = backText,
                ClientSize = new Size(75, 23), TabIndex = int.MaxValue, TabStop = true };
            buttons[BUTTON_BACK].Click += (s, e) => this.BackAction?.Invoke();

            buttons[BUTTON_NEXT] = new Button() { Text = nextText,
                ClientSize = new Size(125, 23),
                Font = new Font(buttons[BUTTON_BACK].Font, FontStyle.Bold),
                TabIndex = int.MaxValue - 1, TabStop = true };
            buttons[BUTTON_NEXT].Click += (s, e) => this.NextAction?.Invoke();

            return buttons;
        }

        /// <summary>
        /// Back goes bottom-left and Next goes bottom-right. With width 400, height 100 and a 125 x
        /// 23 Next button, Next lands at (265, 67).
        /// </summary>
        private void UpdateButtons(Button[] buttons, int width, int height)
        {
            buttons[BUTTON_BACK].Location = new Point(
                BORDER_OFFSET,
                height - BORDER_OFFSET - buttons[BUTTON_BACK].Height);

            buttons[BUTTON_NEXT].Location = new Point(
                width - BORDER_OFFSET - buttons[BUTTON_NEXT].Width,
                height - BORDER_OFFSET - buttons[BUTTON_NEXT].Height);
        }

        /// <summary>
        /// Required fields get a bold label, which is the only marker of being required.
        /// </summary>
        private Label CreateLabel(AudioEncodeParamField field)
        {
            var label = new Label { AutoSize = true,
                Text = field.Name,
                ClientSize = new Size(100, 15),
                Location = new Point(0, 0) };

            if (field.IsRequired) label.Font = new Font(label.Font, FontStyle.Bold);

            return label;
        }

        /// <summary>
        /// The background for NumberBox and TextBox inputs whose stored value differs from what was
        /// entered.
        /// </summary>
        private static readonly Color ErrorColour = Color.PaleVioletRed;

        /// <summary>
        /// Builds the controls for one field inside the panel and returns the height they take,
        /// which the caller applies to the panel. Edits are written straight into field.Value and
        /// then reported through onInput. Display types with no case here add nothing and return 0.
        /// </summary>
        private int CreateUserInput(AudioEncodeParamField field,
            Panel panel, ref Control focusOn, Action onInput = null)
        {
            int inputHeight = 0;

            switch (field.DisplayType)
            {
                case AudioEncodeParamFieldType.FilePath:

                    var fpfr = field.GetRules<AudioEncodeParamField.FilePathFieldRules>();

                    var label = this.CreateLabel(field);
                    inputHeight += label.Height;

                    // The Browse button is right-aligned, and its tab index follows the text
                    // box's.
                    var button = new Button { Text = "Browse...",
                        ClientSize = new Size(75, 22),
                        Location = new Point(panel.ClientSize.Width - 75, label.Height),
                        TabIndex = field.Order + 1, TabStop = true };

                    var filePathBox = new TextBox { Location = new Point(0, label.Height + 1),
                        Text = field.Value?.ToString() ?? string.Empty,
                        TabIndex = field.Order, TabStop = true };

                    // For a path field, focus goes to Browse rather than to the text box.
                    if (focusOn == null) focusOn = button;

                    filePathBox.TextChanged += (s, e) =>
                    {
                        // Stripping the quotes sets Text again, which re-runs this handler. That
                        // nested run stores the cleaned path, so this run returns.
                        if (filePathBox.Text.StartsWith("\"") || filePathBox.Text.EndsWith("\""))
                        {
                            filePathBox.Text = filePathBox.Text.Trim(new char[] { '\"' });
                            return;
                        }

                        // If the field's setter stored something other than the typed text, the
                        // box is overwritten with the stored value. This re-runs the handler with
                        // matching text.
                        field.Value = filePathBox.Text;
                        if ((string)field.Value != filePathBox.Text)
                            filePathBox.Text = field.Value.ToString();

                        onInput?.Invoke();
                    };

                    button.Click += (s, e) =>
                    {
                        FileDialog fd = null;

                        // Source paths use a single-select open dialog and destination paths use a
                        // save dialog. Any other rule throws from this click handler.
                        if (fpfr.IsSource)
                        {
                            fd = new OpenFileDialog();
                            if (fd is OpenFileDialog ofd) ofd.Multiselect = false;
                        }
                        else if (fpfr.IsDestination)
                        {
                            fd = new SaveFileDialog();
                            // The encoder's own extension sets the filter for the output path:
                            // field "Output" with extension "wav" gives "Output (*.wav)|*.wav".
                            if (fpfr.IsOutputPath && fd is SaveFileDialog sfd)
                            {
                                sfd.Filter = $"{field.Name} (*.{this.EncoderInfo.FileExtension})|*.{this.EncoderInfo.FileExtension}";
                                sfd.DefaultExt = this.EncoderInfo.FileExtension;
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid file path selector.");
                        }

                        // Other paths take their filter and default extension from the field's
                        // rules.
                        if (!fpfr.IsOutputPath)
                        {
                            fd.Filter = fpfr.ExtFilter;
                            fd.DefaultExt = fpfr.DefaultExt;
                        }

                        // Set by name through MwReflection rather than through the property
                        // directly.
                        MwReflection.SetPropertyValue(fd, "AutoUpgradeEnabled", true);

                        fd.RestoreDirectory = true;
                        fd.ValidateNames = true;

                        if (fd.ShowDialog() == DialogResult.OK)
                        {
                            // Setting the text runs the TextChanged handler above, which stores
                            // the chosen path in the field.
                            filePathBox.Text = fd.FileName;
                        }

                        fd.Dispose();
                    };

                    // The text box fills the width that Browse and one gap leave: 380 - 7 - 75 =
                    // 298.
                    filePathBox.ClientSize = new Size(
                        panel.ClientSize.Width - GENERAL_SPACING - button.Width,
                        filePathBox.ClientSize.Height);

                    inputHeight += Math.Max(filePathBox.Height, button.Height);

                    panel.Controls.AddRange(new Control[] { label, filePathBox, button });
                    break;
                case AudioEncodeParamFieldType.CheckBox:

                    // The field value must already be a bool, or the cast fails here.
                    var checkBox = new CheckBox {
                        AutoSize = true,
                        Text = field.Name,
                        Location = new Point(0, 0),
                        Checked = (bool)field.Value,
                        TabIndex = field.Order, TabStop = true };

                    if (field.IsRequired)
                        checkBox.Font = new Font(checkBox.Font, FontStyle.Bold);

                    if (focusOn == null) focusOn = checkBox;

                    checkBox.CheckedChanged += (s, e) =>
                    {
                        field.Value = checkBox.Checked;
                        onInput?.Invoke();
                    };

                    inputHeight += checkBox.ClientSize.Height;

                    panel.Controls.Add(checkBox);
                    break;
                case AudioEncodeParamFieldType.EnumDropDown:

                    var eddOpts = field.GetEnumOptions();

                    var ddLabel = this.CreateLabel(field);
                    inputHeight += ddLabel.Height;

                    var eddSelect = new ComboBox {
                        DropDownStyle = ComboBoxStyle.DropDownList,
                        ClientSize = new Size(panel.ClientSize.Width - 4, 23),
                        Location = new Point(0, ddLabel.ClientSize.Height),
                        TabIndex = field.Order, TabStop = true };

                    inputHeight += eddSelect.Height;

                    if (focusOn == null) focusOn = eddSelect;

                    // Defaults to the first option when no option's integer value matches the
                    // field.
                    int curr = 0;
                    for (int i = 0; i < eddOpts.Length; i++)
                    {
                        eddSelect.Items.Add(eddOpts[i]);
                        if ((int)eddOpts[i].Value == (int)field.Value) curr = i;
                    }

                    eddSelect.SelectedIndex = curr;
                    // The handler is attached after the initial selection, so building the control
                    // neither writes the field nor calls onInput.
                    eddSelect.SelectedIndexChanged += (s, e) =>
                    {
                        field.Value = eddOpts[eddSelect.SelectedIndex].Value;
                        onInput?.Invoke();
                    };

                    panel.Controls.AddRange(new Control[] { ddLabel, eddSelect });
                    break;
                case AudioEncodeParamFieldType.EnumSlider:

                    var esOpts = field.GetEnumOptions();

                    Label esLabel = this.CreateLabel(field);
                    inputHeight += esLabel.Height;

                    // Maps the field's current value to a slider position, defaulting to 0 if no
                    // option matches.
                    int esVal = 0;
                    for (int i = 0; i < esOpts.Length; i++)
                    {
                        if ((int)esOpts[i].Value == (int)field.Value)
                        {
                            esVal = i;
                            break;
                        }
                    }

                    var esSlider = new TrackBar {
                        Minimum = 0,
                        Maximum = esOpts.Length - 1,
                        TickFrequency = 1,
                        Value = esVal,
                        Location = new Point(0, esLabel.Height),
                        TickStyle = TickStyle.Both,
                        TabIndex = field.Order, TabStop = true };

                    if (focusOn == null) focusOn = esSlider;

                    // The label to the right of the slider shows the selected option's DisplayName
                    // through the field's FormatString.
                    var esValue = new Label { AutoSize = true,
                        Text = string.Format(field.FormatString,
                        esOpts[esSlider.Value].DisplayName),
                        ClientSize = new Size(70, 23),
                        Enabled = false };

                    esSlider.ValueChanged += (s, e) =>
                    {
                        esValue.Text = string.Format(field.FormatString,
                        esOpts[esSlider.Value].DisplayName);

                        field.Value = esOpts[esSlider.Value].Value;

                        onInput?.Invoke();
                    };

                    // The slider takes the panel width minus the value label and one gap. The
                    // label is then centred beside it with a 4-pixel downward nudge.
                    esSlider.ClientSize = new Size(
                        panel.ClientSize.Width - GENERAL_SPACING - esValue.Width,
                        esSlider.ClientSize.Height);

                    esValue.Location = new Point(esSlider.Width, esLabel.Height +
                        esSlider.Height / 2 - esValue.Height / 2 + 4);

                    inputHeight += esSlider.Height;

                    panel.Controls.AddRange(new Control[] { esLabel, esSlider, esValue });
                    break;
                case AudioEncodeParamFieldType.NumberSlider:

                    var nrfr = field.GetRules<AudioEncodeParamField.NumberRangeFieldRules>();

                    Label nsLabel = this.CreateLabel(field);
                    inputHeight += nsLabel.Height;

                    // The slider indexes into the rule's list of allowed values. With Range {96,
                    // 128, 192} and a field value of 128, the slider starts at index 1. A value
                    // not in the list puts the slider at 0.
                    int nsVal = Array.IndexOf(nrfr.Range, (double)(int)field.Value);

                    var nsSlider = new TrackBar {
                        Minimum = 0,
                        Maximum = nrfr.Range.Length - 1,
                        TickFrequency = 1,
                        Value = nsVal < 0 ? 0 : nsVal,
                        Location = new Point(0, nsLabel.Height),
                        TickStyle = TickStyle.Both,
                        TabIndex = field.Order, TabStop = true };

                    if (focusOn == null) focusOn = nsSlider;

                    var nsValue = new Label { AutoSize = true,
                        Text = string.Format(field.FormatString, field.Value),
                        ClientSize = new Size(70, 23),
                        Enabled = false };

                    // Converts the chosen range entry to the field's property type, then shows the
                    // stored value.
                    nsSlider.ValueChanged += (s, e) =>
                    {
                        field.Value = Convert.ChangeType(nrfr.Range[nsSlider.Value], field.PropertyType);

                        nsValue.Text = string.Format(field.FormatString, field.Value);

                        onInput?.Invoke();
                    };

                    nsSlider.ClientSize = new Size(
                        panel.ClientSize.Width - GENERAL_SPACING - nsValue.Width,
                        nsSlider.ClientSize.Height);

                    nsValue.Location = new Point(nsSlider.Width, nsLabel.Height +
                        nsSlider.Height / 2 - nsValue.Height / 2 + 4);

                    inputHeight += nsSlider.Height;

                    panel.Controls.AddRange(new Control[] { nsLabel, nsSlider, nsValue });
                    break;
                case AudioEncodeParamFieldType.NumberBox:

                    var nbRules = field.GetRules<AudioEncodeParamField.NumberBoxFieldRules>();

                    Label nbLabel = this.CreateLabel(field);
                    inputHeight += nbLabel.Height;

                    // The bounds come from the rules. The current value must be an int that lies
                    // between them.
                    var nbValue = new NumericUpDown {
                        Minimum = (decimal)nbRules.MinimumValue,
                        Maximum = (decimal)nbRules.MaximumValue,
                        Value = (decimal)(int)field.Value,
                        ClientSize = new Size(panel.ClientSize.Width, 23),
                        Location = new Point(0, nbLabel.Height),
                        TabIndex = field.Order, TabStop = true };

                    inputHeight += nbValue.Height;

                    if (focusOn == null) focusOn = nbValue;

                    Color defColor = nbValue.BackColor;

                    // Shows zero as an empty box rather than 0.
                    void validateValue()
                    {
                        if (nbValue.Value == decimal.Zero)
                            nbValue.Text = string.Empty;
                    }

                    validateValue();

                    // The value is converted to the field's type, stored, and read back. If the
                    // setter kept something else, the box turns ErrorColour.
                    nbValue.ValueChanged += (s, e) =>
                    {
                        object val = Convert.ChangeType(nbValue.Value, field.PropertyType);

                        field.Value = val;

                        var storedValue = Convert.ChangeType(field.Value, field.PropertyType);

                        nbValue.BackColor = val.Equals(storedValue) ? defColor : ErrorColour;

                        validateValue();

                        onInput?.Invoke();
                    };

                    panel.Controls.AddRange(new Control[] { nbLabel, nbValue });
                    break;
                case AudioEncodeParamFieldType.TextBox:

                    var tbRules = field.GetRules<AudioEncodeParamField.TextBoxFieldRules>();

                    var tbLabel = this.CreateLabel(field);
                    inputHeight += tbLabel.Height;

                    var tbValue = new TextBox { Text = (string)field.Value,
                        ClientSize = new Size(panel.ClientSize.Width - 4, 23),
                        Location = new Point(0, tbLabel.Height),
                        TabIndex = field.Order, TabStop = true };

                    inputHeight += tbValue.Height;

                    if (focusOn == null) focusOn = tbValue;

                    // A negative MaximumLength leaves the text box's own default limit in place.
                    if (tbRules.MaximumLength >= 0)
                        tbValue.MaxLength = tbRules.MaximumLength;

                    Color tbDefColor = tbValue.BackColor;

                    tbValue.TextChanged += (s, e) =>
                    {
                        field.Value = tbValue.Text;

                        // Turns the box ErrorColour when the field's setter did not keep exactly
                        // the typed text.
                        tbValue.BackColor = (string)field.Value != tbValue.Text ? ErrorColour : tbDefColor;

                        onInput?.Invoke();
                    };

                    panel.Controls.AddRange(new Control[] { tbLabel, tbValue });
                    break;
            }

            // The height of everything stacked in the panel: for a labelled input, the label
            // height plus the input height.
            return inputHeight;
        }
    }
}
