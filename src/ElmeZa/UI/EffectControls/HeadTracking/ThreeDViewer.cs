/*
 * A plain stand-in for the 3D head renderer: it draws a head seen from above, turned by the yaw,
 * over fixed front and side axes, and prints the three angles. One instance is shared by every
 * head-tracking page. UpdateOrientation is called from a timer thread, so the angles are kept under
 * a lock and the repaint is posted to the control's own thread.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public class ThreeDViewer : Control
    {
        private static ThreeDViewer _instance;
        private readonly object _angleLock = new object();
        private int _yaw, _pitch, _roll;
        private float _scaleFactor = 1.0f;

        /// <summary>
        /// A WindowsFormsHost disposes its child when its window closes, so a disposed viewer is
        /// replaced by a new one.
        /// </summary>
        public static ThreeDViewer getInstance()
        {
            if (_instance == null || _instance.IsDisposed) _instance = new ThreeDViewer();
            return _instance;
        }

        /// <summary>
        /// The WindowsFormsHost takes this size, since the effect list leaves the page's height to
        /// its content; a plain Control's default is 0 x 0.
        /// </summary>
        protected override Size DefaultSize => new Size(280, 280);

        private ThreeDViewer()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.Black;
        }

        /// <summary>
        /// Takes the window's DPI scale for line widths and text.
        /// </summary>
        public void UpdateScaleFactor(System.Windows.Window window)
        {
            _scaleFactor = (float)System.Windows.Media.VisualTreeHelper.GetDpi(window).DpiScaleX;
            Invalidate();
        }

        /// <summary>
        /// Angles in degrees; may be called from any thread.
        /// </summary>
        public void UpdateOrientation(int yaw, int pitch, int roll)
        {
            lock (_angleLock) { _yaw = yaw; _pitch = pitch; _roll = roll; }
            if (IsHandleCreated) BeginInvoke(new Action(Invalidate));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int yaw, pitch, roll;
            lock (_angleLock) { yaw = _yaw; pitch = _pitch; roll = _roll; }

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float cx = ClientSize.Width / 2f, cy = ClientSize.Height / 2f;
            float r = Math.Min(cx, cy) / 2f;
            using (Pen axisPen = new Pen(Color.DimGray, _scaleFactor))
            using (Pen headPen = new Pen(Color.White, 2 * _scaleFactor))
            using (Font font = new Font(FontFamily.GenericSansSerif, 12 * _scaleFactor, GraphicsUnit.Pixel))
            {
                // Fixed axes: front is up, the sides are left and right.
                g.DrawLine(axisPen, cx, cy - 2 * r, cx, cy + 2 * r);
                g.DrawLine(axisPen, cx - 2 * r, cy, cx + 2 * r, cy);

                // The head turns clockwise with a positive yaw; the nose marks its front.
                g.TranslateTransform(cx, cy);
                g.RotateTransform(yaw);
                g.DrawEllipse(headPen, -r, -r, 2 * r, 2 * r);
                g.DrawLines(headPen, new[] { new PointF(-r / 4, -r * 0.97f), new PointF(0, -r * 1.3f), new PointF(r / 4, -r * 0.97f) });
                g.DrawEllipse(headPen, -r * 1.15f, -r / 5, r / 5, 2 * r / 5);
                g.DrawEllipse(headPen, r * 0.95f, -r / 5, r / 5, 2 * r / 5);
                g.DrawLine(axisPen, 0, 0, 0, -r);
                g.ResetTransform();

                g.DrawString($"Yaw {yaw}  Pitch {pitch}  Roll {roll}", font, Brushes.White, 4 * _scaleFactor, 4 * _scaleFactor);
            }
        }
    }
}
