using System;
using System.IO;
using Android.Graphics;

namespace EvleDor.Droid
{
    /// <summary>
    /// Scales a picture so its longer side is scaleSize, keeping its proportions, and encodes it
    /// as JPEG.
    /// </summary>
    public class ImageResizerDroid : IImageResizer
    {
        public byte[] ResizeImage(string path, int scaleSize)
        {
            var original = BitmapFactory.DecodeFile(path) ?? throw new ArgumentException("No image in " + path);
            var ratio = (double)scaleSize / Math.Max(original.Width, original.Height);
            var resized = Bitmap.CreateScaledBitmap(original, Math.Max(1, (int)Math.Round(original.Width * ratio)), Math.Max(1, (int)Math.Round(original.Height * ratio)), true);
            using (var stream = new MemoryStream())
            {
                resized.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                return stream.ToArray();
            }
        }
    }
}
