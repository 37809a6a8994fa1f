using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// Colour arithmetic for the LED page. Hue is in degrees (0 to 360), saturation and lightness
    /// run from 0 to 1. The colour canvas is hue across x and saturation from 1 at the top to 0 at
    /// the bottom, at lightness 0.5; the value canvas is lightness from 1 at the top to 0 at the
    /// bottom.
    /// </summary>
    public class ColorHelper
    {
        /// <summary>
        /// An n-step ramp from the colour toward zero: step 0 is the colour itself, each later step
        /// is darker by 1/n of it. For example, n = 128 and r = 128 give 128, 127, ..., 1.
        /// </summary>
        public void CalculateRGBtoZero(int n, byte r, byte g, byte b, out byte[] rData, out byte[] gData, out byte[] bData)
        {
            rData = new byte[n];
            gData = new byte[n];
            bData = new byte[n];
            for (int i = 0; i < n; i++)
            {
                rData[i] = (byte)(r * (n - i) / n);
                gData[i] = (byte)(g * (n - i) / n);
                bData[i] = (byte)(b * (n - i) / n);
            }
        }

        /// <summary>
        /// The pixel at (x, y) as one int, A &lt;&lt; 24 | R &lt;&lt; 16 | G &lt;&lt; 8 | B, the byte
        /// order of Pbgra32.
        /// </summary>
        public int ReadPixelColor(WriteableBitmap bitmap, int x, int y)
        {
            int[] pixel = new int[1];
            bitmap.CopyPixels(new Int32Rect(x, y, 1, 1), pixel, 4, 0);
            return pixel[0];
        }

        public Color HslToColor(double h, double s, double l)
        {
            double c = (1 - Math.Abs(2 * l - 1)) * s;
            double hp = (h % 360) / 60;
            double x = c * (1 - Math.Abs(hp % 2 - 1));
            double m = l - c / 2;
            double r = 0, g = 0, b = 0;
            // Each sixth of the hue circle has one channel at c, one at x and one at 0.
            if (hp < 1) { r = c; g = x; }
            else if (hp < 2) { r = x; g = c; }
            else if (hp < 3) { g = c; b = x; }
            else if (hp < 4) { g = x; b = c; }
            else if (hp < 5) { r = x; b = c; }
            else { r = c; b = x; }
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }

        /// <summary>
        /// A grey (all three channels equal) gives hue 0 and saturation 0.
        /// </summary>
        public void RGBtoHSL(byte r, byte g, byte b, out double h, out double s, out double l)
        {
            double rd = r / 255.0, gd = g / 255.0, bd = b / 255.0;
            double max = Math.Max(rd, Math.Max(gd, bd));
            double min = Math.Min(rd, Math.Min(gd, bd));
            double d = max - min;
            l = (max + min) / 2;
            s = d == 0 ? 0 : d / (1 - Math.Abs(2 * l - 1));
            if (d == 0) h = 0;
            else if (max == rd) h = 60 * (((gd - bd) / d + 6) % 6);
            else if (max == gd) h = 60 * ((bd - rd) / d + 2);
            else h = 60 * ((rd - gd) / d + 4);
        }

        /// <summary>
        /// Where the colour's hue and saturation lie on the colour canvas; its lightness is not
        /// shown there.
        /// </summary>
        public Point RgbToCanvasCoordinates(byte r, byte g, byte b, double width, double height)
        {
            RGBtoHSL(r, g, b, out double h, out double s, out _);
            return new Point(h / 360 * width, (1 - s) * height);
        }

        /// <summary>
        /// The y of a lightness on the value canvas: 1 at the top, 0 at the bottom.
        /// </summary>
        public double LToCoordinate(double l, double height)
        {
            return (1 - l) * height;
        }
    }
}
