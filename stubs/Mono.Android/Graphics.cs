// Stand-in for Mono.Android's Android.Graphics: bitmaps decoded, scaled and encoded by SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Empty here; Android's Typeface creates fonts and reports their style.
    /// </summary>
    public class Typeface : Java.Lang.Object { }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Pixels { get; }

        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        public enum CompressFormat { Jpeg, Png }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest)));

        public bool Compress(CompressFormat format, int quality, Stream stream) =>
            Pixels.Encode(stream, format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality);
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the file holds no image it can read, as on Android.</summary>
        public static Bitmap DecodeFile(string pathName)
        {
            var pixels = File.Exists(pathName) ? SKBitmap.Decode(pathName) : null;
            return pixels == null ? null : new Bitmap(pixels);
        }
    }
}
