/*
 * Turns a GDI+ image into a frozen WPF bitmap by encoding it as PNG in memory and decoding it
 * again.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Nortalor.Installer.Utils
{
  public static class ImageExtensions {
    /// <summary>
    /// The image for WPF.
    /// </summary>
    public static BitmapSource ToBitmapSource(this System.Drawing.Image image) {
      using (var stream = new MemoryStream()) {
        image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        // Save leaves the stream at its end, so decoding must restart from zero.
        stream.Position = 0;
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad decodes inside EndInit, so the bitmap outlives the disposed stream.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = stream;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
      }
    }
  }
}
