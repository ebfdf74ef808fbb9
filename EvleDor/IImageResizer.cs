/*
 * Contract that reads the image at a path and returns resized bytes for a given scale size.
 */
namespace EvleDor
{
    public interface IImageResizer
    {
        byte[] ResizeImage(string path, int scaleSize);
    }
}
