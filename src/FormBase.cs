using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Bribenia.Resources;
using Bribenia.Windows;

namespace Bribenia {
    [DesignerCategory("")]
    public abstract class FormBase: Form {
        public const string ICON = "Misc.Bribenia";

        public ResourceCollection Resources { get; }

        private const int ANIM_DURATION = 1000;
        private const int ANIM_FRAMERATE = 30;

        private const int CS_DROPSHADOW            = 0x20000;
        private const int WM_NCHITTEST             = 0x84;
        private const int WM_NCPAINT               = 0x85;
        private const int HTCLIENT                 = 1;
        private const int HTCAPTION                = 2;
        private const int DWMWA_NCRENDERING_POLICY = 2;
        private const int DWMNCRP_ENABLED          = 2;

        /// <summary>
        ///     Enable or disable dragging the window by clicking anywhere on it.
        /// </summary>
        public bool DragEntireWindow { get; set; }
        /// <summary>
        ///     Returns whether or not the window has visual style. This value will be true even if
        ///     the window is collapsed into 'resize only' mode.
        /// </summary>
        public bool HasComposition { get; }

        protected override CreateParams CreateParams {
            get {
                CreateParams p = base.CreateParams;
                // The class drop shadow is only a fallback for borderless windows that do not get
                // a composited frame.
                if (FormBorderStyle == FormBorderStyle.None && !HasComposition && RuntimeInfo.IsWin2kOrNewer)
                    p.ClassStyle |= CS_DROPSHADOW;
                return p;
            }
        }

        private bool AnimationIsRunning { get; set; }

        private Func<FormBase, string, string, MessageBoxButtons, MessageBoxIcon,
            MessageBoxDefaultButton, DialogResult> ShowMessageBoxDelegate { get; } = (form, text, caption, buttons, icon,
            defaultButton) => MessageBox.Show(form, text, caption, buttons, icon, defaultButton);

        public FormBase() {
            HasComposition = RuntimeInfo.HasWindowsComposition;
            Resources      = new ResourceCollection();
            Icon           = Resources.GetIcon(ICON);

            // Setting the scaling mode to DPI ensures the UI changes size when the UI scaling is changed in Control Panel.
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize    = new System.Drawing.Size(640, 480);
        }

        protected override void WndProc(ref Message m) {
            // Force the use of composition style.
            if (m.Msg == WM_NCPAINT && FormBorderStyle == FormBorderStyle.None &&
                HasComposition) {
                int policy = DWMNCRP_ENABLED;

                // Enables non-client area rendering so the borderless window gets a composited frame.
                DWMAPI.DwmSetWindowAttribute(Handle, DWMWA_NCRENDERING_POLICY, ref policy,
                    Marshal.SizeOf(typeof(int)));

                // A one-pixel margin is enough for the frame and its shadow to be drawn around a
                // borderless window.
                var margins = new MARGINS {
                    leftWidth = 1, rightWidth = 1, topHeight = 1, bottomHeight = 1
                };
                DWMAPI.DwmExtendFrameIntoClientArea(Handle, ref margins);
            }
            // The base handler has to run first so that m.Result holds the real hit-test answer
            // before it is changed.
            base.WndProc(ref m);

            // Allow hit testing to arbitrary parts of a window, including custom caption bar.
            if (m.Msg == WM_NCHITTEST) {
                if (DragEntireWindow) {
                    // Only client-area hits are turned into caption hits, so borders and buttons
                    // keep their normal behaviour.
                    if (m.Result.ToInt32() == HTCLIENT) {
                        // Reporting the caption lets Windows drag the window from any client
                        // point.
                        m.Result = new IntPtr(HTCAPTION);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // Resources is disposed after the base Dispose, so the form is torn down before its
            // icons and other resources are released.
            base.Dispose(disposing);
            Resources.Dispose();
        }

        public static void Init(Form form) => form.Icon = ResourceLoader.LoadIcon(ICON);

        public void ResetMinimumSize() => MinimumSize = System.Drawing.Size.Empty;

        public void SetCurrentSizeAsMinimum() => MinimumSize = Size;

        public void PreventResizeEntirely(bool alsoPreventMinimising = false) {
            MaximizeBox = false;
            // Setting the minimum and maximum to the current size fixes it at that size.
            MaximumSize = MinimumSize = Size;
            if (alsoPreventMinimising)
                MinimizeBox = false;
        }

        /// <summary>
        /// Simple wrapper for <c>Activate()</c> + <c>BringToFront()</c>
        /// </summary>
        public void ActivateAndRaise() {
            Activate();
            BringToFront();
        }

        public DialogResult ShowMessageBox(string text, string caption = "Bribenia",
            MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1) {
            // MessageBox.Show has to be called on the thread that owns the form, so calls from
            // other threads are marshalled with Invoke.
            return InvokeRequired
                ? (DialogResult) Invoke(ShowMessageBoxDelegate, this, text, caption, buttons, icon, defaultButton)
                : MessageBox.Show(this, text, caption, buttons, icon, defaultButton);
        }

        /// <returns>False if the point is NOT visible</returns>
        public static bool IsPointVisible(System.Drawing.Point p) => Screen.FromPoint(p).Bounds.Contains(p);

        /// <returns>False if all corners are NOT visible</returns>
        public bool IsWithinScreenBounds() => IsWithinScreenBounds(this);

        /// <returns>False if all corners are NOT visible</returns>
        /// <exception cref="InvalidOperationException">The window handle has not been created yet</exception>
        public static bool IsWithinScreenBounds(Form f) {
            // Location and Size are only reliable once a handle exists.
            if (!f.IsHandleCreated)
                throw new InvalidOperationException("Form handle has not been created yet.");
            return IsWithinScreenBounds(f.Location, f.Size);
        }

        /// <param name="p">Top left corner</param>
        /// <param name="s">Size of the window or screen region to check</param>
        /// <returns>False if all corners are NOT visible</returns>
        public static bool IsWithinScreenBounds(System.Drawing.Point p, System.Drawing.Size s) =>
            IsPointVisible(p) && // Top left
            IsPointVisible(new System.Drawing.Point(p.X + s.Width - 1, p.Y)) && // Top right
            IsPointVisible(new System.Drawing.Point(p.X, p.Y + s.Height - 1)) && // Bottom left
            IsPointVisible(new System.Drawing.Point(p.X + s.Width - 1,
                p.Y + s.Height - 1)); // Bottom right

        public static double TimingLinear(double time) => time;

        /// <summary>
        /// Easing curve that maps 0 to 0, 0.5 to 0.5 and 1 to 1, starting and ending slowly.
        /// </summary>
        public static double TimingInOutSine(double time) => 0.5 - 0.5 * Math.Cos(Math.PI * time);

        /// <summary>
        /// Runs <c>onFrame()</c> at every linear interval. This method is asynchronous.
        /// </summary>
        /// <param name="onFrame">
        /// Animation update callback, with <c>time</c> assumed to be between 0.0 and 1.0, inclusive.
        /// </param>
        /// <param name="onFinish">
        /// Callback for when the animation finished. <c>null</c> is handled.
        /// </param>
        /// <param name="duration">Duration of the animation in milliseconds</param>
        /// <param name="frameRate">Frame rate</param>
        /// <param name="timingFunc">
        /// Function to apply on the linear time before processing. <c>null</c> will be ignored.
        /// </param>
        public void RunAnimation(Action<double> onFrame, Action onFinish = null, int duration = ANIM_DURATION,
            int frameRate = ANIM_FRAMERATE, Func<double, double> timingFunc = null) {
            if (onFrame == null)
                throw new ArgumentNullException(nameof(onFrame));
            // A second call while one animation runs is dropped silently, and its onFinish is
            // never called.
            if (AnimationIsRunning)
                return;
            AnimationIsRunning = true;

            if (timingFunc == null)
                timingFunc = TimingLinear;
            // The interval comes from ANIM_DURATION, not duration, so duration only sets how many
            // frames run. With the defaults, 1000 / 30 gives 33 ms per frame and a step of 0.033,
            // 32 frames, the last at 1. A frameRate of zero throws DivideByZeroException here.
            int timeout       = ANIM_DURATION / frameRate;
            var time          = 0.0;
            var period        = (double) timeout / duration;

            new Thread(() => {
                try {
                    var watch   = new System.Diagnostics.Stopwatch();
                    var waitFor = 0;
                    do {
                        if (waitFor > 0)
                            // Waits and doesn't do anything if the time left until the next frame hasn't reached.
                            Thread.Sleep(waitFor);
                        else if (waitFor < 0)
                            // If the action takes more than the time alloted, immediately go to next frame.
                            waitFor = 0;

                        watch.Reset();
                        watch.Start();
                        // Invoke blocks this thread until the frame has run on the UI thread. Time
                        // is clamped to 0..1 before easing because the last step can overshoot 1.
                        Invoke(onFrame, timingFunc(Math.Max(0, Math.Min(1, time))));

                        // Update for next round
                        time += period;
                        // Calculate how long it took to run onFrame.
                        waitFor = timeout - (int) watch.ElapsedMilliseconds;
                        // The frame before may have fallen short of 1, so one more runs at 1.
                    } while (time - period < 1);
                    watch.Stop();
                }
                catch (InvalidOperationException) when (IsDisposed) {
                    // The window was closed during the animation, so its frames stop here.
                }
                finally {
                    // This property may get referenced by the main thread.
                    AnimationIsRunning = false;
                    if (onFinish != null && !IsDisposed)
                        Invoke(onFinish);
                };
            }) {
                // A background thread does not keep the process alive if the window closes while
                // an animation runs.
                IsBackground = true, Priority = ThreadPriority.AboveNormal
            }.Start();
        }

        /// <summary>
        /// Animate the resizing of this window until it reaches the specified size. UI thread will not be blocked.
        /// </summary>
        /// <param name="width">New width of the window. Use negative values to retain current width.</param>
        /// <param name="height">New height of the window. Use negative values to retain current height.</param>
        /// <param name="updatePosition">
        /// Whether or not to move the window to keep it in the same physical center
        /// </param>
        /// <param name="onFinish">
        /// Callback for when the animation finished. <c>null</c> is handled.
        /// </param>
        /// <param name="duration">Duration of the animation in milliseconds</param>
        /// <param name="frameRate">Frame rate</param>
        /// <param name="timingFunc">Easing function to use for the resize animation</param>
        /// <param name="onFrame">Additional callback to run on each frame</param>
        public void ResizeTo(int width = -1, int height = -1, bool updatePosition = true, Action onFinish = null,
            int duration = ANIM_DURATION, int frameRate = ANIM_FRAMERATE, Func<double, double> timingFunc = null,
            Action<double> onFrame = null) {
            if (width < 0 && height < 0)
                return;
            // Capture initial self
            int currentWidth  = ClientSize.Width;
            int currentHeight = ClientSize.Height;
            int currentX      = Location.X;
            int currentY      = Location.Y;

            // When width or height is negative its difference is meaningless, but the frame
            // callback then skips that axis.
            int diffWidth  = width - currentWidth;
            int diffHeight = height - currentHeight;
            // Half the size change is applied to the position, so the window grows or shrinks
            // evenly around its centre. Growing by 100 px moves the left edge back 50 px.
            int diffX      = diffWidth / 2;
            int diffY      = diffHeight / 2;

            RunAnimation(t => {
                int newWidth  = currentWidth;
                int newHeight = currentHeight;
                int newX      = currentX;
                int newY      = currentY;

                if (width >= 0) {
                    // Math.Ceiling rounds up, so a fractional step of 0.2 px already adds a whole
                    // pixel.
                    newWidth = (int) Math.Ceiling(currentWidth + t * diffWidth);
                    newX     = currentX - (int) Math.Ceiling(t * diffX);
                }

                if (height >= 0) {
                    newHeight = (int) Math.Ceiling(currentHeight + t * diffHeight);
                    newY      = currentY - (int) Math.Ceiling(t * diffY);
                }

                // This runs inside Invoke on the UI thread, so setting ClientSize and Location
                // here is allowed.
                ClientSize = new System.Drawing.Size(newWidth, newHeight);
                if (updatePosition)
                    Location = new System.Drawing.Point(newX, newY);

                // Doesn't need to be wrapped in Invoke because we're using the GUI thread.
                onFrame?.Invoke(t);
            }, onFinish, duration, frameRate, timingFunc);
        }
    }
}
