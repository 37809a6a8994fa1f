using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElmeZa.UI.Helpers
{
    public static class IconHelper
    {
        /// <summary>
        /// The icon Windows associates with the file, at its own size when large, else 16 by 16.
        /// The Icon is disposed once the BitmapSource has been built from its handle.
        /// </summary>
        public static ImageSource GetExeIcon(string path, bool large)
        {
            using (Icon exeIcon = Icon.ExtractAssociatedIcon(path))
            {
                return Imaging.CreateBitmapSourceFromHIcon(exeIcon.Handle, Int32Rect.Empty,
                    large ? BitmapSizeOptions.FromEmptyOptions() : BitmapSizeOptions.FromWidthAndHeight(16, 16));
            }
        }
    }
}
