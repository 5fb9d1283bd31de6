/*
 * Pairs a WPF BitmapFrame, which is null by default, with its url and title.
 */
using System.Windows.Media.Imaging;

namespace BrariTia.Entity.ImageView
{
    public class ImageViewInfo
    {
        public BitmapFrame bitmapFrame { get; set; }
        public string url { get; set; } = string.Empty;

        public string title { get; set; } = string.Empty;
    }
}
